/*
 * An item asset whose one added field is the deployable's template.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewDeployable", menuName = "Game Content/Deployable", order = 1)]
public class DeployableSO : BaseItemSO
{
    public GameObject deployablePrefab;
}
