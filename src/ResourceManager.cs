/*
 * Stores the player's amounts of five resource kinds in a persistent singleton, seeding each from
 * PlayerPrefs with a per-type default and pairing it with a per-type cap. Each change made through
 * AddResource, ConsumeResource or SetResourceAmount updates the dictionary, raises
 * OnResourceChanged with the old and new amounts, and immediately writes that type back to
 * PlayerPrefs under "Resource_" plus the type name. A cap of -1 means unlimited. Caps are never
 * saved, so they return to their defaults on every launch. The class also wraps Resources.Load for
 * sprites, audio clips and prefabs, logging a warning when a path yields nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 资源管理器 - 负责管理游戏中的各种资源
/// </summary>
public class ResourceManager : MonoBehaviour
{
    /// <summary>
    /// 资源类型枚举
    /// </summary>
    public enum ResourceType
    {
        /// <summary>
        /// Member names become part of the PlayerPrefs keys, so renaming a member makes its
        /// previously saved amount unreachable.
        /// </summary>
        Sunlight,    // 阳光
        Coins,       // 金币
        Gems,        // 宝石
        Energy,      // 能量
        Fertilizer   // 肥料
    }

    /// <summary>
    /// 资源变化事件委托
    /// </summary>
    public delegate void ResourceChangedHandler(ResourceType type, int oldAmount, int newAmount);
    /// <summary>
    /// This handler is raised only by AddResource, and only when an addition is clamped to the cap.
    /// </summary>
    public delegate void ResourceMaxedHandler(ResourceType type);

    /// <summary>
    /// 资源变化事件
    /// </summary>
    public event ResourceChangedHandler OnResourceChanged;
    public event ResourceMaxedHandler OnResourceMaxed;

    // 单例实例
    public static ResourceManager Instance { get; private set; }

    // 当前资源数量字典
    private Dictionary<ResourceType, int> resourceAmounts = new Dictionary<ResourceType, int>();
    
    // 资源上限字典
    private Dictionary<ResourceType, int> resourceMaxAmounts = new Dictionary<ResourceType, int>();

    /// <summary>
    /// A duplicate destroys itself before initializing, so only the first instance reads
    /// PlayerPrefs and answers through Instance.
    /// </summary>
    private void Awake()
    {
        // 单例模式
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        // 初始化资源
        InitializeResources();
    }

    /// <summary>
    /// 初始化资源
    /// </summary>
    private void InitializeResources()
    {
        // 初始化所有资源类型和数量
        foreach (ResourceType type in System.Enum.GetValues(typeof(ResourceType)))
        {
            // A saved value takes priority over the default. On a first run Sunlight therefore
            // starts at 50; after saving 120 it loads as 120.
            int savedAmount = PlayerPrefs.GetInt($"Resource_{type}", GetDefaultAmount(type));
            resourceAmounts[type] = savedAmount;
            // Caps always come from the defaults here, so a cap changed with SetResourceMaxAmount
            // is lost on the next launch.
            resourceMaxAmounts[type] = GetDefaultMaxAmount(type);
        }
        
        Debug.Log("资源管理器初始化完成");
    }

    /// <summary>
    /// 获取资源默认值
    /// </summary>
    private int GetDefaultAmount(ResourceType type)
    {
        // The default branch is reached only by a value outside the listed members, such as an
        // integer cast to the enum.
        switch (type)
        {
            case ResourceType.Sunlight:
                return 50;
            case ResourceType.Coins:
                return 100;
            case ResourceType.Gems:
                return 5;
            case ResourceType.Energy:
                return 10;
            case ResourceType.Fertilizer:
                return 3;
            default:
                return 0;
        }
    }
    
    /// <summary>
    /// 获取资源默认上限
    /// </summary>
    private int GetDefaultMaxAmount(ResourceType type)
    {
        switch (type)
        {
            case ResourceType.Sunlight:
                return 9999;
            case ResourceType.Coins:
                return 99999;
            case ResourceType.Gems:
                return 999;
            case ResourceType.Energy:
                return 100;
            case ResourceType.Fertilizer:
                return 99;
            default:
                return -1; // -1表示无上限
        }
    }

    /// <summary>
    /// 获取指定类型资源当前数量
    /// </summary>
    public int GetResourceAmount(ResourceType type)
    {
        // Awake fills every enum member, so the 0 fallback only applies to values outside the
        // enum.
        if (resourceAmounts.TryGetValue(type, out int amount))
        {
            return amount;
        }
        return 0;
    }
    
    /// <summary>
    /// 获取指定类型资源上限
    /// </summary>
    public int GetResourceMaxAmount(ResourceType type)
    {
        if (resourceMaxAmounts.TryGetValue(type, out int maxAmount))
        {
            return maxAmount;
        }
        return -1; // -1表示无上限
    }

    /// <summary>
    /// 检查是否有足够的资源
    /// </summary>
    public bool HasEnoughResource(ResourceType type, int amount)
    {
        return GetResourceAmount(type) >= amount;
    }

    /// <summary>
    /// 增加资源数量
    /// </summary>
    public int AddResource(ResourceType type, int amount)
    {
        // Zero or negative amounts change nothing and raise no events; subtraction goes through
        // ConsumeResource instead.
        if (amount <= 0) return GetResourceAmount(type);
        
        int oldAmount = GetResourceAmount(type);
        int newAmount = oldAmount + amount;
        int maxAmount = GetResourceMaxAmount(type);
        
        // 检查是否超出上限
        if (maxAmount >= 0 && newAmount > maxAmount)
        {
            newAmount = maxAmount;
            // This fires before the dictionary is updated, so a handler that calls
            // GetResourceAmount still sees the old amount.
            OnResourceMaxed?.Invoke(type);
        }
        
        // 更新资源数量
        resourceAmounts[type] = newAmount;
        
        // 触发事件
        OnResourceChanged?.Invoke(type, oldAmount, newAmount);
        
        // 保存资源
        SaveResourceAmount(type);
        
        return newAmount;
    }

    /// <summary>
    /// 消耗资源
    /// </summary>
    public bool ConsumeResource(ResourceType type, int amount)
    {
        // A non-positive cost counts as success and leaves the amount and events untouched.
        if (amount <= 0) return true;
        
        int currentAmount = GetResourceAmount(type);
        // An insufficient balance logs a warning and returns false without any change, so callers
        // can rely on the amount never going negative through this method.
        if (currentAmount < amount)
        {
            Debug.LogWarning($"资源不足: {type}, 需要 {amount}, 当前仅有 {currentAmount}");
            return false;
        }
        
        int oldAmount = currentAmount;
        int newAmount = currentAmount - amount;
        
        // 更新资源数量
        resourceAmounts[type] = newAmount;
        
        // 触发事件
        OnResourceChanged?.Invoke(type, oldAmount, newAmount);
        
        // 保存资源
        SaveResourceAmount(type);
        
        return true;
    }

    /// <summary>
    /// 设置资源数量（直接设置）
    /// </summary>
    public void SetResourceAmount(ResourceType type, int amount)
    {
        // The amount is clamped to the cap first and then raised to zero: with Fertilizer capped
        // at 99, 150 becomes 99 and -5 becomes 0. OnResourceChanged fires even when the value does
        // not change.
        int oldAmount = GetResourceAmount(type);
        int maxAmount = GetResourceMaxAmount(type);
        
        // 检查是否超出上限
        if (maxAmount >= 0 && amount > maxAmount)
        {
            amount = maxAmount;
        }
        
        // 不允许负数
        if (amount < 0)
        {
            amount = 0;
        }
        
        // 更新资源数量
        resourceAmounts[type] = amount;
        
        // 触发事件
        OnResourceChanged?.Invoke(type, oldAmount, amount);
        
        // 保存资源
        SaveResourceAmount(type);
    }
    
    /// <summary>
    /// 设置资源上限
    /// </summary>
    public void SetResourceMaxAmount(ResourceType type, int maxAmount)
    {
        // Any negative cap, not only -1, fails the maxAmount >= 0 tests and acts as unlimited.
        // Lowering the cap below the current amount trims it through SetResourceAmount, which
        // raises OnResourceChanged but not OnResourceMaxed.
        resourceMaxAmounts[type] = maxAmount;
        
        // 如果当前资源超出上限，调整为上限值
        int currentAmount = GetResourceAmount(type);
        if (maxAmount >= 0 && currentAmount > maxAmount)
        {
            SetResourceAmount(type, maxAmount);
        }
    }

    /// <summary>
    /// 尝试使用资源交易（消耗一种资源获取另一种资源）
    /// </summary>
    public bool TryResourceTransaction(ResourceType costType, int costAmount, ResourceType gainType, int gainAmount)
    {
        // 检查是否有足够的资源进行消耗
        if (!HasEnoughResource(costType, costAmount))
        {
            return false;
        }
        
        // 消耗资源
        if (ConsumeResource(costType, costAmount))
        {
            // 获取资源
            AddResource(gainType, gainAmount);
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// 保存资源数量到PlayerPrefs
    /// </summary>
    private void SaveResourceAmount(ResourceType type)
    {
        // Save is called on every single change, so each add, consume or set writes PlayerPrefs to
        // storage immediately.
        PlayerPrefs.SetInt($"Resource_{type}", GetResourceAmount(type));
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// 保存所有资源
    /// </summary>
    public void SaveAllResources()
    {
        // The keys cover every enum member after Awake, so this rewrites all five saved amounts.
        foreach (ResourceType type in resourceAmounts.Keys)
        {
            SaveResourceAmount(type);
        }
    }
    
    /// <summary>
    /// 重置所有资源为默认值
    /// </summary>
    public void ResetResources()
    {
        // SetResourceAmount first saves each default and raises OnResourceChanged, then the key is
        // deleted, so the next launch falls back to the same default. Caps are left as they are.
        foreach (ResourceType type in System.Enum.GetValues(typeof(ResourceType)))
        {
            int defaultAmount = GetDefaultAmount(type);
            SetResourceAmount(type, defaultAmount);
            PlayerPrefs.DeleteKey($"Resource_{type}");
        }
        
        PlayerPrefs.Save();
    }

    // 资源加载系统

    /// <summary>
    /// 加载图片资源
    /// </summary>
    public Sprite LoadSprite(string path)
    {
        // When nothing is found at the path, the caller receives null after the warning.
        Sprite sprite = Resources.Load<Sprite>(path);
        if (sprite == null)
        {
            Debug.LogWarning($"ResourceManager：无法加载图片资源：{path}");
        }
        return sprite;
    }

    /// <summary>
    /// 加载音效资源
    /// </summary>
    public AudioClip LoadAudio(string path)
    {
        AudioClip audioClip = Resources.Load<AudioClip>(path);
        if (audioClip == null)
        {
            Debug.LogWarning($"ResourceManager：无法加载音效资源：{path}");
        }
        return audioClip;
    }

    /// <summary>
    /// 加载预制体资源
    /// </summary>
    public GameObject LoadPrefab(string path)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
        {
            Debug.LogWarning($"ResourceManager：无法加载预制体资源：{path}");
        }
        return prefab;
    }

    /// <summary>
    /// Only the pausing transition saves; resuming does nothing. OnApplicationQuit below saves as
    /// well, to cover a normal exit.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            SaveAllResources();
        }
    }

    private void OnApplicationQuit()
    {
        SaveAllResources();
    }
} 
