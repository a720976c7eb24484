using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;

/// <summary>
/// 对话管理器，负责在主界面显示关卡对话
/// </summary>
public class DialogueManager : MonoBehaviour
{
    [Header("对话UI组件")]
    [SerializeField] private GameObject dialoguePanel; // 对话面板
    [SerializeField] private TextMeshProUGUI speakerNameText; // 说话人名称文本
    [SerializeField] private TextMeshProUGUI dialogueText; // 对话内容文本
    [SerializeField] private Image avatarImage; // 头像图像
    [SerializeField] private Button continueButton; // 继续按钮
    /// <summary>
    /// Only its alpha is animated; its RGB stays as set in the Inspector whenever the panel fades
    /// in.
    /// </summary>
    [SerializeField] private Image dialogueBox; // 对话框图像
    
    [Header("打字机效果设置")]
    [SerializeField] private float typingSpeed = 0.05f; // 打字机效果速度
    /// <summary>
    /// Replaces typingSpeed after one of the seven listed punctuation marks, unless that mark is
    /// the last character of the line.
    /// </summary>
    [SerializeField] private float punctuationPause = 0.2f; // 标点符号停顿时间
    
    // 单例模式
    public static DialogueManager Instance { get; private set; }
    
    // 当前对话数据
    private List<LevelConfigSO.DialogueData> currentDialogues;
    /// <summary>
    /// Index into currentDialogues of the line on screen; ContinueDialogue increments it and ends
    /// the dialogue once it reaches Count.
    /// </summary>
    private int currentDialogueIndex = 0;
    /// <summary>
    /// Set when TypeDialogue starts; cleared when it finishes or by CompleteTyping and
    /// StopTypeEffect. ContinueDialogue uses it to choose between finishing the text and advancing,
    /// and AutoAdvanceDialogue waits on it.
    /// </summary>
    private bool isTyping = false; // 是否正在打字机效果中
    private bool isDialogueActive = false; // 是否有活跃的对话
    /// <summary>
    /// Kept so a new line, a click or EndDialogue can stop the running typewriter before it writes
    /// more characters into dialogueText.
    /// </summary>
    private Coroutine typeCoroutine; // 打字机协程引用
    /// <summary>
    /// StartDialogue, DisplayDialogue, ContinueDialogue and EndDialogue stop this timer, so a stale
    /// countdown cannot advance a line it was not started for.
    /// </summary>
    private Coroutine autoAdvanceCoroutine; // 自动推进协程引用
    
    // 资源管理器引用
    private ResourceManager resourceManager;
    private AudioManager audioManager;
    
    /// <summary>
    /// The first instance becomes Instance; a later one destroys its GameObject and returns before
    /// binding the button, so only the first instance handles continue clicks.
    /// </summary>
    private void Awake()
    {
        // 设置单例
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // 自动查找UI组件
        InitializeComponents();
    }
    
    /// <summary>
    /// Subscribing here depends on GameManager.Instance having been set in GameManager's own Awake.
    /// If it is missing, no level opens a dialogue by itself; only StartDialogue or
    /// StartDialogueManually can.
    /// </summary>
    private void Start()
    {
        // 获取资源管理器引用
        resourceManager = ResourceManager.Instance;
        audioManager = AudioManager.Instance;
        
        // 隐藏对话面板
        HideDialoguePanel();
        
        // 监听关卡开始事件
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnLevelStart += OnLevelStart;
        }
        else
        {
            Debug.LogError("DialogueManager无法找到GameManager实例！");
        }
    }
    
    /// <summary>
    /// 初始化UI组件
    /// </summary>
    private void InitializeComponents()
    {
        // 检查必需的UI组件
        if (dialoguePanel == null) 
        { 
            Debug.LogError("DialogueManager未分配对话面板！"); 
        }
        if (dialogueText == null || speakerNameText == null || avatarImage == null) 
        { 
            Debug.LogError("DialogueManager未分配所有必要的UI组件！"); 
        }
        
        // 绑定继续按钮的点击事件
        if (continueButton != null)
        {
            // A click during typing finishes the text; a click after typing goes to the next line.
            continueButton.onClick.AddListener(ContinueDialogue);
        }
        else
        {
            Debug.LogWarning("DialogueManager未分配继续按钮！");
        }
    }
    
    /// <summary>
    /// 关卡开始时的处理
    /// </summary>
    /// <param name="levelIndex">关卡索引</param>
    private void OnLevelStart(int levelIndex)
    {
        // 获取当前关卡配置
        LevelConfigSO levelConfig = GetCurrentLevelConfig();
        // GetCurrentLevelConfig reads GameManager.CurrentLevelIndex rather than levelIndex.
        // GameManager.StartGame sets that index before raising the event, so both name the same
        // level.
        if (levelConfig == null)
        {
            Debug.LogWarning($"DialogueManager无法获取关卡{levelIndex}的配置！");
            return;
        }
        
        // 如果关卡有对话，延迟一帧开始对话，确保UI已初始化
        if (levelConfig.hasDialogue && levelConfig.dialogues != null && levelConfig.dialogues.Count > 0)
        {
            // All three checks must pass; a config with hasDialogue false is skipped even if its
            // list has entries.
            StartCoroutine(StartDialogueNextFrame(levelConfig.dialogues));
        }
    }
    
    /// <summary>
    /// 延迟一帧开始对话，确保UI已初始化
    /// </summary>
    private IEnumerator StartDialogueNextFrame(List<LevelConfigSO.DialogueData> dialogues)
    {
        // The event is raised inside GameManager.StartGame before it switches to Playing; waiting
        // one frame lets that call finish first.
        yield return null; // 等待一帧
        StartDialogue(dialogues);
    }
    
    /// <summary>
    /// 开始对话
    /// </summary>
    /// <param name="dialogues">对话数据列表</param>
    public void StartDialogue(List<LevelConfigSO.DialogueData> dialogues)
    {
        // Null or empty input leaves any dialogue already on screen untouched.
        if (dialogues == null || dialogues.Count == 0) 
        { 
            Debug.LogWarning("尝试开始空对话！"); 
            return;
        }
        
        // The caller's list is held by reference, and each line is read from it as the dialogue
        // advances.
        currentDialogues = dialogues;
        currentDialogueIndex = 0;
        // 停止上一段对话遗留的自动推进协程，以免它推进新对话
        if (autoAdvanceCoroutine != null)
        {
            StopCoroutine(autoAdvanceCoroutine);
            autoAdvanceCoroutine = null;
        }
        isDialogueActive = true;
        
        // 使用绚丽的动画效果显示对话面板
        ShowDialoguePanel();
        
        // 显示第一个对话
        DisplayDialogue(currentDialogues[currentDialogueIndex]);
    }
    
    /// <summary>
    /// 显示对话
    /// </summary>
    private void DisplayDialogue(LevelConfigSO.DialogueData dialogue)
    {
        // 停止打字机效果协程（如果正在进行）
        StopTypeEffect();
        
        // 更新说话人名称
        if (speakerNameText != null)
        {
            speakerNameText.text = dialogue.speakerName;
        }
        
        // 更新头像
        if (avatarImage != null)
        {
            // A line without a sprite hides the avatar instead of leaving the previous speaker's
            // picture.
            if (dialogue.avatarSprite != null)
            {
                avatarImage.sprite = dialogue.avatarSprite;
                avatarImage.gameObject.SetActive(true);
            }
            else
            {
                avatarImage.gameObject.SetActive(false);
            }
        }
        
        // 播放语音提示音
        if (!string.IsNullOrEmpty(dialogue.voiceKey) && audioManager != null)
        {
            // voiceKey is passed to AudioManager as a sound-effect key at full volume.
            audioManager.PlaySFX(dialogue.voiceKey, 1f);
        }
        
        // 启动打字机协程
        typeCoroutine = StartCoroutine(TypeDialogue(dialogue.content));
        
        // 显示继续按钮（如果有自动显示时间，则自动推进）
        if (dialogue.displayTime > 0)
        {
            // 停止之前的自动推进协程
            if (autoAdvanceCoroutine != null)
            {
                StopCoroutine(autoAdvanceCoroutine);
            }
            // 在指定时间后自动进入下一个对话
            autoAdvanceCoroutine = StartCoroutine(AutoAdvanceDialogue(dialogue.displayTime));
        }
        else if (continueButton != null)
        {
            // This shows again the button TypeDialogue just hid, so it can be clicked while typing
            // and the click completes the text. For timed lines the button stays hidden the whole
            // time.
            continueButton.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// 打字机效果 - 带音效
    /// </summary>
    private IEnumerator TypeDialogue(string text)
    {
        dialogueText.text = "";
        isTyping = true;
        
        if (continueButton != null)
        {
            continueButton.gameObject.SetActive(false);
        }
        
        // 逐字显示
        for (int i = 0; i < text.Length; i++)
        {
            dialogueText.text += text[i];
            
            // 每个字母或数字播放一次打字音效
            if (audioManager != null && char.IsLetterOrDigit(text[i]))
            {
                // Only letters and digits click; spaces and punctuation type silently. CJK
                // characters count as letters for char.IsLetterOrDigit, so they click too.
                audioManager.PlaySFX("tap2", 0.5f);
            }
            
            float delay = typingSpeed;
            
            // 标点符号停顿更长
            if (i < text.Length - 1)
            {
                // Example: "Go. Now" has seven characters; the '.' at index 1 waits 0.2s and the
                // other six wait 0.05s, 0.5s in total. A final '!' waits only typingSpeed, because
                // the last index is excluded.
                if (text[i] == '.' || text[i] == '!' || text[i] == '?' || 
                    text[i] == '，' || text[i] == '。' || text[i] == '！' || text[i] == '？')
                {
                    delay = punctuationPause;
                }
            }
            
            yield return new WaitForSeconds(delay);
        }
        
        // 打字完成
        isTyping = false;
        
        // 显示继续按钮（如果没有自动显示时间）
        if (continueButton != null && GetCurrentDialogue().displayTime <= 0)
        {
            // Timed lines keep the button hidden; AutoAdvanceDialogue moves them on instead.
            continueButton.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// 自动推进对话
    /// </summary>
    /// <param name="delay">延迟时间</param>
    private IEnumerator AutoAdvanceDialogue(float delay)
    {
        // 等待打字机效果完成
        while (isTyping)
        {
            // Polls each frame, so the displayTime countdown starts only after the full text is
            // shown, whether typing ends on its own or through a click. Example: displayTime 2
            // with ten plain letters gives about 0.5s of typing, then 2s.
            yield return null;
        }
        
        // 等待指定时间
        yield return new WaitForSeconds(delay);
        
        // 进入下一个对话或结束对话
        ContinueDialogue();
    }
    
    /// <summary>
    /// 继续下一个对话
    /// </summary>
    public void ContinueDialogue()
    {
        // 对话已结束（如隐藏动画期间再次点击继续），不做处理
        if (currentDialogues == null) return;
        
        // 如果正在打字机效果中，快速完成
        if (isTyping)
        {
            // A click during typing only completes the line; a second click is needed to advance.
            CompleteTyping();
            return;
        }
        
        // 停止自动推进协程
        if (autoAdvanceCoroutine != null)
        {
            // Stops a pending timer, so a manual click does not also let the timer advance the
            // next line.
            StopCoroutine(autoAdvanceCoroutine);
            autoAdvanceCoroutine = null;
        }
        
        // 进入下一个对话
        currentDialogueIndex++;
        
        // 如果还有下一个对话，显示它
        if (currentDialogueIndex < currentDialogues.Count)
        {
            DisplayDialogue(currentDialogues[currentDialogueIndex]);
        }
        else
        {
            // 所有对话结束，关闭对话面板
            EndDialogue();
        }
    }
    
    /// <summary>
    /// 快速完成打字效果
    /// </summary>
    private void CompleteTyping()
    {
        if (isTyping && typeCoroutine != null)
        {
            StopCoroutine(typeCoroutine);
            
            // 直接显示完整文本
            if (dialogueText != null && currentDialogueIndex < currentDialogues.Count)
            {
                // Replaces the partial text with the full content of the current line at once.
                dialogueText.text = currentDialogues[currentDialogueIndex].content;
            }
            
            isTyping = false;
            
            // 显示继续按钮（如果没有自动显示时间）
            if (continueButton != null && GetCurrentDialogue().displayTime <= 0)
            {
                continueButton.gameObject.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// 结束对话
    /// </summary>
    public void EndDialogue()
    {
        // 停止所有对话相关的协程
        StopTypeEffect();
        
        // 停止自动推进协程
        if (autoAdvanceCoroutine != null)
        {
            StopCoroutine(autoAdvanceCoroutine);
            autoAdvanceCoroutine = null;
        }
        
        // HideDialoguePanel clears this flag too, but only when dialoguePanel is assigned; this
        // line covers the case where it is not.
        isDialogueActive = false;
        currentDialogueIndex = 0;
        // With the list cleared, ContinueDialogue does nothing until StartDialogue runs again.
        currentDialogues = null;
        
        // 使用绚丽的动画效果隐藏对话面板
        HideDialoguePanel();
    }
    
    /// <summary>
    /// 停止打字机效果
    /// </summary>
    private void StopTypeEffect()
    {
        // Shared by DisplayDialogue and EndDialogue, so no earlier typewriter keeps appending to
        // the text.
        if (typeCoroutine != null)
        {
            StopCoroutine(typeCoroutine);
            typeCoroutine = null;
        }
        isTyping = false;
    }
    
    /// <summary>
    /// 显示对话面板 - 带绚丽动画
    /// </summary>
    private void ShowDialoguePanel()
    {
        if (dialoguePanel != null)
        {
            // 停止仍在进行的隐藏动画，以免其完成回调关闭面板
            DOTween.Kill(dialoguePanel.transform);
            if (dialogueBox != null) DOTween.Kill(dialogueBox);
            
            // 先激活面板
            dialoguePanel.SetActive(true);
            // The panel is activated before its tweens start. It begins at 0.8 scale, the size
            // HideDialoguePanel shrinks to, and grows to 1 over 0.3s with Ease.OutBack, which
            // overshoots slightly before settling.
            isDialogueActive = true;
            
            // 初始状态：小且透明
            dialoguePanel.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
            
            // 对话框透明度动画
            if (dialogueBox != null)
            {
                // Alpha is set to zero while the Inspector RGB is kept, then faded to 1 over 0.3s
                // alongside the scale tween.
                Color originalDialogueBoxColor = dialogueBox.color;
                dialogueBox.color = new Color(originalDialogueBoxColor.r, originalDialogueBoxColor.g, originalDialogueBoxColor.b, 0);
                dialogueBox.DOFade(1, 0.3f);
            }
            
            // 对话面板缩放动画
            dialoguePanel.transform.DOScale(new Vector3(1f, 1f, 1f), 0.3f)
                .SetEase(Ease.OutBack);
        }
    }
    
    /// <summary>
    /// 隐藏对话面板 - 带绚丽动画
    /// </summary>
    private void HideDialoguePanel()
    {
        if (dialoguePanel != null)
        {
            // The panel stays active for 0.2s while it shrinks and fades. Only the scale tween's
            // OnComplete deactivates it, and ShowDialoguePanel cancels that by killing the tween,
            // since a kill does not run OnComplete.
            isDialogueActive = false;
            
            // 对话框透明度动画
            if (dialogueBox != null)
            {
                dialogueBox.DOFade(0, 0.2f);
            }
            
            // 对话面板缩放动画
            dialoguePanel.transform.DOScale(new Vector3(0.8f, 0.8f, 1f), 0.2f)
                .OnComplete(() => {
                    dialoguePanel.SetActive(false);
                });
        }
    }
    
    /// <summary>
    /// 获取当前关卡配置
    /// </summary>
    /// <returns>关卡配置</returns>
    private LevelConfigSO GetCurrentLevelConfig()
    {
        // 通过GameManager获取关卡配置
        if (GameManager.Instance != null)
        {
            // Builds the same Resources path as GameManager.LoadAndApplyLevelConfig, for example
            // index 3 gives "config/Level/Level_3"; a missing asset logs a warning and returns
            // null.
            int levelIndex = GameManager.Instance.CurrentLevelIndex;
            
            // 直接按照GameManager中的实现方式加载配置
            string configPath = $"config/Level";
            string configFileName = $"Level_{levelIndex}";
            LevelConfigSO config = Resources.Load<LevelConfigSO>(configPath + "/" + configFileName);
            
            if (config == null)
            {
                Debug.LogWarning($"无法加载关卡配置: {configPath}/{configFileName}");
            }
            
            return config;
        }
        
        return null;
    }
    
    /// <summary>
    /// 获取当前对话数据
    /// </summary>
    private LevelConfigSO.DialogueData GetCurrentDialogue()
    {
        // Returns null when no dialogue is loaded, as after EndDialogue, or when the index is
        // outside 0 to Count-1.
        if (currentDialogues != null && currentDialogueIndex >= 0 && currentDialogueIndex < currentDialogues.Count)
        {
            return currentDialogues[currentDialogueIndex];
        }
        return null;
    }
    
    /// <summary>
    /// 获取头像图片
    /// </summary>
    private Sprite GetAvatarSprite(string avatarKey)
    {
        if (resourceManager != null)
        {
            return resourceManager.LoadSprite("Avatars/" + avatarKey);
        }
        
        // 如果资源管理器不可用，直接从Resources加载
        return Resources.Load<Sprite>("Avatars/" + avatarKey);
    }
    
    /// <summary>
    /// 手动触发对话
    /// </summary>
    /// <param name="dialogues">对话数据列表</param>
    public void StartDialogueManually(List<LevelConfigSO.DialogueData> dialogues)
    {
        StartDialogue(dialogues);
    }
    
    /// <summary>
    /// 检查是否有对话正在进行
    /// </summary>
    public bool IsDialogueActive()
    {
        // Turns false as soon as hiding begins, while the panel can still be visible during the
        // 0.2s hide tween.
        return isDialogueActive;
    }
    
    /// <summary>
    /// 强制结束所有对话
    /// </summary>
    public void SkipAllDialogues()
    {
        // Does nothing when no dialogue is active, so a closed panel is not tweened out again.
        if (isDialogueActive)
        {
            EndDialogue();
        }
    }
    
    private void OnDestroy()
    {
        // GameManager persists across scene loads; unsubscribing keeps it from invoking this
        // destroyed manager on the next level start.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnLevelStart -= OnLevelStart;
        }
        
        // 清理DOTween动画
        if (dialoguePanel != null && dialoguePanel.transform != null)
        {
            // Kills tweens still targeting these objects, so no OnComplete runs against a
            // destroyed panel.
            DOTween.Kill(dialoguePanel.transform);
        }
        
        if (dialogueBox != null)
        {
            DOTween.Kill(dialogueBox);
        }
    }
}
