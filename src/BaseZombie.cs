/*
 * Drives one pooled 2D zombie. Each frame it casts a short ray against the Plant layer and walks
 * left while nothing is hit. On a hit it switches the animator into attacking, and the bite damage
 * itself is dealt from an animation event. Incoming damage goes through optional armor first: the
 * armor's remaining hit points pick one of three sprites, and any overflow carries into the body.
 * Slow effects run in a single coroutine that scales animator.speed, which also scales walking.
 * Death disables the collider, notifies ZombieManager, and after deathAnimationTime returns the
 * object to ObjectPoolManager and calls ResetZombie so the instance can be reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseZombie : MonoBehaviour
{
    public enum ArmorType
    {
        None,   // 无防具
        Light,  // 轻型防具
        Heavy   // 重型防具
    }

    // 防具受损状态
    public enum ArmorDamageState
    {
        Intact,         // 完好无损
        Damaged,        // 轻度受损
        SeverelyDamaged // 严重受损
    }

    /// <summary>
    /// hitPoints is the live body health lowered by TakeDamage; its Inspector value is copied in
    /// Awake and restored by ResetZombie, and Die runs once it reaches zero or below.
    /// </summary>
    [Header("基本属性")]
    public int hitPoints = 200;
    public int attackDamage = 10;
    /// <summary>
    /// Length of the plant-detecting ray in world units; with the default offset and direction the
    /// ray covers the span from 0.2 to 1.0 units left of the zombie's position.
    /// </summary>
    public float detectDistance = 0.8f;
    /// <summary>
    /// deathAnimationTime is the delay in seconds between Die and ReturnToPool handing the object
    /// back, leaving room for the death animation to play.
    /// </summary>
    [Tooltip("死亡动画播放持续时间")]
    public float deathAnimationTime = 1.5f;

    /// <summary>
    /// isAttacking is public but DetectPlant rewrites it every frame; while it is true Update does
    /// not walk the zombie.
    /// </summary>
    [Header("状态控制")]
    public bool isAttacking = false;
    [Tooltip("是否以烧焦状态死亡")]
    public bool isCharred = false;
    /// <summary>
    /// Base walking speed in units per second, multiplied by animator.speed in Update so slows also
    /// slow movement.
    /// </summary>
    public float moveSpeed = 0.5f;
    public float attackCooldown = 1.0f;

    [Header("射线设置")]
    public Vector2 rayOriginOffset = new Vector2(-0.2f, 0f);
    public Vector2 rayDirection = Vector2.left;
    public Color rayGizmoColor = Color.red;

    [Header("音效设置")]
    public string attackSoundName = "chomp";

    [Header("特效设置")]
    [Tooltip("特效挂载点，用于在僵尸身上挂载特殊效果")]
    public Transform effectMount;
    [Tooltip("如果未指定挂载点，使用此偏移量从僵尸中心位置生成特效")]
    public Vector3 defaultEffectOffset = new Vector3(0f, 0.5f, 0f);
    
    [Header("受击发光效果")]
    public Color hitGlowColor = new Color(1f, 0.5f, 0.5f, 1.0f);
    public float hitGlowIntensity = 5f;
    public float hitGlowDuration = 0.2f;
    public float hitGlowTransition = 0.05f;
    
    [Header("防具系统")]
    [Tooltip("防具类型：无防具、轻型防具、重型防具")]
    public ArmorType armorType = ArmorType.None;
    [Tooltip("防具受损精灵图状态")]
    public ArmorDamageState armorState = ArmorDamageState.Intact;
    [Tooltip("受损防具替换预制体")]
    public GameObject damagedArmorPrefab;
    [Tooltip("防具挂载点，用于放置防具")]
    public Transform armorMount;
    [Tooltip("防具受击音效名称")]
    public string armorHitSoundName = "metal_hit";
    /// <summary>
    /// The armor hit sound plays only when this flag, useArmorHitSound and the caller's
    /// triggerArmorSound argument are all true.
    /// </summary>
    [Tooltip("是否响应子弹的防具音效触发")]
    public bool respondToBulletArmorSoundTrigger = true;
    [Tooltip("防具破碎音效名称")]
    public string armorBreakSoundName = "metal_break";
    /// <summary>
    /// armorHitPoints is the full armor health, the divisor for the damage-state ratio, and the
    /// value restored in Awake and ResetZombie.
    /// </summary>
    [Tooltip("防具的最大生命值")]
    public int armorHitPoints = 100;
    [Tooltip("当前防具剩余生命值")]
    [SerializeField] private int currentArmorHitPoints = 0;
    /// <summary>
    /// Armor becomes Damaged at or below this fraction of armorHitPoints and SeverelyDamaged at or
    /// below half of it; with 0.5 and 100 HP those points are 50 and 25.
    /// </summary>
    [Tooltip("防具损坏阈值：达到这个百分比时切换到下一级损坏状态(0-1)")]
    public float armorDamageThreshold = 0.5f;
    [Tooltip("是否需要防具受击音效")]
    public bool useArmorHitSound = false;
    [Tooltip("防具破碎特效名称")]
    public string armorBreakEffectName = "Zombie_cone";
    [Tooltip("是否需要防具破碎音效")]
    public bool useArmorBreakSound = false;
    
    [Header("减速效果")]
    public bool canBeslowed = true;
    /// <summary>
    /// Set while a slow is active, so a second slow does not capture the already reduced animator
    /// speed as the original.
    /// </summary>
    private bool isSlowed = false;
    private float originalAnimationSpeed = 1f;
    /// <summary>
    /// Handle of the running slow coroutine, kept so a new slow, Die or ResetZombie can stop it; it
    /// is null when none runs.
    /// </summary>
    private Coroutine slowEffectCoroutine;
    
    /// <summary>
    /// While isCharmed is set, Update skips the leftward walk but still runs detection and attacks.
    /// </summary>
    [Header("魅惑效果")]
    public bool isCharmed = false;

    // 防具相关的内部变量
    private GameObject currentArmorObject;
    private SpriteRenderer armorRenderer;
    /// <summary>
    /// Indexed by the ArmorDamageState value: 0 for Intact, 1 for Damaged, 2 for SeverelyDamaged.
    /// </summary>
    [SerializeField] private Sprite[] armorSprites;
    
    //中远程攻击
    public float attackRange = 0.8f; // 注意：这个值应该与detectDistance保持一致
    private Animator animator;
    private SpriteRenderer[] spriteRenderers;
    private LayerMask plantLayer;
    /// <summary>
    /// Latest ray result, overwritten on every DetectPlant call.
    /// </summary>
    private RaycastHit2D hit;
    /// <summary>
    /// Plant being bitten; set by DetectPlant, cleared when the ray finds nothing or a bite
    /// destroys the plant.
    /// </summary>
    private BasePlant targetPlant;
    /// <summary>
    /// isDead gates Update, TakeDamage, ApplySlowEffect and RecycleZombie; only ResetZombie clears
    /// it.
    /// </summary>
    private bool isDead;
    private int configuredHitPoints;  // 配置的生命值，回收重置时恢复

    protected virtual void Awake()
    {
        // 获取组件
        animator = GetComponent<Animator>();
        // Cached including child renderers; Die and ResetZombie use it to reset every tint to
        // white.
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();

        // 设置僵尸所在的层为Zombie层
        gameObject.layer = LayerMask.NameToLayer("Zombie");

        // 创建植物层的LayerMask
        plantLayer = LayerMask.GetMask("Plant");
        
        // 如果没有指定特效挂载点，创建一个
        if (effectMount == null)
        {
            // Created only when none is assigned, so GetEffectMountPosition normally follows a
            // transform parented to the zombie.
            GameObject mountObj = new GameObject("EffectMount");
            effectMount = mountObj.transform;
            effectMount.SetParent(transform);
            effectMount.localPosition = defaultEffectOffset;
        }
        
        // 如果没有指定防具挂载点，创建一个
        if (armorMount == null && armorType != ArmorType.None)
        {
            // An unarmored zombie gets no mount, and GetArmorMountPosition then falls back to the
            // zombie's own position.
            GameObject armorMountObj = new GameObject("ArmorMount");
            armorMount = armorMountObj.transform;
            armorMount.SetParent(transform);
            armorMount.localPosition = Vector3.zero; // 默认在中心位置
        }
        
        // 初始化防具生命值
        currentArmorHitPoints = armorHitPoints;
        // Captured before any damage is taken, so ResetZombie can restore the configured health on
        // reuse.
        configuredHitPoints = hitPoints;
    }

    protected virtual void Start()
    {
        // The subclass hook runs before armor setup.
        InitializeZombie();
        
        // 初始化防具
        if (armorType != ArmorType.None && damagedArmorPrefab != null)
        {
            // Armor is set up only with a prefab to pool and an armor type, the same case in which
            // Awake created a mount.
            SetupArmor();
        }
    }
    
    /// <summary>
    /// 初始化防具状态
    /// </summary>
    protected virtual void SetupArmor()
    {
        // 销毁旧防具（如果有）
        if (currentArmorObject != null)
        {
            // Returning the old object first keeps a reused zombie from holding two armor objects
            // when ResetZombie calls this again.
            ObjectPoolManager.Instance.ReturnObjectToPool(currentArmorObject);
            currentArmorObject = null;
        }
        
        // 从对象池创建新防具
        if (ObjectPoolManager.Instance != null && damagedArmorPrefab != null)
        {
            // The armor instance comes from the pool and is then placed at the zero local position
            // and rotation of armorMount, so it moves with the zombie.
            currentArmorObject = ObjectPoolManager.Instance.GetObjectFromPool(damagedArmorPrefab);
            if (currentArmorObject != null)
            {
                // 设置防具的父对象和位置
                currentArmorObject.transform.SetParent(armorMount);
                currentArmorObject.transform.localPosition = Vector3.zero;
                currentArmorObject.transform.localRotation = Quaternion.identity;
                
                // 获取防具的精灵渲染器
                armorRenderer = currentArmorObject.GetComponent<SpriteRenderer>();
                // Armor renderers sit under the zombie and are tinted by SlowEffectCoroutine, so a
                // reused armor object is forced back to white.
                if (armorRenderer != null)
                {
                    // 确保防具渲染器颜色为白色，以便正确显示精灵
                    armorRenderer.color = Color.white;
                    
                    // 确保防具的子对象也都是白色
                    SpriteRenderer[] armorRenderers = currentArmorObject.GetComponentsInChildren<SpriteRenderer>();
                    // Child renderers of the armor get the same white reset, skipping the root
                    // renderer already handled.
                    foreach (SpriteRenderer renderer in armorRenderers)
                    {
                        if (renderer != null && renderer != armorRenderer)
                        {
                            renderer.color = Color.white;
                        }
                    }
                }
                
                // 激活防具对象
                UpdateArmorSprite();
                // The sprite for the current armorState, which ResetZombie sets to Intact before
                // calling this, is applied before the object is activated.
                currentArmorObject.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// 更新防具的精灵图
    /// </summary>
    protected virtual void UpdateArmorSprite()
    {
        // Returns quietly when there is no armor, no renderer or no sprite list, which includes
        // the state left after DestroyArmor clears both references.
        if (currentArmorObject == null || armorRenderer == null || armorSprites == null || armorSprites.Length == 0)
        {
            return;
        }
        
        // 根据防具状态更新精灵
        int spriteIndex = (int)armorState;
        // A state past the end of the list keeps the previous sprite; with only two sprites,
        // SeverelyDamaged keeps the Damaged one.
        if (spriteIndex < armorSprites.Length)
        {
            armorRenderer.sprite = armorSprites[spriteIndex];
        }
    }

    protected virtual void InitializeZombie()
    {
        // 子类可重写此方法进行特定初始化
    }

    protected virtual void Update()
    {
        // Dead zombies neither detect, walk nor attack while waiting for the pool.
        if (isDead)
        {
            return;
        }
        // Detection runs before movement, so a plant found this frame stops the walk in the same
        // frame.
        DetectPlant();
        // 未攻击且未被魅惑时向左行走，速度随动画速度缩放（减速、冰冻效果）；被魅惑的僵尸由魅惑协程移动
        if (!isAttacking && !isCharmed) transform.position += Vector3.left * (moveSpeed * animator.speed * Time.deltaTime);
        // AttackPlant is called every frame while attacking; the bite damage itself comes from
        // OnAttackAnimationEvent.
        if (isAttacking && targetPlant != null)
        {
            AttackPlant();
        }
    }

    protected virtual void DetectPlant()
    {
        // With the default offset (-0.2, 0) a zombie at x = 3 casts from x = 2.8 leftward for
        // detectDistance.
        Vector2 rayOrigin = (Vector2)transform.position + rayOriginOffset;
        hit = Physics2D.Raycast(rayOrigin, rayDirection, detectDistance, plantLayer);
        Debug.DrawRay(rayOrigin, rayDirection * detectDistance, rayGizmoColor);

        if (hit.collider != null)
        {
            targetPlant = hit.collider.GetComponent<BasePlant>();
            // Only the switch into attacking touches the animator, so SetBool is not sent every
            // frame.
            if (targetPlant != null && !isAttacking)
            {
                isAttacking = true;
                animator.SetBool("IsAttacking", true);
            }
        }
        else
        {
            // Losing the ray hit ends the attack and lets Update resume walking on the same frame.
            if (isAttacking)
            {
                isAttacking = false;
                targetPlant = null;
                animator.SetBool("IsAttacking", false);
            }
        }
    }

    protected virtual void AttackPlant()
    {
        // 子类可重写此方法进行特定攻击逻辑
    }

    // 僵尸退出攻击动画的动画事件
    public virtual void OnAttackAnimationEvent()
    {
        // The bite sound plays on every event, even when there is no target plant.
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(attackSoundName))
        {
            AudioManager.Instance.PlaySFX(attackSoundName);
        }

        if (targetPlant != null)
        {
            // The plant's TakeDamage reports whether this bite destroyed it.
            bool plantDestroyed = targetPlant.TakeDamage(attackDamage);
            PlantSpecialEffect specialEffect = targetPlant.GetComponent<PlantSpecialEffect>();
            if (specialEffect != null)
            {
                // Plants with a PlantSpecialEffect get a callback with this zombie after the
                // damage is applied.
                specialEffect.OnBitten(this);
            }
            
            // On a kill the attack stops at once instead of waiting for the next DetectPlant call.
            if (plantDestroyed)
            {
                isAttacking = false;
                targetPlant = null;
                animator.SetBool("IsAttacking", false);
            }
        }
    }

    /// <summary>
    /// Returns true when the zombie is dead after this call or was already dead. Armor absorbs only
    /// while currentArmorHitPoints is positive and currentArmorObject exists, so after DestroyArmor
    /// or TakeExplosionDamage removes the object, every hit goes to the body.
    /// </summary>
    public virtual bool TakeDamage(int damageAmount, bool triggerArmorSound = true)
    {
        if (isDead)
        {
            return true;
        }
        
        // 检查是否有防具并且防具还有生命值
        if (armorType != ArmorType.None && currentArmorHitPoints > 0 && currentArmorObject != null)
        {
            // 触发防具受击音效（如果需要且未被禁用）
            if (useArmorHitSound && AudioManager.Instance != null && triggerArmorSound && respondToBulletArmorSoundTrigger)
            {
                AudioManager.Instance.PlaySFX(armorHitSoundName);
            }
            
            // Armor takes the whole hit; the sprite state is rechecked before the break test, so a
            // breaking hit may switch the sprite just before the object is returned.
            int armorDamage = damageAmount; // 可以调整，例如防具可能只受到部分伤害
            currentArmorHitPoints -= armorDamage;
            
            // 检查防具是否需要更新状态图像
            CheckArmorDamageState();
            
            // 检查防具是否被破坏
            if (currentArmorHitPoints <= 0)
            {
                // Breaking the armor clears currentArmorObject, so later hits skip the armor
                // branch.
                DestroyArmor();
                
                // 计算剩余伤害
                int remainingDamage = Mathf.Abs(currentArmorHitPoints);
                
                // 防具被破坏，使用剩余伤害（如果有）继续攻击僵尸
                if (remainingDamage > 0)
                {
                    // Overflow example: with 30 armor left and a 50 damage hit, armor drops to -20
                    // and 20 reaches the body; a hit of exactly 30 leaves 0 and the body is
                    // untouched.
                    hitPoints -= remainingDamage;
                }
            }
            else
            {
                // 添加防具受击发光效果
                ApplyHitGlowEffect();
                // The glow is applied here because this return skips the shared glow call below.
                return false; // 防具保护了主体，没有损失生命值
            }
        }
        else
        {
            // 对僵尸本体造成伤害
            hitPoints -= damageAmount;
        }
        
        // 添加受击发光效果
        ApplyHitGlowEffect();

        // Die is reached only once; later calls return at the isDead check.
        if (hitPoints <= 0)
        {
            Die();
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// 检查防具损坏状态，必要时更新外观
    /// </summary>
    protected virtual void CheckArmorDamageState()
    {
        // Ratio of remaining to full armor health; it can be zero or negative on the breaking hit,
        // which still matches the severe branch.
        float healthPercentage = (float)currentArmorHitPoints / armorHitPoints;
        
        // The severe check comes first, so one large hit can jump straight from Intact to
        // SeverelyDamaged; the state only moves forward until ResetZombie.
        if (healthPercentage <= armorDamageThreshold * 0.5f && armorState != ArmorDamageState.SeverelyDamaged)
        {
            armorState = ArmorDamageState.SeverelyDamaged;
            UpdateArmorSprite();
        }
        else if (healthPercentage <= armorDamageThreshold && armorState == ArmorDamageState.Intact)
        {
            armorState = ArmorDamageState.Damaged;
            UpdateArmorSprite();
        }
    }
    
    /// <summary>
    /// 防具被破坏时的处理
    /// </summary>
    protected virtual void DestroyArmor()
    {
        // With no armor object left this does nothing, so Die after TakeExplosionDamage does not
        // break the armor twice.
        if (currentArmorObject != null)
        {
            // 播放防具破碎音效（如果需要且未被禁用）
            if (useArmorBreakSound && AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX(armorBreakSoundName);
            }
            
            // 播放防具破碎特效
            if (EffectManager.Instance != null)
            {
                // The break effect is spawned at the armor mount's world position.
                EffectManager.Instance.PlayEffect(
                    armorBreakEffectName, 
                    GetArmorMountPosition(), 
                    Quaternion.identity,
                    null,
                    true,
                    2.0f
                );
            }
            
            // 返回对象池
            if (ObjectPoolManager.Instance != null)
            {
                ObjectPoolManager.Instance.ReturnObjectToPool(currentArmorObject);
            }
            else
            {
                // Without a pool manager the armor object is destroyed outright.
                Destroy(currentArmorObject);
            }
            
            currentArmorObject = null;
            // Clearing both references sends later hits to the body and makes UpdateArmorSprite
            // return early.
            armorRenderer = null;
        }
    }
    
    /// <summary>
    /// 专门用于爆炸伤害的方法，会自动标记僵尸为烧焦状态
    /// </summary>
    /// <param name="damageAmount">爆炸伤害值</param>
    /// <returns>是否死亡</returns>
    public virtual bool TakeExplosionDamage(int damageAmount)
    {
        // 标记为烧焦状态
        isCharred = true;

        // The armor is removed instead of absorbing the blast, so the full amount reaches the
        // body; 300 damage against 200 hit points kills even an armored zombie.
        if (armorType != ArmorType.None && currentArmorObject != null)
        {
            DestroyArmor();
        }
        // 调用普通的TakeDamage方法来处理伤害
        return TakeDamage(damageAmount);
    }
    
    /// <summary>
    /// 应用受击发光效果
    /// </summary>
    protected virtual void ApplyHitGlowEffect()
    {
        // The glow timing comes from the hitGlow fields and is run by the shared ShaderManager on
        // this whole object.
        if (ShaderManager.Instance != null)
        {
            ShaderManager.Instance.ApplyGlowEffectWithTransition(
                gameObject, 
                hitGlowColor,
                hitGlowIntensity,
                hitGlowDuration,
                hitGlowTransition
            );
        }
        else
        {
            Debug.LogWarning("ShaderManager不存在，无法应用受击发光效果");
        }
    }
    
    /// <summary>
    /// 应用减速效果（如榴莲炸弹和冰冻植物的效果）
    /// </summary>
    /// <param name="slowFactor">减速因子(0-1)，0表示完全停止，1表示正常速度</param>
    /// <param name="duration">效果持续时间(秒)</param>
    /// <param name="effectColor">效果颜色</param>
    public virtual void ApplySlowEffect(float slowFactor, float duration, Color effectColor)
    {
        // 如果不能被减速或已死亡，直接返回

        if(!canBeslowed || isDead)
        {
            // Zombies immune to slowing, or already dead, ignore the call.
            return;
        }
        
        // 如果已有减速效果，先停止之前的协程
        if(slowEffectCoroutine != null)
        {
            // A new slow replaces the running one instead of stacking, and its duration restarts
            // from this call.
            StopCoroutine(slowEffectCoroutine);
        }
        // 开始新的减速协程
        slowEffectCoroutine = StartCoroutine(SlowEffectCoroutine(slowFactor, duration, effectColor));
    }
    
    // 单个协程处理所有减速效果
    private IEnumerator SlowEffectCoroutine(float slowFactor, float duration, Color effectColor)
    {
        // 如果没有动画控制器，直接退出
        if (animator == null)
        {
            // Without an Animator there is no speed to scale, so no tint is applied either.
            yield break;
        }
        

        // 保存原始动画速度（如果是首次减速）
        if (!isSlowed)
        {
            // Example: the first slow saves 1 and sets 0.5; a second slow of 0.5 computes 1 × 0.5,
            // not 0.5 × 0.5.
            originalAnimationSpeed = animator.speed;
        }
        // 标记为减速状态
        isSlowed = true;
        // 获取所有精灵渲染器
        List<SpriteRenderer> renderers = new List<SpriteRenderer>();
        // Refreshed here so renderers added since Awake, such as the armor, are tinted too.
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        if (spriteRenderers != null)
        {
            foreach (SpriteRenderer renderer in spriteRenderers)
            {
                if (renderer != null)
                {
                    renderers.Add(renderer);
                }
            }
        }
        
        // 保存原始颜色
        List<Color> originalColors = new List<Color>();
        foreach (SpriteRenderer renderer in renderers)
        {
            originalColors.Add(renderer.color);
            // Each renderer's color is saved before it is tinted, in the same order as the
            // renderer list.
            renderer.color = effectColor;
        }
        
        // Animator speed also scales walking in Update, so slowFactor 0.5 with moveSpeed 0.5 walks
        // at 0.25 units per second, and 0 halts both; the finally block restores everything when
        // the wait ends.
        try
        {
            // 减慢动画速度
            animator.speed = originalAnimationSpeed * slowFactor;
            
            // 等待效果持续时间
            yield return new WaitForSeconds(duration);
        }
        finally
        {
            // 恢复原状
            RestoreFromSlowEffect(renderers, originalColors);
        }
    }

    /// <summary>
    /// 减速效果结束，恢复正常状态
    /// </summary>
    /// <param name="renderers">受影响的渲染器</param>
    /// <param name="originalColors">原始颜色</param>
    private void RestoreFromSlowEffect(List<SpriteRenderer> renderers, List<Color> originalColors)
    {
        if (animator != null)
        {
            // The speed saved before the first slow is put back.
            animator.speed = originalAnimationSpeed;
        }
        
        // Colors are restored pairwise by index, since both lists were filled in the same order.
        for (int i = 0; i < renderers.Count; i++)
        {
            if (renderers[i] != null && i < originalColors.Count)
            {
                renderers[i].color = originalColors[i];
            }
        }

        if(spriteRenderers != null)
        {
            // Every cached renderer is then forced to white, which overrides any restored color
            // that was not white.
            foreach(SpriteRenderer renderer in spriteRenderers)
            {
                if(renderer != null)
                {
                    //如果渲染器的颜色不是白色，重置为白色
                    if(renderer.color != Color.white)
                    {
                        renderer.color = Color.white;
                    }
                }
            }
        }
        
        // 恢复非减速状态
        isSlowed = false;
        // Clearing the handle tells ApplySlowEffect and Die that no slow is running.
        slowEffectCoroutine = null;
    }

    protected virtual void Die()
    {
        // Set first, so hits arriving during the death animation return true at once and Update
        // stops.
        isDead = true;
        
        // 停止所有减速效果
        if(slowEffectCoroutine != null)
        {
            StopCoroutine(slowEffectCoroutine);
            slowEffectCoroutine = null;
        }
        
        // 恢复动画速度
        if (animator != null)
        {
            // Speed is forced to 1 rather than originalAnimationSpeed, so the death animation
            // plays at normal rate.
            animator.speed = 1;
        }
        
        // 恢复颜色
        if(spriteRenderers != null)
        {
            foreach(SpriteRenderer renderer in spriteRenderers)
            {
                if(renderer != null)
                {
                    renderer.color = Color.white;
                }
            }
        }

        isSlowed = false;

        // 清除所有发光效果
        if (ShaderManager.Instance != null)
        {
            ShaderManager.Instance.RemoveAllMaterialEffects(gameObject);
        }
        
        // 如果有防具，播放防具破碎效果
        if (armorType != ArmorType.None && currentArmorObject != null)
        {
            // Armor still on the zombie breaks with its sound and effect on death.
            DestroyArmor();
        }
        
        // 根据是否烧焦选择不同的死亡动画
        if (isCharred)
        {
            // isCharred, set by TakeExplosionDamage or SetCharred, picks the burnt death trigger.
            animator.SetTrigger("CharredDie");
        }
        else
        {
            animator.SetTrigger("Die");
        }

        Collider2D collider = GetComponent<Collider2D>();
        if (collider != null)
        {
            // With the collider off, the dead zombie no longer takes part in physics queries or
            // collisions.
            collider.enabled = false;
        }
        if (ZombieManager.Instance != null)
        {
            // The manager is told of the defeat here, at death, not when the object is pooled.
            ZombieManager.Instance.ZombieDefeated();
        }
        // The return to the pool waits for deathAnimationTime.
        StartCoroutine(ReturnToPool());
    }

    public virtual void SetCharred()
    {
        isCharred = true;
    }
    // 确认动画参数存在的辅助方法
    protected virtual bool HasAnimatorParameter(string paramName)
    {
        if (animator == null)
        {
            return false;
        }
        
        // A linear scan of the controller's parameters; both Safe methods below repeat it on every
        // call.
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName)
            {
                return true;
            }
        }
        
        return false;
    }
    
    // 安全设置动画布尔值，只有在参数存在时才会执行
    public void SetAnimBoolSafe(string paramName, bool value)
    {
        if (animator != null && HasAnimatorParameter(paramName))
        {
            animator.SetBool(paramName, value);
        }
    }
    
    // 安全触发动画触发器，只有在参数存在时才会执行
    public void TriggerAnimSafe(string triggerName)
    {
        if (animator != null && HasAnimatorParameter(triggerName))
        {
            animator.SetTrigger(triggerName);
        }
    }
    /// <summary>
    /// Brings a pooled zombie back to its fresh state; ReturnToPool and RecycleZombie call it after
    /// handing the object back.
    /// </summary>
    public virtual void ResetZombie()
    {
        isDead = false;
        isAttacking = false;
        isCharred = false;
        isSlowed = false;
        // Hit points are reset to the value set in the Inspector, as taken in Awake.
        hitPoints = configuredHitPoints;
        targetPlant = null;

        if(slowEffectCoroutine != null)
        {
            StopCoroutine(slowEffectCoroutine);
            slowEffectCoroutine = null;
        }
        
        if (animator != null)
        {
            animator.speed = 1f;
            originalAnimationSpeed = 1f;
        }

        // 重置防具状态
        if (armorType != ArmorType.None)
        {
            // Armor health and state are restored before SetupArmor, so UpdateArmorSprite picks
            // the Intact sprite.
            currentArmorHitPoints = armorHitPoints;
            armorState = ArmorDamageState.Intact;
            
            // 重新设置防具
            if (damagedArmorPrefab != null)
            {
                // SetupArmor returns any leftover armor object before taking a new one from the
                // pool.
                SetupArmor();
            }
        }

        // 清除发光效果
        if (ShaderManager.Instance != null)
        {
            ShaderManager.Instance.RemoveAllMaterialEffects(gameObject);
        }

        Collider2D collider = GetComponent<Collider2D>();
        if (collider != null)
        {
            collider.enabled = true;
        }

        if (animator != null)
        {
            animator.SetBool("IsAttacking", false);
            // Clearing pending death triggers keeps a reused zombie from replaying its death
            // animation.
            animator.ResetTrigger("Die"); // 重置死亡trigger
            animator.ResetTrigger("CharredDie"); // 重置烧焦死亡trigger
        }

        // 通过foreach循环检查每个渲染器是否为null
        if (spriteRenderers != null)
        {
            foreach (SpriteRenderer renderer in spriteRenderers)
            {
                if (renderer != null)
                {
                    renderer.color = Color.white;
                }
            }
        }
    }
    
    /// <summary>
    /// Started only from Die; it hands the object back to the pool and then resets it.
    /// </summary>
    IEnumerator ReturnToPool()
    {
        // 使用配置的死亡动画时间
        yield return new WaitForSeconds(deathAnimationTime);
        ObjectPoolManager.Instance.ReturnObjectToPool(this.gameObject);
        ResetZombie();
    }

    /// <summary>
    /// Draws the same ray as DetectPlant in the editor, for tuning rayOriginOffset and
    /// detectDistance.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = rayGizmoColor;
        Vector2 rayOrigin = (Vector2)transform.position + rayOriginOffset;
        Gizmos.DrawLine(rayOrigin, rayOrigin + rayDirection * detectDistance);
    }

    void OnDrawGizmosSelected()
    {
        // Full alpha when selected, plus markers at the ray origin and the armor mount.
        Gizmos.color = new Color(rayGizmoColor.r, rayGizmoColor.g, rayGizmoColor.b, 1f);
        Vector2 rayOrigin = (Vector2)transform.position + rayOriginOffset;
        Gizmos.DrawLine(rayOrigin, rayOrigin + rayDirection * detectDistance);
        Gizmos.DrawSphere(rayOrigin, 0.05f);

        // 绘制防具挂载点
        if (armorMount != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(armorMount.position, 0.1f);
        }
    }
    
    /// <summary>
    /// 获取特效挂载点位置
    /// </summary>
    /// <returns>特效挂载点世界坐标位置</returns>
    public Vector3 GetEffectMountPosition()
    {
        // Falls back to the default offset when no mount exists.
        if (effectMount != null)
        {
            return effectMount.position;
        }
        else
        {
            return transform.position + defaultEffectOffset;
        }
    }
    
    /// <summary>
    /// 获取防具挂载点位置
    /// </summary>
    /// <returns>防具挂载点世界坐标位置</returns>
    public Vector3 GetArmorMountPosition()
    {
        if (armorMount != null)
        {
            return armorMount.position;
        }
        else
        {
            return transform.position;
        }
    }

    /// <summary>
    /// Lets other code skip zombies that are dying or being recycled.
    /// </summary>
    public virtual bool IsDead()
    {
        return isDead;
    }
    /// <summary>
    /// 回收僵尸（用于非战斗清理，如PowerOver时）
    /// </summary>
    public virtual void RecycleZombie()
    {
        // Returns at once if already dead, so a zombie inside its death delay is left to its
        // pending ReturnToPool. Otherwise StopAllCoroutines below halts the slow coroutine along
        // with any other, and ResetZombie later restores speed and colors.
        if (isDead) return;
        
        // 标记为已死亡
        isDead = true;
        
        // 停止所有协程
        StopAllCoroutines();
        
        // 清除所有效果
        if (ShaderManager.Instance != null)
        {
            ShaderManager.Instance.RemoveAllMaterialEffects(gameObject);
        }
        
        // 销毁防具对象
        if (armorType != ArmorType.None && currentArmorObject != null)
        {
            // The armor is put away without the break sound or effect that DestroyArmor plays.
            if (ObjectPoolManager.Instance != null)
            {
                ObjectPoolManager.Instance.ReturnObjectToPool(currentArmorObject);
            }
            else
            {
                Destroy(currentArmorObject);
            }
            currentArmorObject = null;
        }
        
        // 回收僵尸
        Collider2D collider = GetComponent<Collider2D>();
        if (collider != null)
        {
            collider.enabled = false;
        }
        
        // Whether the object is pooled or destroyed, ResetZombie runs afterwards; unlike Die, no
        // ZombieDefeated notice is sent.
        if (ObjectPoolManager.Instance != null)
        {
            ObjectPoolManager.Instance.ReturnObjectToPool(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
        
        // 重置僵尸状态（为下次使用做准备）
        ResetZombie();
    }
}
