/*
 * Checks the shovel, glove and fertilizer against a single planted peashooter: each tool is picked
 * by its button, then a tap on a cell acts on what the grid holds there. Peashooters lists the
 * positions of every PlantShooter, so its counts cover all shooters in the scene. Occupancy is
 * read from GridManager by cell.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 13: the shovel removes a plant; the glove moves one; the fertilizer copies one into a free neighbouring cell,
// then cools down.
public class ToolTests
{
    static Vector2[] Peashooters() => Object.FindObjectsOfType<PlantShooter>().Select(p => (Vector2)p.transform.position).ToArray();

    static bool Near(Vector2 a, Vector2 b) => (a - b).magnitude < 0.01f;

    // Level 1 with a peashooter in cell (0, 2).
    static GameRun LevelWithPeashooter()
    {
        var game = new GameRun();
        game.StartLevel(1, "peashooter");
        // The tap at (-4.4, -0.8) lands in cell (0, 2), and the plant sits at (-4.45, -0.8).
        game.Do("click Card_peashooter_SlotCard", "tap -4.4 -0.8");
        Assert.Single(Peashooters());
        return game;
    }

    [Fact]
    public void TheShovelRemovesAPlant()
    {
        using var game = LevelWithPeashooter();
        game.Do("click ShovelButton");
        Assert.True(GameRun.Find("ShovelCursor").activeSelf);
        game.Do("tap -2.3 -0.8");   // an empty cell: nothing to remove, the shovel stays
        Assert.Single(Peashooters());
        game.Do("tap -4.4 -0.8");
        Assert.Empty(Peashooters());
        // No active ShovelCursor remains after a removal, so the shovel is released.
        Assert.Empty(Object.FindObjectsOfType<GameObject>().Where(g => g.name == "ShovelCursor"));
        Assert.False(GridManager.Instance.IsCellOccupied(new Vector2Int(0, 2)));
    }

    [Fact]
    public void TheGloveMovesAPlant()
    {
        using var game = LevelWithPeashooter();
        Assert.True(GameRun.Get<Button>("GloveButton").interactable);
        game.Do("click GloveButton", "tap -4.4 -0.8", "move -2.3 1.2", "tap -2.3 1.2");
        var moved = Assert.Single(Peashooters());
        // The tap at (-2.3, 1.2) maps to cell (2, 4), whose plant position is (-2.35, 1.2). The
        // old cell is freed.
        Assert.True(Near(moved, new Vector2(-2.35f, 1.2f)));
        Assert.False(GridManager.Instance.IsCellOccupied(new Vector2Int(0, 2)));
        Assert.True(GridManager.Instance.IsCellOccupied(new Vector2Int(2, 4)));
    }

    [Fact]
    public void TheGloveMovesAPlantWhoseDragPrefabHasNoSprite()
    {
        using var game = LevelWithPeashooter();
        // Swapping in a bare GameObject as the drag prefab checks that the glove still moves the
        // plant when the drag copy has no sprite.
        PlantManager.Instance.GetPlantById("peashooter").dragPrefab = new GameObject("BareDrag");
        game.Do("click GloveButton", "tap -4.4 -0.8", "move -2.3 1.2", "tap -2.3 1.2");
        Assert.True(Near(Assert.Single(Peashooters()), new Vector2(-2.35f, 1.2f)));
    }

    [Fact]
    public void TheFertilizerCopiesAPlantNextToItThenCoolsDown()
    {
        using var game = LevelWithPeashooter();
        game.Do("click FertilizerButton", "tap -4.4 -0.8");
        var plants = Peashooters();
        Assert.Equal(2, plants.Length);
        Assert.Contains(plants, p => Near(p, new Vector2(-4.45f, 0.2f)));   // the cell above, the first free neighbour
        var button = GameRun.Get<Button>("FertilizerButton");
        Assert.False(button.interactable);
        // A fill near 1 right after use shows that the cooldown has just started.
        Assert.True(GameRun.Get<Image>("FertilizerButton/CooldownMask").fillAmount > 0.95f);
        game.Do("click FertilizerButton", "tap -4.4 0.2");   // cooling down: no third copy
        Assert.Equal(2, Peashooters().Length);
    }
}
