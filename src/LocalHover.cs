/*
 * Bobs the object up and down in local space along a sine of amplitude hoverDiap around local y 0,
 * advancing hoverSpeed radians per second.
 */
using UnityEngine;

public class LocalHover : MonoBehaviour
{
    public float hoverSpeed = 1.0f;
    public float hoverDiap = 0.5f;
    private float currentLerpTime;
    private float offset;
    private float targetOffset;
    private Vector3 targetPosition;
    
    private void OnEnable()
    {
        currentLerpTime = 0.0f;
    }

    private void Update()
    {
        currentLerpTime += Time.deltaTime*hoverSpeed;
        if (currentLerpTime > 2.0f*Mathf.PI)
        {
            currentLerpTime = 0.0f;
        }

        var yPos = Mathf.Sin(currentLerpTime) * hoverDiap;

        targetPosition = new Vector3(transform.localPosition.x, yPos, transform.localPosition.z);
        // Lerping by deltaTime makes the object trail the sine, so the visible motion is smoother
        // and smaller than hoverDiap.
        transform.localPosition = Vector3.Lerp(transform.localPosition, targetPosition, Time.deltaTime);
    }
}
