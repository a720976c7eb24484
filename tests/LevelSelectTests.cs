/*
 * Drives a game run through the main menu into level select and checks the buttons, their locking
 * and the start of a chosen level. Progress is seeded before the scene starts, so level 2 is
 * already unlocked when the menu first shows.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 3: level select. A button per level config, locked/unlocked by saved progress; choosing one loads it and starts it.
public class LevelSelectTests
{
    [Fact]
    public void ALockedLevelButtonIsNotInteractableAndAnUnlockedOneStartsItsLevel()
    {
        // The callback writes the unlock flag before the run starts; level 3 gets no flag and so
        // stays locked.
        using var game = new GameRun(() => PlayerPrefs.SetInt("Level_Unlocked_2", 1));
        // Opening level select and backing out first checks that the back button returns to the
        // main menu and hides the selection panel.
        game.Do("wait 0.5", "click StartButton", "click BackButton");
        Assert.True(OnScreen.Shows("MainMenuPanel"));
        Assert.False(OnScreen.Shows("LevelSelectionPanel"));

        game.Do("click StartButton");
        Assert.Equal(GameManager.GameState.LevelSelect, GameManager.Instance.CurrentGameState);
        string[] names = { "白天的草坪", "夜晚的草坪", "冰车来袭" };
        for (int i = 1; i <= 3; i++)
            Assert.Equal(names[i - 1], OnScreen.Text($"LevelSelectionPanel/LevelButtonContainer/LevelButton_{i}/Text"));
        Assert.True(GameRun.Get<Button>("LevelButton_1").interactable);
        Assert.True(GameRun.Get<Button>("LevelButton_2").interactable);
        Assert.False(GameRun.Get<Button>("LevelButton_3").interactable);

        // A click on the locked button must change nothing: the state stays LevelSelect and no
        // card selection opens.
        game.Do("click LevelButton_3", "wait 0.2");
        Assert.Equal(GameManager.GameState.LevelSelect, GameManager.Instance.CurrentGameState);
        Assert.False(OnScreen.Shows("CardSelectionPanel"));

        game.Do("click LevelButton_2", "wait 0.2");
        // The chosen level is recorded as the current index, 2 here as in the button name, and the
        // game moves straight to Playing.
        Assert.Equal(2, GameManager.Instance.CurrentLevelIndex);
        Assert.Equal(GameManager.GameState.Playing, GameManager.Instance.CurrentGameState);
        Assert.False(OnScreen.Shows("LevelSelectionPanel"));
        Assert.True(OnScreen.Shows("CardSelectionPanel"));
        // Level 2 is the night lawn, two waves of four zombies, and has no dialogue.
        Assert.True(GameRun.Find("MapManager/NightMap").activeInHierarchy);
        Assert.False(GameRun.Find("MapManager").transform.Find("DayMap").gameObject.activeSelf);
        Assert.Equal(2, LevelManager.Instance.GetTotalWaves());
        Assert.Equal(4, LevelManager.Instance.GetTotalZombies());
        Assert.False(OnScreen.Shows("DialoguePanel"));
    }
}
