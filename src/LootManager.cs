/*
 * Decides by chance whether a defeated position yields loot and, if so, asks GameManager to spawn
 * one randomly chosen drop prefab there.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

public class LootManager : MonoBehaviour
{
    public List<GameObject> drops;
    public float dropChance = 0.3f;
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void HandleDrop(Vector3 pos)
    {
        // Random.value lies in [0, 1], so a dropChance of 0.3 succeeds about 30% of the time. The
        // integer Random.Range excludes drops.Count, so any list index can be picked.
        if(Random.value < dropChance)
        {
            GameManager.instance.SpawnGameObject(drops[Random.Range(0, drops.Count)],pos + Vector3.up);
        }
    }
}
