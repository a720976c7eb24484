/*
 * Drives one boss zombie that crosses the lawn leftward on a timed state machine. Each live frame,
 * Update advances the clocks, applies rage once health falls to the threshold and checks the
 * screen bounds. It then runs one handler: Moving, Dashing, Cooling, Crashed, Reversing or Paused.
 * The inherited zombie Update runs only in Moving, Cooling and Crashed. Dashes lerp along a line,
 * steer toward the nearest plant in a small circle ahead and crush it on contact, while normal
 * attacks use a larger circle and set the base class's private target field by reflection. Awake
 * snapshots the tunable numbers so ResetZombie can undo rage before reuse.
 */
using UnityEngine;
using System.Reflection;

public class DaveIceCarBoss : BaseZombie
{
    // 冰车Boss特殊属性
    [Header("冰车Boss特殊属性")]
    [Tooltip("冰车Boss血量")]
    [SerializeField] private int bossHitPoints = 300000;
    /// <summary>
    /// World units per second leftward while Moving; Cooling uses 70 percent of it, and the dash
    /// and reverse speeds are multiples of it, so changing it shifts all three.
    /// </summary>
    [Tooltip("冰车移动速度")]
    [SerializeField] private float moveSpeed = 1.5f;
    /// <summary>
    /// Dash speed is moveSpeed times this; with the defaults 1.5 × 3 = 4.5 units per second, so the
    /// 5-unit dash lasts about 1.11 seconds.
    /// </summary>
    [Tooltip("冰车冲刺速度倍率")]
    [SerializeField] private float dashSpeedMultiplier = 3.0f;
    /// <summary>
    /// Length of the default leftward dash and the numerator of the dash duration; a plant found
    /// mid-dash replaces the end point but not the duration.
    /// </summary>
    [Tooltip("冰车冲刺距离")]
    [SerializeField] private float dashDistance = 5f;
    /// <summary>
    /// Seconds, used twice: as the length of the Cooling phase and as the wait in Moving measured
    /// from when Cooling ended, so a full cycle between dashes takes about twice this value. Rage
    /// halves it.
    /// </summary>
    [Tooltip("冰车冲刺冷却时间")]
    [SerializeField] private float dashCooldown = 2000f;
    /// <summary>
    /// Damage a crushed plant takes in one hit at the end of a dash.
    /// </summary>
    [Tooltip("冰车撞击伤害")]
    [SerializeField] private int crashDamage = 100;
    /// <summary>
    /// Fraction of bossHitPoints at or below which rage fires; 0.5 with 300000 triggers at 150000
    /// hit points, and a value of 1 would trigger on the first live frame.
    /// </summary>
    [Tooltip("冰车特殊攻击触发血量阈值(百分比)")]
    [SerializeField] private float specialAttackHealthThreshold = 0.5f;
    /// <summary>
    /// Passed to EffectManager.PlayEffect at the crushed plant's position.
    /// </summary>
    [Tooltip("冰车撞击特效名称")]
    [SerializeField] private string crashEffectName = "car_crash";
    /// <summary>
    /// The three sound names here go to AudioManager.PlaySFX; a null or empty name makes the
    /// matching play helper skip the call.
    /// </summary>
    [Tooltip("冰车移动音效名称")]
    [SerializeField] private string moveAudioName = "car_engine";
    [Tooltip("冰车冲刺音效名称")]
    [SerializeField] private string dashAudioName = "car_dash";
    [Tooltip("冰车撞击音效名称")]
    [SerializeField] private string crashAudioName = "car_crash";
    
    // 上下移动设置
    [Header("移动轨迹设置")]
    [Tooltip("是否启用上下移动")]
    [SerializeField] private bool enableVerticalMovement = true;
    /// <summary>
    /// Used only when sine motion is off: vertical units per second, multiplied by
    /// verticalDirection.
    /// </summary>
    [Tooltip("垂直移动速度")]
    [SerializeField] private float verticalMoveSpeed = 0.8f;
    /// <summary>
    /// Largest allowed offset from initialYPosition either way; 1.5 gives a 3-unit band, and the
    /// 0.7 and 0.8 fractions used elsewhere are taken of this value.
    /// </summary>
    [Tooltip("垂直移动范围（最大偏移距离）")]
    [SerializeField] private float verticalMoveRange = 1.5f;
    /// <summary>
    /// Seconds between direction rolls; Start seeds the timer with a random value in [0, interval),
    /// so the first roll comes early by a random amount.
    /// </summary>
    [Tooltip("方向变化频率（秒）")]
    [SerializeField] private float directionChangeInterval = 2.0f;
    [Tooltip("冲刺后是否改变方向")]
    [SerializeField] private bool changeDirectionAfterDash = true;
    
    // 蛇形移动设置
    [Tooltip("是否启用蛇形移动")]
    [SerializeField] private bool enableSinMovement = true;
    /// <summary>
    /// Radians per second fed to Mathf.Sin with timeSinceSpawn; 1.5 gives one full wave about every
    /// 4.19 seconds (2π / 1.5).
    /// </summary>
    [Tooltip("蛇形移动频率")]
    [SerializeField] private float sinFrequency = 1.5f;
    /// <summary>
    /// Peak vertical speed of the sine motion rather than a distance: the sine value is treated as
    /// a velocity and multiplied by deltaTime in MoveInDirection.
    /// </summary>
    [Tooltip("蛇形移动幅度")]
    [SerializeField] private float sinAmplitude = 0.8f;
    
    // 边界行为设置
    [Header("边界行为设置")]
    [Tooltip("是否启用边界碰撞检测")]
    [SerializeField] private bool enableBoundaryCheck = true;
    /// <summary>
    /// World Y at or above which the boss is steered down; all three bounds are world coordinates,
    /// not offsets from the spawn point.
    /// </summary>
    [Tooltip("上边界位置")]
    [SerializeField] private float topBoundary = 4.5f;
    [Tooltip("下边界位置")]
    [SerializeField] private float bottomBoundary = -4.5f;
    /// <summary>
    /// World X at or below which the boss backs up and then pauses.
    /// </summary>
    [Tooltip("左边界位置")]
    [SerializeField] private float leftBoundary = -8f;
    /// <summary>
    /// Units moved right while reversing; at 1.5 × 2 = 3 units per second the default 2 units take
    /// about 0.67 seconds.
    /// </summary>
    [Tooltip("碰到边界后的倒车距离")]
    [SerializeField] private float reverseDistance = 2.0f;
    [Tooltip("倒车速度倍率")]
    [SerializeField] private float reverseSpeedMultiplier = 2.0f;
    /// <summary>
    /// Seconds held in Paused before Moving resumes and RandomizeBehavior runs.
    /// </summary>
    [Tooltip("碰到边界后的暂停时间(秒)")]
    [SerializeField] private float boundaryPauseTime = 5.0f;
    
    // 攻击范围设置
    [Header("攻击范围设置")]
    [Tooltip("圆形攻击检测半径")]
    [SerializeField] private float attackRadius = 3f;
    /// <summary>
    /// Radius of the steering circle during a dash; the normal attack uses attackRadius around the
    /// same center.
    /// </summary>
    [Tooltip("冲刺时的检测半径")]
    [SerializeField] private float dashAttackRadius = 2f;
    /// <summary>
    /// Added to the boss position to get the center of both detection circles; the default places
    /// it 1.5 units to the left, ahead of a left-moving boss.
    /// </summary>
    [Tooltip("攻击检测中心的偏移量（X负值为向左，Y值调整上下位置）")]
    [SerializeField] private Vector2 attackRaycastOffset = new Vector2(-1.5f, 0f);
    
    // 碰撞检测设置
    [Header("碰撞检测设置")]
    [Tooltip("用于检测植物的图层掩码")]
    [SerializeField] private LayerMask plantDetectionLayerMask;
    
    // 冰车状态枚举
    private enum IceCarState
    {
        Moving,     // 正常移动
        Dashing,    // 冲刺中
        Cooling,    // 冷却中
        Crashed,    // 撞击中
        Reversing,  // 倒车中
        Paused      // 暂停中
    }
    
    // 内部状态变量
    private IceCarState iceCarState = IceCarState.Moving;
    /// <summary>
    /// Seconds since StartDash; divided by the dash duration to get the lerp progress.
    /// </summary>
    private float dashTimer = 0f;
    /// <summary>
    /// Seconds spent in Cooling, compared against dashCooldown.
    /// </summary>
    private float dashCooldownTimer = 0f;
    /// <summary>
    /// Time.time when the last Cooling ended. Awake and both resets overwrite it with
    /// -dashCooldown, so on the first Moving frame Time.time - lastDashTime &gt;= dashCooldown
    /// holds and a dash starts at once.
    /// </summary>
    private float lastDashTime = -2000f;
    /// <summary>
    /// Seconds since a crush; Crashed lasts one second.
    /// </summary>
    private float crashRecoveryTimer = 0f;
    /// <summary>
    /// Fixed start of the dash lerp; the target below may change mid-dash but this does not.
    /// </summary>
    private Vector3 dashStartPosition;
    private Vector3 dashTargetPosition;
    private bool hasTriggeredSpecialAttack = false;
    private AudioSource moveAudioSource;
    /// <summary>
    /// Nearest plant found during the current dash; kept across frames and cleared after a crush.
    /// </summary>
    private BasePlant dashTargetPlant;
    // 狂暴前的属性，重置时恢复
    private float baseDashCooldown, baseDashSpeedMultiplier, baseMoveSpeed, baseVerticalMoveSpeed, baseSinFrequency, baseSinAmplitude, baseDirectionChangeInterval;
    
    // 垂直移动状态变量
    private float verticalDirection = 1f;
    /// <summary>
    /// Seconds since the last direction roll.
    /// </summary>
    private float directionChangeTimer = 0f;
    /// <summary>
    /// Spawn Y recorded in Start; sine mode measures the offset from it, and the editor band is
    /// centred on it.
    /// </summary>
    private float initialYPosition = 0f;
    /// <summary>
    /// Vertical distance from the spawn line: sine mode recomputes it from the real position,
    /// linear mode integrates its own velocity into it, and the bounds check can overwrite it.
    /// </summary>
    private float currentVerticalOffset = 0f;
    /// <summary>
    /// Sine phase clock; it runs in every live state, so the wave does not restart after a dash or
    /// pause.
    /// </summary>
    private float timeSinceSpawn = 0f;
    
    // 边界行为状态变量
    private Vector3 reverseStartPosition;
    /// <summary>
    /// End of the reverse lerp, reverseDistance to the right of where reversing began.
    /// </summary>
    private Vector3 reverseTargetPosition;
    private float reverseTimer = 0f;
    private float pauseTimer = 0f;
    
    // 碰撞检测缓存
    private Collider2D[] plantColliders = new Collider2D[10];
    
    // 私有字段定义
    private BasePlant cachedTargetPlant;
    /// <summary>
    /// Animator read once in Awake; the attack code sets its IsAttacking bool.
    /// </summary>
    private Animator cachedAnimator;
    
    // 单例实例
    public static DaveIceCarBoss Instance { get; private set; }

    /// <summary>
    /// A second instance destroys itself and returns before base.Awake, so only the first keeps
    /// Instance and runs the setup below.
    /// </summary>
    protected override void Awake()
    {
        // 初始化单例
        if (Instance != null && Instance != this)
        {
            Debug.Log("检测到场景中已有戴夫冰车Boss实例，销毁当前对象");
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        
        // 调用父类Awake
        base.Awake();
        
        // 强制设置冰车Boss特有的血量和属性
        hitPoints = bossHitPoints;
        // These assignments come after base.Awake and replace what it set; attackDamage is used
        // both for the direct hit on starting an attack and for each animation-event hit.
        attackDamage = 100;
        lastDashTime = -dashCooldown; // 确保初始可以冲刺
        
        // 记录狂暴前的属性
        baseDashCooldown = dashCooldown;
        // Together with the line above, snapshots the numeric values that rage multiplies and
        // RandomizeBehavior nudges, before either has run, so ResetZombie can copy them back.
        baseDashSpeedMultiplier = dashSpeedMultiplier;
        baseMoveSpeed = moveSpeed;
        baseVerticalMoveSpeed = verticalMoveSpeed;
        baseSinFrequency = sinFrequency;
        baseSinAmplitude = sinAmplitude;
        baseDirectionChangeInterval = directionChangeInterval;
        
        // 初始化发动机音效
        if (moveAudioSource == null)
        {
            // Created only when no source is assigned; it loops at half volume and does not start
            // itself. StopMoveSound and ResetZombie stop it if it is playing.
            moveAudioSource = gameObject.AddComponent<AudioSource>();
            moveAudioSource.loop = true;
            moveAudioSource.playOnAwake = false;
            moveAudioSource.volume = 0.5f;
        }
        
        // 设置植物图层掩码(如果未设置)
        if (plantDetectionLayerMask.value == 0)
        {
            // A mask value of 0 means no layer was chosen in the inspector, so fall back to the
            // layer named Plant.
            plantDetectionLayerMask = LayerMask.GetMask("Plant");
        }
        
        // 随机初始化垂直移动方向
        verticalDirection = Random.value > 0.5f ? 1f : -1f;
        
        // 缓存动画器
        cachedAnimator = GetComponent<Animator>();
    }
    
    /// <summary>
    /// Runs after Awake; records the spawn line that vertical offsets are measured from and
    /// randomizes when the first direction roll comes.
    /// </summary>
    protected override void Start()
    {
        // 确保BaseZombie的初始化逻辑先执行
        base.Start();
        
        // 记录初始Y位置，用于计算垂直移动范围
        initialYPosition = transform.position.y;
        
        // 初始化方向定时器
        directionChangeTimer = Random.Range(0f, directionChangeInterval);
        
        // 播放发动机启动音效
        PlayMoveSound();
    }
    
    /// <summary>
    /// Runs the base initialization, then clears the boss's own state machine and timers.
    /// </summary>
    protected override void InitializeZombie()
    {
        base.InitializeZombie();
        ResetIceCarState();
    }
    
    /// <summary>
    /// Returns to Moving with an immediate dash allowed and rage re-armed; unlike ResetZombie it
    /// leaves the speed values as they are.
    /// </summary>
    private void ResetIceCarState()
    {
        iceCarState = IceCarState.Moving;
        dashTimer = 0f;
        dashCooldownTimer = 0f;
        lastDashTime = -dashCooldown; // 确保初始可以冲刺
        crashRecoveryTimer = 0f;
        hasTriggeredSpecialAttack = false;
        
        // 播放发动机启动音效
        PlayMoveSound();
    }
    
    /// <summary>
    /// Order matters: rage and direction timers update first, the bounds check may switch to
    /// Reversing before the handler runs, the base target is copied for the animation event, and
    /// the inherited Update runs last.
    /// </summary>
    protected override void Update()
    {
        // A dead boss skips everything, including the inherited Update.
        if (IsDead())
        {
            return;
        }
        
        // 增加时间计数器，用于蛇形移动
        timeSinceSpawn += Time.deltaTime;
        
        // 检查是否需要触发特殊攻击
        CheckHealthForSpecialAttack();
        
        // 方向变化计时器
        UpdateDirectionTimer();
        
        // 边界检测 - 不在边界行为状态时检测
        if (enableBoundaryCheck && 
            iceCarState != IceCarState.Reversing && 
            iceCarState != IceCarState.Paused)
        {
            // Skipped while reversing or paused; otherwise the boss, still left of the line at the
            // start of its reverse, would restart the reverse every frame.
            CheckBoundaryCollision();
        }
        
        // 根据当前状态执行不同的逻辑
        switch (iceCarState)
        {
            case IceCarState.Moving:
                UpdateMoving();
                break;
                
            case IceCarState.Dashing:
                UpdateDashing();
                break;
                
            case IceCarState.Cooling:
                UpdateCooling();
                break;
                
            case IceCarState.Crashed:
                UpdateCrashed();
                break;
                
            case IceCarState.Reversing:
                UpdateReversing();
                break;
                
            case IceCarState.Paused:
                UpdatePaused();
                break;
        }
        
        // 获取基类的targetPlant值并缓存
        FieldInfo targetPlantField = typeof(BaseZombie).GetField("targetPlant", 
            BindingFlags.NonPublic | BindingFlags.Instance);
        
        // The base class keeps its target private, so it is read by name each frame; if GetField
        // finds nothing, the cache keeps its last value.
        if (targetPlantField != null)
        {
            cachedTargetPlant = targetPlantField.GetValue(this) as BasePlant;
        }
        
        // 只有在非冲刺、非倒车和非暂停状态下才调用基类的Update
        if (iceCarState != IceCarState.Dashing && 
            iceCarState != IceCarState.Reversing && 
            iceCarState != IceCarState.Paused)
        {
            // The inherited per-frame logic, including its attack, does not run while this class
            // sets the position directly (dash, reverse) or holds it (pause).
            base.Update();
        }
    }
    
    /// <summary>
    /// Fires at most once per life, guarded by the flag. Example: cooldown 2000 → 1000, dash
    /// multiplier 3 → 4.5 and move speed 1.5 → 1.95, so dash speed becomes 8.775 units per second
    /// and the 5-unit dash takes about 0.57 seconds instead of 1.11.
    /// </summary>
    private void CheckHealthForSpecialAttack()
    {
        // 如果血量低于阈值且还没触发特殊攻击
        if (!hasTriggeredSpecialAttack && (float)hitPoints / bossHitPoints <= specialAttackHealthThreshold)
        {
            hasTriggeredSpecialAttack = true;
            // 增加特殊攻击能力，例如减少冲刺冷却、增加速度等
            dashCooldown *= 0.5f;
            dashSpeedMultiplier *= 1.5f;
            moveSpeed *= 1.3f;
            
            // 增加垂直移动的变化
            verticalMoveSpeed *= 1.5f;
            sinFrequency *= 1.3f;
            sinAmplitude *= 1.2f;
            
            // 播放狂暴特效和音效
            if (EffectManager.Instance != null)
            {
                EffectManager.Instance.PlayEffect("boss_rage", transform.position, Quaternion.identity, null, true, 2f);
            }
            
            // 播放狂暴音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlaySFX("boss_rage");
            }
        }
    }
    
    /// <summary>
    /// Runs every live frame in any state, so rolls also happen during dashes and pauses; the range
    /// check after the roll wins when the offset has reached the limit, pointing back toward the
    /// spawn line.
    /// </summary>
    private void UpdateDirectionTimer()
    {
        if (!enableVerticalMovement)
            return;
            
        // 更新方向变化计时器
        directionChangeTimer += Time.deltaTime;
        
        // 如果到达方向变化间隔，随机改变方向
        if (directionChangeTimer >= directionChangeInterval)
        {
            ChangeVerticalDirection();
            directionChangeTimer = 0f;
        }
        
        // 如果接近垂直边界，主动反向
        if (Mathf.Abs(currentVerticalOffset) >= verticalMoveRange)
        {
            // The sign of the offset picks the side: an offset of +1.6 with a range of 1.5 gives a
            // direction of -1.
            verticalDirection = -Mathf.Sign(currentVerticalOffset);
        }
    }
    
    /// <summary>
    /// Example with a range of 1.5: 20 percent of calls keep the current direction; otherwise an
    /// offset above 1.05 forces down, one below -1.05 forces up, and anything between is a coin
    /// flip.
    /// </summary>
    private void ChangeVerticalDirection()
    {
        // 随机切换方向，避免固定模式
        if (Random.value < 0.2f)
        {
            // 有20%几率保持当前方向继续移动
            return;
        }
        
        // 否则改变方向
        if (currentVerticalOffset > verticalMoveRange * 0.7f)
        {
            // 如果偏离中心太远，优先反向
            verticalDirection = -1f;
        }
        else if (currentVerticalOffset < -verticalMoveRange * 0.7f)
        {
            // 如果偏离中心太远，优先反向
            verticalDirection = 1f;
        }
        else
        {
            // 其他情况随机切换
            verticalDirection = Random.value > 0.5f ? 1f : -1f;
        }
    }
    
    /// <summary>
    /// Moves one frame left at moveSpeed with the current vertical velocity, then starts a dash
    /// once dashCooldown seconds have passed since the last Cooling ended; the dash itself starts
    /// moving on the next frame.
    /// </summary>
    private void UpdateMoving()
    {
        // 正常向左移动
        float horizontalDirection = -1f;
        
        // 计算垂直移动
        float verticalMovement = CalculateVerticalMovement();
        
        // 同时进行水平和垂直移动
        MoveInDirection(horizontalDirection, verticalMovement, moveSpeed);
        
        // 检查冲刺条件 - 基于时间而非距离
        bool canDash = Time.time - lastDashTime >= dashCooldown;
        
        if (canDash)
        {
            StartDash();
        }
    }
    
    /// <summary>
    /// Returns a vertical velocity in units per second, or 0 when vertical movement is off. Sine
    /// mode only reads the offset and nudges the result near the limit, while linear mode owns the
    /// offset, clamps it and flips direction at the limit.
    /// </summary>
    private float CalculateVerticalMovement()
    {
        float verticalMovement = 0f;
        
        if (enableVerticalMovement)
        {
            if (enableSinMovement)
            {
                // 使用正弦函数计算蛇形移动
                verticalMovement = Mathf.Sin(timeSinceSpawn * sinFrequency) * sinAmplitude;
                
                // 根据当前位置更新垂直偏移
                currentVerticalOffset = transform.position.y - initialYPosition;
                
                // 检查垂直范围，避免超出最大偏移
                if (Mathf.Abs(currentVerticalOffset) > verticalMoveRange)
                {
                    // 如果超出范围，反向移动
                    float correctionFactor = (verticalMoveRange - Mathf.Abs(currentVerticalOffset)) * 0.1f;
                    // Example: an offset of 1.8 with a range of 1.5 gives (1.5 - 1.8) × 0.1 =
                    // -0.03, within the 0.05 cap, and times sign(+1.8) adds -0.03, a small push
                    // back toward the spawn line; at -1.8 it adds +0.03, and an offset of 3.0
                    // gives -0.15, capped to -0.05.
                    correctionFactor = Mathf.Sign(correctionFactor) * 
                                      Mathf.Min(Mathf.Abs(correctionFactor), 0.05f);
                    verticalMovement += correctionFactor * Mathf.Sign(currentVerticalOffset);
                }
            }
            else
            {
                // 简单的上下直线移动
                verticalMovement = verticalDirection * verticalMoveSpeed;
                
                // 更新当前垂直偏移
                currentVerticalOffset += verticalMovement * Time.deltaTime;
                
                // 检查垂直范围，避免超出最大偏移
                if (Mathf.Abs(currentVerticalOffset) > verticalMoveRange)
                {
                    // 如果超出范围，反向移动
                    currentVerticalOffset = Mathf.Sign(currentVerticalOffset) * verticalMoveRange;
                    // Clamping before flipping keeps the stored offset exactly at the limit, so
                    // the next frame starts moving back inside.
                    verticalDirection = -verticalDirection;
                }
            }
        }
        
        return verticalMovement;
    }
    
    /// <summary>
    /// Sets the position directly: progress is elapsed time over the dash duration dashDistance /
    /// (moveSpeed × dashSpeedMultiplier), clamped to 0..1. The start stays fixed, so after a plant
    /// retargets the dash, each frame places the boss at that progress along the new start-to-plant
    /// line.
    /// </summary>
    private void UpdateDashing()
    {
        // 冲刺逻辑
        dashTimer += Time.deltaTime;
        
        // 计算冲刺进度
        float progress = Mathf.Clamp01(dashTimer / (dashDistance / (moveSpeed * dashSpeedMultiplier)));
        
        // 应用冲刺移动
        transform.position = Vector3.Lerp(dashStartPosition, dashTargetPosition, progress);
        
        // 检测冲刺路径上的植物
        DetectPlantsInDashPath();
        
        // 冲刺完成
        if (progress >= 1f)
        {
            // If a crush and the end of the dash fall in the same frame, this overwrites the
            // Crashed state that CrushPlant just set with Cooling.
            iceCarState = IceCarState.Cooling;
            dashCooldownTimer = 0f;
            StopDashSound();
            PlayMoveSound();
            
            // 冲刺后随机改变垂直位置
            if (changeDirectionAfterDash && enableVerticalMovement)
            {
                ChangeVerticalDirection();
            }
        }
    }
    
    /// <summary>
    /// Keeps moving at 70 percent speed with half the vertical velocity; when it ends, lastDashTime
    /// is stamped, so Moving then waits another full dashCooldown before the next dash.
    /// </summary>
    private void UpdateCooling()
    {
        // 冷却中继续正常移动
        float horizontalDirection = -1f;
        
        // 冷却中垂直移动减半
        float verticalMovement = CalculateVerticalMovement() * 0.5f; // 降低垂直移动的影响
        
        MoveInDirection(horizontalDirection, verticalMovement, moveSpeed * 0.7f);
        
        // 增加冷却计时器
        dashCooldownTimer += Time.deltaTime;
        
        // 冷却完成，恢复正常移动 - 基于时间而非距离
        if (dashCooldownTimer >= dashCooldown)
        {
            iceCarState = IceCarState.Moving;
            lastDashTime = Time.time; // 记录上次冲刺完成的时间
        }
    }
    
    /// <summary>
    /// This handler does not move the boss itself; after one second it returns to Moving.
    /// lastDashTime is not updated on this path, so the dash wait is still measured from the end of
    /// the last Cooling.
    /// </summary>
    private void UpdateCrashed()
    {
        // 撞击后的恢复
        crashRecoveryTimer += Time.deltaTime;
        
        if (crashRecoveryTimer >= 1f) // 1秒恢复时间
        {
            iceCarState = IceCarState.Moving;
            
            // 撞击后重置垂直位置和方向
            if (enableVerticalMovement)
            {
                ChangeVerticalDirection();
            }
        }
    }
    
    /// <summary>
    /// Records the start point and a default target dashDistance to the left;
    /// DetectPlantsInDashPath may replace the target during the dash.
    /// </summary>
    private void StartDash()
    {
        iceCarState = IceCarState.Dashing;
        dashTimer = 0f;
        dashStartPosition = transform.position;
        
        // 计算冲刺目标位置（默认冲刺距离）
        dashTargetPosition = dashStartPosition + Vector3.left * dashDistance;
        
        // 停止移动音效，播放冲刺音效
        StopMoveSound();
        PlayDashSound();
    }
    
    /// <summary>
    /// 向指定方向移动指定速度
    /// </summary>
    private void MoveInDirection(float horizontalDirection, float verticalMovement, float speed)
    {
        // 计算移动向量
        Vector3 movement = new Vector3(
            horizontalDirection * speed * Time.deltaTime,
            verticalMovement * Time.deltaTime,
            0f
        );
        
        // 应用移动
        transform.Translate(movement);
    }
    
    /// <summary>
    /// Called every dash frame. It overlaps a circle at the offset point on the plant mask and
    /// picks the active BasePlant nearest the boss itself, not the circle center. The dash is then
    /// retargeted to that plant, which is crushed once the boss is within 0.5 units. Only as many
    /// colliders as the 10-slot shared buffer holds are seen.
    /// </summary>
    private void DetectPlantsInDashPath()
    {
        // 创建检测点 - 使用Boss的位置加上偏移量
        Vector2 detectionPoint = (Vector2)transform.position + attackRaycastOffset;
        
        // 使用OverlapCircleNonAlloc检测范围内的植物碰撞体
        int colliderCount = Physics2D.OverlapCircleNonAlloc(
            detectionPoint,
            dashAttackRadius, // 冲刺时使用较小的检测半径
            plantColliders,
            plantDetectionLayerMask);
        
        // 绘制调试圆形（黄色表示无植物，红色表示有植物）
        DrawCircleGizmo(detectionPoint, dashAttackRadius, colliderCount > 0 ? Color.red : Color.yellow, 0.15f);
        
        // 绘制更小的交叉线提醒中心点
        Debug.DrawRay(detectionPoint, Vector2.up * 0.5f, Color.magenta, 0.15f);
        Debug.DrawRay(detectionPoint, Vector2.down * 0.5f, Color.magenta, 0.15f);
        Debug.DrawRay(detectionPoint, Vector2.left * 0.5f, Color.magenta, 0.15f);
        Debug.DrawRay(detectionPoint, Vector2.right * 0.5f, Color.magenta, 0.15f);
        
        // 如果检测到植物碰撞体
        if (colliderCount > 0)
        {
            // 记录检测到的植物
            Debug.Log($"Boss检测到{colliderCount}个植物在偏移位置: {detectionPoint}");
            
            // 查找最近的BasePlant组件
            BasePlant foundPlant = null;
            // Starts at MaxValue so the first active plant always wins the comparison.
            float closestDistance = float.MaxValue;
            
            for (int i = 0; i < colliderCount; i++)
            {
                if (plantColliders[i] != null)
                {
                    // 尝试查找BasePlant组件
                    BasePlant plant = plantColliders[i].GetComponent<BasePlant>();
                    
                    // 如果在碰撞体上找不到，尝试在父物体上查找
                    if (plant == null)
                    {
                        // Covers plants whose collider sits on a child object.
                        plant = plantColliders[i].GetComponentInParent<BasePlant>();
                    }
                    
                    // 如果找到植物且它是活跃的，计算距离
                    if (plant != null && plant.gameObject.activeInHierarchy)
                    {
                        float distance = Vector3.Distance(transform.position, plant.transform.position);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            foundPlant = plant;
                        }
                    }
                }
            }
            
            // 如果找到植物，设置冲刺目标位置
            if (foundPlant != null)
            {
                // 设置新的冲刺目标为植物位置
                dashTargetPosition = foundPlant.transform.position;
                // Kept so the crush check below still runs on frames where the circle finds
                // nothing.
                dashTargetPlant = foundPlant;
            }
        }
        
        // 如果冲刺目标植物存在且即将到达，执行碾压
        if (dashTargetPlant != null && Vector3.Distance(transform.position, dashTargetPlant.transform.position) < 0.5f)
        {
            // Cleared after the crush so the same plant is not crushed again from this reference.
            CrushPlant(dashTargetPlant);
            dashTargetPlant = null;
        }
    }
    
    /// <summary>
    /// Deals crashDamage once, plays the effect at the plant and the crash sound, then ends the
    /// dash by entering Crashed with a fresh one-second recovery timer.
    /// </summary>
    private void CrushPlant(BasePlant plant)
    {
        // 对植物造成碾压伤害
        plant.TakeDamage(crashDamage);
        
        // 播放碾压特效
        if (EffectManager.Instance != null)
        {
            EffectManager.Instance.PlayEffect(crashEffectName, plant.transform.position, Quaternion.identity, null, true, 2f);
        }
        
        // 播放碾压音效
        PlayCrashSound();
        
        // 进入撞击状态
        if (iceCarState == IceCarState.Dashing)
        {
            iceCarState = IceCarState.Crashed;
            crashRecoveryTimer = 0f;
            StopDashSound();
            PlayMoveSound();
        }
    }
    
    /// <summary>
    /// Goes through AudioManager.PlaySFX rather than the local moveAudioSource; it is skipped when
    /// there is no AudioManager or the name is empty.
    /// </summary>
    private void PlayMoveSound()
    {
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(moveAudioName))
        {
            // 播放音效
            AudioManager.Instance.PlaySFX(moveAudioName);
        }
    }
    
    /// <summary>
    /// Stops only the local looping source, and only while it is playing.
    /// </summary>
    private void StopMoveSound()
    {
        if (moveAudioSource != null && moveAudioSource.isPlaying)
        {
            moveAudioSource.Stop();
        }
    }
    
    private void PlayDashSound()
    {
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(dashAudioName))
        {
            // 非附着版本，让音效可以自然播放完
            AudioManager.Instance.PlaySFX(dashAudioName);
        }
    }
    
    private void StopDashSound()
    {
        // 非附着版本不需要手动停止，但保留方法以保持接口一致性
    }
    
    private void PlayCrashSound()
    {
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(crashAudioName))
        {
            AudioManager.Instance.PlaySFX(crashAudioName);
        }
    }
    
    // 重写攻击植物方法 (用于兼容原有攻击逻辑)
    protected override void AttackPlant()
    {
        // Returns before the base call, so in these states neither the radius check nor the base
        // attack runs.
        if (iceCarState == IceCarState.Dashing || 
            iceCarState == IceCarState.Reversing || 
            iceCarState == IceCarState.Paused)
        {
            // 冲刺、倒车和暂停状态不执行普通攻击
            return;
        }
        
        // 检测并攻击范围内的植物
        DetectAndAttackPlantsInRadius();
        
        // 调用基类的AttackPlant获取攻击动画
        base.AttackPlant();
    }
    
    // 检测并攻击范围内的植物
    private void DetectAndAttackPlantsInRadius()
    {
        // 创建检测点 - 使用Boss的位置加上偏移量
        Vector2 detectionPoint = (Vector2)transform.position + attackRaycastOffset;
        
        // 使用OverlapCircleNonAlloc检测范围内的植物碰撞体
        int colliderCount = Physics2D.OverlapCircleNonAlloc(
            detectionPoint,
            attackRadius,
            plantColliders,
            plantDetectionLayerMask);
        
        // 绘制调试圆形（绿色表示无植物，红色表示有植物）
        DrawCircleGizmo(detectionPoint, attackRadius, colliderCount > 0 ? Color.red : Color.green, 0.1f);
        
        // 标记是否找到有效的攻击目标
        bool foundValidTarget = false;
        
        // 如果检测到植物碰撞体
        if (colliderCount > 0)
        {
            // The loop breaks only when it starts a new attack; while already attacking, it keeps
            // overwriting the target with each later valid plant, so the last one found wins.
            for (int i = 0; i < colliderCount; i++)
            {
                if (plantColliders[i] != null)
                {
                    // 尝试从碰撞体GameObject获取BasePlant组件
                    BasePlant plant = plantColliders[i].GetComponent<BasePlant>();
                    
                    // 如果在碰撞体上找不到，尝试在父物体上查找
                    if (plant == null)
                    {
                        plant = plantColliders[i].GetComponentInParent<BasePlant>();
                    }
                    
                    // 如果找到植物且它是活跃的且距离我们的攻击中心足够近
                    if (plant != null && 
                        plant.gameObject.activeInHierarchy && 
                        Vector2.Distance((Vector2)transform.position + attackRaycastOffset, plant.transform.position) <= attackRadius)
                    {
                        // 使用反射设置目标植物
                        FieldInfo targetPlantField = typeof(BaseZombie).GetField("targetPlant", 
                            BindingFlags.NonPublic | BindingFlags.Instance);
                        
                        // The cache is set together with the base field so the animation event
                        // sees the new target before the next Update copies it.
                        if (targetPlantField != null)
                        {
                            targetPlantField.SetValue(this, plant);
                            cachedTargetPlant = plant;
                        }
                        
                        foundValidTarget = true;
                        
                        // 如果当前不是攻击状态，开始攻击
                        if (!isAttacking)
                        {
                            // Starting an attack deals attackDamage at once; the animation event
                            // deals it again each time it fires.
                            isAttacking = true;
                            cachedAnimator.SetBool("IsAttacking", true);
                            
                            // 直接造成伤害 - 作为备用机制
                            bool plantKilled = plant.TakeDamage(attackDamage);
                            Debug.Log($"Boss直接攻击植物，造成{attackDamage}点伤害，植物死亡：{plantKilled}");
                            
                            // 已找到攻击目标，跳出循环
                            break;
                        }
                    }
                }
            }
        }
        
        // 如果没有找到植物，停止攻击
        if (!foundValidTarget && isAttacking)
        {
            // Runs only when this call found no valid plant while attacking; it clears both the
            // base field and the cache and drops the animator flag.
            isAttacking = false;
            
            // 清除目标植物
            FieldInfo targetPlantField = typeof(BaseZombie).GetField("targetPlant", 
                BindingFlags.NonPublic | BindingFlags.Instance);
            
            if (targetPlantField != null)
            {
                targetPlantField.SetValue(this, null);
                cachedTargetPlant = null;
            }
            
            // 停止攻击动画
            cachedAnimator.SetBool("IsAttacking", false);
        }
    }
    
    // 重写攻击动画事件处理方法
    public override void OnAttackAnimationEvent()
    {
        // 播放攻击音效
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(attackSoundName))
        {
            AudioManager.Instance.PlaySFX(attackSoundName);
        }

        // 使用缓存的目标植物对象
        if (cachedTargetPlant != null)
        {
            // 检查植物是否还活跃
            if (cachedTargetPlant.gameObject.activeInHierarchy)
            {
                // 造成伤害
                bool plantKilled = cachedTargetPlant.TakeDamage(attackDamage);
                Debug.Log($"Boss通过动画事件攻击植物，造成{attackDamage}点伤害，植物死亡：{plantKilled}");

                // 检查是否有植物特效组件并触发
                PlantSpecialEffect specialEffect = cachedTargetPlant.GetComponent<PlantSpecialEffect>();
                if (specialEffect != null)
                {
                    specialEffect.OnBitten(this);
                }

                // 如果植物死亡，清除目标并退出攻击状态
                if (plantKilled)
                {
                    // A killed plant ends the attack and clears the target in both places;
                    // otherwise the target stays for the next event.
                    isAttacking = false;

                    // 使用反射清除植物引用
                    FieldInfo targetPlantField = typeof(BaseZombie).GetField("targetPlant",
                        BindingFlags.NonPublic | BindingFlags.Instance);

                    if (targetPlantField != null)
                    {
                        targetPlantField.SetValue(this, null);
                        cachedTargetPlant = null;
                    }

                    cachedAnimator.SetBool("IsAttacking", false);
                }
            }
            else
            {
                // 植物已经不活跃，退出攻击状态
                isAttacking = false;

                // 使用反射清除植物引用
                FieldInfo targetPlantField = typeof(BaseZombie).GetField("targetPlant",
                    BindingFlags.NonPublic | BindingFlags.Instance);

                if (targetPlantField != null)
                {
                    targetPlantField.SetValue(this, null);
                    cachedTargetPlant = null;
                }

                cachedAnimator.SetBool("IsAttacking", false);
            }
        }
    }
    
    // 重写受伤方法，冲刺时免疫一定程度的伤害
    public override bool TakeDamage(int damageAmount, bool triggerArmorSound = true)
    {
        // Halved and floored while dashing: 7 becomes 3 and 1 becomes 0, so single-point hits do
        // nothing during a dash.
        if (iceCarState == IceCarState.Dashing)
        {
            // 冲刺时减少50%伤害
            damageAmount = Mathf.FloorToInt(damageAmount * 0.5f);
        }
        
        return base.TakeDamage(damageAmount, triggerArmorSound);
    }
    
    // 禁用时停止音效并取消调用
    private void OnDisable()
    {
        // Runs when the component is disabled or destroyed; it stops the local engine source and
        // cancels any Invoke calls scheduled on this component.
        StopMoveSound();
        CancelInvoke();
    }
    
    // Editor绘制辅助线，帮助调试
    private void OnDrawGizmos()
    {
        // 绘制射线检测范围
        Gizmos.color = rayGizmoColor;
        
        // Uses the inherited ray settings to draw the base detection ray alongside the boss's own
        // circles.
        Vector2 rayOrigin = (Vector2)transform.position + rayOriginOffset;
        
        // 绘制射线
        Gizmos.DrawLine(rayOrigin, rayOrigin + rayDirection * detectDistance);
        
        // 绘制攻击范围的球体
        Gizmos.color = new Color(1f, 0f, 0f, 0.2f);
        // Both spheres share the offset center; with the defaults, the attack sphere (3) encloses
        // the dash sphere (2).
        Gizmos.DrawSphere((Vector2)transform.position + attackRaycastOffset, attackRadius);
        
        // 绘制冲刺范围的球体
        Gizmos.color = new Color(1f, 0.3f, 0f, 0.3f);
        Gizmos.DrawSphere((Vector2)transform.position + attackRaycastOffset, dashAttackRadius);
        
        // 绘制垂直移动范围区域
        if (enableVerticalMovement && Application.isPlaying)
        {
            // Drawn only in play mode because initialYPosition is set in Start; the cube is 3
            // units wide and twice the range tall, centred on the spawn line at the boss's current
            // X.
            Gizmos.color = new Color(1f, 0.5f, 0f, 0.2f);
            Vector3 centerPosition = new Vector3(
                transform.position.x,
                initialYPosition,
                transform.position.z
            );
            
            Vector3 moveRange = new Vector3(
                3f, // X轴宽度
                verticalMoveRange * 2, // Y轴范围 (上下各一半)
                0.1f // Z轴厚度
            );
            
            Gizmos.DrawCube(centerPosition, moveRange);
        }
        
        // 绘制边界检测区域
        if (enableBoundaryCheck)
        {
            // Fixed world-space segments from -10 to 10, matching the world-space comparisons in
            // CheckBoundaryCollision.
            Gizmos.color = Color.red;
            
            // 绘制边界线
            // 上边界
            Gizmos.DrawLine(
                new Vector3(-10f, topBoundary, 0f), 
                new Vector3(10f, topBoundary, 0f)
            );
            
            // 下边界
            Gizmos.DrawLine(
                new Vector3(-10f, bottomBoundary, 0f), 
                new Vector3(10f, bottomBoundary, 0f)
            );
            
            // 左边界
            Gizmos.DrawLine(
                new Vector3(leftBoundary, -10f, 0f), 
                new Vector3(leftBoundary, 10f, 0f)
            );
        }
    }
    
    private void OnDrawGizmosSelected()
    {
        // 选中对象时，加深射线颜色
        Gizmos.color = new Color(rayGizmoColor.r, rayGizmoColor.g, rayGizmoColor.b, 1f);
        
        Vector2 rayOrigin = (Vector2)transform.position + rayOriginOffset;
        
        // 绘制射线
        Gizmos.DrawLine(rayOrigin, rayOrigin + rayDirection * detectDistance);
        
        // 绘制射线起点
        Gizmos.DrawSphere(rayOrigin, 0.05f);
        
        // 绘制攻击中心点
        Gizmos.color = Color.yellow;
        // Marks the shared circle center and links it to the boss, so the offset is visible when
        // selected.
        Vector2 attackPoint = (Vector2)transform.position + attackRaycastOffset;
        Gizmos.DrawSphere(attackPoint, 0.15f);
        
        // 绘制Boss中心到攻击中心的连线
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, attackPoint);
        
        // 绘制冲刺检测范围
        Gizmos.color = new Color(1f, 0.5f, 0f, 0.4f);
        Gizmos.DrawWireSphere(attackPoint, dashAttackRadius);
    }
    
    /// <summary>
    /// 检查是否碰到边界，并处理碰撞反应
    /// </summary>
    private void CheckBoundaryCollision()
    {
        // Top and bottom only steer, while the left edge starts a reverse whatever the vertical
        // result. Example at the top: direction becomes -1, the offset is set to -sign(-1) × 1.5 ×
        // 0.8 = +1.2, and the roll timer restarts. Sine mode recomputes the offset from the
        // position on its next call.
        Vector3 currentPosition = transform.position;
        bool touchedBoundary = false;
        
        // 检查垂直边界
        if (currentPosition.y >= topBoundary)
        {
            // 碰到上边界，强制向下
            verticalDirection = -1f;
            touchedBoundary = true;
        }
        else if (currentPosition.y <= bottomBoundary)
        {
            // 碰到下边界，强制向上
            verticalDirection = 1f;
            touchedBoundary = true;
        }
        
        // 检查左边界
        if (currentPosition.x <= leftBoundary)
        {
            // 碰到左边界，开始倒车并暂停
            StartReversing();
        }
        else if (touchedBoundary)
        {
            // 只碰到上下边界，继续前进，但改变垂直方向
            // 强制调整垂直偏移量，确保远离边界
            currentVerticalOffset = -Mathf.Sign(verticalDirection) * verticalMoveRange * 0.8f;
            // 重置方向计时器
            directionChangeTimer = 0f;
        }
    }
    
    /// <summary>
    /// 开始倒车行为
    /// </summary>
    private void StartReversing()
    {
        // Lerps from here to reverseDistance to the right; Update skips the bounds check and the
        // inherited Update until Paused ends.
        iceCarState = IceCarState.Reversing;
        reverseTimer = 0f;
        reverseStartPosition = transform.position;
        reverseTargetPosition = reverseStartPosition + Vector3.right * reverseDistance;
        
        // 停止移动音效
        StopMoveSound();
    }
    
    /// <summary>
    /// 倒车更新
    /// </summary>
    private void UpdateReversing()
    {
        // 更新倒车计时器
        reverseTimer += Time.deltaTime;
        
        // 计算倒车进度（使用快速倒车）
        float progress = Mathf.Clamp01(reverseTimer / (reverseDistance / (moveSpeed * reverseSpeedMultiplier)));
        
        // 应用倒车移动
        transform.position = Vector3.Lerp(reverseStartPosition, reverseTargetPosition, progress);
        
        // 倒车完成
        if (progress >= 1f)
        {
            // 进入暂停状态
            iceCarState = IceCarState.Paused;
            pauseTimer = 0f;
        }
    }
    
    /// <summary>
    /// 暂停状态更新
    /// </summary>
    private void UpdatePaused()
    {
        // 更新暂停计时器
        pauseTimer += Time.deltaTime;
        
        // 暂停时间到，恢复正常移动
        if (pauseTimer >= boundaryPauseTime)
        {
            // Returning to Moving re-enables the bounds check and the inherited Update.
            iceCarState = IceCarState.Moving;
            
            // 随机调整一些参数，避免固定模式
            RandomizeBehavior();
            
            // 恢复移动音效
            PlayMoveSound();
        }
    }
    
    /// <summary>
    /// 随机化一些行为参数，避免固定模式
    /// </summary>
    private void RandomizeBehavior()
    {
        // 随机改变一些参数，增加不可预测性
        if (Random.value < 0.3f)
        {
            // About a 30 percent chance per pause of switching between sine and linear vertical
            // motion.
            enableSinMovement = !enableSinMovement;
        }
        
        // 强制重置垂直方向
        if (enableVerticalMovement)
        {
            ChangeVerticalDirection();
        }
        
        // 随机调整垂直移动参数
        if (hasTriggeredSpecialAttack)
        {
            // Only after rage: nudges and clamps the wave values. Example: frequency 1.95 plus a
            // roll of 0.5 gives 2.45, within 1..3; amplitude 0.96 (0.8 × 1.2) minus 0.2 gives
            // 0.76, within 0.5..1.2.
            sinFrequency = Mathf.Clamp(sinFrequency + Random.Range(-0.3f, 0.5f), 1f, 3f);
            sinAmplitude = Mathf.Clamp(sinAmplitude + Random.Range(-0.2f, 0.3f), 0.5f, 1.2f);
            directionChangeInterval = Mathf.Clamp(directionChangeInterval + Random.Range(-0.5f, 0.5f), 1f, 3f);
        }
    }
    
    // 辅助方法：绘制表示圆形攻击范围的线框
    private void DrawCircleGizmo(Vector3 center, float radius, Color color, float duration = 0f)
    {
        // 32 chords of 11.25 degrees each approximate the circle; Debug.DrawLine keeps each chord
        // visible for duration seconds.
        int segments = 32;
        float angleStep = 360f / segments;
        
        for (int i = 0; i < segments; i++)
        {
            float angle1 = i * angleStep * Mathf.Deg2Rad;
            float angle2 = (i + 1) * angleStep * Mathf.Deg2Rad;
            
            Vector3 point1 = center + new Vector3(Mathf.Cos(angle1) * radius, Mathf.Sin(angle1) * radius, 0);
            Vector3 point2 = center + new Vector3(Mathf.Cos(angle2) * radius, Mathf.Sin(angle2) * radius, 0);
            
            Debug.DrawLine(point1, point2, color, duration);
        }
    }
    
    /// <summary>
    /// Restores health and the pre-rage snapshot before clearing state, so a reused boss starts at
    /// base speeds instead of stacking another round of multipliers; lastDashTime is set after
    /// dashCooldown is restored, so the first dash is immediate again.
    /// </summary>
    public override void ResetZombie()
    {
        base.ResetZombie();
        hitPoints = bossHitPoints;
        
        // 恢复狂暴前的属性，避免重复使用时倍率叠加
        dashCooldown = baseDashCooldown;
        dashSpeedMultiplier = baseDashSpeedMultiplier;
        moveSpeed = baseMoveSpeed;
        verticalMoveSpeed = baseVerticalMoveSpeed;
        sinFrequency = baseSinFrequency;
        sinAmplitude = baseSinAmplitude;
        directionChangeInterval = baseDirectionChangeInterval;
        
        iceCarState = IceCarState.Moving;
        dashTimer = 0f;
        dashCooldownTimer = 0f;
        lastDashTime = -dashCooldown;
        crashRecoveryTimer = 0f;
        hasTriggeredSpecialAttack = false;
        // Zeroing the offset and the sine clock restarts the wave from phase 0; initialYPosition
        // keeps its Start value.
        currentVerticalOffset = 0f;
        timeSinceSpawn = 0f;
        
        if (moveAudioSource != null && moveAudioSource.isPlaying)
        {
            moveAudioSource.Stop();
        }
    }
}
