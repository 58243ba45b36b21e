using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BaseItemSO : ScriptableObject
{
    public string itemName;
    public float value;
    public ItemType itemType;

    /// <summary>
    /// Items with this false get no listing when ShopManager builds the shop.
    /// </summary>
    public bool purchaseable = true;

    /// <summary>
    /// Pickup casts Weapon items to WeaponScriptableObject, so Weapon should only be set on that
    /// subclass.
    /// </summary>
    public enum ItemType
    {
        Weapon,
        UtilityItem,
        Deployable
    }
}

public class ShopDisplay : MonoBehaviour
{
    public class ShopListing
    {
        public BaseItemSO item;
        public Transform position;
    }
    public List<ShopListing> avaliableItems;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
