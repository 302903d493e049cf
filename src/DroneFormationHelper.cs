using System.Collections.Generic;
using UnityEngine;

// The slots around a player that its protector drones keep. Each drone keeps the slot it got; the
// slot of a destroyed drone is free again.
public class DroneFormationHelper : MonoBehaviour
{
    public Transform[] formationPositions = new Transform[0];
    public Transform[] healerPositions = new Transform[0];

    private Dictionary<Transform, Transform> takenBy = new Dictionary<Transform, Transform>();

    // Healers take a healer slot first, else a formation slot. Returns null when every slot is taken.
    public Transform getFormationPosition(Transform drone, bool healer)
    {
        List<Transform> slots = new List<Transform>();
        if (healer)
        {
            foreach (Transform slot in healerPositions)
            {
                slots.Add(slot);
            }
        }
        foreach (Transform slot in formationPositions)
        {
            slots.Add(slot);
        }
        Transform free = null;
        Transform owner;
        foreach (Transform slot in slots)
        {
            if (takenBy.TryGetValue(slot, out owner) && owner != null)
            {
                if (owner == drone)
                {
                    return slot;
                }
            }
            else if (free == null)
            {
                free = slot;
            }
        }
        if (free != null)
        {
            takenBy[free] = drone;
        }
        return free;
    }
}
