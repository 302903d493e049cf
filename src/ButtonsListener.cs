using UnityEngine;

// Relays HUD button presses to whoever listens (PlayerController) and to the spawned vehicle, the drones and
// the chat; PlayerSpawner subscribes to PlayerModelChangeEvent.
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

    static PlayerController Player
    {
        get { return PlayerSpawner.myActivePlayer != null ? PlayerSpawner.myActivePlayer.GetComponent<PlayerController>() : null; }
    }

    public void WeaponChange(int slot)
    {
        if (Player != null)
        {
            Player.WeaponChange((WeaponManager.WeaponType)slot);
        }
    }

    public void SpecialFire(int ability)
    {
        if (Player != null)
        {
            Player.WeaponSpecialFire(ability);
        }
    }

    public void SwitchDroneMode()
    {
        DroneModeControl.SwitchDroneModeRemote();
    }

    public void Chat(int messageType)
    {
        ObjectFinder.GetPlayerSpawner().SendChatRPC(messageType);
    }
}
