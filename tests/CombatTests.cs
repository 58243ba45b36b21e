/*
 * Plays a hosted match through typed commands and checks movement, shooting, reloading, melee,
 * item drops, waves, zombie behaviour, gold and respawning. Each check reads player, manager or
 * enemy state, the screen text or the captured error log. xUnit builds a new instance for every
 * test, so each one starts a fresh hosted match and changes such as ammo counts or weapon spread
 * do not carry over. Commands run strictly in order: an input command holds or releases an action,
 * and a wait command lets that many seconds of frames pass.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests : Game
{
    /// <summary>
    /// Hosting here means every test begins with the local player spawned, after the one and a half
    /// second wait that Host includes.
    /// </summary>
    public CombatTests() => Host();

    /// <summary>
    /// The aggression value is a non-public instance field, so the aggression tests read and write
    /// it through this handle; GetValue returns an object that has to be cast to float.
    /// </summary>
    static readonly System.Reflection.FieldInfo Aggression =
        typeof(EnemyController).GetField("curAggression", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    [Fact]
    public void MoveSprintSlideDashJumpCrouchAndLook()
    {
        // One second of forward input should carry the player about five units along z; the range
        // allows for the first frames of movement.
        Run("input Move 0 1", "wait 1");
        Assert.InRange(Pc.transform.position.z, 4f, 6.5f);
        Run("input Sprint 1", "wait 0.5");
        Assert.True(Pc.curStamina < Pc.maxStamina);
        Assert.True(Pc.cam.fieldOfView > Pc.fov);
        Run("input Slide 1");
        Assert.Equal(PlayerMovementController.MoveState.Sliding, Pc.curMovementState.Value);
        // Letting the slide end and waiting before the dash gives a fixed starting z, so the gap
        // measured afterwards belongs to the dash alone.
        Run("input Slide 0", "input Sprint 0", "wait 1.5");
        float z = Pc.transform.position.z;
        Run("input Dash", "wait 0.3");
        Assert.Equal(PlayerMovementController.MoveState.Dashing, Pc.curMovementState.Value);
        Assert.True(Pc.transform.position.z - z > 3f);
        Assert.Contains("[sound] dash_whoosh", Log);
        Run("input Move 0 0", "wait 0.5");
        float stamina = Pc.curStamina;
        Run("input Jump", "wait 0.1");
        // The player stands still for half a second first, so the only stamina change in the next
        // 0.1 seconds is the jump's cost of 0.5, compared to three decimals.
        Assert.Equal(stamina - 0.5f, Pc.curStamina, 3);
        Assert.True(Pc.transform.position.y > 0.3f);
        // After landing, holding slide without sprinting gives a crouch rather than a slide, which
        // lowers the camera holder below 1.1.
        Run("wait 1.5", "input Slide 1", "wait 0.3");
        Assert.Equal(PlayerMovementController.MoveState.Crouched, Pc.curMovementState.Value);
        Assert.True(Pc.cameraHolder.localPosition.y < 1.1f);
        Run("input Slide 0", "input Look 10 0", "wait 0.5", "input Look 0 0");
        Assert.True(Pc.transform.forward.x > 0.5f);
        Run("input Move 0 1", "input Sprint 1", "wait 0.3", "input Jump", "wait 1.5", "input Sprint 0", "input Move 0 0", "wait 0.5");
        // Lifting the player three units puts it in mid-air; over the next 0.3 seconds it must
        // drop while x and z stay put to one decimal, so no sprint-jump momentum is left over.
        Pc.transform.position += Vector3.up * 3;
        Vector3 ledge = Pc.transform.position;
        Run("wait 0.3");
        Assert.True(Pc.transform.position.y < ledge.y);
        Assert.Equal(ledge.x, Pc.transform.position.x, 1);
        Assert.Equal(ledge.z, Pc.transform.position.z, 1);
    }

    [Fact]
    public void JumpIsRefusedAtExactlyItsStaminaCost()
    {
        // With stamina exactly equal to the jump's cost of 0.5, the jump is refused: stamina stays
        // at 0.5, the player stays on the ground and the cancel sound plays.
        Pc.curStamina = 0.5f;
        Run("input Jump", "wait 0.2");
        Assert.Equal(0.5f, Pc.curStamina, 3);
        Assert.True(Pc.transform.position.y < 0.01f);
        Assert.Contains("[sound] cancel", Log);
    }

    [Fact]
    public void ShootReloadsFirstThenHitsTheBodyAndTriplesOnTheHead()
    {
        EnemyController zombie = Find.ZombieAt(new Vector3(0, 0, 5));
        // The magazine starts empty, so the first trigger pull reloads instead of firing: the
        // magazine fills to 12 and the reserve drops from 24 to 12.
        Run("aim Zombie(Clone)", "input Fire", "input Fire 0");
        Assert.Contains("Magazine: 12/12", Screen);
        Assert.Contains("Ammo: 12", Screen);
        // Waiting 1.1 seconds lets the reload finish before the body shot, which leaves the zombie
        // at 20 health and one round spent.
        Run("wait 1.1", "aim Zombie(Clone)", "input Fire", "input Fire 0");
        Assert.Equal(20f, zombie.health.Value);
        Assert.Contains("Magazine: 11/12", Screen);
        Assert.Contains("[sound] hit", Log);
        Assert.NotNull(Find.Named("impactEffect(Clone)"));
        Assert.NotNull(Find.Named("BulletTrail(Clone)"));
        Run("wait 0.3");
        Assert.Null(Find.Named("BulletTrail(Clone)"));
        // The headshot deals triple damage, which takes the zombie's remaining health to zero or
        // below.
        Run("aim Head", "input Fire", "input Fire 0");
        Assert.True(zombie.health.Value <= 0f);
        Assert.Contains("[sound] headshot", Log);
    }

    [Fact]
    public void ReloadTakesOnlyWhatTheReserveHoldsAndRefusesWhenItIsEmpty()
    {
        // A reserve of 5 means the reload can only move 5 rounds, giving 5/12 in the magazine and
        // nothing left in reserve.
        Pc.ammo[WeaponScriptableObject.WeaponType.Pistol] = 5;
        Run("input Fire", "input Fire 0", "wait 1.1");
        Assert.Contains("Magazine: 5/12", Screen);
        Assert.Contains("Ammo: 0", Screen);
        // With both the magazine and the reserve empty, a reload is refused with the cancel sound
        // and the magazine stays at 0.
        Pc.pwc.curGun.curMagazineCount = 0;
        Run("input Reload", "wait 1.1");
        Assert.Contains("Magazine: 0/12", Screen);
        Assert.Contains("[sound] cancel", Log);
    }

    [Fact]
    public void AutomaticFireHoldsScopeNarrowsAndTheCrosshairFollowsTheSpread()
    {
        WeaponScriptableObject rifle = Gm.allWeapons.Find(w => w.itemName == "Rifle");
        Pc.weapons[2] = rifle;
        Run("input WeaponSwap3", "input Fire", "input Fire 0", "wait 1.1");
        Assert.Same(rifle, Pc.pwc.curGun);
        // Five times the base spread is the resting crosshair width; scoping must shrink the
        // crosshair below it and sustained fire must widen it past it.
        float resting = Pc.pwc.curGun.baseSpread * 5f;
        Run("input Scope 1", "wait 0.5");
        Assert.Equal(PlayerWeaponController.GunState.Scoped, Pc.pwc.gunState);
        Assert.Equal(rifle.scopeFov, Pc.cam.fieldOfView, 1);
        Assert.True(Find.Named("Crosshair").GetComponent<RectTransform>().sizeDelta.x < resting);
        // Holding fire for half a second on the automatic rifle spends several rounds; the range
        // allows for frame timing.
        Run("input Scope 0", "input Fire 1", "wait 0.5", "input Fire 0");
        Assert.InRange(rifle.curMagazineCount, 23, 26);
        Assert.True(Find.Named("Crosshair").GetComponent<RectTransform>().sizeDelta.x > resting);
        // Fire is released between the two B presses, so the magazine count must not change during
        // the following half second.
        Run("input Fire 1", "key B", "input Fire 0", "key B");
        float left = rifle.curMagazineCount;
        Run("wait 0.5");
        Assert.Equal(left, rifle.curMagazineCount);
        Run("input WeaponSwap1");
        Assert.Equal("Pistol", Pc.pwc.curGun.itemName);
        // With the melee weapon's spread at zero, the crosshair shrinks to zero width within two
        // seconds of switching to it.
        Gm.allWeapons.Find(w => w.isMelee).baseSpread = 0;
        Run("input WeaponSwap2", "wait 2");
        Assert.Equal(0f, Find.Named("Crosshair").GetComponent<RectTransform>().sizeDelta.x);
    }

    [Fact]
    public void ProjectileExplodesOnContactAndDamagesEveryTargetInItsRadius()
    {
        Pc.weapons[2] = Gm.allWeapons.Find(w => w.isProjectile);
        Run("input WeaponSwap3", "input Fire", "input Fire 0", "wait 1.1");
        var zombies = Find.All<EnemyController>();
        // Both zombies stand 0.4 apart at z 6, so one explosion reaches both, and each is expected
        // to end at 5 health.
        zombies[0].transform.position = new Vector3(0, 0, 6);
        zombies[1].transform.position = new Vector3(0.4f, 0, 6);
        Run("aim Zombie(Clone)", "input Fire", "input Fire 0");
        Assert.NotNull(Find.Named("Rocket(Clone)"));
        Run("wait 0.5");
        Assert.Null(Find.Named("Rocket(Clone)"));
        Assert.All(zombies, z => Assert.Equal(5f, z.health.Value));
        Assert.NotNull(Find.Named("explosionEffect(Clone)"));
        // The sound is played by hand and should still be held by an AudioSource 1.2 seconds
        // later.
        Gm.PlaySound("kill_player", Vector3.zero, false, 1f);
        Run("wait 1.2");
        Assert.Contains(Find.All<AudioSource>(), a => a.clip?.name == "kill_player");
    }

    [Fact]
    public void MeleeAttackHitsThroughItsAnimationEvent()
    {
        // At z 2 the zombie is within knife reach.
        EnemyController zombie = Find.ZombieAt(new Vector3(0, 0, 2));
        Run("input WeaponSwap2", "aim Zombie(Clone)", "input Fire", "input Fire 0");
        // Straight after the swing the zombie is still at 30, because the damage lands through the
        // attack animation's event; 0.3 seconds later it is at 15.
        Assert.Equal(30f, zombie.health.Value);
        Run("aim Zombie(Clone)", "wait 0.3");
        Assert.Equal(15f, zombie.health.Value);
    }

    [Fact]
    public void DropAWeaponPickItUpAndTheLastOneStays()
    {
        Run("input WeaponSwap2", "input DropItem");
        Assert.Null(Pc.weapons[1]);
        Assert.NotNull(Find.Named("ItemDrop(Clone)"));
        Run("aim ItemDrop(Clone)", "input Interact", "wait 0.1");
        Assert.Equal("Knife", Pc.weapons[1].itemName);
        Assert.Null(Find.Named("ItemDrop(Clone)"));
        // After the knife is dropped, the second drop is refused with the cancel sound, so one
        // weapon stays in the inventory.
        Run("input WeaponSwap2", "input DropItem", "input DropItem");
        Assert.Equal(1, Pc.ActiveWeaponCount());
        Assert.Contains("[sound] cancel", Log);
    }

    static void KillAllZombies()
    {
        // Each zombie takes 1000 damage credited to player index 0, and the 2.2 second wait gives
        // the dead zombies time to be removed.
        foreach (EnemyController zombie in Find.All<EnemyController>()) zombie.TakeDamage(1000, 0, false);
        Run("wait 2.2");
    }

    [Fact]
    public void WavesTickSpawnAndTheLastOneWinsThenTheMatchResets()
    {
        // The first wave spawns two zombies; clearing it shows wave 2 of 3 and the hint to skip
        // the wait.
        Assert.Equal(2, Find.All<EnemyController>().Count);
        KillAllZombies();
        Assert.Contains("WaveCounter: Wave: 2/3", Screen);
        Assert.Contains("SkipHint: Press G to skip the wait", Screen);
        Run("key G", "wait 3");
        Assert.Equal(4, Find.All<EnemyController>().Count);
        Assert.DoesNotContain("SkipHint", Screen);
        // Clearing the second wave and waiting five seconds shows the win text; four seconds later
        // the match resets gold to its starting value and the wave to 1.
        KillAllZombies();
        Run("wait 5");
        Assert.Contains("WinText: You Win!", Screen);
        Run("wait 4");
        Assert.DoesNotContain("WinText", Screen);
        Assert.Equal(Gm.startingGold, Gm.FetchLocalPlayerMatchInfo().gold);
        Assert.Equal(1, Gm.currentWave.Value);
    }

    [Fact]
    public void WaveSizeComesFromTheTemplate()
    {
        WaveManager.EnemyTemplate template = Gm.waveManager.waveTemplate.enemies[0];
        // With jitter at zero the unit count has no randomness, so the expected counts for waves 1
        // and 3 can be exact.
        template.jitter = 0;
        template.multiplier = 1.5f;
        template.startWave = 1;
        Assert.Equal(0, Gm.waveManager.GenerateWave(1).enemies[0].unitCount);
        Assert.Equal(3, Gm.waveManager.GenerateWave(3).enemies[0].unitCount);
        // A muted template contributes no entry at all to the generated wave.
        template.mute = true;
        Assert.Empty(Gm.waveManager.GenerateWave(3).enemies);
    }

    [Fact]
    public void ZombiesChaseAttackAndHurtThePlayer()
    {
        foreach (EnemyController zombie in Find.All<EnemyController>()) zombie.transform.position = new Vector3(0, 0, 6);
        Run("wait 6");
        Assert.True(Pc.health.Value < Pc.maxHealth);
        Assert.Contains("[sound] punch_hit", Log);
    }

    [Fact]
    public void LoudShotsAggroZombiesAndAStuckZombieDies()
    {
        EnemyController zombie = Find.ZombieAt(new Vector3(0, 0, 30));
        // With its NavMeshAgent turned off, the zombie cannot reach the noise; after 18 seconds
        // stuck it is destroyed, and Unity's bool conversion of a destroyed object gives false.
        zombie.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
        Gm.soundManager.AgroZombies(new Vector3(0, 0, 28), 1);
        Assert.True((float)Aggression.GetValue(zombie) >= 0.9f);
        Run("wait 18");
        Assert.False(zombie);
    }

    [Fact]
    public void ZombiesGrowAggressiveNearAPlayerAndLessWhenTheyCrouch()
    {
        EnemyController zombie = Find.ZombieAt(new Vector3(0, 0, 10));
        zombie.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
        Find.All<EnemyController>()[1].transform.position = new Vector3(0, 0, 80);
        // Aggression is reset to 0.5 before each phase so both checks start from the same value: a
        // second of crouching lowers it and a second of standing raises it.
        Aggression.SetValue(zombie, 0.5f);
        Run("input Slide 1", "wait 1");
        Assert.True((float)Aggression.GetValue(zombie) < 0.5f);
        Aggression.SetValue(zombie, 0.5f);
        Run("input Slide 0", "wait 1");
        Assert.True((float)Aggression.GetValue(zombie) > 0.5f);
    }

    [Fact]
    public void ADeadZombieRagdollsPaysTheKillerDropsLootAndIsRemoved()
    {
        // A drop chance of 1 makes the kill drop loot every time.
        Gm.lootManager.dropChance = 1;
        EnemyController zombie = Find.ZombieAt(new Vector3(0, 0, 5));
        zombie.TakeDamage(100, 0, false);
        Run("wait 0.1");
        Assert.False(zombie.GetComponent<Animator>().enabled);
        Assert.False(zombie.rc.head.GetComponent<Rigidbody>().isKinematic);
        // The host starts with 100 gold, so 110 means the kill paid 10.
        Assert.Equal(110f, Gm.FetchLocalPlayerMatchInfo().gold);
        Assert.NotNull(Find.Named("AmmoDrop(Clone)"));
        Run("wait 2");
        Assert.False(zombie);
        Run("aim AmmoDrop(Clone)", "input Move 0 1", "wait 1.5", "input Move 0 0");
        Assert.Null(Find.Named("AmmoDrop(Clone)"));
        // Walking over the ammo drop picks it up, adding 12 rounds to the starting reserve of 24.
        Assert.Equal(24 + 12, Pc.ammo[WeaponScriptableObject.WeaponType.Pistol]);
    }

    [Fact]
    public void GoldGoesToTheKillerAndAHostKillIsSplitAmongAllPlayers()
    {
        using var second = JoinSecondPlayer();
        var zombies = Find.All<EnemyController>();
        // A kill credited to index 0, the host, splits its 10 gold between both players: 100 + 5 =
        // 105 each.
        zombies[0].TakeDamage(100, 0, false);
        Assert.Equal(new[] { 105f, 105f }, Gm.playerMatchInfos.Select(p => p.gold));
        // A kill credited to index 1 pays that player the whole 10, taking them from 105 to 115.
        zombies[1].TakeDamage(100, 1, false);
        Assert.Equal(new[] { 105f, 115f }, Gm.playerMatchInfos.Select(p => p.gold));
    }

    [Fact]
    public void ADeadPlayerGreysOutMovesToARespawnPointAndComesBackWithStarterInventory()
    {
        // The zombies are moved far away so they cannot hurt the player during the respawn checks.
        foreach (EnemyController zombie in Find.All<EnemyController>()) zombie.transform.position = new Vector3(0, 0, 80);
        Pc.ammo[WeaponScriptableObject.WeaponType.Pistol] = 0;
        // 100 damage kills the player: the overlay turns grey and the body is moved onto one of
        // the respawn points.
        Pc.TakeDamage(100, 0, false);
        Run("wait 0.1");
        Assert.Contains("DeathOverlay: colour RGBA(0.500, 0.500, 0.500, 0.800)", Screen);
        Assert.Contains(Gm.respawnPoints, p => p.position == Pc.transform.position);
        // Three seconds later the player is back at full health with a clear overlay and the
        // starter pistol reserve of 24.
        Run("wait 3");
        Assert.Equal(Pc.maxHealth, Pc.health.Value);
        Assert.Contains("DeathOverlay: colour RGBA(0.000, 0.000, 0.000, 0.000)", Screen);
        Assert.Equal(24, Pc.ammo[WeaponScriptableObject.WeaponType.Pistol]);

        Pc.TakeDamage(10, 0, false);
        // A second death right after earlier damage must grey the overlay again without any
        // exception in the log.
        Pc.TakeDamage(100, 0, false);
        Run("wait 0.2");
        Assert.Contains("DeathOverlay: colour RGBA(0.500, 0.500, 0.500, 0.800)", Screen);
        Assert.DoesNotContain("Exception", Log);
    }
}
