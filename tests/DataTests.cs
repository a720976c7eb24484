/*
 * Plays level one to victory on the shipped data, then checks the log for each plant config,
 * projectile prefab and listed effect being loaded, and asks the audio manager for each listed
 * music and sound clip. InScene adds the projectile and effect managers with debugMode on, inside
 * the callback GameRun runs before it builds the scene. Console output from that callback goes to
 * a separate writer, and it is joined to the game log before the checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DataTests
{
    static readonly string[] Music = { "MenuTheme", "gameplay", "winmusic", "losemusic", "Chooseyourseeds", "boss_battle" };
    static readonly string[] Sounds =
    {
        "tap", "seedlift", "chomp", "metal_hit", "metal_break", "boss_rage", "car_engine", "car_dash", "car_crash", "tap2",
        "plant", "shoot", "explosion", "splat", "cherrybomb", "points", "boss_warning", "bleep", "PokerCheers", "buzzer",
        "fertilizer", "plantCardClickSound", "pause", "groan", "awooga",
    };
    static readonly string[] Effects =
        { "Zombie_cone", "boss_rage", "car_crash", "explosion", "glow", "smoke", "FertilizerToolSfx", "rock", "cherry_boom" };

    // A manager the scene holds, with debugMode ticked in the inspector (so it logs what it loads).
    static void InScene<T>() where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        // The object stays inactive while the component is added, so under Unity's rules the
        // component's Awake waits until the flag is set and the object is switched on.
        go.SetActive(false);
        var manager = go.AddComponent<T>();
        typeof(T).GetField("debugMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, true);
        go.SetActive(true);
    }

    [Fact]
    public void LevelOneRunsOnTheShippedDataLoadingEveryConfigPrefabAndClipAndCanBeWon()
    {
        var early = new StringWriter();
        using var game = new GameRun(() =>
        {
            // GameRun redirects the console to its own log only after this callback returns, so
            // the managers' first load messages land in this writer instead.
            Console.SetOut(early);
            InScene<ProjectileManager>();
            InScene<EffectManager>();
        });
        game.StartWithSun(1, "peashooter");
        // A peashooter in every row, the first zombie's row first, then a second in every row.
        int first = Lawn.Row(Lawn.Zombies().Single());
        // For example, if the first zombie walks row 3, the rows are planted in the order 3, 0, 1,
        // 2, 4.
        var rows = new[] { first }.Concat(Enumerable.Range(0, 5).Where(r => r != first)).ToArray();
        foreach (int col in new[] { 0, 1 })
            foreach (int row in rows)
            {
                game.Plant("peashooter", col, row);
                game.Do("wait 5.1"); // the card's cooldown
            }
        game.WaitUntil(() => GameManager.Instance.CurrentGameState == GameManager.GameState.Victory, 60);
        Assert.True(GameRun.Find("VictoryPanel").activeInHierarchy);

        string log = early + game.Log.ToString();
        foreach (var plant in Resources.LoadAll<PlantDataSO>("config/plantconfig"))
            Assert.Contains($"成功加载植物配置: {plant.plantName} (ID: {plant.plantId})", log);
        foreach (var prefab in Resources.LoadAll<GameObject>("Prefabs/Projectiles"))
            Assert.Contains("加载子弹: " + prefab.name.ToLower(), log);
        Assert.Contains("ProjectileManager成功连接到ObjectPoolManager", log);
        foreach (var effect in Effects) Assert.Contains("加载特效: " + effect.ToLower(), log);
        Assert.DoesNotContain("不存在", log);
        foreach (var key in Music) Assert.NotNull(AudioManager.Instance.GetMusicClip(key));
        foreach (var key in Sounds) Assert.NotNull(AudioManager.Instance.GetSFXClip(key));
        Assert.DoesNotContain("未找到", early + game.Log.ToString());
    }
}
