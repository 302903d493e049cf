/*
 * In LateUpdate, after other updates have turned the object, keeps only the yaw of its rotation,
 * and hides a child Canvas when the parent agent is not locally controlled. The component disables
 * itself on enable when stabilizeRotation is off.
 */
using UnityEngine;

public class RotationStabilisator : MonoBehaviour {

    public bool stabilizeRotation;
    private Transform myTransform;
    public NetworkAgent shooter;

    // Use this for initialization
    void Start()
    {
        myTransform = transform;
    }

    void OnEnable()
    {
        shooter = GetComponentInParent<NetworkAgent>();
        if (shooter != null)
        {
            if (!shooter.LocalControl)
            {
                var canvas = transform.GetComponentInChildren<Canvas>();
                if (canvas != null)
                {
                    canvas.enabled = false;
                }
            }
        }
        if (!stabilizeRotation)
        {
            enabled = false;
        }
    }

    // Update is called once per frame
    void LateUpdate ()
    {
        myTransform.rotation = Quaternion.Euler(0, myTransform.rotation.eulerAngles.y, 0);
    }
}
