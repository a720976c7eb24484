using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 卡牌管理器 - 负责选卡面板、卡槽和卡牌冷却
/// </summary>
public class CardManager : MonoBehaviour
{
    // 单例模式
    public static CardManager Instance { get; private set; }
    
    [Header("选卡面板")]
    [SerializeField] private GameObject cardSelectionPanel;
    [SerializeField] private Transform cardContainer;
    
    [Header("卡槽")]
    [SerializeField] private List<RectTransform> cardSlots = new List<RectTransform>();
    
    [Header("卡牌预制体")]
    [SerializeField] private GameObject cardPrefab;
    [SerializeField] private Vector2 cardSpacing = new Vector2(70f, 90f);
    
    // 卡牌预制体的默认加载路径
    private const string cardPrefabPath = "Prefabs/UI/Card";
    
    // 每行显示的卡牌数量
    private const int cardsPerRow = 8;
    
    // 选卡面板中的卡牌（原始卡牌）
    private List<Card> panelCards = new List<Card>();
    
    // 已选中的卡牌（原始卡牌，不是卡槽中的副本）
    private List<Card> selectedCards = new List<Card>();
    
    private void Awake()
    {
        // 单例模式
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        
        // 未指定预制体时从Resources加载
        if (cardPrefab == null)
        {
            cardPrefab = Resources.Load<GameObject>(cardPrefabPath);
            if (cardPrefab == null)
            {
                Debug.LogError($"无法加载卡牌预制体: {cardPrefabPath}");
            }
        }
    }
    
    /// <summary>
    /// 显示选卡面板，为每个已解锁的植物准备一张选择模式的卡牌
    /// </summary>
    public void ShowCardSelection()
    {
        // 每次选卡都从空卡槽开始
        ClearAllCardSlots();
        
        if (cardSelectionPanel != null)
        {
            cardSelectionPanel.SetActive(true);
        }
        else
        {
            Debug.LogWarning("选卡面板未设置");
        }
        
        CreatePanelCards();
        
        Debug.Log($"显示选卡面板，共 {panelCards.Count} 张卡牌");
    }
    
    // 按已解锁植物创建面板卡牌
    private void CreatePanelCards()
    {
        if (PlantManager.Instance == null)
        {
            Debug.LogError("PlantManager实例不存在，无法创建卡牌");
            return;
        }
        
        List<PlantManager.PlantData> unlockedPlants = PlantManager.Instance.GetUnlockedPlants();
        
        if (cardPrefab == null || cardContainer == null)
        {
            Debug.LogError("卡牌预制体或卡牌容器未设置，无法创建卡牌");
            return;
        }
        
        // 为新解锁的植物创建卡牌，名称"Card_"+植物ID供Card识别植物
        foreach (PlantManager.PlantData plant in unlockedPlants)
        {
            if (FindPanelCard(plant.plantId) != null)
            {
                continue;
            }
            
            GameObject cardObj = Instantiate(cardPrefab, cardContainer);
            cardObj.name = "Card_" + plant.plantId;
            Card card = cardObj.GetComponent<Card>();
            if (card == null)
            {
                Debug.LogError("卡牌预制体上没有Card组件");
                Destroy(cardObj);
                continue;
            }
            
            panelCards.Add(card);
        }
        
        // 按顺序排列卡牌
        for (int i = 0; i < panelCards.Count; i++)
        {
            RectTransform rect = panelCards[i].GetComponent<RectTransform>();
            if (rect != null)
            {
                rect.anchoredPosition = new Vector2((i % cardsPerRow) * cardSpacing.x, -(i / cardsPerRow) * cardSpacing.y);
            }
        }
    }
    
    // 查找植物对应的面板卡牌
    private Card FindPanelCard(string plantId)
    {
        foreach (Card card in panelCards)
        {
            if (card != null && card.gameObject.name == "Card_" + plantId)
            {
                return card;
            }
        }
        return null;
    }
    
    // 查找卡槽中的副本卡牌（包括飞行动画中尚未显示的副本）
    private Card FindSlotCard(RectTransform slot, Card originalCard)
    {
        if (slot == null || originalCard == null)
        {
            return null;
        }
        
        Transform slotCard = slot.Find(originalCard.gameObject.name + "_SlotCard");
        if (slotCard == null)
        {
            return null;
        }
        return slotCard.GetComponent<Card>();
    }
    
    /// <summary>
    /// 隐藏选卡面板，卡槽卡牌进入游戏模式
    /// </summary>
    public void HideCardSelection()
    {
        if (cardSelectionPanel != null)
        {
            cardSelectionPanel.SetActive(false);
        }
        
        // 已选中卡牌的卡槽副本切换到游戏模式
        foreach (RectTransform slot in cardSlots)
        {
            foreach (Card card in panelCards)
            {
                // 正在飞回面板的副本（原始卡牌已取消选择）不切换
                Card slotCard = FindSlotCard(slot, card);
                if (slotCard != null && card.IsSelected())
                {
                    slotCard.SwitchToGameMode();
                }
            }
        }
        
        // 战斗开始，启用手套和肥料按钮
        if (GloveButton.Instance != null)
        {
            GloveButton.Instance.EnableButton();
        }
        
        if (FertilizerButton.Instance != null)
        {
            FertilizerButton.Instance.EnableButton();
        }
        
        Debug.Log($"隐藏选卡面板，已选择 {selectedCards.Count} 张卡牌");
    }
    
    /// <summary>
    /// 获取下一个空卡槽，全部占用时返回null
    /// </summary>
    public RectTransform GetNextAvailableCardSlot()
    {
        foreach (RectTransform slot in cardSlots)
        {
            if (slot == null)
            {
                continue;
            }
            
            bool occupied = false;
            foreach (Card card in panelCards)
            {
                // 副本在飞行动画开始时就已放入卡槽，所以立即占用该卡槽
                if (card != null && card.IsSelected() && FindSlotCard(slot, card) != null)
                {
                    occupied = true;
                    break;
                }
            }
            
            if (!occupied)
            {
                return slot;
            }
        }
        
        Debug.Log("所有卡槽都已占用");
        return null;
    }
    
    /// <summary>
    /// 添加已选择的卡牌
    /// </summary>
    public void AddSelectedCard(Card card)
    {
        if (card != null && !selectedCards.Contains(card))
        {
            selectedCards.Add(card);
            Debug.Log($"已选择卡牌 {card.gameObject.name}，当前共 {selectedCards.Count} 张");
        }
    }
    
    /// <summary>
    /// 移除已选择的卡牌
    /// </summary>
    public void RemoveSelectedCard(Card card)
    {
        if (selectedCards.Remove(card))
        {
            Debug.Log($"已取消选择卡牌 {card.gameObject.name}，当前共 {selectedCards.Count} 张");
        }
    }
    
    /// <summary>
    /// 开始指定植物卡槽卡牌的冷却
    /// </summary>
    public void StartCardCooldown(string plantId)
    {
        Card card = FindPanelCard(plantId);
        if (card != null)
        {
            foreach (RectTransform slot in cardSlots)
            {
                Card slotCard = FindSlotCard(slot, card);
                if (slotCard != null)
                {
                    slotCard.StartCooldown();
                    return;
                }
            }
        }
        
        Debug.LogWarning($"卡槽中找不到植物 {plantId} 的卡牌，无法开始冷却");
    }
    
    /// <summary>
    /// 清空所有卡槽，面板卡牌回到选择模式
    /// </summary>
    public void ClearAllCardSlots()
    {
        foreach (RectTransform slot in cardSlots)
        {
            foreach (Card card in panelCards)
            {
                Card slotCard = FindSlotCard(slot, card);
                if (slotCard != null)
                {
                    // 先改名，避免销毁前仍被当作卡槽卡牌
                    slotCard.gameObject.name += "_Removed";
                    Destroy(slotCard.gameObject);
                }
            }
        }
        
        foreach (Card card in panelCards)
        {
            if (card != null)
            {
                card.SwitchToSelectionMode();
            }
        }
        
        selectedCards.Clear();
        
        Debug.Log("已清空所有卡槽");
    }
}
