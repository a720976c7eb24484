/*
 * Drives level 1 with the potatomine card through both of its waves. The first test checks the
 * single first zombie, its spawn row, the wave text, the progress slider and the warning that
 * appears only before the last wave. The second test kills that zombie the same way. It then calls
 * LevelManager.PauseGame during the pause between waves and again while wave 2 spawns, showing
 * that nothing advances until ResumeGame. Each test kills the first zombie with a potato mine at
 * column 4 on its row, and the next wave waits for that.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WaveTests
{
    [Fact]
    public void WavesSpawnTheLevelsZombiesShowTheirProgressAndTheNextWaitsUntilTheKilledZombiesClearTheField()
    {
        using var game = new GameRun();
        game.StartLevel(1, "potatomine");
        var waveText = GameRun.Get<TextMeshProUGUI>("WaveInfoText");
        var progress = GameRun.Get<Slider>("LevelProgressSlider");
        var first = Lawn.Zombies().Single();
        Assert.Equal("Zombie", first.name); // level 1's one key
        // The zombie's y must match, to 3 decimals, the y of the row GridManager maps it to, so a
        // zombie placed between rows fails.
        Assert.Equal(Lawn.Cell(0, Lawn.Row(first)).y, first.transform.position.y, 3); // on a spawn row
        Assert.Equal(3f, progress.maxValue); // the level's total
        Assert.Equal("波次: 1 剩余僵尸: 0", waveText.text);

        game.Do("wait 8"); // past the 5 s wave pause
        Assert.Same(first, Lawn.Zombies().Single());
        // The slider counts spawned zombies: the first wave's one of the level's total of 3.
        Assert.Equal(1f, progress.value, 3);
        Assert.DoesNotContain(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.name == "HugeWaveWarning"); // not on wave 1
        Assert.StartsWith("波次: 1", waveText.text);

        game.Plant("potatomine", 4, Lawn.Row(first));
        game.WaitUntil(first.IsDead, 6);
        // The limit of 7 s leaves room for the 5 s pause between waves after the killed zombie
        // clears.
        game.WaitUntil(() => waveText.text.StartsWith("波次: 2"), 7);
        Assert.Equal("一大波僵尸即将来袭！", GameRun.Get<TextMeshProUGUI>("HugeWaveWarning").text); // the last wave
        game.Do("wait 2");
        Assert.Equal(2, Lawn.Zombies().Count(z => !z.IsDead()));
        // Wave 1's one zombie plus wave 2's two reach the slider's maximum of 3.
        Assert.InRange(progress.value, 2.9f, 3f); // all three spawned
    }

    [Fact]
    public void APauseHoldsTheWavesAndAResumeGoesOnWithThem()
    {
        using var game = new GameRun();
        game.StartLevel(1, "potatomine");
        var first = Lawn.Zombies().Single();
        game.Do("wait 8").Plant("potatomine", 4, Lawn.Row(first));
        game.WaitUntil(first.IsDead, 6);
        // Zombies() can still return killed ones, so only those not IsDead are counted.
        int Alive() => Lawn.Zombies().Count(z => !z.IsDead());

        LevelManager.Instance.PauseGame(); // in the pause between waves
        game.Do("wait 8");
        Assert.StartsWith("波次: 1", GameRun.Get<TextMeshProUGUI>("WaveInfoText").text);
        LevelManager.Instance.ResumeGame();
        game.WaitUntil(() => Alive() == 1, 1); // wave 2 starts

        LevelManager.Instance.PauseGame(); // while it spawns
        game.Do("wait 2");
        Assert.Equal(1, Alive());
        LevelManager.Instance.ResumeGame();
        // One second after resuming, wave 2's second zombie has appeared.
        game.Do("wait 1");
        Assert.Equal(2, Alive());
    }
}
