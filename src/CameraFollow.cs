using UnityEngine;

// Follows the spawned player smoothly from its camera point for the control mode (the twin-stick point, or in
// third-person mode the point under the look pivot that PlayerController turns), looks at it, and shakes when a
// bullet asks for it. A target without camera points is followed from a fixed offset.
public class CameraFollow : MonoBehaviour
{
    public Vector3 offset = new Vector3(0, 8, -14);
    public float smoothSpeed = 5f;
    public float shakeTime = 0.3f;
    public float shakeAmount = 0.1f;

    private Transform target;
    private Transform twinStickPoint;
    private Transform thirdPersonPoint;
    private Vector3 followPosition;
    private float shakeEndTime;
    private float shakePower;

    void OnEnable()
    {
        followPosition = transform.position;
        Bullet.OnCameraShake += Shake;
    }

    void OnDisable()
    {
        Bullet.OnCameraShake -= Shake;
    }

    public void SetTarget(Transform newTarget, int playerId)
    {
        target = newTarget;
        ComponentFinder parts = target != null ? target.GetComponent<ComponentFinder>() : null;
        twinStickPoint = parts != null ? parts.cameraPosTwinStick : null;
        thirdPersonPoint = parts != null && parts.LookControlHorizontal != null && parts.LookControlHorizontal.childCount > 0
            ? parts.LookControlHorizontal.GetChild(0) : null;
        if (target != null)
        {
            followPosition = FollowPoint();
            transform.position = followPosition;
        }
    }

    Vector3 FollowPoint()
    {
        Transform point = SettingsManager.enableThirdPersonMode ? thirdPersonPoint : twinStickPoint;
        return point != null ? point.position : target.position + offset;
    }

    void LateUpdate()
    {
        if (target != null)
        {
            followPosition = Vector3.Lerp(followPosition, FollowPoint(), smoothSpeed * Time.deltaTime);
            transform.rotation = Quaternion.LookRotation(target.position - followPosition);
        }

        Vector3 shake = Vector3.zero;
        if (Time.time < shakeEndTime)
        {
            shake = Random.insideUnitSphere * shakePower * shakeAmount;
        }
        transform.position = followPosition + shake;
    }

    void Shake(float power)
    {
        shakePower = Time.time < shakeEndTime ? Mathf.Max(shakePower, power) : power;
        shakeEndTime = Time.time + shakeTime;
    }
}
