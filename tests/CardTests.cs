using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 5: choose plants. Unlocked plants as cards; a card flies into the next free slot; a slot card flies back; finish starts the battle.
public class CardTests
{
    [Fact]
    public void ChosenCardsFlyIntoTheSlotsAndFinishStartsTheBattle()
    {
        using var game = new GameRun();
        game.Do("wait 0.5", "click StartButton", "click LevelButton_1", "wait 0.5");
        var panelCard = GameRun.Find("Card_peashooter");
        Vector3 from = panelCard.transform.position;
        var slot0 = GameRun.Find("Slot0").transform;

        game.Do("click Card_peashooter", "wait 0.25");
        // In flight: a copy on its way to the slot; the slot's copy is there already but not shown; the chosen card is spent.
        var flying = GameRun.Find("Card_peashooter_FlyingCard");
        Assert.True(Vector3.Distance(flying.transform.position, slot0.position) < Vector3.Distance(from, slot0.position) - 150);
        Assert.False(slot0.Find("Card_peashooter_SlotCard").gameObject.activeSelf);
        Assert.False(panelCard.GetComponent<Button>().interactable);

        game.Do("wait 0.35");
        Assert.True(flying == null);
        var slotCard = slot0.Find("Card_peashooter_SlotCard");
        Assert.True(slotCard.gameObject.activeInHierarchy);
        Assert.Equal(slot0.position, slotCard.position);
        Assert.Equal("50", slotCard.Find("SunCost").GetComponent<TextMeshProUGUI>().text);

        game.Do("click Card_potatomine", "wait 0.6", "click FinishButton", "wait 0.2");
        Assert.True(GameRun.Find("Slot1/Card_potatomine_SlotCard").activeInHierarchy);
        Assert.False(OnScreen.Shows("CardSelectionPanel"));
        Assert.True(LevelManager.Instance.IsGameActive());
        // Game mode: with 50 sun both slot cards can be planted, and the glove and fertilizer come on.
        Assert.True(GameRun.Get<Button>("Card_peashooter_SlotCard").interactable);
        Assert.True(GameRun.Get<Button>("Card_potatomine_SlotCard").interactable);
        Assert.True(GameRun.Get<Button>("GloveButton").interactable);
        Assert.True(GameRun.Get<Button>("FertilizerButton").interactable);
        Assert.Equal("gameplay", GameRun.Get<AudioSource>("MusicSource").clip.name);
    }

    [Fact]
    public void ASlotCardFliesBackAndTheNextChoiceTakesTheFirstFreeSlot()
    {
        using var game = new GameRun();
        game.Do("wait 0.5", "click StartButton", "click LevelButton_1", "wait 0.5");
        game.Do("click Card_peashooter", "wait 0.6", "click Card_potatomine", "wait 0.6");

        // A chosen card cannot be chosen again.
        game.Do("click Card_peashooter", "wait 0.6");
        Assert.Single(Object.FindObjectsOfType<Card>(), c => c.name.StartsWith("Card_peashooter_"));

        game.Do("click Card_peashooter_SlotCard", "wait 0.2");
        var slot0 = GameRun.Find("Slot0").transform;
        Assert.False(slot0.GetChild(0).gameObject.activeSelf);
        var back = GameRun.Find("Card_peashooter_SlotCard_ReturnFlyingCard");
        game.Do("wait 0.4");
        Assert.True(back == null);
        Assert.Equal(0, slot0.childCount);
        Assert.True(GameRun.Get<Button>("Card_peashooter").interactable);

        game.Do("click Card_peashooter", "wait 0.6");
        Assert.True(GameRun.Find("Slot0/Card_peashooter_SlotCard").activeInHierarchy);
        Assert.True(GameRun.Find("Slot1/Card_potatomine_SlotCard").activeInHierarchy);
    }
}

// What the player sees of an object under the canvas, shown or not.
static class OnScreen
{
    public static GameObject Any(string path) => GameRun.Find("Canvas").transform.Find(path)?.gameObject;

    public static bool Shows(string path) => Any(path)?.activeInHierarchy == true;

    public static string Text(string path) => Any(path).GetComponent<TextMeshProUGUI>().text;
}
