/*
 * Loads the audio clips in the Resources folders "Audio/Music" and "Audio/Sounds" into lookups
 * keyed by lowercase clip name. It plays looping music on one AudioSource and one-shot effects on
 * two others, and maps the 0–1 volume settings to mixer decibels that are saved in PlayerPrefs.
 * Awake keeps the first instance alive across scenes, creates any missing sources, loads clips,
 * restores saved volumes and then polls for GameManager so that state changes switch the music.
 * Gameplay effects pass through a per-clip-name record that caps simultaneous copies and enforces
 * a minimum gap between plays. UI effects skip that record.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; any later copy destroys itself before reaching
    /// InitializeAudio.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    [Header("音频混合器")]
    public AudioMixer audioMixer;
    /// <summary>
    /// These three strings serve both as exposed mixer parameter names and as PlayerPrefs keys, so
    /// renaming one changes both and loses previously saved volumes.
    /// </summary>
    private const string MASTER_VOLUME = "MasterVolume";
    private const string MUSIC_VOLUME = "MusicVolume";
    private const string SFX_VOLUME = "SFXVolume";

    /// <summary>
    /// These inspector values are only defaults: LoadAudioSettings overwrites each one that has a
    /// saved PlayerPrefs key.
    /// </summary>
    [Header("音频设置")]
    [Range(0f, 1f)]
    public float masterVolume = 1f;
    [Range(0f, 1f)]
    public float musicVolume = 0.8f;
    [Range(0f, 1f)]
    public float sfxVolume = 1f;

    [Header("音效池设置")]
    [Tooltip("每种音效的最大同时播放数量")]
    [Range(1, 10)]
    public int maxSameSoundInstances = 3;
    /// <summary>
    /// Read by CanPlaySound together with maxSameSoundInstances; PlayUISFX never consults either
    /// limit.
    /// </summary>
    [Tooltip("同一音效再次播放的最小时间间隔(秒)")]
    [Range(0.01f, 0.5f)]
    public float minSoundInterval = 0.05f;

    // 音效记录，用于限制同一音效的播放数量
    private Dictionary<string, SoundPoolInfo> soundPoolDictionary = new Dictionary<string, SoundPoolInfo>();

    // 随机音高播放后恢复的默认音高
    private float defaultPitch = 1f;

    [Header("音频源组件")]
    [Tooltip("音乐播放器 - 将自动创建，如果已指定则使用现有组件")]
    public AudioSource musicSource;
    [Tooltip("音效播放器 - 将自动创建，如果已指定则使用现有组件")]
    public AudioSource sfxSource;
    [Tooltip("UI音效播放器 - 将自动创建，如果已指定则使用现有组件")]
    public AudioSource uiSfxSource;

    // 音频资源路径
    private const string AUDIO_ROOT_PATH = "Audio";
    private const string MUSIC_PATH = AUDIO_ROOT_PATH + "/Music";
    private const string SOUNDS_PATH = AUDIO_ROOT_PATH + "/Sounds";
    private const string UI_SOUNDS_PATH = SOUNDS_PATH + "/UI";
    private const string GAMEPLAY_SOUNDS_PATH = SOUNDS_PATH + "/Gameplay";

    // 音频资源字典
    private Dictionary<string, AudioClip> musicClips = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Keys are lowercased clip names, and GetSFXClip lowercases its query, so "Tap" and "tap" find
    /// the same clip; when two files share a name only the first loaded is kept.
    /// </summary>
    private Dictionary<string, AudioClip> sfxClips = new Dictionary<string, AudioClip>();

    // 预设音频常量
    public static class AudioKeys
    {
        // 背景音乐
        public const string MAIN_MENU = "MenuTheme";           // 主菜单音乐
        /// <summary>
        /// Case in these keys does not matter because GetMusicClip and GetSFXClip lowercase them,
        /// so "MenuTheme" finds a clip named menutheme.
        /// </summary>
        public const string LEVEL_SELECT = "LevelSelectTheme";  // 关卡选择音乐
        public const string GAMEPLAY = "gameplay";              // 战斗音乐
        public const string VICTORY = "winmusic";               // 胜利音乐
        public const string DEFEAT = "losemusic";               // 失败音乐

        // 音效
        public const string CHOOSE_PLANTS = "Chooseyourseeds";  // 选卡音乐
        public const string BUTTON_CLICK = "tap";               // 按钮点击
        public const string BUTTON_HOVER = "bleep";             // 按钮悬停
        public const string TYPING_SOUND = "tap2";              // 打字音效
        public const string CARD_SELECT = "PokerCheers";        // 卡片选择
        public const string PAUSE = "pause";                    // 暂停音效
        public const string WAVE_ALERT = "groan";               // 波次预警
        public const string HUGE_WAVE = "awooga";               // 巨大波次
        public const string BUZZER = "buzzer";                  // 无法种植植物音效
    }

    // 常用音频片段
    private AudioClip mainMenuMusic;
    /// <summary>
    /// Filled once by SetCommonAudioReferences and left null when a clip is missing, which makes
    /// the Play* helpers fall back to a lookup by key.
    /// </summary>
    private AudioClip gameplayMusic;
    private AudioClip victoryMusic;
    private AudioClip defeatMusic;
    private AudioClip choosePlantsMusic;
    private AudioClip buttonClickSound;
    private AudioClip buttonHoverSound;
    private AudioClip plantCardClickSound;
    private AudioClip cardSelectSound;
    private AudioClip pauseSound;
    private AudioClip waveAlertSound;
    private AudioClip hugeWaveSound;

    // 音效池
    private Dictionary<string, AudioClip> sfxDictionary = new Dictionary<string, AudioClip>();

    private void Awake()
    {
        // 单例模式
        if (Instance != null && Instance != this)
        {
            // Destroy only takes effect at the end of the frame, so the return is what stops a
            // duplicate from overwriting Instance and loading audio again.
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        // Runs only for the surviving instance, so clip loading and event registration happen once
        // per session.
        InitializeAudio();
    }

    /// <summary>
    /// The order matters: sources must exist before SetMusicVolume writes musicSource.volume, and
    /// clips must be loaded before SetCommonAudioReferences looks them up.
    /// </summary>
    private void InitializeAudio()
    {
        // 确保所有必要的组件都已设置
        EnsureAudioSourcesExist();

        // 初始化字典
        sfxClips = new Dictionary<string, AudioClip>();
        musicClips = new Dictionary<string, AudioClip>();
        sfxDictionary = new Dictionary<string, AudioClip>();
        
        // 加载所有资源
        LoadAllAudioResources();
        
        // 加载设置的音量
        LoadAudioSettings();
        
        // 设置默认音量
        SetMasterVolume(masterVolume);
        // These calls re-apply the current field values, so when no key was saved the inspector
        // defaults still reach the mixer and are written to PlayerPrefs.
        SetMusicVolume(musicVolume);
        SetSFXVolume(sfxVolume);
        
        // 延迟注册GameManager事件，确保GameManager已初始化
        StartCoroutine(RegisterGameManagerEvents());
    }
    
    // 确保所有必要的AudioSource组件都已创建
    private void EnsureAudioSourcesExist()
    {
        // 音乐音频源
        if (musicSource == null)
        {
            // Created sources are parented to this object, so they persist with it through
            // DontDestroyOnLoad.
            GameObject musicObj = new GameObject("MusicSource");
            musicObj.transform.SetParent(transform);
            musicSource = musicObj.AddComponent<AudioSource>();
            musicSource.playOnAwake = false;
            musicSource.loop = true;
            // In Unity, priority runs from 0 (most important) to 256, so music is the last source
            // the engine culls when voices run short.
            musicSource.priority = 0;  // 音乐优先级高，不会被中断
            
            // 可选：连接到音频混合器中的音乐组
            if (audioMixer != null)
            {
                try {
                    // Only the first matching group is used; with no mixer or no match the source
                    // outputs straight to the listener, where the mixer volume parameters have no
                    // effect on it.
                    AudioMixerGroup[] musicGroups = audioMixer.FindMatchingGroups("Master/Music");
                    if (musicGroups != null && musicGroups.Length != 0)
                    {
                        musicSource.outputAudioMixerGroup = musicGroups[0];
                    }
                } catch (System.Exception e) {
                    Debug.LogWarning("设置音乐混合器组时出错: " + e.Message);
                }
            }
            
            Debug.Log("自动创建音乐播放器");
        }
        
        // 音效音频源
        if (sfxSource == null)
        {
            GameObject sfxObj = new GameObject("SFXSource");
            sfxObj.transform.SetParent(transform);
            sfxSource = sfxObj.AddComponent<AudioSource>();
            sfxSource.playOnAwake = false;
            sfxSource.loop = false;
            sfxSource.priority = 128;  // 默认优先级
            
            // 可选：连接到音频混合器中的音效组
            if (audioMixer != null)
            {
                try {
                    AudioMixerGroup[] sfxGroups = audioMixer.FindMatchingGroups("Master/SFX");
                    if (sfxGroups != null && sfxGroups.Length != 0)
                    {
                        sfxSource.outputAudioMixerGroup = sfxGroups[0];
                    }
                } catch (System.Exception e) {
                    Debug.LogWarning("设置音效混合器组时出错: " + e.Message);
                }
            }
            
            Debug.Log("自动创建音效播放器");
        }
        
        // UI音效音频源
        if (uiSfxSource == null)
        {
            GameObject uiSfxObj = new GameObject("UISFXSource");
            uiSfxObj.transform.SetParent(transform);
            uiSfxSource = uiSfxObj.AddComponent<AudioSource>();
            uiSfxSource.playOnAwake = false;
            uiSfxSource.loop = false;
            // 64 places UI sounds between music at 0 and gameplay effects at 128.
            uiSfxSource.priority = 64;  // UI音效具有更高优先级
            
            // 复用音效混合器组
            if (audioMixer != null)
            {
                try {
                    // The UI source shares the SFX group, so the SFX mixer volume also scales UI
                    // sounds.
                    AudioMixerGroup[] uiGroups = audioMixer.FindMatchingGroups("Master/SFX");
                    if (uiGroups != null && uiGroups.Length != 0)
                    {
                        uiSfxSource.outputAudioMixerGroup = uiGroups[0];
                    }
                } catch (System.Exception e) {
                    Debug.LogWarning("设置UI音效混合器组时出错: " + e.Message);
                }
            }
            
            Debug.Log("自动创建UI音效播放器");
        }
    }
    
    // 延迟注册GameManager事件
    private System.Collections.IEnumerator RegisterGameManagerEvents()
    {
        // 等待GameManager初始化
        int maxRetries = 10;
        // The loop checks before each wait, so it waits at most 10 × 0.1 s ≈ 1 s; if GameManager
        // is still absent, no state-driven music will follow.
        int retryCount = 0;
        
        while (GameManager.Instance == null && retryCount < maxRetries)
        {
            retryCount++;
            yield return new WaitForSeconds(0.1f);
        }
        
        if (GameManager.Instance != null)
        {
            // This is removed again in OnDestroy. The handler is also called once by hand right
            // after, because a state set before subscription would otherwise never trigger music.
            GameManager.Instance.OnGameStateChanged += OnGameStateChanged;
            Debug.Log("AudioManager成功注册GameManager事件");
            
            // 手动触发一次状态处理，确保初始状态的音乐正确播放
            OnGameStateChanged(GameManager.Instance.CurrentGameState);
        }
        else
        {
            Debug.LogWarning("AudioManager无法注册GameManager事件，GameManager实例不可用");
        }
    }

    // 加载所有音频资源
    private void LoadAllAudioResources()
    {
        // Music and effects load into separate dictionaries, so a music key passed to GetSFXClip
        // (or the reverse) is not found.
        Debug.Log("开始加载音频资源...");
        
        // 加载音乐
        LoadAudioClips(MUSIC_PATH, musicClips);
        
        // 加载音效
        LoadAudioClips(SOUNDS_PATH, sfxClips);
        
        // 设置常用音频引用
        SetCommonAudioReferences();
        
        // 将加载的音效添加到SFX字典中
        foreach (var kvp in sfxClips)
        {
            if (!sfxDictionary.ContainsKey(kvp.Key))
            {
                sfxDictionary.Add(kvp.Key, kvp.Value);
            }
        }
        
        Debug.Log($"音频资源加载完成! 音乐: {musicClips.Count} 个, 音效: {sfxClips.Count} 个");
    }

    // 从指定路径加载音频剪辑
    private void LoadAudioClips(string path, Dictionary<string, AudioClip> clipDictionary)
    {
        // 加载目录中的所有AudioClip资源
        AudioClip[] clips = Resources.LoadAll<AudioClip>(path);
        
        // Resources.LoadAll returns an empty array for a missing folder, so nothing is added and
        // every later lookup only logs a warning.
        Debug.Log($"从 {path} 加载音频剪辑: {clips.Length} 个");
        
        foreach (AudioClip clip in clips)
        {
            if (clip != null)
            {
                // 使用小写名称作为字典键，以提高容错性
                string key = clip.name.ToLower();
                // The key is the lowercased name, so "Tap" and "tap" collide and the first clip in
                // LoadAll's order wins.
                if (!clipDictionary.ContainsKey(key))
                {
                    clipDictionary.Add(key, clip);
                    Debug.Log($"加载音频: {key}");
                }
                else
                {
                    Debug.LogWarning($"音频 {key} 已存在，跳过重复项");
                }
            }
        }
    }
    
    // 设置常用音频引用
    private void SetCommonAudioReferences()
    {
        // 设置背景音乐引用
        mainMenuMusic = GetMusicClip(AudioKeys.MAIN_MENU);
        // Each lookup that misses logs a warning and leaves its field null; CHOOSE_PLANTS is
        // looked up among music, so that clip must sit under the Music folder.
        gameplayMusic = GetMusicClip(AudioKeys.GAMEPLAY);
        victoryMusic = GetMusicClip(AudioKeys.VICTORY);
        defeatMusic = GetMusicClip(AudioKeys.DEFEAT);
        choosePlantsMusic = GetMusicClip(AudioKeys.CHOOSE_PLANTS);
        
        // 设置常用音效引用
        buttonClickSound = GetSFXClip(AudioKeys.BUTTON_CLICK);
        buttonHoverSound = GetSFXClip(AudioKeys.BUTTON_HOVER);
        plantCardClickSound = GetSFXClip("plantCardClickSound");
        cardSelectSound = GetSFXClip(AudioKeys.CARD_SELECT);
        pauseSound = GetSFXClip(AudioKeys.PAUSE);
        waveAlertSound = GetSFXClip(AudioKeys.WAVE_ALERT);
        hugeWaveSound = GetSFXClip(AudioKeys.HUGE_WAVE);
    }

    // 获取指定名称的音乐剪辑
    public AudioClip GetMusicClip(string musicName)
    {
        // ToLower on a null name throws NullReferenceException; an unknown name returns null after
        // a warning.
        if (musicClips.TryGetValue(musicName.ToLower(), out AudioClip clip))
        {
            return clip;
        }
        
        Debug.LogWarning($"音乐 '{musicName}' 未找到");
        return null;
    }

    // 获取指定名称的音效剪辑
    public AudioClip GetSFXClip(string sfxName)
    {
        // Same contract as GetMusicClip but over the effects dictionary: a null name throws and an
        // unknown one returns null.
        if (sfxClips.TryGetValue(sfxName.ToLower(), out AudioClip clip))
        {
            return clip;
        }
        
        Debug.LogWarning($"音效 '{sfxName}' 未找到");
        return null;
    }

    // 响应游戏状态变化
    private void OnGameStateChanged(GameManager.GameState newState)
    {
        // States with no case, and LevelSelect, leave the current music untouched.
        switch (newState)
        {
            case GameManager.GameState.MainMenu:
                PlayMusic(GetMusicClip(AudioKeys.MAIN_MENU));
                break;

            case GameManager.GameState.LevelSelect:
                break;

            // Entering Playing only resumes paused music; new battle music must come from
            // SwitchToBattleMusicByLevel or SwitchToGameplayMusic.
            case GameManager.GameState.Playing:
                // 游戏进行时的音乐应通过专门的方法由关卡配置触发；从暂停恢复时继续播放
                UnpauseMusic();
                break;

            case GameManager.GameState.Paused:
                PauseMusic();
                // The pause sound goes through PlaySFX, so it is subject to the same instance and
                // interval limits as gameplay effects.
                PlaySFX(GetSFXClip(AudioKeys.PAUSE));
                break;

            case GameManager.GameState.GameOver:
                // With loop false the source stops at the clip's end, and isPlaying becomes false,
                // so a later PlayMusic with the same clip starts it again.
                PlayMusic(GetMusicClip(AudioKeys.DEFEAT), false); // 失败音乐不循环
                break;

            case GameManager.GameState.Victory:
                PlayMusic(GetMusicClip(AudioKeys.VICTORY), true);
                break;
        }
    }

    // 播放选择植物音乐（保留方法以向后兼容）
    public void PlayChoosePlantsMusic()
    {
        if (choosePlantsMusic != null)
        {
            PlayMusic(choosePlantsMusic, true);
        }
        else
        {
            Debug.LogWarning("选卡音乐资源未找到");
            // 回退到资源名称直接查找
            PlayMusic(AudioKeys.CHOOSE_PLANTS, true);
        }
    }

    // 切换到战斗音乐 - 现在将通过关卡配置指定，此方法保留为默认行为
    public void SwitchToGameplayMusic()
    {
        if (gameplayMusic != null)
        {
            PlayMusic(gameplayMusic, true);
        }
        else
        {
            // 回退到资源名称直接查找
            PlayMusic(AudioKeys.GAMEPLAY, true);
        }
    }

    // 根据关卡配置切换到对应的战斗音乐
    public void SwitchToBattleMusicByLevel(LevelConfigSO levelConfig)
    {
        // The fallback chain is: a null config or an empty key uses GAMEPLAY, and a missing clip
        // goes to SwitchToGameplayMusic, which plays nothing if that clip is also absent.
        if (levelConfig == null)
        {
            Debug.LogWarning("无法切换战斗音乐：关卡配置为空");
            SwitchToGameplayMusic(); // 使用默认战斗音乐
            return;
        }

        string musicKey = levelConfig.battleMusicKey;

        // 如果没有指定音乐键名，使用默认值
        if (string.IsNullOrEmpty(musicKey))
        {
            Debug.LogWarning($"关卡 {levelConfig.levelIndex} 未设置战斗音乐键名，使用默认音乐");
            musicKey = AudioKeys.GAMEPLAY;
        }

        AudioClip musicClip = GetMusicClip(musicKey);
        if (musicClip != null)
        {
            Debug.Log($"切换到关卡 {levelConfig.levelIndex} 的战斗音乐: {musicKey}");
            PlayMusic(musicClip, true);
        }
        else
        {
            Debug.LogWarning($"找不到音乐: {musicKey}，使用默认战斗音乐");
            SwitchToGameplayMusic(); // 回退到默认战斗音乐
        }
    }

    // 播放音乐
    public void PlayMusic(AudioClip musicClip, bool loop = true)
    {
        // A null clip returns silently; the string overload has already warned by then.
        if (musicSource == null || musicClip == null)
            return;
        
        // 如果已经播放相同的音乐，不做任何操作
        if (musicSource.clip == musicClip && musicSource.isPlaying)
            return;
        
        // The early return above is skipped for a paused clip because isPlaying is false, so Play
        // restarts that clip from its beginning rather than resuming it.
        musicSource.clip = musicClip;
        musicSource.loop = loop;
        musicSource.Play();
    }

    // 播放指定名称的音乐
    public void PlayMusic(string musicKey, bool loop = true)
    {
        AudioClip clip = GetMusicClip(musicKey);
        if (clip != null)
        {
            PlayMusic(clip, loop);
        }
    }

    // 暂停当前音乐
    public void PauseMusic()
    {
        // Pausing keeps the playback position, and UnpauseMusic continues from that point.
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Pause();
        }
    }

    // 恢复暂停的音乐
    public void UnpauseMusic()
    {
        // Called on every entry into Playing, including when the source is stopped rather than
        // paused.
        if (musicSource != null && !musicSource.isPlaying)
        {
            musicSource.UnPause();
        }
    }

    // 停止音乐
    public void StopMusic()
    {
        if (musicSource != null)
        {
            musicSource.Stop();
        }
    }

    // 平滑过渡到新音乐
    public void CrossfadeMusic(AudioClip newMusic, float fadeDuration = 1.0f)
    {
        // Each call starts its own coroutine and temporary source; nothing cancels a fade that is
        // already running.
        StartCoroutine(CrossfadeMusicCoroutine(newMusic, fadeDuration));
    }

    // 通过音乐名称过渡到新音乐
    public void CrossfadeMusic(string musicKey, float fadeDuration = 1.0f)
    {
        AudioClip clip = GetMusicClip(musicKey);
        if (clip != null)
        {
            CrossfadeMusic(clip, fadeDuration);
        }
    }

    // 音乐过渡协程
    private System.Collections.IEnumerator CrossfadeMusicCoroutine(AudioClip newMusic, float fadeDuration)
    {
        if (musicSource == null || newMusic == null)
            yield break;
        
        // 创建临时音频源
        GameObject tempObj = new GameObject("TempMusicSource");
        // The temporary source is not parented; it starts the new clip at volume 0 with the main
        // source's loop flag and mixer group.
        AudioSource tempSource = tempObj.AddComponent<AudioSource>();
        tempSource.clip = newMusic;
        tempSource.volume = 0f;
        tempSource.loop = musicSource.loop;
        tempSource.outputAudioMixerGroup = musicSource.outputAudioMixerGroup;
        tempSource.Play();
        
        float currentTime = 0f;
        // Capturing the starting volume makes the fade-out begin from the current level, while the
        // fade-in below targets musicVolume.
        float startVolume = musicSource.volume;
        
        while (currentTime < fadeDuration)
        {
            currentTime += Time.deltaTime;
            // With fadeDuration 1 and frames of 0.25 s, t runs 0.25, 0.5, 0.75, 1; a duration of 0
            // or less skips the loop and switches at once.
            float t = currentTime / fadeDuration;
            
            musicSource.volume = startVolume * (1f - t);
            tempSource.volume = musicVolume * t;
            
            yield return null;
        }
        
        // 停止原音乐并移除临时音频源
        musicSource.Stop();
        // After the fade, the main source plays the new clip again from its start at musicVolume,
        // and the temporary source is then destroyed.
        musicSource.clip = newMusic;
        musicSource.volume = musicVolume;
        musicSource.Play();
        
        // 清理临时音频源
        Destroy(tempObj);
    }

    // 播放音效
    public void PlaySFX(AudioClip sfxClip, float volumeScale = 1f)
    {
        if (sfxSource == null || sfxClip == null)
            return;
        
        // 同一音效播放限制逻辑（已移到下面的CanPlaySound方法）
        string sfxKey = sfxClip.name;
        // Example with a limit of 3 and a 2 s clip played at 0.0, 0.1, 0.2 and 0.3 s: the first
        // three play, and the fourth is refused until the first count drops at 2.0 s.
        if (CanPlaySound(sfxKey))
        {
            // The one-shot scale is sfxVolume times volumeScale, e.g. 0.5 × 0.8 = 0.4.
            sfxSource.PlayOneShot(sfxClip, sfxVolume * volumeScale);
            UpdateSoundPool(sfxKey);
            // WaitForSeconds uses scaled time, so while Time.timeScale is 0 the count stays
            // raised.
            StartCoroutine(DecrementSoundInstanceCount(sfxKey, sfxClip.length));
        }
    }
    
    // 播放指定名称的音效
    public void PlaySFX(string sfxName, float volumeScale = 1f)
    {
        // Null or empty names return without a warning.
        if (string.IsNullOrEmpty(sfxName))
            return;
            
        AudioClip clip = GetSFXClip(sfxName);
        if (clip != null)
        {
            PlaySFX(clip, volumeScale);
        }
        else
        {
            Debug.LogWarning($"音效 '{sfxName}' 未找到");
        }
    }
    
    // 检查是否可以播放某个音效
    private bool CanPlaySound(string soundKey)
    {
        // 获取或创建音效池信息
        if (!soundPoolDictionary.TryGetValue(soundKey, out SoundPoolInfo poolInfo))
        {
            // A name seen for the first time gets an empty record and skips the count and interval
            // checks.
            poolInfo = new SoundPoolInfo();
            soundPoolDictionary[soundKey] = poolInfo;
            return true; // 第一次播放始终允许
        }
        
        // 检查当前播放实例是否已达上限
        if (poolInfo.playingInstances >= maxSameSoundInstances)
        {
            return false; // 已达到最大同时播放数，不允许再播放
        }
        
        // 检查播放间隔
        if (Time.time - poolInfo.lastPlayTime < minSoundInterval)
        {
            return false; // 未达到最小间隔，不允许播放
        }
        
        return true;
    }
    
    // 更新音效池信息
    private void UpdateSoundPool(string soundKey)
    {
        if (!soundPoolDictionary.TryGetValue(soundKey, out SoundPoolInfo poolInfo))
        {
            // Creating the record here keeps the count correct even when CanPlaySound was not
            // called first.
            poolInfo = new SoundPoolInfo();
            soundPoolDictionary[soundKey] = poolInfo;
        }
        
        poolInfo.playingInstances++;
        poolInfo.lastPlayTime = Time.time;
    }
    
    // 音效播放完成后减少实例计数
    private System.Collections.IEnumerator DecrementSoundInstanceCount(string soundKey, float clipLength)
    {
        yield return new WaitForSeconds(clipLength);
        
        if (soundPoolDictionary.TryGetValue(soundKey, out SoundPoolInfo poolInfo))
        {
            // This guard keeps the count from going below zero.
            if (poolInfo.playingInstances > 0)
            {
                poolInfo.playingInstances--;
            }
        }
    }
    
    // 音效池信息类
    private class SoundPoolInfo
    {
        /// <summary>
        /// SoundPoolInfo is a class, so the record taken from TryGetValue is the stored object
        /// itself, and changing its fields updates the dictionary without reassigning it.
        /// </summary>
        public int playingInstances = 0;
        public float lastPlayTime = 0f;
    }

    // 播放UI音效
    public void PlayUISFX(AudioClip sfxClip)
    {
        if (uiSfxSource == null || sfxClip == null)
            return;
        
        // UI one-shots take sfxVolume without a volumeScale and bypass the pool, so rapid clicks
        // all play.
        uiSfxSource.PlayOneShot(sfxClip, sfxVolume);
    }
    
    // 播放指定名称的UI音效
    public void PlayUISFX(string sfxName)
    {
        if (string.IsNullOrEmpty(sfxName))
            return;
            
        AudioClip clip = GetSFXClip(sfxName);
        if (clip != null)
        {
            PlayUISFX(clip);
        }
        else
        {
            Debug.LogWarning($"UI音效 '{sfxName}' 未找到");
        }
    }

    // 播放随机音高的音效
    public void PlayRandomPitchSFX(AudioClip sfxClip, float minPitch = 0.9f, float maxPitch = 1.1f, float volumeScale = 1f)
    {
        if (sfxSource == null || sfxClip == null)
            return;
        
        // 同一音效播放限制逻辑
        string sfxKey = sfxClip.name;
        if (CanPlaySound(sfxKey))
        {
            // The pitch is set on the shared sfxSource, so it also bends other one-shots currently
            // on it. Random.Range gives a float in [minPitch, maxPitch], e.g. 0.9–1.1.
            sfxSource.pitch = Random.Range(minPitch, maxPitch);
            sfxSource.PlayOneShot(sfxClip, sfxVolume * volumeScale);
            UpdateSoundPool(sfxKey);
            StartCoroutine(DecrementSoundInstanceCount(sfxKey, sfxClip.length));
            // Overlapping calls each schedule a reset, so an earlier reset can return the pitch to
            // default while a later clip is still playing.
            StartCoroutine(ResetPitch(sfxClip.length));
        }
    }
    
    // 播放随机音高的音效（指定名称）
    public void PlayRandomPitchSFX(string sfxName, float minPitch = 0.9f, float maxPitch = 1.1f, float volumeScale = 1f)
    {
        // Unknown names only produce GetSFXClip's warning; there is no second message here.
        AudioClip clip = GetSFXClip(sfxName);
        if (clip != null)
        {
            PlayRandomPitchSFX(clip, minPitch, maxPitch, volumeScale);
        }
    }

    // 确保指定音效的音效池信息存在
    public void SetSoundParameters(string soundKey, int maxInstances, float minInterval)
    {
        // 获取或创建音效池信息
        if (!soundPoolDictionary.TryGetValue(soundKey, out SoundPoolInfo poolInfo))
        {
            // A record created here has lastPlayTime 0 and count 0, so that key's first play goes
            // through the interval and count checks instead of the first-play shortcut.
            poolInfo = new SoundPoolInfo();
            soundPoolDictionary[soundKey] = poolInfo;
        }
    }

    // 恢复音调的协程
    private System.Collections.IEnumerator ResetPitch(float delay)
    {
        // The source's pitch also bends one-shots still playing on it, so it is restored only once
        // the clip has played out.
        yield return new WaitForSeconds(delay);
        // defaultPitch stays at 1, the AudioSource default.
        sfxSource.pitch = defaultPitch;
    }

    // 设置总音量
    public void SetMasterVolume(float volume)
    {
        // The stored value is clamped, but the decibel value is computed from the argument: 1
        // gives 0 dB, 0.5 gives 20·log10(0.5) ≈ −6 dB, and 0.001 or less gives −80 dB.
        masterVolume = Mathf.Clamp01(volume);
        
        if (audioMixer != null)
        {
            // 混音器期望的是分贝值（使用-80到0的范围）
            float db = volume > 0.001f ? 20f * Mathf.Log10(volume) : -80f;
            audioMixer.SetFloat(MASTER_VOLUME, db);
        }
        
        // PlayerPrefs keeps this in memory and writes it to disk on PlayerPrefs.Save or on a
        // normal application quit.
        PlayerPrefs.SetFloat(MASTER_VOLUME, masterVolume);
    }

    // 设置音乐音量
    public void SetMusicVolume(float volume)
    {
        musicVolume = Mathf.Clamp01(volume);
        
        if (audioMixer != null)
        {
            float db = volume > 0.001f ? 20f * Mathf.Log10(volume) : -80f;
            audioMixer.SetFloat(MUSIC_VOLUME, db);
        }
        
        // 如果音频源存在，直接更新
        if (musicSource != null)
        {
            // The source volume is also set directly; CrossfadeMusicCoroutine fades in toward this
            // same musicVolume.
            musicSource.volume = musicVolume;
        }
        
        PlayerPrefs.SetFloat(MUSIC_VOLUME, musicVolume);
    }

    // 设置音效音量
    public void SetSFXVolume(float volume)
    {
        // sfxSource.volume is not changed here; sfxVolume takes effect as the one-shot scale in
        // PlaySFX and PlayUISFX.
        sfxVolume = Mathf.Clamp01(volume);
        
        if (audioMixer != null)
        {
            float db = volume > 0.001f ? 20f * Mathf.Log10(volume) : -80f;
            audioMixer.SetFloat(SFX_VOLUME, db);
        }
        
        PlayerPrefs.SetFloat(SFX_VOLUME, sfxVolume);
    }

    // 加载保存的音量设置
    private void LoadAudioSettings()
    {
        // Keys that were never saved leave the inspector values in place.
        if (PlayerPrefs.HasKey(MASTER_VOLUME))
        {
            SetMasterVolume(PlayerPrefs.GetFloat(MASTER_VOLUME));
        }
        
        if (PlayerPrefs.HasKey(MUSIC_VOLUME))
        {
            SetMusicVolume(PlayerPrefs.GetFloat(MUSIC_VOLUME));
        }
        
        if (PlayerPrefs.HasKey(SFX_VOLUME))
        {
            SetSFXVolume(PlayerPrefs.GetFloat(SFX_VOLUME));
        }
    }

    #region 预设音效控制方法

    // 播放按钮点击音效
    public void PlayButtonClickSound()
    {
        // The fallback looks up the same key again, so a missing clip only adds another warning.
        if (buttonClickSound != null)
        {
            PlayUISFX(buttonClickSound);
        }
        else
        {
            PlayUISFX(AudioKeys.BUTTON_CLICK);
        }
    }

    // 播放按钮悬停音效
    public void PlayButtonHoverSound()
    {
        if (buttonHoverSound != null)
        {
            PlayUISFX(buttonHoverSound);
        }
        else
        {
            PlayUISFX(AudioKeys.BUTTON_HOVER);
        }
    }

    // 播放植物卡片点击音效
    public void PlayPlantCardClickSound(bool inSelectionMode = false)
    {
        // Both branches go through the pooled PlaySFX on sfxSource rather than the UI source, and
        // "seedlift" is looked up again on each call.
        if (inSelectionMode)
        {
            PlaySFX(AudioKeys.BUTTON_CLICK);
        }
        else
        {
            PlaySFX("seedlift");
        }
    }

    // 播放卡片选择音效
    public void PlayCardSelectSound()
    {
        // Same cached-then-by-name pattern as the button sounds, played on the unlimited UI
        // source.
        if (cardSelectSound != null)
        {
            PlayUISFX(cardSelectSound);
        }
        else
        {
            PlayUISFX(AudioKeys.CARD_SELECT);
        }
    }

    // 无法种植时的音效播放方法
    public void PlayDisabledSound()
    {
        // 播放无法选择植物时的音效
        PlayUISFX(AudioKeys.BUZZER);
    }

    #endregion

    // 销毁时取消订阅
    private void OnDestroy()
    {
        // Duplicates destroyed in Awake also reach this, but they never subscribed, and removing a
        // handler that was never added has no effect.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnGameStateChanged -= OnGameStateChanged;
        }
    }
}
