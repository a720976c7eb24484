/*
 * Checks the three sliders on the main menu's settings panel: their labels, their effect on time
 * scale, music volume and effect volume, and the PlayerPrefs keys they write.
 */
using UnityEngine;
using Xunit;

// Job 2: settings. Game speed, SFX and music volume sliders, shown and saved.
public class SettingsTests
{
    [Fact]
    public void SlidersShowTheSettingsApplyThemAndSaveThem()
    {
        using var game = new GameRun();
        game.Do("wait 0.2");
        const string panel = "MainMenuPanel/SettingsPanel/";
        // The defaults are speed 1.0, effects at 100% and music at 80%. Speed shows one decimal
        // and volumes show whole percents.
        Assert.Equal("游戏速度: 1.0x", OnScreen.Text(panel + "GameSpeedText"));
        Assert.Equal("音效音量: 100%", OnScreen.Text(panel + "SFXVolumeText"));
        Assert.Equal("音乐音量: 80%", OnScreen.Text(panel + "MusicVolumeText"));

        // Each slider value is checked in three places: its label, the live setting it drives, and
        // its PlayerPrefs key.
        game.Do("set GameSpeedSlider Slider.value 2.5", "set SFXVolumeSlider Slider.value 0.5", "set MusicVolumeSlider Slider.value 0.3", "wait 0.1");
        Assert.Equal("游戏速度: 2.5x", OnScreen.Text(panel + "GameSpeedText"));
        Assert.Equal("音效音量: 50%", OnScreen.Text(panel + "SFXVolumeText"));
        Assert.Equal("音乐音量: 30%", OnScreen.Text(panel + "MusicVolumeText"));
        Assert.Equal(2.5f, Time.timeScale);
        Assert.Equal(0.3f, GameRun.Get<AudioSource>("MusicSource").volume);
        Assert.Equal(0.5f, AudioManager.Instance.sfxVolume);
        Assert.Equal(2.5f, PlayerPrefs.GetFloat("GameSpeed"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("SFXVolume"));
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("MusicVolume"));
    }
}
