/*
 * Drives a collectible sun pickup through three states: it falls until a short downward ray hits
 * the Ground layer, then bobs in place, then flies to a collect point and is credited. Update
 * dispatches on the state each frame. While the sun is not being collected, Update also counts
 * down its lifetime, and expiry removes the sun without credit; it also counts up toward a random
 * auto-collect delay. A click or that delay calls MoveToCollectionPoint, which takes a start and
 * target and derives a travel time; CollectSunlight credits sunValue, plays the sound and returns
 * the object to the pool or destroys it.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 阳光音频管理类（静态类，负责播放阳光相关音效）
/// </summary>
public static class SunlightAudio
{
    /// <summary>
    /// 播放阳光收集音效
    /// </summary>
    public static void PlaySunCollectSound()
    {
        // Falls back to a log line when no AudioManager exists, so collecting a sun never depends
        // on audio being present.
        if (AudioManager.Instance != null)
        {
            // 通过AudioManager播放收集音效
            AudioManager.Instance.PlaySFX("points", 1.0f);
        }
        else
        {
            // 如果没有AudioManager，输出日志
            Debug.Log("播放阳光收集音效");
        }
    }
}

/// <summary>
/// 阳光脚本 - 控制阳光的行为与移动逻辑
/// </summary>
public class Sunlight : MonoBehaviour
{
    [Header("基本设置")]
    [SerializeField] private int sunValue = 25;  // 阳光价值
    /// <summary>
    /// Seconds a sun may stay uncollected; counted down only while isBeingCollected is false.
    /// </summary>
    [SerializeField] private float lifeTime = 10f;  // 阳光存在时间
    [SerializeField] private float fallSpeed = 1f;  // 下落速度
    [SerializeField] private float collectSpeed = 8f;  // 收集速度
    /// <summary>
    /// The auto-collect delay is drawn from this range on every enable, so with the defaults a sun
    /// flies off by itself 3 to 6 seconds after enable, before the 10-second lifetime runs out.
    /// </summary>
    [SerializeField] private float minAutoCollectTime = 3f;  // 最小自动收集时间
    [SerializeField] private float maxAutoCollectTime = 6f;  // 最大自动收集时间
    /// <summary>
    /// With amplitude 0.1 and frequency 1 the sun moves between 0.1 below and 0.1 above its landing
    /// point, one cycle about every 6.28 seconds (2π / frequency).
    /// </summary>
    [SerializeField] private float floatAmplitude = 0.1f;  // 漂浮振幅
    [SerializeField] private float floatFrequency = 1f;  // 漂浮频率

    [Header("移动效果")]
    [SerializeField] private AnimationCurve moveCurve;  // 移动曲线

    /// <summary>
    /// Set by SetCollectionPoint or found in Start by the SunDisplay tag; while null, any
    /// collection attempt credits the sun at once.
    /// </summary>
    private Transform collectPoint;  // 收集点
    private SunState currentState;  // 当前状态
    private Vector3 startPosition;  // 起始位置
    private Vector3 targetPosition;  // 目标位置
    private float moveStartTime;  // 移动开始时间
    private float moveDuration;  // 移动持续时间
    /// <summary>
    /// True from the start of a flight until the next OnEnable; it stops the lifetime countdown and
    /// the auto-collect check, and makes OnMouseDown ignore clicks.
    /// </summary>
    private bool isBeingCollected = false;  // 是否正在被收集
    private Collider2D sunCollider;  // 阳光碰撞器
    private float lifetimeTimer;  // 生命周期计时器
    private float autoCollectTimer;  // 自动收集计时器
    private float autoCollectDelay;  // 自动收集延迟

    // 阳光状态
    private enum SunState
    {
        Falling,
        Idle,
        Moving
    }

    private void Awake()
    {
        // 获取碰撞器组件
        sunCollider = GetComponent<Collider2D>();
        
        // 如果moveCurve为null，则创建一个默认的平滑曲线
        if (moveCurve == null || moveCurve.keys.Length == 0)
        {
            // Replaces a missing or keyless curve with one going from 0 at t=0 to 1 at t=1, so
            // HandleMoving always has a curve to evaluate.
            moveCurve = new AnimationCurve();
            moveCurve.AddKey(0f, 0f);
            moveCurve.AddKey(1f, 1f);
        }
    }

    private void OnEnable()
    {
        // 重置属性
        ResetState();
    }

    // 重置关键状态属性
    private void ResetState()
    {
        // Runs on every enable, so a reused pool object restarts both timers, draws a new
        // auto-collect delay and gets back the collider that a flight disabled.
        lifetimeTimer = lifeTime;   // 重置存活时间
        autoCollectDelay = Random.Range(minAutoCollectTime, maxAutoCollectTime);   // 重新随机自动收集延迟
        autoCollectTimer = 0;   // 重置计时器
        isBeingCollected = false;   // 重置收集状态
        
        // 确保碰撞器可用
        if (sunCollider != null)
        {
            sunCollider.enabled = true;
        }
    }

    private void Start()
    {
        // 如果没有设置收集点，尝试自动寻找
        if (collectPoint == null)
        {
            GameObject displayTarget = GameObject.FindGameObjectWithTag("SunDisplay");
            if (displayTarget != null)
            {
                collectPoint = displayTarget.transform;
            }
        }
    }

    /// <summary>
    /// The lifetime check comes before auto-collect, so an expired sun returns and exits before it
    /// could start a flight in the same frame.
    /// </summary>
    private void Update()
    {
        // 根据状态更新阳光行为
        switch (currentState)
        {
            case SunState.Falling:
                HandleFalling();
                break;
                
            case SunState.Idle:
                HandleIdle();
                break;
                
            case SunState.Moving:
                HandleMoving();
                break;
        }
        
        // 检查生命周期
        if (!isBeingCollected)
        {
            lifetimeTimer -= Time.deltaTime;
            if (lifetimeTimer <= 0)
            {
                ReturnToPool();
                return;
            }
        }
        
        // 自动收集逻辑
        if (!isBeingCollected)
        {
            // This timer counts in every state, including Falling, so a sun can leave for the
            // collect point mid-fall.
            autoCollectTimer += Time.deltaTime;
            if (autoCollectTimer >= autoCollectDelay)
            {
                MoveToCollectionPoint();
            }
        }
    }

    private void HandleFalling()
    {
        // 向下落
        transform.Translate(Vector3.down * fallSpeed * Time.deltaTime);
        
        // 检测是否落到地面
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 0.5f, LayerMask.GetMask("Ground"));
        // Switches to Idle once a Ground collider lies within 0.5 units below the pivot; the
        // landing spot becomes the centre for bobbing.
        if (hit.collider != null)
        {
            // 落到地面后转为漂浮状态
            currentState = SunState.Idle;
            startPosition = transform.position;
        }
    }

    private void HandleIdle()
    {
        // 漂浮效果
        if (startPosition != Vector3.zero)
        {
            // Skipped while startPosition is the origin; the position is rebuilt from
            // startPosition each frame, so the bob never drifts.
            float offsetY = Mathf.Sin(Time.time * floatFrequency) * floatAmplitude;
            transform.position = new Vector3(
                startPosition.x,
                startPosition.y + offsetY,
                startPosition.z
            );
        }
    }

    private void HandleMoving()
    {
        // Example: start and target 4 units apart with collectSpeed 8 give moveDuration 0.5, so
        // 0.25 seconds into the flight t is 0.5; once t reaches 1 the sun is credited.
        if (collectPoint != null)
        {
            // 安全检查
            float t = (Time.time - moveStartTime) / moveDuration;
            
            // 参数检查
            if (float.IsNaN(t) || float.IsInfinity(t))
            {
                // A zero or non-finite moveDuration makes t NaN or infinite, so the sun is
                // credited without being moved.
                Debug.LogWarning("检测到无效的移动参数，强制完成收集");
                CollectSunlight();
                return;
            }
            
            // 计算移动曲线值
            float curveValue = moveCurve.Evaluate(t);
            
            // 位置检查
            if (Vector3.SqrMagnitude(startPosition) > 1000000f || Vector3.SqrMagnitude(targetPosition) > 1000000f)
            {
                // Positions more than 1000 units from the origin (squared magnitude above
                // 1,000,000) also end the flight with immediate credit.
                Debug.LogWarning("检测到无效的位置值，强制完成收集");
                CollectSunlight();
                return;
            }
            
            // 计算新位置
            Vector3 newPosition = Vector3.Lerp(startPosition, targetPosition, curveValue);
            
            // 安全更新位置
            if (!float.IsNaN(newPosition.x) && !float.IsNaN(newPosition.y) && !float.IsNaN(newPosition.z))
            {
                transform.position = newPosition;
            }
            else
            {
                Debug.LogError("计算出无效的位置值: " + newPosition.ToString());
                CollectSunlight();
                return;
            }
            
            // 检查是否已完成移动
            if (t >= 1f)
            {
                CollectSunlight();
            }
        }
        else
        {
            // The sun is still credited if the collect point disappears mid-flight.
            CollectSunlight();
        }
    }

    // 设置阳光初始状态
    public void SetupSunlight(Vector3 spawnPosition, bool shouldFall = true)
    {
        transform.position = spawnPosition;
        currentState = shouldFall ? SunState.Falling : SunState.Idle;
        startPosition = spawnPosition;
        
        // 如果不需要落下，重置自动收集计时器
        if (!shouldFall)
        {
            // A falling sun keeps its timer running, since SetupSunlight only zeroes it when there
            // is no fall.
            autoCollectTimer = 0f;
        }
    }

    // 设置收集点
    public void SetCollectionPoint(Transform point)
    {
        collectPoint = point;
    }

    // 点击阳光
    private void OnMouseDown()
    {
        // Clicks during a flight are ignored; the collider is disabled then as well.
        if (!isBeingCollected && currentState != SunState.Moving)
        {
            MoveToCollectionPoint();
        }
    }

    // 移动到收集点
    public void MoveToCollectionPoint()
    {
        if (collectPoint == null)
        {
            Debug.LogWarning("阳光收集点未设置!");
            CollectSunlight();  // 如果没有收集点，直接收集
            return;
        }
        
        // 设置移动状态
        isBeingCollected = true;
        // The flag is set before the validity checks, so even a flight that is cut short and
        // credited at once skips the rest of this frame's lifetime and auto-collect logic.
        currentState = SunState.Moving;
        startPosition = transform.position;
        targetPosition = collectPoint.position;
        
        // 检查位置是否有效
        if (float.IsNaN(startPosition.x) || float.IsNaN(startPosition.y) ||
            float.IsNaN(targetPosition.x) || float.IsNaN(targetPosition.y))
        {
            Debug.LogError("检测到无效的位置值：起始位置=" + startPosition.ToString() + 
                         ", 目标位置=" + targetPosition.ToString());
            CollectSunlight();
            return;
        }
        
        // 重置移动计时
        moveStartTime = Time.time;
        
        // A distance of 0.001 or less would give a near-zero duration, so the sun is credited
        // without a flight.
        float distance = Vector3.Distance(startPosition, targetPosition);
        // 对小距离进行特殊处理
        if (distance <= 0.001f)  // 距离非常接近
        {
            // 距离已经足够近，直接收集
            CollectSunlight();
            return;
        }
        
        // 确保速度不会过小导致除以接近零的数
        if (collectSpeed <= 0.001f)
        {
            Debug.LogWarning("阳光移动速度无效：速度=" + collectSpeed);
            CollectSunlight();
            return;
        }
        
        // 计算移动时间
        moveDuration = distance / collectSpeed;
        
        // 禁用碰撞器
        if (sunCollider != null)
        {
            sunCollider.enabled = false;
        }
    }

    // 收集阳光
    private void CollectSunlight()
    {
        // 将阳光值添加到资源管理器
        if (ResourceManager.Instance != null)
        {
            // sunValue is added only when a ResourceManager exists; the sound and removal happen
            // either way.
            ResourceManager.Instance.AddResource(ResourceManager.ResourceType.Sunlight, sunValue);
        }
        
        // 播放阳光收集音效
        SunlightAudio.PlaySunCollectSound();
        
        // 回收到对象池
        ReturnToPool();
    }

    // 回收到对象池
    private void ReturnToPool()
    {
        // A pooled sun has its state set back to Falling before it is handed to the pool; without
        // a pool the GameObject is destroyed.
        if (ObjectPoolManager.Instance != null)
        {
            // 使用 ObjectPoolManager 回收
            // 重置状态
            currentState = SunState.Falling;
            // isBeingCollected 保持为 true：本帧 Update 里的自动收集不会把刚收集的阳光再收集一次（OnEnable 时 ResetState 会清除它）
            
            // 回收到池中
            ObjectPoolManager.Instance.ReturnObjectToPool(gameObject);
        }
        else
        {
            // 如果没有对象池管理器，直接销毁
            Destroy(gameObject);
        }
    }
}
