/*
 * Keeps a laser-sight line reaching up to maxLength, shortening it to the first hit four times a
 * second.
 */
using UnityEngine;
using System.Collections;

public class LaserSightScript : MonoBehaviour
{
    private LineRenderer lr;
    public float maxLength;
    private RaycastHit hit;
    private Transform myTransform;
    private WaitForSeconds laserSightWait = new WaitForSeconds(0.25f);
    private int layerMask = 23297;

	private void Awake ()
	{
		lr = GetComponent<LineRenderer>();
		myTransform = GetComponent<Transform>();
	}

	private void OnEnable ()
	{
		StartCoroutine(LaserSightCooldown());
	}

	private IEnumerator LaserSightCooldown ()
	{
		while (true)
		{
			if (Physics.Raycast(myTransform.position, myTransform.forward, out hit, maxLength, layerMask))
			{
				if (hit.collider)
				{
					// The line ends 1 unit past the hit, capped at maxLength: with maxLength 50, a
					// hit at 10 gives 11 and a hit at 49.5 gives 50.
					if (hit.distance + 1.0f < maxLength)
					{
						lr.SetPosition(1, new Vector3(0.0f, 0.0f, hit.distance + 1.0f));
					}
					else
					{
						lr.SetPosition(1, new Vector3(0.0f, 0.0f, maxLength));
					}
				}
			}
			else
			{
				lr.SetPosition(1, new Vector3(0.0f, 0.0f, maxLength));
			}
			yield return laserSightWait;
		}
	}
}
