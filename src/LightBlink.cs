/*
 * Blinks the object's Light: after one second it sets intensity to 1, after another second to 0,
 * and repeats while enabled.
 */
using UnityEngine;
using System.Collections;

public class LightBlink : MonoBehaviour
{
    private float lightOffIntensity = 0.0f;
    private float blinkSpeed = 1.0f;
    private float waitTime;
    private bool courWork = false;
    private float llightOnIntensity = 1.0f;

    private void OnEnable ()
    {
        StartCoroutine(blink());
    }

	private void OnDisable ()
	{
		StopAllCoroutines();
		// Clearing the flag lets the restart in OnEnable begin a new cycle.
		courWork = false;
	}
		
    private IEnumerator blink()
    {
        // courWork stops a second copy from running; the next cycle is started from inside, after
        // the flag is cleared.
        if (!courWork)
        {
            courWork = true;

            waitTime = 0.0f;
            while (waitTime < blinkSpeed)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }

            GetComponent<Light>().intensity = llightOnIntensity;

            waitTime = 0.0f;
            while (waitTime < blinkSpeed)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }

            GetComponent<Light>().intensity = lightOffIntensity;

            courWork = false;

            StartCoroutine(blink());
        }
    }
}
