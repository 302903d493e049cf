/*
 * A railgun beam that, one frame after enabling, raycasts 50 units forward, sorts the hits by
 * distance and damages them one per frame. Damage can optionally drop near the far end of
 * shootDistance. On reaching maxHitCount hits, the drawn line is cut to the last hit's distance.
 * The line's inner alpha keys then fade out over maxLifeTime before the object returns to its
 * pool. FindComponents records the starting alphas once so OnEnable can restore them on each
 * reuse.
 */
using System.Collections;
using UnityEngine;

public class BulletRailgun : Bullet {
	public float maxHitCount;
    public float fadeTime = 1f;
	private LineRenderer lineRenderer;
    private float beamPower;
	private Quaternion rotation;

	private RaycastHit[] hits;
	private RaycastHit rcHit;

    private GradientAlphaKey[] initialAlphaKeys;
    private float[] initialAlphas;
    private GradientAlphaKey[] tempAlphaKeys;
    private Gradient gradient;
    int gradCount;
	float alphaProp;

	private float maxLifeTime = 0.5f;

    private float minDist;
	private float hitDistance;
	int lineRendererPosCount = 0;

    protected override void FindComponents() {
        base.FindComponents();
		myTransform = GetComponent<Transform>();
		lineRenderer = GetComponent<LineRenderer>();
        if (fadeTime > 0f) {
            // With fading on, the beam lives exactly fadeTime seconds instead of 0.5.
            maxLifeTime = fadeTime;
            initialAlphaKeys = lineRenderer.colorGradient.alphaKeys;
            gradCount = initialAlphaKeys.Length;
            initialAlphas = new float[gradCount];
            for (var i = 0; i < initialAlphas.Length; i++) {
                initialAlphas[i] = initialAlphaKeys[i].alpha;
            }
        }

		if (lineRenderer != null) {
		    lineRendererPosCount = lineRenderer.positionCount;
		}
    }

	void Start() {
        hitEffectPrefab.CreatePool(10);
    }

	void OnEnable() {
		if (lineRenderer != null) {
            gradient = lineRenderer.colorGradient;
			lineRenderer.enabled = true;
            if (fadeTime > 0f) {
                ResetLineGradient();
            }
		}
		StopAllCoroutines();
		StartCoroutine (Hit());
	}

	void OnDisable() {
		StopAllCoroutines();
	}

    void ResetLineGradient() {
        gradient = lineRenderer.colorGradient;
        tempAlphaKeys = gradient.alphaKeys;
        for (var i = 0; i < tempAlphaKeys.Length; i++) {
            // Only the alpha values are restored, and they are indexed by the keys read in
            // FindComponents.
            tempAlphaKeys[i].alpha = initialAlphas[i];
        }
        gradient.alphaKeys = tempAlphaKeys;
        lineRenderer.colorGradient = gradient;
    }

	IEnumerator Hit() {
		yield return null;
		hits = Physics.RaycastAll (myTransform.position, myTransform.forward, 50f, layerMask);
		// RaycastAll returns hits in no set order, so the nearest is put first.
		System.Array.Sort (hits, (a, b) => a.distance.CompareTo (b.distance));
		rcHit = new RaycastHit();

		int i = 0;
		float distProportion = 0f;

		if (hits.Length > 0) {
			rcHit = hits [hits.Length - 1];
		}
		// The last point starts at the full shootDistance; all points lie along local Z.
		lineRenderer.SetPosition (lineRendererPosCount - 1, new Vector3(0f, 0f, shootDistance));
		if (lineRendererPosCount > 2) {
		    // The inner points a cut shot moved go back to 1 unit in from each end.
		    minDist = Mathf.Min (shootDistance / 2f, 1f);
		    lineRenderer.SetPosition (1, new Vector3 (0f, 0f, minDist));
		    lineRenderer.SetPosition (lineRendererPosCount - 2, new Vector3 (0f, 0f, shootDistance - minDist));
		}
		while (i <= hits.Length - 1) {
            try {
    			rcHit = hits[i];
    			if (damage > 0f && reduceDamageWithDistance) {
    				distProportion = Vector3.Distance(hits[i].point, myTransform.position) / shootDistance;
                    // Hits within the first 60% of shootDistance take full damage. Beyond that the
                    // coefficient falls linearly toward 0 at the end and is clamped to at least
                    // 0.1; at 80% it is (1 - 0.8) / 0.4 = 0.5.
                    if (distProportion < 0.6f) {
                        distanceDamageReduceCoeff = 1f;
                    } else {
                        distanceDamageReduceCoeff = (1f - distProportion) / 0.4f;
                        distanceDamageReduceCoeff = Mathf.Clamp(distanceDamageReduceCoeff, 0.1f, 1f);
                    }
                } else {
    				distanceDamageReduceCoeff = 1f;
                }
    			SetDamage(rcHit.collider, rcHit.point, distanceDamageReduceCoeff, true, false, false);
            } catch {

            }
			// One hit is handled per frame, so targets are damaged in order of distance.
			yield return null;
			i++;

			// After maxHitCount targets the loop stops, and the beam is shortened to the distance
			// of the last one damaged.
			if (i == maxHitCount ) {
				hitDistance = rcHit.distance;
				lineRenderer.SetPosition (lineRendererPosCount - 1, new Vector3(0f, 0f, hitDistance));
				if (lineRendererPosCount > 2) {
				    minDist = Mathf.Min (hitDistance / 2f, 1f);
				    lineRenderer.SetPosition (1, new Vector3 (0f, 0f, minDist));
				    lineRenderer.SetPosition (lineRendererPosCount - 2, new Vector3 (0f, 0f, hitDistance - minDist));
				}
				break;
			}
		}

		var lifeTime = 0f;
		while (lifeTime < maxLifeTime) {
            if (fadeTime > 0f) {
                alphaProp = 1 - lifeTime / maxLifeTime;
                for (var j = 0; j < tempAlphaKeys.Length; j++) {
                    // The first and last alpha keys keep their values and only the inner keys
                    // fade; at half the lifetime they are at half their starting alpha.
                    if (j != 0 && j != gradCount - 1) {
                        tempAlphaKeys[j].alpha = initialAlphas[j] * alphaProp;
                    }
                }
                gradient.alphaKeys = tempAlphaKeys;
                lineRenderer.colorGradient = gradient;
            }

			lifeTime += Time.deltaTime;
			yield return null;
		}
		gameObject.Recycle ();
	}
}
