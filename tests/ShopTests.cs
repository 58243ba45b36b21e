/*
 * Runs the shop against a hosted game. Each test drives the game with text commands through Run,
 * then checks player state, the rendered screen text and the log. xUnit builds a new instance for
 * each test, so the constructor's Host call gives every test its own game. The first purchase
 * shows the player starts with 100 gold.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests : Game
{
    public ShopTests() => Host();

    /// <summary>
    /// Read fresh from the local player's match info on each access.
    /// </summary>
    static float Gold => Gm.FetchLocalPlayerMatchInfo().gold;

    [Fact]
    public void ShopListsItemsSellsWeaponsAndFreezesThePlayer()
    {
        Run("key B");
        Assert.True(Pc.isFrozen);
        string screen = Screen;
        Assert.Contains("ItemName: Rifle\nPrice: $60\nListing(Clone): [button]", screen);
        Assert.Contains("SlotWeapon1: Pistol\nSell1: [button]", screen);
        Run("click Rifle");
        // The Rifle costs $60, so 100 − 60 leaves 40, and it lands in the third weapon slot (index
        // 2).
        Assert.Equal(40f, Gold);
        Assert.Equal("Rifle", Pc.weapons[2].itemName);
        Assert.Contains("SlotWeapon3: Rifle\nSell3: [button]", Screen);
        Run("click Sell3");
        Assert.Null(Pc.weapons[2]);
        Assert.Contains("SlotWeapon3: Empty", Screen);
        Run("key Escape");
        Assert.False(Pc.isFrozen);
        Assert.DoesNotContain("Listing", Screen);
    }

    [Fact]
    public void PurchaseIsRefusedWhenPoorOrFullAndTheCantAffordMarkShows()
    {
        Run("key B", "click Barricade", "click Rifle");
        // The Barricade and Rifle together take 90 of 100, leaving 10. The $20 Medkit gets the
        // CantAfford mark and the $10 Ammo Box does not.
        Assert.Equal(10f, Gold);
        Assert.Contains("ItemName: Medkit\nPrice: $20\nCantAfford: colour", Screen);
        Assert.DoesNotContain("ItemName: Ammo Box\nPrice: $10\nCantAfford", Screen);
        Run("click Medkit");
        Assert.Equal(10f, Gold);
        Assert.Empty(Pc.utilityItems);
        Assert.Contains("Not enough gold to buy!", Log);
        Gm.AddGold(0, 100);
        // At 110 gold the Launcher is still refused: gold is unchanged and the cancel sound plays.
        Run("click Launcher");
        Assert.Equal(110f, Gold);
        Assert.Contains("[sound] cancel", Log);
    }

    [Fact]
    public void UpgradeSwapsTheHeldWeaponOnlyWhenAffordable()
    {
        // The hint appears only after swapping away from the first weapon and back.
        Assert.DoesNotContain("UpgradeHint", Screen);
        Run("input WeaponSwap2", "input WeaponSwap1");
        Assert.Contains("UpgradeHint: Upgrade available: press U", Screen);
        Run("key U");
        Assert.Equal("Pistol Mk2", Pc.weapons[0].itemName);
        // The upgrade costs 50, so 100 becomes 50.
        Assert.Equal(50f, Gold);
        Assert.DoesNotContain("UpgradeHint", Screen);
        // Restores the base pistol and drops gold to 40, below the 50 the upgrade needs, so the
        // next attempt is refused.
        Pc.weapons[0] = Gm.allWeapons[0];
        Gm.AddGold(0, -10);
        Run("input WeaponSwap2", "input WeaponSwap1", "key U");
        Assert.Equal(40f, Gold);
        Assert.Equal("Pistol", Pc.weapons[0].itemName);
        Assert.DoesNotContain("UpgradeHint", Screen);
        Assert.Contains("[sound] cancel", Log);
    }

    [Fact]
    public void AMedkitHealsThenWaitsForItsCooldownAndAnAmmoBoxAddsAmmo()
    {
        // Moves every enemy far away so only TakeDamage changes health.
        foreach (EnemyController zombie in Find.All<EnemyController>()) zombie.transform.position = new Vector3(0, 0, 80);
        Run("key B", "click Medkit", "click Medkit", "click Ammo Box", "key B");
        // One Ammo Box adds 12 to the 24 pistol rounds.
        Assert.Equal(24 + 12, Pc.ammo[WeaponScriptableObject.WeaponType.Pistol]);
        Pc.TakeDamage(15, 0, false);
        Run("input WeaponSwap4");
        Assert.Equal(15f, Pc.health.Value);
        // A second use inside the cooldown changes nothing: one medkit stays and the cancel sound
        // plays.
        Run("input WeaponSwap4");
        Assert.Equal(15f, Pc.health.Value);
        Assert.Single(Pc.utilityItems);
        Assert.Contains("[sound] cancel", Log);
        // After 5 seconds the remaining medkit works and health reaches 20.
        Run("wait 5", "input WeaponSwap4");
        Assert.Equal(20f, Pc.health.Value);
    }

    [Fact]
    public void ABoughtDeployableIsPlacedInFront()
    {
        Run("key B", "click Barricade", "key B", "input Deploy");
        GameObject barricade = Find.Named("Barricade(Clone)");
        Assert.Equal(Pc.transform.position + Pc.transform.forward, barricade.transform.position);
        // Placing the barricade removes it from the deployables list.
        Assert.Empty(Pc.deployables);
    }

    [Fact]
    public void AWorldItemIsBoughtByInteractingAndTheShopKeeperOpensTheShop()
    {
        Run("aim WorldMedkit", "input Interact", "wait 0.1");
        // The world medkit costs 20, so 100 becomes 80.
        Assert.Equal(80f, Gold);
        Assert.Null(Find.Named("WorldMedkit"));
        Assert.Single(Pc.utilityItems);
        Run("aim ShopKeeper", "input Interact");
        Assert.True(Gm.isShopOpen);
    }

    [Fact]
    public void GiveMoneyHandsAFifthOfYourGoldToTheOthers()
    {
        Run("key C");
        // Even alone, the press takes a fifth: 100 becomes 80.
        Assert.Equal(80f, Gold);
        using var second = JoinSecondPlayer();
        Run("key C");
        // A fifth of 80 is 16, so the giver drops to 64 and the new player rises from 100 to 116.
        Assert.Equal(new[] { 64f, 116f }, Gm.playerMatchInfos.Select(p => p.gold));
    }
}
