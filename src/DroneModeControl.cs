using UnityEngine;

// The local player's drone mode: in defence mode protector drones keep formation around him,
// otherwise they hunt on their own.
public static class DroneModeControl
{
    public static bool DefenceMode = true;

    public static void SwitchDroneModeRemote()
    {
        DefenceMode = !DefenceMode;
        // Ai.SetDroneMode itself skips drones that are not the local player's.
        foreach (Ai ai in Object.FindObjectsOfType<Ai>())
        {
            if (ai.isActiveAndEnabled && ai.GetComponent<PlayerController>() == null)
            {
                ai.SetDroneMode(DefenceMode);
            }
        }
    }
}
