/*
 * Makes sure one instance of each listed manager exists when the first initializer wakes. A
 * reference already set in the Inspector is kept; otherwise the scene is searched. As a last
 * resort, a new GameObject named after the type is created with that component and parented under
 * this initializer, which persists across scene loads. Managers are handled in the listed order,
 * so a created GameManager's Awake runs before the others are looked up. GridManager is only
 * searched for and never created.
 */
using UnityEngine;

/// <summary>
/// 游戏管理器初始化器，确保所有必需的管理器都被正确初始化
/// </summary>
public class GameManagersInitializer : MonoBehaviour
{
    public GameManager gameManager;
    public ObjectPoolManager objectPoolManager;
    public BulletSplitter bulletSplitter;
    
    public EffectManager effectManager;
    public AudioManager audioManager;
    public UIManager uiManager;
    public ResourceManager resourceManager;
    
    public PlantManager plantManager;
    public CardManager cardManager;
    public ProjectileManager projectileManager;
    public GridManager gridManager;
    public ZombieManager zombieManager;
    
    public static GameManagersInitializer Instance { get; private set; }
    
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        // Managers created as children of this object persist across scene loads along with it.
        DontDestroyOnLoad(gameObject);
        
        // 确保所有管理器都被初始化
        InitializeManagers();
    }
    
    private void InitializeManagers()
    {
        // 初始化核心管理器
        EnsureManagerExists<GameManager>(ref gameManager);
        EnsureManagerExists<ObjectPoolManager>(ref objectPoolManager);
        EnsureManagerExists<BulletSplitter>(ref bulletSplitter);
        
        // 初始化系统管理器
        EnsureManagerExists<EffectManager>(ref effectManager);
        EnsureManagerExists<AudioManager>(ref audioManager);
        EnsureManagerExists<UIManager>(ref uiManager);
        EnsureManagerExists<ResourceManager>(ref resourceManager);
        
        // 初始化游戏系统管理器
        EnsureManagerExists<PlantManager>(ref plantManager);
        EnsureManagerExists<CardManager>(ref cardManager);
        EnsureManagerExists<ProjectileManager>(ref projectileManager);
        EnsureManagerExists<ZombieManager>(ref zombieManager);
        
        // 初始化网格管理器（找到场景中的实例）
        if (gridManager == null)
        {
            // Stays null when no GridManager is in the scene.
            gridManager = FindObjectOfType<GridManager>();
        }
    }
    
    /// <summary>
    /// ref writes the found or created component back into the caller's field.
    /// </summary>
    private void EnsureManagerExists<T>(ref T managerRef) where T : MonoBehaviour
    {
        if (managerRef == null)
        {
            // 尝试从场景中查找现有管理器
            managerRef = FindObjectOfType<T>();
            
            // 如果仍然不存在，创建一个新的
            if (managerRef == null)
            {
                GameObject obj = new GameObject(typeof(T).Name);
                // AddComponent runs the new component's Awake right away, so its singleton
                // Instance is set before the next manager is checked.
                managerRef = obj.AddComponent<T>();
                obj.transform.SetParent(transform);
                Debug.Log($"已创建 {typeof(T).Name} 管理器实例");
            }
            else
            {
                Debug.Log($"已找到现有的 {typeof(T).Name} 管理器实例");
            }
        }
    }
}
