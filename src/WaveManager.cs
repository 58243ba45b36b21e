/*
 * Builds each wave's enemy list from one template and starts it on every spawner. A fresh list is
 * generated for each spawner, so random variation differs between spawners. For each template
 * entry that is not muted, GenerateWave scales the count by how many waves have passed since the
 * entry's start wave, then adds random jitter. Spawn delays shrink as the wave number nears the
 * victory wave.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class WaveManager : MonoBehaviour
{

    [System.Serializable]
    public class WaveContents
    {
        public List<EnemyUnit> enemies;
    }

    [System.Serializable]
    public class EnemyUnit
    {
        public GameObject enemyPrefab;
        public int unitCount;
    }

    [System.Serializable]
    public class WaveTemplate
    {
        public List<EnemyTemplate> enemies;
    }

    [System.Serializable]
    public class EnemyTemplate
    {
        public float jitter = 0.1f;
        public GameObject enemyPrefab;
        public float multiplier;
        public int startWave;
        public bool mute;
    }

    public WaveTemplate waveTemplate;

    public EnemySpawner[] enemySpawners;

    public void SpawnWave(int curWaveNumber)
    {
        for (int i = 0; i < enemySpawners.Length; i++)
        {
            WaveContents genWave = GenerateWave(curWaveNumber);

            enemySpawners[i].SpawnWave(genWave);

            // The factor is 1.1 - wave / victoryWave, cast to float so it is not integer division.
            // Wave 5 of 10 gives 0.6 of the base delay, and wave 10 gives 0.1.
            enemySpawners[i].curSpawnDelay = enemySpawners[i].spawnDelay * (1.1f - (float)curWaveNumber / GameManager.instance.victoryWave);
        }
    }

    public WaveContents GenerateWave(int curWave)
    {
        WaveContents waveContents = new WaveContents();
        waveContents.enemies = new List<EnemyUnit>();

        for (int i = 0; i < waveTemplate.enemies.Count; i++)
        {
            if (!waveTemplate.enemies[i].mute)
            {
                EnemyUnit enemyUnit = new EnemyUnit();

                enemyUnit.enemyPrefab = waveTemplate.enemies[i].enemyPrefab;
                // The count is round(max(wave - startWave, 0) × multiplier). Wave 7 with startWave
                // 3 and multiplier 1.5 gives 6. Earlier waves get 0 but the entry is still added.
                enemyUnit.unitCount = Mathf.RoundToInt(Mathf.Max(curWave - waveTemplate.enemies[i].startWave, 0) * waveTemplate.enemies[i].multiplier);
                // (Random.value - 0.5) × 2 lies in [-1, 1]. With a count of 6 and jitter 0.1, the
                // change lies in [-0.6, 0.6], which the int cast truncates to 0. Small counts
                // therefore keep their value.
                enemyUnit.unitCount += (int)(enemyUnit.unitCount * (Random.value - 0.5f) * 2 * waveTemplate.enemies[i].jitter);
                waveContents.enemies.Add(enemyUnit);
            }
        }
        return waveContents;
    }
}
