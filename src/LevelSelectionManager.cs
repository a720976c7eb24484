/*
 * Builds one level button per LevelConfigSO asset found under the Resources config folder, ordered
 * by levelIndex. Each button is placed at a fixed offset, labelled and styled from its config, and
 * enabled only if the level is unlocked. RefreshLevelButtons runs on Start and may be called again
 * later, because it first destroys the buttons from the previous run. A click plays the click
 * sound, asks LevelManager to load the level and starts the game through GameManager only if that
 * load succeeds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 关卡选择管理器 - 按关卡配置生成关卡按钮，并根据解锁进度设置按钮状态
/// </summary>
public class LevelSelectionManager : MonoBehaviour
{
    [Header("关卡按钮设置")]
    [SerializeField] private Transform buttonContainer;
    [SerializeField] private GameObject levelButtonPrefab;
    /// <summary>
    /// Button i is placed at buttonSpacing * i, where i is its position after sorting, not its
    /// level number; the third button sits at (360, 0), even if the level numbers have gaps.
    /// </summary>
    [SerializeField] private Vector2 buttonSpacing = new Vector2(180f, 0f);
    
    // 关卡配置路径
    private const string levelResourcePath = "config/Level";
    
    // 关卡按钮预制体的默认加载路径
    private const string levelButtonPrefabPath = "Prefabs/UI/LevelButton";
    
    // 当前生成的关卡按钮
    private List<GameObject> levelButtons = new List<GameObject>();
    
    private void Start()
    {
        RefreshLevelButtons();
    }
    
    /// <summary>
    /// 刷新关卡按钮：每个关卡配置一个按钮，按关卡序号排列
    /// </summary>
    public void RefreshLevelButtons()
    {
        // 清除旧按钮
        foreach (GameObject oldButton in levelButtons)
        {
            // Entries that were already destroyed elsewhere compare equal to null in Unity and are
            // skipped.
            if (oldButton != null)
            {
                Destroy(oldButton);
            }
        }
        // The list is emptied before the early returns below, so a failed refresh leaves no stale
        // references.
        levelButtons.Clear();
        
        if (levelButtonPrefab == null)
        {
            // A prefab assigned in the Inspector takes precedence; the loaded fallback is stored
            // in the field, so later refreshes skip the load.
            levelButtonPrefab = Resources.Load<GameObject>(levelButtonPrefabPath);
        }
        
        if (levelButtonPrefab == null || buttonContainer == null)
        {
            Debug.LogError("关卡按钮预制体或按钮容器未设置，无法生成关卡按钮");
            return;
        }
        
        LevelConfigSO[] levels = Resources.LoadAll<LevelConfigSO>(levelResourcePath);
        if (levels == null || levels.Length == 0)
        {
            Debug.LogWarning($"未在 Resources/{levelResourcePath} 找到任何关卡配置");
            return;
        }
        
        // 按关卡序号排序
        System.Array.Sort(levels, (a, b) => a.levelIndex.CompareTo(b.levelIndex));
        
        for (int i = 0; i < levels.Length; i++)
        {
            LevelConfigSO level = levels[i];
            int levelIndex = level.levelIndex;
            
            GameObject buttonObj = Instantiate(levelButtonPrefab, buttonContainer);
            buttonObj.name = "LevelButton_" + levelIndex;
            levelButtons.Add(buttonObj);
            
            RectTransform rect = buttonObj.GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.anchoredPosition = buttonSpacing * i;
            }
            
            // 按钮文字：优先使用自定义文字，否则显示关卡名称（面板可能处于隐藏状态，按名称查找子物体）
            Transform labelTransform = buttonObj.transform.Find("Text");
            TextMeshProUGUI buttonLabel = labelTransform != null ? labelTransform.GetComponent<TextMeshProUGUI>() : null;
            if (buttonLabel != null)
            {
                // An empty or null buttonText falls back to levelName.
                buttonLabel.text = string.IsNullOrEmpty(level.buttonText) ? level.levelName : level.buttonText;
                buttonLabel.color = level.buttonTextColor;
            }
            
            // 自定义按钮精灵图
            Image buttonImage = buttonObj.GetComponent<Image>();
            // The prefab's own sprite is kept when the config gives none.
            if (buttonImage != null && level.buttonSprite != null)
            {
                buttonImage.sprite = level.buttonSprite;
            }
            
            Button button = buttonObj.GetComponent<Button>();
            if (button == null)
            {
                Debug.LogError("关卡按钮预制体上没有Button组件");
                // The button still shows its label but cannot be clicked, and it is still counted
                // in the final log.
                continue;
            }
            
            // 第一关始终解锁，其余关卡读取解锁进度
            bool unlocked = levelIndex == 1 || PlayerPrefs.GetInt("Level_Unlocked_" + levelIndex, 0) == 1;
            // Level 1 is always playable. Level 3, for example, is enabled only when the
            // PlayerPrefs key Level_Unlocked_3 holds exactly 1; a missing key reads as 0 and keeps
            // it locked.
            button.interactable = unlocked;
            // The listener goes on a fresh instance, so repeated refreshes do not stack handlers.
            button.onClick.AddListener(() => OnLevelButtonClicked(levelIndex));
        }
        
        Debug.Log($"已刷新关卡按钮，共 {levels.Length} 个关卡");
    }
    
    // 点击关卡按钮：加载并开始该关卡
    private void OnLevelButtonClicked(int levelIndex)
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayButtonClickSound();
        }
        
        // The click sound has already played even if the level cannot start.
        if (LevelManager.Instance == null || GameManager.Instance == null)
        {
            Debug.LogError("LevelManager或GameManager实例不存在，无法开始关卡");
            return;
        }
        
        if (!LevelManager.Instance.LoadLevel(levelIndex))
        {
            Debug.LogError($"加载关卡 {levelIndex} 失败");
            return;
        }
        
        Debug.Log($"开始关卡 {levelIndex}");
        // Reached only when LoadLevel returned true.
        GameManager.Instance.StartGame(levelIndex);
    }
}
