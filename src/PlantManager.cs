/*
 * Loads plant definitions, tracks which are unlocked and runs the drag-to-plant interaction. On
 * Awake it reads every PlantDataSO under the Resources folder, sorts them by sortingOrder, and
 * copies them into PlantData records, which are indexed by plantId. Unlock state is kept in memory
 * and saved to PlayerPrefs on unlock, pause and quit. StartPlantingProcess validates a plant and
 * creates two copies of its drag prefab: one follows the mouse and one snaps to grid cells as a
 * coloured preview. Update then places the plant on left click through AttemptPlacePlantOnGrid, or
 * cancels on right click. Every path ends in CancelPlanting, which clears the drag state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 植物管理器，负责植物的解锁、升级和放置管理
/// </summary>
public class PlantManager : MonoBehaviour
{
    // 单例模式
    public static PlantManager Instance { get; private set; }
    
    // 从配置文件加载的植物集合路径
    private const string plantConfigFolder = "config/plantconfig";
    
    // 植物集合
    private List<PlantData> plantDatabase = new List<PlantData>();
    
    // 加速查找的字典 - 现在使用字符串作为键
    private Dictionary<string, PlantData> plantDictionary = new Dictionary<string, PlantData>();
    
    // 当前选择的植物
    private PlantData currentSelectedPlant;
    
    // 拖动时的临时对象
    private GameObject currentDragObject;
    
    // 拖动时自动跟随鼠标移动的格子预览对象
    private GameObject gridPreviewObject;
    /// <summary>
    /// Null when the drag prefab has no SpriteRenderer, in which case Update skips the preview
    /// entirely.
    /// </summary>
    private SpriteRenderer gridPreviewRenderer;
    /// <summary>
    /// Together with currentDragObject, this gates all work in Update.
    /// </summary>
    private bool isDragging = false;
    
    // 格子预览的颜色
    private Color validPlacementColor = new Color(0.5f, 1f, 0.5f, 0.5f); // 半透明绿色
    private Color invalidPlacementColor = new Color(1f, 0.5f, 0.5f, 0.5f); // 半透明红色
    
    // 上一帧的网格位置
    private Vector2Int lastGridPosition = new Vector2Int(-1, -1);
    
    // 事件：植物解锁事件
    public delegate void PlantUnlockedHandler(string plantId);
    public event PlantUnlockedHandler OnPlantUnlocked;
    
    // 事件：植物放置事件
    public delegate void PlantPlacedHandler(string plantId, Vector3 position);
    /// <summary>
    /// Carries the cell's world position; the Vector2 converts with z = 0.
    /// </summary>
    public event PlantPlacedHandler OnPlantPlaced;
    
    // 事件：植物复制事件
    public delegate void PlantDuplicatedHandler(string plantId, Vector3 position);
    public event PlantDuplicatedHandler OnPlantDuplicated;
    
    // 植物数据结构
    [System.Serializable]
    public class PlantData
    {
        /// <summary>
        /// The key used for PlayerPrefs, the dictionary and card cooldowns.
        /// </summary>
        public string plantId;            // 植物唯一ID
        public string plantName;          // 植物名称
        public string description;        // 植物描述
        public GameObject prefab;         // 正式植物预制体
        public GameObject dragPrefab;     // 拖动时显示的预制体
        public int sunCost;               // 阳光成本
        public float cooldown;            // 冷却时间
        /// <summary>
        /// This runtime flag is what every unlock check in this class reads.
        /// </summary>
        public bool unlocked = false;     // 是否已解锁
        public Sprite icon;               // 图标
    }
    
    private void Awake()
    {
        // 单例模式实现
        if (Instance != null && Instance != this)
        {
            // A duplicate destroys itself before initializing, so only the first instance loads
            // the configs.
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        
        // 确保在场景切换时不会被销毁
        DontDestroyOnLoad(gameObject);
        
        // Runs in Awake, so the database is filled before this object's own Update.
        InitializePlants();
    }
    
    /// <summary>
    /// 初始化植物数据库
    /// </summary>
    private void InitializePlants()
    {
        // 从配置文件加载植物信息
        LoadPlantConfigurations();
        
        // 记录到字典中以便快速查找
        plantDictionary.Clear();
        foreach (PlantData plant in plantDatabase)
        {
            // The indexer overwrites instead of throwing, so a duplicate plantId keeps the last
            // entry loaded.
            plantDictionary[plant.plantId] = plant;
        }
        
        // 加载解锁状态
        LoadPlantUnlockStatus();
        
        Debug.Log($"植物管理器初始化完成，已加载 {plantDatabase.Count} 个植物配置");
    }
    
    /// <summary>
    /// 从配置文件夹加载植物配置
    /// </summary>
    private void LoadPlantConfigurations()
    {
        // 清除现有数据
        plantDatabase.Clear();
        
        // 加载配置文件夹中的所有植物配置文件
        try
        {
            // Returns every PlantDataSO under Resources/config/plantconfig, including those in
            // subfolders.
            PlantDataSO[] plantConfigs = Resources.LoadAll<PlantDataSO>(plantConfigFolder);
            
            if (plantConfigs == null || plantConfigs.Length == 0)
            {
                Debug.LogWarning("未在 Resources/config/plantconfig 找到任何植物配置文件");
                return;
            }
            
            // 按排序值排序
            System.Array.Sort(plantConfigs, (a, b) => a.sortingOrder.CompareTo(b.sortingOrder));
            
            // 处理每个配置
            foreach (PlantDataSO config in plantConfigs)
            {
                // A per-asset try lets one bad asset be logged and skipped while the rest still
                // load.
                try
                {
                    // 从ScriptableObject更新数据
                    PlantData plantData = new PlantData
                    {
                        plantId = config.plantId,
                        plantName = config.plantName,
                        description = config.description,
                        prefab = config.prefab,
                        dragPrefab = config.dragPrefab,
                        sunCost = config.sunCost,
                        cooldown = config.cooldown,
                        
                        // 在应用启动时从PlayerPrefs读取解锁状态
                        // 优先使用PlayerPrefs保存的状态，这使得解锁能在重启后仍然有效
                        unlocked = PlayerPrefs.GetInt("Plant_Unlocked_" + config.plantId, 
                                   config.unlocked ? 1 : 0) == 1,
                                   
                        icon = config.icon
                    };
                    
                    // 验证必要属性
                    if (string.IsNullOrEmpty(plantData.plantId))
                    {
                        // Records without an id are dropped, because they could not be keyed or
                        // saved.
                        Debug.LogError($"植物配置 {config.name} 中的植物ID为空，跳过加载");
                        continue;
                    }
                    
                    // 检查预制体引用
                    if (plantData.prefab == null)
                    {
                        // Missing prefabs only warn. The entry still loads, and
                        // StartPlantingProcess refuses it later.
                        Debug.LogWarning($"植物 {plantData.plantName} (ID: {plantData.plantId}) 的预制体未设置");
                    }
                    
                    if (plantData.dragPrefab == null)
                    {
                        Debug.LogWarning($"植物 {plantData.plantName} (ID: {plantData.plantId}) 的拖动预制体未设置");
                    }
                    
                    // 添加到植物数据库
                    plantDatabase.Add(plantData);
                    Debug.Log($"成功加载植物配置: {plantData.plantName} (ID: {plantData.plantId})");
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"处理植物配置 {config.name} 时出错: {ex.Message}");
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"加载植物配置文件时发生错误: {ex.Message}");
        }
    }
    
    /// <summary>
    /// 加载植物解锁状态
    /// </summary>
    private void LoadPlantUnlockStatus()
    {
        // 这里使用PlayerPrefs保存和加载
        foreach (PlantData plant in plantDatabase)
        {
            // Rereads the same key with the current flag as the default, so it yields the same
            // value just computed at load. After a resume it restores whatever was last saved.
            plant.unlocked = PlayerPrefs.GetInt("Plant_Unlocked_" + plant.plantId, plant.unlocked ? 1 : 0) == 1;
        }
    }
    
    /// <summary>
    /// 保存植物解锁状态
    /// </summary>
    public void SavePlantUnlockStatus()
    {
        foreach (PlantData plant in plantDatabase)
        {
            // Locked plants are written as 0. Once saved, the key exists, and the asset's unlocked
            // flag no longer acts as the default on later loads.
            PlayerPrefs.SetInt("Plant_Unlocked_" + plant.plantId, plant.unlocked ? 1 : 0);
        }
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// 获取所有植物数据
    /// </summary>
    public List<PlantData> GetAllPlants()
    {
        return plantDatabase;
    }
    
    /// <summary>
    /// 获取已解锁的植物数据
    /// </summary>
    public List<PlantData> GetUnlockedPlants()
    {
        // Builds a new list each call, filtered by the in-memory flag in database order.
        List<PlantData> unlockedPlants = new List<PlantData>();
        foreach (PlantData plant in plantDatabase)
        {
            if (plant.unlocked)
            {
                unlockedPlants.Add(plant);
            }
        }
        return unlockedPlants;
    }
    
    /// <summary>
    /// 通过ID获取植物数据
    /// </summary>
    public PlantData GetPlantById(string plantId)
    {
        PlantData plant;
        if (plantDictionary.TryGetValue(plantId, out plant))
        {
            return plant;
        }
        // Also reached for an id that was skipped at load, such as an empty one.
        return null;
    }
    
    /// <summary>
    /// 解锁植物
    /// </summary>
    public bool UnlockPlant(string plantId)
    {
        PlantData plant;
        if (plantDictionary.TryGetValue(plantId, out plant) && !plant.unlocked)
        {
            // Saved immediately, so an unlock survives even if the app ends without
            // OnApplicationQuit.
            plant.unlocked = true;
            PlayerPrefs.SetInt("Plant_Unlocked_" + plantId, 1);
            PlayerPrefs.Save();
            
            // 触发解锁事件
            OnPlantUnlocked?.Invoke(plantId);
            return true;
        }
        // Covers both an unknown id and an already unlocked plant. The event fires only on an
        // actual change.
        return false;
    }
    
    // 检查植物是否已解锁
    public bool IsPlantUnlocked(string plantId)
    {
        PlantData plant;
        return plantDictionary.TryGetValue(plantId, out plant) && plant.unlocked;
    }
    
    // 检查是否有足够的阳光种植植物
    public bool CanAffordPlant(string plantId)
    {
        PlantData plant;
        if (plantDictionary.TryGetValue(plantId, out plant))
        {
            // Only checks the balance; sunlight is consumed later, in AttemptPlacePlantOnGrid.
            return ResourceManager.Instance.HasEnoughResource(ResourceManager.ResourceType.Sunlight, plant.sunCost);
        }
        return false;
    }
    
    // 尝试种植植物
    public bool StartPlantingProcess(string plantId)
    {
        if (ShovelButton.Instance != null)
        {
            // Leaves shovel mode first, so the two modes do not run at once.
            ShovelButton.Instance.CancelShovelMode();
        }

        // 检查植物是否已解锁
        if (!IsPlantUnlocked(plantId))
        {
            Debug.LogWarning($"植物 {plantId} 尚未解锁，无法种植");
            return false;
        }
        
        // 检查阳光是否足够
        if (!CanAffordPlant(plantId))
        {
            Debug.LogWarning($"阳光不足，无法种植 {plantId}");
            return false;
        }
        
        // 获取植物数据
        PlantData plantData = GetPlantById(plantId);
        // Both prefabs are checked before any sunlight is spent; prefab is instantiated later at
        // placement.
        if (plantData == null || plantData.prefab == null || plantData.dragPrefab == null)
        {
            Debug.LogError($"植物 {plantId} 数据无效或预制体为空");
            return false;
        }
        
        // 保存当前选择的植物
        currentSelectedPlant = plantData;
        
        // 清理任何之前的对象
        if (currentDragObject != null)
        {
            // Starting a new drag while one is active replaces the old drag and preview objects.
            Destroy(currentDragObject);
        }
        
        if (gridPreviewObject != null)
        {
            Destroy(gridPreviewObject);
        }
        
        // 创建拖动对象 - 带有原始图像
        currentDragObject = Instantiate(plantData.dragPrefab);
        
        // 禁用碰撞器防止与透明化图像交互
        Collider2D[] colliders = currentDragObject.GetComponentsInChildren<Collider2D>();
        foreach (Collider2D col in colliders)
        {
            // Disabling the colliders keeps the dragged copy out of 2D physics contacts and
            // queries while it follows the mouse.
            col.enabled = false;
        }

        // 创建格子预览对象 - 使用相同的预制体，由GridManager管理
        gridPreviewObject = Instantiate(plantData.dragPrefab);
        
        // 获取格子预览对象的SpriteRenderer，用于颜色变化
        gridPreviewRenderer = gridPreviewObject.GetComponentInChildren<SpriteRenderer>();
        if (gridPreviewRenderer == null)
        {
            Debug.LogWarning("拖动/预览预制体上找不到 SpriteRenderer，无法提供格子预览效果");
            Destroy(gridPreviewObject);
            // Without a SpriteRenderer there is nothing to tint, so the preview is dropped and the
            // drag continues with only the mouse-following copy.
            gridPreviewObject = null;
            // 依然继续，只是没有格子预览效果
        }
        else
        {
            // 设置初始颜色
            gridPreviewRenderer.color = invalidPlacementColor;
            
            // 初始时隐藏格子预览
            gridPreviewObject.SetActive(false);

            // 禁用格子预览的所有碰撞器
            Collider2D[] gridColliders = gridPreviewObject.GetComponentsInChildren<Collider2D>();
            foreach (Collider2D col in gridColliders)
            {
                col.enabled = false;
            }
        }

        // 进入拖动状态
        isDragging = true;
        // Resetting the last cell makes the first valid cell in Update reposition and show the
        // preview.
        lastGridPosition = new Vector2Int(-1, -1);
        
        Debug.Log($"开始拖动植物: {plantData.plantName}");
        return true;
    }
    
    // 尝试在格子放置植物
    private bool AttemptPlacePlantOnGrid(Vector2Int gridPosition)
    {
        // 再次确认资源充足 (虽然进入拖动前检查过，但可能在拖动过程中被其他东西消耗了)
        if (!CanAffordPlant(currentSelectedPlant.plantId))
        {
            Debug.LogWarning($"阳光在最后一刻不足，无法种植 {currentSelectedPlant.plantName}");
            // Each failure path also ends the drag, so the player must pick the card again.
            CancelPlanting(); // 取消种植过程
            return false;
        }
        
        // 消费阳光 (在这里消费是合适的，因为这是最终放置阶段)
        if (!ResourceManager.Instance.ConsumeResource(ResourceManager.ResourceType.Sunlight, currentSelectedPlant.sunCost))
        {
            // Reached if ConsumeResource refuses even though the balance check just passed.
            Debug.LogError($"扣除阳光失败，种植取消");
            CancelPlanting();
            return false;
        }
        
        // 保存植物ID和位置信息用于事件通知
        string plantId = currentSelectedPlant.plantId;
        // Taken before instantiation, so the plant spawns at the cell's position rather than at
        // the raw mouse point.
        Vector2 worldPosition = GridManager.Instance.GridToWorldPosition(gridPosition);
        
        // 实例化实际植物
        GameObject plantObj = Instantiate(currentSelectedPlant.prefab, worldPosition, Quaternion.identity);
        
        // 让GridManager处理格子占用和植物放置逻辑
        bool placed = GridManager.Instance.PlacePlant(gridPosition, plantObj);
        
        if (!placed)
        {
            Debug.LogError($"GridManager 在格子 {gridPosition} 放置植物失败！回滚阳光消耗。");
            Destroy(plantObj);
            // When GridManager rejects the plant, the spawned object is destroyed and the exact
            // cost is refunded, which leaves the balance as it was before the click.
            ResourceManager.Instance.AddResource(ResourceManager.ResourceType.Sunlight, currentSelectedPlant.sunCost);
            CancelPlanting();
            return false;
        }
        
        // 触发植物放置事件
        OnPlantPlaced?.Invoke(plantId, worldPosition);
        
        // 开始卡片冷却时间 - 使用植物ID而不是引用
        if (CardManager.Instance != null)
        {
            // Cooldown starts only after a successful placement; failed attempts keep the card
            // ready.
            CardManager.Instance.StartCardCooldown(plantId);
        }
        
        // Logged before CancelPlanting, which sets currentSelectedPlant to null.
        Debug.Log($"植物 {currentSelectedPlant.plantName} 成功放置在格子 {gridPosition}");
        
        // 放置成功，结束种植过程
        CancelPlanting();
        return true;
    }
    
    // 取消种植过程
    public void CancelPlanting()
    {
        // 清理拖动对象
        if (currentDragObject != null)
        {
            Destroy(currentDragObject);
            // Destroy is deferred to the end of the frame. Clearing the field right away stops
            // Update from touching the object in the meantime.
            currentDragObject = null;
        }

        if (gridPreviewObject != null)
        {
            Destroy(gridPreviewObject);
            gridPreviewObject = null;
        }
        
        gridPreviewRenderer = null;
        
        // 重置状态
        currentSelectedPlant = null;
        // Clearing isDragging stops Update's drag handling from the next frame on.
        isDragging = false;
        lastGridPosition = new Vector2Int(-1, -1);
        
        Debug.Log("种植过程已取消");
    }
    
    /// <summary>
    /// 重新加载植物配置
    /// </summary>
    public void ReloadPlantConfigurations()
    {
        // 保存当前的解锁状态
        Dictionary<string, bool> unlockStatus = new Dictionary<string, bool>();
        foreach (PlantData plant in plantDatabase)
        {
            // Captures the in-memory flags, including unlocks that have not been saved yet, before
            // the reload replaces the records.
            unlockStatus[plant.plantId] = plant.unlocked;
        }
        
        // 重新加载配置
        LoadPlantConfigurations();
        
        // 重建植物字典
        plantDictionary.Clear();
        foreach (PlantData plant in plantDatabase)
        {
            plantDictionary[plant.plantId] = plant;
            // 恢复解锁状态
            if (unlockStatus.TryGetValue(plant.plantId, out bool unlocked))
            {
                // Restored flags override the values just loaded. Plants new since the last load
                // keep their PlayerPrefs or asset value, and plants removed from the configs are
                // dropped.
                plant.unlocked = unlocked;
            }
        }
        
        Debug.Log($"植物配置重新加载完成，共加载 {plantDatabase.Count} 个植物");
    }
    
    /// <summary>
    /// 获取特定植物的ScriptableObject资产引用
    /// </summary>
    /// <param name="plantId">植物ID</param>
    /// <returns>PlantDataSO的引用，如果找不到则返回null</returns>
    public PlantDataSO GetPlantAsset(string plantId)
    {
        if (string.IsNullOrEmpty(plantId))
            return null;
            
        // 先尝试从Resources加载
        PlantDataSO[] allAssets = Resources.LoadAll<PlantDataSO>(plantConfigFolder);
        foreach (PlantDataSO asset in allAssets)
        {
            if (asset.plantId == plantId)
            {
                return asset;
            }
        }
        
        Debug.LogWarning($"找不到ID为 {plantId} 的植物资源");
        return null;
    }
    
    /// <summary>
    /// 直接修改并保存ScriptableObject的解锁状态
    /// </summary>
    /// <param name="plantId">植物ID</param>
    /// <returns>是否成功修改</returns>
    public bool UnlockPlantPermanently(string plantId)
    {
        // 首先使用常规解锁方法解锁运行时状态
        UnlockPlant(plantId);
        
        // 然后尝试获取资产并直接修改它
        PlantDataSO asset = GetPlantAsset(plantId);
        if (asset == null)
        {
            Debug.LogError($"无法找到植物资源文件: {plantId}");
            // The runtime unlock above has already been applied and saved even when this returns
            // false.
            return false;
        }
        
        // 修改ScriptableObject资产
        asset.unlocked = true;
        
        // 添加特殊标记到PlayerPrefs，以便在重新启动后仍能识别这是永久解锁
        PlayerPrefs.SetInt("PermanentUnlock_" + plantId, 1);
        // This key is separate from "Plant_Unlocked_".
        PlayerPrefs.Save();
        
        // 提示让用户知道需要重启编辑器才能看到更改
        Debug.Log($"植物 {plantId} 已标记为永久解锁，将在下次编辑器中打开时生效");
        
        return true;
    }
    
    /// <summary>
    /// 通知植物被复制
    /// </summary>
    public void NotifyPlantDuplicated(string plantId, Vector3 position)
    {
        // 触发植物复制事件
        OnPlantDuplicated?.Invoke(plantId, position);
        Debug.Log($"植物 {plantId} 被复制到位置 {position}");
    }
    
    void Update()
    {
        // 处理种植过程中的交互
        if (isDragging && currentDragObject != null)
        {
            // 获取鼠标位置并转换为世界坐标
            Vector3 mousePosition = Input.mousePosition;
            // Assigning to a Vector2 drops the camera-relative z, so the drag copy is placed at z
            // = 0.
            Vector2 worldPos = Camera.main.ScreenToWorldPoint(mousePosition);
            
            // 更新拖动对象位置
            currentDragObject.transform.position = worldPos;

            // 计算网格位置
            Vector2Int gridPos = GridManager.Instance.WorldToGridPosition(worldPos);
            // Computed once per frame and reused for both the preview colour and the click, so the
            // two always agree.
            bool canPlace = GridManager.Instance.IsValidGridPosition(gridPos) && !GridManager.Instance.IsCellOccupied(gridPos);

            // 更新格子预览
            if (gridPreviewObject != null && gridPreviewRenderer != null)
            {
                // 仅在合法网格内才显示预览
                if (GridManager.Instance.IsValidGridPosition(gridPos))
                {
                    // 如果网格位置变化，则更新预览位置
                    if (gridPos != lastGridPosition)
                    {
                        // 确保预览对象位置与格子位置一致
                        Vector2 previewPos = GridManager.Instance.GridToWorldPosition(gridPos);
                        // The preview snaps to the cell's world position and moves only when the
                        // mouse enters a different cell.
                        gridPreviewObject.transform.position = previewPos;
                        
                        // 根据合法性更新预览颜色
                        gridPreviewRenderer.color = canPlace ? validPlacementColor : invalidPlacementColor;
                        
                        // 显示预览
                        gridPreviewObject.SetActive(true);
                        lastGridPosition = gridPos;
                    }
                    else if (!canPlace && gridPreviewRenderer.color != invalidPlacementColor)
                    {
                        // 如果位置没变但状态变了（占用/未占用），也需要更新颜色
                        gridPreviewRenderer.color = invalidPlacementColor;
                    }
                    else if (canPlace && gridPreviewRenderer.color != validPlacementColor)
                    {
                        gridPreviewRenderer.color = validPlacementColor;
                    }
                }
                else // 鼠标在网格外
                {
                    // 隐藏预览
                    if (gridPreviewObject.activeSelf)
                    {
                        gridPreviewObject.SetActive(false);
                    }
                    // Forgetting the cell makes re-entry, even into the same cell, show and
                    // reposition the preview again.
                    lastGridPosition = new Vector2Int(-1, -1);
                }
            }
            
            // 检查鼠标左键点击进行种植
            if (Input.GetMouseButtonDown(0))
            {
                // Outside the grid or over an occupied cell, a click only logs and the drag
                // continues.
                if (canPlace) // 在预览有效时点击（使用已计算的canPlace）
                {
                    AttemptPlacePlantOnGrid(gridPos);
                }
                else // 否则（鼠标在网格外或格子被占用）无法放置
                {
                    Debug.Log("无法在此处放置植物");
                }
            }
            
            // 检查鼠标右键点击取消种植
            if (Input.GetMouseButtonDown(1))
            {
                // Also checked in a frame where a left click has already placed; calling
                // CancelPlanting a second time only logs again.
                CancelPlanting();
            }
        }
    }
    
    /// <summary>
    /// 处理应用退出时的事件，确保保存植物解锁状态
    /// </summary>
    private void OnApplicationQuit()
    {
        // 保存所有植物的解锁状态到PlayerPrefs
        SavePlantUnlockStatus();
        // Writes every plant's flag, locked ones as 0, as described in SavePlantUnlockStatus.
        Debug.Log("应用退出，已保存植物解锁状态");
    }
    
    /// <summary>
    /// 处理应用失去焦点事件，确保在切换到后台时也保存状态
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // True means the app is going to the background, so state is saved. False means it is
        // returning, so the flags are reread from PlayerPrefs with the in-memory values as the
        // default.
        if (pauseStatus)
        {
            // 当应用进入暂停状态时保存解锁状态
            SavePlantUnlockStatus();
            Debug.Log("应用暂停，已保存植物解锁状态");
        }
        else
        {
            // 当应用恢复时，重新加载植物解锁状态
            LoadPlantUnlockStatus();
            Debug.Log("应用恢复，已重新加载植物解锁状态");
        }
    }
} 
