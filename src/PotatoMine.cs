/*
 * Watches every frame for any collider on the zombie layer within 0.5 units of the mine, and the
 * first one triggers a single explosion. The explosion plays its sound and effect, chars and
 * damages each zombie within explosionRadius, and frees the mine's grid cell at once. A
 * self-destruct coroutine then hides and disables the mine for 1.5 seconds before destroying it.
 * The detection coroutine handle is kept so that enabling, disabling and position changes start or
 * stop at most one detection loop.
 */
using UnityEngine;
using System.Collections;

public class PotatoMine : MonoBehaviour
{
    [Header("爆炸设置")]
    [SerializeField] private float explosionRadius = 1.5f;     // 爆炸半径
    [SerializeField] private int explosionDamage = 1800;        // 爆炸伤害
    
    [Header("特效设置")]
    [SerializeField] private string explosionEffectKey = "explosion";  // 爆炸特效键值
    [SerializeField] private Vector3 effectOffset = new Vector3(0, 0.2f, 0);
    
    [Header("音效设置")]
    [SerializeField] private string explosionSoundName = "explosion";
    
    /// <summary>
    /// Left at 0 in the Inspector, it is filled in Awake from the Zombie layer; any other value is
    /// used as set.
    /// </summary>
    [SerializeField] private LayerMask zombieLayer;
    
    private SpriteRenderer spriteRenderer;
    private BasePlant plantBase;
    private bool isExploded = false;
    /// <summary>
    /// Guards against a second detection loop: StartDetectionCoroutine does nothing while this is
    /// set.
    /// </summary>
    private Coroutine detectionCoroutine;
    
    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        plantBase = GetComponent<BasePlant>();
        
        if (zombieLayer == 0)
        {
            zombieLayer = LayerMask.GetMask("Zombie");
        }
    }
    
    void Start()
    {
        // OnEnable runs before Start, so this call normally finds the loop already running and
        // does nothing.
        StartDetectionCoroutine();
    }
    
    // 处理移动时重置状态
    void OnEnable()
    {
        StartDetectionCoroutine();
    }
    
    void OnDisable()
    {
        StopDetectionCoroutine();
    }
    
    // 处理位置变化
    public void HandlePositionChange()
    {
        // Stopping before starting discards the old loop, so a moved mine begins detecting again
        // from its new position.
        RestartDetectionCoroutine();
    }
    
    // 启动检测协程
    void StartDetectionCoroutine()
    {
        if (detectionCoroutine == null)
        {
            detectionCoroutine = StartCoroutine(DetectZombiesRoutine());
        }
    }
    
    // 停止检测协程
    void StopDetectionCoroutine()
    {
        if (detectionCoroutine != null)
        {
            StopCoroutine(detectionCoroutine);
            detectionCoroutine = null;
        }
    }
    
    // 重启检测协程
    void RestartDetectionCoroutine()
    {
        StopDetectionCoroutine();
        StartDetectionCoroutine();
    }
    
    IEnumerator DetectZombiesRoutine()
    {
        // The loop also ends when there is no BasePlant or its hit points reach 0, so a mine at 0
        // hit points no longer explodes.
        while (!isExploded && plantBase != null && plantBase.hitPoints > 0)
        {
            // The trigger radius is a fixed 0.5, smaller than the 1.5 default blast radius. Any
            // collider on the mask counts, with or without a BaseZombie.
            Collider2D[] hitZombies = Physics2D.OverlapCircleAll(transform.position, 0.5f, zombieLayer);
            
            if (hitZombies.Length > 0)
            {
                Explode();
                yield break;
            }
            
            yield return null;
        }
    }

    private void Explode()
    {
        // Set first so the detection loop cannot fire a second explosion.
        isExploded = true;
        
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(explosionSoundName, 1f);
        }
        
        // 播放爆炸特效
        PlayExplosionEffect();
        
        // Colliders without a BaseZombie are skipped. A zombie with several colliders in range is
        // charred and damaged once per collider.
        Collider2D[] damagedZombies = Physics2D.OverlapCircleAll(transform.position, explosionRadius, zombieLayer);
        foreach (Collider2D zombieCol in damagedZombies)
        {
            BaseZombie zombie = zombieCol.GetComponent<BaseZombie>();
            if (zombie != null)
            {
                zombie.SetCharred(); // 设置碳化状态，禁用移动
                zombie.TakeDamage(explosionDamage, true); // 增强版伤害，绕过检测
            }
        }
        
        // 爆炸会移除自身，需要先清除格子状态
        if (GridManager.Instance != null)
        {
            // 计算当前格子位置
            Vector2Int currentGridPos = 
                GridManager.Instance.WorldToGridPosition(transform.position);
                
            // 清除当前格子状态 (允许其他植物种植)
            GridManager.Instance.RemovePlant(currentGridPos);
            Debug.Log($"土豆雷爆炸，已清除格子 {currentGridPos} 的占用状态");
        }
        
        StartCoroutine(SelfDestructRoutine());
    }
    
    private void PlayExplosionEffect()
    {
        // 确保EffectManager和特效键值都可用
        if (EffectManager.Instance == null || string.IsNullOrEmpty(explosionEffectKey))
        {
            return;
        }
        
        // 计算特效位置
        Vector3 effectPosition = transform.position + effectOffset;
        
        // 播放爆炸特效，土豆雷爆炸特效使用非UI模式（位于场景中）
        EffectManager.Instance.PlayEffect(
            explosionEffectKey,    // 特效键值
            effectPosition,        // 特效位置
            Quaternion.identity,   // 不旋转
            null,                  // 不需要父对象挂载
            false,                 // 非UI特效
            2.0f                   // 自动销毁时间
        );
    }
    
    IEnumerator SelfDestructRoutine()
    {
        // 禁用所有碰撞器
        foreach (Collider2D col in GetComponentsInChildren<Collider2D>())
        {
            col.enabled = false;
        }
        
        // 禁用脚本
        foreach (MonoBehaviour script in GetComponentsInChildren<MonoBehaviour>())
        {
            // Every other behaviour on the mine and its children is disabled, while this one is
            // excluded.
            if (script != this)
                script.enabled = false;
        }
        
        // 隐藏渲染器
        if (spriteRenderer != null)
            spriteRenderer.enabled = false;
            
        // The 1.5-second wait lets the explosion sound and effect play before the object is
        // destroyed.
        yield return new WaitForSeconds(1.5f);
        
        // 销毁前再次确认状态清除
        if (GridManager.Instance != null)
        {
            // 在销毁前最后一次确认状态清除
            Vector2Int gridPos = GridManager.Instance.WorldToGridPosition(transform.position);
            // The cell is cleared a second time only if it still holds this mine; a plant placed
            // in the freed cell in the meantime keeps its place.
            if (GridManager.Instance.GetPlantAt(gridPos) == gameObject)
                GridManager.Instance.RemovePlant(gridPos);
            Debug.Log($"土豆雷销毁前再次清除格子 {gridPos} 的占用状态");
        }
        
        Destroy(gameObject);
    }
    
    // 可视化检测范围
    void OnDrawGizmosSelected()
    {
        // 触发范围
        Gizmos.color = new Color(1, 0.5f, 0, 0.3f);
        // Orange marks the fixed 0.5 trigger radius and red marks explosionRadius.
        Gizmos.DrawSphere(transform.position, 0.5f);
        
        // 爆炸范围
        Gizmos.color = new Color(1, 0, 0, 0.2f);
        Gizmos.DrawSphere(transform.position, explosionRadius);
    }
} 
