using UnityEngine;

// Follows the spawned player from a fixed offset, smoothly, and shakes when a bullet asks for it.
public class CameraFollow : MonoBehaviour
{
    public Vector3 offset = new Vector3(0, 8, -14);
    public float smoothSpeed = 5f;
    public float shakeTime = 0.3f;
    public float shakeAmount = 0.1f;

    private Transform target;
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
        if (target != null)
        {
            followPosition = target.position + offset;
            transform.position = followPosition;
        }
    }

    void LateUpdate()
    {
        if (target != null)
        {
            followPosition = Vector3.Lerp(followPosition, target.position + offset, smoothSpeed * Time.deltaTime);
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
