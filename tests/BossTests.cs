using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static SpecialPlantTests;

// Job 12: level 3's boss wave and the ice car boss.
public class BossTests
{
    static string Music() => GameRun.Get<AudioSource>("MusicSource").clip.name;

    static bool OthersOnTheField() => UnityEngine.Object.FindObjectsOfType<BaseZombie>().Any(z => !(z is DaveIceCarBoss));

    // Runs frames of 0.1 s until the condition holds (at most the given seconds).
    static void Until(GameRun game, Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 10 && !done(); i++) game.Do("wait 0.1");
        Assert.True(done());
    }

    [Fact]
    public void TheBossWaveWarnsDrivesDashesCrushesRagesAndCanBeBeaten()
    {
        using var game = Level(3, "peashooter", "potatomine");
        Plant(game, "potatomine", 8, Row(Zombie()));   // ends wave 1
        Plant(game, "peashooter", 0, 2);               // the boss comes down row 2
        game.Do("wait 5");
        Plant(game, "peashooter", 1, 2);
        game.Do("wait 5");
        Plant(game, "peashooter", 7, 2);               // in the way of its first dash

        // Wave 2 opens with the boss: a warning and the boss music, and no other zombie yet.
        Until(game, () => UnityEngine.Object.FindObjectsOfType<BaseZombie>().Length == 0 && Music() == "boss_battle", 10);
        Assert.Contains("警告：Boss来袭！", GameRun.Get<TMPro.TextMeshProUGUI>("BossWarning").text);
        Until(game, () => DaveIceCarBoss.Instance != null && DaveIceCarBoss.Instance.gameObject.activeInHierarchy, 4);
        var boss = DaveIceCarBoss.Instance;
        Assert.Equal(-0.8f, boss.transform.position.y, 2);

        // It dashes at once (2 units a second, not its driving pace) and crushes the peashooter in its way.
        float x = boss.transform.position.x;
        game.Do("wait 0.5");
        Assert.True(x - boss.transform.position.x > 1f);
        Until(game, () => !GridManager.Instance.IsCellOccupied(new Vector2Int(7, 2)), 2);
        Assert.Contains("植物 Peashooter(Clone) 被摧毁", game.Log.ToString());
        x = boss.transform.position.x;
        game.Do("wait 1");
        Assert.True(boss.transform.position.x < x);

        // At half its hit points it rages: its dash comes round twice as often.
        game.Do("show DaveIceCarBoss");
        Assert.Contains("dashCooldown = 8", game.Log.ToString());
        Until(game, () => boss.hitPoints <= 100, 10);
        Assert.False(boss.IsDead());
        Assert.False(OthersOnTheField());
        int mark = game.Log.ToString().Length;
        game.Do("show DaveIceCarBoss");
        Assert.Contains("dashCooldown = 4", game.Log.ToString().Substring(mark));

        // A potato mine ahead of it beats it; then the battle music and the wave's own zombies come back.
        Plant(game, "potatomine", 2, 2);
        Until(game, () => boss.IsDead(), 5);
        Assert.Equal("boss_battle", Music());
        Until(game, () => !boss.gameObject.activeInHierarchy, 2);
        Until(game, OthersOnTheField, 2);
        Assert.Equal("gameplay", Music());
        Assert.True(GridManager.Instance.IsCellOccupied(new Vector2Int(0, 2)));
    }

    // The boss straight from the spawner, in a row clear of the level's zombies, once its first dash (2 units in 1 s) is over.
    static DaveIceCarBoss DashedBoss(GameRun game, out int row)
    {
        row = Lawn.FreeRows().Item1;
        var boss = (DaveIceCarBoss)Lawn.Spawn("DaveIceCarBoss", row);
        game.Do("wait 1.2");
        return boss;
    }

    [Fact]
    public void TheBossBitesThePlantInFrontOfIt()
    {
        using var game = Level(1, "peashooter");
        DashedBoss(game, out int row);
        Plant(game, "peashooter", 8, row);   // just ahead of it
        game.WaitUntil(() => !GridManager.Instance.IsCellOccupied(new Vector2Int(8, row)), 3);
        Assert.Contains("Boss通过动画事件攻击植物", game.Log.ToString());
    }

    [Fact]
    public void ABossThatRagedComesBackFromThePoolCalm()
    {
        using var game = Level(1, "peashooter");
        var boss = DashedBoss(game, out int row);
        boss.TakeDamage(120);
        game.Do("wait 0.1", "show DaveIceCarBoss");
        Assert.Contains("dashCooldown = 4", game.Log.ToString());
        boss.TakeDamage(100);
        game.WaitUntil(() => !boss.gameObject.activeSelf, 3);

        Assert.Same(boss, Lawn.Spawn("DaveIceCarBoss", row));
        int mark = game.Log.ToString().Length;
        game.Do("wait 0.1", "show DaveIceCarBoss");
        Assert.Contains("dashCooldown = 8", game.Log.ToString().Substring(mark));
    }
}
