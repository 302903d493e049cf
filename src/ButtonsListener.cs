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
}
