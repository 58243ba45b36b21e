/*
 * A Pickup whose interaction buys the item through the shop, despawning it only if the purchase
 * succeeds.
 */
using Steamworks;
using UnityEngine;

public class PurchaseableWorldItem : Pickup, IInteractable
{
    public new void OnInteract()
    {
        if (GameManager.instance.shopManager.BuyItem(item))
        {
            DestroyItemServerRPC();
        }
    }
}
