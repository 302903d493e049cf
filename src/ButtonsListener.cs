using UnityEngine;

// Relays HUD and armory button presses to whoever listens (PlayerController, PlayerSpawner).
public class ButtonsListener : MonoBehaviour
{
    public delegate void PlayerWeaponFireAutoAction(bool fire);
    public static event PlayerWeaponFireAutoAction OnPlayerWeaponFireAuto;

    public delegate void PlayerModelChangeAction(int modelNum);
    public static event PlayerModelChangeAction PlayerModelChangeEvent;

    public void PlayerWeaponFireAuto(bool fire)
    {
        if (OnPlayerWeaponFireAuto != null)
        {
            OnPlayerWeaponFireAuto(fire);
        }
    }

    // PlayerSpawner respawns the player with the model stored under ArmoryManager.playerKey.
    public void PlayerModelChange(int modelNum)
    {
        PlayerPrefs.SetInt(ArmoryManager.playerKey, modelNum);
        PlayerPrefs.Save();
        if (PlayerModelChangeEvent != null)
        {
            PlayerModelChangeEvent(modelNum);
        }
    }
}
