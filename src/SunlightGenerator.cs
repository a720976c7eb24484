/*
 * Spawns falling sun pickups above the top of the camera view at a fixed interval, and offers
 * public methods that spawn a single sun at a given spot. Start creates the sun pool and finds a
 * collect point. A coroutine then waits for UIManager and subscribes to its panel-hidden event, so
 * generation stays off until the plant-choosing panel closes. Update counts toward
 * generationInterval and pauses while the level-selection panel is active. Every spawn path takes
 * an object from ObjectPoolManager or instantiates the prefab, then calls Sunlight.SetupSunlight
 * and passes on the collect point.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 阳光生成器 - 负责生成随机阳光
/// </summary>
public class SunlightGenerator : MonoBehaviour
{
    [Header("阳光生成设置")]
    [SerializeField] private GameObject sunlightPrefab;  // 阳光预制体
    /// <summary>
    /// Seconds between random spawns while generating; the timer restarts at zero after each spawn.
    /// </summary>
    [SerializeField] private float generationInterval = 10f;  // 生成间隔时间
    /// <summary>
    /// When false, the interval still elapses and resets, but nothing is spawned.
    /// </summary>
    [SerializeField] private bool generateRandomly = true;  // 是否随机生成
    [SerializeField] private Transform sunlightCollectionPoint;  // 阳光收集点
    
    [Header("对象池设置")]
    [SerializeField] private int initialPoolSize = 10;  // 初始池大小
    [SerializeField] private int maxPoolSize = 50;  // 最大池大小
    [SerializeField] private int expandSize = 5;  // 每次扩展增加的对象数量

    private Camera mainCamera;  // 主相机引用
    private float timer;  // 计时器
    /// <summary>
    /// Stays false until StartGenerator runs, normally from the panel-hidden event.
    /// </summary>
    private bool isGenerating = false;  // 是否正在生成阳光

    private void Awake()
    {
        // 初始化
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("未找到主摄像机，阳光生成可能会出现问题");
        }
    }

    private void Start()
    {
        // Without a prefab, Start returns early, so no pool is created, no collect point is looked
        // up and no event is subscribed.
        if (sunlightPrefab == null)
        {
            Debug.LogError("阳光预制体未设置!");
            return;
        }
        
        // 初始化阳光对象池，自动扩展默认启用
        if (ObjectPoolManager.Instance != null)
        {
            ObjectPoolManager.Instance.CreatePool(
                sunlightPrefab, 
                initialPoolSize, 
                maxPoolSize,
                expandSize,
                true  // 这里传入默认值true，表示启用自动扩展
            );
            Debug.Log($"阳光对象池已创建，初始大小: {initialPoolSize}，最大容量: {maxPoolSize}，扩展大小: {expandSize}，自动扩展: 已启用");
        }
        
        // 如果没有设置收集点，尝试自动寻找
        if (sunlightCollectionPoint == null)
        {
            GameObject displayTarget = GameObject.FindGameObjectWithTag("SunDisplay");
            if (displayTarget != null)
            {
                sunlightCollectionPoint = displayTarget.transform;
            }
        }
        
        // 订阅选卡面板关闭事件
        StartCoroutine(RegisterUIEvents());
        
        // 初始状态下停止生成阳光
        isGenerating = false;
    }

    /// <summary>
    /// Polls up to 10 times at 0.2-second intervals, giving UIManager about 2 seconds to appear;
    /// without the subscription, generation only starts through a direct StartGenerator call.
    /// </summary>
    private IEnumerator RegisterUIEvents()
    {
        // 等待UIManager初始化完成
        int attempts = 0;
        int maxAttempts = 10;
        while (UIManager.Instance == null && attempts < maxAttempts)
        {
            yield return new WaitForSeconds(0.2f);
            attempts++;
        }
        
        if (UIManager.Instance != null)
        {
            UIManager.Instance.OnHideChoosePlantsPanel += OnChoosePlantsFinished;
            Debug.Log("阳光生成器成功订阅了选卡面板关闭事件");
        }
        else
        {
            Debug.LogWarning("无法找到UIManager实例，阳光生成器将无法自动启动");
        }
    }
    
    // 选卡完成时的回调
    private void OnChoosePlantsFinished()
    {
        StartGenerator();
        Debug.Log("选卡完成，阳光生成器已启动");
    }
    
    /// <summary>
    /// Unsubscribes so UIManager stops calling into a destroyed generator.
    /// </summary>
    private void OnDestroy()
    {
        // 取消事件订阅
        if (UIManager.Instance != null)
        {
            UIManager.Instance.OnHideChoosePlantsPanel -= OnChoosePlantsFinished;
        }
    }

    private void Update()
    {
        // Time spent in the level-selection menu is not counted; the timer is frozen there, not
        // reset.
        if (isGenerating && !IsInLevelSelectionMenu())
        {
            // 更新计时器
            timer += Time.deltaTime;
            
            // 检查是否到达生成时间
            if (timer >= generationInterval)
            {
                timer = 0f;
                
                if (generateRandomly)
                {
                    GenerateRandomSunlight();
                }
            }
        }
    }

    // 开始生成阳光
    public void StartGenerator()
    {
        // 重置计时器并启动生成
        timer = 0f;
        // Resetting the timer first makes the first random sun arrive a full interval after start.
        isGenerating = true;
        Debug.Log("阳光生成器已启动");
    }
    
    // 停止生成阳光
    public void StopGenerator()
    {
        isGenerating = false;
        Debug.Log("阳光生成器已停止");
    }

    // 随机生成阳光
    private void GenerateRandomSunlight()
    {
        // 如果相机为空，尝试重新获取
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
            if (mainCamera == null)
            {
                Debug.LogError("未找到主摄像机，无法生成阳光");
                return;
            }
        }
        
        // 计算屏幕上边缘外侧的随机生成位置
        float xPos = Random.Range(0.1f, 0.9f); // 视口x坐标的0.1-0.9之间
        // Viewport x between 0.1 and 0.9 keeps spawns away from the side edges, y 1.1 places them
        // just above the top edge, and z 10 is the distance in front of the camera for the world
        // point.
        Vector3 spawnPosition = mainCamera.ViewportToWorldPoint(
            new Vector3(xPos, 1.1f, 10f) // 使用视口坐标，y设置为1.1表示上边缘外侧一点
        );
        
        // 从对象池获取阳光
        GameObject sunlight = null;
        if (ObjectPoolManager.Instance != null)
        {
            // A null result from the pool falls through to Instantiate at the spawn position.
            sunlight = ObjectPoolManager.Instance.GetObjectFromPool(sunlightPrefab);
        }
        
        // 如果对象池中没有可用对象，创建一个新的
        if (sunlight == null)
        {
            sunlight = Instantiate(sunlightPrefab, spawnPosition, Quaternion.identity);
        }
        else
        {
            // 确保对象在正确的位置
            sunlight.transform.position = spawnPosition;
        }
        
        // 获取阳光组件并设置
        Sunlight sunlightComponent = sunlight.GetComponent<Sunlight>();
        // SetupSunlight also sets startPosition and the Falling state that Sunlight.Update
        // dispatches on.
        if (sunlightComponent != null)
        {
            // 设置阳光自由下落状态
            sunlightComponent.SetupSunlight(spawnPosition, true);
            
            // 设置收集点
            if (sunlightCollectionPoint != null)
            {
                sunlightComponent.SetCollectionPoint(sunlightCollectionPoint);
            }
        }
    }

    // 在指定位置生成单个阳光（公开方法，可以从外部调用）
    public GameObject GenerateSingleSunlight(Vector3 position, bool shouldFall = true)
    {
        // 确保位置在屏幕范围内
        if (mainCamera != null)
        {
            // 获取屏幕边界
            Vector3 screenPos = mainCamera.WorldToViewportPoint(position);
            // 如果位置在屏幕外，调整到屏幕内
            if (screenPos.x < 0.1f || screenPos.x > 0.9f || screenPos.y < 0.1f || screenPos.y > 0.9f)
            {
                // 强制将位置调整到合理范围内
                screenPos.x = Mathf.Clamp(screenPos.x, 0.1f, 0.9f);
                // Example: a viewport point (1.3, 0.5) becomes (0.9, 0.5) and is projected back 10
                // units from the camera; points already inside the 0.1–0.9 box keep their given
                // world position.
                screenPos.y = Mathf.Clamp(screenPos.y, 0.1f, 0.9f);
                position = mainCamera.ViewportToWorldPoint(new Vector3(screenPos.x, screenPos.y, 10f));
            }
        }
        
        // 从对象池获取阳光
        GameObject sunlight = null;
        if (ObjectPoolManager.Instance != null)
        {
            sunlight = ObjectPoolManager.Instance.GetObjectFromPool(sunlightPrefab);
        }
        
        // 如果对象池中没有可用对象，创建一个新的
        if (sunlight == null)
        {
            sunlight = Instantiate(sunlightPrefab, position, Quaternion.identity);
        }
        else
        {
            // 确保对象在正确的位置
            sunlight.transform.position = position;
        }
        
        // 获取阳光组件并设置
        Sunlight sunlightComponent = sunlight.GetComponent<Sunlight>();
        if (sunlightComponent != null)
        {
            sunlightComponent.SetupSunlight(position, shouldFall);
            
            // 设置收集点
            if (sunlightCollectionPoint != null)
            {
                sunlightComponent.SetCollectionPoint(sunlightCollectionPoint);
            }
        }
        
        // Returned so callers can work further with the spawned sun.
        return sunlight;
    }
    
    // 在指定位置生成单个不回收的阳光
    public GameObject GenerateSingleSunlightWithoutRecycling(Vector3 position, bool shouldFall = true)
    {
        // 确保位置在屏幕范围内
        if (mainCamera != null)
        {
            // 获取屏幕边界
            Vector3 screenPos = mainCamera.WorldToViewportPoint(position);
            // 如果位置在屏幕外，调整到屏幕内
            if (screenPos.x < 0.1f || screenPos.x > 0.9f || screenPos.y < 0.1f || screenPos.y > 0.9f)
            {
                // 强制将位置调整到合理范围内
                screenPos.x = Mathf.Clamp(screenPos.x, 0.1f, 0.9f);
                screenPos.y = Mathf.Clamp(screenPos.y, 0.1f, 0.9f);
                position = mainCamera.ViewportToWorldPoint(new Vector3(screenPos.x, screenPos.y, 10f));
            }
        }
        
        // 强制创建新对象，不回收
        GameObject sunlight = null;
        if (ObjectPoolManager.Instance != null)
        {
            // Differs from GenerateSingleSunlight only in asking the pool through
            // GetObjectFromPoolForceCreate; the clamping and setup are the same.
            sunlight = ObjectPoolManager.Instance.GetObjectFromPoolForceCreate(sunlightPrefab);
        }
        
        // 如果对象池中没有可用对象，创建一个新的
        if (sunlight == null)
        {
            sunlight = Instantiate(sunlightPrefab, position, Quaternion.identity);
        }
        else
        {
            // 确保对象在正确的位置
            sunlight.transform.position = position;
        }
        
        // 获取阳光组件并设置
        Sunlight sunlightComponent = sunlight.GetComponent<Sunlight>();
        if (sunlightComponent != null)
        {
            sunlightComponent.SetupSunlight(position, shouldFall);
            
            // 设置收集点
            if (sunlightCollectionPoint != null)
            {
                sunlightComponent.SetCollectionPoint(sunlightCollectionPoint);
            }
        }
        
        return sunlight;
    }

    // 设置收集点
    public void SetCollectionPoint(Transform collectionPoint)
    {
        // Affects only suns spawned after this call; existing suns keep the point they were given.
        sunlightCollectionPoint = collectionPoint;
    }

    /// <summary>
    /// False whenever UIManager is missing, so generation is then never paused by the menu.
    /// </summary>
    private bool IsInLevelSelectionMenu()
    {
        // 确保UIManager实例存在
        return UIManager.Instance != null && UIManager.Instance.IsLevelSelectionPanelActive();
    }
}
