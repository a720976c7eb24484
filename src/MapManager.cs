/*
 * Switches between two assigned scene objects so that at most one is active, records which one is
 * active and whether night mode is on, and keeps itself as a single instance that survives scene
 * loads. Start shows the mode chosen in the Inspector and falls back to the other object if that
 * one is missing. The setter methods replace an object while keeping it visible when the replaced
 * one was.
 */
using UnityEngine;

/// <summary>
/// 地图管理器：控制游戏场景（白天/夜晚）的切换
/// </summary>
public class MapManager : MonoBehaviour
{
    [Header("地图场景")]
    [SerializeField] private GameObject dayScene;        // 白天场景
    [SerializeField] private GameObject nightScene;      // 夜晚场景
    
    [Header("当前状态")]
    [SerializeField] private bool isNightTime = false;     // 是否为夜晚模式
    /// <summary>
    /// Updated when a switch happens or an object is replaced and shown, not when the scene objects
    /// are changed from outside.
    /// </summary>
    [SerializeField] private GameObject currentActiveScene; // 当前激活的场景
    
    [Header("调试设置")]
    [SerializeField] private bool debugMode = false;     // 是否输出调试信息
    
    // 单例模式
    public static MapManager Instance { get; private set; }

    private void Awake()
    {
        // 确保这是一个单例
        if (Instance != null && Instance != this)
        {
            // The duplicate removes itself and returns before it can take over Instance.
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        // 初始化地图
        InitializeMap();
    }
    
    /// <summary>
    /// 初始化地图场景
    /// </summary>
    private void InitializeMap()
    {
        // 首先关闭所有场景
        if (dayScene != null) dayScene.SetActive(false);
        // Both objects are hidden first so that only the chosen one ends up active.
        if (nightScene != null) nightScene.SetActive(false);
        
        // 根据当前设置激活相应场景
        if (isNightTime)
        {
            if (nightScene != null)
            {
                SetNightScene();
            }
            else
            {
                // The fallback calls SetDayScene, which also sets isNightTime to false, so the
                // stored mode follows the scene actually shown.
                Debug.LogWarning("未设置夜晚场景，请在Inspector中拖入夜晚场景预制体");
                // 如果没有设置夜晚场景但设置了夜晚模式，使用白天场景
                if (dayScene != null)
                {
                    SetDayScene();
                }
            }
        }
        else
        {
            if (dayScene != null)
            {
                SetDayScene();
            }
            else
            {
                Debug.LogWarning("未设置白天场景，请在Inspector中拖入白天场景预制体");
                // 如果没有设置白天场景但设置了白天模式，使用夜晚场景
                if (nightScene != null)
                {
                    SetNightScene();
                }
            }
        }
        
        // 确保场景引用有效
        if (dayScene == null)
        {
            // These warnings repeat the branch warnings for any missing object, whichever mode is
            // set.
            Debug.LogWarning("未设置白天场景，请在Inspector中拖入白天场景预制体");
        }
        
        if (nightScene == null)
        {
            Debug.LogWarning("未设置夜晚场景，请在Inspector中拖入夜晚场景预制体");
        }
        
        if (debugMode)
        {
            Debug.Log("地图管理器初始化完成，当前场景模式：" + (isNightTime ? "夜晚" : "白天"));
        }
    }
    
    #region 场景控制
    /// <summary>
    /// 设置白天场景
    /// </summary>
    public void SetDayScene()
    {
        // A missing day object leaves the current scene and mode untouched.
        if (dayScene == null)
        {
            Debug.LogError("无法切换到白天场景：白天场景未设置");
            return;
        }
        
        // 切换场景显示
        if (nightScene != null)
        {
            nightScene.SetActive(false);
        }
        
        // The other object is hidden before this one is shown, so both are never active together
        // after a switch.
        dayScene.SetActive(true);
        currentActiveScene = dayScene;
        isNightTime = false;
        
        if (debugMode)
        {
            Debug.Log("已切换到白天场景");
        }

        // 通知场景变化
        NotifySceneChanged(false);
    }
    
    /// <summary>
    /// 设置夜晚场景
    /// </summary>
    public void SetNightScene()
    {
        if (nightScene == null)
        {
            Debug.LogError("无法切换到夜晚场景：夜晚场景未设置");
            return;
        }
        
        // 切换场景显示
        if (dayScene != null)
        {
            dayScene.SetActive(false);
        }
        
        nightScene.SetActive(true);
        currentActiveScene = nightScene;
        isNightTime = true;
        
        if (debugMode)
        {
            Debug.Log("已切换到夜晚场景");
        }

        // 通知场景变化
        NotifySceneChanged(true);
    }
    #endregion
    
    #region 辅助方法
    /// <summary>
    /// 切换场景的快捷方法
    /// </summary>
    public void ToggleScene()
    {
        // If the target object is missing, the setter logs an error and nothing changes.
        if (isNightTime)
        {
            SetDayScene();
        }
        else
        {
            SetNightScene();
        }
    }
    #endregion
    
    /// <summary>
    /// 通知场景变化
    /// </summary>
    private void NotifySceneChanged(bool isNight)
    {
    }
    
    #region 状态查询
    /// <summary>
    /// 检查是否为夜晚模式
    /// </summary>
    public bool IsNightTime()
    {
        return isNightTime;
    }
    
    /// <summary>
    /// 获取当前场景
    /// </summary>
    public GameObject GetCurrentScene()
    {
        return currentActiveScene;
    }
    
    /// <summary>
    /// 获取白天场景
    /// </summary>
    public GameObject GetDayScene()
    {
        return dayScene;
    }
    
    /// <summary>
    /// 获取夜晚场景
    /// </summary>
    public GameObject GetNightScene()
    {
        return nightScene;
    }
    #endregion

    #region 场景地图设置
    /// <summary>
    /// 设置白天场景对象
    /// </summary>
    public void SetDaySceneObject(GameObject scene)
    {
        // 先隐藏当前白天场景
        bool wasActive = false;
        if (dayScene != null && dayScene.activeSelf)
        {
            wasActive = true;
            dayScene.SetActive(false);
        }
        
        // 更新白天场景
        dayScene = scene;
        
        // 如果原来在白天场景中，保持白天场景激活
        if (wasActive || (!isNightTime && nightScene != null && !nightScene.activeSelf))
        {
            // The new object is also shown in day mode when the night object exists but is hidden.
            // A null scene argument would make this call fail.
            dayScene.SetActive(true);
            currentActiveScene = dayScene;
        }
        
        if (debugMode)
        {
            Debug.Log("已设置白天场景");
        }
    }
    
    /// <summary>
    /// 设置夜晚场景对象
    /// </summary>
    public void SetNightSceneObject(GameObject scene)
    {
        // 先隐藏当前夜晚场景
        bool wasActive = false;
        if (nightScene != null && nightScene.activeSelf)
        {
            wasActive = true;
            nightScene.SetActive(false);
        }
        
        // 更新夜晚场景
        nightScene = scene;
        
        // 如果原来在夜晚场景中，保持夜晚场景激活
        if (wasActive || (isNightTime && dayScene != null && !dayScene.activeSelf))
        {
            // Mirrors the day setter: the object is shown if the old one was active or if night
            // mode is on and the day object is hidden.
            nightScene.SetActive(true);
            currentActiveScene = nightScene;
        }
        
        if (debugMode)
        {
            Debug.Log("已设置夜晚场景");
        }
    }
    #endregion
} 
