/*
 * Drives a pooled 2D bullet through a fixed cycle: on enable it resets its hit state and launches
 * along its facing, and when it triggers on a zombie in the target layers it deals damage, then
 * optionally slows, splashes, splits and keeps flying through more targets. It hands itself back
 * to the object pool on its final hit, when its lifetime runs out, or when another system recycles
 * it. The hit handler calls the damage, slow, effect, sound, area and split helpers in that order.
 * The penetration counter, the set of struck zombies and the hasHit flag persist across pooled
 * reuse, so OnEnable must clear them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour
{   
    [Header("基本属性")]
    public float speed = 10f;  // 基础飞行速度
    public int damage = 20;    // 基础伤害
    public bool canBeAbsorbed = false;  // 是否可以被吸收

    public float lifeTime = 5f;  // 自动回收时间

    public string hitEffectName = "";  // 特效名称（对应 EffectManager Prefabs 数组元素名称）
    public string hitSoundName = "splat";
    public int poolInitSize = 5;      // 子弹池初始化数量（可在 Inspector 中设置）
    public int poolExpandSize = 3;      // 子弹池扩充数量（可在 Inspector 中设置）

    [Header("减速效果设置")]
    public bool causeSlow = false;     
    public float slowDuration = 2f;    
    [Range(0f, 1f)]
    public float slowFactor = 0.5f;    
    public Color slowEffectColor = new Color(0f, 0.5f, 1f, 1f);
    public float slowGlowIntensity = 1.5f;
    public bool useSlowEffect = false;
    public string slowEffectKey = "";
    public Vector3 effectOffset = new Vector3(0, 0.5f, 0);
    [Header("碰撞设置")]
    public LayerMask targetLayers;

    [Header("穿透设置")]
    public bool enablePenetration = false;
    public int penetrationCount = 3;
    [Tooltip("穿透后每次伤害的衰减比例(0-1)，0表示不衰减，0.2表示每次衰减20%")]
    [Range(0f, 1f)]
    public float damageDecayRatio = 0.2f;
    /// <summary>
    /// Number of zombies already struck during this flight; it drives both the damage decay and the
    /// stop condition.
    /// </summary>
    private int currentPenetrationCount = 0;
    /// <summary>
    /// Instance IDs of zombies already struck, so a penetrating bullet cannot hit the same zombie
    /// twice; it is only filled when penetration is enabled.
    /// </summary>
    private HashSet<int> hitTargets = new HashSet<int>();

    [Header("分裂子弹设置")]
    public bool canSplit = false;
    public float splitAngle = 30f;
    public int splitCircles = 1;
    public float circleDelay = 0.1f;
    public string splitBulletPoolKey = "";
    public float splitOffset = 0.5f;

    [Header("防具音效设置")]
    [Tooltip("防具受击音效名称")]
    public bool triggerArmorHitSound = true; // 子弹命中时触发防具音效

    [Header("范围伤害设置")]
    public bool enableAreaDamage = false;
    public float damageRadius = 1.5f;
    public float areaDamageRatio = 0.5f;
    public string areaSoundName = "";
    public Color areaGlowColor = new Color(1f, 0.5f, 0f, 1f);

    protected Rigidbody2D rb;
    protected float spawnTime;
    /// <summary>
    /// Set once the bullet is finished, so later triggers and the lifetime check ignore it until
    /// the next OnEnable.
    /// </summary>
    protected bool hasHit = false;


    protected virtual void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }
    protected virtual void OnEnable()
    {
        // Pooled bullets come back carrying the previous flight's state, so each counter is reset
        // here. Velocity uses transform.right at this moment, so the bullet must already face its
        // direction when it is activated.
        hasHit = false;
        currentPenetrationCount = 0;
        hitTargets.Clear();
        spawnTime = Time.time;
        if (rb != null)
        {
            rb.velocity = transform.right * speed;
        }
    }
    protected virtual void Update()
    {
        // The !hasHit guard keeps a bullet that was already returned on impact from being returned
        // a second time.
        if (Time.time - spawnTime >= lifeTime && !hasHit)
        {
            ReturnToPool();
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (hasHit) return;

        // Bit test of the collider's layer against the mask; for example, layer 8 is accepted only
        // if bit 1<<8 is set in targetLayers.
        if ((targetLayers.value & (1 << other.gameObject.layer)) != 0)
        {
            BaseZombie zombie = other.gameObject.GetComponent<BaseZombie>();
            if (zombie != null)
            {
                int targetId = zombie.gameObject.GetInstanceID();
                if (hitTargets.Contains(targetId))
                {
                    return;
                }

                // Impact point shared by area damage and splitting.
                Vector3 hitPosition = transform.position;

                int actualDamage = damage;
                // Decay grows linearly with earlier hits and is floored at 10%. With damage 20 and
                // ratio 0.2, the first target takes 20, the second 20*0.8=16, the third 20*0.6=12,
                // and from the sixth on 20*0.1=2.
                if (enablePenetration && currentPenetrationCount > 0)
                {
                    float decay = 1f - (damageDecayRatio * currentPenetrationCount);
                    actualDamage = Mathf.RoundToInt(damage * Mathf.Max(0.1f, decay));
                }

                zombie.TakeDamage(actualDamage, triggerArmorHitSound);
                if (causeSlow && zombie != null)
            {
                ApplySlowEffect(zombie);
            }
                PlayHitEffect(other.gameObject);
                PlayHitSound();

                // Splash damage is added on top of the direct hit.
                if (enableAreaDamage)
                {
                    ApplyAreaDamage(hitPosition);
                }

                // Splitting runs only when a pool key is set and a BulletSplitter instance exists;
                // this bullet's speed is passed along.
                if (canSplit && !string.IsNullOrEmpty(splitBulletPoolKey) && BulletSplitter.Instance != null)
                {
                    BulletSplitter.Instance.SplitBullets(
                        hitPosition,
                        splitAngle,
                        splitCircles,
                        circleDelay,
                        splitBulletPoolKey,
                        splitOffset,
                        speed
                    );
                }

                // 穿透处理
                if (enablePenetration)
                {
                    hitTargets.Add(targetId);
                    currentPenetrationCount++;
                    // With penetrationCount 3 the bullet stops on the third distinct zombie; a
                    // value of 0 or 1 stops it on the first.
                    if (currentPenetrationCount >= penetrationCount)
                    {
                        hasHit = true;
                        ReturnToPool();
                    }
                    // 未达穿透上限继续飞行
                }
                else
                {
                    hasHit = true;
                    ReturnToPool();  // 命中目标后归还子弹池
                }

            }
        }
    }

    /// <summary>
    /// Splash damage is a fixed share of the base damage without penetration decay, for example
    /// 20*0.5=10. It hits each zombie whose collider lies within damageRadius of the impact.
    /// hitTargets is not consulted, so the zombie just struck directly can take this damage too if
    /// it overlaps the circle.
    /// </summary>
    protected virtual void ApplyAreaDamage(Vector3 hitPosition)
    {
        PlayAreaSound();
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(hitPosition, damageRadius, targetLayers);
        int areaDamage = Mathf.RoundToInt(damage * areaDamageRatio);
        foreach (Collider2D col in hitColliders)
        {
            BaseZombie zombie = col.GetComponent<BaseZombie>();
            if (zombie != null)
            {
                zombie.TakeDamage(areaDamage, triggerArmorHitSound);
                if (causeSlow)
                {
                    ApplySlowEffect(zombie);
                }
            }
        }
    }

    protected virtual void PlayAreaSound()
    {
        if (!string.IsNullOrEmpty(areaSoundName) && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(areaSoundName, 1.0f);
        }
    }

    protected virtual void PlayHitEffect(GameObject target)
    {
        if (!string.IsNullOrEmpty(hitEffectName) && EffectManager.Instance != null)
        {
            EffectManager.Instance.PlayEffect(
                hitEffectName,
                transform.position, // 采用子弹当前位置作为命中位置
                Quaternion.identity,   // 默认旋转
                null,                  // 不指定父级
                true,                  // 使用对象池
                2f                     // 返回对象池的延时时间（秒）
            );
        }
    }

    // 子弹命中时播放其音效（使用 AudioManager 单例）
    protected virtual void PlayHitSound()
    {
        if (!string.IsNullOrEmpty(hitSoundName) && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(hitSoundName, 1.0f);
        }
    }

    // 回收子弹：使用 ObjectPoolManager 归还对象池或销毁
    protected virtual void ReturnToPool()
    {
        // With a pool manager the bullet is stopped and handed back; without one it is destroyed
        // outright.
        if (ObjectPoolManager.Instance != null)
        {
            if (rb != null)
            {
                rb.velocity = Vector2.zero;
            }
            ObjectPoolManager.Instance.ReturnObjectToPool(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Applies the zombie's own slow with this bullet's factor, duration and tint, then optionally
    /// attaches a visual effect for the same duration.
    /// </summary>
    protected virtual void ApplySlowEffect(BaseZombie zombie)
    {
        if (zombie == null) return;
        // 调用 BaseZombie 方法施加减速效果
        zombie.ApplySlowEffect(slowFactor, slowDuration, slowEffectColor);
        
        // 若开启减速特效且有设置特效名称，则由协程处理特效
        if (useSlowEffect && !string.IsNullOrEmpty(slowEffectKey) && EffectManager.Instance != null)
        {
            // The coroutine runs on EffectManager, not on this projectile or the zombie, so it still
            // returns the effect after either goes back to its pool.
            EffectManager.Instance.StartCoroutine(ApplySlowEffectCoroutine(zombie));
        }
    }

    protected virtual IEnumerator ApplySlowEffectCoroutine(BaseZombie zombie)
    {
        if (zombie == null) yield break;

        GameObject effectInstance = null;
        if (EffectManager.Instance != null)
        {
            // 使用僵尸的挂载点计算特效位置
            Vector3 mountPosition = zombie.GetEffectMountPosition();
            // The effect is parented to the zombie's effectMount at its mount position, so it
            // follows the zombie while the slow lasts.
            effectInstance = EffectManager.Instance.PlayEffect(
                slowEffectKey,
                mountPosition,
                Quaternion.identity,
                zombie.effectMount,  // 将特效挂载到僵尸的 effectMount 下
                false,               // 不使用对象池，直接实例化减速特效
                2f                   // 延时自动销毁
            );
        }

        // 等待减速效果结束后回收特效
        yield return new WaitForSeconds(slowDuration);
        // After slowDuration the effect is handed back through EffectManager, provided both the
        // effect and the manager still exist.
        if (effectInstance != null && EffectManager.Instance != null)
        {
            EffectManager.Instance.ReturnEffectToPool(effectInstance);
        }
    }

    // 供其他系统（如吸收机制）调用的子弹回收方法
    public virtual void RecycleProjectile()
    {
        // 停止运动
        if (rb != null)
        {
            // Performs the same stop-and-return as ReturnToPool, but it is public and does not set
            // hasHit; the next OnEnable resets state either way.
            rb.velocity = Vector2.zero;
        }
        // 归还对象池或销毁
        if (ObjectPoolManager.Instance != null)
        {
            ObjectPoolManager.Instance.ReturnObjectToPool(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
