/*
 * Turns one pooled radar arrow toward the target last passed to SetTarget and shows one of its
 * renderers, chosen by type index.
 */
using UnityEngine;

public class RadarArrow : MonoBehaviour
{
    public Renderer[] arrowRenderers;
    private Renderer arrowRenderer;
    private float speed = 2.0f;
    private Vector3 newLookDir;
    private Vector3 directionToTarget;
    private Vector3 targetPosCorrected;
    private Quaternion rotationToTarget;
    private Quaternion dest;
    private Quaternion start = Quaternion.identity;
    private int index;
    /// <summary>
    /// Starts at 99 so the first SetTarget call always differs and enables exactly one renderer.
    /// </summary>
    private int arrowTypeIndex = 99;
    private Transform myTransform;
    private float distance;

    void Awake()
    {
        myTransform = GetComponent<Transform>();
    }

    // Update is called once per frame
    void Update()
    {
        start = myTransform.rotation;
        dest = rotationToTarget;
        try
        {
            // Eases toward rotationToTarget; with speed 2 at 60 fps, about 3% of the remaining
            // angle per frame.
            myTransform.rotation = Quaternion.Lerp(start, dest, Time.deltaTime * speed);
        }
        catch
        {
        }
    }

    public void SetTarget(Transform target, int newArrowTypeIndex)
    {
        if (arrowTypeIndex != newArrowTypeIndex)
        {
            arrowTypeIndex = newArrowTypeIndex;
            index = 0;
            while (index < arrowRenderers.Length)
            {
                arrowRenderers[index].enabled = false;
                index++;
            }
            // newArrowTypeIndex must be a valid index into arrowRenderers.
            arrowRenderers[arrowTypeIndex].enabled = true;
        }

        targetPosCorrected = target.position;
        targetPosCorrected.y = myTransform.position.y;
        // LookRotation needs a nonzero vector, so a target at the same flattened position keeps
        // the previous rotation.
        if (targetPosCorrected != myTransform.position)
        {
            rotationToTarget = Quaternion.LookRotation(targetPosCorrected - myTransform.position);
        }
    }
}
