using UnityEngine;
using UnityEngine.UI;

// One armory item: its kind, its id within that kind and the label that shows its price.
[System.Serializable]
public class ArmoryItem
{
    public ArmoryManager.ItemType itemType;
    public int itemId;
    public Text priceText;
}

// The armory panel's item logic. Items are unlocked under their prefix + item id in PlayerPrefs;
// playerKey holds the selected player model (6 by default, the start model).
public class ArmoryManager : MonoBehaviour
{
    public enum ItemType { Weapon, Explosive, Energy, PlayerModel, SuppotDrone, Perk, Melee, Material }

    public delegate void SelectWeaponAction(int weaponNum);
    public static event SelectWeaponAction OnSelectWeaponEvent;

    public static string plUnl = "plUnl";
    public static string drUnl = "drUnl";
    public static string wpUnl = "wpUnl";
    public static string mwUnl = "mwUnl";
    public static string mtUnl = "mtUnl";
    public static string peUnl = "peUnl";
    public static string playerKey = "playerKey";

    public bool initialized;
    public ArmoryItem[] items;

    int selectedWeapon;
    bool pricesShown;

    // Once the armory screen has initialized the manager, each item's label shows its price, or the
    // localised "owned" text when the item is unlocked.
    void Update()
    {
        if (initialized && !pricesShown)
        {
            ShowPrices();
        }
    }

    void ShowPrices()
    {
        pricesShown = true;
        if (items == null)
        {
            return;
        }
        foreach (ArmoryItem item in items)
        {
            if (item.priceText == null)
            {
                continue;
            }
            item.priceText.text = PlayerPrefs.GetInt(UnlockKey(item.itemType) + item.itemId, 0) == 1
                ? LocalisationManager.Translate("OwnedText")
                : PriceChecker.CheckPrice(item.itemType, item.itemId, 0).ToString();
        }
    }

    static string UnlockKey(ItemType type)
    {
        switch (type)
        {
            case ItemType.PlayerModel:
                return plUnl;
            case ItemType.SuppotDrone:
                return drUnl;
            case ItemType.Melee:
                return mwUnl;
            case ItemType.Material:
                return mtUnl;
            case ItemType.Perk:
                return peUnl;
            default:
                return wpUnl;
        }
    }

    // A click on items[itemNum]: an owned player model is chosen and an owned weapon shown on the demo; an item
    // not owned is bought for its price in crystals, or the get-crystals screen opens when they are too few.
    public void ClickItem(int itemNum)
    {
        ArmoryItem item = items[itemNum];
        string key = UnlockKey(item.itemType) + item.itemId;
        if (PlayerPrefs.GetInt(key, 0) == 1)
        {
            if (item.itemType == ItemType.PlayerModel)
            {
                ButtonsListener.PlayerModelChange(item.itemId);
            }
            else if (item.itemType == ItemType.Weapon || item.itemType == ItemType.Explosive || item.itemType == ItemType.Energy)
            {
                SelectWeapon(item.itemId);
            }
            return;
        }

        int price = PriceChecker.CheckPrice(item.itemType, item.itemId, 0);
        if (CrystalsManager.CrystalsCount < price)
        {
            ObjectFinder.GetMenuManager().ShowGetCrystalsScreen();
            return;
        }
        CrystalsManager.changeCrystalsCount(-price);
        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();
        ReselectItem();
    }

    // Shows a weapon on the demo model: bots subscribed to OnSelectWeaponEvent switch to it.
    public void SelectWeapon(int weaponNum)
    {
        selectedWeapon = weaponNum;
        if (OnSelectWeaponEvent != null)
        {
            OnSelectWeaponEvent(weaponNum);
        }
    }

    // Shows the prices again and selects the current item again after a purchase changed what is available.
    public void ReselectItem()
    {
        ShowPrices();
        SelectWeapon(selectedWeapon);
    }
}
