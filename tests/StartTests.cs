/*
 * Checks that a fresh run brings up each listed manager object and the main menu with menu music.
 * It also checks that a pool made before the pool manager exists still ends up under its
 * container.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void ManagersComeUpAndTheMainMenuShowsWithMenuMusic()
    {
        using var game = new GameRun();
        game.Do("wait 0.2");
        // These managers are found by object name, while CardManager and UIManager are checked
        // through their Instance.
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

    [Fact]
    public void PoolsMadeBeforeThePoolManagerStartsHangInItsContainer()
    {
        // The scene's own EffectManager starts before the pool manager that the initializer makes.
        using var game = new GameRun(() => new UnityEngine.GameObject("EffectManager").AddComponent<EffectManager>());
        game.Do("wait 0.2");
        // The ?. keeps a pool left at the root from throwing: its null parent name simply fails
        // the equality.
        Assert.Equal("ObjectPools", GameRun.Find("explosionPool").transform.parent?.name);
    }
}
