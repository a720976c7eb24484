/*
 * Checks the pause menu through a game run: Escape and the menu button switch between Playing and
 * Paused, restart brings the level back to card selection, and return to level select takes the
 * level down. The State property reads the game manager afresh on each use, so every assertion
 * sees what the last command left.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 14: pause menu. Escape or the menu button pauses and resumes; restart the level; return to level select.
public class PauseTests
{
    static GameManager.GameState State => GameManager.Instance.CurrentGameState;

    [Fact]
    public void EscapeAndTheMenuButtonPauseAndResumeAtTheChosenSpeed()
    {
        using var game = new GameRun();
        // The speed slider is set to 2 before any level, so that a resume can be checked to
        // restore the chosen speed rather than 1.
        game.Do("wait 0.2", "set GameSpeedSlider Slider.value 2", "key Escape");
        Assert.Equal(GameManager.GameState.MainMenu, State);  // Escape does nothing outside a level
        game.StartLevel(1, "peashooter");
        Assert.Equal(2f, Time.timeScale);

        game.Do("key Escape");
        Assert.Equal(GameManager.GameState.Paused, State);
        // With timeScale at 0, Time.time must not advance during the one-second wait that follows.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(OnScreen.Shows("MainMenuPanel"));
        Assert.True(OnScreen.Shows("GamePlayPanel"));
        float time = Time.time;
        game.Do("wait 1");
        Assert.Equal(time, Time.time);

        // A pause by Escape stops the music, and a resume by Escape starts it again.
        Assert.False(GameRun.Get<AudioSource>("MusicSource").isPlaying);

        game.Do("key Escape");
        Assert.Equal(GameManager.GameState.Playing, State);
        Assert.Equal(2f, Time.timeScale);
        Assert.False(OnScreen.Shows("MainMenuPanel"));
        Assert.True(GameRun.Get<AudioSource>("MusicSource").isPlaying);

        // The menu button pauses with the music playing on; it, or the close button, resumes.
        game.Do("click MenuButton");
        Assert.Equal(GameManager.GameState.Paused, State);
        Assert.True(OnScreen.Shows("MainMenuPanel"));
        Assert.True(GameRun.Get<AudioSource>("MusicSource").isPlaying);
        game.Do("click MenuButton");
        Assert.Equal(GameManager.GameState.Playing, State);
        Assert.False(OnScreen.Shows("MainMenuPanel"));
        // Opening the menu and closing it with the close button must resume just as a second click
        // on the menu button does, back at speed 2.
        game.Do("click MenuButton", "click CloseMenuButton");
        Assert.Equal(GameManager.GameState.Playing, State);
        Assert.Equal(2f, Time.timeScale);
        Assert.False(OnScreen.Shows("MainMenuPanel"));
    }

    [Fact]
    public void RestartClearsTheLawnAndTheLevelStartsAgain()
    {
        using var game = new GameRun();
        game.StartLevel(1, "peashooter");
        // The tap at (-4.4, -0.5) plants in the first column, and a counter reading 0 shows that
        // planting spent the level's sun.
        game.Do("click Card_peashooter_SlotCard", "tap -4.4 -0.5", "wait 0.1");
        Assert.NotNull(GameRun.Find("Peashooter(Clone)"));
        Assert.Equal("0", OnScreen.Text("GamePlayPanel/SunCountText"));

        game.Do("click MenuButton", "click RestartButton", "wait 0.5");
        Assert.Equal(GameManager.GameState.Playing, State);
        Assert.False(OnScreen.Shows("MainMenuPanel"));
        // After a restart, no plant remains and Slot0 is empty. The peashooter card can also be
        // chosen again.
        Assert.Empty(Object.FindObjectsOfType<BasePlant>());
        Assert.True(OnScreen.Shows("CardSelectionPanel"));
        Assert.Equal(0, GameRun.Find("Slot0").transform.childCount);
        Assert.True(GameRun.Get<Button>("Card_peashooter").interactable);

        // The sun is kept, not given back; the counter shows what there is, and the card goes by it.
        game.Do("click Card_peashooter", "wait 0.6", "click FinishButton", "wait 0.2");
        int sun = ResourceManager.Instance.GetResourceAmount(ResourceManager.ResourceType.Sunlight);
        Assert.Equal(sun.ToString(), OnScreen.Text("GamePlayPanel/SunCountText"));
        // The slot card is interactable exactly when the kept sun covers the 50 that a peashooter
        // costs.
        Assert.Equal(sun >= 50, GameRun.Get<Button>("Card_peashooter_SlotCard").interactable);
    }

    [Fact]
    public void ReturnToLevelSelectStopsTheLevel()
    {
        using var game = new GameRun();
        game.StartLevel(1, "peashooter");
        game.Do("click Card_peashooter_SlotCard", "tap -4.4 -0.5", "wait 0.1");
        // The particle object is made outside any pool, and the return to level select must leave
        // it active and unparented.
        var snow = new GameObject("Snow"); // the scene's own particles, no pooled effect
        snow.AddComponent<ParticleSystem>();

        game.Do("click MenuButton", "click ReturnToLevelMenuButton", "wait 0.2");
        Assert.True(snow.activeSelf);
        Assert.Null(snow.transform.parent);
        Assert.Equal(GameManager.GameState.LevelSelect, State);
        Assert.True(OnScreen.Shows("LevelSelectionPanel"));
        Assert.False(OnScreen.Shows("MainMenuPanel"));
        Assert.False(OnScreen.Shows("GamePlayPanel"));
        Assert.False(LevelManager.Instance.IsGameActive());
        Assert.Empty(Object.FindObjectsOfType<BasePlant>());
        // Leaving the level restores speed 1 and puts the menu theme back on the music source.
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("MenuTheme", GameRun.Get<AudioSource>("MusicSource").clip.name);

        // Starting level 1 again shows an empty Slot0, so the earlier card choice is not carried
        // over.
        game.Do("click LevelButton_1", "wait 0.2");
        Assert.True(OnScreen.Shows("CardSelectionPanel"));
        Assert.Equal(0, GameRun.Find("Slot0").transform.childCount);
    }
}
