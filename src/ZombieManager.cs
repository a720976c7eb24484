/*
 * A persistent singleton that loads zombie and boss prefabs from two Resources folders into
 * dictionaries keyed by prefab name. GetZombiePrefab checks the bosses first and makes sure a
 * one-object pool exists for a boss. The manager also tracks a per-level zombie total and counts
 * defeats, passing each defeat on to LevelManager's live-zombie count.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 僵尸管理器，负责加载僵尸预制体（键名即预制体名称）并统计关卡中被击败的僵尸
/// </summary>
public class ZombieManager : MonoBehaviour
{
    // 僵尸资源路径（Boss单独存放，以便重新加载）
    private const string ZOMBIES_PATH = "Prefabs/Zombies";
    private const string BOSSES_PATH = "Prefabs/Bosses";

    // 僵尸预制体字典，键为预制体名称（同时也是对象池键）
    private Dictionary<string, GameObject> zombiePrefabs;
    /// <summary>
    /// Replaced, not merged, on each ReloadBossPrefabs call.
    /// </summary>
    private Dictionary<string, GameObject> bossPrefabs;

    // 关卡僵尸统计
    private int totalZombies = 0;
    private int defeatedZombies = 0;

    // 单例实例
    public static ZombieManager Instance { get; private set; }

    [Header("调试设置")]
    [SerializeField] private bool debugMode = false;

    private void Awake()
    {
        // 单例模式设置
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Survives scene loads, which is why a copy in a later scene destroys itself above.
        DontDestroyOnLoad(gameObject);

        // 加载所有僵尸资源
        zombiePrefabs = LoadPrefabs(ZOMBIES_PATH);
        ReloadBossPrefabs();
    }

    /// <summary>
    /// 从指定路径加载预制体，以预制体名称为键
    /// </summary>
    private Dictionary<string, GameObject> LoadPrefabs(string path)
    {
        Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        foreach (GameObject prefab in Resources.LoadAll<GameObject>(path))
        {
            // Names are the keys, so only the first asset LoadAll returns with a given name is
            // kept and later same-named prefabs are ignored.
            if (prefab != null && !prefabs.ContainsKey(prefab.name))
            {
                prefabs.Add(prefab.name, prefab);
                if (debugMode) Debug.Log($"加载僵尸: {prefab.name}");
            }
        }
        return prefabs;
    }

    /// <summary>
    /// 重新加载Boss预制体（重新开始关卡时调用）
    /// </summary>
    public void ReloadBossPrefabs()
    {
        bossPrefabs = LoadPrefabs(BOSSES_PATH);
        if (debugMode) Debug.Log($"已重新加载 {bossPrefabs.Count} 个Boss预制体");
    }

    /// <summary>
    /// 根据键名获取僵尸预制体，未找到返回null
    /// </summary>
    public GameObject GetZombiePrefab(string zombieKey)
    {
        if (string.IsNullOrEmpty(zombieKey))
        {
            return null;
        }

        GameObject prefab;
        // A name present in both folders resolves to the boss prefab.
        if (bossPrefabs.TryGetValue(zombieKey, out prefab))
        {
            // Boss是单例，多余的实例会自我销毁，所以其对象池只预创建一个
            if (ObjectPoolManager.Instance != null)
            {
                // This runs on every lookup of a boss key, not only the first one.
                ObjectPoolManager.Instance.CreatePool(prefab, 1, 1, 1);
            }
            return prefab;
        }

        // On a miss, TryGetValue leaves prefab null, so unknown keys return null.
        zombiePrefabs.TryGetValue(zombieKey, out prefab);
        return prefab;
    }

    /// <summary>
    /// 初始化关卡僵尸总数并设置进度条
    /// </summary>
    public void InitializeLevelZombies(int totalZombies)
    {
        this.totalZombies = totalZombies;
        // Resetting the count starts a new level from zero defeats.
        defeatedZombies = 0;

        if (UIManager.Instance != null)
        {
            UIManager.Instance.InitializeLevelProgress(totalZombies);
        }
    }

    /// <summary>
    /// 僵尸被击败时调用
    /// </summary>
    public void ZombieDefeated()
    {
        // No cap at totalZombies; extra calls keep counting.
        defeatedZombies++;

        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.DecreaseLiveZombiesCount();
        }

        if (debugMode) Debug.Log($"已击败僵尸: {defeatedZombies}/{totalZombies}");
    }
}
