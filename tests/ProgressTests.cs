using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// Job 17: progress kept across runs. Levels, plants, resources and settings saved by one run are there in the next.
public class ProgressTests
{
    // The player quits; the game starts again on what was saved. The prefs file is named another way, so it is read afresh.
    static CommandRunner Relaunch(GameRun game)
    {
        game.Do("quit");
        Engine.Reset();
        string file = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetDirectoryName(file), ".", Path.GetFileName(file)));
        GameScene.Build();
        return new CommandRunner(game.Log);
    }

    [Fact]
    public void SettingsChosenInOneRunAreShownAndUsedInTheNext()
    {
        using var game = new GameRun();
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
        using var game = new GameRun();
        // Fast game, sun every second: a peashooter in every row before the zombies come.
        game.Do("set SunlightGenerator SunlightGenerator.generationInterval 1", "wait 0.2", "set GameSpeedSlider Slider.value 3");
        game.StartLevel(1, "peashooter");
        for (int row = 0; row < 5; row++)
        {
            for (int i = 0; i < 20 && !GameRun.Get<Button>("Card_peashooter_SlotCard").interactable; i++) game.Do("wait 0.25");
            game.Do("click Card_peashooter_SlotCard", $"tap -4.4 {row - 2.5}");
        }
        for (int i = 0; i < 80 && GameManager.Instance.CurrentGameState != GameManager.GameState.Victory; i++) game.Do("wait 0.5");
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
