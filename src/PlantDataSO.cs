/*
 * Holds one plant's editor-authored data as an asset, and reads or writes its unlock flag through
 * the PlayerPrefs key "Plant_Unlocked_" + plantId. The in-memory unlocked field and the saved key
 * are combined with OR, so either one marks the plant as unlocked. The asset menu entry creates
 * new instances, and OnValidate keeps the numeric fields within floors.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Plant", menuName = "PVZ/Plant Data")]
public class PlantDataSO : ScriptableObject
{
    [Header("基本信息")]
    public string plantId;            // 植物唯一ID
    public string plantName;          // 植物名称
    [TextArea(3, 5)]
    public string description;        // 植物描述
    
    [Header("预制体")]
    public GameObject prefab;         // 正式植物预制体
    public GameObject dragPrefab;     // 拖动时显示的预制体
    
    /// <summary>
    /// Acts as the fallback when PlayerPrefs has no saved key for this plantId.
    /// </summary>
    public bool unlocked = false;     // 是否已解锁
    
    [Header("描述")]
    public Sprite icon;               // 图标
    /// <summary>
    /// PlantManager sorts the loaded assets by this value in ascending order.
    /// </summary>
    public int sortingOrder = 0; // 排序值，数字越小越靠前

    // 确定是否应该在卡片选择区域显示这个植物
    public bool ShouldShowInCardSelection()
    {
        // 检查内存中的状态
        bool isUnlocked = unlocked;
        
        // 始终检查PlayerPrefs中的状态（作为后备机制）
        bool playerPrefsUnlocked = PlayerPrefs.GetInt("Plant_Unlocked_" + plantId, 0) == 1;
        
        // 只要在任一状态下解锁，就应该显示
        return isUnlocked || playerPrefsUnlocked;
    }
    
    // 获取加载的真实解锁状态
    public bool GetRealUnlockState()
    {
        // 首先检查内存中的状态
        bool isUnlocked = unlocked;
        
        // 如果内存状态为否，检查PlayerPrefs
        if (!isUnlocked)
        {
            // The saved key is read only when the field is false, so the result equals
            // ShouldShowInCardSelection.
            int savedState = PlayerPrefs.GetInt("Plant_Unlocked_" + plantId, 0);
            isUnlocked = (savedState == 1);
        }
        
        return isUnlocked;
    }
    
    // 标记为永久解锁
    public void MarkAsPermanentlyUnlocked()
    {
        // 设置唯一标识符
        PlayerPrefs.SetInt("Plant_Unlocked_" + plantId, 1);
        // The unlocked field is left unchanged. The unlock takes effect through the saved key on
        // the next read.
        PlayerPrefs.Save();
        Debug.Log($"植物 {plantName} (ID: {plantId}) 已被标记为永久解锁");
    }
    
    // 确保数值在合理范围内
    private void OnValidate()
    {
        // 确保plantId非空
        if (string.IsNullOrEmpty(plantId))
        {
            // 如果ID为空，根据名称生成一个
            plantId = this.name.ToLower().Replace(" ", "_");
        }
        
        // OnValidate runs in the editor when the asset changes. An empty plantId is first filled
        // from the asset name, so "Snow Pea" becomes "snow_pea". The floors follow.
        sunCost = Mathf.Max(0, sunCost);
        cooldown = Mathf.Max(0f, cooldown);
        hitPoints = Mathf.Max(1, hitPoints);
        damage = Mathf.Max(0, damage);
        // A floor of 0.1 rather than 0 keeps attackSpeed positive.
        attackSpeed = Mathf.Max(0.1f, attackSpeed);
        range = Mathf.Max(0f, range);
    }

    [Header("属性")]
    public int sunCost = 50;        // 阳光成本
    public float cooldown = 7.5f;   // 冷却时间
    
    [Header("高级设置")]
    public int hitPoints = 100;     // 生命值
    public int damage = 10;         // 伤害
    public float attackSpeed = 1f;  // 攻击速度
    public float range = 5f;        // 攻击范围
}
