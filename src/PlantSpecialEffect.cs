/*
 * Applies one of four effects to a zombie that bites the plant this sits on, with OnBitten as the
 * entry point. Each accepted zombie goes into affectedZombies for the length of its effect, so
 * further bites by it in that window trigger nothing. A coroutine per bite first spawns the
 * optional visual. It then slows, poisons, freezes or charms the zombie, and at the end it returns
 * the visual to the pool and removes the zombie from that list. Charming adds two coroutines: one
 * saves and overrides the zombie's targeting fields and layer and deals its final damage, and the
 * other moves it and makes it strike other zombies. Destroying this component resets and damages
 * every zombie still in charmedZombies.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 植物特殊效果脚本 - 允许在僵尸被啃食时触发各种特殊效果
/// </summary>
public class PlantSpecialEffect : MonoBehaviour
{
    /// <summary>
    /// Read by OnBitten and by the switch in ApplyEffectCoroutine. 0 skips everything, including
    /// sound. Values above 4 still play the sound and spawn the visual, but no case matches, so no
    /// effect is applied.
    /// </summary>
    [Header("特殊效果设置")]
    [Tooltip("特殊效果类型：0=无效果, 1=减速效果, 2=中毒效果, 3=冰冻效果, 4=魅惑效果")]
    public int effectType = 0;
    
    /// <summary>
    /// An empty key skips both the per-bite visual and the extra visual spawned when a charm
    /// starts.
    /// </summary>
    [Tooltip("特效预制体的键值，使用EffectManager中注册的特效名称")]
    public string effectKey = "";
    
    /// <summary>
    /// If the key is empty or there is no AudioManager, the sound is skipped and the effect is
    /// still applied.
    /// </summary>
    [Header("音频设置")]
    [Tooltip("被啃食时播放的音效键值，使用AudioManager中注册的音效名称")]
    public string audioKey = "";
    
    [Tooltip("音效音量倍数")]
    [Range(0.1f, 2.0f)]
    public float audioVolume = 1.0f;
    
    /// <summary>
    /// Chooses PlayRandomPitchSFX with minPitch and maxPitch over plain PlaySFX. The two Range
    /// attributes meet at 1.0, so Inspector values keep minPitch at or below maxPitch.
    /// </summary>
    [Tooltip("是否使用随机音调播放")]
    public bool useRandomPitch = false;
    
    [Tooltip("最小音调值（仅在useRandomPitch=true时使用）")]
    [Range(0.5f, 1.0f)]
    public float minPitch = 0.9f;
    
    [Tooltip("最大音调值（仅在useRandomPitch=true时使用）")]
    [Range(1.0f, 1.5f)]
    public float maxPitch = 1.1f;
    
    /// <summary>
    /// All four effects derive from this: the wait for slow and freeze, the number of poison ticks,
    /// and the charm lifetime. It is also how long a zombie stays in affectedZombies.
    /// </summary>
    [Header("效果参数")]
    [Tooltip("效果持续时间（秒）")]
    public float effectDuration = 3.0f;
    
    /// <summary>
    /// Passed as the speed factor to ApplySlowEffect for effect 1 only. The freeze effect passes 0
    /// instead.
    /// </summary>
    [Tooltip("动画速度修改值（小于1减速，大于1加速）")]
    [Range(0f, 2.0f)]
    public float animationSpeedModifier = 0.5f;
    
    [Tooltip("特效生成位置偏移（仅在僵尸没有特效挂载点时使用）")]
    public Vector3 effectOffset = new Vector3(0f, 0.5f, 0f);
    
    /// <summary>
    /// Rounded to whole damage per poison tick, so 1.4 deals 1 and 1.6 deals 2.
    /// </summary>
    [Tooltip("效果强度（可用于伤害或其他效果）")]
    [Range(0.1f, 10f)]
    public float effectIntensity = 1.0f;
    
    /// <summary>
    /// Tint passed to ApplySlowEffect for effect 1. The freeze effect uses a fixed pale blue
    /// instead.
    /// </summary>
    [Header("减速效果设置")]
    [Tooltip("减速效果颜色")]
    public Color slowEffectColor = new Color(0.5f, 0.5f, 1f, 1f);
    
    /// <summary>
    /// Written straight over every child SpriteRenderer's color when a charm starts. Both charm
    /// teardown paths write white back, not the colors that were there before.
    /// </summary>
    [Header("魅惑效果设置")]
    [Tooltip("魅惑效果颜色")]
    public Color charmEffectColor = new Color(1f, 0.5f, 1f, 1f);
    
    /// <summary>
    /// Scales the charmed zombie's own attackDamage, with rounding: 10 at a multiplier of 1.5
    /// becomes 15.
    /// </summary>
    [Tooltip("魅惑状态下僵尸的攻击力倍率")]
    [Range(0.1f, 20f)]
    public float charmDamageMultiplier = 1.0f;
    
    /// <summary>
    /// Written into the zombie's detectDistance while it is charmed, and doubled as the radius of
    /// the target search: 1.2 searches within 2.4 units.
    /// </summary>
    [Tooltip("魅惑状态下僵尸的检测距离")]
    public float charmDetectDistance = 1.2f;
    
    // 引用BasePlant脚本
    private BasePlant basePlant;
    
    // 存储当前被影响的僵尸，避免重复应用效果
    private List<BaseZombie> affectedZombies = new List<BaseZombie>();
    
    // 被魅惑的僵尸列表
    private List<BaseZombie> charmedZombies = new List<BaseZombie>();
    
    /// <summary>
    /// Without a BasePlant the error is logged and the sweep coroutine never starts. OnBitten still
    /// works, because it does not use basePlant.
    /// </summary>
    private void Awake()
    {
        // 获取BasePlant组件引用
        basePlant = GetComponent<BasePlant>();
        if (basePlant == null)
        {
            Debug.LogError("PlantSpecialEffect需要附加到带有BasePlant组件的游戏对象上");
        }
        else
        {
            // 启动协程以定期清理受影响的僵尸列表
            StartCoroutine(CleanAffectedZombiesList());
        }
    }
    
    /// <summary>
    /// Charmed zombies are cleared before coroutines stop, so none outlives the plant with its
    /// charm layer and flag still set.
    /// </summary>
    private void OnDestroy()
    {
        // 清理所有魅惑效果
        ClearAllCharmedZombies();
        
        // 停止所有协程
        StopAllCoroutines();
    }
    
    /// <summary>
    /// 清理所有魅惑僵尸
    /// </summary>
    private void ClearAllCharmedZombies()
    {
        // 创建一个新的列表避免在迭代时修改集合
        List<BaseZombie> zombiesToClear = new List<BaseZombie>(charmedZombies);
        
        // Each charmed zombie that is still alive has its tint, flag, layer and animation flags
        // reset. It is then hit with twice its hit points, so 270 hit points means 540 damage.
        foreach (BaseZombie zombie in zombiesToClear)
        {
            if (zombie != null && !zombie.IsDead())
            {
                // 恢复颜色
                SpriteRenderer[] renderers = zombie.GetComponentsInChildren<SpriteRenderer>();
                if (renderers != null)
                {
                    foreach (SpriteRenderer renderer in renderers)
                    {
                        if (renderer != null)
                        {
                            renderer.color = Color.white;
                        }
                    }
                }
                
                // 关键：重置僵尸状态，确保僵尸不会继续保持魅惑状态
                zombie.isCharmed = false;
                // Puts the zombie back on the layer that Zombie-layer overlap queries, such as the
                // chase search, look for.
                zombie.gameObject.layer = LayerMask.NameToLayer("Zombie");
                zombie.SetAnimBoolSafe("IsWalking", false);
                zombie.SetAnimBoolSafe("IsAttacking", false);
                
                // 摧毁僵尸  
                zombie.TakeDamage(zombie.hitPoints*2,true);
            }
        }
        charmedZombies.Clear();
    }
    
    /// <summary>
    /// 当僵尸啃食植物时触发
    /// </summary>
    public void OnBitten(BaseZombie zombie)
    {
        // 效果类型为0或僵尸为null时不触发效果
        if (effectType == 0 || zombie == null)
            return;
            
        // 如果僵尸已经受到效果影响，不重复应用
        if (affectedZombies.Contains(zombie))
            return;
            
        // 将僵尸添加到受影响列表
        affectedZombies.Add(zombie);
        
        // 播放效果音效
        PlayEffectSound();
        
        // 应用特殊效果
        ApplySpecialEffect(zombie);
    }
    
    /// <summary>
    /// 播放效果音效
    /// </summary>
    private void PlayEffectSound()
    {
        // Called once per accepted bite, just before the effect coroutine starts. A zombie already
        // in affectedZombies reaches neither this nor the effect.
        if (!string.IsNullOrEmpty(audioKey) && AudioManager.Instance != null)
        {
            if (useRandomPitch)
            {
                AudioManager.Instance.PlayRandomPitchSFX(audioKey, minPitch, maxPitch, audioVolume);
            }
            else
            {
                AudioManager.Instance.PlaySFX(audioKey, audioVolume);
            }
        }
    }
    
    /// <summary>
    /// 应用特殊效果
    /// </summary>
    private void ApplySpecialEffect(BaseZombie zombie)
    {
        // 启动协程，应用效果并管理时间
        StartCoroutine(ApplyEffectCoroutine(zombie));
    }
    
    /// <summary>
    /// 应用效果的协程
    /// </summary>
    private System.Collections.IEnumerator ApplyEffectCoroutine(BaseZombie zombie)
    {
        // The zombie stays in affectedZombies until the last line, so the waits below also set how
        // long repeat bites by the same zombie are ignored.
        if (zombie == null) yield break;
        
        // 创建效果特效
        GameObject effectInstance = null;
        // The visual is parented to the zombie's effectMount at its mount position. The reference
        // is kept so it can be handed back to the pool once the effect's wait ends.
        if (!string.IsNullOrEmpty(effectKey) && EffectManager.Instance != null)
        {
            Vector3 effectPosition = zombie.GetEffectMountPosition();
            effectInstance = EffectManager.Instance.PlayEffect(
                effectKey, 
                effectPosition, 
                Quaternion.identity, 
                zombie.effectMount, // 将特效挂载到僵尸身上，确保跟随僵尸移动
                false,              // 非UI特效
                2.0f                // 自动销毁时间
            );
        }
        
        switch (effectType)
        {
            case 1: // 减速效果
                // 应用减速效果并设置持续时间和颜色
                zombie.ApplySlowEffect(animationSpeedModifier, effectDuration, slowEffectColor);
                
                // 等待效果持续时间结束
                yield return new WaitForSeconds(effectDuration);
                // 注意：不需要手动重置速度，因为ApplySlowEffect内部会设置自动重置协程
                break;
                
            // Tick count is effectDuration times two, with the loop test rounding up any fraction.
            // 3.0 gives i = 0..5, six ticks over 3 seconds; 2.3 gives a bound of 4.6, so five
            // ticks.
            case 2: // 中毒效果（持续伤害）
                // 每0.5秒一次伤害
                for (int i = 0; i < effectDuration * 2f; i++)
                {
                    // Covers a zombie destroyed between ticks; the loop still runs its remaining
                    // waits before cleanup.
                    if (zombie != null)
                    {
                        zombie.TakeDamage(Mathf.RoundToInt(effectIntensity), true);
                    }
                    yield return new WaitForSeconds(0.5f);
                }
                break;
                
            // Same call as the slow effect, but with a factor of 0 and a fixed tint, ignoring
            // animationSpeedModifier and slowEffectColor.
            case 3: // 冰冻效果（与减速类似但更强）
                zombie.ApplySlowEffect(0, effectDuration, new Color(0.7f, 0.9f, 1f, 1f));
                
                // 等待效果持续时间结束
                yield return new WaitForSeconds(effectDuration);
                break;
                
            // The charm behaviour runs as its own coroutine in parallel. This coroutine only times
            // the visual and the affectedZombies entry, and both end after effectDuration, about
            // when the charm coroutine deals its final damage.
            case 4: // 魅惑效果
                // 应用魅惑视觉效果
                ApplyCharmColorEffect(zombie);
                
                // 启动魅惑行为逻辑
                StartCoroutine(ApplyCharmBehavior(zombie));
                
                // 等待效果持续时间结束
                yield return new WaitForSeconds(effectDuration);
                break;
        }
        
        // 效果结束，销毁特效
        if (effectInstance != null && EffectManager.Instance != null)
        {
            EffectManager.Instance.ReturnEffectToPool(effectInstance);
        }
        
        // 从受影响列表中移除僵尸
        affectedZombies.Remove(zombie);
    }
    
    /// <summary>
    /// 定期清理已死亡或不存在的僵尸引用
    /// </summary>
    private System.Collections.IEnumerator CleanAffectedZombiesList()
    {
        // Every 5 seconds it drops entries whose zombie object has been destroyed. The lambda uses
        // Unity's overloaded null comparison, so destroyed objects count as null.
        while (true)
        {
            yield return new WaitForSeconds(5.0f);
            
            // 移除空引用
            affectedZombies.RemoveAll(zombie => zombie == null);
        }
    }
    
    /// <summary>
    /// 应用魅惑颜色效果
    /// </summary>
    private void ApplyCharmColorEffect(BaseZombie zombie)
    {
        if (zombie == null) return;
        
        // 对于魅惑效果，直接使用配置的颜色
        SpriteRenderer[] renderers = zombie.GetComponentsInChildren<SpriteRenderer>();
        if (renderers != null)
        {
            foreach (SpriteRenderer renderer in renderers)
            {
                if (renderer != null)
                {
                    // 直接应用魅惑颜色，不考虑原始颜色
                    renderer.color = charmEffectColor;
                }
            }
        }
    }
    
    /// <summary>
    /// 应用魅惑行为逻辑 - 让僵尸暂时为玩家工作
    /// </summary>
    private System.Collections.IEnumerator ApplyCharmBehavior(BaseZombie zombie)
    {
        // Registers the zombie so OnDestroy can reach it and saves the four fields about to
        // change. The rest is wrapped in try/finally, so list removal and field restore follow the
        // charm body.
        if (zombie == null) yield break;
        
        // 将僵尸添加到魅惑列表
        if (!charmedZombies.Contains(zombie))
        {
            charmedZombies.Add(zombie);
        }
        
        // 保存僵尸原始属性
        Vector2 originalRayDirection = zombie.rayDirection;
        float originalDetectDistance = zombie.detectDistance;
        int originalAttackDamage = zombie.attackDamage;
        
        // 保存原始层级
        int originalLayer = zombie.gameObject.layer;
        
        try 
        {
            // 修改僵尸属性，让它攻击同类
            zombie.rayDirection = Vector2.right;
            zombie.detectDistance = charmDetectDistance;
            zombie.attackDamage = Mathf.RoundToInt(originalAttackDamage * charmDamageMultiplier);
            
            // 仅改变僵尸射线层级
            int charmedZombieLayer = LayerMask.NameToLayer("CharmZombie");
            
            // 如果CharmZombie层级不存在或不在0-31范围内，尝试使用Player层级
            if (charmedZombieLayer < 0 || charmedZombieLayer > 31)
            {
                // NameToLayer returns -1 for an unknown name, and 31 is the highest layer index.
                // The chain falls back from CharmZombie to Player and then to Default (0).
                Debug.LogWarning("CharmZombie层级不存在，临时使用Player层级。请在Unity编辑器的Layer设置中添加CharmZombie层级(0-31范围内)。");
                charmedZombieLayer = LayerMask.NameToLayer("Player");
                
                // 如果连Player层级都不存在，使用0（Default层级）
                if (charmedZombieLayer < 0)
                {
                    Debug.LogWarning("Player层级也不存在，使用默认层级0");
                    charmedZombieLayer = 0;
                }
            }
            
            // 设置僵尸的层级以便单独控制
            zombie.gameObject.layer = charmedZombieLayer;
            
            // 额外生成一个魅惑特效作为视觉反馈
            if (!string.IsNullOrEmpty(effectKey) && EffectManager.Instance != null)
            {
                // 在僵尸头顶生成额外的魅惑特效
                Vector3 charmEffectPosition = zombie.GetEffectMountPosition() + new Vector3(0, 0.5f, 0);
                // This second visual sits 0.5 above the mount point, is flagged as UI and is not
                // parented. No reference is kept, so it depends on its 2-second auto-destroy.
                EffectManager.Instance.PlayEffect(
                    effectKey, 
                    charmEffectPosition, 
                    Quaternion.identity, 
                    null,  // 不挂载到僵尸，让它留在原地
                    true,  // UI特效
                    2.0f   // 自动销毁时间
                );
            }
            
            // 启动协程，使被魅惑的僵尸主动攻击其他僵尸
            StartCoroutine(ChaseOtherZombies(zombie, effectDuration));
            
            // 等待效果持续时间结束
            yield return new WaitForSeconds(effectDuration);
            
            // 效果结束后让僵尸死亡
            if (zombie != null && !zombie.IsDead())
            {
                // 触发僵尸死亡
                zombie.TakeDamage(zombie.hitPoints * 2, true); // 造成更高的伤害确保死亡
            }
        }
        finally 
        {
            // 确保无论如何都恢复僵尸状态，防止状态残留
            
            // 从魅惑列表中移除
            if (charmedZombies.Contains(zombie))
            {
                // The finally block first removes the list entry. If the zombie survived, it deals
                // ten times its hit points and whitens its sprites. Last, it writes the saved
                // fields back.
                charmedZombies.Remove(zombie);
            }

            // 确保僵尸已经死亡，而不仅仅是停止魅惑行为
            if (zombie != null && !zombie.IsDead())
            {
                // 再次确保僵尸死亡，即使魅惑效果中断
                zombie.TakeDamage(zombie.hitPoints * 10, true); // 使用超高伤害确保死亡
                
                // 确保颜色回到原色
                SpriteRenderer[] renderers = zombie.GetComponentsInChildren<SpriteRenderer>();
                if (renderers != null)
                {
                    foreach (SpriteRenderer renderer in renderers)
                    {
                        if (renderer != null)
                        {
                            renderer.color = Color.white;
                        }
                    }
                }
            }

            // 写回保存的原始属性，回到对象池的僵尸不再保持魅惑状态
            if (zombie != null)
            {
                zombie.rayDirection = originalRayDirection;
                zombie.detectDistance = originalDetectDistance;
                zombie.attackDamage = originalAttackDamage;
                zombie.gameObject.layer = originalLayer;
                // ChaseOtherZombies set this true. It is reset here whether or not that coroutine
                // reached its own reset, for example when it stopped early for lack of a Zombie
                // layer.
                zombie.isCharmed = false;
            }
        }
    }
    
    /// <summary>
    /// 控制被魅惑僵尸主动攻击其他僵尸
    /// </summary>
    private System.Collections.IEnumerator ChaseOtherZombies(BaseZombie charmedZombie, float duration)
    {
        // Runs once per frame for up to duration seconds, or until the charmed zombie is destroyed
        // or dead. Each pass looks for the nearest living zombie on the Zombie layer within twice
        // charmDetectDistance. It strikes that zombie when it is within attackRange and the
        // cooldown allows, otherwise walks toward it, and with no target drifts right.
        if (charmedZombie == null) yield break;
        
        // 设置为魅惑状态
        charmedZombie.isCharmed = true;
        
        // 固定行走速度，更慢一些
        float moveSpeed = 0.5f;
        // Each strike is followed by a 0.5-second pause. The 1.0 cooldown, measured from the
        // strike, keeps strikes at least a second apart.
        float attackCooldown = 1.0f;
        // Read once at the start, so later changes to the zombie's attackRange do not affect this
        // chase.
        float attackRange = charmedZombie.attackRange;
        
        // 记录当前是否可以攻击和移动
        bool canMove = true;
        bool isAttacking = false;
        
        // 获取Zombie层级掩码用于检测
        int zombieLayerInt = LayerMask.NameToLayer("Zombie");
        
        // Without a Zombie layer the chase ends at once, and isCharmed stays true until
        // ApplyCharmBehavior's finally block resets it.
        if (zombieLayerInt < 0)
        {
            Debug.LogWarning("找不到Zombie层级，无法正确检测其他僵尸");
            yield break;
        }
        
        // 使用层级掩码确保只检测僵尸层级
        int zombieLayerMask = 1 << zombieLayerInt;
        
        // 记录开始时间，用于管理总持续时间
        float startTime = Time.time;
        // elapsedTime is updated at the top of each pass, so the loop test sees the value from the
        // previous pass, and one pass can start just after duration is reached.
        float elapsedTime = 0f;
        float lastAttackTime = 0f;
        
        while (elapsedTime < duration && charmedZombie != null && !charmedZombie.IsDead())
        {
            elapsedTime = Time.time - startTime;
            
            // 查找检测范围内的所有僵尸
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(
                charmedZombie.transform.position, 
                charmDetectDistance * 2.0f, // 扩大检测范围
                zombieLayerMask
            );
            
            // 找到最近的有效僵尸目标
            BaseZombie nearestZombie = null;
            float nearestDistance = float.MaxValue;
            
            foreach (var hitCollider in hitColliders)
            {
                BaseZombie targetZombie = hitCollider.GetComponent<BaseZombie>();
                // Skips the charmed zombie itself and dead ones. Distance is measured between
                // transform positions, not collider edges, so the attackRange test compares centre
                // distances.
                if (targetZombie != null && targetZombie != charmedZombie && !targetZombie.IsDead())
                {
                    float distance = Vector2.Distance(charmedZombie.transform.position, targetZombie.transform.position);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestZombie = targetZombie;
                    }
                }
            }
            
            // 如果找到目标僵尸
            if (nearestZombie != null)
            {
                // 如果目标在攻击范围内
                if (nearestDistance <= attackRange)
                {
                    // 只有在没有攻击时才启动新的攻击
                    if (!isAttacking && Time.time - lastAttackTime >= attackCooldown)
                    {
                        // Animation flags, damage and the attack time are all set in one step. The
                        // coroutine then pauses 0.5 seconds, during which there is no movement and
                        // no new search.
                        isAttacking = true;
                        canMove = false;
                        
                        // 设置动画
                        charmedZombie.SetAnimBoolSafe("IsWalking", false);
                        charmedZombie.SetAnimBoolSafe("IsAttacking", true);
                        charmedZombie.TriggerAnimSafe("Attack");
                        
                        // 对目标造成伤害
                        nearestZombie.TakeDamage(charmedZombie.attackDamage, true);
                        
                        lastAttackTime = Time.time;
                        
                        // 等待攻击动画完成
                        yield return new WaitForSeconds(0.5f);
                        
                        // 完成攻击
                        isAttacking = false;
                        canMove = true;
                        
                        charmedZombie.SetAnimBoolSafe("IsAttacking", false);
                    }
                }
                else if (canMove)
                {
                    // 向目标移动
                    charmedZombie.SetAnimBoolSafe("IsWalking", true);
                    // Moves 0.5 units per second toward the target on every axis by writing the
                    // transform directly, not through physics.
                    charmedZombie.SetAnimBoolSafe("IsAttacking", false);
                    
                    // 计算移动方向
                    Vector3 moveDirection = (nearestZombie.transform.position - charmedZombie.transform.position).normalized;
                    
                    // 移动僵尸
                    charmedZombie.transform.position += moveDirection * moveSpeed * Time.deltaTime;
                    
                    // 根据移动方向设置朝向
                    if (moveDirection.x > 0)
                    {
                        // Facing comes from the sign of the x scale: positive faces right and
                        // negative faces left. A purely vertical move keeps the current facing.
                        charmedZombie.transform.localScale = new Vector3(
                            Mathf.Abs(charmedZombie.transform.localScale.x), 
                            charmedZombie.transform.localScale.y, 
                            charmedZombie.transform.localScale.z);
                    }
                    else if (moveDirection.x < 0)
                    {
                        charmedZombie.transform.localScale = new Vector3(
                            -Mathf.Abs(charmedZombie.transform.localScale.x), 
                            charmedZombie.transform.localScale.y, 
                            charmedZombie.transform.localScale.z);
                    }
                }
            }
            else if (canMove)
            {
                // 如果没有找到目标，就继续向右移动
                charmedZombie.SetAnimBoolSafe("IsWalking", true);
                // Drifts at half the chase speed, 0.25 units per second, straight right, with
                // facing forced right.
                charmedZombie.SetAnimBoolSafe("IsAttacking", false);
                
                // 向右移动
                charmedZombie.transform.position += Vector3.right * moveSpeed * 0.5f * Time.deltaTime;
                
                // 强制朝向右方
                charmedZombie.transform.localScale = new Vector3(
                    Mathf.Abs(charmedZombie.transform.localScale.x), 
                    charmedZombie.transform.localScale.y, 
                    charmedZombie.transform.localScale.z);
            }
            
            // One pass per frame, which the Time.deltaTime scaling of both moves relies on.
            yield return null;
        }
        
        // 恢复僵尸状态
        if (charmedZombie != null && !charmedZombie.IsDead())
        {
            // 恢复魅惑状态标记
            charmedZombie.isCharmed = false;
        }
    }
}
