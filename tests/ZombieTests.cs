/*
 * Lawn extends GameRun with player-like actions: plant by clicking a slot card and then tapping a
 * cell's world point, start a level with 1000 sun, spawn through ZombieSpawner, read rows, and
 * step frames until a condition holds. ZombieTests uses them to check a zombie walking, biting and
 * freeing a plant's cell, armor wearing through its sprites before the body is hit, a killed
 * zombie returning to ZombiePool with its prefab's hit points, and the pool's maximum size.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Lawn helpers shared by the wave, shooter, zombie and data tests.
static class Lawn
{
    public static Vector2 Cell(int col, int row) => GridManager.Instance.GridToWorldPosition(new Vector2Int(col, row));

    // A slot card, then a tap on the cell, as a player plants.
    public static void Plant(this GameRun game, string plantId, int col, int row)
    {
        var p = Cell(col, row);
        // Invariant formatting keeps a '.' decimal point in the tap coordinates whatever the
        // machine's culture, e.g. "tap 1.5 -2" rather than "tap 1,5 -2".
        game.Do("click Card_" + plantId + "_SlotCard", FormattableString.Invariant($"tap {p.x} {p.y}"));
    }

    // Main menu to level N with the named cards, and plenty of sun once the level has begun (it starts with 50).
    public static void StartWithSun(this GameRun game, int level, params string[] plantIds)
    {
        game.StartLevel(level, plantIds);
        ResourceManager.Instance.SetResourceAmount(ResourceManager.ResourceType.Sunlight, 1000);
    }

    public static BaseZombie[] Zombies() => UnityEngine.Object.FindObjectsOfType<BaseZombie>();

    public static int Row(Component c) => GridManager.Instance.WorldToGridPosition(c.transform.position).y;

    // What LevelManager does for a wave's zombie, on a chosen row.
    public static BaseZombie Spawn(string key, int row) =>
        UnityEngine.Object.FindObjectOfType<ZombieSpawner>().SpawnZombieAtPoint(key, row).GetComponent<BaseZombie>();

    // Two neighbouring rows clear of the level's own zombies.
    public static (int, int) FreeRows()
    {
        // Rows r and r+1 are tried for r from 0 to 3, so rows up to 4 are used. With zombies on
        // rows 0 and 2, r = 0, 1 and 2 fail and (3, 4) is returned.
        var taken = Zombies().Select(Row).ToList();
        for (int r = 0; r < 4; r++)
            if (!taken.Contains(r) && !taken.Contains(r + 1)) return (r, r + 1);
        throw new InvalidOperationException("no two free rows");
    }

    // Runs frames until the condition holds (at most the given game seconds).
    public static void WaitUntil(this GameRun game, Func<bool> done, float seconds)
    {
        // Each step is about one 60 fps frame, so 6 s allows up to 360 steps. The condition is
        // checked once more afterward so a timeout fails with the message.
        for (int i = 0; i < seconds * 60 && !done(); i++) game.Do("wait 0.017"); // one frame
        Assert.True(done(), "not within " + seconds + " s");
    }
}

public class ZombieTests
{
    /// <summary>
    /// The setup action passed to GameRun stores the level as unlocked in PlayerPrefs.
    /// </summary>
    static GameRun Game(int level) => new GameRun(() => PlayerPrefs.SetInt("Level_Unlocked_" + level, 1));

    [Fact]
    public void AZombieSpawnedForALevelKeyWalksToAPlantBitesItUntilItDiesAndFreesItsCell()
    {
        using var game = Game(2);
        game.StartWithSun(2, "peashooter");
        // A free row keeps the level's own zombies from reaching the test's plant or interfering
        // with its zombie.
        int row = Lawn.FreeRows().Item1;
        var zombie = Lawn.Spawn("ConeZombie", row);
        // Column 8 is near the right, where the left-walking zombie reaches the plant within the 5
        // s wait.
        game.Plant("peashooter", 8, row);
        var cell = new Vector2Int(8, row);
        var plant = GridManager.Instance.GetPlantAt(cell).GetComponent<BasePlant>();
        float x = zombie.transform.position.x;

        game.Do("wait 5");
        Assert.True(zombie.transform.position.x < x - 1f, "the zombie walks left");
        Assert.True(zombie.isAttacking);
        Assert.True(plant.hitPoints < 100, "the plant is bitten");

        // Unity's overloaded == makes a destroyed plant compare equal to null.
        game.WaitUntil(() => plant == null, 15);
        Assert.False(GridManager.Instance.IsCellOccupied(cell));
        Assert.Null(GridManager.Instance.GetPlantAt(cell));
        Assert.False(zombie.IsDead());
        x = zombie.transform.position.x;
        game.Do("wait 1");
        Assert.True(zombie.transform.position.x < x - 0.3f, "with the plant gone it walks on");
    }

    [Fact]
    public void ArmorTakesTheHitsAndShowsItsDamageUntilItBreaks()
    {
        using var game = Game(2);
        game.StartWithSun(2, "peashooter");
        int row = Lawn.FreeRows().Item1;
        game.Plant("peashooter", 0, row);
        var zombie = Lawn.Spawn("ConeZombie", row);
        game.Do("wait 0.05");
        // Armor sprites are children of ArmorMount. Each distinct sprite is recorded in order
        // while the body stays at 200, for at most 200 steps of 0.1 s.
        var mount = zombie.transform.Find("ArmorMount");
        var seen = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 200 && mount.childCount > 0; i++)
        {
            var sprite = mount.GetChild(0).GetComponent<SpriteRenderer>().sprite.name;
            // Only a change from the last name is added, so a sprite shown for many frames is
            // recorded once.
            if (seen.LastOrDefault() != sprite) seen.Add(sprite);
            Assert.Equal(200, zombie.hitPoints);
            game.Do("wait 0.1");
        }
        Assert.Equal(new[] { "Cone_0", "Cone_1", "Cone_2" }, seen);
        Assert.Equal(0, mount.childCount);
        // The armor leaves a particle effect named Zombie_cone when it breaks.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Zombie_cone");
        game.Do("wait 1.6");
        Assert.True(zombie.hitPoints < 200, "the body takes the hits once the armor is gone");
    }

    [Fact]
    public void AZombieKilledWhileBitingBitesNoMoreAndGoesBackToThePool()
    {
        using var game = Game(1);
        game.StartWithSun(1, "peashooter");
        int row = Lawn.FreeRows().Item1;
        game.Plant("peashooter", 8, row);
        var plant = GridManager.Instance.GetPlantAt(new Vector2Int(8, row)).GetComponent<BasePlant>();
        game.Do("wait 5.1");
        var zombie = Lawn.Spawn("Zombie", row);
        // A second peashooter at column 7 adds fire on the zombie biting the plant at column 8.
        game.Plant("peashooter", 7, row);

        game.WaitUntil(zombie.IsDead, 12);
        // The plant's hit points are taken at the zombie's death; the same value 2 s later shows
        // the bite stopped with it.
        int hitPoints = plant.hitPoints;
        Assert.True(hitPoints < 100, "it was biting");
        game.Do("wait 2");
        Assert.Equal(hitPoints, plant.hitPoints);
        Assert.False(zombie.gameObject.activeSelf);
        Assert.Equal("ZombiePool", zombie.transform.parent.name);
        // The pooled zombie has 200 hit points again even though it was killed.
        Assert.Equal(200, zombie.hitPoints);
    }

    [Fact]
    public void AZombieBackFromThePoolHasTheHitPointsItsPrefabSets()
    {
        // The loaded prefab's hitPoints is set to 60 before the level starts, so a spawned zombie
        // and one returned to the pool should both read 60.
        using var game = new GameRun(() => Resources.Load<GameObject>("Prefabs/Zombies/Zombie").GetComponent<BaseZombie>().hitPoints = 60);
        game.StartWithSun(1, "peashooter");
        int row = Lawn.FreeRows().Item1;
        var zombie = Lawn.Spawn("Zombie", row);
        Assert.Equal(60, zombie.hitPoints);
        game.Plant("peashooter", 0, row);
        // An inactive zombie is one that has gone back to the pool.
        game.WaitUntil(() => !zombie.gameObject.activeSelf, 15);
        Assert.Equal(60, zombie.hitPoints);
    }

    [Fact]
    public void AZombiePoolMakesNoMoreZombiesThanItsMaximumWhileTheyAreOnTheField()
    {
        using var game = new GameRun();
        game.Do("set ObjectPoolManager ObjectPoolManager.defaultMaxPoolSize 10"); // a scene setting
        game.StartLevel(1, "peashooter");
        var spawner = UnityEngine.Object.FindObjectOfType<ZombieSpawner>();
        // Twelve spawn requests over rows 0 to 4 (i % 5) against a maximum of 10 leave two
        // unfilled.
        for (int i = 0; i < 12; i++) spawner.SpawnZombieAtPoint("Zombie", i % 5);
        // With all 10 zombies on the field, fetching another by key gives null.
        Assert.Null(ObjectPoolManager.Instance.GetObjectFromPoolByKey("Zombie")); // as the splitter fetches
        Assert.Equal(10, Lawn.Zombies().Length);
        Assert.Equal(10, GameRun.Find("ZombiePool").transform.childCount);
    }
}
