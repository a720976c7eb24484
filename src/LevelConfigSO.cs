/*
 * Holds one level's settings as an asset made from the editor's Create menu: identity, night mode,
 * button look, music keys, weighted zombie types, boss waves, dialogue lines, a per-wave size
 * curve and spawn pacing. The nested serializable classes let their lists be edited in the
 * inspector. Validate checks counts, zombie entries, boss entries, the music key and the dialogue
 * flag in that order, returning false at the first hard error and only logging warnings for softer
 * problems.
 */
using UnityEngine;
using System.Collections.Generic;

// 关卡配置ScriptableObject
[CreateAssetMenu(fileName = "LevelConfig", menuName = "Plants vs Zombies/Level Config")]
public class LevelConfigSO : ScriptableObject
{
    [Header("基本设置")]
    public int levelIndex = 1;
    public string levelName;
    
    [Header("地图设置")]
    [Tooltip("是否为夜晚模式")]
    public bool isNightMode = false;
    
    [Header("按钮显示设置")]
    [Tooltip("按钮上显示的自定义文字，留空则显示关卡名称")]
    public string buttonText;
    
    [Tooltip("按钮文字颜色")]
    public Color buttonTextColor = Color.white;
    
    [Tooltip("按钮上使用的自定义精灵图")]
    public Sprite buttonSprite;
    
    [Header("音乐设置")]
    [Tooltip("关卡战斗音乐的键名，对应AudioManager中的音乐键值")]
    public string battleMusicKey = "gameplay";
    
    [Tooltip("Boss出现时播放的音乐键名")]
    public string bossBattleMusicKey = "boss_battle";
    
    [Header("僵尸设置")]
    public int totalZombies = 1000;
    public int totalWaves = 4;
    
    [System.Serializable]
    public class ZombieSpawnInfo
    {
        public string zombieKey;       // 僵尸预制体在SpawnManager中的键名
        public float spawnWeight;      // 生成权重，决定该类型僵尸在总僵尸中的比例
    }
    
    [Header("僵尸生成配置")]
    public List<ZombieSpawnInfo> zombies = new List<ZombieSpawnInfo>();
    
    [Header("Boss配置")]
    [Tooltip("是否包含Boss僵尸")]
    public bool hasBossWave = false;
    
    [System.Serializable]
    public class BossWaveInfo
    {
        public string bossZombieKey;      // Boss僵尸预制体在SpawnManager中的键名
        /// <summary>
        /// Validate requires a value from 1 to totalWaves inclusive, so waves here count from 1.
        /// </summary>
        public int appearWave;           // 出现的波次
        
        [Tooltip("是否在Boss出现时暂停普通僵尸生成")]
        public bool pauseNormalZombies = true;
        
        /// <summary>
        /// Validate accepts -1 and any lower value, and only warns for values above 5.
        /// </summary>
        [Tooltip("Boss出现的行数，-1表示随机行")]
        public int spawnRow = -1;
    }
    
    public List<BossWaveInfo> bossWaves = new List<BossWaveInfo>();
    
    [Header("对话设置")]
    public bool hasDialogue = false;
    
    [System.Serializable]
    public class DialogueData
    {
        public string speakerName;       // 说话人名字
        public Sprite avatarSprite;      // 说话人头像
        public string content;           // 对话内容
        public string voiceKey;          // 语音键值（可选）
        public float displayTime = 3f;   // 显示时间
    }
    
    public List<DialogueData> dialogues = new List<DialogueData>();
    
    /// <summary>
    /// The default curve eases from 0.1 at progress 0 to 0.6 at progress 1.
    /// </summary>
    [Header("僵尸数量增长曲线")]
    [Tooltip("控制每波僵尸数量的增长曲线，X轴为波次进度(0-1)，Y轴为该波分配的僵尸比例")]
    public AnimationCurve zombieIncreaseCurve = AnimationCurve.EaseInOut(0, 0.1f, 1, 0.6f);
    
    [Header("高级设置")]
    [Tooltip("波次之间的等待时间（秒）")]
    public float wavePauseTime = 10f;
    
    [Tooltip("僵尸生成间隔范围（秒）")]
    public Vector2 zombieSpawnInterval = new Vector2(1.5f, 0.5f); // x=最大间隔，y=最小间隔
    
    /// <summary>
    /// The Range attribute bounds only the inspector slider; Validate does not check this field.
    /// </summary>
    [Tooltip("僵尸生成速度倍数，值越大僵尸出现越快")]
    [Range(0.5f, 3f)]
    public float zombieSpawnSpeedMultiplier = 1f;
    
    [Header("解锁奖励")]
    [Tooltip("完成此关卡后解锁的植物ID，留空则不解锁植物")]
    public string unlockedPlantId;
    
    // 验证配置是否有效
    public bool Validate()
    {
        // 检查基本参数
        if (totalZombies <= 0)
        {
            // Checks return at the first error, so at most one error is logged per call, though
            // several warnings may be.
            Debug.LogError($"关卡 {levelIndex} 配置错误: 僵尸总数必须大于0");
            return false;
        }
        
        if (totalWaves <= 0)
        {
            Debug.LogError($"关卡 {levelIndex} 配置错误: 波次数必须大于0");
            return false;
        }
        
        // 检查僵尸列表
        if (zombies == null || zombies.Count == 0)
        {
            Debug.LogError($"关卡 {levelIndex} 配置错误: 没有配置僵尸");
            return false;
        }
        
        // 检查各僵尸权重
        float totalWeight = 0;
        // A null or empty key fails at once; zero or negative weights only warn but are still
        // added, so a negative weight lowers the total checked below.
        foreach (var zombie in zombies)
        {
            if (string.IsNullOrEmpty(zombie.zombieKey))
            {
                Debug.LogError($"关卡 {levelIndex} 配置错误: 存在未命名的僵尸");
                return false;
            }
            
            if (zombie.spawnWeight <= 0)
            {
                Debug.LogWarning($"关卡 {levelIndex} 配置警告: 僵尸 {zombie.zombieKey} 权重为0或负值，不会被生成");
            }
            
            totalWeight += zombie.spawnWeight;
        }
        
        // For example, weights 2 and -2 sum to 0 and fail here even though one entry is positive.
        if (totalWeight <= 0)
        {
            Debug.LogError($"关卡 {levelIndex} 配置错误: 所有僵尸权重之和必须大于0");
            return false;
        }
        
        // 检查Boss配置
        if (hasBossWave)
        {
            // Only a warning: hasBossWave with an empty boss list still passes.
            if (bossWaves == null || bossWaves.Count == 0)
            {
                Debug.LogWarning($"关卡 {levelIndex} 配置警告: 启用了Boss波次但未配置任何Boss信息");
            }
        }
        
        // 检查Boss配置
        if (bossWaves != null)
        {
            // Boss entries are checked whenever the list is non-null, even when hasBossWave is
            // false; with totalWaves 4, appearWave 0 or 5 fails while 1 to 4 pass.
            foreach (var boss in bossWaves)
            {
                if (string.IsNullOrEmpty(boss.bossZombieKey))
                {
                    Debug.LogError($"关卡 {levelIndex} 配置错误: Boss僵尸标识符不能为空");
                    return false;
                }
                
                if (boss.appearWave <= 0 || boss.appearWave > totalWaves)
                {
                    Debug.LogError($"关卡 {levelIndex} 配置错误: Boss出现波次设置错误，必须在1到{totalWaves}之间");
                    return false;
                }
                
                if (boss.spawnRow > 5)
                {
                    Debug.LogWarning($"关卡 {levelIndex} 配置警告: Boss出现行数{boss.spawnRow}超出正常范围");
                }
            }
        }
        
        // 检查音乐设置
        if (string.IsNullOrEmpty(battleMusicKey))
        {
            Debug.LogWarning($"关卡 {levelIndex} 配置警告: 未设置战斗音乐键名，将使用默认音乐");
            // The default is written back into the field, so calling Validate changes the
            // configuration as well as checking it.
            battleMusicKey = "gameplay"; // 设置默认值
        }
        
        // 检查对话设置
        if (hasDialogue && (dialogues == null || dialogues.Count == 0))
        {
            // Only a warning; a dialogue flag with no lines still passes.
            Debug.LogWarning($"关卡 {levelIndex} 配置警告: 启用了对话功能但未配置任何对话内容");
        }
        
        // Reaching here means no hard error was found, though warnings may have been logged.
        return true;
    }
}
