/*
 * Checks the HUD and the player-versus-player rules by reading the screen text. The HUD test
 * hosts, takes 10 damage and sprints forward, then reads the timer, wave, ammo, leaderboard and
 * bar sizes. Each PvP test hosts a PvP match, brings in a second player over the socket, and
 * checks kills, gold and who the timer names as winner.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HudTests : Game
{
    [Fact]
    public void HudShowsTimerWaveAmmoLeaderboardAndBars()
    {
        Host();
        Pc.TakeDamage(10, 0, false);
        Run("input Sprint 1", "input Move 0 1", "wait 0.5");
        string screen = Screen;
        Assert.Contains("MatchTimer: Match Time Remaining: 30", screen);
        Assert.Contains("WaveCounter: Wave: 1/3", screen);
        Assert.Contains("Magazine: 0/12\nAmmo: 24", screen);
        Assert.Contains("Leaderboard: Player_0 | 0 kills | 100 Gold | 0 ms", screen);
        Assert.Contains("HealthBar: size 50 x 100", screen);
        // After half a second of sprinting the stamina bar is no longer at full size.
        Assert.DoesNotContain("StaminaBar: size 100 x 100", screen);
    }
}

public class PvpTests : Game
{
    public PvpTests() : base(pvp: true) => Host();

    [Fact]
    public void KillingAPlayerGivesAKillAndTheirGoldAndTheTimerNamesTheWinner()
    {
        using var second = JoinSecondPlayer();
        GameObject other = Find.All<PlayerController>().First(p => p != Pc).gameObject;
        other.transform.position = new Vector3(0, 0, 5);
        // The first trigger pull only reloads; after the wait, two body shots 0.3 seconds apart
        // kill the other player.
        Run("input Fire", "input Fire 0", "wait 1.1", "aim Body", "input Fire", "input Fire 0", "wait 0.3", "aim Body", "input Fire", "input Fire 0", "wait 0.1");
        Assert.Equal(1, Gm.playerMatchInfos[0].score);
        // 200 gold is the shooter's own 100 plus the 100 taken from the player they killed.
        Assert.Equal(200f, Gm.playerMatchInfos[0].gold);
        Assert.Contains("Leaderboard: Player_0 | 1 kills | 200 Gold", Screen);
        Run("wait 29");
        Assert.Contains("WinText: Player_0 Wins!", Screen);
        Run("wait 4");
        Assert.DoesNotContain("WinText", Screen);
        // Once the win text clears, the match timer has restarted and is counting down from 30.
        Assert.InRange(Gm.curMatchTime.Value, 25f, 30f);
    }

    [Fact]
    public void TheWinnerIsTheHighestScore()
    {
        using var second = JoinSecondPlayer();
        // One point for player index 1 makes that player's score the highest when the timer runs
        // out.
        Gm.IncrementScore(1);
        Run("wait 30");
        Assert.Contains("WinText: Player_1 Wins!", Screen);
    }
}
