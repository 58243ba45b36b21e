/*
 * Runs one networked player. Health sits in a network variable that only the server writes, while
 * stamina, field of view, inventory and input run on the owning client. Each instance checks
 * health every frame and switches between dead and alive by itself: the owner teleports and
 * changes its screen overlay, and remote copies turn a ragdoll on or off. Damage and healing reach
 * the server through RPCs, and the health change callback flashes the owner's screen red. Weapon
 * index and movement state are network variables written by the owner, and weapon index changes
 * are passed on to the weapon controller.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class PlayerController : NetworkBehaviour, IHealth
{
    [Header("General Player Settings")]
    public float maxHealth = 20;
    public float maxStamina;
    public float staminaRegen;
    public float staminaRegenCooldown;
    public float fovSmoothing;
    /// <summary>
    /// Backing field for the health property. Awake replaces it before the object spawns, so
    /// callbacks must be attached after Awake.
    /// </summary>
    private NetworkVariable<float> healthVariable;
    public NetworkVariable<float> health
    {
        get
        {
            return healthVariable;
        }
        set
        {
            healthVariable = value;
        }
    }

    [Header("FOV Settings")]
    public float fov = 110;

    [Header("References")]
    public Transform cameraHolder;
    public Animator anim;
    public Transform thirdPersonParent;
    public RagdollController rc;
    public Mesh armMesh;
    public ChainIKConstraint leftHandIK;

    [Header("Networked Variables")]
    public NetworkVariable<int> curGlobalWeaponIndex = new NetworkVariable<int>(writePerm: NetworkVariableWritePermission.Owner);
    public NetworkVariable<PlayerMovementController.MoveState> curMovementState = new NetworkVariable<PlayerMovementController.MoveState>(writePerm: NetworkVariableWritePermission.Owner);

    [Header("Inventory")]
    public List<DeployableSO> deployables;
    public List<WeaponScriptableObject> weapons;
    public List<UtilityItemSO> utilityItems;
    /// <summary>
    /// Keyed by weapon type. ConsumeUtility adds to it using the array index of each ammo gain as
    /// the enum value.
    /// </summary>
    public Dictionary<WeaponScriptableObject.WeaponType, int> ammo = new Dictionary<WeaponScriptableObject.WeaponType, int>();


    [HideInInspector] public float curStamina;
    private float oldStamina;
    /// <summary>
    /// Seconds since stamina last dropped. Regeneration waits until this passes
    /// staminaRegenCooldown.
    /// </summary>
    private float staminaRegenTimer;
    [HideInInspector] public Camera cam;
    private Animator thirdPersonAnim;
    private SkinnedMeshRenderer thirdPersonRend;
    private Collider[] thirdPersonColliders;
    [HideInInspector] public PlayerMovementController pmc;
    [HideInInspector] public PlayerWeaponController pwc;
    [HideInInspector] public bool isDead;
    [HideInInspector] public bool isFrozen;

    /// <summary>
    /// Counts down only on the local player and can go below zero. Any value at or below zero lets
    /// a cooldown item be used.
    /// </summary>
    private float healCooldown;

    public void Awake()
    {
        // Built with server write permission, so clients can change health only through the server
        // RPCs further down.
        health = new NetworkVariable<float>(maxHealth, writePerm: NetworkVariableWritePermission.Server);
        curStamina = maxStamina;

        pwc = GetComponent<PlayerWeaponController>();
        pmc = GetComponent<PlayerMovementController>();
    }

    public override void OnNetworkSpawn()
    {
        // Subscribing here, after Awake has created the variables, keeps the handlers on the live
        // instances.
        curGlobalWeaponIndex.OnValueChanged += pwc.GlobalWeaponIndexChanged;
        this.health.OnValueChanged += OnHealthChange;
    }

    private void OnHealthChange(float before, float after)
    {
        if (!IsOwner) return;

        // A fatal hit shows the death overlay instead; the flash would clear it
        if (before > after && after > 0)
        {
            // Started by name so that Die can stop it by name; a string StopCoroutine only stops
            // coroutines that were started with a string.
            StartCoroutine("HurtFlash");
        }
    }

    /// <summary>
    /// Steps the overlay red through alpha .1, .3 and .5 at 0.05 second intervals, then sets it
    /// fully transparent.
    /// </summary>
    private IEnumerator HurtFlash()
    {
        GameManager.instance.uiManager.SetDeathOverlay(new Color(1, 0, 0, .1f));
        yield return new WaitForSeconds(.05f);
        GameManager.instance.uiManager.SetDeathOverlay(new Color(1, 0, 0, .3f));
        yield return new WaitForSeconds(.05f);
        GameManager.instance.uiManager.SetDeathOverlay(new Color(1, 0, 0, .5f));
        yield return new WaitForSeconds(.05f);
        GameManager.instance.uiManager.SetDeathOverlay(new Color(.5f, .5f, .5f, 0));
    }

    void Start()
    {
        thirdPersonRend = thirdPersonParent.GetComponentInChildren<SkinnedMeshRenderer>();
        thirdPersonAnim = thirdPersonParent.GetComponent<Animator>();
        thirdPersonColliders = thirdPersonParent.GetComponentsInChildren<Collider>();
        cam = cameraHolder.GetComponentInChildren<Camera>();

        if (IsServer)
        {
            // The server seeds health so that every client starts from maxHealth.
            health.Value = maxHealth;
        }

        if (!IsLocalPlayer)
        {
            // Remote copies turn off their camera and listener, so each client renders and hears
            // only through its own player.
            GetComponentInChildren<Camera>().enabled = false;
            GetComponentInChildren<AudioListener>().enabled = false;
            pmc.slideEffect.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        else
        {
            GetComponent<PlayerInput>().enabled = true;
            // The local player sees only an arm mesh attached to the camera, and its third-person
            // colliders are switched off.
            thirdPersonRend.sharedMesh = armMesh;
            thirdPersonParent.parent = cameraHolder;

            foreach (Collider c in thirdPersonColliders)
            {
                c.enabled = false;
            }
        }
    }

    void Update()
    {
        // Runs on every instance from the synced health, so each client makes its own death and
        // respawn changes.
        if (health.Value <= 0 && !isDead)
        {
            Die();
        }

        if (health.Value > 0 && isDead)
        {
            Respawn();
        }

        // Everything below is the owner's local feel: heal cooldown, stamina and field of view.
        if (!IsLocalPlayer) return;

        healCooldown -= Time.deltaTime;

        StaminaUpdate();
        FovUpdate();
    }

    void StaminaUpdate()
    {
        // Any drop since last frame restarts the wait. For example, with a cooldown of 1 and a
        // regen of 10, stamina climbs 10 per second once 1 second passes without spending.
        if (oldStamina > curStamina)
        {
            staminaRegenTimer = 0;
        }

        if (staminaRegenTimer > staminaRegenCooldown)
        {
            curStamina = Mathf.MoveTowards(curStamina, maxStamina, staminaRegen * Time.deltaTime);
        }

        oldStamina = curStamina;
        staminaRegenTimer += Time.deltaTime;
    }

    void FovUpdate()
    {
        float targetFov = fov;

        // Dash zoom comes before the scope, and the base fov is the fallback.
        if (pmc.IsZoomFOV())
        {
            targetFov = pmc.dashFov;
        }
        else if (pwc.gunState == PlayerWeaponController.GunState.Scoped)
        {
            targetFov = pwc.curGun.scopeFov;
        }
        else
        {
            targetFov = fov;
        }

        // The step is limited to deltaTime / fovSmoothing. For example, a smoothing of 0.01 moves
        // the field of view by at most 100 degrees per second.
        cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, targetFov, Time.deltaTime / fovSmoothing);
    }

    /// <summary>
    /// Any client may call this, not only the owner.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SpawnProjectileServerRPC(Vector3 pos, Vector3 dir, int weaponIndex, ulong originID)
    {
        pwc.SpawnProjectile(pos, dir, weaponIndex, originID);
    }

    /// <summary>
    /// Runs on the server and sets the server instance's third-person animator from the owner's
    /// movement input.
    /// </summary>
    [ServerRpc]
    public void SetMoveAnimValuesServerRPC(Vector2 animInput)
    {
        thirdPersonAnim.SetFloat("X", animInput.x);
        thirdPersonAnim.SetFloat("Y", animInput.y);
    }

    void Die()
    {
        isDead = true;

        if (IsLocalPlayer)
        {
            // Moves the owner to a random respawn point while dead, and asks GameManager to call
            // RespawnPlayer by name after 3 seconds.
            transform.position = GameManager.instance.respawnPoints[UnityEngine.Random.Range(0, GameManager.instance.respawnPoints.Length)].position;
            GameManager.instance.Invoke("RespawnPlayer", 3);
            // Stops any running hurt flash so that its last step cannot overwrite the grey death
            // overlay.
            StopCoroutine("HurtFlash");
            GameManager.instance.uiManager.SetDeathOverlay(new Color(.5f, .5f, .5f, .8f));
        }
        else
        {
            rc.ActivateRagdoll();
        }
    }

    void Respawn()
    {
        isDead = false;

        if (IsLocalPlayer)
        {
            // Re-equips the current weapon slot so the local weapon view is restored.
            pwc.ChangeWeapon(pwc.curWeaponIndex);
            GameManager.instance.uiManager.SetDeathOverlay(new Color(0, 0, 0, 0));
        }
        else
        {
            rc.DeactivateRagdoll();
        }
    }

    void OnWeaponSwap4()
    {
        if (isFrozen || isDead) return;

        // Always uses the first utility item. Passing null when the list is empty leads to the
        // cancel sound.
        ConsumeUtility(utilityItems.Count > 0 ? utilityItems[0] : null);
    }

    void OnDeploy()
    {
        if (isFrozen || isDead) return;

        DeployDeployable();
    }

    void OnInteract()
    {
        RaycastHit hit;

        // Casts up to 5 units along the camera holder's forward direction.
        if (Physics.Raycast(cameraHolder.transform.position, cameraHolder.transform.forward, out hit, 5))
        {
            IInteractable interactable = hit.transform.GetComponent<IInteractable>();

            // Falls back to the hit object's root, so an interactable whose collider sits on a
            // child object is still found.
            if (interactable == null) interactable = hit.transform.root.GetComponent<IInteractable>();

            if (interactable != null) interactable.OnInteract();
        }

    }

    void DeployDeployable()
    {
        // Places the first deployable one unit in front of the player, then removes it from the
        // list.
        if (deployables.Count <= 0) return;

        GameManager.instance.DeployDeployable(deployables[0], transform.position + transform.forward);
        deployables.RemoveAt(0);
    }

    public void ConsumeUtility(UtilityItemSO item)
    {
        if (item != null)
        {
            // Items with zero cooldown skip the heal cooldown check.
            if (healCooldown <= 0 || item.cooldown == 0)
            {

                RestoreHealthServerRPC(item.healthGain);
                utilityItems.Remove(item);

                GameManager.instance.PlaySound("heal", Vector3.zero, false, 0);

                healCooldown = item.cooldown;

                for (int i = 0; i < item.ammoGains.Length; i++)
                {
                    // Ammo gain index i maps to WeaponType i: 0 Pistol, 1 Rifle, 2 Shotgun, 3
                    // Special.
                    ammo[(WeaponScriptableObject.WeaponType)i] += item.ammoGains[i];
                }

                return;
            }
        }

        // Reached when the item is null or the cooldown blocks it.
        GameManager.instance.PlaySound("cancel", Vector3.zero, false, 0);
    }

    public int ActiveWeaponCount()
    {
        int result = 0;

        for (int i = 0; i < weapons.Count; i++)
        {
            if (weapons[i] != null)
                result++;
        }

        return result;
    }

    [ServerRpc(RequireOwnership = false)]
    private void TakeDamageServerRPC(float damage, ulong originID, bool isPvp = true)
    {
        // Hits on a player who is already dead are ignored, so one kill is scored once. For
        // example, health 5 and damage 10 gives -5, and later hits return early.
        if (health.Value <= 0) return;
        health.Value -= damage;
        if (health.Value <= 0)
        {
            if (isPvp)
            {
                GameManager.instance.SpawnSoundTargetedClientRPC("kill_player", Vector3.zero, originID, 0);
                GameManager.instance.SpawnEffect("gold", GameManager.instance.players[(int)originID].transform.position + Vector3.up * 1.8f, true);
                // The killer receives gold equal to the victim's current gold.
                GameManager.instance.AddGold((int)originID, GameManager.instance.playerMatchInfos[(int)this.OwnerClientId].gold);
            }

            // The score is raised for any kill, whether or not it counts as PvP.
            GameManager.instance.IncrementScore((int)originID);
        }
    }

    [ServerRpc]
    public void RestoreHealthServerRPC(float healthGain)
    {
        // MoveTowards stops at maxHealth. For example, health 15 with a gain of 10 and a max of 20
        // ends at 20.
        health.Value = Mathf.MoveTowards(health.Value, maxHealth, healthGain);
    }

    public void TakeDamage(float damage, ulong originID, bool isPvp)
    {
        TakeDamageServerRPC(damage, originID, isPvp);
    }
}
