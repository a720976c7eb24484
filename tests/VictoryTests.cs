using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 16: victory panel, the level's plant unlocked and saved, the next-level button unlocks the next level and
// returns to level select.
public class VictoryTests
{
    static bool Interactable(string path) => GameRun.Get<Button>(path).interactable;

    static string Text(string path) => GameRun.Get<TextMeshProUGUI>(path).text;

    [Fact]
    public void WinningUnlocksThePlantAndTheNextLevel()
    {
        using var game = new GameRun();
        game.Do("wait 0.5", "click StartButton");
        Assert.False(Interactable("LevelButton_2"));
        game.Do("click LevelButton_1", "wait 0.5", "click Card_peashooter", "wait 0.6", "click FinishButton");

        // Every zombie of both waves is killed as it comes, through its own damage path.
        for (int i = 0; i < 60 && GameManager.Instance.CurrentGameState != GameManager.GameState.Victory; i++)
        {
            foreach (var zombie in Object.FindObjectsOfType<BaseZombie>())
                zombie.TakeDamage(10000);
            game.Do("wait 0.5");
        }
        Assert.Equal(GameManager.GameState.Victory, GameManager.Instance.CurrentGameState);
        Assert.True(GameRun.Find("VictoryPanel").activeInHierarchy);
        Assert.Equal("胜利！解锁新植物！", Text("VictoryTitle"));
        Assert.Equal("散弹射手", Text("UnlockedPlantName"));
        Assert.Equal("Threepeater", GameRun.Get<Image>("UnlockedPlantImage").sprite.name);
        Assert.Equal(1, PlayerPrefs.GetInt("Plant_Unlocked_threepeater"));

        game.Do("click NextLevelButton", "wait 0.5");
        Assert.False(GameRun.Find("Canvas/VictoryPanel").activeSelf);
        Assert.True(GameRun.Find("LevelSelectionPanel").activeInHierarchy);
        Assert.Equal(1, PlayerPrefs.GetInt("Level_Unlocked_2"));
        Assert.Equal(1, PlayerPrefs.GetInt("LastCompletedLevel"));  // level 1 won, level 2 not yet played
        Assert.True(Interactable("LevelButton_2"));
        Assert.False(Interactable("LevelButton_3"));

        // Level 2 offers the unlocked plant.
        game.Do("click LevelButton_2", "wait 0.5");
        Assert.NotNull(GameRun.Find("CardContainer/Card_threepeater"));
    }
}
