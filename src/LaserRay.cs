/*
 * Shows a straight line-renderer beam of fixed length that, if given a lifetime, narrows linearly
 * to nothing and then deactivates its object.
 */
using UnityEngine;
using System.Collections;

public class LaserRay : MonoBehaviour
{
	public float maxLength;
	public float maxLifeTime;
    public bool noAutoDisable;

	private LineRenderer lr;
	private float lifeTime;
	private float maxBeamPower;
	private float currentWidth;
	

	private void Awake ()
	{
		lr = GetComponent<LineRenderer>();
		// Full width is captured once from the renderer, so every enable starts the beam at its
		// authored width.
		maxBeamPower = (lr == null) ? 0.0f : lr.startWidth;
	}
	
	private void OnDisable()
	{
		StopAllCoroutines();
	}
	
	private void OnEnable()
	{
		lr.SetPosition(1, new Vector3(0.0f, 0.0f, maxLength));
		lr.startWidth = maxBeamPower;
		lr.endWidth = maxBeamPower;
		
		if (maxLifeTime > 0.0f)
		{
			StartCoroutine(LifeTime());
		}
	}
	
	private IEnumerator LifeTime ()
	{
		lifeTime = 0.0f;
		
		while (lifeTime < maxLifeTime)
		{
			lifeTime += Time.deltaTime;
			yield return null;

			if (lr != null && lifeTime < maxLifeTime)
			{
				// Width shrinks linearly: with maxLifeTime 1 s and full width 0.2, the width is
				// 0.1 at 0.5 s, and anything under 0.05 snaps to zero.
				currentWidth = (((maxLifeTime - lifeTime) / maxLifeTime ) * maxBeamPower);
				
				if (currentWidth < 0.05f)
				{
					currentWidth = 0.0f;
				}
				
				lr.startWidth = currentWidth ;
				lr.endWidth = currentWidth ;
			}
		}

        if (!noAutoDisable)
        {
            gameObject.SetActive(false);
        }
	}
}
