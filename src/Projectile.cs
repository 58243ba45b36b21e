/*
 * Runs a network projectile that, on the server only, explodes when it enters a trigger or when
 * the transform it follows is gone. Init sets the owner, the target filter and the damage, then
 * launches the rigidbody. While tracking, Update pins the projectile to its target's position and
 * trigger contacts are ignored. Detonate damages each IHealth that MF.DamageCast finds within the
 * radius, spawns the effect and destroys the object.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class Projectile : NetworkBehaviour
{
    public float explosionRadius = 3f;
    public float damage = 10f;
    public string vfxID = "explosion";
    private ulong originID;
    [HideInInspector]
    public bool isTracking;
    private Transform trackTransform;
    private bool hasDetonated;

    private MF.TargetType targetPlayers = MF.TargetType.Both;

    private Rigidbody rb;
    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void Update()
    {
        if (isTracking && IsServer)
        {
            // A destroyed target compares equal to null in Unity, so the projectile explodes where
            // it last was instead of staying in place.
            if (trackTransform == null)
            {
                Detonate();
                return;
            }

            transform.position = trackTransform.position;
        }
    }

    public void SetTracking(Transform target)
    {
        isTracking = true;
        trackTransform = target;
    }

    public void ReleaseTracking()
    {
        isTracking = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Without the tracking check, a projectile attached to something would explode on the
        // first collider it touches.
        if (IsServer && !isTracking)
        {
            Detonate();
        }
    }

    void Detonate()
    {
        // Destroy waits for the end of the frame; a second contact in the same step must not explode again
        if (hasDetonated)
        {
            return;
        }
        hasDetonated = true;

        List<IHealth> hitTargets = MF.DamageCast(transform.position, explosionRadius, targetPlayers);
        for (int i = 0; i < hitTargets.Count; i++)
        {
            hitTargets[i].TakeDamage(damage, originID, false);
            // The sound call gets 0.1 times the target's index, so the third target (i = 2) gets
            // 0.2.
            if (targetPlayers != MF.TargetType.Player)
            {
                GameManager.instance.SpawnSoundTargetedClientRPC("hit", transform.position, originID, 0.1f * i);
            } 
        }
        GameManager.instance.SpawnEffect(vfxID, transform.position, true);
        Destroy(gameObject);
    }

    public void Init(Vector3 dir, float speed, float damage, ulong _originID = 0, MF.TargetType targetType = MF.TargetType.Both)
    {
        originID = _originID;
        targetPlayers = targetType;
        // Init can run before Start, for example right after Instantiate, so the rigidbody is
        // fetched here if it is still missing.
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }

        rb.isKinematic = false;
        // VelocityChange ignores mass, and normalizing makes the added speed equal `speed`
        // whatever the length of dir.
        rb.AddForce(dir.normalized * speed, ForceMode.VelocityChange);
        this.damage = damage;
    }
}
