/*
 * Static helpers used by gameplay code. DamageCast gathers the distinct health components of every
 * object whose colliders touch a sphere, filtered by whether that object's root carries a
 * PlayerController. FindChildWithTag searches a transform's descendants recursively for the first
 * one with a given tag.
 */
using System.Collections.Generic;
using UnityEngine;

public class MF
{
    public enum TargetType
    {
        Enemy,
        Player,
        Both
    }

    public static List<IHealth> DamageCast(Vector3 pos,float radius, TargetType targetPlayers = TargetType.Player)
    {
        Collider[] colliders = Physics.OverlapSphere(pos, radius);

        List<IHealth> targets = new List<IHealth>();
        for (int i = 0; i < colliders.Length; i++)
        {
            // Components are read from the collider's root transform, so the many colliders of one
            // character all resolve to the same IHealth. The Contains check below keeps it in the
            // list only once.
            IHealth healthScript = colliders[i].transform.root.GetComponent<IHealth>();
            if (healthScript != null)
            {
                PlayerController pc = colliders[i].transform.root.GetComponent<PlayerController>();
                // With TargetType.Both, neither filter applies and players and non-players are
                // both returned.
                if (targetPlayers == TargetType.Player && pc == null)
                {
                    continue;
                }
                if (targetPlayers == TargetType.Enemy && pc != null)
                {
                    continue;
                }
                if(!targets.Contains(healthScript))
                targets.Add(healthScript);
            }
        }

        return targets;
    }

    public static Transform FindChildWithTag(Transform parent, string tag)
    {
        foreach (Transform child in parent)
        {
            if (child.CompareTag(tag))
                return child;

            // The search is depth-first, so a child's whole subtree is searched before its next
            // sibling. The first match in that order wins, and null is returned when nothing
            // matches.
            Transform result = FindChildWithTag(child, tag);
            if (result != null)
                return result;
        }
        return null;
    }
}
