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
    }
}
