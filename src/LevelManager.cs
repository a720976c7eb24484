/*
 * Loads a level's wave and spawn settings from Resources and drives the play session as a chain of
 * coroutines. LoadLevel must succeed before StartGame, because every spawn step reads
 * currentLevelConfig and the per-wave counts that LoadLevel builds. StartGame calls StartNextWave,
 * which starts SpawnWave; SpawnWave waits for the field to clear, calls StartNextWave again, and
 * after the last wave raises OnLevelComplete, which ends the game as a win. The live-zombie
 * counter rises on each spawn and falls only through DecreaseLiveZombiesCount, and that counter
 * gates both the step between waves and the victory. The class also writes level unlock flags to
 * PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 关卡管理器：管理游戏关卡的加载和控制
/// </summary>
public class LevelManager : MonoBehaviour
{
    #region 字段定义
    [Header("关卡设置")]
    [SerializeField] private string levelResourcePath = "config/Level";
    /// <summary>
    /// Set by every LoadLevel call before the load is tried, so a failed load still changes what
    /// GetCurrentLevelIndex returns.
    /// </summary>
    [SerializeField] private int currentLevelIndex = 1;
    
    [SerializeField] private bool debugMode = false;
    [SerializeField] private bool autoStartFirstWave = false;
    /// <summary>
    /// When false, the next wave starts after wavePauseTime even with zombies still alive; after
    /// the last wave SpawnWave still waits for the field to clear.
    /// </summary>
    [SerializeField] private bool waitForZombiesClear = true; // 是否等待当前波次僵尸清除后再开始下一波
    
    [Header("关卡进度控制")]
    [SerializeField] private bool resetAllLevelProgress = false; // 是否重置所有关卡进度
    [SerializeField] private bool unlockAllLevels = false;     // 是否解锁所有关卡
    
    [Header("僵尸生成器引用")]
    [SerializeField] private ZombieSpawner zombieSpawner;
    
    // 当前关卡配置
    private LevelConfigSO currentLevelConfig;
    /// <summary>
    /// Counts normal and boss spawns; ResetLevelState does not reset it, so it keeps growing across
    /// StartGame and LoadLevel calls.
    /// </summary>
    private int totalZombiesSpawned = 0;
    /// <summary>
    /// Zero-based index of the next wave to spawn; only the end of SpawnWave advances it.
    /// </summary>
    private int currentWave = 0;
    private List<int> zombiesPerWave; // 每波僵尸数量
    private bool shouldPlayDialogue = true; // 默认应该播放对话
    private bool isSpawningWave = false;
    /// <summary>
    /// Pause flag as well as the run flag: spawn coroutines wait on it with WaitUntil instead of
    /// being stopped.
    /// </summary>
    private bool isGameActive = false;
    /// <summary>
    /// Rises per successful spawn, including bosses, and is clamped at zero on decrease.
    /// </summary>
    private int liveZombiesCount = 0; // 当前场上僵尸数量
    
    // 单例模式
    public static LevelManager Instance { get; private set; }

    // 在Awake中确保单例唯一性
    private void Awake()
    {
        // 确保这是一个单例
        if (Instance != null && Instance != this)
        {
            // The duplicate removes itself and returns so it never replaces Instance or runs
            // setup.
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        // The manager and its wave state survive scene loads.
        DontDestroyOnLoad(gameObject);
        
        // 初始化管理器
        InitializeManager();
    }
    #endregion
    
    #region 事件定义
    /// <summary>
    /// Both wave events pass a 1-based wave number and the total wave count.
    /// </summary>
    public event System.Action<int, int> OnWaveStart;     // 波次开始事件（当前波次，总波次）
    public event System.Action<int, int> OnWaveComplete;  // 波次完成事件（当前波次，总波次）
    public event System.Action OnLevelComplete;          // 关卡完成事件
    public event System.Action OnLevelLoaded;            // 关卡加载完成事件
    
    // 初始化管理器
    private void InitializeManager()
    {
        // 如果没有分配僵尸生成器，尝试查找
        if (zombieSpawner == null)
        {
            // Scene-wide lookup used when no spawner is assigned in the Inspector; a missing
            // spawner is only logged, and spawning later depends on it.
            zombieSpawner = FindObjectOfType<ZombieSpawner>();
            if (zombieSpawner == null)
            {
                Debug.LogError("找不到场景中的ZombieSpawner组件！");
            }
        }
    }

    /// <summary>
    /// The auto start only fires if some other component already called LoadLevel before this Start
    /// runs; otherwise it is skipped silently.
    /// </summary>
    private void Start()
    {
        // 如果设置了自动开始第一波，则开始关卡
        if (autoStartFirstWave && currentLevelConfig != null)
        {
            StartGame();
        }

        // Subscribed here rather than in Awake, so a level completed before Start has run does not
        // reach GameManager.
        OnLevelComplete += HandleLevelComplete;

        // 根据设置处理关卡进度
        if (resetAllLevelProgress)
        {
            ResetAllLevelProgress();
            // Clearing the flag keeps later code paths that read it from resetting progress again.
            resetAllLevelProgress = false; // 确保只在游戏启动时执行一次
        }
        
        if (unlockAllLevels)
        {
            UnlockAllLevels();
            unlockAllLevels = false; // 确保只在游戏启动时执行一次
        }
    }

    /// <summary>
    /// Every OnLevelComplete raise is turned into a win report to GameManager.
    /// </summary>
    private void HandleLevelComplete()
    {
        if (debugMode)
        {
            Debug.Log("所有波次僵尸已清除，关卡完成！");
        }
        
        // 通知游戏管理器游戏胜利
        if (GameManager.Instance != null)
        {
            GameManager.Instance.EndGame(true);
        }
        else
        {
            Debug.LogError("GameManager实例不存在，无法通知游戏胜利！");
        }
    }
    #endregion
    
    #region 关卡加载
    /// <summary>
    /// 加载关卡
    /// </summary>
    public bool LoadLevel(int levelIndex)
    {
        // 重置关卡状态前先记录当前关卡索引
        currentLevelIndex = levelIndex;
        
        // 尝试加载关卡配置
        string resourceName = $"Level_{levelIndex}";
        // With the default path and levelIndex 3, this loads "config/Level/Level_3".
        LevelConfigSO config = Resources.Load<LevelConfigSO>(levelResourcePath + "/" + resourceName);
        
        if (config == null)
        {
            Debug.LogError("无法加载关卡配置: " + levelResourcePath + "/" + resourceName);
            // On either failure the previous config and per-wave counts stay in place.
            return false;
        }
        
        // 验证配置有效性
        if (!config.Validate())
        {
            Debug.LogError($"关卡配置验证失败: {resourceName}");
            return false;
        }
        
        // 设置当前关卡
        currentLevelConfig = config;
        
        // 计算每波僵尸数量
        CalculateZombiesPerWave();
        
        // 重置关卡状态
        ResetLevelState();
        
        // 初始化僵尸管理器，传入当前关卡的总僵尸数
        if (ZombieManager.Instance != null)
        {
            // ZombieManager receives the level total, which is also the sum of zombiesPerWave
            // because the last wave takes the remainder.
            ZombieManager.Instance.InitializeLevelZombies(currentLevelConfig.totalZombies);
        }
        
        if (debugMode)
        {
            Debug.Log($"成功加载关卡 {levelIndex}，总僵尸数: {currentLevelConfig.totalZombies}，总波数: {currentLevelConfig.totalWaves}");
            for (int i = 0; i < zombiesPerWave.Count; i++)
            {
                Debug.Log($"第 {i + 1} 波: {zombiesPerWave[i]} 个僵尸");
            }
        }
        
        // 触发关卡加载完成事件
        OnLevelLoaded?.Invoke();
        // True only after the config has been accepted, the counts built and OnLevelLoaded raised.
        return true;
    }
    
    /// <summary>
    /// 计算每波僵尸数量
    /// </summary>
    private void CalculateZombiesPerWave()
    {
        // Builds one count per wave from zombieIncreaseCurve. Example: totalZombies 20, totalWaves
        // 4, and a curve that is 0.5 everywhere: each of the first three waves gets round(20 × 0.5
        // / 4 × 2) = 5, and the last wave gets the remaining 5.
        zombiesPerWave = new List<int>();
        int remainingZombies = currentLevelConfig.totalZombies;
        
        // 根据曲线计算每波僵尸数量
        for (int i = 0; i < currentLevelConfig.totalWaves; i++)
        {
            // 计算当前波次占总波次的百分比 (0-1)
            float waveProgress = (float)i / (currentLevelConfig.totalWaves - 1);
            
            // 通过曲线获取当前波次的僵尸数量系数
            float zombieCoefficient = currentLevelConfig.zombieIncreaseCurve.Evaluate(waveProgress);
            
            // 最后一波特殊处理，确保剩余所有僵尸
            if (i == currentLevelConfig.totalWaves - 1)
            {
                // The last wave ignores the curve and takes whatever is left, so the waves always
                // add up to totalZombies.
                zombiesPerWave.Add(remainingZombies);
            }
            else
            {
                // 计算当前波次的僵尸数量（按总数的百分比）
                float zombiePercent = zombieCoefficient / currentLevelConfig.totalWaves * 2;
                // A curve value of 1 gives twice an even share. With 20 zombies over 4 waves that
                // is 10.
                int zombieCount = Mathf.RoundToInt(currentLevelConfig.totalZombies * zombiePercent);
                
                // 确保至少有1个僵尸
                zombieCount = Mathf.Max(1, zombieCount);
                
                // 确保不超过剩余僵尸数量
                zombieCount = Mathf.Min(zombieCount, remainingZombies);
                
                zombiesPerWave.Add(zombieCount);
                // Each wave is at least 1 but never more than what is left, so once the pool is
                // empty the following waves get 0.
                remainingZombies -= zombieCount;
            }
        }
    }
    
    /// <summary>
    /// 重置关卡状态
    /// </summary>
    private void ResetLevelState()
    {
        // Clears wave progress, pause state and live count, re-arms every ZombieEndGameDetector in
        // the scene, and stops all coroutines on this component, including a running SpawnWave
        // chain.
        currentWave = 0;
        isGameActive = false;
        isSpawningWave = false;
        isGameActive = false;
        liveZombiesCount = 0;
        
        // 获取场景中的僵尸入侵检测器并重置
        ZombieEndGameDetector[] detectors = FindObjectsOfType<ZombieEndGameDetector>();
        foreach (var detector in detectors)
        {
            // Each detector is re-armed so that a new attempt can trigger the end of the game
            // again.
            detector.ResetTrigger();
            if (debugMode)
            {
                Debug.Log("已重置僵尸入侵检测器状态");
            }
        }
        
        // 停止所有协程
        StopAllCoroutines();
    }
    #endregion
    
    #region 关卡控制
    /// <summary>
    /// 手动开始游戏
    /// </summary>
    public void StartGame()
    {
        if (currentLevelConfig == null)
        {
            Debug.LogError("无法开始游戏：关卡配置未加载");
            return;
        }
        
        // Resetting first stops any earlier wave chain, so only one SpawnWave chain runs.
        ResetLevelState();
        isGameActive = true;
        
        // 按关卡配置播放战斗音乐
        if (AudioManager.Instance != null) AudioManager.Instance.SwitchToBattleMusicByLevel(currentLevelConfig);
        
        // 开始第一波
        StartNextWave();
    }
    
    /// <summary>
    /// 开始下一波
    /// </summary>
    public void StartNextWave()
    {
        // A paused or stopped game also lands here, because pausing clears the same flag.
        if (!isGameActive)
        {
            Debug.LogWarning("游戏尚未开始，无法生成下一波僵尸");
            return;
        }
        
        // 检查是否所有波次都已完成
        if (currentWave >= currentLevelConfig.totalWaves)
        {
            // 如果所有波次都完成，触发关卡完成事件
            OnLevelComplete?.Invoke();
            // This branch is reached only when StartNextWave is called after the last wave; the
            // normal path raises completion from SpawnWave.
            return;
        }

        // 触发波次开始事件（1-based）
        OnWaveStart?.Invoke(currentWave + 1, currentLevelConfig.totalWaves);

        if (UIManager.Instance != null)
        {
            // zombiesPerWave is indexed by the zero-based currentWave; the display number is
            // 1-based.
            UIManager.Instance.UpdateCurrentWaveInfo(currentWave + 1, zombiesPerWave[currentWave]);
            
            // The warning shows for the last wave and for every even-numbered wave. With 5 waves
            // that is waves 2, 4 and 5.
            if (currentWave == currentLevelConfig.totalWaves - 1 || (currentWave + 1) % 2 == 0)
            {
                UIManager.Instance.ShowHugeWaveWarning();
            }
        }
        
        // SpawnWave advances currentWave itself when it finishes, so calling StartNextWave again
        // mid-wave would spawn the same wave twice.
        StartCoroutine(SpawnWave(currentWave));
    }
    
    /// <summary>
    /// 生成一波僵尸
    /// </summary>
    private IEnumerator SpawnWave(int waveIndex)
    {
        // Guards the index into zombiesPerWave; it can only trip if the wave count and the list
        // diverge.
        if (waveIndex >= zombiesPerWave.Count)
        {
            Debug.LogError($"无效的波次索引: {waveIndex}");
            yield break;
        }
        
        // Read by IsLevelComplete; it stays true while the boss coroutine and the spawn loop run.
        isSpawningWave = true;
        
        // 获取当前波次的僵尸数量
        int zombiesToSpawn = zombiesPerWave[waveIndex];
        int zombiesSpawned = 0;
        
        if (UIManager.Instance != null)
        {
            UIManager.Instance.UpdateCurrentWaveInfo(waveIndex + 1, zombiesToSpawn);
        }
        
        if (debugMode)
        {
            Debug.Log($"开始生成第 {waveIndex + 1} 波僵尸，数量: {zombiesToSpawn}");
        }
        
        // 检查是否有Boss波次
        if (currentLevelConfig.hasBossWave && CheckForBossWave(waveIndex + 1))
        {
            // A boss wave spawns its boss first; normal spawning starts only after SpawnBoss
            // finishes, which can include waiting for the boss to die.
            yield return StartCoroutine(SpawnBoss(waveIndex + 1));
        }
        
        // 计算僵尸生成间隔（根据波次进度和速度乘数动态调整）
        float startInterval = currentLevelConfig.zombieSpawnInterval.x;
        float endInterval = currentLevelConfig.zombieSpawnInterval.y;
        
        // 根据当前波次计算间隔：越靠后越快
        float intervalProgress = (float)waveIndex / Mathf.Max(1, currentLevelConfig.totalWaves - 1);
        // Interpolates from zombieSpawnInterval.x on the first wave to .y on the last. Example: x
        // = 4, y = 2, 5 waves, waveIndex 2 gives progress 0.5 and 3 s; a multiplier of 1.5 then
        // gives 2 s.
        float spawnInterval = Mathf.Lerp(startInterval, endInterval, intervalProgress);
        
        // 应用速度乘数
        spawnInterval /= currentLevelConfig.zombieSpawnSpeedMultiplier;
        
        // 生成僵尸（暂停时不中断本波，等恢复后继续）
        while (zombiesSpawned < zombiesToSpawn)
        {
            // 1. 确定要生成的僵尸类型
            string zombieKey = SelectRandomZombieByWeight();
            // Breaking here ends the wave early, but the code after the loop still advances
            // currentWave.
            if (string.IsNullOrEmpty(zombieKey))
            {
                Debug.LogError("无法选择僵尸：权重计算错误或僵尸列表为空");
                break;
            }
            
            // 2. 使用权重生成僵尸
            GameObject zombieObj = zombieSpawner.SpawnZombieAtRandomPoint(zombieKey);
            
            // 3. 更新计数器
            if (zombieObj != null)
            {
                // A null spawn is not counted, so the loop tries again after the next interval
                // until the wave's full count exists.
                zombiesSpawned++;
                totalZombiesSpawned++;
                liveZombiesCount++; // 增加场上僵尸数量
                
                if (UIManager.Instance != null)
                {
                    UIManager.Instance.UpdateSpawnedZombies(1);
                    UIManager.Instance.DecreaseRemainingZombies(1);
                }
                
                if (debugMode && (zombiesSpawned % 10 == 0))
                {
                    Debug.Log($"波次 {waveIndex + 1}：已生成 {zombiesSpawned}/{zombiesToSpawn} 个僵尸");
                }
            }
            
            // 等待生成间隔，暂停时等待恢复
            yield return new WaitForSeconds(spawnInterval);
            // Pausing does not break off the loop: after each interval it holds until ResumeGame
            // sets the flag again.
            yield return new WaitUntil(() => isGameActive);
        }
        
        // The wave counts as done once spawning ends, even with its zombies still alive.
        isSpawningWave = false;
        
        // 触发波次完成事件
        currentWave++;
        // Raised after currentWave has been incremented; the argument is the finished wave's
        // 1-based number.
        OnWaveComplete?.Invoke(waveIndex + 1, currentLevelConfig.totalWaves);
        
        if (debugMode)
        {
            Debug.Log($"波次 {waveIndex + 1} 完成，已生成 {zombiesSpawned}/{zombiesToSpawn} 个僵尸");
        }

        // 只有在游戏还处于活跃状态时才继续生成下一波
        if (currentWave < currentLevelConfig.totalWaves && isGameActive)
        {
            // 如果启用了等待僵尸清除，则等待当前波次僵尸全部被清除
            if (waitForZombiesClear)
            {
                // 等待直到当前波次的所有僵尸被清除
                while (liveZombiesCount > 0)
                {
                    // Polls once per second; only DecreaseLiveZombiesCount calls made elsewhere
                    // can end this wait.
                    yield return new WaitForSeconds(1f);
                }
            }
            
            // 等待波次间隔，暂停时等待恢复
            yield return new WaitForSeconds(currentLevelConfig.wavePauseTime);
            // A pause during the break delays the next wave until resume.
            yield return new WaitUntil(() => isGameActive);
            
            // 开始下一波
            StartNextWave();
        }
        // 如果是最后一波
        else if (currentWave >= currentLevelConfig.totalWaves)
        {
            if (debugMode)
            {
                Debug.Log("最后一波僵尸生成完毕，等待所有僵尸被清除...");
            }
            
            // 等待所有场景中的僵尸被清除
            while (liveZombiesCount > 0)
            {
                // The victory check also counts earlier waves' survivors and bosses, since they
                // share one counter.
                yield return new WaitForSeconds(1f);
            }
            
            // 所有僵尸被清除后，直接触发关卡完成（胜利）；暂停时等待恢复
            yield return new WaitUntil(() => isGameActive);
            // After WaitUntil this test always passes; completion then reaches
            // HandleLevelComplete.
            if (isGameActive)
            {
                OnLevelComplete?.Invoke();
            }
        }
    }
    
    /// <summary>
    /// 检查是否有Boss波次
    /// </summary>
    private bool CheckForBossWave(int currentWaveNumber)
    {
        // Repeats the hasBossWave test from the caller and also covers a null or empty boss list.
        if (!currentLevelConfig.hasBossWave || currentLevelConfig.bossWaves == null || currentLevelConfig.bossWaves.Count == 0)
            return false;
            
        foreach (var bossWave in currentLevelConfig.bossWaves)
        {
            // appearWave is 1-based and matches the wave number passed in, not the index; the
            // first match wins.
            if (bossWave.appearWave == currentWaveNumber)
            {
                if (debugMode)
                {
                    Debug.Log($"波次 {currentWaveNumber} 是Boss波次，Boss: {bossWave.bossZombieKey}");
                }
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// 生成Boss僵尸
    /// </summary>
    private IEnumerator SpawnBoss(int waveNumber)
    {
        // 查找该波次的Boss配置
        LevelConfigSO.BossWaveInfo bossConfig = null;
        // Uses the same first-match rule as CheckForBossWave, so both pick the same entry.
        foreach (var bossWave in currentLevelConfig.bossWaves)
        {
            if (bossWave.appearWave == waveNumber)
            {
                bossConfig = bossWave;
                break;
            }
        }
        
        if (bossConfig == null)
        {
            Debug.LogError($"无法找到波次 {waveNumber} 的Boss配置");
            yield break;
        }

        // 1. 通知UIManager显示Boss预警
        if (UIManager.Instance != null)
        {
            UIManager.Instance.ShowBossWarning();
        }
        
        // 2. 播放Boss战斗音乐
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(currentLevelConfig.bossBattleMusicKey))
        {
            AudioManager.Instance.PlayMusic(currentLevelConfig.bossBattleMusicKey, true);
        }
        
        // 3. 等待预警时间
        yield return new WaitForSeconds(3f);
        
        // 4. 生成Boss
        int spawnRow = bossConfig.spawnRow;
        if (spawnRow < 0 || spawnRow >= zombieSpawner.GetSpawnPointCount())
        {
            // An out-of-range row is replaced by a random one in [0, spawn point count), for
            // example any of 0 to 4 with 5 points.
            spawnRow = UnityEngine.Random.Range(0, zombieSpawner.GetSpawnPointCount()); // 如果指定行无效，随机选择一行
        }
        
        GameObject bossZombie = zombieSpawner.SpawnZombieAtPoint(bossConfig.bossZombieKey, spawnRow);
        
        // Boss spawns add to both counters, so the clear checks also wait for the boss.
        if (bossZombie != null)
        {
            totalZombiesSpawned++;
            liveZombiesCount++; // Boss也计入场上僵尸数量
            
            if (debugMode)
            {
                Debug.Log($"成功在第 {spawnRow} 行生成Boss: {bossConfig.bossZombieKey}");
            }
            
            // 5. 如果Boss配置了暂停普通僵尸生成，则等待Boss被击败
            if (bossConfig.pauseNormalZombies)
            {
                // 等待直到Boss被击败
                yield return new WaitUntil(() => !bossZombie.activeInHierarchy);
                
                if (debugMode)
                {
                    Debug.Log("Boss被击败，恢复普通僵尸生成");
                }
            }
        }
        else
        {
            Debug.LogError($"生成Boss失败: {bossConfig.bossZombieKey}");
        }
        
        // 6. 恢复普通战斗音乐
        if (AudioManager.Instance != null && !string.IsNullOrEmpty(currentLevelConfig.battleMusicKey))
        {
            // Battle music comes back after the boss step, whether the boss spawned or not and
            // whether or not it was waited out.
            AudioManager.Instance.PlayMusic(currentLevelConfig.battleMusicKey, true);
        }
    }
    
    /// <summary>
    /// 根据权重随机选择僵尸类型
    /// </summary>
    /// <returns>选择的僵尸配置键名</returns>
    private string SelectRandomZombieByWeight()
    {
        // Null signals SpawnWave to stop the wave.
        if (currentLevelConfig.zombies == null || currentLevelConfig.zombies.Count == 0)
        {
            return null;
        }
        
        // 计算总权重
        float totalWeight = 0;
        foreach (var zombieInfo in currentLevelConfig.zombies)
        {
            totalWeight += zombieInfo.spawnWeight;
        }
        
        // 随机值，范围为0到总权重
        float randomValue = Random.Range(0f, totalWeight);
        // Walks a running sum so that each entry's share equals its weight. Example: weights 3 and
        // 1 give a total of 4; a roll of 3.5 passes 3 and stops at 4, so the second entry is
        // chosen.
        float currentSum = 0;
        
        // 根据权重选择僵尸
        foreach (var zombieInfo in currentLevelConfig.zombies)
        {
            currentSum += zombieInfo.spawnWeight;
            // Using <= lets a roll equal to the full total still match the last entry; if the loop
            // ends without a match, the first entry is returned.
            if (randomValue <= currentSum)
            {
                return zombieInfo.zombieKey;
            }
        }
        
        // 如果没有选中，返回第一个僵尸（保险措施）
        return currentLevelConfig.zombies[0].zombieKey;
    }
    #endregion
    
    #region 游戏控制
    /// <summary>
    /// 暂停游戏
    /// </summary>
    public void PauseGame()
    {
        // Only the flag changes; running coroutines keep going until their next WaitUntil on it.
        isGameActive = false;
    }
    
    /// <summary>
    /// 恢复游戏
    /// </summary>
    public void ResumeGame()
    {
        isGameActive = true;
    }
    
    /// <summary>
    /// 停止关卡
    /// </summary>
    public void StopGame()
    {
        // Stops the wave chain, clears the field, then resets state; ResetLevelState stops
        // coroutines a second time.
        isGameActive = false;
        StopAllCoroutines();
        
        // 清理场景中的所有游戏对象
        CleanupAllGameObjects();
        
        // 重置关卡状态
        ResetLevelState();
    }
    
    /// <summary>
    /// 清理场景中的游戏对象（僵尸、植物、子弹等）
    /// </summary>
    private void CleanupAllGameObjects()
    {
        // 清理所有僵尸
        if (ZombieManager.Instance != null)
        {
            // Zombies are recycled only when ZombieManager exists; otherwise they are left in the
            // scene.
            BaseZombie[] zombies = FindObjectsOfType<BaseZombie>();
            foreach (BaseZombie zombie in zombies)
            {
                zombie.RecycleZombie(); // 使用回收方法而不是销毁，改善性能
            }
            
            if (debugMode)
            {
                Debug.Log($"清理了 {zombies.Length} 个僵尸");
            }
        }
        
        // 清理所有植物（通过GridManager避免直接Destroy，使用回收机制）
        if (GridManager.Instance != null)
        {
            // With GridManager, plant removal goes through it; only without it are plant objects
            // destroyed directly.
            GridManager.Instance.RemoveAllPlants();
        }
        else
        {
            // 如果没有GridManager，则直接查找并销毁
            BasePlant[] plants = FindObjectsOfType<BasePlant>();
            foreach (BasePlant plant in plants)
            {
                Destroy(plant.gameObject);
            }
            
            if (debugMode)
            {
                Debug.Log($"清理了 {plants.Length} 个植物");
            }
        }
        
        // 清理所有投射物
        Projectile[] projectiles = FindObjectsOfType<Projectile>();
        foreach (Projectile projectile in projectiles)
        {
            // Projectiles are recycled unconditionally, with no manager check.
            projectile.RecycleProjectile(); // 使用回收方法
        }
        
        if (debugMode)
        {
            Debug.Log($"清理了 {projectiles.Length} 个子弹");
        }
        
        // 清理所有特效
        if (EffectManager.Instance != null)
        {
            EffectManager.Instance.ClearAllActiveEffects();
        }
        
        // 重置UI显示
        if (UIManager.Instance != null)
        {
            UIManager.Instance.ClearTemporaryUI();
        }

        // 清理所有卡片与冷却
        if (CardManager.Instance != null)
        {
            CardManager.Instance.ClearAllCardSlots();
            
            if (debugMode)
            {
                Debug.Log("已清理卡槽中的所有卡牌");
            }
        }
    }
    #endregion
    
    #region 状态查询
    /// <summary>
    /// 检查关卡是否完成
    /// </summary>
    public bool IsLevelComplete()
    {
        // 关卡完成：所有波次已生成
        return currentWave >= currentLevelConfig.totalWaves && !isSpawningWave;
    }
    
    /// <summary>
    /// 获取当前波次 (1-based)
    /// </summary>
    public int GetCurrentWave()
    {
        // Before the first wave this returns 1, and after the last wave it returns totalWaves + 1.
        return currentWave + 1; // 转为1-based
    }
    
    /// <summary>
    /// 获取总波次
    /// </summary>
    public int GetTotalWaves()
    {
        // Returns 0 until a level has loaded.
        return currentLevelConfig != null ? currentLevelConfig.totalWaves : 0;
    }
    
    /// <summary>
    /// 获取已生成僵尸数
    /// </summary>
    public int GetTotalZombiesSpawned()
    {
        return totalZombiesSpawned;
    }
    
    /// <summary>
    /// 获取关卡总僵尸数
    /// </summary>
    public int GetTotalZombies()
    {
        return currentLevelConfig != null ? currentLevelConfig.totalZombies : 0;
    }

    /// <summary>
    /// 获取当前关卡索引
    /// </summary>
    public int GetCurrentLevelIndex()
    {
        return currentLevelIndex;
    }
    
    /// <summary>
    /// 获取当前游戏是否处于活跃状态
    /// </summary>
    public bool IsGameActive()
    {
        return isGameActive;
    }
    
    /// <summary>
    /// 获取当前场上僵尸数量
    /// </summary>
    public int GetLiveZombiesCount()
    {
        return liveZombiesCount;
    }
    
    /// <summary>
    /// 更新场上僵尸数量（当僵尸死亡时调用）
    /// </summary>
    public void DecreaseLiveZombiesCount()
    {
        // The clamp keeps extra death reports from driving the count negative, which would end the
        // clear waits early.
        if (liveZombiesCount > 0)
        {
            liveZombiesCount--;
        }
    }
    
    /// <summary>
    /// 设置是否应该播放对话
    /// </summary>
    public void SetShouldPlayDialogue(bool shouldPlay)
    {
        // Only stores the flag; this component never reads it except through
        // GetShouldPlayDialogue.
        shouldPlayDialogue = shouldPlay;
        if (debugMode)
        {
            Debug.Log($"设置对话播放状态: {shouldPlay}");
        }
    }
    
    /// <summary>
    /// 获取当前是否应该播放对话
    /// </summary>
    public bool GetShouldPlayDialogue()
    {
        return shouldPlayDialogue;
    }
    
    /// <summary>
    /// Nulling the events drops the subscriber references held by this instance; a destroyed
    /// duplicate clears only its own events.
    /// </summary>
    private void OnDestroy()
    {
        // 清除所有事件订阅
        OnWaveStart = null;
        OnWaveComplete = null;
        OnLevelComplete = null;
        OnLevelLoaded = null;
    }
    
    /// <summary>
    /// 重置所有关卡进度 - 清空所有已解锁关卡数据
    /// </summary>
    public void ResetAllLevelProgress()
    {
        // Loads every level asset under the folder; their levelIndex values name the PlayerPrefs
        // keys.
        LevelConfigSO[] levels = Resources.LoadAll<LevelConfigSO>(levelResourcePath);
        
        if (levels == null || levels.Length == 0)
        {
            return;
        }
        
        // 清除所有关卡的解锁状态
        foreach (var level in levels)
        {
            string unlockKey = "Level_Unlocked_" + level.levelIndex;
            if (PlayerPrefs.HasKey(unlockKey))
            {
                PlayerPrefs.DeleteKey(unlockKey);
            }
        }
        
        // 确保第一关始终可用
        PlayerPrefs.SetInt("Level_Unlocked_1", 1);
        // Level 1 is always written as unlocked, whatever levels were found, and Save writes the
        // keys to disk.
        PlayerPrefs.Save();
        
        if (debugMode)
        {
            Debug.Log("已清空所有关卡进度，仅保留第一关解锁状态");
        }
        
        // 更新UI
        if (UIManager.Instance != null)
        {
            // The level buttons are refreshed only when UIManager exists and a
            // LevelSelectionManager is in the scene.
            LevelSelectionManager levelSelectionManager = FindObjectOfType<LevelSelectionManager>();
            if (levelSelectionManager != null)
            {
                levelSelectionManager.RefreshLevelButtons();
            }
        }
    }
    
    /// <summary>
    /// 解锁所有关卡 - 允许玩家直接访问所有关卡
    /// </summary>
    public void UnlockAllLevels()
    {
        // 加载所有关卡配置
        LevelConfigSO[] levels = Resources.LoadAll<LevelConfigSO>(levelResourcePath);
        
        if (levels == null || levels.Length == 0)
        {
            return;
        }
        
        // 将所有关卡设为已解锁
        foreach (var level in levels)
        {
            // Uses the same key format that ResetAllLevelProgress deletes, so the two methods undo
            // each other.
            PlayerPrefs.SetInt("Level_Unlocked_" + level.levelIndex, 1);
        }
        
        PlayerPrefs.Save();
        
        if (debugMode)
        {
            Debug.Log($"已解锁所有 {levels.Length} 个关卡");
        }
        
        // 更新UI
        if (UIManager.Instance != null)
        {
            // Same refresh rule as the reset method.
            LevelSelectionManager levelSelectionManager = FindObjectOfType<LevelSelectionManager>();
            if (levelSelectionManager != null)
            {
                levelSelectionManager.RefreshLevelButtons();
            }
        }
    }
    #endregion
}
