/*
 * An expanding shock wave that moves forward at bulletSpeed, widening as it goes and losing damage
 * with distance. It ends when it passes shootDistance or when its damage budget, totalDamage, is
 * spent. Each trigger contact with a non-bullet collider applies the current damage and subtracts
 * it from the budget. On disable it either recycles at once or, with destroyWithDelay, hides its
 * renderer and collider and waits out the trail's time first.
 */
using System.Collections;
using UnityEngine;

public class BulletShockWave : Bullet {
	public float maxDamage = 200f;
	public float minDamage = 50f;
	public float totalDamage = 800f;
	private float totalDamageTemp;
	private float damageDiff;
	private float scale;
    public float expansionCoeff;

    private bool start;
	private bool collided;

    public bool destroyWithDelay;
	private float travelledDistance;
    private float waitBeforeDestroyTime;
    private float maxWaitBeforeDestroyTime;
    private Renderer myRenderer;
    private Collider myCollider;
    private TrailRenderer myTrailRenderer;
    
	void OnEnable() {
		start = true;
		damageDiff = maxDamage - minDamage;
		totalDamageTemp = totalDamage;
		if (destroyWithDelay) {
			if (myRenderer != null) {
				myRenderer.enabled = true;
			}
			myCollider.enabled = true;
		}
	}

	void OnDisable() {
		travelledDistance = 0f;
		StopAllCoroutines();
	}

    void Update() {
        if (!start) {
            return;
        }
		myTransform.Translate(0, 0, bulletSpeed * Time.deltaTime, Space.Self);
        travelledDistance += Time.deltaTime * bulletSpeed;
		// With expansionCoeff 2, the X scale reaches 3 at the full distance; Y stays at 1 and Z is
		// a third of X.
		scale = 1f + travelledDistance / shootDistance * expansionCoeff;
		// Damage falls linearly from maxDamage at the start to minDamage at shootDistance; with
		// the defaults, halfway gives 50 + 150 * 0.5 = 125.
		damage = minDamage + damageDiff * ((shootDistance - travelledDistance) / shootDistance);
		myTransform.localScale = new Vector3(scale, 1f, scale / 3f);
		if (travelledDistance > shootDistance) {
			DisableBullet();
		}
		// The wave ends only once hits have subtracted more than totalDamage; with the defaults,
		// four 200-point hits leave exactly 0, so a fifth is needed.
		if (totalDamageTemp < 0f) {
			DisableBullet();
		}
    }

	void OnTriggerEnter(Collider other) {
		if (!start) {
			return;
		}
		ProcessCollision(other);
	}

	protected void ProcessCollision(Collider other) {
		// Contacts before the wave has moved 0.01 units are ignored, as are other bullets.
		if (travelledDistance < 0.01f) {
			return;
		}
		otherBullet = other.GetComponent<Bullet>();

		if (otherBullet != null ) {
			return;
		}

		collided = SetDamage(other, other.transform.position, 1f, true, false, true);
		if (collided) {
			totalDamageTemp -= damage;
		}
	}

	protected override void DisableBullet() {
		base.DisableBullet();
		start = false;
		if (destroyWithDelay) {
			StartCoroutine(WaitBeforeDestroy());
		} else {
			myTransform.rotation = Quaternion.identity;
			gameObject.Recycle();
		}
	}

	protected override void FindComponents() {
        base.FindComponents();
        myTransform = GetComponent<Transform>();
        myRenderer = myTransform.GetComponent<MeshRenderer>();
        if (myRenderer == null) {
            myRenderer = GetComponentInChildren<MeshRenderer>();
        }
        myCollider = myTransform.GetComponent<Collider>();
        myTrailRenderer = myTransform.GetComponent<TrailRenderer>();
        if (myTrailRenderer == null) {
            myTrailRenderer = GetComponentInChildren<TrailRenderer>();
        }
        if (myTrailRenderer != null && myTrailRenderer.enabled) {
			// The delayed recycle waits as long as the trail takes to fade, or not at all if there
			// is no enabled trail.
			maxWaitBeforeDestroyTime = myTrailRenderer.time;
		} else {
			maxWaitBeforeDestroyTime = 0f;
		}
    }

	protected IEnumerator WaitBeforeDestroy() {
        if (myRenderer != null) {
            myRenderer.enabled = false;
        }
		myCollider.enabled = false;
        waitBeforeDestroyTime = 0f;
		while (waitBeforeDestroyTime < maxWaitBeforeDestroyTime) {
			waitBeforeDestroyTime += Time.deltaTime;
			yield return null;
		}
        myTransform.rotation = Quaternion.identity;
        gameObject.Recycle();
    }
}
