/*
 * Serves item prices from tables held as semicolon-separated string literals, which are split into
 * arrays on first use. CheckPrice picks a table by item type and returns the entry at the item id.
 * It never reads the price it is given.
 */
using UnityEngine;

public class PriceChecker : MonoBehaviour {
    //check prices here
    private static string pricesWeapons = "0;3;5;10;10;15;20;25;35;50;35;30;30;0;0;0;0;0;0;0;0;5;10;15;15;7;20;30;25;50;0;5;15;10;25;15;30;20;50;7;20";
    private static string pricesPlayerModel = "0;5;10;10;7;15;15;20;7;15;20;25";
    private static string pricesSuppotDrone = "0;5;5;5;10;10;15;20;20;15;25;25;25;15;15;10";
    private static string pricesMaterial = "0;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;10;25;25;25;25;25;50;50;50;50;50;50;50;50;50;50;50";
    private static string pricesPerk = "0;5;10;15;20;25;30;35";
    private static string pricesMelee = "0;10;20;35;25;25;30;30;50;50";

    private static string[] pricesWeaponsArr;
    private static string[] pricesWeaponsMeleeArr;
    private static string[] pricesPlayerModelArr;
    private static string[] pricesSuppotDroneArr;
    private static string[] pricesMaterialArr;
    private static string[] pricesPerkArr;

    private static bool initialized = false;

    /// <summary>
    /// Splits each table once. Entry n of an array is the price of item id n; for example,
    /// pricesPerk gives perk 3 a price of 15.
    /// </summary>
    private static void Initialize () {
        char separator = ';';
        pricesWeaponsArr = pricesWeapons.Split(separator);
        pricesWeaponsMeleeArr = pricesMelee.Split(separator);
        pricesPlayerModelArr = pricesPlayerModel.Split(separator);
        pricesSuppotDroneArr = pricesSuppotDrone.Split(separator);
        pricesMaterialArr = pricesMaterial.Split(separator);
        pricesPerkArr = pricesPerk.Split(separator);
        initialized = true;
    }

    /// <summary>
    /// itemId must fall inside the chosen table, for example 0 to 7 for perks or 0 to 9 for melee,
    /// or the array index throws. Every type not tested explicitly falls through to the material
    /// table, not just materials.
    /// </summary>
    public static int CheckPrice (ArmoryManager.ItemType itemType, int itemId, int price) { //returns client price
        if (!initialized) {
            Initialize();
        }
        //check weapons
        if (itemType == ArmoryManager.ItemType.Weapon || itemType == ArmoryManager.ItemType.Explosive || itemType == ArmoryManager.ItemType.Energy) {
            // Weapon, Explosive and Energy all index the one weapon table, so their ids share a
            // single numbering.
            return int.Parse(pricesWeaponsArr[itemId]);
        } else if (itemType == ArmoryManager.ItemType.PlayerModel) {//check models
            return int.Parse(pricesPlayerModelArr[itemId]);
        } else if (itemType == ArmoryManager.ItemType.SuppotDrone) {//check support drone
            return int.Parse(pricesSuppotDroneArr[itemId]);
        } else if (itemType == ArmoryManager.ItemType.Perk) {//check perk
            return int.Parse(pricesPerkArr[itemId]);
        } else if (itemType == ArmoryManager.ItemType.Melee) {//check melee
            return int.Parse(pricesWeaponsMeleeArr[itemId]);
        } else { //check material
            return int.Parse(pricesMaterialArr[itemId]);
        }
    }
}
