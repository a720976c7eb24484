using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 11: potato mine, ring cherry bomb, healer, and what a bitten plant does to its zombie (slow, poison, freeze, charm).
public class SpecialPlantTests
{
    // Level N with the named plants unlocked, plenty of sun, and those plants chosen; the first wave's zombie is walking in.
    internal static GameRun Level(int level, params string[] plantIds)
    {
        var game = new GameRun(() =>
        {
            PlayerPrefs.SetInt("Resource_Sunlight", 1000);
            PlayerPrefs.SetInt("Level_Unlocked_" + level, 1);
            foreach (var id in plantIds) PlayerPrefs.SetInt("Plant_Unlocked_" + id, 1);
        });
        game.StartLevel(level, plantIds);
        // A level starts with 50 sun (UIManager.OnLevelStart): the plenty is handed over once it has begun.
        ResourceManager.Instance.SetResourceAmount(ResourceManager.ResourceType.Sunlight, 1000);
        return game;
    }

    // Column c, row r of the lawn (columns alternate 1.1 and 1 wide from x -5; rows 1 high from y -3).
    internal static void Plant(GameRun game, string plantId, int column, int row)
    {
        float x = -5f + column + 0.1f * ((column + 1) / 2) + (column % 2 == 0 ? 0.55f : 0.5f), y = -2.8f + row;
        game.Do("click Card_" + plantId + "_SlotCard", string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", x, y));
    }

    internal static int Row(Component c) => Mathf.RoundToInt(c.transform.position.y + 2.8f);

    internal static BaseZombie Zombie() => UnityEngine.Object.FindObjectsOfType<BaseZombie>().Single();

    static T Planted<T>(string name) where T : Component => GameRun.Get<T>(name + "(Clone)");

    // The plant stands in column 8 of the zombie's row; returns once the zombie has taken its first bite.
    static BaseZombie BitesThe(GameRun game, string plantId, string prefab)
    {
        var zombie = Zombie();
        Plant(game, plantId, 8, Row(zombie));
        var plant = Planted<BasePlant>(prefab);
        for (int i = 0; i < 100 && plant.hitPoints == 100; i++) game.Do("wait 0.1");
        Assert.Equal(90, plant.hitPoints);
        return zombie;
    }

    [Fact]
    public void PotatoMineBlowsUpTheZombieThatReachesItAndFreesItsCell()
    {
        using var game = Level(1, "potatomine", "peashooter");
        var zombie = Zombie();
        int row = Row(zombie), other = row == 0 ? 1 : row - 1;
        Plant(game, "potatomine", 8, other);    // in the next row: the zombie walks past it
        Assert.Equal(975, ResourceManager.Instance.GetResourceAmount(ResourceManager.ResourceType.Sunlight));
        game.Do("wait 8.5");
        Assert.True(zombie.transform.position.x < 2.9f);
        Assert.Equal(200, zombie.hitPoints);
        Assert.True(GridManager.Instance.IsCellOccupied(new Vector2Int(8, other)));

        Plant(game, "potatomine", 2, row);      // ahead of it
        var mine = GridManager.Instance.GetPlantAt(new Vector2Int(2, row)).GetComponent<PotatoMine>();
        for (int i = 0; i < 100 && !zombie.IsDead(); i++) game.Do("wait 0.1");
        Assert.True(zombie.IsDead());
        Assert.True(zombie.isCharred);
        Assert.False(GridManager.Instance.IsCellOccupied(new Vector2Int(2, row)));
        Assert.Contains("土豆雷爆炸", game.Log.ToString());
        Plant(game, "peashooter", 2, row);      // in the freed cell, before the mine is gone
        game.Do("wait 2");
        Assert.True(mine == null);
        Assert.True(GridManager.Instance.IsCellOccupied(new Vector2Int(2, row)));
        Assert.False(zombie.gameObject.activeSelf);
    }

    [Fact]
    public void RingCherryBombCountsDownThenExplodesRingByRingAndGoes()
    {
        using var game = Level(1, "cherrybomb");
        var zombie = Zombie();
        int row = Row(zombie);
        Plant(game, "cherrybomb", 7, row);   // x 2.9: the zombie, near x 6.7, is out of reach of the first rings
        game.Do("wait 1.7");
        Assert.False(zombie.IsDead());
        Assert.Equal(200, zombie.hitPoints);
        game.Do("wait 2.8");
        Assert.True(zombie.IsDead());
        Assert.True(zombie.isCharred);
        Assert.True(GridManager.Instance.IsCellOccupied(new Vector2Int(7, row)));
        // The outer ring (radius 3) goes off all round, up to its last blast at 340°, before the bomb goes.
        var last = Planted<Transform>("CherryBomb").position + new Vector3(2.82f, -1.03f + 0.3f, 0);
        bool lastBlast = false;
        for (int i = 0; i < 100 && UnityEngine.Object.FindObjectOfType<RingCherryBomb>() != null; i++)
        {
            game.Do("wait 0.1");
            lastBlast |= UnityEngine.Object.FindObjectsOfType<GameObject>().Any(g => g.name == "cherry_boom" && (g.transform.position - last).magnitude < 0.05f);
        }
        Assert.True(lastBlast);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<RingCherryBomb>());
        Assert.False(GridManager.Instance.IsCellOccupied(new Vector2Int(7, row)));
        Assert.Contains("环形樱桃炸弹爆炸完成", game.Log.ToString());
    }

    [Fact]
    public void HealerHealsDamagedPlantsInRangeUpToAHundredButNotItself()
    {
        using var game = Level(1, "healer", "peashooter", "threepeater", "potatomine");
        Plant(game, "healer", 4, 2);
        Plant(game, "peashooter", 5, 2);    // next to it
        Plant(game, "potatomine", 3, 2);    // next to it, nearly whole
        Plant(game, "threepeater", 0, 2);   // four cells away: out of its reach of 3
        Planted<BasePlant>("Peashooter").hitPoints = 50;
        Planted<BasePlant>("PotatoMine").hitPoints = 95;
        Planted<BasePlant>("Threepeater").hitPoints = 50;
        Planted<BasePlant>("Healer").hitPoints = 50;
        game.Do("wait 6.1");                // two heals of 10, 3 s apart
        Assert.Equal(70, Planted<BasePlant>("Peashooter").hitPoints);
        Assert.Equal(100, Planted<BasePlant>("PotatoMine").hitPoints);
        Assert.Equal(50, Planted<BasePlant>("Threepeater").hitPoints);
        Assert.Equal(50, Planted<BasePlant>("Healer").hitPoints);
        // The heal area's texture holds its colour's alpha: the pulsing renderer keeps 70-100% of it.
        Assert.True(Planted<Transform>("Healer").Find("HealArea").GetComponent<SpriteRenderer>().color.a >= 0.7f);
    }

    [Fact]
    public void BitingTheHealerSlowsTheZombie()
    {
        using var game = Level(1, "healer");
        var zombie = BitesThe(game, "healer", "Healer");
        game.Do("wait 0.1");
        Assert.Equal(new Color(0.5f, 0.5f, 1f, 1f), zombie.GetComponent<SpriteRenderer>().color);
        Assert.Equal(0.5f, zombie.GetComponent<Animator>().speed);
        game.Do("wait 1.5");                // bites come every 2 s now, not every 1
        Assert.Equal(90, Planted<BasePlant>("Healer").hitPoints);
    }

    [Fact]
    public void BitingThePoisonNutPoisonsTheZombie()
    {
        using var game = Level(1, "poisonnut");
        var zombie = BitesThe(game, "poisonnut", "PoisonNut");
        game.Do("wait 2.7");                // six ticks of 10, half a second apart
        Assert.Equal(140, zombie.hitPoints);
    }

    [Fact]
    public void BitingTheIceNutFreezesTheZombieSoItStopsBiting()
    {
        using var game = Level(1, "icenut");
        var zombie = BitesThe(game, "icenut", "IceNut");
        game.Do("wait 0.1");
        Assert.Equal(0f, zombie.GetComponent<Animator>().speed);
        Assert.Equal(new Color(0.7f, 0.9f, 1f, 1f), zombie.GetComponent<SpriteRenderer>().color);
        game.Do("wait 2.5");
        Assert.Equal(90, Planted<BasePlant>("IceNut").hitPoints);
        game.Do("wait 1.5");                // thawed, it bites again (and is frozen again)
        Assert.Equal(80, Planted<BasePlant>("IceNut").hitPoints);
    }

    [Fact]
    public void BitingTheCharmNutTurnsTheZombieOnItsOwnKindUntilItDies()
    {
        using var game = Level(1, "charmnut");
        var charmed = BitesThe(game, "charmnut", "CharmNut");
        int row = Row(charmed);
        var spawner = UnityEngine.Object.FindObjectOfType<ZombieSpawner>();
        var other = spawner.SpawnZombieAtPoint("Zombie", row).GetComponent<BaseZombie>();
        game.Do("wait 0.1");
        float x = charmed.transform.position.x;
        Assert.True(charmed.isCharmed);
        Assert.Equal(new Color(1f, 0.5f, 1f, 1f), charmed.GetComponent<SpriteRenderer>().color);
        Assert.Equal(LayerMask.NameToLayer("CharmZombie"), charmed.gameObject.layer);
        game.Do("wait 2.5");
        Assert.True(charmed.transform.position.x > x);   // it turned round to meet the other zombie
        Assert.True(other.hitPoints < 200);
        game.Do("wait 0.6");
        Assert.True(charmed.IsDead());

        // Back in the pool it is a plain zombie again: on the Zombie layer, untinted, walking to the house.
        game.Do("wait 2");
        Assert.False(charmed.gameObject.activeSelf);
        for (int i = 0; i < 12 && !charmed.gameObject.activeSelf; i++) spawner.SpawnZombieAtPoint("Zombie", row);
        Assert.True(charmed.gameObject.activeSelf);
        Assert.False(charmed.isCharmed);
        Assert.Equal(LayerMask.NameToLayer("Zombie"), charmed.gameObject.layer);
        Assert.Equal(Color.white, charmed.GetComponent<SpriteRenderer>().color);
        x = charmed.transform.position.x;
        game.Do("wait 0.5");
        Assert.True(charmed.transform.position.x < x);
    }
}
