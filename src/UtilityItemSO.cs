/*
 * Consumable asset that ConsumeUtility uses: it restores health, adds ammo for each weapon type,
 * and sets the heal cooldown.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewUtilityItem", menuName = "Game Content/Utility Item", order = 1)]
public class UtilityItemSO : BaseItemSO
{
    public float healthGain;
    public float maxHealthGain;
    /// <summary>
    /// Index i adds ammo for WeaponType i.
    /// </summary>
    public int[] ammoGains;
    public float cooldown;
    public bool autoConsume;

    public string ItemName { get; set; }
    public float Value { get; set; }
    /// <summary>
    /// Casts between the shop enum and the base item enum by their numeric values.
    /// </summary>
    public new ShopItemSO.ItemType itemType { get => (ShopItemSO.ItemType)base.itemType; set => base.itemType = (BaseItemSO.ItemType)value; }
}
