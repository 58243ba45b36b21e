using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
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

    /// <summary>Plays a second process that joins the host on the LAN port, as the Netcode stand-in's client does.</summary>
    protected static Socket JoinSecondPlayer()
    {
        var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socket.Connect(IPAddress.Loopback, 7777);
        Run("wait 0.1");
        socket.Receive(new byte[16]);
        socket.Send(Encoding.ASCII.GetBytes("ack\n"));
        Run("wait 0.1");
        return socket;
    }
}

public static class Find
{
    public static List<T> All<T>() where T : Component =>
        Engine.Hierarchy().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).Where(c => c != null).ToList();

    public static GameObject Named(string name) => Engine.Hierarchy().FirstOrDefault(g => g.name == name);

    /// <summary>The first zombie, moved to a spot in front of the player; aiming at "Zombie(Clone)" finds it.</summary>
    public static EnemyController ZombieAt(Vector3 position)
    {
        EnemyController zombie = All<EnemyController>()[0];
        zombie.transform.position = position;
        return zombie;
    }
}
