/*
 * Spawns short-lived visual effects. Named effects are looked up in vfxList and removed after 4
 * seconds. Blood impacts are attached to the hit transform, while bullet trails are two-point
 * LineRenderers destroyed after a short lifetime.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Netcode;

public class VFXManager : MonoBehaviour
{
    [System.Serializable]
    public class VFXParameters
    {
        public string vfxName;
        public GameObject effect;
    }

    public GameObject bulletTrailPrefab;
    public GameObject bloodImpactPrefab;

    public List<VFXParameters> vfxList;

    public void SpawnEffect(string vfxId,Vector3 pos)
    {
        // First throws if no entry has this name. With duplicate names, the earliest entry is
        // used.
        Destroy(Instantiate(vfxList.Where(x => x.vfxName == vfxId).First().effect,pos,Quaternion.identity),4f);
    }

    public void SpawnBloodImpact(Vector3 pos,Quaternion rot,Transform parent)
    {
        GameObject bloodImpact = Instantiate(bloodImpactPrefab,pos,rot);
        // Setting transform.parent keeps the spawn's world position and makes the impact move with
        // the struck object. No destroy is scheduled here.
        bloodImpact.transform.parent = parent;
    }
    public void CreateBulletTrail(Vector3 start,Vector3 end,Transform parent,float lifetime = 0.1f)
    {
        GameObject tempTrail = Instantiate(bulletTrailPrefab);
        tempTrail.transform.parent = parent;
        LineRenderer trailLineRenderer = tempTrail.GetComponent<LineRenderer>();
        // The two endpoints are the only positions set, so the prefab's LineRenderer is expected
        // to have two points.
        trailLineRenderer.SetPosition(0,start);
        trailLineRenderer.SetPosition(1,end);
        // The default lifetime of 0.1 s makes the trail a brief flash.
        Destroy(tempTrail,lifetime);
    }
}
