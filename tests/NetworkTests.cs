/*
 * Starts a second copy of the program as a dotnet child process fed a script of commands, while
 * this process keeps its own frames in step with real time. The LAN test checks that a second
 * process joins by IP and is dropped when it quits, and that joining with no host fails with a
 * logged error. The Steam tests check that a lobby made by another process is listed, can be
 * selected and can be joined once it has room, and that refreshing with no lobby lists nothing.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

/// <summary>Another process of the example, fed commands; its standard output is its screen.</summary>
public static class OtherProcess
{
    /// <summary>Starts it with these commands typed in; its standard error goes to the log, if given.</summary>
    public static Process Start(string commands, System.Text.StringBuilder log = null)
    {
        // The child runs the program from the test output folder, and all three streams are
        // redirected so commands go in and screen and log text come out.
        var start = new ProcessStartInfo("dotnet", "Example.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        Process process = Process.Start(start);
        // The handler is attached before reading starts so no error line is missed; with no log
        // given, the lines are dropped.
        process.ErrorDataReceived += (_, e) => log?.AppendLine(e.Data);
        process.BeginErrorReadLine();
        process.StandardInput.Write(commands);
        // Closing standard input after the script marks the end of the child's commands.
        process.StandardInput.Close();
        return process;
    }

    /// <summary>Runs this process's frames in real time, as the program does, for the other process to keep up.</summary>
    public static void RealTime(double seconds)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            // Each pass runs 0.05 seconds of frames and then sleeps 50 milliseconds, so this
            // process's time roughly keeps pace with the child's wall clock.
            Program.Run("wait 0.05");
            Thread.Sleep(50);
        }
    }

    /// <summary>Runs this process's frames in real time until the other one ends; true if the condition held once.</summary>
    public static bool RunWhile(Process other, Func<bool> condition)
    {
        bool seen = false;
        while (!other.HasExited)
        {
            Program.Run("wait 0.05");
            // The condition is sampled on every pass and the OR keeps any true result, so a state
            // that holds only briefly still counts.
            seen |= condition();
            Thread.Sleep(50);
        }
        // After the child exits, another 0.2 seconds of frames lets its departure be handled
        // before the last check.
        Program.Run("wait 0.2");
        return seen || condition();
    }
}

public class LanTests : Game
{
    [Fact]
    public async Task ASecondProcessJoinsByIpAndIsDroppedWhenItQuits()
    {
        Host();
        Process client = OtherProcess.Start("set IP 127.0.0.1\nclick Join\nwait 2\nscreen\nquit\n");
        // Standard output is read asynchronously from the start so the child's output is collected
        // while this process keeps running frames.
        var output = client.StandardOutput.ReadToEndAsync();
        Assert.True(OtherProcess.RunWhile(client, () => Screen.Contains("Player_1 | 0 kills | 100 Gold")));
        // Once the client has quit, the host no longer lists Player_1.
        Assert.DoesNotContain("Player_1", Screen);
        Assert.DoesNotContain("Exception", Log);
        // A crosshair on the client's printed screen shows that it reached the match HUD.
        Assert.Contains("Crosshair: size 5 x 5", await output);
    }

    [Fact]
    public void JoiningWithNoHostFailsCleanly()
    {
        // With nothing listening on the port, the join is refused, the error is logged and the
        // NetworkManager stops listening.
        Run("set IP 127.0.0.1", "click Join", "wait 1.5");
        Assert.Contains("[Netcode] failed to connect to the server: Connection refused", Log);
        Assert.DoesNotContain("Exception", Log);
        Assert.False(Unity.Netcode.NetworkManager.Singleton.IsListening);
    }
}

public class SteamTests : Game
{
    [Fact]
    public async Task ALobbyIsCreatedListedSelectedAndJoinedThroughSteam()
    {
        var ownerLog = new System.Text.StringBuilder();
        Process owner = OtherProcess.Start("click Create Lobby\nwait 9\nscreen\nquit\n", ownerLog);
        var ownerScreen = owner.StandardOutput.ReadToEndAsync();
        string name = Environment.UserName + "'s lobby";
        // Refreshes up to 100 times, about five seconds, until the other process's lobby shows up
        // in the list.
        for (int i = 0; i < 100 && !Screen.Contains("ServerTitle: " + name); i++)
        {
            Thread.Sleep(50);
            Run("click Refresh");
        }
        Assert.Contains("ServerTitle: " + name + "\nPlayerCount: 1/10", Screen);
        Run("click " + name);
        Assert.Contains("LobbyTitle: " + name + "\nLobbyDescription: Started at ", Screen);
        Steamworks.Data.Lobby full = SteamManager.Instance.lobbies[0];
        // A lobby limit of 1 makes the lobby look full, so the join is refused and the Join Lobby
        // button is still shown after 2.1 seconds.
        full.MaxMembers = 1;
        Run("click Join Lobby", "wait 2.1");
        Assert.Contains("Join Lobby: [button]", Screen);
        full.MaxMembers = 10;
        Run("click Join Lobby");
        // Running frames in real time keeps this process in step with the owner while the join
        // goes through.
        OtherProcess.RealTime(2.2);
        Assert.True(OtherProcess.RunWhile(owner, () => Gm.localPC != null));
        Assert.Contains("Player_1 | 0 kills | 100 Gold", await ownerScreen);
        Assert.Contains("someone joined lobby", ownerLog.ToString());
    }

    [Fact]
    public void RefreshWithNoLobbyListsNothing()
    {
        // With no lobby open, a refresh lists no server titles and logs no exception.
        Run("click Refresh");
        Assert.DoesNotContain("ServerTitle", Screen);
        Assert.DoesNotContain("Exception", Log);
    }
}
