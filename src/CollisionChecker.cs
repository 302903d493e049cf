using UnityEngine;

// A trigger at the muzzle: while it touches a wall the vehicle does not fire (and cannot use the
// Time ability), so shots never start inside a wall.
public class CollisionChecker : MonoBehaviour
{
    public int wallLayerMask = 256;

    private int contacts;

    public bool IsInContact
    {
        get { return contacts > 0; }
    }

    void OnTriggerEnter(Collider other)
    {
        if (((1 << other.gameObject.layer) & wallLayerMask) != 0)
        {
            contacts++;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (((1 << other.gameObject.layer) & wallLayerMask) != 0 && contacts > 0)
        {
            contacts--;
        }
    }

    void OnDisable()
    {
        contacts = 0;
    }
}
