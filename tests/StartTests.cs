using Xunit;

public class StartTests
{
    [Fact]
    public void ManagersComeUpAndTheMainMenuShowsWithMenuMusic()
    {
        using var game = new GameRun();
        game.Do("wait 0.2");
        foreach (var manager in new[] { "GameManager", "ObjectPoolManager", "BulletSplitter", "EffectManager", "AudioManager",
                     "ResourceManager", "PlantManager", "ProjectileManager", "ZombieManager" })
            Assert.NotNull(GameRun.Find(manager));
        Assert.NotNull(CardManager.Instance);
        Assert.NotNull(UIManager.Instance);
        Assert.Equal(GameManager.GameState.MainMenu, GameManager.Instance.CurrentGameState);
        Assert.True(GameRun.Find("MainMenuPanel").activeInHierarchy);
        var music = GameRun.Get<UnityEngine.AudioSource>("MusicSource");
        Assert.True(music.isPlaying);
        Assert.Equal("MenuTheme", music.clip.name);
    }
}
