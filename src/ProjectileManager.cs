/*
 * Keeps one persistent instance that, on Awake, loads every GameObject prefab under the Resources
 * projectile folder into a dictionary keyed by lowercased prefab name. On Start it polls for the
 * object pool manager for up to about one second and, once it is found, registers a pool for each
 * loaded prefab, reading sizes from that prefab's Projectile component. FireProjectile looks a
 * prefab up by name, case-insensitively, takes an instance from its pool and places it at the
 * requested pose. Prewarming relies on Awake having filled the dictionary first.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 子弹管理器，负责加载和管理所有类型的子弹
/// </summary>
public class ProjectileManager : MonoBehaviour
{
    // 子弹资源路径
    private const string PROJECTILES_PATH = "Prefabs/Projectiles";
    
    // 子弹预制体字典，根据名称索引
    private Dictionary<string, GameObject> projectilePrefabs;
    
    // 单例实例
    public static ProjectileManager Instance { get; private set; }
    
    /// <summary>
    /// Only the informational logs depend on this flag; warnings about duplicates, missing types or
    /// a missing pool manager are logged regardless.
    /// </summary>
    [Header("调试设置")]
    [SerializeField] private bool debugMode = false;
    
    private void Awake()
    {
        // 单例模式设置
        if (Instance != null && Instance != this)
        {
            // A second copy destroys itself and returns before touching Instance or loading
            // anything, so the first instance and its dictionary stay in charge.
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        // 初始化字典
        projectilePrefabs = new Dictionary<string, GameObject>();
        
        // 加载所有子弹资源
        LoadAllProjectiles();
    }
    
    /// <summary>
    /// Prewarming is deferred to a coroutine so that a pool manager which is not yet available when
    /// Start runs still has a chance to appear.
    /// </summary>
    private void Start()
    {
        // 等待ObjectPoolManager初始化完成后预热子弹对象池
        StartCoroutine(WaitForObjectPoolManager());
    }
    
    /// <summary>
    /// 等待ObjectPoolManager初始化完成
    /// </summary>
    private System.Collections.IEnumerator WaitForObjectPoolManager()
    {
        // 等待ObjectPoolManager实例可用
        int maxRetries = 10; // 防止无限等待
        int retryCount = 0;
        
        // The check runs before any wait, so an already available manager costs no delay;
        // otherwise at most 10 waits of 0.1 s give roughly one second before giving up.
        while (ObjectPoolManager.Instance == null && retryCount < maxRetries)
        {
            retryCount++;
            yield return new WaitForSeconds(0.1f); // 等待100毫秒后重试
        }
        
        // 如果ObjectPoolManager可用，预热子弹对象池
        if (ObjectPoolManager.Instance != null)
        {
            PrewarmProjectilePools();
            if (debugMode) Debug.Log("ProjectileManager成功连接到ObjectPoolManager");
        }
        else
        {
            Debug.LogWarning("ProjectileManager无法找到ObjectPoolManager实例");
        }
    }
    
    /// <summary>
    /// 加载所有子弹资源
    /// </summary>
    private void LoadAllProjectiles()
    {
        if (debugMode) Debug.Log("开始加载子弹资源...");
        
        // 加载标准路径下的所有子弹预制体
        GameObject[] standardProjectiles = Resources.LoadAll<GameObject>(PROJECTILES_PATH);
        
        if (debugMode) Debug.Log($"从 {PROJECTILES_PATH} 加载子弹预制体: {standardProjectiles.Length} 个");
        
        // 将整个路径下的预制体添加到字典中
        foreach (var prefab in standardProjectiles)
        {
            if (prefab != null)
            {
                // Names are lowercased, so prefabs called "Pea" and "pea" collide; the one met
                // first is kept and the later one is skipped with a warning.
                string projectileName = prefab.name.ToLower();
                if (!projectilePrefabs.ContainsKey(projectileName))
                {
                    projectilePrefabs.Add(projectileName, prefab);
                    if (debugMode) Debug.Log($"加载子弹: {projectileName}");
                }
                else
                {
                    Debug.LogWarning($"子弹 {projectileName} 已存在，跳过重复项");
                }
            }
        }
    }
    
    /// <summary>
    /// 预热子弹对象池，为每种子弹类型创建初始池
    /// </summary>
    private void PrewarmProjectilePools()
    {
        if (ObjectPoolManager.Instance == null)
        {
            Debug.LogWarning("无法预热子弹对象池: ObjectPoolManager不可用");
            return;
        }

        // A pool is requested for every loaded prefab; a prefab without a Projectile component
        // gets zero for all three sizes.
        foreach (var entry in projectilePrefabs)
        {
            // 获取子弹组件的池参数
            Projectile projectileComponent = entry.Value.GetComponent<Projectile>();
            
            if (projectileComponent != null)
            {
                int initSize = projectileComponent.poolInitSize;
                // The maximum size passed is 0 for every prefab, whatever the component holds; the
                // debug text below reports the same 0.
                int maxSize = 0;
                int expandSize = projectileComponent.poolExpandSize;
                
                // 创建池，传递从子弹组件中检索到的值
                ObjectPoolManager.Instance.CreatePool(entry.Value, initSize, maxSize, expandSize, true);
            }
            else
            {
                ObjectPoolManager.Instance.CreatePool(entry.Value, 0, 0, 0, true);
            }
            
            if (debugMode)
            {
                string poolParams = (projectileComponent != null) ? $"初始大小: {projectileComponent.poolInitSize}, 最大大小: 0, 扩展大小: {projectileComponent.poolExpandSize}" : "使用默认参数";
                Debug.Log($"为子弹 {entry.Key} 创建对象池 - {poolParams}");
            }
        }
        
        if (debugMode)
        {
            Debug.Log($"已为 {projectilePrefabs.Count} 种子弹预热对象池");
        }
    }
    
    /// <summary>
    /// 发射子弹
    /// </summary>
    /// <param name="projectileType">子弹类型名称</param>
    /// <param name="position">发射位置</param>
    /// <param name="rotation">发射朝向</param>
    /// <returns>发射的子弹游戏对象，如果类型不存在则返回null</returns>
    public GameObject FireProjectile(string projectileType, Vector3 position, Quaternion rotation)
    {
        // 将子弹类型转换为小写以匹配字典键
        projectileType = projectileType.ToLower();
        
        // Lookup uses the lowercased name, so "PEA" finds a prefab loaded as "Pea"; an unknown
        // name yields null, which callers must handle.
        if (!projectilePrefabs.ContainsKey(projectileType))
        {
            Debug.LogWarning($"子弹类型 {projectileType} 不存在");
            return null;
        }
        
        if (ObjectPoolManager.Instance == null)
        {
            Debug.LogWarning("无法发射子弹: ObjectPoolManager不可用");
            return null;
        }
        
        // 从对象池中获取子弹
        GameObject prefab = projectilePrefabs[projectileType];
        GameObject projectile = ObjectPoolManager.Instance.GetObjectFromPool(prefab);
        
        // A null from the pool is passed straight back to the caller without repositioning.
        if (projectile != null)
        {
            // 对象池取出时已激活，先停用，使OnEnable按新的朝向设置速度
            projectile.SetActive(false);
            // Position and rotation must be assigned between the two SetActive calls so that
            // enable-time logic on the projectile sees the new pose.
            projectile.transform.position = position;
            projectile.transform.rotation = rotation;
            projectile.SetActive(true);
        }

        return projectile;
    }
    
    /// <summary>
    /// This also runs on a duplicate destroyed in Awake, whose dictionary was never created, which
    /// is why the null-conditional is needed.
    /// </summary>
    private void OnDestroy()
    {
        // 清理字典
        projectilePrefabs?.Clear();
    }
}
