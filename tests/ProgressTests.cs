using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// Job 17: progress kept across runs. Levels, plants, resources and settings saved by one run are there in the next.
public class ProgressTests : IDisposable
{
    // A prefs file of this test process alone, so that what the second run reads is what the first one wrote.
    readonly string file = Path.Combine(Path.GetTempPath(), $"lawn-tests-progress-{Environment.ProcessId}.json");

    GameRun FirstRun() => new GameRun(() =>
    {
        File.Delete(file);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", file);
    });

    public void Dispose() => File.Delete(file);

    // The player quits; the game starts again on what was saved. The prefs file is named another way, so it is read afresh.
    CommandRunner Relaunch(GameRun game)
    {
        game.Do("quit");
        Engine.Reset();
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetDirectoryName(file), ".", Path.GetFileName(file)));
        GameScene.Build();
        return new CommandRunner(game.Log);
    }

    [Fact]
    public void SettingsChosenInOneRunAreShownAndUsedInTheNext()
    {
        using var game = FirstRun();
        game.Do("wait 0.2", "set GameSpeedSlider Slider.value 2", "set SFXVolumeSlider Slider.value 0.5", "set MusicVolumeSlider Slider.value 0.3");

        Relaunch(game).Run("wait 0.2");
        Assert.Equal(2f, GameRun.Get<Slider>("GameSpeedSlider").value);
        Assert.Equal(0.5f, GameRun.Get<Slider>("SFXVolumeSlider").value);
        Assert.Equal(0.3f, GameRun.Get<Slider>("MusicVolumeSlider").value);
        Assert.Equal("音乐音量: 30%", OnScreen.Text("MainMenuPanel/SettingsPanel/MusicVolumeText"));
        Assert.Equal(2f, Time.timeScale);
        Assert.Equal(0.3f, GameRun.Get<AudioSource>("MusicSource").volume);
        Assert.Equal(0.5f, AudioManager.Instance.sfxVolume);
    }

    [Fact]
    public void AWonLevelItsPlantAndTheSunAreThereInTheNextRun()
    {
        using var game = FirstRun();
        // Fast game, sun every second; a peashooter goes into each row that a zombie walks in.
        game.Do("set SunlightGenerator SunlightGenerator.generationInterval 1", "wait 0.2", "set GameSpeedSlider Slider.value 3");
        game.StartLevel(1, "peashooter");
        var planted = new bool[5];
        for (int i = 0; i < 200 && GameManager.Instance.CurrentGameState == GameManager.GameState.Playing; i++)
        {
            foreach (var zombie in UnityEngine.Object.FindObjectsOfType<BaseZombie>())
            {
                int row = Mathf.FloorToInt(zombie.transform.position.y + 3);
                if (planted[row] || !GameRun.Get<Button>("Card_peashooter_SlotCard").interactable) continue;
                game.Do("click Card_peashooter_SlotCard", $"tap -4.4 {row - 2.5}");
                planted[row] = true;
            }
            game.Do("wait 0.25");
        }
        Assert.Equal("散弹射手", OnScreen.Text("VictoryPanel/UnlockedPlantName"));
        game.Do("click NextLevelButton", "wait 0.1");
        int sun = ResourceManager.Instance.GetResourceAmount(ResourceManager.ResourceType.Sunlight);

        var next = Relaunch(game);
        next.Run("wait 0.2");
        Assert.Equal(sun, ResourceManager.Instance.GetResourceAmount(ResourceManager.ResourceType.Sunlight));
        next.Run("click StartButton");
        Assert.True(GameRun.Get<Button>("LevelButton_2").interactable);
        Assert.False(GameRun.Get<Button>("LevelButton_3").interactable);
        next.Run("click LevelButton_2");
        next.Run("wait 0.2");
        Assert.True(OnScreen.Shows("CardSelectionPanel/CardContainer/Card_threepeater"));
        Assert.False(OnScreen.Shows("CardSelectionPanel/CardContainer/Card_cherrybomb"));
    }
}
