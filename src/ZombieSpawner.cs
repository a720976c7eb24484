/*
 * A scene component that holds one spawn point per lawn row and places zombies on them. It checks
 * the row index, resolves the key through ZombieManager.GetZombiePrefab, takes an instance from
 * ObjectPoolManager and moves it onto that row's point. The random variant picks the row
 * uniformly.
 */
using UnityEngine;

/// <summary>
/// 僵尸生成器：场景组件，每行草坪一个生成点，从对象池取出僵尸放到生成点
/// </summary>
public class ZombieSpawner : MonoBehaviour
{
    [Header("生成点设置")]
    [Tooltip("每行一个生成点，索引即行号（从0开始）")]
    [SerializeField] private Transform[] spawnPoints;

    /// <summary>
    /// 获取生成点数量（即行数）
    /// </summary>
    public int GetSpawnPointCount()
    {
        // An unassigned array counts as zero rows.
        return spawnPoints != null ? spawnPoints.Length : 0;
    }

    /// <summary>
    /// 在随机一行生成僵尸
    /// </summary>
    /// <param name="zombieKey">僵尸预制体键名（预制体名称）</param>
    /// <returns>生成的僵尸，失败返回null</returns>
    public GameObject SpawnZombieAtRandomPoint(string zombieKey)
    {
        if (GetSpawnPointCount() == 0)
        {
            Debug.LogError("没有设置僵尸生成点，无法生成僵尸");
            return null;
        }

        // The integer Random.Range excludes its maximum, so 5 points give rows 0 to 4.
        return SpawnZombieAtPoint(zombieKey, Random.Range(0, spawnPoints.Length));
    }

    /// <summary>
    /// 在指定生成点生成僵尸
    /// </summary>
    /// <param name="zombieKey">僵尸预制体键名（预制体名称）</param>
    /// <param name="spawnPointIndex">生成点索引（行号）</param>
    /// <returns>生成的僵尸，失败返回null</returns>
    public GameObject SpawnZombieAtPoint(string zombieKey, int spawnPointIndex)
    {
        // This bound also rejects every index when there are zero points.
        if (spawnPointIndex < 0 || spawnPointIndex >= GetSpawnPointCount())
        {
            Debug.LogError($"无效的生成点索引: {spawnPointIndex}");
            return null;
        }

        if (ZombieManager.Instance == null || ObjectPoolManager.Instance == null)
        {
            Debug.LogError("ZombieManager或ObjectPoolManager不存在，无法生成僵尸");
            return null;
        }

        GameObject prefab = ZombieManager.Instance.GetZombiePrefab(zombieKey);
        if (prefab == null)
        {
            Debug.LogError($"未知的僵尸键名: {zombieKey}");
            return null;
        }

        // 对象池取出时已激活，随后放到生成点
        GameObject zombie = ObjectPoolManager.Instance.GetObjectFromPool(prefab);
        if (zombie != null)
        {
            // The position is set after the pool returns the zombie; a null from the pool is
            // passed back to the caller unchanged.
            zombie.transform.position = spawnPoints[spawnPointIndex].position;
        }
        return zombie;
    }
}
