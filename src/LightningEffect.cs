/*
 * Draws a flickering lightning bolt with a LineRenderer along its local Z axis. It redraws a new
 * random shape every maxLifeTime seconds and periodically re-aims the object in a random
 * direction.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(LineRenderer))]
public class LightningEffect : MonoBehaviour
{
    public float maxLifeTime = 0.3f;
    public float shootDistance = 2.0f;

    public int NumberOfSegments = 9;
    public float Randomness = 0.01f;
    public float Radius = 10.0f;
    public Color StartColor = Color.white;
    public Color EndColor = Color.white;

    private int counter;
    private int maxCounter;
    private LineRenderer lr;
    private float hitDistance;
    private Vector3 endPoint;

    private WaitForSeconds rotateWait;
    private WaitForSeconds updateWait;

    private void Awake() {
        lr = GetComponent<LineRenderer>();
        lr.useWorldSpace = false;
        lr.startColor = StartColor;
        lr.endColor = EndColor;

        // One wait object is reused, so changing maxLifeTime after Awake does not change the
        // redraw interval.
        updateWait = new WaitForSeconds(maxLifeTime);
        counter = 0;
        maxCounter = 3;
    }
    
    private void OnEnable()
    {
		StopAllCoroutines();
        StartCoroutine(UpdateLightning());
    }

	private void OnDisable()
	{
		StopAllCoroutines();	
	}

    void RotateLightning()
    {
        transform.localEulerAngles = new Vector3(UnityEngine.Random.Range(25f, 45f), UnityEngine.Random.Range(0f, 360f), 0f);
    }

    private IEnumerator UpdateLightning()
    {
        while (true)
        {
            RenderLightning(shootDistance);
            counter++;

            // The first re-aim comes after 4 redraws; later thresholds are 3 to 6, since the
            // integer Range excludes 7.
            if (counter > maxCounter)
            {
                RotateLightning();
                counter = 0;
                maxCounter = UnityEngine.Random.Range(3, 7);
            }
            yield return updateWait;
        }
	}

    private void RenderLightning(float dist)
    {
        lr.positionCount = NumberOfSegments;
        Vector2 offset = UnityEngine.Random.insideUnitCircle * Radius;
        // Only interior points are bent: with 9 segments the loop covers indices 1 to 7, spaced
        // dist/8 apart, and the last point sits on the axis.
        for (var i = 1; i < NumberOfSegments-1; i++)
        {
            float currentDist = i * dist / (NumberOfSegments - 1);
            // The offset follows a parabola that is zero at both ends and largest midway: with
            // dist 2 and offset 4, x = 1 at currentDist 1, i.e. offset*dist/8.
            float x = -offset.x*currentDist*currentDist/(2*dist) + currentDist*offset.x/2;
            float y = -offset.y * currentDist * currentDist / (2 * dist) + currentDist * offset.y / 2;
            lr.SetPosition(i, new Vector3(x + UnityEngine.Random.Range(Randomness, -Randomness),
                y + UnityEngine.Random.Range(Randomness, -Randomness), currentDist));
        }
        lr.SetPosition(NumberOfSegments-1, new Vector3(0f, 0f, dist));
    }
}
