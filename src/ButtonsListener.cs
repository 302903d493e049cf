using UnityEngine;

// Relays HUD button presses to whoever listens (PlayerController); PlayerSpawner subscribes to PlayerModelChangeEvent.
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

    // Stores the chosen player model and tells PlayerSpawner to spawn it.
    public static void PlayerModelChange(int modelNum)
    {
        PlayerPrefs.SetInt(ArmoryManager.playerKey, modelNum);
        if (PlayerModelChangeEvent != null)
        {
            PlayerModelChangeEvent(modelNum);
        }
    }
}
