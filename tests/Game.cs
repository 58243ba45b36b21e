using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program as Main does, with its data folders in a fresh temp folder, and reads its log.</summary>
public abstract class Game : IDisposable
{
    readonly StringWriter log = new StringWriter();
    readonly TextWriter stderr = Console.Error;

    protected Game(bool pvp = false)
    {
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(data, "game"));
        Environment.SetEnvironmentVariable("STEAM_DATA_PATH", Path.Combine(data, "steam"));
        Console.SetError(log);
        Program.Start(pvp);
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetError(stderr);
    }

    protected static string Run(params string[] commands) => string.Concat(commands.Select(Program.Run));
    protected static string Screen => Program.Screen();
    protected string Log => log.ToString();
    protected static GameManager Gm => GameManager.instance;
    protected static PlayerController Pc => GameManager.instance.localPC;

    protected static void Host() => Run("click Host", "wait 1.5");
}
