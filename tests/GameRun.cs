using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One game as the host starts it: the host's scene, its commands, and the log (Debug and command output).
public sealed class GameRun : IDisposable
{
    public readonly StringWriter Log = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly CommandRunner runner;

    public GameRun(Action beforeScene = null)
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), $"lawn-tests-prefs-{Environment.ProcessId}.json"));
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        beforeScene?.Invoke();
        Console.SetOut(Log);
        GameScene.Build();
        runner = new CommandRunner(Log);
    }

    public GameRun Do(params string[] lines)
    {
        foreach (var line in lines) runner.Run(line);
        return this;
    }

    // Main menu → level select → level N, with the named cards chosen; finish starts the battle.
    public GameRun StartLevel(int level, params string[] plantIds)
    {
        Do("wait 0.5", "click StartButton", "click LevelButton_" + level, "wait 0.5");
        foreach (var id in plantIds) Do("click Card_" + id, "wait 0.6");
        return Do("click FinishButton", "wait 0.5");
    }

    public static GameObject Find(string path) => CommandRunner.Find(path);

    public static T Get<T>(string path) where T : Component => Find(path).GetComponent<T>();

    public void Dispose()
    {
        Console.SetOut(console);
        Engine.Reset();
    }
}
