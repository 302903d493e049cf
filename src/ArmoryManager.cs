using UnityEngine;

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

    int selectedWeapon;

    // Shows a weapon on the demo model: bots subscribed to OnSelectWeaponEvent switch to it.
    public void SelectWeapon(int weaponNum)
    {
        selectedWeapon = weaponNum;
        if (OnSelectWeaponEvent != null)
        {
            OnSelectWeaponEvent(weaponNum);
        }
    }

    // Selects the current item again after a purchase changed what is available.
    public void ReselectItem()
    {
        SelectWeapon(selectedWeapon);
    }
}
