/*
 * Plays named sound effects by spawning a temporary object carrying an AudioSource. Each sound
 * looks up its SFXParameters by name, picks one of its clips at random, and scales the volume.
 * Some sounds also raise the aggression of nearby enemies. AgroZombies finds enemies on
 * GameManager's enemy layer within agroScanRadius and gives each enemy root aggression that falls
 * off linearly with distance.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using Unity.Netcode;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    [System.Serializable]
    public class SFXParameters
    {
        public string sfxName;
        public AudioClip[] clip;
        public float volume = 1;
        public float reverb = 1;
        public bool agroZombies;
    }

    public float agroScanRadius = 20f;
    public float agroStrengthMultiplier = 1;

    public List<SFXParameters> soundEffects;
    public GameObject soundPrefab;
    void Start()
    {

    }

    void Update()
    {

    }

    public void PlaySound(string soundID, Vector3 pos,float delay)
    {
        GameObject tempgo = Object.Instantiate(soundPrefab,pos,quaternion.identity);
        AudioSource tempAudioSource = tempgo.GetComponent<AudioSource>();

        // First throws if no entry has this name. With duplicate names, the earliest entry in the
        // list is used.
        SFXParameters tempSFX = soundEffects.Where(x=>x.sfxName == soundID).First();

        tempAudioSource.clip = tempSFX.clip[Random.Range(0,tempSFX.clip.Length)];
        // The reverb value is written to spatialBlend, where 0 plays the sound as 2D and 1 plays
        // it fully positioned in 3D.
        tempAudioSource.spatialBlend = tempSFX.reverb;
        // Multiplies the prefab's own AudioSource volume rather than replacing it.
        tempAudioSource.volume *= tempSFX.volume;

        if(tempSFX.agroZombies)
        {
            AgroZombies(pos,1);
        }

        if(delay == 0)
        {
            tempAudioSource.Play();
        }
        else
        {
            tempAudioSource.PlayDelayed(delay);
        }

        // The object lives for the delay plus the clip length plus 0.1 s. A 0.5 s delay with a 2 s
        // clip gives 2.6 s.
        GameObject.Destroy(tempgo,delay + tempAudioSource.clip.length + 0.1f);
    }

    public void AgroZombies(Vector3 pos, float volume)
    {
        Collider[] zombies = Physics.OverlapSphere(pos,agroScanRadius,GameManager.instance.targetEnemiesLayerMask);

        List<Transform> agroedZombies = new List<Transform>();

        for (int i = 0; i < zombies.Length; i++)
        {
            // Several colliders can share a root, so roots are tracked so each enemy is aggroed
            // once. The stored transform is the root because the component is fetched from the
            // root.
            if (!agroedZombies.Contains(zombies[i].transform.root))
            {
                EnemyController ec = zombies[i].transform.root.GetComponent<EnemyController>();
                if (ec != null)
                {
                    agroedZombies.Add(ec.transform);
                    // Aggression is (1 - distance / radius) × multiplier. With a radius of 20 and
                    // a distance of 5, this gives 0.75 × agroStrengthMultiplier.
                    ec.AddAggression((1 - Vector3.Distance(ec.transform.position, pos) / agroScanRadius) * agroStrengthMultiplier);
                }
            }
        }
    }
    

    
}
