/*
 * Builds the shop listings and handles weapon upgrades for the local player. Start creates a
 * listing for each purchaseable weapon, utility item and deployable. It then watches match-info
 * changes and, once the game starts, weapon swaps, re-checking each time whether an upgrade is
 * affordable to toggle an indicator. Pressing U applies the first matching affordable upgrade.
 * Buying and selling change gold and refresh all listings and weapon slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// One upgrade path: from startWeapon to endWeapon for cost gold.
    /// </summary>
    [System.Serializable]
    public class UpgradeData
    {
        public WeaponScriptableObject startWeapon;
        public WeaponScriptableObject endWeapon;
        public float cost;
    }

    /// <summary>
    /// Weapon listings are placed under the index given by their weaponType; utility items go under
    /// index 4 and deployables under 5, so at least six entries are needed.
    /// </summary>
    public Transform[] weaponCategoryParents;
    public GameObject shopListingPrefab;

    List<ShopListingUI> shopListingUis = new List<ShopListingUI>();
    public List<WeaponSlotUI> weaponSlotUI;
    public List<UpgradeData> upgrades = new List<UpgradeData>();
    void Start()
    {
        InitShop();
        
        GameManager.instance.playerMatchInfos.OnListChanged += CheckUpgradeDelegate;
        GameManager.instance.gameStarted.AddListener(GameStarted);
    }

    void GameStarted()
    {
        // Subscribes through localPC at game start.
        GameManager.instance.localPC.curGlobalWeaponIndex.OnValueChanged += CheckUpgradeWeaponSwapDelegate;
    }

    void Update()
    {
        
        if(Input.GetKeyDown(KeyCode.U) && GameManager.instance.localPC != null)
        Upgrade(GameManager.instance.localPC.curGlobalWeaponIndex.Value);
    }

    void CheckUpgradeDelegate(Unity.Netcode.NetworkListEvent<GameManager.PlayerMatchInfo> changeEvent)
    {        
        CheckUpgrade();
    }

    void CheckUpgradeWeaponSwapDelegate(int previous, int current)
    {
        CheckUpgrade();
    }

    void CheckUpgrade()
    {
        if(GameManager.instance.localPC == null)
        {
            return;
        }
        WeaponScriptableObject currentWeaponType = GameManager.instance.allWeapons[GameManager.instance.localPC.curGlobalWeaponIndex.Value];

        for (int i = 0; i < upgrades.Count; i++)
        {
            // The first entry that matches the held weapon and is affordable enables the
            // indicator; if none matches, it is disabled.
            if(upgrades[i].startWeapon == currentWeaponType && GameManager.instance.playerMatchInfos[GameManager.instance.GetLocalPlayerMatchInfoIndex()].gold >= upgrades[i].cost)
            {
                GameManager.instance.uiManager.weaponUpgradeAvaliable.enabled = true;
                return;
            }
        }

        GameManager.instance.uiManager.weaponUpgradeAvaliable.enabled = false;
    }

    void Upgrade(int weaponIndex)
    {
        WeaponScriptableObject currentWeaponType = GameManager.instance.allWeapons[weaponIndex];

        for (int i = 0; i < upgrades.Count; i++)
        {
            if(upgrades[i].startWeapon == currentWeaponType && GameManager.instance.playerMatchInfos[GameManager.instance.GetLocalPlayerMatchInfoIndex()].gold >= upgrades[i].cost)
            {
                // Cost is subtracted by passing a negative amount to AddGold, then the weapon is
                // swapped and the indicator refreshed.
                GameManager.instance.AddGold(GameManager.instance.GetLocalPlayerMatchInfoIndex(),-upgrades[i].cost);
                GameManager.instance.localPC.pwc.SwapOutWeapon(currentWeaponType,upgrades[i].endWeapon);
                CheckUpgrade(); 
                return;
            }
        }

        // No affordable upgrade for the held weapon plays the cancel sound.
        GameManager.instance.PlaySound("cancel",Vector3.zero,false,0);
    }

    void InitShop()
    {
        for (int i = 0; i < GameManager.instance.allWeapons.Count; i++)
        {
            BaseItemSO tempItem = GameManager.instance.allWeapons[i];
            if (tempItem.purchaseable == false)
                continue;
            ShopListingUI tempShopListing = Instantiate(shopListingPrefab,weaponCategoryParents[(int)GameManager.instance.allWeapons[i].weaponType]).GetComponent<ShopListingUI>();
            tempShopListing.item = tempItem;
            shopListingUis.Add(tempShopListing);
        }

        for (int i = 0; i < GameManager.instance.allUtilityItems.Count; i++)
        {
            BaseItemSO tempItem = GameManager.instance.allUtilityItems[i];
            if (tempItem.purchaseable == false)
                continue;
            ShopListingUI tempShopListing = Instantiate(shopListingPrefab,weaponCategoryParents[4]).GetComponent<ShopListingUI>();
            tempShopListing.item = tempItem;
            shopListingUis.Add(tempShopListing);
        }

        for (int i = 0; i < GameManager.instance.allDeployables.Count; i++)
        {
            BaseItemSO tempItem = GameManager.instance.allDeployables[i];
            if (tempItem.purchaseable == false)
                continue;
            ShopListingUI tempShopListing = Instantiate(shopListingPrefab,weaponCategoryParents[5]).GetComponent<ShopListingUI>();
            tempShopListing.item = tempItem;
            shopListingUis.Add(tempShopListing);
        }

    }

    public void UpdateShop()
    {
        foreach (var item in shopListingUis)
        {
            item.Init();
        }

        for (int i = 0; i < weaponSlotUI.Count; i++)
        {
            weaponSlotUI[i].Init(i);
        }
    }

    public bool BuyItem(BaseItemSO item)
    {
        int localPlayerMatchInfoIndex = GameManager.instance.GetLocalPlayerMatchInfoIndex();
        // Gold is checked first; if GiveItemLocal then refuses the item, nothing is charged.
        if (item.value > GameManager.instance.playerMatchInfos[localPlayerMatchInfoIndex].gold)
        {
            GameManager.instance.PlaySound("cancel",Vector3.zero,false,0);
            Debug.Log("Not enough gold to buy!");
            return false;
        }

        if (GameManager.instance.GiveItemLocal(item))
        {
            GameManager.instance.AddGoldServerRPC(localPlayerMatchInfoIndex, -item.value);
            UpdateShop();

            return true;
        }
        else
        {
            return false;
        }
    }

    public void SellItem(int itemSlotIndex)
    {
        // Refunds the weapon's full value, clears the slot, then re-equips the current slot index
        // and refreshes the UI.
        GameManager.instance.AddGoldServerRPC(GameManager.instance.GetLocalPlayerMatchInfoIndex(), GameManager.instance.localPC.weapons[itemSlotIndex].value);
        GameManager.instance.localPC.weapons[itemSlotIndex] = null;

        GameManager.instance.localPC.pwc.ChangeWeapon(GameManager.instance.localPC.pwc.curWeaponIndex);
        UpdateShop();
    }
}
