/*
 * One inventory slot row in the shop. Init reads the local player's weapon at the slot index,
 * labels the slot 1-based and shows the weapon's name or "Empty". Sell passes the index to the
 * shop manager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeaponSlotUI : MonoBehaviour
{
    public TextMeshProUGUI weaponName;
    public TextMeshProUGUI slotIndexText;
    public Button sellButton;
    int slotIndex;
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void Init(int _slotIndex)
    {
        slotIndex = _slotIndex;

        WeaponScriptableObject curWeapon = GameManager.instance.localPC.weapons[slotIndex];

        // Slot index 0 is labelled "1.".
        slotIndexText.text = (slotIndex + 1).ToString() + ".";

        if(curWeapon != null)
        {
            weaponName.text = curWeapon.itemName;
            // The sell button is shown only while the player has more than one active weapon, so
            // the last one cannot be sold from here.
            sellButton.gameObject.SetActive(GameManager.instance.localPC.ActiveWeaponCount() > 1);
        }
        else
        {
            weaponName.text = "Empty";
            // An empty slot never offers selling.
            sellButton.gameObject.SetActive(false);
        }
    }

    public void Sell()
    {
        GameManager.instance.shopManager.SellItem(slotIndex);
    }
}
