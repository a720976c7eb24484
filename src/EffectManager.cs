/*
 * Plays pooled visual effects by name. Awake loads every GameObject prefab under
 * Resources/Prefabs/Effects into a dictionary keyed by lowercased prefab name. Start then waits up
 * to about one second for ObjectPoolManager and asks it to prewarm a pool for each prefab.
 * PlayEffect takes an instance from the pool, places and activates it and restarts its particle
 * systems. By default it also schedules ReturnEffectToPool after a delay, and it tracks that timer
 * per instance so a reused instance does not inherit an old countdown. ClearAllActiveEffects sends
 * every matching active effect found in the scene back to the pool at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 特效管理器，负责管理所有类型的特效
/// </summary>
public class EffectManager : MonoBehaviour
{
    [Header("调试设置")]
    [SerializeField] private bool debugMode = false;
    
    // 单例模式
    public static EffectManager Instance { get; private set; }
    
    // 特效资源路径
    private const string EFFECTS_PATH = "Prefabs/Effects";
    
    // 特效字典
    private Dictionary<string, GameObject> effectPrefabs;
    
    // 每个特效当前的回收计时协程
    private Dictionary<GameObject, Coroutine> effectTimers = new Dictionary<GameObject, Coroutine>();
    
    /// <summary>
    /// Unlike DialogueManager, this one persists across scene loads; a second instance destroys
    /// itself before loading any prefabs.
    /// </summary>
    private void Awake()
    {
        // 设置单例
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        // 初始化特效字典
        effectPrefabs = new Dictionary<string, GameObject>();
        
        // 加载所有特效
        LoadAllEffects();
    }
    
    private void Start()
    {
        // 检查ObjectPoolManager是否存在，延迟初始化对象池
        StartCoroutine(WaitForObjectPoolManager());
    }
    
    /// <summary>
    /// 等待ObjectPoolManager初始化完成
    /// </summary>
    private IEnumerator WaitForObjectPoolManager()
    {
        // Ten checks 0.1s apart give ObjectPoolManager about one second of scaled time to appear;
        // after that no pools are prewarmed.
        int maxRetries = 10; // 最多重试10次
        int retryCount = 0;
        
        while (ObjectPoolManager.Instance == null && retryCount < maxRetries)
        {
            yield return new WaitForSeconds(0.1f);
            retryCount++;
        }
        
        if (ObjectPoolManager.Instance != null)
        {
            // 预热特效对象池
            PrewarmEffectPools();
            
            if (debugMode)
            {
                Debug.Log("EffectManager成功连接到ObjectPoolManager");
            }
        }
        else
        {
            Debug.LogWarning("EffectManager无法找到ObjectPoolManager实例");
        }
    }
    
    /// <summary>
    /// 加载所有特效预制体
    /// </summary>
    private void LoadAllEffects()
    {
        if (debugMode)
        {
            Debug.Log("开始加载特效资源...");
        }
        
        // 从Resources/Prefabs/Effects加载所有特效（只加载这一个目录，避免重复加载）
        GameObject[] loadedEffects = Resources.LoadAll<GameObject>(EFFECTS_PATH);
        
        if (debugMode)
        {
            Debug.Log($"从 {EFFECTS_PATH} 加载特效预制体: {loadedEffects.Length} 个");
        }
        
        // 注册所有特效
        foreach (GameObject effect in loadedEffects)
        {
            if (effect != null)
            {
                // Two prefabs whose names differ only in case collide; the first one loaded is
                // kept and the other is skipped with a warning.
                string effectName = effect.name.ToLower();
                if (!effectPrefabs.ContainsKey(effectName))
                {
                    effectPrefabs.Add(effectName, effect);
                    if (debugMode)
                    {
                        Debug.Log($"加载特效: {effectName}");
                    }
                }
                else
                {
                    Debug.LogWarning($"特效 {effectName} 已存在，跳过重复项");
                }
            }
        }
    }
    
    /// <summary>
    /// 预热特效对象池
    /// </summary>
    private void PrewarmEffectPools()
    {
        if (ObjectPoolManager.Instance == null)
        {
            Debug.LogWarning("无法预热特效对象池: ObjectPoolManager不可用");
            return;
        }
        
        // 为每种特效创建对象池
        foreach (var effect in effectPrefabs)
        {
            // 创建对象池，预热3个特效
            ObjectPoolManager.Instance.CreatePool(effect.Value, 3, 0, 0, true);
        }
        
        if (debugMode)
        {
            Debug.Log($"已为 {effectPrefabs.Count} 种特效预热对象池");
        }
    }
    
    /// <summary>
    /// 播放特效
    /// </summary>
    /// <param name="effectName">特效名称</param>
    /// <param name="position">特效位置</param>
    /// <param name="rotation">特效旋转</param>
    /// <param name="parent">父物体</param>
    /// <param name="autoDestroy">是否自动销毁</param>
    /// <param name="destroyTime">销毁时间（如果autoDestroy为true）</param>
    /// <returns>创建的特效对象</returns>
    public GameObject PlayEffect(string effectName, Vector3 position, Quaternion rotation, 
                               Transform parent = null, bool autoDestroy = true, float destroyTime = 2.0f)
    {
        // 转换为小写以匹配字典键（保持与字典中存储的键一致）
        effectName = effectName.ToLower();
        
        // 检查特效是否存在
        if (!effectPrefabs.ContainsKey(effectName))
        {
            // An unknown name returns null, so callers such as PlayExplosion can receive null.
            Debug.LogWarning($"特效 {effectName} 不存在");
            return null;
        }
        
        // 获取特效预制体
        GameObject effectPrefab = effectPrefabs[effectName];
        
        // 从对象池获取特效
        GameObject effect = ObjectPoolManager.Instance.GetObjectFromPool(effectPrefab);
        if (effect == null)
        {
            Debug.LogError($"无法从对象池获取特效 {effectName}");
            return null;
        }
        
        // 停止该特效上一次播放留下的回收计时，以免提前回收本次播放
        if (effectTimers.TryGetValue(effect, out Coroutine oldTimer)) StopCoroutine(oldTimer);
        
        // 设置位置和旋转
        effect.transform.position = position;
        effect.transform.rotation = rotation;
        
        // 设置父物体
        if (parent != null)
        {
            // SetParent keeps the world position and rotation just set, because by default it
            // preserves world-space pose. With no parent given, the instance keeps whatever parent
            // the pool gave it.
            effect.transform.SetParent(parent);
        }
        
        // 激活特效
        effect.SetActive(true);
        
        // 启动粒子系统
        ParticleSystem[] particleSystems = effect.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particleSystems)
        {
            // Play(true) also starts child systems, so a reused instance replays from the
            // beginning.
            ps.Play(true);
        }
        
        // 如果需要自动销毁，启动一个协程来处理
        if (autoDestroy)
        {
            // Overwrites this instance's entry. With autoDestroy false the old timer has still
            // been stopped above, so the caller must return the effect through ReturnEffectToPool.
            effectTimers[effect] = StartCoroutine(DestroyEffectAfterTime(effect, destroyTime));
        }
        
        return effect;
    }
    
    /// <summary>
    /// 在指定时间后销毁特效（实际上是返回到对象池）
    /// </summary>
    private IEnumerator DestroyEffectAfterTime(GameObject effect, float time)
    {
        // Example: PlayExplosion passes 2.0, so the instance goes back to the pool 2s of scaled
        // time after it starts.
        yield return new WaitForSeconds(time);
        
        // An inactive effect was already returned, e.g. by ClearAllActiveEffects, so it isn't
        // returned a second time; a reacquired effect has stopped this timer in PlayEffect.
        if (effect != null && effect.activeSelf)
        {
            // 返回到对象池而不是直接销毁
            ReturnEffectToPool(effect);
        }
    }
    
    /// <summary>
    /// 返回特效到对象池
    /// </summary>
    /// <param name="effect">要返回的特效对象</param>
    public void ReturnEffectToPool(GameObject effect)
    {
        // A null effect or a missing pool manager is ignored, and the effect is left as it is.
        if (effect == null || ObjectPoolManager.Instance == null)
        {
            return;
        }
        
        // 停止所有粒子系统
        ParticleSystem[] particleSystems = effect.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particleSystems)
        {
            // StopEmitting alone would let live particles finish; Clear(true) removes them at
            // once, so a reused instance starts empty.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            ps.Clear(true); // 清除粒子
        }
        
        // 返回到对象池
        ObjectPoolManager.Instance.ReturnObjectToPool(effect);
    }
    
    /// <summary>
    /// 播放爆炸特效
    /// </summary>
    public GameObject PlayExplosion(Vector3 position)
    {
        // Needs a prefab named explosion in any letter case; otherwise PlayEffect warns and this
        // returns null.
        return PlayEffect("explosion", position, Quaternion.identity, null, true, 2.0f);
    }
    
    /// <summary>
    /// 播放光芒特效
    /// </summary>
    public GameObject PlayGlowEffect(Vector3 position)
    {
        return PlayEffect("glow", position, Quaternion.identity, null, true, 2.0f);
    }
    
    /// <summary>
    /// 播放烟雾特效
    /// </summary>
    public GameObject PlaySmokeEffect(Vector3 position)
    {
        return PlayEffect("smoke", position, Quaternion.identity, null, true, 2.0f);
    }
    
    /// <summary>
    /// 清除所有活跃的特效
    /// </summary>
    public void ClearAllActiveEffects()
    {
        // 查找所有带有ParticleSystem的活跃对象，只把对象池生成的特效返回对象池
        ParticleSystem[] allParticles = FindObjectsOfType<ParticleSystem>();
        // One effect can hold several ParticleSystems; the set makes sure its root is returned
        // only once, so an effect with three child systems counts as one.
        HashSet<GameObject> processedEffects = new HashSet<GameObject>();
        
        foreach (ParticleSystem ps in allParticles)
        {
            GameObject effectRoot = ps.gameObject;
            // 向上查找根特效对象
            while (effectRoot.transform.parent != null && 
                   effectRoot.transform.parent.GetComponent<ParticleSystem>() != null)
            {
                // Climbs while the parent also has a ParticleSystem, so the root found is the top
                // of an unbroken chain of particle objects. An ancestor without its own
                // ParticleSystem is never reached.
                effectRoot = effectRoot.transform.parent.gameObject;
            }
            
            // Only roots whose lowercased name equals a loaded prefab key go back to the pool, and
            // other particle systems are left running. FindObjectsOfType skips inactive objects,
            // so inactive instances are not found.
            if (effectPrefabs.ContainsKey(effectRoot.name.ToLower()) && !processedEffects.Contains(effectRoot))
            {
                processedEffects.Add(effectRoot);
                ReturnEffectToPool(effectRoot);
            }
        }
        
        if (debugMode)
        {
            Debug.Log($"已清除 {processedEffects.Count} 个活跃特效");
        }
    }
    
    private void OnDestroy()
    {
        // 清理字典
        if (effectPrefabs != null)
        {
            effectPrefabs.Clear();
        }
        
        // 如果这是单例实例，清理引用
        if (Instance == this)
        {
            // Clears the static reference only when it points to this instance, so a destroyed
            // duplicate does not null the live one.
            Instance = null;
        }
    }
}
