/*
 * Serializable shop entry that pairs a display name and a numeric value with one of three item
 * categories.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


[System.Serializable]
public class ShopItemSO
{
    public string ItemName;
    public float Value;
    public ItemType itemType;

    public ShopItemSO(string itemName, float value, ItemType itemType)
    {
        ItemName = itemName;
        Value = value;
        this.itemType = itemType;
    }

    public enum ItemType
    {
        Weapon,
        UtilityItem,
        Deployable,
    }
}
