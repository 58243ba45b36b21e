/*
 * Runs the held weapon for one player: Update handles automatic fire timing, scope state and
 * offset, spread recovery and the recoil pose, and LateUpdate makes the gun rig trail the camera.
 * Input handlers set fire and scope flags or call Reload and ChangeWeapon. StartFire sets the
 * cooldown, spends a round and schedules Fire after the gun's windup. Fire casts one ray or
 * requests one server projectile per bullet, applies damage, plays hit sounds, adds camera recoil
 * and spread, and schedules a reload when the magazine empties. ChangeWeapon updates the networked
 * weapon index and destroys the held model, and GunUpdate rebuilds the model from that index,
 * which also keeps remote copies in step.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.InputSystem;
using Unity.Netcode;

public class PlayerWeaponController : MonoBehaviour
{
    // vars
    public WeaponScriptableObject curGun;
    /// <summary>
    /// The instantiated model of the held gun; once null, GunUpdate builds a new one.
    /// </summary>
    private Transform curGunPrefab;
    private PlayerController pc;

    /* weapons */
    public int curWeaponIndex;
    public float scopeTransitionSpeed = 3f;
    /// <summary>
    /// ChangeWeapon wraps back to slot 0 at this count.
    /// </summary>
    public int maxWeaponCount = 3;

    /* scope movement */
    [Header("Scope Settings")]
    public Vector3 scopeOffset = new Vector3(2f, 2f, 0f);

    /* gun drag */
    [Header("Gun Drag Settings")]
    public float gunDragRotMultiplier = 20f;
    public float gunDragLinearMultiplier = 50f;
    /// <summary>
    /// Only used when disableLinearGunDrag is set.
    /// </summary>
    public Vector3 curScopeOffset;
    public bool disableLinearGunDrag;

    // references
    [Header("References")]
    public Transform gunRigParent;
    public Transform scopeParent;
    public Transform gunHolder;
    public GameObject muzzleFlashEffect;
    public Transform shootPoint;
    public GunState gunState;
    /// <summary>
    /// Used as degrees in Fire, since it scales the Euler angles of each bullet's deviation.
    /// </summary>
    private float curSpread;
    /// <summary>
    /// Seconds since the last shot; Fire resets it to restart the recoil animation.
    /// </summary>
    private float recoilProgress;
    private Quaternion calculatedGunRotation;
    private Vector3 calculatedGunPosition;
    private bool fireInput;
    private bool scopeInput;
    // states
    public enum GunState
    {
        Reloading,
        Scoped,
        Unscoped
    }
    
    // Start is called before the first frame update
    void Start()
    {
        pc = GetComponent<PlayerController>();
    }

    // Update is called once per frame
    void Update()
    {
        GunUpdate();
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the gun follows the camera pose set this frame.
    /// </summary>
    private void LateUpdate()
    {
        GunDragUpdate();
    }

    private void GunUpdate() {
        // try to change weapon if none are currently held
        if (curGun == null && pc.IsLocalPlayer)
        {
            ChangeWeapon(curWeaponIndex);
        }
        // update weapon if no longer matching up with global index
        if (curGunPrefab == null)
        {
            // Destroy takes effect after the current Update, so a model destroyed by ChangeWeapon
            // is replaced on a later frame.
            UpdateHeldWeapon();
        }

        // A remote player's copy only shows the held model; its gun state lives on its owner
        if (curGun == null)
        {
            return;
        }

        //check to see if shot is ready, this'll be called every frame!!
        curGun.shotTimer -= Time.deltaTime; 

        // Only automatic guns fire from here while the button is held; semi-automatic shots start
        // in OnFire.
        if (fireInput && curGun.shotTimer <= 0 && curGun.isAutomatic && gunState != GunState.Reloading && !pc.isDead)
        {
            StartFire();
        }

        // Sprinting, dashing or being airborne forces the gun out of scope.
        bool canScope = pc.curMovementState.Value == PlayerMovementController.MoveState.Walking || pc.curMovementState.Value == PlayerMovementController.MoveState.Crouched || pc.curMovementState.Value == PlayerMovementController.MoveState.Sliding;
        //Scope state detection
        if (pc.anim.GetCurrentAnimatorStateInfo(0).IsTag("Reloading"))
        {
            gunState = GunState.Reloading;
        }
        else if (scopeInput && curGun.canScope && canScope)
        {
            gunState = GunState.Scoped;
        }
        else
        {
            gunState = GunState.Unscoped;
        }

        //Scope movement
        float t = Time.deltaTime * scopeTransitionSpeed / curGun.weightClass.scopeSpeedDiv;
        // Moves at scopeTransitionSpeed / scopeSpeedDiv units per second; 3 with a divisor of 1.5
        // gives 2.
        if (gunState == GunState.Scoped)
        {
            scopeParent.localPosition = Vector3.MoveTowards(scopeParent.localPosition, scopeOffset, t);
        }
        else
        {
            scopeParent.localPosition = Vector3.MoveTowards(scopeParent.localPosition, Vector3.zero, t);
        }

        //Calc spread
        float resultantSpread = curGun.baseSpread;
        if (gunState == GunState.Scoped)
        {
            resultantSpread *= curGun.scopedSpreadMultiplier;
        }
        // Spread returns to its resting value through three decays; the last is scaled by resting
        // over current spread, and is skipped once spread rests, where both may be zero.
        curSpread = Mathf.Lerp(curSpread, resultantSpread, Time.deltaTime * curGun.spreadDecay);
        curSpread = Mathf.MoveTowards(curSpread, resultantSpread, Time.deltaTime * curGun.spreadLinearFalloff);
        if (curSpread != resultantSpread)
        {
            curSpread = Mathf.MoveTowards(curSpread, resultantSpread, Time.deltaTime * (resultantSpread / curSpread) * curGun.spreadExponentialFalloff);
        }
        // Spread of 2 becomes a crosshair spread of 10.
        float spreadToUIMultiplier = 5f;
        GameManager.instance.uiManager.crosshairController.SetCrosshairSpread(curSpread * spreadToUIMultiplier);

        RecoilUpdate();
    }

    private void GunDragUpdate()
    {
        if (curGun == null)
        {
            return;
        }

        //Apply movement rules to gun drag
        var rotMult = gunDragRotMultiplier * Time.deltaTime / curGun.weightClass.gunSwayRotMultiplier;
        var posMult = gunDragLinearMultiplier * Time.fixedDeltaTime / curGun.weightClass.gunSwayLinearMultiplier;
        
        // Rotation eases toward the camera holder's each frame; with multiplier 20 at 60 fps and a
        // weight value of 1, it closes a third of the gap per frame, and a larger weight value
        // slows it.
        calculatedGunRotation = Quaternion.Lerp(calculatedGunRotation, pc.cameraHolder.transform.rotation, rotMult);
        calculatedGunPosition = Vector3.MoveTowards(calculatedGunPosition, pc.cameraHolder.transform.position, posMult);
        gunRigParent.rotation = calculatedGunRotation;
        // The rig is pushed against the direction of movement: moving at 6 units per second with
        // 50 / 1 places it 0.12 units behind the camera holder.
        gunRigParent.position = pc.cameraHolder.transform.position - (pc.pmc.cc.velocity / (gunDragLinearMultiplier/curGun.weightClass.gunSwayLinearMultiplier));
        if (disableLinearGunDrag)
        {
            gunRigParent.position = pc.cameraHolder.transform.position + curScopeOffset;
        }
    }

    private void RecoilUpdate()
    {
        // Progress counts up even for melee or no gun, before the early return.
        recoilProgress += Time.deltaTime;

        if (curGun == null || curGun.isMelee)
        {
            return;
        }

        //Calculate recoil
        Vector3 maxOffset = new Vector3(0f, 0, -curGun.recoilBackOffset);
        Quaternion maxRotation = Quaternion.Euler(-curGun.recoilBackTilt, 0, 0);

        // backT runs 0 to 1 over the backward phase and forwardT 0 to 1 over the return. With 0.05
        // s back and 0.2 s forward, at 0.15 s forwardT is 0.5 and the gun is halfway home; Lerp
        // clamps, so it rests at zero afterward.
        float backT = recoilProgress / curGun.recoilBackwardsTime;
        float forwardT = (recoilProgress - curGun.recoilBackwardsTime) / curGun.recoilForwardsTime;

        // Position is reset so only the matching phase below sets it.
        gunHolder.localPosition = Vector3.zero;
        if (recoilProgress < curGun.recoilBackwardsTime)
        {
            gunHolder.localPosition = Vector3.Lerp(Vector3.zero, maxOffset, Easings.EaseOutExpo(backT));
            gunHolder.localRotation = Quaternion.Lerp(Quaternion.identity, maxRotation, Easings.EaseOutExpo(backT));
        }
        if (recoilProgress >= curGun.recoilBackwardsTime)
        {
            gunHolder.localPosition = Vector3.Lerp(maxOffset, Vector3.zero, forwardT);
            gunHolder.localRotation = Quaternion.Lerp(maxRotation, Quaternion.identity, forwardT);
        }
        Debug.Log(scopeParent.InverseTransformPoint(gunHolder.position));
    }

    //Only called by server, menu towers use locals
    public void SpawnProjectile(Vector3 pos, Vector3 dir, int weaponIndex, ulong originID)
    {
        //Determine Projectile from gun
        WeaponScriptableObject resultantGun = GameManager.instance.allWeapons[weaponIndex];

        // The projectile faces dir and the index resolves against the same allWeapons list that
        // Fire uses with IndexOf; Spawn replicates it through Netcode.
        GameObject newProj = Instantiate(resultantGun.projectilePrefab, pos, Quaternion.LookRotation(dir));
        newProj.GetComponent<Projectile>().Init(dir, resultantGun.projectileSpeed, resultantGun.damage, originID, MF.TargetType.Both);
        newProj.GetComponent<NetworkObject>().Spawn();
    }

    /// <summary>
    /// Melee guns only trigger their animation and never schedule Fire here. An empty ranged
    /// magazine reloads instead of firing. The cooldown becomes 1 / fireRate, so a fireRate of 10
    /// allows a shot every 0.1 s, and Fire runs after the windup delay through Invoke.
    /// </summary>
    private void StartFire()
    {
        //Reset melee anim for restart
        if (curGun.isMelee)
        {
            pc.anim.SetTrigger("MeleeAttack");
        }

        //Only start firing if there's ammo in the mag or the gun is melee
        if (curGun.curMagazineCount <= 0 && !curGun.isMelee)
        {
            Reload();
            return;
        }

        //Reset cooldown
        curGun.shotTimer = 1f / curGun.fireRate;

        //Reduce ammo if gun's not melee
        curGun.curMagazineCount--;

        //Call target fire after windup
        if (!curGun.isMelee)
        {
            Invoke("Fire", curGun.windup);
        }
    }

    /// <summary>
    /// hitValue records the best result across bullets: 0 for no hit, 1 for a body hit, 2 for a
    /// headshot. The impact sound plays at most once per call.
    /// </summary>
    public void Fire()
    {
        int hitValue = 0;
        bool playedSound = false;

        //Shoot X times depending on bullets per shot
        for (int i = 0; i < curGun.bulletsPerShot; i++)
        {
            // Cast ray in random direction within spread
            RaycastHit hit;
            Vector3 deviation = pc.cameraHolder.forward;
            Vector3 angularRandomness = Random.insideUnitSphere;
            if(gunState == GunState.Scoped)
            {
                // Scoping scales the random vector by its own length and scopedSpreadMultiplier,
                // shrinking small offsets most; length 0.5 with multiplier 0.5 becomes 0.125.
                angularRandomness *= angularRandomness.magnitude * curGun.scopedSpreadMultiplier;
            }
            deviation = Quaternion.Euler(angularRandomness * curSpread) * deviation;

            //Spawn projectile if gun is a launcher, else continue with raycast
            if (curGun.isProjectile)
            {
                // Projectile guns use shootPoint.forward, not the spread deviation, and send one
                // server request per bullet.
                pc.SpawnProjectileServerRPC(shootPoint.position, shootPoint.forward, GameManager.instance.allWeapons.IndexOf(curGun), pc.OwnerClientId);
            }
            else
            {
                // A miss draws the trail 100 units along the deviation.
                Vector3 resultantPoint = shootPoint.position + deviation * 100f;
                Vector3 cameraForward = pc.cameraHolder.transform.forward * 0.5f;
                // The ray starts half a unit ahead of the camera holder and follows the deviated
                // aim up to the gun's range.
                if (Physics.Raycast(pc.cameraHolder.transform.position + cameraForward, deviation, out hit, curGun.range, GameManager.instance.targetAllLayerMask))
                {
                    resultantPoint = hit.point;
                    if (!playedSound)
                    {
                        GameManager.instance.PlaySound("impact_sound", hit.point, true, 0f);
                        playedSound = true;
                    }
                    Debug.Log("Hit " + hit.transform.name);
                    Debug.DrawRay(pc.cameraHolder.position, hit.point - pc.cameraHolder.position, Color.red, 5f);

                    //ignore shots from self
                    if (hit.transform.root == transform)
                    {
                        // A self hit skips only this pellet.
                        continue;
                    }

                    // The lookup uses the hit's root, so child colliders such as heads reach the
                    // same health component.
                    IHealth target = hit.transform.root.GetComponent<IHealth>();

                    if (target != null)
                    {
                        GameManager.instance.vfxManager.SpawnBloodImpact(hit.point, Quaternion.LookRotation(hit.normal), hit.collider.transform);
                        // Dead targets still get blood, but this continue skips damage, hit
                        // marking, the impact effect and the trail for this bullet.
                        if(target.health.Value <= 0)
                        {
                            continue;
                        }

                        // A headshot, once recorded, is not downgraded by a later body hit.
                        if (hitValue != 2)
                        {
                            hitValue = 1;
                        }

                        float mult = 1f;
                        //check for headshot
                        if (hit.transform.CompareTag("Head"))
                        {
                            mult = 3f;
                            hitValue = 2;
                        }
                        // Damage triples on a collider tagged Head.
                        target.TakeDamage(curGun.damage * mult, pc.OwnerClientId, true);
                    }
                    

                    //Spawn impact effect
                    GameManager.instance.SpawnEffect("impact", hit.point, true);
                }

                //Spawn bullet trail effect
                GameManager.instance.vfxManager.CreateBulletTrail(shootPoint.position, resultantPoint, gunRigParent, 0.1f);
            }
        }

        if(hitValue == 1)
        {
            GameManager.instance.PlaySound("hit", transform.position, false, 0f);
        }
        if(hitValue == 2)
        {
            GameManager.instance.PlaySound("headshot", transform.position, false, 0f);
        }

        //Apply gun recoil to camera
        if (gunState == GunState.Scoped)
        {
            // Camera recoil is added only while scoped: y is the gun's recoil and x is a random
            // value between -recoilSway and recoilSway times recoil, with lifetime 1 decaying at
            // recoilDecay. Sway 0.5 and recoil 2 give x from -1 to 1 and y 2.
            pc.pmc.cameraForces.Add(new(new Vector2(((Random.value - 0.5f) * 2f) * curGun.recoilSway, 1f) * curGun.recoil, curGun.recoilDecay, 1f));
        }

        //Play audio clip
        GameManager.instance.PlaySound(curGun.shootSoundID, transform.position, true, 0f);

        if (!curGun.isMelee)
        {
            pc.anim.SetTrigger("Fire");
            // Each shot adds spreadGain, capped at maxSpread; GunUpdate then decays it back.
            curSpread = Mathf.MoveTowards(curSpread, curGun.maxSpread, curGun.spreadGain);
            recoilProgress = 0f;

            //Spawn muzzle flash effect
            Destroy(Instantiate(muzzleFlashEffect, shootPoint), 2f);

            if (curGun.curMagazineCount == 0)
            {
                // The automatic reload waits for both recoil phases to finish.
                Invoke("Reload", curGun.recoilBackwardsTime + curGun.recoilForwardsTime);
            }
        }
    }

    /// <summary>
    /// With no reserve ammo it plays a cancel sound. Otherwise the Reload trigger fires before the
    /// amount check, so a full magazine still plays it. The magazine takes the smaller of the
    /// missing rounds and the reserve: 12 of 30 with 10 in reserve becomes 22, leaving 0.
    /// </summary>
    private void Reload() {
        if (pc.ammo[curGun.weaponType] <= 0) {
            GameManager.instance.PlaySound("cancel", Vector3.zero, false, 0f);
            return;
        }
        pc.anim.SetTrigger("Reload");

        int reloadAmount = (int)(curGun.magazineCount - curGun.curMagazineCount);

        if (reloadAmount > 0)
        {
            var reserveAmmoAmount = pc.ammo[curGun.weaponType];
            int amountRemoved = Mathf.Min(reloadAmount, reserveAmmoAmount);
            curGun.curMagazineCount += amountRemoved;
            pc.ammo[curGun.weaponType] -= amountRemoved;
        }
    }

    /* Input handlers */
    private void OnFire(InputValue value)
    {
        // Clearing the flag stops held automatic fire when frozen or dead.
        if (pc.isFrozen || pc.isDead)
        {
            fireInput = false;
            return;
        }
        fireInput = value.isPressed;
        // Semi-automatic guns fire once per press, and only when the cooldown has run out.
        if (!curGun.isAutomatic && fireInput && gunState != GunState.Reloading)
        {
            if (curGun.curMagazineCount < 0 && !curGun.isMelee)
            {
                Reload();
                return;
            }
            if (curGun.shotTimer <= 0)
            {
                StartFire();
            }
        }
    }

    /// <summary>
    /// Clearing the flag on freeze or death drops the gun out of scope.
    /// </summary>
    private void OnScope(InputValue value)
    {
        if (pc.isFrozen || pc.isDead)
        {
            scopeInput = false;
            return;
        }
        scopeInput = value.isPressed;
    }

    private void OnReload()
    {
        if (pc.isFrozen || pc.isDead)
        {
            return;
        }

        Reload();
    }

    private void OnWeaponSwap1()
    {
        if (pc.isFrozen || pc.isDead)
        {
            return;
        }
        // Each swap input asks for a fixed slot; ChangeWeapon skips it if empty.
        ChangeWeapon(0);
    }

    private void OnWeaponSwap2()
    {
        if (pc.isFrozen || pc.isDead)
        {
            return;
        }
        ChangeWeapon(1);
    }

    private void OnWeaponSwap3()
    {
        if (pc.isFrozen || pc.isDead)
        {
            return;
        }
        ChangeWeapon(2);
    }

    /* Weapon Handling */
    public void ChangeWeapon(int newSlotIndex)
    {
        //Loop down through slots until one is found if the slot chosen is empty!
        for (int i = 0; pc.weapons[newSlotIndex] == null && i < 10; i++)
        {
            Debug.Log(newSlotIndex);
            // Empty slots are skipped by stepping forward and wrapping to 0 at maxWeaponCount, for
            // at most ten steps; with three slots and slot 1 empty, asking for 1 lands on 2.
            newSlotIndex++;
            if (newSlotIndex == maxWeaponCount)
            {
                newSlotIndex = 0;
            }
        }
        curWeaponIndex = newSlotIndex;

        curGun = pc.weapons[curWeaponIndex];
        // Publishing the index lets every copy rebuild the same model through UpdateHeldWeapon.
        pc.curGlobalWeaponIndex.Value = GameManager.instance.allWeapons.IndexOf(curGun);
        DestroyHeldWeapon();

        //anim and sync stuff
        pc.anim.SetTrigger("Equip");
        // An equipSpeedDiv of 2 plays the equip animation at half speed.
        pc.anim.SetFloat("EquipSpeed", 1f / curGun.weightClass.equipSpeedDiv);
    }

    /// <summary>
    /// Replaces only the first slot holding startWeapon and equips it; nothing changes when no slot
    /// matches.
    /// </summary>
    public void SwapOutWeapon(WeaponScriptableObject startWeapon, WeaponScriptableObject newWeapon)
    {
        for (int i = 0; i < pc.weapons.Count; i++)
        {
            if (pc.weapons[i] == startWeapon)
            {
                pc.weapons[i] = newWeapon;
                ChangeWeapon(i);
                return;
            }
        }
    }

    public void DestroyHeldWeapon()
    {
        if (curGunPrefab != null)
        {
            Destroy(curGunPrefab.gameObject);
        }
    }

    private void UpdateHeldWeapon()
    {
        // Built from the networked index rather than curGun, so remote copies without curGun still
        // show the model.
        curGunPrefab = Instantiate(GameManager.instance.allWeapons[pc.curGlobalWeaponIndex.Value].gunPrefab, gunHolder).transform;

        //Update shoot point
        Transform foundShootPoint = MF.FindChildWithTag(curGunPrefab, "Shootpoint");
        if (foundShootPoint != null)
        {
            // Only the local position of the tagged child is copied onto shootPoint.
            shootPoint.localPosition =  foundShootPoint.localPosition;
        }

        //Update scope point
        Transform foundPoint = MF.FindChildWithTag(curGunPrefab, "ScopePoint");

        if (foundPoint != null)
        {
            // Stores the vector from the model's ScopePoint to scopeParent, converted into
            // scopeParent's local axes; GunUpdate moves scopeParent's localPosition toward it
            // while scoped.
            scopeOffset = scopeParent.InverseTransformVector(scopeParent.position - foundPoint.position);
        }
        else
        {
            // Without a scope point, scoping leaves the gun in place.
            scopeOffset = Vector3.zero;
        }

        //Handle one-handed guns
        if (GameManager.instance.allWeapons[pc.curGlobalWeaponIndex.Value].isOneHanded)
        {
            // One-handed guns release the left hand's IK pose.
            pc.leftHandIK.weight = 0f;
        }
        else
        {
            pc.leftHandIK.weight = 1f;
        }
    }

    public void GlobalWeaponIndexChanged(int previous, int current)
    {
        // The owner already destroyed its model in ChangeWeapon; other copies destroy theirs here
        // and rebuild from the new index.
        if (!pc.IsOwner)
        {
            DestroyHeldWeapon();
        }
    }

    private void OnDropItem()
    {
        TryDropWeapon();
    }

    private bool TryDropWeapon()
    {
        // When ActiveWeaponCount() returns 1 the drop is refused with a cancel sound. Otherwise
        // the gun drops 1.5 units in front of the camera, its slot is cleared, and ChangeWeapon
        // moves on to the next filled slot.
        if(pc.ActiveWeaponCount() != 1)
        {
            GameManager.instance.DropItem(curGun, pc.cam.transform.position + pc.cam.transform.forward * 1.5f);
            pc.weapons[curWeaponIndex] = null;
            ChangeWeapon(curWeaponIndex);
            return true;
        }
        GameManager.instance.PlaySound("cancel", Vector3.zero, false, 0f);

        return false;
    }
}
