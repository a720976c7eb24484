/*
 * Waits 1.8 seconds after Start with default values, then sets off rings of explosions of growing
 * radius around its starting position, damaging zombies at each point. A second coroutine starts
 * in the same call as the ring coroutine. It disables the plant's colliders, waits for the rings
 * to finish plus a further delay, returns the spawned effects to the pool, frees the grid cell and
 * destroys the plant. Effect objects are kept in a list so that routine and OnDestroy can both
 * return them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 环形樱桃炸弹植物 - 倒计时结束后逐环连续爆炸
/// </summary>
public class RingCherryBomb : MonoBehaviour
{
    [Header("爆炸设置")]
    [SerializeField] private float explosionDelay = 1.5f;     // 爆炸延迟时间
    /// <summary>
    /// Every single point deals this in full through TakeExplosionDamage. Inner-ring points sit
    /// closer together than twice singleExplosionRadius, and ring spacing is below it, so a zombie
    /// near the centre can be hit many times.
    /// </summary>
    [SerializeField] private int explosionDamage = 1800;        // 爆炸伤害
    
    [Header("环形连锁设置")]
    [SerializeField] private int ringCount = 10;              // 总爆炸环数量
    [SerializeField] private float ringSpacing = 0.3f;        // 环与环之间的间距
    /// <summary>
    /// Each ring holds floor(360 / angle) points: 20 degrees gives 18 per ring and 180 across 10
    /// rings, each with its own sound and effect.
    /// </summary>
    [SerializeField] private float angleBetweenExplosions = 20f; // 同一环中相邻爆炸的角度间隔
    [SerializeField] private float ringDelay = 0.2f;          // 每个环之间的延迟时间
    [SerializeField] private float singleExplosionRadius = 0.5f; // 单个爆炸半径
    
    [Header("特效设置")]
    [SerializeField] private string explosionEffectKey = "cherry_boom";  // 爆炸特效键值
    [SerializeField] private Vector3 effectOffset = new Vector3(0, 0.3f, 0);
    /// <summary>
    /// Passed to EffectManager for each point's visual. SelfDestructRoutine also returns any
    /// tracked visuals once the rings are done.
    /// </summary>
    [SerializeField] private float effectAutoDestroyTime = 1f;  // 特效自动销毁时间
    
    [Header("音效设置")]
    [SerializeField] private string explosionSoundName = "cherrybomb";
    
    /// <summary>
    /// Left at 0 in the Inspector, it is filled in Awake from the Zombie layer.
    /// </summary>
    [SerializeField] private LayerMask zombieLayer;
    
    // 组件引用
    private SpriteRenderer spriteRenderer;
    private BasePlant plantBase;
    private Animator animator;
    
    // 状态变量
    private bool isExploded = false;
    /// <summary>
    /// Grows by one entry per spawned visual and is emptied only by CleanupAllEffects.
    /// </summary>
    private List<GameObject> activeEffects = new List<GameObject>();
    
    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        plantBase = GetComponent<BasePlant>();
        animator = GetComponent<Animator>();
        
        if (zombieLayer == 0)
        {
            zombieLayer = LayerMask.GetMask("Zombie");
        }
    }
    
    void Start()
    {
        // 开始倒计时，然后爆炸
        StartCoroutine(ExplosionCountdownRoutine());
    }
    

    
    void OnDestroy()
    {
        // 清理所有活跃的特效
        CleanupAllEffects();
    }
    
    /// <summary>
    /// 爆炸倒计时协程 - 等待延迟时间后开始环形爆炸
    /// </summary>
    IEnumerator ExplosionCountdownRoutine()
    {
        // The first ring starts after explosionDelay plus a fixed 0.3 seconds, which is 1.8 with
        // defaults.
        yield return new WaitForSeconds(explosionDelay);
        
        yield return new WaitForSeconds(0.3f); // 留一点时间给动画播放
        
        // 开始环形连锁爆炸
        StartRingExplosions();
    }
    
    /// <summary>
    /// 开始环形爆炸序列
    /// </summary>
    private void StartRingExplosions()
    {
        // Keeps a second call from starting another ring sequence.
        if (isExploded) return;
        isExploded = true;
        
        // 启动环形爆炸协程
        Coroutine ringRoutine = StartCoroutine(RingExplosionRoutine());
        
        // 在所有爆炸完成后销毁植物：等最后一环炸完（每次等待至少一帧，耗时随帧率而变），再留2秒
        StartCoroutine(SelfDestructRoutine(ringRoutine, 2f)); // 额外2秒确保特效播放完
    }
    
    /// <summary>
    /// 环形爆炸协程 - 逐环生成爆炸
    /// </summary>
    IEnumerator RingExplosionRoutine()
    {
        // The centre is captured once, so moving the plant during the sequence does not move the
        // rings.
        Vector3 centerPosition = transform.position;
        
        // Each point waits 0.02 seconds, at least one frame, and each ring adds ringDelay. At high
        // frame rates a default ring takes about 18 × 0.02 + 0.2 = 0.56 seconds, so ten rings take
        // about 5.6 seconds.
        for (int ring = 1; ring <= ringCount; ring++)
        {
            // 计算当前环的半径
            float currentRadius = ring * ringSpacing;
            
            // 计算当前环需要的爆炸数量
            int explosionsInRing = Mathf.FloorToInt(360f / angleBetweenExplosions);
            
            // 在当前环生成所有爆炸
            for (int i = 0; i < explosionsInRing; i++)
            {
                // 计算爆炸位置
                float angle = i * angleBetweenExplosions * Mathf.Deg2Rad;
                // Angle 0 lies on positive x and angles grow counterclockwise; z stays at the
                // plant's depth.
                float x = centerPosition.x + currentRadius * Mathf.Cos(angle);
                float y = centerPosition.y + currentRadius * Mathf.Sin(angle);
                Vector3 explosionPosition = new Vector3(x, y, centerPosition.z);
                
                // 生成爆炸
                CreateExplosionAtPosition(explosionPosition);
                
                // 同一环的爆炸之间稍微有一点延迟，制造连锁爆炸效果
                yield return new WaitForSeconds(0.02f);
            }
            
            // 等待下一环
            yield return new WaitForSeconds(ringDelay);
        }
    }
    
    /// <summary>
    /// 在指定位置创建爆炸
    /// </summary>
    private void CreateExplosionAtPosition(Vector3 position)
    {
        // 播放爆炸音效
        if (AudioManager.Instance != null)
        {
            // Played once per point at half volume, so a full default run plays 180 overlapping
            // sounds.
            AudioManager.Instance.PlaySFX(explosionSoundName, 0.5f); // 降低音量避免音频过载
        }
        
        // 播放爆炸特效
        if (EffectManager.Instance != null && !string.IsNullOrEmpty(explosionEffectKey))
        {
            // effectOffset shifts only the visual; damage stays centred on the unshifted point.
            Vector3 effectPosition = position + effectOffset;
            GameObject explosionEffect = EffectManager.Instance.PlayEffect(
                explosionEffectKey,
                effectPosition,
                Quaternion.identity,
                null,
                true,
                effectAutoDestroyTime
            );
            
            // 记录特效引用以便后续清理
            if (explosionEffect != null)
            {
                activeEffects.Add(explosionEffect);
            }
        }
        
        // 伤害检测
        Collider2D[] damagedZombies = Physics2D.OverlapCircleAll(position, singleExplosionRadius, zombieLayer);
        // Colliders without a BaseZombie are skipped. A zombie reached by several points, or
        // through several colliders, takes the damage each time.
        foreach (Collider2D zombieCol in damagedZombies)
        {
            BaseZombie zombie = zombieCol.GetComponent<BaseZombie>();
            if (zombie != null)
            {
                zombie.TakeExplosionDamage(explosionDamage);
            }
        }
    }
    
    /// <summary>
    /// 清理所有活跃的特效
    /// </summary>
    private void CleanupAllEffects()
    {
        // If EffectManager is gone, the references are dropped without being returned.
        if (EffectManager.Instance != null)
        {
            foreach (GameObject effect in activeEffects)
            {
                if (effect != null)
                {
                    EffectManager.Instance.ReturnEffectToPool(effect);
                }
            }
        }
        
        activeEffects.Clear();
    }
    
    /// <summary>
    /// 自毁协程
    /// </summary>
    IEnumerator SelfDestructRoutine(Coroutine ringRoutine, float delay)
    {
        // 禁用所有碰撞器
        foreach (Collider2D col in GetComponentsInChildren<Collider2D>())
        {
            // Runs immediately, while the rings are still going, because this coroutine starts in
            // the same call as the ring coroutine.
            col.enabled = false;
        }
        
        // 等待最后一环爆炸完成
        yield return ringRoutine;
            
        // 等待所有爆炸和特效完成
        yield return new WaitForSeconds(delay - 0.5f);
        
        // 清理剩余的特效
        CleanupAllEffects();
        
        // 等待所有特效完成
        yield return new WaitForSeconds(0.5f);
        
        // 清理网格状态
        if (GridManager.Instance != null)
        {
            // Frees the cell under the plant's current position before the object is destroyed.
            Vector2Int gridPos = GridManager.Instance.WorldToGridPosition(transform.position);
            GridManager.Instance.RemovePlant(gridPos);
            Debug.Log($"环形樱桃炸弹爆炸完成，已清除格子 {gridPos} 的占用状态");
        }
        
        // 销毁自身
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 可视化检测范围
    /// </summary>
    void OnDrawGizmosSelected()
    {
        // 绘制各环爆炸范围
        for (int ring = 1; ring <= Mathf.Min(ringCount, 5); ring++) // 最多显示5环避免过于混乱
        {
            // Ring n is drawn at radius n × ringSpacing, the same radius RingExplosionRoutine
            // uses.
            float currentRadius = ring * ringSpacing;
            
            // 绘制环的圆圈
            Gizmos.color = new Color(1, 0, 0, 0.5f - ring * 0.08f);
            // Alpha drops by 0.08 per ring, from 0.42 on ring 1 to 0.10 on ring 5.
            DrawCircle(transform.position, currentRadius, 36);
            
            // 绘制当前环的单个爆炸位置
            int explosionsInRing = Mathf.FloorToInt(360f / angleBetweenExplosions);
            Gizmos.color = new Color(1, 0.7f, 0, 0.8f);
            
            for (int i = 0; i < explosionsInRing; i++)
            {
                float angle = i * angleBetweenExplosions * Mathf.Deg2Rad;
                float x = transform.position.x + currentRadius * Mathf.Cos(angle);
                float y = transform.position.y + currentRadius * Mathf.Sin(angle);
                Vector3 explosionPos = new Vector3(x, y, transform.position.z);
                
                // Draws each point's damage circle at singleExplosionRadius, showing where rings
                // overlap.
                Gizmos.DrawWireSphere(explosionPos, singleExplosionRadius);
            }
        }
    }
    
    /// <summary>
    /// 绘制圆圈（Gizmos专用）
    /// </summary>
    void DrawCircle(Vector3 center, float radius, int segments)
    {
        // Starts at angle 0 and steps 2π/segments, so with 36 segments each line spans 10 degrees
        // and the last point lands back on the first, closing the circle.
        Vector3 prevPoint = center + new Vector3(radius, 0, 0);
        for (int i = 1; i <= segments; i++)
        {
            float angle = i * 2 * Mathf.PI / segments;
            Vector3 newPoint = center + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0);
            Gizmos.DrawLine(prevPoint, newPoint);
            prevPoint = newPoint;
        }
    }
} 
