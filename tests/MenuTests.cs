/*
 * Drives the main menu, the dropdown sample screen and the escape menu through clicks, key presses
 * and set commands, then checks the screen text and program state. Hosting from the menu spawns
 * the player with starter weapons. Play loads the game without a network until H hosts. The escape
 * menu freezes the player and saves the look sensitivity, which a fresh start loads again. Leave
 * returns to the menu, and Quit asks the engine to quit.
 */
using Xunit;

public class MenuTests : Game
{
    [Fact]
    public void HostFromTheMenuSpawnsThePlayerWithStarterWeaponsAndShowsTheHud()
    {
        Assert.Contains("Host: [button]", Screen);
        Host();
        string screen = Screen;
        Assert.Contains("Leaderboard: Player_0 | 0 kills | 100 Gold | 0 ms", screen);
        Assert.Contains("WaveCounter: Wave: 1/3", screen);
        Assert.Contains("Magazine: 0/12", screen);
        Assert.Contains("Ammo: 24", screen);
        Assert.Equal(new[] { "Pistol", "Knife", null }, Pc.weapons.ConvertAll(w => w?.itemName));
        Assert.True(Gm.IsHost);
        // Hosting over the LAN leaves the Steam client uninitialised.
        Assert.False(Steamworks.SteamClient.IsValid);
    }

    [Fact]
    public void PlayLoadsTheGameWithNoNetworkAndHKeyHosts()
    {
        Run("click Play", "wait 0.5");
        // Play loads the game without a network, so there is no local player and the leaderboard
        // is empty.
        Assert.Null(Pc);
        Assert.Contains("Leaderboard: \n", Screen);
        Run("key H", "wait 0.2");
        Assert.Contains("Leaderboard: Player_0 | 0 kills | 100 Gold | 0 ms", Screen);
    }
}

public class MenuScreenTests : Game
{
    [Fact]
    public void DropdownSampleShowsBothValuesOrAsksForAChoice()
    {
        // Submitting with nothing chosen shows the error instead of values.
        Run("click Submit");
        Assert.Contains("DropdownResult: Error: Please make a selection", Screen);
        Run("set Dropdown 2", "set DropdownWithPlaceholder 1", "click Submit");
        Assert.Contains("DropdownResult: Selected values:\n2 - 1", Screen);
    }

    [Fact]
    public void EscapeMenuFreezesSetsSensitivitySavesAndTheNextStartLoadsIt()
    {
        Host();
        Run("key Escape");
        Assert.True(GameManager.instance.localPC.isFrozen);
        Assert.Equal(UnityEngine.CursorLockMode.None, UnityEngine.Cursor.lockState);
        Run("set Sensitivity 2", "key Escape", "input Look 10 0", "wait 0.5", "input Look 0 0");
        UnityEngine.Vector3 forward = GameManager.instance.localPC.transform.forward;
        // 31 frames of 10 units at 15 degrees per unit-second, doubled by the setting
        Assert.Equal(155f, System.MathF.Atan2(forward.x, forward.z) * UnityEngine.Mathf.Rad2Deg, 0);
        // The sensitivity is saved to GameSettings.json in the persistent data folder, and
        // starting the program again reads it back into the slider.
        string saved = System.IO.File.ReadAllText(System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "GameSettings.json"));
        Assert.Contains("\"lookSensitivity\": 2", saved);
        Program.Start(false);
        Run("click Play");
        Assert.Equal(2f, GameManager.instance.uiManager.lookSensitivitySlider.value);
    }

    [Fact]
    public void LeaveReturnsToTheMenuAndQuitEndsTheProgram()
    {
        Host();
        Run("key Escape", "click Leave");
        Assert.Contains("Host: [button]", Screen);
        // Leaving destroys the NetworkManager, so Unity's bool conversion of the singleton gives
        // false.
        Assert.False(Unity.Netcode.NetworkManager.Singleton);
        Host();
        Run("key Escape", "click Quit");
        Assert.True(UnityEngine.Engine.quitRequested);
    }
}
