using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 15: a zombie reaching the house ends the level; the game-over panel's restart starts the level afresh.
public class GameOverTests
{
    static BaseZombie[] Zombies() => Object.FindObjectsOfType<BaseZombie>();

    [Fact]
    public void AZombieAtTheHouseEndsTheLevelAndRestartStartsItAfresh()
    {
        // Three times the speed: the first zombie needs some 25 s of game time to cross the lawn.
        using var game = new GameRun(() => PlayerPrefs.SetFloat("GameSpeed", 3f));
        game.Do("set SunlightGenerator SunlightGenerator.generationInterval 1000");
        game.StartLevel(1, "peashooter");
        // All 50 sun on a peashooter in a row the first zombie does not walk.
        float row = Assert.Single(Zombies()).transform.position.y;
        game.Do("click Card_peashooter_SlotCard", row > 0 ? "tap -4.4 -2.8" : "tap -4.4 1.2");
        Assert.Equal("0", GameRun.Get<TextMeshProUGUI>("SunCountText").text);

        for (int i = 0; i < 30 && GameManager.Instance.CurrentGameState != GameManager.GameState.GameOver; i++)
            game.Do("wait 0.5");
        Assert.Equal(GameManager.GameState.GameOver, GameManager.Instance.CurrentGameState);
        Assert.True(Assert.Single(Zombies()).transform.position.x < -4.5f);
        Assert.True(GameRun.Find("GameOverPanel").activeInHierarchy);
        Assert.Equal(0f, Time.timeScale);   // the lawn stands still

        game.Do("click GameOverRestartButton", "wait 0.5");
        Assert.Empty(Zombies());
        Assert.Empty(Object.FindObjectsOfType<BasePlant>());
        Assert.False(GameRun.Find("Canvas/GameOverPanel").activeSelf);
        Assert.True(GameRun.Find("CardSelectionPanel").activeInHierarchy);
        Assert.Equal(0, GameRun.Find("Slot0").transform.childCount);
        Assert.Equal(0f, GameRun.Get<Slider>("LevelProgressSlider").value);
        Assert.Equal("50", GameRun.Get<TextMeshProUGUI>("SunCountText").text);

        // The level runs again from wave 1, with the sun it starts with.
        game.Do("click Card_peashooter", "wait 0.6", "click FinishButton", "wait 1");
        Assert.True(GameRun.Get<Button>("Card_peashooter_SlotCard").interactable);
        var zombie = Assert.Single(Zombies());
        Assert.Equal(1f, GameRun.Get<Slider>("LevelProgressSlider").value);
        Assert.StartsWith("波次: 1", GameRun.Get<TextMeshProUGUI>("WaveInfoText").text);
        float x = zombie.transform.position.x;
        game.Do("wait 0.5");
        Assert.True(zombie.transform.position.x < x);
    }
}
