/*
 * Asset that sets a cost to turn the input weapon into the output weapon in a given slot.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Upgrade", menuName = "Game Content/Upgrade", order = 1)]
public class UpgradeOption : ScriptableObject
{
    public float upgradeCost;
    public int weaponSlot;
    public WeaponScriptableObject input;
    public WeaponScriptableObject output;
}
