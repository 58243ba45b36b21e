/*
 * Shop row for one item: shows its name and price, marks it unaffordable for the local player, and
 * forwards purchase clicks to the shop manager.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class ShopListingUI : MonoBehaviour
{
    public TextMeshProUGUI weaponName;
    public TextMeshProUGUI price;
    public Image noBuyIndicator;


    public BaseItemSO item;
    void Start()
    {

        // Init can also be called again later to refresh the affordability marker after gold
        // changes.
        Init();
    }

    void Update()
    {
        
    }

    public void Init()
    {
        weaponName.text = item.itemName;
        price.text = "$" + item.value;
        // The marker shows only when the price exceeds the local player's gold. A price of 500
        // with 300 gold shows it, while 300 with 300 gold hides it.
        noBuyIndicator.enabled = item.value > GameManager.instance.FetchLocalPlayerMatchInfo().gold;
    }

    public void Buy()
    {
        Debug.Log("TRIED TO BUY");
        GameManager.instance.shopManager.BuyItem(item);
    }

}
