/*
 * Holds the global game flow as a singleton that persists across scene loads: the current
 * GameState, difficulty, level index and day/night mode. Every state change goes through
 * ChangeGameState. It sets Time.timeScale for the new state, saves progress on Victory and raises
 * OnGameStateChanged. StartGame begins a level: it records the index and loads Resources
 * config/Level/Level_{index} to set day or night on MapManager. It then raises OnLevelStart and
 * only after that switches to Playing. Restart, next level, pause toggling from the Escape key and
 * ending a level all build on these two methods.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 游戏管理器，负责全局游戏流程控制和状态管理
/// </summary>
public class GameManager : MonoBehaviour
{
    // 游戏状态枚举
    public enum GameState
    {
        /// <summary>
        /// MainMenu is value 0, so CurrentGameState starts as MainMenu before InitializeGame runs.
        /// </summary>
        MainMenu,   // 主菜单
        LevelSelect, // 关卡选择
        Playing,    // 游戏中
        Paused,     // 暂停
        GameOver,   // 游戏结束
        Victory     // 胜利
    }

    // 游戏难度枚举
    public enum GameDifficulty
    {
        /// <summary>
        /// LoadGameSettings casts the int stored under "Difficulty" to this enum: 0 Easy, 1 Normal,
        /// 2 Hard.
        /// </summary>
        Easy,       // 简单
        Normal,     // 普通
        Hard        // 困难
    }

    // 单例实例
    public static GameManager Instance { get; private set; }

    // 当前游戏状态
    public GameState CurrentGameState { get; private set; }
    
    // 当前游戏难度
    public GameDifficulty CurrentDifficulty { get; private set; } = GameDifficulty.Normal;
    
    // 当前关卡索引
    private int currentLevelIndex = 0;
    /// <summary>
    /// The public setter changes the index without raising any event or reloading config; StartGame
    /// is the path that does both.
    /// </summary>
    public int CurrentLevelIndex 
    { 
        get { return currentLevelIndex; }
        set { currentLevelIndex = value; }
    }
    
    // 当前场景名称
    public string CurrentSceneName => SceneManager.GetActiveScene().name;
    
    // 游戏初始化标志
    private bool isInitialized = false;
    
    // 日夜模式：true为夜晚，false为白天（从关卡配置中动态读取）
    private bool isNightMode = false;
    /// <summary>
    /// Reflects the last level config that loaded; if a config fails to load, the previous level's
    /// value remains.
    /// </summary>
    public bool IsNightMode => isNightMode;
    
    // 游戏状态变更事件
    public delegate void GameStateChangedHandler(GameState newState);
    public event GameStateChangedHandler OnGameStateChanged;
    
    // 关卡开始事件
    public delegate void LevelStartHandler(int levelIndex);
    /// <summary>
    /// Raised by StartGame before the state becomes Playing; DialogueManager starts level dialogue
    /// from it.
    /// </summary>
    public event LevelStartHandler OnLevelStart;
    
    // 关卡结束事件
    public delegate void LevelEndHandler(bool isVictory);
    public event LevelEndHandler OnLevelEnd;
    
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
        
        // 初始化游戏
        InitializeGame();
    }
    
    /// <summary>
    /// 初始化游戏设置
    /// </summary>
    private void InitializeGame()
    {
        if (isInitialized)
            return;
            
        // 加载保存的游戏设置
        LoadGameSettings();
        
        // 设置初始游戏状态
        ChangeGameState(GameState.MainMenu);
        
        // CurrentGameState already equals MainMenu at this point. So the ChangeGameState call
        // above returns at its equality check, leaves timeScale untouched and raises no
        // OnGameStateChanged.
        isInitialized = true;
        
        Debug.Log("游戏管理器初始化完成");
    }
    
    /// <summary>
    /// 加载游戏设置
    /// </summary>
    private void LoadGameSettings()
    {
        // 加载难度设置
        if (PlayerPrefs.HasKey("Difficulty"))
        {
            int difficultyIndex = PlayerPrefs.GetInt("Difficulty");
            CurrentDifficulty = (GameDifficulty)difficultyIndex;
        }
        
        // 加载最后完成的关卡
        if (PlayerPrefs.HasKey("LastCompletedLevel"))
        {
            PlayerPrefs.GetInt("LastCompletedLevel");
        }
    }
    
    /// <summary>
    /// 改变游戏状态
    /// </summary>
    /// <param name="newState">新状态</param>
    public void ChangeGameState(GameState newState)
    {
        // Re-entering the current state does nothing. Example: StartGame while already Playing
        // raises OnLevelStart but not OnGameStateChanged.
        if (CurrentGameState == newState)
            return;
            
        // 保存旧状态
        GameState oldState = CurrentGameState;
        
        // 处理状态变更前的操作
        switch (oldState)
        {
            // Leaving Paused first restores GameSpeed. The switch on newState below then overrides
            // it for MainMenu, LevelSelect and Playing, so this value lasts only into GameOver or
            // Victory.
            case GameState.Paused:
                // 恢复游戏时间
                Time.timeScale = PlayerPrefs.GetFloat("GameSpeed", 1.0f);
                break;
        }
        
        // 更新状态
        CurrentGameState = newState;
        
        // 处理状态变更后的操作
        switch (newState)
        {
            case GameState.MainMenu:
                // 恢复正常时间
                Time.timeScale = 1.0f;
                break;
            case GameState.LevelSelect:
                // 恢复正常时间
                Time.timeScale = 1.0f;
                break;
            // GameSpeed defaults to 1.0 when the key is absent; a saved 2.0 runs play at double
            // speed.
            case GameState.Playing:
                // 恢复游戏时间
                Time.timeScale = PlayerPrefs.GetFloat("GameSpeed", 1.0f);
                break;
            case GameState.Paused:
                // 暂停游戏
                Time.timeScale = 0.0f;
                break;
            // GameOver leaves Time.timeScale as it was, for example the GameSpeed value from
            // Playing.
            case GameState.GameOver:
                break;
            // Progress is saved on entering Victory, while CurrentLevelIndex is still the won
            // level; moving on from the win screen may already have advanced it.
            case GameState.Victory:
                // 保存胜利进度
                SaveLevelProgress();
                break;
        }
        
        // 触发游戏状态变更事件
        OnGameStateChanged?.Invoke(newState);
        
        Debug.Log($"游戏状态变更为: {newState}");
    }
    
    /// <summary>
    /// 启动游戏
    /// </summary>
    /// <param name="levelIndex">关卡索引</param>
    public void StartGame(int levelIndex)
    {
        // Order matters: OnLevelStart listeners see CurrentLevelIndex and IsNightMode already
        // updated, while CurrentGameState is still the previous state.
        CurrentLevelIndex = levelIndex;
        
        // 从关卡配置文件读取日夜模式设置
        LoadAndApplyLevelConfig(levelIndex);
        
        // 触发关卡开始事件
        OnLevelStart?.Invoke(levelIndex);
        
        // 更改游戏状态
        ChangeGameState(GameState.Playing);
    }
    
    /// <summary>
    /// 加载并应用关卡配置
    /// </summary>
    /// <param name="levelIndex">关卡索引</param>
    public void LoadAndApplyLevelConfig(int levelIndex)
    {
        // 构建关卡配置文件路径
        string configPath = $"config/Level";
        // Example: levelIndex 2 gives the Resources path "config/Level/Level_2".
        string configFileName = $"Level_{levelIndex}";
        
        // 加载关卡配置
        LevelConfigSO levelConfig = Resources.Load<LevelConfigSO>(configPath + "/" + configFileName);
        
        // A missing config logs an error and keeps the previous day/night mode; StartGame still
        // goes on to raise OnLevelStart.
        if (levelConfig == null)
        {
            Debug.LogError($"无法加载关卡配置: {configPath}/{configFileName}");
            return;
        }
        
        // 设置日夜模式
        SetMapDayNightMode(levelConfig.isNightMode);
    }
    
    /// <summary>
    /// 设置地图日夜模式
    /// </summary>
    /// <param name="isNight">是否为夜晚模式</param>
    private void SetMapDayNightMode(bool isNight)
    {
        // 更新游戏管理器中的日夜模式状态
        isNightMode = isNight;
        
        // 同步到MapManager
        if (MapManager.Instance != null)
        {
            if (isNight)
            {
                MapManager.Instance.SetNightScene();
                Debug.Log("已设置地图为夜晚模式");
            }
            else
            {
                MapManager.Instance.SetDayScene();
                Debug.Log("已设置地图为白天模式");
            }
        }
        else
        {
            // isNightMode was already stored above, so IsNightMode reports the level's mode even
            // though the map was not switched.
            Debug.LogWarning("MapManager实例不存在，无法设置地图日夜模式");
        }
    }
    
    /// <summary>
    /// 停止游戏
    /// </summary>
    public void StopGame()
    {
        // 停止关卡管理器
        if (LevelManager.Instance != null)
        {
            // The level is stopped before the state change, so MainMenu listeners see a stopped
            // level.
            LevelManager.Instance.StopGame();
        }
        
        // 更改游戏状态
        ChangeGameState(GameState.MainMenu);
    }
    
    /// <summary>
    /// 暂停/继续游戏
    /// </summary>
    public void TogglePause()
    {
        // Only Playing and Paused toggle; any other state is left unchanged.
        if (CurrentGameState == GameState.Playing)
        {
            ChangeGameState(GameState.Paused);
        }
        else if (CurrentGameState == GameState.Paused)
        {
            ChangeGameState(GameState.Playing);
        }
    }
    
    /// <summary>
    /// 游戏结束（胜利或失败）
    /// </summary>
    public void EndGame(bool isVictory)
    {
        // The state changes before OnLevelEnd is raised, so listeners already see Victory or
        // GameOver and, on a win, the saved progress.
        ChangeGameState(isVictory ? GameState.Victory : GameState.GameOver);
        
        // 触发关卡结束事件
        OnLevelEnd?.Invoke(isVictory);
    }
    
    /// <summary>
    /// 继续游戏（从暂停状态）
    /// </summary>
    public void ResumeGame()
    {
        if (CurrentGameState == GameState.Paused)
        {
            ChangeGameState(GameState.Playing);
        }
    }
    
    /// <summary>
    /// 重新开始当前关卡
    /// </summary>
    public void RestartCurrentLevel()
    {
        // 清除对象池，确保重启时僵尸对象被重新创建
        if (ObjectPoolManager.Instance != null)
        {
            // 清除僵尸类型的对象池，确保属性更改后重新创建
            string[] zombieTypes = {"ice", "DaveIceCarBoss", "lephantZombie", "bucketZombie", "ConeZombie"};
            // Each listed name is passed to ClearPool as a pool key.
            foreach (string zombieType in zombieTypes)
            {
                ObjectPoolManager.Instance.ClearPool(zombieType);
            }
        }
        
        // 确保ZombieManager中的Boss配置也重新加载
        if (ZombieManager.Instance != null)
        {
            ZombieManager.Instance.ReloadBossPrefabs();
        }
        
        // 重新加载关卡配置，波次与进度条从头开始
        LevelManager.Instance.LoadLevel(CurrentLevelIndex);
        // LoadLevel runs first, so the reset level is in place when StartGame raises OnLevelStart.
        StartGame(CurrentLevelIndex);
    }
    
    /// <summary>
    /// 进入下一关卡
    /// </summary>
    public void NextLevel()
    {
        // Example: after winning level 3 this starts level 4 and loads Level_4.
        StartGame(CurrentLevelIndex + 1);
    }
    
    /// <summary>
    /// 保存关卡进度
    /// </summary>
    private void SaveLevelProgress()
    {
        // 更新最后完成的关卡
        int lastCompletedLevel = PlayerPrefs.GetInt("LastCompletedLevel", 0);
        // Progress only grows. With 5 saved, winning level 3 changes nothing and winning level 6
        // saves 6. With no key, the default 0 means winning level 0 writes nothing.
        if (CurrentLevelIndex > lastCompletedLevel)
        {
            PlayerPrefs.SetInt("LastCompletedLevel", CurrentLevelIndex);
            PlayerPrefs.Save();
            
            Debug.Log($"保存游戏进度：最后完成关卡 {CurrentLevelIndex}");
        }
    }
    
    /// <summary>
    /// 重置游戏进度
    /// </summary>
    public void ResetGameProgress()
    {
        // Only the progress key is removed; the Difficulty and GameSpeed keys stay.
        PlayerPrefs.DeleteKey("LastCompletedLevel");
        PlayerPrefs.Save();
        
        Debug.Log("已重置游戏进度");
    }
    
    // 检测ESC键按下事件，用于暂停游戏
    private void Update()
    {
        // 检测ESC键按下
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // 仅在游戏进行中或已暂停时处理ESC键
            if (CurrentGameState == GameState.Playing || CurrentGameState == GameState.Paused)
            {
                // 切换暂停状态
                TogglePause();
            }
        }
    }
}
