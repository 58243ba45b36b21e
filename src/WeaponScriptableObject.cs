/*
 * Weapon asset that gathers the tunable numbers for firing, recoil, spread, projectiles, melee,
 * hand IK and weight class. It also carries two hidden fields, a shot timer and the current
 * magazine count, that change at runtime. PlayerController reads scopeFov when the player is
 * scoped, and uses weaponType as the key for ammo counts.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

[CreateAssetMenu(fileName = "NewWeapon", menuName = "Game Content/Weapon", order = 1)]
public class WeaponScriptableObject : BaseItemSO
{

    [Header("Gameplay Settings")]
    public float fireRate = 5;
    public float magazineCount = 15;
    public float damage = 10;
    public float bulletsPerShot = 1;
    public string shootSoundID = "p1";
    public bool isAutomatic = false;
    public GameObject gunPrefab;
    public bool canScope = false;
    public float scopeFov = 60;
    public float scopedSpreadMultiplier = 1;
    public float range = 999;
    public float windup = 0;

    [Header("Recoil Settings")]
    public float recoil = 10;
    public float recoilSway = .5f;
    public float recoilDecay = 20;

    [Header("Recoil Animation Settings")]
    public float recoilBackOffset = .1f;
    public float recoilBackTilt = 5;
    public float recoilBackwardsTime = .05f;
    public float recoilForwardsTime = .1f;

    [Header("Spread Settings")]
    public float baseSpread = 1;
    public float spreadGain = 5;
    public float spreadDecay = 1;
    public float spreadLinearFalloff = 5;
    public float spreadExponentialFalloff = 5;
    public float maxSpread = 7;

    [Header("Projectile Settings")]
    public bool isProjectile = false;
    public GameObject projectilePrefab;
    public float projectileSpeed;

    [Header("Melee Settings")]
    public bool isMelee;

    [Header("IK Settings")]
    public bool isOneHanded = true;

    /// <summary>
    /// Hidden runtime state, not edited as asset data. Because it lives on the asset, anything
    /// sharing one asset instance shares these values.
    /// </summary>
    [HideInInspector] public float shotTimer;

    [HideInInspector] public float curMagazineCount;

    public WeaponType weaponType;
    public WeightClass weightClass;

    /// <summary>
    /// Order matters: utility items add ammo by index, so Pistol is 0 and Special is 3.
    /// </summary>
    public enum WeaponType
    {
        Pistol,
        Rifle,
        Shotgun,
        Special
    }
}
