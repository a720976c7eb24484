using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 7: a slot card with enough sun and no cooldown starts a drag with a cell preview; a tap on a free cell plants,
// spends sun and starts the card's cooldown; occupied or off-lawn cells are refused; a right tap cancels.
public class PlantingTests
{
    static GameObject[] Named(string name) => Object.FindObjectsOfType<GameObject>().Where(g => g.name == name).ToArray();

    static bool Near(Vector2 a, Vector2 b) => (a - b).magnitude < 0.01f;

    static string SunCount() => GameRun.Get<TextMeshProUGUI>("SunCountText").text;

    [Fact]
    public void PlantingStartsTheSlotCardsCooldown()
    {
        using var game = new GameRun();
        game.StartLevel(1, "peashooter");
        game.Do("click Card_peashooter_SlotCard", "move -4.2 -0.5");
        // The drag copy follows the pointer; the preview sits on the cell under it.
        var drag = Named("PeashooterDrag(Clone)").Select(g => (Vector2)g.transform.position).ToList();
        Assert.Contains(drag, p => Near(p, new Vector2(-4.2f, -0.5f)));
        Assert.Contains(drag, p => Near(p, new Vector2(-4.45f, -0.8f)));

        game.Do("tap -4.2 -0.5");
        Assert.Empty(Named("PeashooterDrag(Clone)"));
        Assert.True(Near(GameRun.Find("Peashooter(Clone)").transform.position, new Vector2(-4.45f, -0.8f)));
        Assert.Equal("0", SunCount());
        var card = GameRun.Find("Card_peashooter_SlotCard");
        Assert.False(card.GetComponent<Button>().interactable);
        var mask = card.GetComponent<Card>().cooldownMask;
        Assert.True(mask.fillAmount > 0.95f);
        game.Do("wait 2.5");
        Assert.InRange(mask.fillAmount, 0.45f, 0.55f);   // peashooter cooldown 5 s
        game.Do("wait 2.6");
        Assert.Equal(0f, mask.fillAmount);
    }

    [Fact]
    public void RefusedPlantingSpendsNothing()
    {
        using var game = new GameRun();
        game.Do("set SunlightGenerator SunlightGenerator.generationInterval 1000");
        game.StartLevel(1, "peashooter", "potatomine");

        // A right tap cancels the drag.
        game.Do("click Card_peashooter_SlotCard", "move -4.4 -0.8", "rtap -4.4 -0.8");
        Assert.Empty(Named("PeashooterDrag(Clone)"));
        Assert.Empty(Named("Peashooter(Clone)"));
        Assert.Equal("50", SunCount());

        // Off the lawn is refused (no preview there) and the drag goes on; then the mine goes into a free cell.
        game.Do("click Card_potatomine_SlotCard", "tap -6.5 -0.8");
        Assert.Single(Named("PotatoMineDrag(Clone)"));
        Assert.Equal("50", SunCount());
        game.Do("tap -4.4 -0.8");
        Assert.Equal("25", SunCount());

        // 25 sun is short of the peashooter's 50: its card starts no drag.
        Assert.False(GameRun.Get<Button>("Card_peashooter_SlotCard").interactable);
        game.Do("click Card_peashooter_SlotCard", "move -3.3 0.2");
        Assert.Empty(Named("PeashooterDrag(Clone)"));

        // Once the mine's cooldown is over, the occupied cell is refused.
        game.Do("wait 7.6", "click Card_potatomine_SlotCard", "tap -4.4 -0.8");
        Assert.Single(Named("PotatoMine(Clone)"));
        Assert.Equal("25", SunCount());
        Assert.True(GameRun.Get<Button>("Card_potatomine_SlotCard").interactable);
    }
}
