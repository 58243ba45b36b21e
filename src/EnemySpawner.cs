/*
 * Spawns networked enemies around this point. SpawnWave expands a wave into one prefab entry per
 * unit, then a coroutine spawns entries in random order without replacement. Each spawn waits a
 * random time of up to curSpawnDelay.
 */
using UnityEngine;
using Unity.Netcode;
using System.Collections;
using System.Collections.Generic;

public class EnemySpawner : MonoBehaviour
{
    public float spawnRadius = 4f;

    [HideInInspector]
    public float curSpawnDelay = 0;
    public float spawnDelay = 3;

    void Start()
    {
        curSpawnDelay = spawnDelay;
    }

    void Update()
    {
        
    }

    public void Spawn(GameObject objToSpawn)
    {
        // random offset around origin
        Vector2 pos = Random.insideUnitCircle;

        // Offset lies within spawnRadius on the horizontal plane.
        Vector3 spawnPos = new Vector3(pos.x, 0, pos.y) * spawnRadius;

        GameObject go = GameObject.Instantiate(objToSpawn, transform.position + spawnPos, Unity.Mathematics.quaternion.identity);

        RaycastHit hit;
        // Casts down from the offset point at spawner height, up to 1000 units; with no hit, the
        // enemy stays at spawner height.
        if(Physics.Raycast(transform.position + spawnPos, Vector3.down, out hit, 1000))
        {
            // make location correct
            go.transform.position = hit.point;
        }

        // Spawn(false) passes destroyWithScene as false.
        go.GetComponent<NetworkObject>().Spawn(false);
    }


    public void SpawnWave(WaveManager.WaveContents wave)
    {
        StartCoroutine(SpawnWaveDelayed(wave));
    }

    IEnumerator SpawnWaveDelayed(WaveManager.WaveContents wave)
    {
        List<GameObject> enemiesToSpawn = new List<GameObject>();

        for (int i = 0; i < wave.enemies.Count; i++)
        {
            for (int j = 0; j < wave.enemies[i].unitCount; j++)
            {
                enemiesToSpawn.Add(wave.enemies[i].enemyPrefab);
            }
        }

        while(enemiesToSpawn.Count > 0)
        {
            int index = Random.Range(0, enemiesToSpawn.Count);
            Spawn(enemiesToSpawn[index]);
            enemiesToSpawn.RemoveAt(index);

            // Example: curSpawnDelay 3 waits 0–3 s; a wait also follows the last spawn.
            yield return new WaitForSeconds(Random.value * curSpawnDelay);
        }
    }

}
