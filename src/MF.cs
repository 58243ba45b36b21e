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
        Collider[] gameObjects = Physics.OverlapSphere(pos, radius);

        List<IHealth> playerControllers = new List<IHealth>();
        for (int i = 0; i < gameObjects.Length; i++)
        {
            IHealth healthScript = gameObjects[i].transform.root.GetComponent<IHealth>();
            if (healthScript != null)
            {
                PlayerController pc = gameObjects[i].transform.root.GetComponent<PlayerController>();
                if (targetPlayers == TargetType.Player && pc == null)
                {
                    continue;
                }
                if (targetPlayers == TargetType.Enemy && pc != null)
                {
                    continue;
                }
                if(!playerControllers.Contains(healthScript))
                playerControllers.Add(healthScript);
            }
        }

        return playerControllers;
    }

    public static Transform FindChildWithTag(Transform parent, string tag)
    {
        foreach (Transform child in parent)
        {
            if (child.CompareTag(tag))
                return child;

            Transform result = FindChildWithTag(child, tag);
            if (result != null)
                return result;
        }
        return null;
    }
}
