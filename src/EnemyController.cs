/*
 * Runs a networked melee enemy. The server picks the nearest living player each frame, wanders or
 * chases based on an aggression value from 0 to 1, starts attacks when close, and deals damage
 * with sphere overlaps while the animator is in an airborne state. Aggression rises when a player
 * is within a cutoff distance (a crouched player seems farther away) and falls beyond it. It
 * scales movement speed, animator speed and how often the enemy re-paths. Health is a network
 * variable that only the server writes; TakeDamage forwards to a server RPC, and every peer that
 * sees health at zero or below runs Die to ragdoll.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Unity.Netcode;
using Unity.Netcode.Components;

public class EnemyController : NetworkBehaviour, IHealth
{
    [Header("General Stats")]
    public float maxHealth = 20;

    //-----------Damage Stuff-------------
    public float attackDamage = 2;
    /// <summary>
    /// Radius of the overlap sphere placed at attackPoint by DoHitScan.
    /// </summary>
    public float attackRadius = 1;
    /// <summary>
    /// Paid to the killing client through AddGold, or shared through ShareGold when the killer's id
    /// is 0.
    /// </summary>
    public float goldReward = 10;
    public float despawnDelay = 2;
    public string footstepSoundID = "footstep";

    [Header("References")]
    public Transform attackPoint;
    /// <summary>
    /// When true, the animator "Speed" parameter follows navigation velocity; otherwise it follows
    /// curAggression.
    /// </summary>
    public bool changeAnimatorSpeed = false;
    public bool overrideNavRotation = false;
    public bool overrideAttackRotation = false;
    public RagdollController rc;
    public int attackAnimLayer;
    /// <summary>
    /// Animator layer checked for the "root_motion" tag; while that tag is active the agent is
    /// stopped.
    /// </summary>
    public int getHitAnimLayer = 3;

    [Header("Aggression Settings")]
    public float startAggressionMultiplier;
    public float aggressionGainSpeed;
    public float aggressionFallSpeed;
    /// <summary>
    /// Distance at which aggression stops rising and starts to fall; see the worked example in
    /// Update.
    /// </summary>
    public float aggressionGainDistanceCutoff;
    [SerializeField] float curAggression;
    PlayerController nearestPlayer;

    [Header("Pathfinding Settings")]
    public float centerMapBiasDistance = 0, centerMapBiasStrength;
    /// <summary>
    /// Re-paths per second at full aggression; minPathfindingFrequency applies at zero aggression.
    /// </summary>
    public float maxPathfindingFrequency = 5;
    public float minPathfindingFrequency = 5;
    public float wanderErraticness = 1f;

    [Header("Movement Settings")]
    public float minMoveSpeed = 2;
    public float maxMoveSpeed = 5;
    /// <summary>
    /// Moving farther than this from oldPos resets stagnantDeathTimer.
    /// </summary>
    float stagnationThreshold = .25f;
    float stagnationTimeout = 15; //time a stagnant enemy lasts before it dies

    //------------------------------------
    protected Animator anim;
    NetworkAnimator netAnim;
    UnityEngine.AI.NavMeshAgent navAgent;
    bool midAttack;
    int attackStage = 0; // 0: not attacking, 1: start attack, 2: waiting for attack anim to play out (should match animator setting)
    bool hasHitDuringAttack;
    float pathfindingTimer;
    bool isDead = false;
    Rigidbody rb;
    protected GameObject target;
    protected float timeSinceLastFootstep = 0;
    bool isInAttackRange = false;
    /// <summary>
    /// Shifts the Perlin sampling so each enemy wanders along its own path.
    /// </summary>
    private float seed;
    Vector3 oldPos;
    float stagnantDeathTimer;
    bool isRootMotion;


    //---------------------------------

    private void Awake()
    {
        // Starts at maxHealth; every peer can read it and only the server can write it.
        health = new NetworkVariable<float>(maxHealth, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        // Seed is in [0, 1000].
        seed = Random.value * 1000;
    }


    // Start is called before the first frame update
    void Start()
    {
        // animator is hooked up to a child
        anim = GetComponent<Animator>();

        netAnim = GetComponent<NetworkAnimator>();

        navAgent = GetComponent<NavMeshAgent>();

        // rigidbody is hooked up to root
        rb = GetComponent<Rigidbody>();

        // The root body stays kinematic so the NavMeshAgent moves it; Leap makes it dynamic and
        // Land restores it.
        if (rb != null)
        {
            rb.isKinematic = true;
        }

        // The ragdoll starts off, and Die turns it on.
        rc.DeactivateRagdoll();

        curAggression = Random.value * startAggressionMultiplier;
    }

    void OnSpawned()
    {
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        // This check runs on every peer, so clients ragdoll when the replicated health reaches
        // zero; isDead makes Die run only once per peer here.
        if (health.Value <= 0 && !isDead)
        {
            Die();
        }

        // Everything below (AI, attacks, aggression, stagnation) runs only on the server.
        if (!IsServer) return;

        if (isDead) return;

        // Reset each frame and set again below only while the enemy is at its destination near the
        // player.
        isInAttackRange = false;

        if (navAgent.hasPath)
        {
            // Two conditions must hold: the agent has reached its stopping distance, and the
            // nearest player is within stoppingDistance + 5. nearestPlayer is assigned in
            // UpdatePathLogic before any destination is set, so it is not null here.
            if (navAgent.remainingDistance <= navAgent.stoppingDistance && Vector3.Distance(nearestPlayer.transform.position, transform.position) < navAgent.stoppingDistance + 5f)
            {
                // A new attack starts only from the idle stage, so the trigger is not fired again
                // mid-swing.
                if (attackStage == 0)
                {
                    StartAttack();
                }

                isInAttackRange = true;
            }

        }

        // Re-reads the tag only when it differs from the cached flag.
        if (anim.GetCurrentAnimatorStateInfo(getHitAnimLayer).IsTag("root_motion") != isRootMotion)
        {
            Debug.Log(isRootMotion);
            isRootMotion = anim.GetCurrentAnimatorStateInfo(getHitAnimLayer).IsTag("root_motion");
        }

        timeSinceLastFootstep += Time.deltaTime;

        pathfindingTimer -= Time.deltaTime;
        // Re-pathing waits for the timer and is skipped while the animator is mid-attack.
        if (pathfindingTimer <= 0 && !isDead && !midAttack)
        {
            UpdatePathLogic();
        }

        // The enemy counts as mid-attack if the attack layer's state carries any of the three
        // tags.
        midAttack = anim.GetCurrentAnimatorStateInfo(attackAnimLayer).IsTag("Attacking") || anim.GetCurrentAnimatorStateInfo(attackAnimLayer).IsTag("InAir") || anim.GetCurrentAnimatorStateInfo(attackAnimLayer).IsTag("Attack");
        

        if (navAgent.hasPath)
        {
            // Holds the agent still during attacks and root-motion states so the animation drives
            // movement.
            navAgent.isStopped = midAttack || isRootMotion;
        }

        // Stage 1 waits for the animator to enter an attack-tagged state, and stage 2 waits for it
        // to leave. Only then does the stage return to 0 and StartAttack become possible again.
        if (attackStage == 1 && midAttack)
        {
            attackStage = 2;
        }
        if (attackStage == 2 && !midAttack)
        {
            attackStage = 0;
        }

        if (navAgent.hasPath)
        {
            anim.SetBool("IsMoving", navAgent.remainingDistance > navAgent.stoppingDistance);
        }

        CrawlerUpdate();

        // change anim speed to match
        if (changeAnimatorSpeed)
        {
            // Example: velocity magnitude 2.5 with agent speed 5 sets Speed to 0.5.
            anim.SetFloat("Speed", navAgent.velocity.magnitude / navAgent.speed);
        }

        if (overrideNavRotation || overrideAttackRotation)
        {
            OverrideRotation();
        }

        float curDistanceFromPlayer = Vector3.Distance(nearestPlayer.transform.position, transform.position);

        if(nearestPlayer.curMovementState.Value == PlayerMovementController.MoveState.Crouched)
        {
            // A multiplier below 1 makes a crouched player seem farther away, e.g. 10 / 0.5 = 20.
            curDistanceFromPlayer /= nearestPlayer.pmc.crouchDetectabilityMultiplier;
        }

        // Only one of these two lines is non-zero. With a cutoff of 15: at distance 10 aggression
        // gains 1×gain×dt, at 14.5 it gains 0.5×gain×dt, at 15.5 it loses 0.5×fall×dt, and at 20
        // it loses 1×fall×dt.
        curAggression += Mathf.Clamp(aggressionGainDistanceCutoff - curDistanceFromPlayer, 0, 1) * aggressionGainSpeed * Time.deltaTime;
        curAggression += Mathf.Clamp(aggressionGainDistanceCutoff - curDistanceFromPlayer, -1, 0) * aggressionFallSpeed * Time.deltaTime;
        // Also brings back into 0..1 any amount added by AddAggression.
        curAggression = Mathf.Clamp01(curAggression);

        if (!changeAnimatorSpeed)
        {
            anim.SetFloat("Speed", curAggression);
        }

        // Example: min 2, max 5 and aggression 0.5 give a speed of 3.5.
        navAgent.speed = Mathf.Lerp(minMoveSpeed, maxMoveSpeed, curAggression);

        // The reference point moves only after a displacement above 0.25, so slow drift still
        // resets the timer once it adds up past that distance.
        if(Vector3.Distance(oldPos, transform.position) > stagnationThreshold)
        {
            stagnantDeathTimer = 0;
            oldPos = transform.position;
        }

        stagnantDeathTimer += Time.deltaTime;

        // On the server, 15 seconds without moving 0.25 units kills the enemy.
        if(stagnantDeathTimer > stagnationTimeout)
        {
            Die();
        }

        
    }

    /// <summary>
    /// Turns at up to 360 degrees per second. Nav facing follows the agent's desired velocity
    /// unless the enemy is both mid-attack and in range. Attack facing points at the target,
    /// flattened to the horizontal.
    /// </summary>
    void OverrideRotation()
    {

        if (overrideNavRotation)
        {
            if (!midAttack || !isInAttackRange)
            {
                Vector3 toTarget = navAgent.desiredVelocity;
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toTarget), 360 * Time.deltaTime);
            }
        }
            
        if (midAttack || (isInAttackRange && overrideAttackRotation))
        {
            Vector3 toTarget = target.transform.position - transform.position;
            // Zeroing height keeps the enemy upright when the target is above or below it.
            toTarget.y = 0;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toTarget), 360 * Time.deltaTime);
        }

    }

    /// <summary>
    /// Not clamped here; Update clamps the value on its next server frame.
    /// </summary>
    public void AddAggression(float agroAmount)
    {
        curAggression += agroAmount;
    }

    /// <summary>
    /// While the base layer is tagged "InAir", a ray from 1 unit above the pivot down 1.01 units
    /// (reaching just below the pivot) checks the level layers for ground, and hit detection runs
    /// until one hit lands.
    /// </summary>
    void CrawlerUpdate()
    {
        if (anim.GetCurrentAnimatorStateInfo(0).IsTag("InAir"))
        {
            // are we near the ground?
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, 1.01f, GameManager.instance.levelLayermask))
            {
                // we r colliding
                Land();
            }

            // hitscan when airborne
            if (!hasHitDuringAttack)
            {
                // hasHitDuringAttack is cleared in StartAttack, so each attack damages at most
                // once.
                DoHitScan();
            }
        }
    }

    void StartAttack()
    {
        attackStage = 1;

        // use standard network animator
        netAnim.SetTrigger("Attack");

        hasHitDuringAttack = false;
    }

    void DoHitScan()
    {
        if (!IsServer) return;

        if (isDead) return;

        // The whoosh plays on every call, that is, each airborne frame until a hit.
        GameManager.instance.PlaySound("punch_whoosh", attackPoint.position, true, 0f);

        IHealth hurtObject = DamageCastSingle(attackPoint.position, attackRadius, GameManager.instance.targetPlayerLayerMask);
        if (hurtObject != null)
        {
            GameManager.instance.PlaySound("punch_hit", attackPoint.position, true, 0f);
            // The enemy's own OwnerClientId is passed as the damage origin.
            hurtObject.TakeDamage(attackDamage, OwnerClientId, false);
            hasHitDuringAttack = true;
        }
    }

    /// <summary>
    /// Collects IHealth components from the roots of colliders in the sphere, skipping this enemy's
    /// own colliders and roots not tagged "Player".
    /// </summary>
    List<IHealth> DamageCast(Vector3 pos, float radius, LayerMask mask)
    {
        Collider[] hits = Physics.OverlapSphere(pos, radius, mask);
        List<IHealth> healths = new List<IHealth>();

        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].transform.root == transform)
            {
                continue;
            }

            if (hits[i].transform.root.tag != "Player")
            {
                continue;
            }

            IHealth hurtObject = hits[i].transform.root.GetComponent<IHealth>();

            if (hurtObject != null)
            {
                healths.Add(hurtObject);
            }
        }

        return healths;
    }

    /// <summary>
    /// Same filters as DamageCast, but returns the first match, or null when nothing qualifies.
    /// </summary>
    IHealth DamageCastSingle(Vector3 pos, float radius, LayerMask mask)
    {
        Collider[] hits = Physics.OverlapSphere(pos, radius, mask);
        IHealth firstHurtObject = null;

        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].transform.root == transform)
            {
                continue;
            }

            if (hits[i].transform.root.tag != "Player")
            {
                continue;
            }

            IHealth hurtObject = hits[i].transform.root.GetComponent<IHealth>();

            if (hurtObject != null)
            {
                firstHurtObject = hurtObject;
                break;
            }
        }

        return firstHurtObject;
    }

    /// <summary>
    /// Sets the next re-path interval. Example: min 2, max 5 and aggression 0.5 give 3.5 re-paths
    /// per second, about 0.29 s.
    /// </summary>
    void UpdatePathLogic()
    {
        //when does our AI do pathfind logic
        pathfindingTimer = (1 / Mathf.Lerp(minPathfindingFrequency, maxPathfindingFrequency, curAggression));

        List<PlayerController> playerControllers = GameManager.instance.pcs;
        List<GameObject> gos = new List<GameObject>();

        // get list of player gameobjects for us to access
        foreach (var player in playerControllers)
        {
            // Only players with health above zero are candidates.
            if(player.health.Value > 0) // alive so far
                gos.Add(player.gameObject);
        }

        // With every player dead there is no one to chase until one respawns
        if (gos.Count == 0)
        {
            return;
        }

        // The list is non-empty here, so FindClosest returns an object.
        nearestPlayer = FindClosest(gos).GetComponent<PlayerController>();

        target = nearestPlayer.gameObject;

        // chase the player
        if (curAggression < .9f)
        {
            // Below 0.9 aggression the enemy wanders; at 0.9 or above it heads straight for the
            // nearest player.
            PathToRandomPointInRadius();
        }
        else
        {
            PathToPlayers();
        }
    }


    void PathToPlayers()
    {
        navAgent.destination = nearestPlayer.transform.position;
    }

    void PathToRandomPointInRadius()
    {
        // Each axis samples Perlin noise along the diagonal, with time shifted by minus and plus
        // seed, then subtracts 0.5, so each component lies roughly in -0.5..0.5.
        Vector2 noise = new Vector2(Mathf.PerlinNoise((Time.time - seed) * wanderErraticness, (Time.time - seed) * wanderErraticness) - .5f, Mathf.PerlinNoise((Time.time + seed) * wanderErraticness, (Time.time + seed) * wanderErraticness) - .5f);

        Vector3 bias = (PlayersMiddlePoint() - transform.position);
        // Clamp01 gives 0 inside the bias distance and full strength once the enemy is 1 unit or
        // more beyond it.
        float distance = Mathf.Clamp01(bias.magnitude - centerMapBiasDistance);
        bias.Normalize();

        bias *= distance * centerMapBiasStrength;

        // Multiplying by 50 puts the noise part of the target up to about 25 units away on each
        // axis; height stays at the enemy's own.
        Vector3 pathPoint = transform.position + (new Vector3(noise.x + bias.x, 0, noise.y + bias.z)) * 50;

        navAgent.destination = pathPoint;
    }

    /// <summary>
    /// Averages the positions of every entry in GameManager.players, whether alive or not.
    /// </summary>
    Vector3 PlayersMiddlePoint()
    {
        Vector3 middle = Vector3.zero;

        for (int i = 0; i < GameManager.instance.players.Count; i++)
        {
            middle += GameManager.instance.players[i].transform.position;
        }

        return middle / GameManager.instance.players.Count;
    }

    /// <summary>
    /// Linear scan for the nearest object; ties keep the earlier one, and an empty list returns
    /// null.
    /// </summary>
    GameObject FindClosest(List<GameObject> gameObjects)
    {
        // sort by dist
        float distance = Mathf.Infinity;
        GameObject closest = null;
        foreach (GameObject go in gameObjects)
        {
            float curDistance = Vector3.Distance(transform.position, go.transform.position);
            if (curDistance < distance)
            {
                distance = curDistance;
                closest = go;
            }
        }

        return closest;
    }

    void Die()
    {
        isDead = true;

        //go limp for client
        navAgent.enabled = false;

        // ragdoll for just this
        foreach (Collider item in GetComponentsInChildren<Collider>())
        {
            // make players glide off
            item.gameObject.layer = 2;
        }

        if (rb != null)
        {
            GameObject.Destroy(GetComponent<Unity.Netcode.Components.NetworkRigidbody>());
            GameObject.Destroy(rb);
        }

        //fall over
        rc.ActivateRagdoll();

        // Only the server drops loot and schedules destruction after despawnDelay, so loot drops
        // once.
        if (IsServer)
        {
            GameManager.instance.lootManager.HandleDrop(transform.position);
            Destroy(gameObject, despawnDelay);

            
        }
    }

    /// <summary>
    /// RequireOwnership = false lets any client report damage.
    /// </summary>
    [Unity.Netcode.ServerRpc(RequireOwnership = false)]
    void TakeDamageServerRPC(float damage, ulong originID)
    {
        if (!NetworkManager.IsListening) { return; }

        if (IsServer || IsHost)
        {
            // Damage after death is ignored, so the gold reward is paid once.
            if (health.Value <= 0) return;

            health.Value -= damage;
            // Set on the local Animator directly, not through the NetworkAnimator.
            anim.SetTrigger("GetHit");

            if (health.Value <= 0)
            {
                // give it to the player who has just killed us
                GameManager.instance.SpawnSoundTargetedClientRPC("gold", Vector3.zero, originID);
                GameManager.instance.SpawnEffectTargetedClientRPC("gold", rc.head.position, originID);
                // Id 0 shares the gold through ShareGold; any other id is cast to int and passed
                // to AddGold.
                if(originID == 0) // gold to host
                {
                    GameManager.instance.ShareGold(goldReward);
                }
                else
                {
                    GameManager.instance.AddGold((int)originID, goldReward);
                }
            }
        }
    }

    public NetworkVariable<float> health { get; set; }

    public void TakeDamage(float damage, ulong originID, bool isPvp)
    {
        TakeDamageServerRPC(damage, originID);
    }

    /// <summary>
    /// Swaps the agent for physics and pushes along normalized (up + 2×forward), about 26.6 degrees
    /// above forward, with force 500.
    /// </summary>
    void Leap()
    {
        navAgent.enabled = false;
        rb.isKinematic = false;
        rb.useGravity = true;

        rb.velocity = Vector3.zero;

        rb.AddForce((Vector3.up + transform.forward * 2).normalized * 500);
    }

    /// <summary>
    /// Undoes Leap: stops the body, returns it to kinematic, re-enables the agent and signals the
    /// animator.
    /// </summary>
    void Land()
    {
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
        rb.useGravity = false;

        navAgent.enabled = true;

        anim.SetTrigger("Grounded");
    }

    public void Footstep()
    {
        // Calls closer together than 0.05 s are dropped, so overlapping triggers play one
        // footstep.
        if(timeSinceLastFootstep < 0.05f)
        {
            return;
        }

        timeSinceLastFootstep = 0;
        GameManager.instance.PlaySound(footstepSoundID, transform.position, false, 0f);
    }
}
