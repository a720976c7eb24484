/*
 * A UI plant card that works in two modes. In selection mode, clicking it copies the card into the
 * next free card slot with a fly animation, and clicking that slot copy flies it back and clears
 * the selection. In game mode, clicking it asks PlantManager to start planting if the card is off
 * cooldown and there is enough sunlight. On Start the card resolves its plant id from the
 * GameObject name, loads cost and cooldown from the plant data, and subscribes to resource
 * changes, while Update ticks the cooldown. Each state change ends in UpdateCardAvailability,
 * which drives the button's interactable flag and the background alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.EventSystems;

public class Card : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
{
    [Header("卡牌UI元素")]
    public Image cooldownMask;
    public TextMeshProUGUI sunCostText;
    public Image iconImage;

    [Header("卡牌背景设置")] 
    public Sprite normalBackground;
    public Sprite rareBackground;
    public Sprite legendaryBackground;
    
    [Header("卡牌动画设置")]
    public float flyDuration = 0.5f;
    
    // 卡牌数据
    private string plantId;
    private Image backgroundImage;
    private Button cardButton;
    /// <summary>
    /// Copied from the plant data in InitializeCard and zero until then, so availability checks
    /// before Start compare against a cost of 0.
    /// </summary>
    private int sunCost;
    private float cooldownTime;
    /// <summary>
    /// Seconds of cooldown left, counted down by Time.deltaTime each frame while isOnCooldown is
    /// true.
    /// </summary>
    private float currentCooldown;
    
    // 卡牌状态
    private bool isInSelectionMode;
    private bool isSelected = false;
    private bool isOnCooldown = false;
    
    // 卡槽关联
    private RectTransform cardSlot;
    private PlantManager.PlantData plantData;
    
    // 原始卡牌的引用（仅在卡槽卡牌中使用）
    [HideInInspector]
    public Card originalCard;
    
    // 标记是否为卡槽卡牌
    [HideInInspector]
    public bool isSlotCard = false;

    /// <summary>
    /// Instantiate runs Awake on every copy, so slot and flying copies also start in selection
    /// mode, unselected and with an empty cooldown mask.
    /// </summary>
    private void Awake()
    {
        backgroundImage = GetComponent<Image>();
        cardButton = GetComponent<Button>();
        
        // 初始化状态
        isInSelectionMode = true;
        isSelected = false;
        isOnCooldown = false;
        
        // 初始化UI
        if (cooldownMask != null)
        {
            cooldownMask.fillAmount = 0f;
        }
    }

    private void Start()
    {
        InitializeCard();
    }

    private void Update()
    {
        UpdateCooldown();
    }

    /// <summary>
    /// The handler is added in InitializeCard, so destroyed slot copies stop receiving sunlight
    /// callbacks; removing a handler that was never added does nothing.
    /// </summary>
    private void OnDestroy()
    {
        // 取消注册资源变化事件
        if (ResourceManager.Instance != null)
        {
            ResourceManager.Instance.OnResourceChanged -= OnResourceChanged;
        }
    }
    
    // 初始化卡牌
    public void InitializeCard()
    {
        // 从卡片名称获取植物ID
        GetPlantIdFromName();
        
        // 获取植物数据
        if (PlantManager.Instance != null)
        {
            plantData = PlantManager.Instance.GetPlantById(plantId);
            
            if (plantData != null)
            {
                // 设置基础属性
                sunCost = plantData.sunCost;
                cooldownTime = plantData.cooldown;
                
                // 设置UI
                UpdateCardUI();
                
                // 订阅资源变化事件
                if (ResourceManager.Instance != null)
                {
                    ResourceManager.Instance.OnResourceChanged += OnResourceChanged;
                }
                
                // 更新卡牌可用性
                UpdateCardAvailability();
            }
            else
            {
                Debug.LogError($"卡牌 {gameObject.name} 无法找到对应的植物数据");
            }
        }
        else
        {
            Debug.LogError("PlantManager实例不存在");
        }
    }
    
    // 从名称获取植物ID
    private void GetPlantIdFromName()
    {
        string cardName = gameObject.name;
        
        // 移除可能添加的后缀
        if (cardName.Contains("_SlotCard") || cardName.Contains("_FlyingCard") || cardName.Contains("_ReturnFlyingCard"))
        {
            // Only the part after the last underscore is cut, so exactly one suffix is removed.
            int index = cardName.LastIndexOf('_');
            if (index > 0)
            {
                cardName = cardName.Substring(0, index);
            }
        }
        
        // 移除"Card_"前缀以获取植物ID
        if (cardName.StartsWith("Card_"))
        {
            cardName = cardName.Substring(5);
        }
        
        // 处理可能的克隆标记
        if (cardName.Contains("(Clone)"))
        {
            cardName = cardName.Replace("(Clone)", "").Trim();
        }
        
        plantId = cardName;
        
        // 验证获取的ID是否合法
        if (PlantManager.Instance != null && PlantManager.Instance.GetPlantById(plantId) == null)
        {
            // 尝试使用名称进行查找
            var allPlants = PlantManager.Instance.GetAllPlants();
            foreach (var plant in allPlants)
            {
                if (plant.plantName.Equals(cardName, System.StringComparison.OrdinalIgnoreCase))
                {
                    plantId = plant.plantId;
                    break;
                }
            }
        }
    }
    
    // 更新卡牌UI
    private void UpdateCardUI()
    {
        if (sunCostText != null)
        {
            sunCostText.text = sunCost.ToString();
        }
        
        if (iconImage != null && plantData.icon != null)
        {
            iconImage.sprite = plantData.icon;
        }
        
        // 更新卡牌背景
        UpdateCardBackground();
    }

    // 更新卡牌背景
    private void UpdateCardBackground()
    {
        if (backgroundImage == null) return;

        // Tiers by cost: 500 and up is legendary, 200–499 is rare, and anything lower is normal.
        // If a tier's sprite is unassigned the check falls through, so a cost of 500 with no
        // legendary sprite gets the rare background.
        if (sunCost >= 500 && legendaryBackground != null)
        {
            backgroundImage.sprite = legendaryBackground;
        }
        else if (sunCost >= 200 && rareBackground != null)
        {
            backgroundImage.sprite = rareBackground;
        }
        else if (normalBackground != null)
        {
            backgroundImage.sprite = normalBackground;
        }
    }
    
    // 指针进入事件
    public void OnPointerEnter(PointerEventData eventData)
    {
        // 播放悬浮音效
        if (cardButton != null && cardButton.interactable && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayButtonHoverSound();
        }
    }
    
    // 指针点击事件
    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log($"卡牌 {gameObject.name} 被点击，isSlotCard={isSlotCard}, isInSelectionMode={isInSelectionMode}, isSelected={isSelected}, cardSlot={cardSlot != null}");
        
        // 如果不可用，播放不可用音效
        if (cardButton != null && !cardButton.interactable && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayDisabledSound();
            return;
        }
        else if (AudioManager.Instance != null)
        {
            AudioManager.Instance.PlayPlantCardClickSound(isInSelectionMode);
        }
        
        // 如果是卡槽卡牌，点击取消选择
        if (isSlotCard && isInSelectionMode)
        {
            RemoveFromSlot();
            return;
        }
        
        // 根据模式处理点击
        if (isInSelectionMode)
        {
            // 检查是否能选卡
            if (!isSelected)
            {
                Debug.Log($"卡牌 {gameObject.name} 尝试选卡，cardSlot = {cardSlot != null}");
                SelectCard();
            }
            else
            {
                Debug.Log($"卡牌 {gameObject.name} 已被选中，无法再次选择");
            }
        }
        else
        {
            // 游戏模式下尝试种植
            TryPlantCard();
        }
    }
    
    // 选择卡牌
    private void SelectCard()
    {
        if (CardManager.Instance == null)
        {
            Debug.LogError("找不到CardManager实例，无法选择卡牌");
            return;
        }
        
        // 查找下一个可用的卡槽
        Debug.Log("开始选择卡牌，准备获取下一个可用卡槽");
        RectTransform availableSlot = CardManager.Instance.GetNextAvailableCardSlot();
        
        if (availableSlot == null)
        {
            Debug.LogWarning("获取下一个可用卡槽失败，返回null");
            return; // 没有可用卡槽
        }
        
        Debug.Log($"成功获取到下一个可用卡槽，位置: {availableSlot.position}");
        
        // 标记为已选择
        isSelected = true;
        
        // 克隆一个卡牌放入卡槽
        GameObject cloneCard = Instantiate(gameObject, availableSlot);
        cloneCard.name = gameObject.name + "_SlotCard";
        RectTransform cloneRect = cloneCard.GetComponent<RectTransform>();
        Card cloneCardComponent = cloneCard.GetComponent<Card>();
        
        // 设置卡牌状态
        cloneRect.SetParent(availableSlot, false);
        cloneCard.SetActive(false); // 先隐藏，等动画完成后再显示
        cloneRect.localPosition = Vector3.zero;
        cloneRect.localScale = Vector3.one;
        cloneRect.anchoredPosition = Vector2.zero;
        
        // 设置克隆卡牌为选择模式
        if (cloneCardComponent != null)
        {
            cloneCardComponent.isInSelectionMode = true;
            cloneCardComponent.isSlotCard = true;
            cloneCardComponent.originalCard = this;
        }
        
        // 创建临时的飞行卡牌（这个是纯视觉效果，从当前位置飞到目标位置）
        Canvas mainCanvas = GetComponentInParent<Canvas>()?.rootCanvas;
        // Without a root canvas there is nothing to animate on, so the slot copy is shown at once.
        if (mainCanvas == null)
        {
            Debug.LogError("找不到根Canvas对象，无法创建临时飞行卡牌");
            cloneCard.SetActive(true); // 确保显示克隆卡牌
            return;
        }
        
        // 在世界坐标中进行飞行动画
        Debug.Log($"创建飞行卡牌，从位置 {transform.position} 飞向 {availableSlot.position}");
        GameObject flyingCard = Instantiate(gameObject, mainCanvas.transform);
        flyingCard.name = gameObject.name + "_FlyingCard";
        RectTransform flyingRect = flyingCard.GetComponent<RectTransform>();
        
        // 禁用飞行卡牌的交互和脚本
        Card flyingCardComponent = flyingCard.GetComponent<Card>();
        // Disabling the component before it has started stops Start from running, so the visual
        // copy never looks up data or subscribes to resource events.
        if (flyingCardComponent != null)
        {
            flyingCardComponent.enabled = false;
        }
        
        Button flyingButton = flyingCard.GetComponent<Button>();
        if (flyingButton != null)
        {
            flyingButton.enabled = false;
        }
        
        // 设置飞行卡牌的初始位置为当前卡牌位置
        Vector3 startWorldPos = GetComponent<RectTransform>().position;
        flyingRect.position = startWorldPos;
        
        // 创建飞行动画（始终使用世界坐标进行动画）
        Debug.Log("创建DOTween序列动画");
        Sequence flyAnim = DOTween.Sequence();
        
        // 先上升一点点，然后飞行到目标位置
        flyAnim.Append(flyingRect.DOLocalMoveY(flyingRect.localPosition.y + 20f, flyDuration * 0.3f).SetEase(Ease.OutQuad));
        flyAnim.Append(flyingRect.DOMove(availableSlot.position, flyDuration * 0.7f).SetEase(Ease.OutQuad));
        
        // 动画完成后显示实际卡槽中的卡牌，销毁飞行卡牌
        Debug.Log("动画序列创建完成，设置回调");
        flyAnim.OnComplete(() => {
            Debug.Log("飞行动画完成");
            Destroy(flyingCard);
            cloneCard.SetActive(true); // 使卡牌进入卡槽后显示
            Debug.Log($"卡片 {plantData.plantName} 已添加到选卡槽");
            
            // 通知管理器添加卡牌
            if (CardManager.Instance != null)
            {
                // Inside the callback, this is the source card, so the manager receives the
                // original rather than the slot copy.
                CardManager.Instance.AddSelectedCard(this);
            }
            
            // 播放卡牌选择音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayCardSelectSound();
            }
        });
        
        // 更新卡牌可用性
        UpdateCardAvailability();
    }

    // 从卡槽移除卡牌
    private void RemoveFromSlot()
    {
        if (originalCard == null)
        {
            Debug.LogWarning("卡槽卡牌没有关联的原始卡牌，无法取消选择");
            return;
        }
        
        // 获取原始卡牌的位置
        Vector3 originalPos = originalCard.transform.position;
        Vector3 currentPos = transform.position;
        
        // 查找主Canvas
        Canvas mainCanvas = GetComponentInParent<Canvas>()?.rootCanvas;
        if (mainCanvas == null)
        {
            // DeselectCard clears the flag, notifies the manager and refreshes availability in one
            // step when no animation is possible.
            originalCard.DeselectCard();
            Destroy(gameObject);
            return;
        }
        
        // 创建飞行动画
        GameObject flyingCard = Instantiate(gameObject, mainCanvas.transform);
        flyingCard.name = gameObject.name + "_ReturnFlyingCard";
        RectTransform flyingRect = flyingCard.GetComponent<RectTransform>();
        
        // 禁用飞行卡牌的交互和脚本
        Card flyingCardComponent = flyingCard.GetComponent<Card>();
        if (flyingCardComponent != null)
        {
            flyingCardComponent.enabled = false;
        }
        
        Button flyingButton = flyingCard.GetComponent<Button>();
        if (flyingButton != null)
        {
            flyingButton.enabled = false;
        }
        
        // 设置飞行卡牌的初始位置为当前位置
        flyingRect.position = currentPos;
        
        // 强制重置selected状态
        originalCard.isSelected = false;
        
        // 通知管理器移除卡牌
        if (CardManager.Instance != null)
        {
            CardManager.Instance.RemoveSelectedCard(originalCard);
        }
        
        // 创建飞行动画
        // 先上升一点点，然后飞行到目标位置
        Sequence flyAnim = DOTween.Sequence();
        flyAnim.Append(flyingRect.DOLocalMoveY(flyingRect.localPosition.y + 20f, flyDuration * 0.3f).SetEase(Ease.OutQuad));
        // InQuad accelerates into the source card's position, the reverse of the OutQuad easing
        // used when flying into a slot.
        flyAnim.Append(flyingRect.DOMove(originalPos, flyDuration * 0.7f).SetEase(Ease.InQuad));
        
        // 动画完成后销毁飞行卡牌
        flyAnim.OnComplete(() => {
            Destroy(flyingCard);
            originalCard.UpdateCardAvailability();
            
            // 播放卡牌选择音效
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.PlayCardSelectSound();
            }
            
            Debug.Log($"卡片 {originalCard.GetPlantData()?.plantName} 已从选卡槽移除");
        });
        
        // 隐藏卡槽中的卡牌，延迟销毁
        gameObject.SetActive(false);
        // The slot object is hidden at once and destroyed after the full animation length; the
        // flying copy lives on the canvas, so it is not destroyed with it.
        Destroy(gameObject, flyDuration);
    }
    
    // 取消选择卡牌
    public void DeselectCard()
    {
        // The guard makes repeated calls harmless: the manager is asked to remove the card only
        // once.
        if (isSelected)
        {
            isSelected = false;
            
            // 通知管理器卡牌被取消选择
            if (CardManager.Instance != null)
            {
                CardManager.Instance.RemoveSelectedCard(this);
            }
            
            // 更新卡牌可用性
            UpdateCardAvailability();
        }
    }
    
    // 尝试种植植物
    private void TryPlantCard()
    {
        if (plantData == null)
        {
            Debug.LogError($"卡牌 {gameObject.name} 的植物数据为空");
            return;
        }
        
        // 检查是否可以使用
        if (isOnCooldown)
        {
            Debug.Log($"卡牌 {plantData.plantName} 正在冷却中");
            return;
        }
        
        if (ResourceManager.Instance == null || !ResourceManager.Instance.HasEnoughResource(ResourceManager.ResourceType.Sunlight, sunCost))
        {
            Debug.Log($"阳光不足，无法使用 {plantData.plantName} 卡牌");
            return;
        }
        
        // 让PlantManager处理种植流程
        if (PlantManager.Instance != null && PlantManager.Instance.StartPlantingProcess(plantId))
        {
            Debug.Log($"开始 {plantData.plantName} 的种植流程");
        }
    }
    
    // 资源变化回调
    private void OnResourceChanged(ResourceManager.ResourceType type, int oldAmount, int newAmount)
    {
        // Only sunlight changes matter, because sunlight is the only resource the card's cost is
        // checked against.
        if (type == ResourceManager.ResourceType.Sunlight)
        {
            UpdateCardAvailability();
        }
    }
    
    // 开始冷却
    public void StartCooldown()
    {
        // A zero or negative cooldown leaves the card usable immediately and the mask untouched.
        if (cooldownTime <= 0f)
        {
            return;
        }
        
        isOnCooldown = true;
        currentCooldown = cooldownTime;
        
        if (cooldownMask != null)
        {
            cooldownMask.fillAmount = 1f;
        }
        
        UpdateCardAvailability();
    }
    
    // 更新冷却
    private void UpdateCooldown()
    {
        // Example: with cooldownTime 7.5, after 3 s currentCooldown is 4.5 and the mask fill is
        // 4.5 / 7.5 = 0.6.
        if (!isOnCooldown || currentCooldown <= 0f)
        {
            return;
        }
        
        // 更新冷却计时
        currentCooldown -= Time.deltaTime;
        
        // 更新冷却遮罩
        if (cooldownMask != null)
        {
            cooldownMask.fillAmount = currentCooldown / cooldownTime;
        }
        
        // 冷却结束
        if (currentCooldown <= 0f)
        {
            isOnCooldown = false;
            currentCooldown = 0f;
            UpdateCardAvailability();
        }
    }
    
    // 重置冷却（公开方法，供其他系统调用）
    public void ResetCooldown()
    {
        isOnCooldown = false;
        currentCooldown = 0f;
        
        if (cooldownMask != null)
        {
            cooldownMask.fillAmount = 0f;
        }
        
        UpdateCardAvailability();
    }
    
    // 更新卡牌可用性
    private void UpdateCardAvailability()
    {
        // 选卡模式下已选中的卡牌不能再点击
        if (isInSelectionMode)
        {
            SetCardEnabled(!isSelected);
            return;
        }
        
        // 检查阳光是否足够
        bool hasEnoughSun = ResourceManager.Instance != null && 
                           ResourceManager.Instance.HasEnoughResource(ResourceManager.ResourceType.Sunlight, sunCost);
        
        // 冷却中或阳光不足时不可用
        bool isAvailable = !isOnCooldown && hasEnoughSun;
        
        // 更新卡牌状态
        SetCardEnabled(isAvailable);
        
        // 更新阳光不足提示
        if (sunCostText != null)
        {
            sunCostText.color = hasEnoughSun ? Color.black : Color.red;
        }
    }
    
    // 设置卡牌是否可用
    private void SetCardEnabled(bool enabled)
    {
        if (cardButton != null)
        {
            cardButton.interactable = enabled;
        }
        
        // 视觉反馈
        if (backgroundImage != null)
        {
            Color color = backgroundImage.color;
            color.a = enabled ? 1f : 0.6f;
            backgroundImage.color = color;
        }
    }
    
    // 切换到选择模式
    public void SwitchToSelectionMode()
    {
        isInSelectionMode = true;
        // The flag is cleared without notifying CardManager, so the manager's list is not changed
        // by this call.
        isSelected = false; // 确保选中状态被重置
        ResetCooldown();
        UpdateCardAvailability();
    }
    
    // 切换到游戏模式
    public void SwitchToGameMode()
    {
        // From here on, clicks go to TryPlantCard, and availability depends on sunlight and
        // cooldown.
        isInSelectionMode = false;
        UpdateCardAvailability();
    }
    
    // 设置卡槽
    public void SetCardSlot(RectTransform slot)
    {
        cardSlot = slot;
    }
    
    // 获取植物ID
    public string GetPlantId()
    {
        return plantId;
    }
    
    // 获取植物数据
    public PlantManager.PlantData GetPlantData()
    {
        return plantData;
    }
    
    // 获取是否被选中
    public bool IsSelected()
    {
        return isSelected;
    }
} 
