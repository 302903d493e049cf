using UnityEngine;

// In the armory the menu camera leaves the demo battle and moves to the armory view point;
// leaving the armory hands it back to CameraFollow.
public class CameraMenu : MonoBehaviour
{
    public Transform armoryCameraPoint;
    public float moveSpeed = 3f;

    private CameraFollow cameraFollow;
    private Quaternion battleRotation;
    private bool armoryMode;

    void Awake()
    {
        cameraFollow = GetComponent<CameraFollow>();
    }

    public void ActivateArmoryCameraMode(bool activate)
    {
        if (activate == armoryMode)
        {
            return;
        }
        armoryMode = activate;

        if (activate)
        {
            battleRotation = transform.rotation;
        }
        else
        {
            transform.rotation = battleRotation;
        }

        if (cameraFollow != null)
        {
            cameraFollow.enabled = !activate;
        }
    }

    void LateUpdate()
    {
        if (!armoryMode || armoryCameraPoint == null)
        {
            return;
        }
        float t = moveSpeed * Time.deltaTime;
        transform.position = Vector3.Lerp(transform.position, armoryCameraPoint.position, t);
        transform.rotation = Quaternion.Slerp(transform.rotation, armoryCameraPoint.rotation, t);
    }
}
