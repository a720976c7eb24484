/*
 * Drives the game's screens from one persistent singleton. It shows and hides the menu,
 * level-select, gameplay, game-over and victory panels in response to GameManager state and level
 * events, and mirrors ResourceManager sun and coin amounts into text. Settings sliders apply game
 * speed and volumes as they move. A level-progress bar counts spawned zombies against a total set
 * by InitializeLevelProgress and eases toward it through one guarded coroutine. The return-to-menu
 * and restart paths share a cleanup sequence: stop that coroutine, destroy Sun-tagged objects and
 * active effects, then hand control back to GameManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

// UI界面管理系统
// 功能：统一管理游戏中的各种UI界面，包括菜单、信息显示、设置面板等。
public class UIManager : MonoBehaviour
{
    // 默认设置
    private float defaultGameSpeed = 1f;
    
    /// <summary>
    /// Five top-level panels are toggled as a group by InitializeUI and HideAllGamePanels;
    /// mainMenuPanel doubles as the pause menu in OnGameStateChanged.
    /// </summary>
    [Header("状态面板")]
    [SerializeField] private GameObject mainMenuPanel;
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private GameObject victoryPanel;
    
    /// <summary>
    /// Filled by ShowVictoryPanelWithUnlockedPlant; the image, name and description objects are
    /// switched off when no plant can be shown.
    /// </summary>
    [Header("胜利面板设置")]
    [SerializeField] private Image unlockedPlantImage;
    [SerializeField] private TextMeshProUGUI unlockedPlantName;
    [SerializeField] private TextMeshProUGUI unlockedPlantDescription;
    [SerializeField] private Button nextLevelButton;
    [SerializeField] private TextMeshProUGUI victoryTitle;
    
    [SerializeField] private GameObject levelSelectionPanel;
    [SerializeField] private GameObject gamePlayPanel;
    
    [Header("UI按钮")]
    [SerializeField] private Button menuButton;
    [SerializeField] private Button closeMenuButton;
    [SerializeField] private Button mainMenuRestartButton;
    [SerializeField] private Button gameOverRestartButton;
    
    /// <summary>
    /// Listeners are attached in InitializeSliders: the speed callback writes PlayerPrefs, while
    /// the volume callbacks pass values to AudioManager.
    /// </summary>
    [Header("主菜单设置")]
    [SerializeField] private Slider gameSpeedSlider;
    [SerializeField] private Slider sfxVolumeSlider;
    [SerializeField] private Slider musicVolumeSlider;
    [SerializeField] private TextMeshProUGUI gameSpeedText;
    [SerializeField] private TextMeshProUGUI sfxVolumeText;
    [SerializeField] private TextMeshProUGUI musicVolumeText;
    /// <summary>
    /// Only its scale and local position are touched, when ClearTemporaryUI resets them.
    /// </summary>
    [SerializeField] private RectTransform settingsPanel;
    [SerializeField] private Button returnToLevelMenuButton;
    

    
    [Header("信息显示")]
    [SerializeField] private TextMeshProUGUI sunCountText;
    [SerializeField] private TextMeshProUGUI coinCountText;
    

    
    /// <summary>
    /// The slider's max equals the level's zombie total, so its value is a plain count of spawned
    /// zombies.
    /// </summary>
    [Header("关卡进度")]
    [SerializeField] private Slider levelProgressSlider;
    [SerializeField] private TextMeshProUGUI waveInfoText;
    
    /// <summary>
    /// Upper bound for spawnedZombies, set once per level by InitializeLevelProgress.
    /// </summary>
    private int totalZombiesInLevel = 0;
    private int spawnedZombies = 0;
    /// <summary>
    /// Shown in waveInfoText and clamped at zero by DecreaseRemainingZombies.
    /// </summary>
    private int currentWaveZombiesRemaining = 0;
    private int currentWaveNumber = 0;
    /// <summary>
    /// Value the smoothing coroutine eases the slider toward; it is read every frame, so later
    /// spawns redirect a coroutine that is already running.
    /// </summary>
    private float targetProgressValue = 0f;
    /// <summary>
    /// Multiplied by Time.deltaTime to give the Lerp fraction: at 60 fps that is about 3 × 0.0167 =
    /// 0.05, closing roughly 5% of the remaining gap per frame.
    /// </summary>
    private float progressSmoothSpeed = 3f;
    /// <summary>
    /// Guard that keeps at most one smoothing coroutine alive; any code that stops the coroutine
    /// must clear it, or UpdateSpawnedZombies would not start another.
    /// </summary>
    private bool isUpdatingProgress = false;
    private Coroutine progressCoroutine; // 进度条平滑过渡协程引用
    

    
    // 单例模式
    public static UIManager Instance { get; private set; }
    
    /// <summary>
    /// A second instance destroys its own GameObject and returns before InitializeUI, so the
    /// surviving instance's subscriptions and slider listeners are added only once.
    /// </summary>
    private void Awake()
    {
        // 单例模式实现
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        // The surviving instance persists across scene loads, so its panels and subscriptions
        // outlive individual scenes.
        DontDestroyOnLoad(gameObject);
        
        // 初始化UI
        InitializeUI();
    }
    
    /// <summary>
    /// Raised by ShowChoosePlantsPanel and HideChoosePlantsPanel just before CardManager is told,
    /// so other listeners can react to the plant-selection screen.
    /// </summary>
    public event System.Action OnShowChoosePlantsPanel;
    public event System.Action OnHideChoosePlantsPanel;
    
    /// <summary>
    /// Runs from Awake. It hides the panels and wires the sliders and menu buttons, then subscribes
    /// to GameManager and ResourceManager, either of which may not exist yet.
    /// </summary>
    private void InitializeUI()
    {
        // 初始化所有面板为隐藏状态
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (gameOverPanel != null) gameOverPanel.SetActive(false);
        if (victoryPanel != null) victoryPanel.SetActive(false);
        if (levelSelectionPanel != null) levelSelectionPanel.SetActive(false);
        if (gamePlayPanel != null) gamePlayPanel.SetActive(false);
        
        // 初始化滑动条
        InitializeSliders();
        
        // 初始化菜单按钮
        InitializeMenuButton();
        
        // 初始化关闭菜单按钮
        InitializeCloseMenuButton();

        // GameManager may not exist yet during this Awake, so registration is retried in a
        // coroutine instead of being attempted once here.
        StartCoroutine(RegisterGameManagerEvents());
        Debug.Log("场景中已加载游戏管理器");
        
        // 更新初始的资源显示
        if (ResourceManager.Instance != null)
        {
            // When ResourceManager already exists, the texts are filled now and later changes
            // arrive through OnResourceChanged; otherwise the coroutine below polls for it.
            UpdateResourceDisplay();
            // 订阅资源变化事件
            ResourceManager.Instance.OnResourceChanged += OnResourceChanged;
        }
        else
        {
            StartCoroutine(WaitForResourceManager());
        }
    }
    
    // 设置初始化方法
    private void InitializeSliders()
    {
        // 初始化游戏速度滑动条
        if (gameSpeedSlider != null)
        {
            // Speed runs from 1x to 3x. The saved value goes straight into Time.timeScale, so this
            // class's WaitForSeconds delays shrink with it: at 2x a 0.5 s wait takes about 0.25 s
            // of real time.
            gameSpeedSlider.minValue = 1f;
            gameSpeedSlider.maxValue = 3f;
            // defaultGameSpeed keeps the speed read here at startup, and ResetSettingsSliders
            // restores that value rather than a later one.
            defaultGameSpeed = PlayerPrefs.GetFloat("GameSpeed", 1f);
            // The value is assigned before AddListener, so this startup assignment does not call
            // OnGameSpeedChanged or rewrite PlayerPrefs.
            gameSpeedSlider.value = defaultGameSpeed;
            gameSpeedSlider.onValueChanged.AddListener(OnGameSpeedChanged);
            UpdateGameSpeedText(defaultGameSpeed);
            Time.timeScale = defaultGameSpeed;
        }
        
        // 初始化音效音量滑动条
        if (sfxVolumeSlider != null && AudioManager.Instance != null)
        {
            // The volume sliders are set up only if AudioManager exists during Awake; otherwise
            // they get no listener and their labels are left unset.
            sfxVolumeSlider.minValue = 0f;
            sfxVolumeSlider.maxValue = 1f;
            // As with speed, the value is set before AddListener, so loading the stored volume
            // neither calls AudioManager nor plays the test click.
            sfxVolumeSlider.value = PlayerPrefs.GetFloat("SFXVolume", 1f);
            sfxVolumeSlider.onValueChanged.AddListener(OnSFXVolumeChanged);
            UpdateSFXVolumeText(sfxVolumeSlider.value);
        }
        
        // 初始化音乐音量滑动条
        if (musicVolumeSlider != null && AudioManager.Instance != null)
        {
            musicVolumeSlider.minValue = 0f;
            musicVolumeSlider.maxValue = 1f;
            // Music defaults to 0.8 while SFX defaults to 1. ResetSettingsSliders reads the same
            // keys with the same defaults, so both places must change together.
            musicVolumeSlider.value = PlayerPrefs.GetFloat("MusicVolume", 0.8f);
            musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
            UpdateMusicVolumeText(musicVolumeSlider.value);
        }
    }
    
    // 初始化菜单按钮
    private void InitializeMenuButton()
    {
        if (menuButton != null)
        {
            menuButton.onClick.AddListener(OnMenuButtonClicked);
        }
    }
    
    // 初始化关闭菜单按钮
    private void InitializeCloseMenuButton()
    {
        if (closeMenuButton != null)
        {
            closeMenuButton.onClick.AddListener(OnCloseMenuButtonClicked);
        }
    }
    
    // 处理关闭菜单按钮点击事件
    public void OnCloseMenuButtonClicked()
    {
        // 隐藏主菜单面板
        HideMainMenuPanel();
        
        // 恢复游戏
        if (GameManager.Instance != null)
        {
            // Closing always resumes the game; the menu button's open path pauses through
            // TogglePause instead.
            GameManager.Instance.ResumeGame();
        }
        
        // 播放按钮点击音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayButtonClickSound();
        }
    }
    
    // 添加按钮视觉效果
    private void AddButtonVisualEffects(Button button)
    {
    }
    
    // 处理菜单按钮点击事件
    public void OnMenuButtonClicked()
    {
        // 切换主菜单面板显示
        if (mainMenuPanel != null && mainMenuPanel.activeSelf)
        {
            // 如果菜单已经显示，则隐藏
            HideMainMenuPanel();
            
            // 恢复游戏
            if (GameManager.Instance != null)
            {
                // When the panel is already open, a second press acts like the close button: it
                // hides the panel and calls ResumeGame.
                GameManager.Instance.ResumeGame();
            }
        }
        else
        {
            // 显示菜单
            if (mainMenuPanel != null)
            {
                // Opening shows the panel and then pauses through TogglePause; the music is
                // explicitly unpaused afterwards so background music keeps playing under the menu.
                mainMenuPanel.SetActive(true);
                
                // 播放游戏中开启主界面的音效
                if (AudioManager.Instance != null)
                {
                    AudioManager.Instance.PlayUISFX("tap");
                }
            }
            
            // 暂停游戏
            if (GameManager.Instance != null)
            {
                GameManager.Instance.TogglePause();
                
                // 保持背景音乐播放
                if (AudioManager.Instance != null)
                {
                    AudioManager.Instance.UnpauseMusic();
                }
            }
        }
        
        // 播放按钮点击音效
        if (AudioManager.Instance != null)
        {
            // This click plays on both paths, in addition to the tap sound played when the panel
            // opens or closes.
            AudioManager.Instance.PlayButtonClickSound();
        }
    }
    
    // 游戏速度滑动条值改变
    private void OnGameSpeedChanged(float value)
    {
        // Applied to Time.timeScale at once and saved under the GameSpeed key that
        // InitializeSliders reads on the next Awake; a value of 2.0 doubles scaled time for
        // animation, physics and waits.
        Time.timeScale = value;
        UpdateGameSpeedText(value);
        PlayerPrefs.SetFloat("GameSpeed", value);
    }
    
    // 音效音量滑动条值改变
    private void OnSFXVolumeChanged(float value)
    {
        if (AudioManager.Instance != null)
        {
            // Each change plays the click sound as an audible sample at the new volume, so
            // dragging the slider plays one click per value change.
            AudioManager.Instance.SetSFXVolume(value);
            UpdateSFXVolumeText(value);
            // 播放测试音效
            AudioManager.Instance.PlayButtonClickSound();
        }
    }
    
    // 音乐音量滑动条值改变
    private void OnMusicVolumeChanged(float value)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetMusicVolume(value);
            UpdateMusicVolumeText(value);
        }
    }
    
    // 更新游戏速度文本
    private void UpdateGameSpeedText(float value)
    {
        if (gameSpeedText != null)
        {
            // F1 keeps one decimal, so a slider value of 1.46 reads as 1.5x.
            gameSpeedText.text = $"游戏速度: {value:F1}x";
        }
    }
    
    // 更新音效音量文本
    private void UpdateSFXVolumeText(float value)
    {
        if (sfxVolumeText != null)
        {
            // The int cast truncates rather than rounds, so 0.756 shows as 75%.
            sfxVolumeText.text = $"音效音量: {(int)(value * 100)}%";
        }
    }
    
    // 更新音乐音量文本
    private void UpdateMusicVolumeText(float value)
    {
        if (musicVolumeText != null)
        {
            musicVolumeText.text = $"音乐音量: {(int)(value * 100)}%";
        }
    }
    
    // 注册GameManager事件，增加重试机制
    private IEnumerator RegisterGameManagerEvents()
    {
        // Up to 10 polls 0.1 s apart, about 1 s of scaled time. Time.timeScale is already set by
        // InitializeSliders, so at 3x this is only about a third of a second in real time.
        int maxRetries = 10;
        int retryCount = 0;
        
        // 等待GameManager实例化
        while (GameManager.Instance == null && retryCount < maxRetries)
        {
            retryCount++;
            Debug.Log($"等待GameManager实例可用，尝试次数: {retryCount}/{maxRetries}");
            yield return new WaitForSeconds(0.1f);
        }
        
        if (GameManager.Instance != null)
        {
            // Once these subscriptions are made, GameManager state and level events drive the
            // panels.
            GameManager.Instance.OnGameStateChanged += OnGameStateChanged;
            GameManager.Instance.OnLevelStart += OnLevelStart;
            GameManager.Instance.OnLevelEnd += OnLevelEnd;
            Debug.Log("UIManager成功注册GameManager事件");
            
            // 初始检查当前游戏状态并更新UI
            OnGameStateChanged(GameManager.Instance.CurrentGameState);
        }
        else
        {
            // After the retries run out nothing subscribes later, so the panels stay as
            // InitializeUI left them.
            Debug.LogError("GameManager实例未找到！UI管理器需要GameManager来工作。");
        }
    }
    
    // 等待ResourceManager的协程
    private IEnumerator WaitForResourceManager()
    {
        // Ten attempts 0.2 s apart, about 2 s of scaled time. The condition is checked before each
        // wait, so the loop exits as soon as the instance appears.
        int maxAttempts = 10;
        
        // 在ResourceManager可用之前等待一段时间
        for (int attempts = 0; 
             ResourceManager.Instance == null && attempts < maxAttempts; 
             attempts++)
        {
            // 在那之前等待
            yield return new WaitForSeconds(0.2f);
        }
        
        // 一旦ResourceManager可用，再次更新显示
        if (ResourceManager.Instance != null)
        {
            // Same fill-then-subscribe order as InitializeUI, so the texts show current amounts
            // before any change event arrives.
            UpdateResourceDisplay();
            ResourceManager.Instance.OnResourceChanged += OnResourceChanged;
            Debug.Log("UI管理器成功订阅资源变化事件");
        }
        else
        {
            Debug.LogWarning("无法找到ResourceManager实例，UI将不会自动更新资源显示");
        }
    }
    
    // 处理资源变化事件
    private void OnResourceChanged(ResourceManager.ResourceType type, int oldAmount, int newAmount)
    {
        // Only Sunlight and Coins have cases; any other resource type matches none and changes
        // nothing. The text always shows newAmount.
        switch (type)
        {
            case ResourceManager.ResourceType.Sunlight:
                // 更新阳光显示
                UpdateSunCount(newAmount);
                break;
                
            case ResourceManager.ResourceType.Coins:
                // 更新硬币显示
                if (coinCountText != null)
                {
                    coinCountText.text = newAmount.ToString();
                }
                break;
        }
    }
    
    // 更新资源显示
    private void UpdateResourceDisplay()
    {
        // Full refresh of both texts from current amounts; it returns quietly when ResourceManager
        // is absent.
        if (ResourceManager.Instance == null) return;
        
        UpdateSunCount(ResourceManager.Instance.GetResourceAmount(ResourceManager.ResourceType.Sunlight));
        
        if (coinCountText != null)
        {
            coinCountText.text = ResourceManager.Instance.GetResourceAmount(ResourceManager.ResourceType.Coins).ToString();
        }
    }

    // 处理游戏状态改变事件
    private void OnGameStateChanged(GameManager.GameState newState)
    {
        // MainMenu, LevelSelect and Playing replace the visible panels via HideAllGamePanels.
        // Paused, GameOver and Victory only switch their own panel on, so they appear over
        // whatever is already visible, such as the gameplay panel.
        switch (newState)
        {
            case GameManager.GameState.MainMenu:
                // 显示主菜单面板
                HideAllGamePanels();
                if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
                break;
                
            case GameManager.GameState.LevelSelect:
                // 显示关卡选择面板
                HideAllGamePanels();
                if (levelSelectionPanel != null) levelSelectionPanel.SetActive(true);
                break;
                
            case GameManager.GameState.Playing:
                // 显示游戏进行中面板
                HideAllGamePanels();
                if (gamePlayPanel != null) gamePlayPanel.SetActive(true);
                break;
                
            case GameManager.GameState.Paused:
                // 显示暂停菜单（复用主菜单面板）
                if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
                break;
                
            case GameManager.GameState.GameOver:
                // 显示游戏结束面板
                if (gameOverPanel != null) gameOverPanel.SetActive(true);
                break;
                
            case GameManager.GameState.Victory:
                // 显示胜利面板
                if (victoryPanel != null) victoryPanel.SetActive(true);
                break;
        }
    }
    
    // 处理关卡开始事件
    private void OnLevelStart(int levelIndex)
    {
        // 重置阳光数量
        if (ResourceManager.Instance != null) ResourceManager.Instance.SetResourceAmount(ResourceManager.ResourceType.Sunlight, 50);
        // Sunlight is set to 50 in ResourceManager and the text is also written directly, so the
        // display shows 50 even without a ResourceManager; plant selection then opens.
        UpdateSunCount(50);
        ShowChoosePlantsPanel();
    }
    
    // 处理关卡结束事件
    private void OnLevelEnd(bool isVictory)
    {
        // Unlock details are filled only when both victoryPanel and GameManager exist, and the
        // level index comes from GameManager rather than from the event.
        if (isVictory)
        {
            // 显示胜利面板
            if (victoryPanel != null)
            {
                victoryPanel.SetActive(true);
                // 显示解锁的植物信息
                if (GameManager.Instance != null)
                {
                    int currentLevel = GameManager.Instance.CurrentLevelIndex;
                    ShowVictoryPanelWithUnlockedPlant(currentLevel);
                }
            }
        }
        else
        {
            // 显示游戏结束面板
            if (gameOverPanel != null) gameOverPanel.SetActive(true);
        }
    }
    
    // 显示胜利面板并包含解锁的植物信息
    private void ShowVictoryPanelWithUnlockedPlant(int levelIndex)
    {
        // Level configs are loaded from a Resources folder by index; index 3 loads
        // config/Level/Level_3.
        string configFolder = "config/Level";
        string levelFileName = $"Level_{levelIndex}";
        LevelConfigSO levelConfig = Resources.Load<LevelConfigSO>(configFolder + "/" + levelFileName);
        
        // A missing config still gets a plain victory view and a next-level button.
        if (levelConfig == null)
        {
            Debug.LogWarning($"无法加载关卡配置: {configFolder}/{levelFileName}");
            // 设置默认文本
            if (victoryTitle != null) victoryTitle.text = "胜利！";
            if (unlockedPlantImage != null) unlockedPlantImage.gameObject.SetActive(false);
            if (unlockedPlantName != null) unlockedPlantName.gameObject.SetActive(false);
            if (unlockedPlantDescription != null) unlockedPlantDescription.gameObject.SetActive(false);
            
            // 设置下一关按钮
            SetupNextLevelButton(levelIndex);
            return;
        }
        
        string plantId = levelConfig.unlockedPlantId;
        
        // A null or empty unlockedPlantId means this level unlocks nothing, giving the same plain
        // view.
        if (string.IsNullOrEmpty(plantId))
        {
            // 如果没有解锁的植物，就显示默认胜利面板
            if (victoryTitle != null) victoryTitle.text = "胜利！";
            if (unlockedPlantImage != null) unlockedPlantImage.gameObject.SetActive(false);
            if (unlockedPlantName != null) unlockedPlantName.gameObject.SetActive(false);
            if (unlockedPlantDescription != null) unlockedPlantDescription.gameObject.SetActive(false);
        }
        else
        {
            // 获取解锁的植物数据
            if (victoryTitle != null) victoryTitle.text = "胜利！解锁新植物！";
            
            // 使用PlantManager获取植物数据
            if (PlantManager.Instance != null)
            {
                // The plant is recorded as permanently unlocked only when its data is found, and
                // its icon, name and description are shown after that.
                var plantData = PlantManager.Instance.GetPlantById(plantId);
                if (plantData != null)
                {
                    // 永久保存植物解锁状态
                    PlantManager.Instance.UnlockPlantPermanently(plantId);
                    
                    // 显示解锁的植物信息
                    if (unlockedPlantImage != null) 
                    {
                        unlockedPlantImage.gameObject.SetActive(true);
                        unlockedPlantImage.sprite = plantData.icon;
                    }
                    
                    if (unlockedPlantName != null) 
                    {
                        unlockedPlantName.gameObject.SetActive(true);
                        unlockedPlantName.text = plantData.plantName;
                    }
                    
                    if (unlockedPlantDescription != null) 
                    {
                        unlockedPlantDescription.gameObject.SetActive(true);
                        unlockedPlantDescription.text = plantData.description;
                    }
                }
                else
                {
                    // An id with no matching plant falls back to the same plain view as the
                    // no-unlock case.
                    Debug.LogWarning($"无法找到植物数据: {plantId}");
                    // 设置默认文本
                    if (victoryTitle != null) victoryTitle.text = "胜利！";
                    if (unlockedPlantImage != null) unlockedPlantImage.gameObject.SetActive(false);
                    if (unlockedPlantName != null) unlockedPlantName.gameObject.SetActive(false);
                    if (unlockedPlantDescription != null) unlockedPlantDescription.gameObject.SetActive(false);
                }
            }
        }
        
        // 设置下一关按钮
        SetupNextLevelButton(levelIndex);
    }
    
    // 设置下一关按钮
    private void SetupNextLevelButton(int currentLevelIndex)
    {
        // The lambda captures nextLevelIndex, so finishing level 3 wires the click to
        // OnNextLevelButtonClicked(4). Listeners are cleared first so that handlers from earlier
        // victories do not also fire.
        if (nextLevelButton != null)
        {
            // 加载下一关配置
            int nextLevelIndex = currentLevelIndex + 1;
            string configFolder = "config/Level";
            string levelFileName = $"Level_{nextLevelIndex}";
            Resources.Load<LevelConfigSO>(configFolder + "/" + levelFileName);
            
            // 显示下一关按钮
            nextLevelButton.gameObject.SetActive(true);
            
            // 清除之前的监听器
            nextLevelButton.onClick.RemoveAllListeners();
            
            // 添加下一关的监听器
            nextLevelButton.onClick.AddListener(() => OnNextLevelButtonClicked(nextLevelIndex));
        }
    }
    
    // 为下一关按钮添加的点击方法
    public void OnNextLevelButtonClicked(int nextLevelIndex)
    {
        // 播放音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayButtonClickSound();
        }
        
        // 隐藏胜利面板
        if (victoryPanel != null) victoryPanel.SetActive(false);
        
        // 设置当前关卡索引
        if (GameManager.Instance != null)
        {
            // The index and unlock key are written before the refresh below, so the refreshed
            // level buttons can reflect the new level; ReturnToLevelMenu runs last.
            GameManager.Instance.CurrentLevelIndex = nextLevelIndex;
        }
        
        // 解锁下一关卡
        UnlockLevel(nextLevelIndex);
        
        // 调试信息
        Debug.Log($"点击下一关按钮后解锁关卡: {nextLevelIndex}");
        
        // 刷新关卡选择UI
        LevelSelectionManager levelSelectionManager = FindObjectOfType<LevelSelectionManager>();
        // FindObjectOfType returns only an active LevelSelectionManager, so an inactive one is
        // reported as missing and is not refreshed.
        if (levelSelectionManager != null)
        {
            levelSelectionManager.RefreshLevelButtons();
            Debug.Log("已刷新关卡选择UI");
        }
        else
        {
            Debug.LogWarning("未找到LevelSelectionManager，无法刷新关卡按钮");
        }
        
        // 返回关卡选择界面
        ReturnToLevelMenu();
    }
    
    // 解锁关卡
    public void UnlockLevel(int levelIndex)
    {
        // Stored as PlayerPrefs int 1 under a per-index key such as Level_Unlocked_4; Save writes
        // the prefs to disk immediately.
        PlayerPrefs.SetInt($"Level_Unlocked_{levelIndex}", 1);
        PlayerPrefs.Save();
        Debug.Log($"已解锁关卡: {levelIndex}");
    }
    
    // 更新阳光数量显示
    public void UpdateSunCount(int count)
    {
        if (sunCountText != null)
        {
            sunCountText.text = count.ToString();
        }
    }
    
    /// <summary>
    /// 显示一大波僵尸来袭提醒
    /// </summary>
    public void ShowHugeWaveWarning()
    {
        // Each call starts its own coroutine, so overlapping calls create separate warning
        // objects.
        StartCoroutine(ShowHugeWaveAnimation());
    }
    
    /// <summary>
    /// 一大波僵尸提醒动画
    /// </summary>
    private IEnumerator ShowHugeWaveAnimation()
    {
        // 创建提醒文本对象
        GameObject warningObj = new GameObject("HugeWaveWarning");
        // This object is not tagged TempUI; ClearTemporaryUI removes it through the HugeWave name
        // match instead.
        warningObj.transform.SetParent(transform, false);
        
        TextMeshProUGUI warningText = warningObj.AddComponent<TextMeshProUGUI>();
        warningText.text = "一大波僵尸即将来袭！";
        warningText.fontSize = 36;
        warningText.color = Color.red;
        warningText.alignment = TextAlignmentOptions.Center;
        
        // 设置位置
        RectTransform rectTransform = warningObj.GetComponent<RectTransform>();
        // A new RectTransform anchors at the parent's centre by default, so (0,0) places the 600
        // by 100 box in the middle.
        rectTransform.anchoredPosition = new Vector2(0, 0);
        rectTransform.sizeDelta = new Vector2(600, 100);
        
        // 闪烁效果
        for (int i = 0; i < 3; i++)
        {
            // Three cycles of full then half alpha, 1 s each, so the warning lasts about 3 s of
            // scaled time before it is destroyed.
            warningText.color = new Color(1, 0, 0, 1f);
            yield return new WaitForSeconds(0.5f);
            warningText.color = new Color(1, 0, 0, 0.5f);
            yield return new WaitForSeconds(0.5f);
        }
        
        // 销毁提醒对象
        Destroy(warningObj);
    }
    
    /// <summary>
    /// 隐藏所有游戏面板
    /// </summary>
    public void HideAllGamePanels()
    {
        if (mainMenuPanel != null) mainMenuPanel.SetActive(false);
        if (gameOverPanel != null) gameOverPanel.SetActive(false);
        if (victoryPanel != null) victoryPanel.SetActive(false);
        if (levelSelectionPanel != null) levelSelectionPanel.SetActive(false);
        if (gamePlayPanel != null) gamePlayPanel.SetActive(false);
    }
    
    // 显示关卡选择面板
    public void ShowLevelSelectionPanel()
    {
        // The state change is requested only when the panel exists.
        HideAllGamePanels();
        if (levelSelectionPanel != null)
        {
            levelSelectionPanel.SetActive(true);
            // 设置游戏状态为关卡选择
            if (GameManager.Instance != null)
            {
                GameManager.Instance.ChangeGameState(GameManager.GameState.LevelSelect);
            }
        }
    }
    
    // 显示游戏进行中面板
    public void ShowGamePlayPanel()
    {
        // gamePlayPanel is not switched on here; it appears only through the Playing branch of
        // OnGameStateChanged when that event reaches this class.
        if (levelSelectionPanel != null) levelSelectionPanel.SetActive(false);
        
        // 设置游戏状态为进行中
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ChangeGameState(GameManager.GameState.Playing);
        }
    }
    
    // 显示主菜单面板
    public void ShowMainMenuPanel()
    {
        // Everything is hidden first, so here the main menu replaces the other panels;
        // OnMenuButtonClicked shows the same panel as an overlay instead.
        HideAllGamePanels();
        if (mainMenuPanel != null)
        {
            mainMenuPanel.SetActive(true);
            
            // 播放游戏中开启主界面的音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayUISFX("tap");
            }
            
            // 设置游戏状态为主菜单
            if (GameManager.Instance != null)
            {
                GameManager.Instance.ChangeGameState(GameManager.GameState.MainMenu);
            }
        }
    }
    
    // 隐藏主菜单面板
    public void HideMainMenuPanel()
    {
        if (mainMenuPanel != null)
        {
            // The tap sound plays only when there is a panel to hide.
            mainMenuPanel.SetActive(false);
            
            // 播放游戏中关闭主界面的音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayUISFX("tap");
            }
        }
    }
    
    // 重置设置面板的滑动条数值
    private void ResetSettingsSliders()
    {
        // Assigning Slider.value invokes onValueChanged when the value differs. This therefore
        // also reapplies timeScale, rewrites GameSpeed in PlayerPrefs, and pushes the volumes to
        // AudioManager where listeners exist.
        if (gameSpeedSlider != null) gameSpeedSlider.value = defaultGameSpeed;
        if (sfxVolumeSlider != null) sfxVolumeSlider.value = PlayerPrefs.GetFloat("SFXVolume", 1f);
        if (musicVolumeSlider != null) musicVolumeSlider.value = PlayerPrefs.GetFloat("MusicVolume", 0.8f);
    }
    
    // 初始化关卡进度显示
    public void InitializeLevelProgress(int totalZombies)
    {
        // Resets all counters for a new level. With 20 zombies the slider runs from 0 to 20, and 5
        // spawned shows it a quarter full; with a total of 0, the clamp in UpdateSpawnedZombies
        // keeps the count at 0.
        totalZombiesInLevel = totalZombies;
        spawnedZombies = 0;
        currentWaveZombiesRemaining = 0;
        currentWaveNumber = 0;
        targetProgressValue = 0f;
        
        if (levelProgressSlider != null)
        {
            levelProgressSlider.minValue = 0f;
            levelProgressSlider.maxValue = totalZombiesInLevel;
            levelProgressSlider.value = 0f;
        }
        
        UpdateWaveInfoText();
    }
    
    // 更新僵尸生成数量
    public void UpdateSpawnedZombies(int zombiesSpawned = 1)
    {
        // The count is clamped to the total: with 20 total and 19 spawned, adding 3 gives 22 and
        // stores 20.
        spawnedZombies += zombiesSpawned;
        spawnedZombies = Mathf.Min(spawnedZombies, totalZombiesInLevel);
        
        // 设置目标值，让进度条平滑过渡
        targetProgressValue = spawnedZombies;
        
        // 启动或确保平滑过渡协程正在运行
        if (!isUpdatingProgress)
        {
            // A running coroutine is not restarted; because it reads targetProgressValue each
            // frame, it picks up the new target mid-animation.
            progressCoroutine = StartCoroutine(SmoothProgressBarUpdate());
        }
        
        UpdateWaveInfoText();
    }
    
    // 平滑进度条更新协程
    private IEnumerator SmoothProgressBarUpdate()
    {
        isUpdatingProgress = true;
        
        // The loop ends within 0.01 of the target or when the slider is missing. Lerping by a
        // fraction moves the bar fast at first and slower near the target: from 0 toward 10 it
        // moves 0.5 on the first 60 fps frame.
        while (levelProgressSlider != null && Mathf.Abs(levelProgressSlider.value - targetProgressValue) > 0.01f)
        {
            // 平滑过渡到目标值
            levelProgressSlider.value = Mathf.Lerp(levelProgressSlider.value, targetProgressValue, Time.deltaTime * progressSmoothSpeed);
            yield return null;
        }
        
        // 确保最终值准确
        if (levelProgressSlider != null)
        {
            // Closes the final gap of under 0.01 so the bar lands exactly on the count.
            levelProgressSlider.value = targetProgressValue;
        }
        
        // Cleared only when the loop finishes normally. StopCoroutine and StopAllCoroutines skip
        // this line, which is why those callers reset the flag themselves.
        isUpdatingProgress = false;
    }
    
    // 更新波次信息文本
    private void UpdateWaveInfoText()
    {
        if (waveInfoText != null)
        {
            // Shows the wave number and that wave's remaining count, not the spawned total tracked
            // by the slider.
            waveInfoText.text = $"波次: {currentWaveNumber} 剩余僵尸: {currentWaveZombiesRemaining}";
        }
    }
    
    // 更新当前波次信息
    public void UpdateCurrentWaveInfo(int waveNumber, int remainingZombies)
    {
        currentWaveNumber = waveNumber;
        currentWaveZombiesRemaining = remainingZombies;
        UpdateWaveInfoText();
    }
    
    // 减少剩余僵尸数量
    public void DecreaseRemainingZombies(int count = 1)
    {
        // The count never drops below zero: 2 remaining minus 5 stores 0.
        currentWaveZombiesRemaining -= count;
        currentWaveZombiesRemaining = Mathf.Max(0, currentWaveZombiesRemaining);
        UpdateWaveInfoText();
    }
    

    
    // 初始化完成后的设置
    private void Start()
    {
        // 确保返回关卡菜单按钮已初始化
        InitializeReturnToLevelMenuButton();
        
        // 初始化重新开始按钮
        InitializeRestartButtons();
    }
    
    // 检查关卡选择面板是否处于激活状态
    public bool IsLevelSelectionPanelActive()
    {
        return levelSelectionPanel != null && levelSelectionPanel.activeSelf;
    }
    
    // 初始化返回关卡菜单按钮
    private void InitializeReturnToLevelMenuButton()
    {
        if (returnToLevelMenuButton != null)
        {
            returnToLevelMenuButton.onClick.AddListener(OnReturnToLevelMenuButtonClicked);
        }
    }
    
    // 返回关卡菜单按钮点击事件
    public void OnReturnToLevelMenuButtonClicked()
    {
        // 播放按钮点击音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayButtonClickSound();
        }
        
        // 返回关卡菜单
        ReturnToLevelMenu();
    }
    
    // 返回关卡菜单
    private void ReturnToLevelMenu()
    {
        // 停止协程，销毁阳光对象，销毁活跃特效
        if (progressCoroutine != null) StopCoroutine(progressCoroutine);
        // The stopped coroutine never reaches its own reset of isUpdatingProgress, so it is done
        // here to let the next level start a new one.
        isUpdatingProgress = false;
        if (levelProgressSlider != null)
        {
            targetProgressValue = 0f;
            levelProgressSlider.value = 0f;
        }
        
        // FindGameObjectsWithTag returns active Sun-tagged objects, or an empty array when there
        // are none, and they are destroyed before leaving the level.
        GameObject[] suns = GameObject.FindGameObjectsWithTag("Sun");
        if (suns != null && suns.Length != 0)
        {
            foreach (GameObject sun in suns)
            {
                Destroy(sun);
            }
            Debug.Log($"已销毁 {suns.Length} 个阳光对象，避免对象池警告");
        }
        
        if (EffectManager.Instance != null)
        {
            EffectManager.Instance.ClearAllActiveEffects();
        }
        
        // 停止当前关卡
        if (GameManager.Instance != null)
        {
            // Cleanup runs before StopGame and panels are hidden after it; ShowLevelSelectionPanel
            // then hides them again and requests the LevelSelect state.
            GameManager.Instance.StopGame();
        }
        
        // 隐藏当前游戏状态面板
        HideAllGamePanels();
        
        // 显示关卡选择面板
        ShowLevelSelectionPanel();
    }
    
    // 显示确认对话框
    public void ShowConfirmationDialog(string title, string message, System.Action confirmAction, System.Action cancelAction = null)
    {
        // 简单实现，实际项目中可以使用更复杂的UI对话框
        Debug.Log($"确认对话框: {title} - {message}");
        // 直接执行确认操作（仅作为示例）
        confirmAction?.Invoke();
    }
    
    /// <summary>
    /// 显示选择植物的界面
    /// </summary>
    public void ShowChoosePlantsPanel()
    {
        // 发布显示选择植物面板事件
        OnShowChoosePlantsPanel?.Invoke();
        
        // Listeners hear the event before CardManager opens its selection, and the CardManager
        // step is skipped when there is no instance.
        if (CardManager.Instance != null)
        {
            CardManager.Instance.ShowCardSelection();
        }
    }
    
    /// <summary>
    /// 隐藏选择植物的界面
    /// </summary>
    public void HideChoosePlantsPanel()
    {
        // 发布隐藏选择植物面板事件
        OnHideChoosePlantsPanel?.Invoke();
        
        if (CardManager.Instance != null)
        {
            CardManager.Instance.HideCardSelection();
        }
    }
    
    // 处理完成选择植物按钮点击事件
    public void OnFinishChoosingPlantsButtonClicked()
    {
        // 播放按钮点击音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayButtonClickSound();
        }
        
        // Selection is closed before LevelManager.StartGame, so the game starts with the chooser
        // hidden.
        HideChoosePlantsPanel();
        
        if (LevelManager.Instance != null)
        {
            LevelManager.Instance.StartGame();
        }
    }
    
    /// <summary>
    /// 清理临时UI界面
    /// </summary>
    public void ClearTemporaryUI()
    {
        // 查找并销毁所有标记为临时UI的游戏对象
        GameObject[] tempUI = GameObject.FindGameObjectsWithTag("TempUI");
        // Sweeps TempUI-tagged objects such as the boss warning; searching for a tag not defined
        // in the project's tag list throws in Unity.
        foreach (GameObject obj in tempUI)
        {
            Destroy(obj);
        }
        
        // 清理可能存在的警告文本
        GameObject[] allObjects = FindObjectsOfType<GameObject>();
        // FindObjectsOfType<GameObject> returns active objects in loaded scenes, and any whose
        // name contains one of these substrings is destroyed, case-sensitively. This catches the
        // untagged HugeWaveWarning and any other object whose name matches.
        foreach (GameObject obj in allObjects)
        {
            // 检查是否有警告相关的名字或组件
            if (obj.name.Contains("Warning") || obj.name.Contains("Popup") || 
                obj.name.Contains("Notification") || obj.name.Contains("HugeWave"))
            {
                // 销毁这些临时UI
                Destroy(obj);
            }
        }
        
        // 停止所有正在进行的UI协程
        StopAllCoroutines();
        // StopAllCoroutines also ends this component's warning animations and any pending wait for
        // GameManager or ResourceManager; as in ReturnToLevelMenu, the progress flag must be
        // cleared by hand.
        isUpdatingProgress = false;
        
        // 重置UI状态
        if (settingsPanel != null)
        {
            // 重置设置面板的状态
            settingsPanel.localScale = Vector3.one;
            settingsPanel.localPosition = Vector3.zero;
        }
    }
    
    // 处理重新开始按钮点击事件
    public void OnRestartButtonClicked()
    {
        // 播放按钮点击音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayButtonClickSound();
        }
        
        // 隐藏菜单面板
        if (mainMenuPanel != null && mainMenuPanel.activeSelf)
        {
            HideMainMenuPanel();
        }
        
        // 隐藏游戏结束面板
        if (gameOverPanel != null && gameOverPanel.activeSelf)
        {
            gameOverPanel.SetActive(false);
        }
        
        // 停止协程，销毁阳光对象，销毁活跃特效
        if (progressCoroutine != null) StopCoroutine(progressCoroutine);
        // Same cleanup as ReturnToLevelMenu, and the flag reset matters for the same reason.
        isUpdatingProgress = false;
        if (levelProgressSlider != null)
        {
            targetProgressValue = 0f;
            levelProgressSlider.value = 0f;
        }
        
        GameObject[] suns = GameObject.FindGameObjectsWithTag("Sun");
        if (suns != null && suns.Length != 0)
        {
            foreach (GameObject sun in suns)
            {
                Destroy(sun);
            }
            Debug.Log($"已销毁 {suns.Length} 个阳光对象，避免对象池警告");
        }
        
        if (EffectManager.Instance != null)
        {
            EffectManager.Instance.ClearAllActiveEffects();
        }
        
        // 停止当前游戏
        if (GameManager.Instance != null)
        {
            // StopGame precedes RestartCurrentLevel, the same stop step the level-menu path takes
            // before showing level select.
            GameManager.Instance.StopGame();
            
            // 重新开始当前关卡
            GameManager.Instance.RestartCurrentLevel();
        }
        else
        {
            Debug.LogError("无法重新开始游戏：GameManager实例未找到");
        }
    }
    
    // 初始化重新开始按钮
    private void InitializeRestartButtons()
    {
        if (mainMenuRestartButton != null)
        {
            // Both restart buttons share one handler, which hides whichever of the menu and
            // game-over panels is open.
            mainMenuRestartButton.onClick.AddListener(OnRestartButtonClicked);
        }
        
        if (gameOverRestartButton != null)
        {
            gameOverRestartButton.onClick.AddListener(OnRestartButtonClicked);
        }
    }
    
    /// <summary>
    /// 显示Boss警告动画
    /// </summary>
    public void ShowBossWarning()
    {
        StartCoroutine(ShowBossWarningAnimation());
    }
    
    /// <summary>
    /// Boss警告动画
    /// </summary>
    private IEnumerator ShowBossWarningAnimation()
    {
        // 创建警告文本对象
        GameObject warningObj = new GameObject("BossWarning");
        warningObj.transform.SetParent(transform, false);
        // Tagged TempUI so ClearTemporaryUI's tag sweep can remove it early; its name also
        // contains Warning, so the name sweep matches it too.
        warningObj.tag = "TempUI";
        
        TextMeshProUGUI warningText = warningObj.AddComponent<TextMeshProUGUI>();
        warningText.text = "警告：Boss来袭！";
        warningText.fontSize = 48;
        warningText.color = Color.red;
        warningText.fontStyle = FontStyles.Bold;
        warningText.alignment = TextAlignmentOptions.Center;
        
        // 设置位置
        RectTransform rt = warningObj.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(0, 0);
        rt.sizeDelta = new Vector2(800, 150);
        
        // 播放警告音效
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX("boss_warning", 1f);
        }
        
        // 闪烁效果
        for (int i = 0; i < 5; i++)
        {
            // Five pulses of 0.3 s enlarged and opaque, then 0.3 s at normal size and 70% alpha,
            // about 3 s of scaled time. If the coroutine is stopped early, the object remains
            // unless ClearTemporaryUI destroys it.
            rt.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            warningText.color = new Color(1, 0, 0, 1f);
            yield return new WaitForSeconds(0.3f);
            
            rt.localScale = new Vector3(1f, 1f, 1f);
            warningText.color = new Color(1, 0, 0, 0.7f);
            yield return new WaitForSeconds(0.3f);
        }
        
        // 销毁警告对象
        Destroy(warningObj);
    }
}
