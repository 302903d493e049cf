using UnityEngine;

// The material set the player chose in the armory (set 0 until one is chosen).
public static class MaterialCollectionManager
{
    public static string activeMaterialSetKey = "ActiveMaterialSet";

    public static int GetActiveMaterialSetId()
    {
        return PlayerPrefs.GetInt(activeMaterialSetKey, 0);
    }
}
