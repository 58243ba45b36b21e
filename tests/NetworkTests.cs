using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

public class LanTests : Game
{
    /// <summary>Starts the example as another process and feeds it commands; its screen is the result.</summary>
    public static Process SecondProcess(string commands)
    {
        var start = new ProcessStartInfo("dotnet", "Example.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        Process process = Process.Start(start);
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        process.StandardInput.Write(commands);
        process.StandardInput.Close();
        return process;
    }

    /// <summary>Runs this process's frames in real time until the other one ends; true if the condition held once.</summary>
    public static bool RunWhile(Process other, Func<bool> condition)
    {
        bool seen = false;
        while (!other.HasExited)
        {
            Run("wait 0.05");
            seen |= condition();
            Thread.Sleep(50);
        }
        Run("wait 0.2");
        return seen;
    }

    [Fact]
    public void ASecondProcessJoinsByIpAndIsDroppedWhenItQuits()
    {
        Host();
        Process client = SecondProcess("set IP 127.0.0.1\nclick Join\nwait 2\nscreen\nquit\n");
        var output = client.StandardOutput.ReadToEndAsync();
        Assert.True(RunWhile(client, () => Screen.Contains("Player_1 | 0 kills | 100 Gold")));
        Assert.DoesNotContain("Player_1", Screen);
        Assert.Contains("Crosshair: size 5 x 5", output.Result);
    }

    [Fact]
    public void JoiningWithNoHostFailsCleanly()
    {
        Run("set IP 127.0.0.1", "click Join", "wait 1.5");
        Assert.Contains("[Netcode] failed to connect to the server: Connection refused", Log);
        Assert.DoesNotContain("Exception", Log);
        Assert.False(Unity.Netcode.NetworkManager.Singleton.IsListening);
    }
}
