using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// Job 6: sky sun falls once the plants are chosen; tapped or left alone, it is collected into the sun count.
public class SunTests
{
    static Sunlight[] Suns() => Object.FindObjectsOfType<Sunlight>();

    static string SunCount() => GameRun.Get<TextMeshProUGUI>("SunCountText").text;

    // Level 1 with a sun a second, up to the moment the first sky sun is in view.
    static GameRun LevelWithFirstSun()
    {
        var game = new GameRun();
        game.Do("set SunlightGenerator SunlightGenerator.generationInterval 1");
        game.Do("wait 0.5", "click StartButton", "click LevelButton_1", "wait 0.5", "click Card_peashooter", "wait 1.5");
        Assert.Empty(Suns());   // no sky sun while plants are being chosen
        game.Do("click FinishButton", "wait 1.1");
        Assert.Single(Suns());
        game.Do("set SunlightGenerator SunlightGenerator.generationInterval 1000");
        return game;
    }

    [Fact]
    public void ATappedSunAdds25Sun()
    {
        using var game = LevelWithFirstSun();
        var sun = Suns()[0];
        var from = sun.transform.position;
        game.Do("wait 0.5");
        Assert.True(sun.transform.position.y < from.y - 0.3f);   // it falls
        Assert.Equal("50", SunCount());
        var at = sun.transform.position;
        game.Do(System.FormattableString.Invariant($"tap {at.x} {at.y}"), "wait 2");
        Assert.Equal("75", SunCount());
        Assert.Empty(Suns());   // back in the pool
    }

    [Fact]
    public void AnUntappedSunIsCollectedByItself()
    {
        using var game = LevelWithFirstSun();
        game.Do("wait 2.5");
        Assert.Equal("50", SunCount());
        game.Do("wait 6");
        Assert.Equal("75", SunCount());
        Assert.Empty(Suns());
    }
}
