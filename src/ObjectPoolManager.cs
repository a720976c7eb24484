/*
 * Keeps reusable GameObjects in per-prefab queues so that spawning and despawning does not
 * instantiate and destroy each time. Each pool is keyed by the prefab's name. Its idle objects sit
 * inactive in a queue under a child container named key + "Pool", and its PoolParams and source
 * prefab are stored under the same key. Getting an object dequeues and activates it. When the
 * queue is empty, a batch is instantiated, capped by maxSize against createdCount. Returning an
 * object deactivates it, moves it back under its container and re-queues it. Pools are created
 * explicitly, or lazily on the first get or return.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 对象池管理器，负责植物发射物的回收与重用
/// </summary>
public class ObjectPoolManager : MonoBehaviour
{
    // 单例模式
    public static ObjectPoolManager Instance { get; private set; }
    
    // 对象池字典，以对象名称为键
    private Dictionary<string, Queue<GameObject>> poolDictionary;
    
    // 对象池参数字典，存储每个池的参数
    private Dictionary<string, PoolParams> poolParamsDictionary;
    
    // 预制体字典，存储每个对象池的原始预制体
    private Dictionary<string, GameObject> prefabDictionary;
    
    // 对象池参数类，用于存储对象池的配置
    [System.Serializable]
    public class PoolParams
    {
        public int maxSize;        // 池的最大容量，0表示不限制
        public int expandSize;     // 每次扩展时增加的对象数量
        public bool autoExpand;    // 是否允许自动扩展
        /// <summary>
        /// Compared against maxSize before each expansion. The constructor leaves it at 0, so each
        /// creating call site sets or advances it.
        /// </summary>
        public int createdCount;   // 池已创建的对象总数（含取出使用中的）
        
        /// <summary>
        /// The constructor does not set createdCount. A pool built only from this constructor
        /// starts with a count of 0.
        /// </summary>
        public PoolParams(int maxSize, int expandSize, bool autoExpand = true)
        {
            this.maxSize = maxSize;
            this.expandSize = expandSize;
            this.autoExpand = autoExpand;
        }
    }
    
    // 对象池容器
    private Transform poolContainer;
    
    // 默认的池参数
    [SerializeField] private int defaultPoolSize = 10;
    /// <summary>
    /// CreatePool replaces any maxSize &lt;= 0 with this value. A pool created through CreatePool
    /// is therefore uncapped only when this default is itself 0.
    /// </summary>
    [SerializeField] private int defaultMaxPoolSize = 100; // 默认最大容量，0表示不限制
    [SerializeField] private int defaultExpandSize = 5;    // 默认扩展大小
    /// <summary>
    /// Read only when ReturnObjectToPool creates a pool. CreatePool takes its own enableAutoExpand
    /// argument, which defaults to true.
    /// </summary>
    [SerializeField] private bool autoExpand = true;       // 是否默认允许扩展
    
    // 调试模式
    [SerializeField] private bool debugMode = false;

    private void Awake()
    {
        // 单例模式实现
        if (Instance != null && Instance != this)
        {
            // A second manager destroys its own GameObject and returns before it assigns Instance
            // or builds dictionaries, so the first manager's pools are untouched.
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        // 初始化对象池字典
        poolDictionary = new Dictionary<string, Queue<GameObject>>();
        poolParamsDictionary = new Dictionary<string, PoolParams>();
        prefabDictionary = new Dictionary<string, GameObject>();

        // 创建对象池容器（在Awake中创建，其他脚本在Awake/Start中使用对象池时容器已存在）
        GameObject poolContainerObj = new GameObject("ObjectPools");
        // Parenting the container under the manager lets DontDestroyOnLoad carry every pooled
        // object across scene loads.
        poolContainerObj.transform.SetParent(transform);
        poolContainer = poolContainerObj.transform;
    }
    
    /// <summary>
    /// 创建一个新的对象池
    /// </summary>
    public void CreatePool(GameObject prefab, int size = 0, int maxSize = 0, int expandSize = 0, bool enableAutoExpand = true)
    {
        // 使用预制体名称作为池的键
        string poolKey = prefab.name;
        
        // 检查池是否已存在
        if (poolDictionary.ContainsKey(poolKey))
        {
            if (debugMode)
                Debug.LogWarning($"对象池 {poolKey} 已存在，无需重复创建");
            // A repeat call changes nothing: the existing queue, parameters and stored prefab are
            // kept as they were.
            return;
        }
        
        // 使用默认参数，如果未指定
        if (size <= 0) size = defaultPoolSize;
        // Zero or negative arguments fall back to the serialized defaults. For example,
        // CreatePool(prefab) with the defaults gives 10 preallocated objects, a cap of 100 and
        // batches of 5.
        if (maxSize <= 0) maxSize = defaultMaxPoolSize;
        if (expandSize <= 0) expandSize = defaultExpandSize;
        
        // 创建该类型的池容器
        GameObject poolObj = new GameObject(poolKey + "Pool");
        poolObj.transform.SetParent(poolContainer);
        
        // 创建队列
        Queue<GameObject> objectQueue = new Queue<GameObject>();
        
        // 预创建对象
        for (int i = 0; i < size; i++)
        {
            // Each object comes out inactive and already named after the prefab, so its name is
            // the pool key that ReturnObjectToPool derives.
            GameObject obj = CreateNewObject(prefab, poolObj.transform);
            objectQueue.Enqueue(obj);
        }
        
        // 添加到字典
        poolDictionary.Add(poolKey, objectQueue);
        // createdCount starts at the preallocated size even when that size exceeds maxSize. With
        // size 120 and maxSize 100, the available space is -20, so the first expansion attempt
        // returns null.
        poolParamsDictionary.Add(poolKey, new PoolParams(maxSize, expandSize, enableAutoExpand) { createdCount = size });
        prefabDictionary.Add(poolKey, prefab);
        
        if (debugMode)
            Debug.Log($"成功创建对象池 {poolKey}，初始大小: {size}，最大容量: {maxSize}，扩展大小: {expandSize}，自动扩展: {enableAutoExpand}");
    }
    
    /// <summary>
    /// 从对象池获取一个对象
    /// </summary>
    public GameObject GetObjectFromPool(GameObject prefab)
    {
        // 使用预制体名称作为池的键
        string poolKey = prefab.name;
        
        // 如果池不存在，则创建新池
        if (!poolDictionary.ContainsKey(poolKey))
        {
            // The prefab must be non-null because its name is read first. A missing pool is built
            // with default parameters before the lookup below.
            CreatePool(prefab);
        }
        
        // 获取队列和参数
        Queue<GameObject> objectQueue = poolDictionary[poolKey];
        PoolParams poolParams = poolParamsDictionary[poolKey];
        
        // 如果池中有可用对象
        if (objectQueue.Count > 0)
        {
            // The queue is FIFO, so the longest-idle object is reused first. Its parent, position
            // and components are left as they were, and the caller places it.
            GameObject obj = objectQueue.Dequeue();
            obj.SetActive(true);
            return obj;
        }
        
        // 池已空，尝试扩展
        if (poolParams.autoExpand)
        {
            // 扩展池
            GameObject poolObj = poolContainer.Find(poolKey + "Pool")?.gameObject;
            // The container is found by name among the manager container's direct children. If it
            // no longer exists, it is recreated so new objects still have a parent.
            if (poolObj == null)
            {
                poolObj = new GameObject(poolKey + "Pool");
                poolObj.transform.SetParent(poolContainer);
            }
            
            // 确定实际扩展数量
            int expandCount = poolParams.expandSize;
            
            // 检查是否达到最大容量
            if (poolParams.maxSize > 0)
            {
                // The room is measured against every object the pool has created, handed out or
                // queued. For example, with maxSize 100 and expandSize 5, 98 created objects give
                // 100 - 98 = 2, so 2 objects are added.
                int availableSpace = poolParams.maxSize - poolParams.createdCount;
                // Once createdCount has reached maxSize, an empty queue yields null, and a warning
                // is logged even when debugMode is off.
                if (availableSpace <= 0)
                {
                    Debug.LogWarning($"对象池 {poolKey} 已达最大容量 {poolParams.maxSize}，无法继续扩展");
                    return null;
                }
                
                // The batch is clipped to the remaining room, so the pool never creates more
                // than maxSize objects in all.
                expandCount = Mathf.Min(expandCount, availableSpace);
            }
            
            for (int i = 0; i < expandCount; i++)
            {
                GameObject newObj = CreateNewObject(prefab, poolObj.transform);
                objectQueue.Enqueue(newObj);
            }
            // The count grows by the whole batch, but one object leaves right away. With
            // expandSize 5, four new objects remain queued.
            poolParams.createdCount += expandCount;
            
            if (debugMode)
                Debug.Log($"对象池 {poolKey} 自动扩展了 {expandCount} 个对象");
            
            // 获取一个对象
            GameObject obj = objectQueue.Dequeue();
            obj.SetActive(true);
            return obj;
        }
        
        // Reached only when the queue is empty and autoExpand is off. Callers of this method must
        // handle null.
        Debug.LogWarning($"对象池 {poolKey} 已空，且不允许自动扩展");
        return null;
    }
    
    /// <summary>
    /// 从对象池获取一个对象 (使用字符串池键版本)
    /// </summary>
    public GameObject GetObjectFromPoolByKey(string poolKey)
    {
        // 检查池是否存在
        if (!poolDictionary.ContainsKey(poolKey))
        {
            // Unlike the prefab overload, this method never creates a pool, because a key alone
            // gives nothing to instantiate.
            Debug.LogWarning($"尝试从不存在的对象池 {poolKey} 获取对象");
            return null;
        }
        
        // 获取队列和参数
        Queue<GameObject> objectQueue = poolDictionary[poolKey];
        GameObject obj;
        
        // 如果池中有可用对象
        if (objectQueue.Count > 0)
        {
            obj = objectQueue.Dequeue();
        }
        else
        {
            // 池已空，尝试自动扩展
            if (!prefabDictionary.ContainsKey(poolKey))
            {
                // Only possible if the key exists in poolDictionary without a matching prefab
                // entry.
                Debug.LogWarning($"对象池 {poolKey} 已空，且没有预制体引用，无法自动创建对象");
                return null;
            }
            
            PoolParams poolParams = poolParamsDictionary[poolKey];
            
            if (!poolParams.autoExpand)
            {
                Debug.LogWarning($"对象池 {poolKey} 已空，且不允许自动扩展");
                return null;
            }
            
            // 检查是否达到最大容量
            if (poolParams.maxSize > 0)
            {
                // Same cap rule as in GetObjectFromPool: maxSize 100 with createdCount 97 and
                // expandSize 5 gives Min(5, 3) = 3 new objects.
                int availableSpace = poolParams.maxSize - poolParams.createdCount;
                if (availableSpace <= 0)
                {
                    Debug.LogWarning($"对象池 {poolKey} 已达最大容量 {poolParams.maxSize}，无法继续扩展");
                    return null;
                }
                
                // 确定实际扩展数量
                int expandCount = Mathf.Min(poolParams.expandSize, availableSpace);
                
                // 扩展池
                GameObject poolObj = poolContainer.Find(poolKey + "Pool")?.gameObject;
                if (poolObj == null)
                {
                    poolObj = new GameObject(poolKey + "Pool");
                    poolObj.transform.SetParent(poolContainer);
                }
                
                // The stored prefab may be a returned scene instance, in which case clones copy
                // that instance's current state.
                GameObject prefab = prefabDictionary[poolKey];
                for (int i = 0; i < expandCount; i++)
                {
                    GameObject newObj = CreateNewObject(prefab, poolObj.transform);
                    objectQueue.Enqueue(newObj);
                }
                poolParams.createdCount += expandCount;
                
                if (debugMode)
                    Debug.Log($"对象池 {poolKey} 已空，自动扩展了 {expandCount} 个对象");
                
                // 获取扩展后的对象
                obj = objectQueue.Dequeue();
            }
            else
            {
                // 如果没有最大限制，则全量扩展
                GameObject poolObj = poolContainer.Find(poolKey + "Pool")?.gameObject;
                if (poolObj == null)
                {
                    poolObj = new GameObject(poolKey + "Pool");
                    poolObj.transform.SetParent(poolContainer);
                }
                
                GameObject prefab = prefabDictionary[poolKey];
                // With no cap, every time the queue runs dry a full batch of expandSize objects is
                // created.
                for (int i = 0; i < poolParams.expandSize; i++)
                {
                    GameObject newObj = CreateNewObject(prefab, poolObj.transform);
                    objectQueue.Enqueue(newObj);
                }
                
                if (debugMode)
                    Debug.Log($"对象池 {poolKey} 已空，自动扩展了 {poolParams.expandSize} 个对象");
                
                // 获取扩展后的对象
                obj = objectQueue.Dequeue();
            }
        }
        
        // 激活对象
        obj.SetActive(true);
        // Both branches converge here, so objects taken from the queue and newly created ones are
        // activated the same way.
        return obj;
    }
    
    /// <summary>
    /// 将对象返回到对象池
    /// </summary>
    public void ReturnObjectToPool(GameObject obj)
    {
        // 获取对象名称作为池键 (移除(Clone)后缀)
        string poolKey = obj.name.Replace("(Clone)", "");
        
        // 如果对象池不存在，自动创建对象池
        if (!poolDictionary.ContainsKey(poolKey))
        {
            // The key comes from the object's name with "(Clone)" removed. Pool-made objects
            // already carry the bare prefab name, so this matters for objects instantiated
            // elsewhere: "Pea(Clone)" becomes "Pea".
            Debug.LogWarning($"尝试归还对象到不存在的对象池 {poolKey}，将自动创建池");
            
            // 创建对象池容器
            GameObject poolObj = new GameObject(poolKey + "Pool");
            poolObj.transform.SetParent(poolContainer);
            
            // 初始化对象队列
            poolDictionary.Add(poolKey, new Queue<GameObject>());
            
            // 添加默认池参数
            poolParamsDictionary.Add(poolKey, new PoolParams(defaultMaxPoolSize, defaultExpandSize, autoExpand));
            
            // 保存预制体引用以便后续扩展 - 将实例设置为预制体（自动创建池的情况）
            if (!prefabDictionary.ContainsKey(poolKey))
            {
                // The returned instance itself becomes the template for later expansion. Because
                // the pool was made with the bare constructor, its createdCount starts at 0.
                prefabDictionary.Add(poolKey, obj);
                if (debugMode)
                    Debug.Log($"为对象池 {poolKey} 保存了预制体引用");
            }
        }
        
        // 获取队列
        Queue<GameObject> objectQueue = poolDictionary[poolKey];
        
        // 重置对象状态
        obj.SetActive(false);
        
        // 重新设置父级为池容器的子级
        Transform poolTransform = poolContainer.Find(poolKey + "Pool");
        // The object is deactivated first, so it stops running while it moves. If the container
        // cannot be found, the object keeps its current parent but is still queued.
        if (poolTransform != null)
        {
            obj.transform.SetParent(poolTransform);
        }
        
        // 放回队列
        objectQueue.Enqueue(obj);
    }
    
    /// <summary>
    /// 创建新对象实例
    /// </summary>
    private GameObject CreateNewObject(GameObject prefab, Transform parent)
    {
        // Instantiate alone would name the copy "Name(Clone)". Renaming it to the prefab name
        // keeps it matching the pool key.
        GameObject obj = Instantiate(prefab, parent);
        obj.name = prefab.name; // 确保名称正确
        obj.SetActive(false);
        return obj;
    }
    
    /// <summary>
    /// 清空指定的对象池
    /// </summary>
    public void ClearPool(string poolKey)
    {
        // Unknown keys are ignored, so calling this twice for the same key is harmless.
        if (!poolDictionary.ContainsKey(poolKey))
            return;
            
        Queue<GameObject> objectQueue = poolDictionary[poolKey];
        while (objectQueue.Count > 0)
        {
            // Destroy takes effect at the end of the frame. The objects are already out of the
            // queue, so nothing can hand them out again.
            Destroy(objectQueue.Dequeue());
        }
        
        poolDictionary.Remove(poolKey);
        poolParamsDictionary.Remove(poolKey);
        prefabDictionary.Remove(poolKey);
        
        // 销毁池容器
        Transform poolTransform = poolContainer.Find(poolKey + "Pool");
        if (poolTransform != null)
        {
            // Destroying the container also destroys its children. Handed-out objects are never
            // reparented on get, so ones still under this container go with it.
            Destroy(poolTransform.gameObject);
        }
    }
    
    /// <summary>
    /// 清空所有对象池
    /// </summary>
    public void ClearAllPools()
    {
        // 清空所有池
        foreach (string poolKey in new List<string>(poolDictionary.Keys))
        {
            // Iterates over a copy of the keys, because ClearPool removes entries and changing a
            // Dictionary during foreach throws InvalidOperationException.
            ClearPool(poolKey);
        }
    }
    
    /// <summary>
    /// 强制从对象池获取一个对象，即使池已空也会创建一个新对象
    /// </summary>
    public GameObject GetObjectFromPoolForceCreate(GameObject prefab)
    {
        // 使用预制体名称作为池的键
        string poolKey = prefab.name;
        
        // 如果池不存在，则创建新池
        if (!poolDictionary.ContainsKey(poolKey))
        {
            // Creating the pool here also preallocates its queue, although this method never draws
            // from that queue.
            CreatePool(prefab);
        }
        
        // 获取参数
        PoolParams poolParams = poolParamsDictionary[poolKey];
        
        // 创建该类型的池容器（如果不存在）
        Transform poolTransform = poolContainer.Find(poolKey + "Pool");
        if (poolTransform == null)
        {
            GameObject poolObj = new GameObject(poolKey + "Pool");
            poolObj.transform.SetParent(poolContainer);
            poolTransform = poolObj.transform;
        }
        
        // 创建新对象
        GameObject newObj = CreateNewObject(prefab, poolTransform);
        // The queue and maxSize are bypassed, but createdCount still grows. It can pass maxSize,
        // after which every expansion in either get method returns null. The new object joins the
        // queue only when it is returned.
        poolParams.createdCount++;
        newObj.SetActive(true);
        
        if (debugMode)
            Debug.Log($"对象池 {poolKey} 强制创建了一个新对象");
        
        return newObj;
    }
} 
