/*
 * A BulletSlow variant that resets its trail, collision state and delayed-destroy visuals on each
 * enable. It then moves straight forward and calls DisableBullet once it passes shootDistance.
 */
using UnityEngine;

public class BulletShrapnel : BulletSlow {
    public bool chaoticSpeed;

    private float tempBulletSpeed;
    private ParticleSystem.EmissionModule em;

    void OnEnable() {
        if (myTrailRenderer != null) {
            myTrailRenderer.Clear();
        }

        start = true;
        collided = false;
        if (destroyWithDelay) {
            if (myRenderer != null) {
                myRenderer.enabled = true;
            }
            myCollider.enabled = true;
            if (myParticleSystem != null) {
                em = myParticleSystem.emission;
                em.enabled = true;
            }
        }    
        if (chaoticSpeed) {
            // With chaoticSpeed, each piece gets a speed within 5% of bulletSpeed, so fragments
            // from one burst spread apart along their paths.
            tempBulletSpeed = bulletSpeed * Random.Range(0.95f, 1.05f);
        } else {
            tempBulletSpeed = bulletSpeed;
        }
    }

    void Update() {
        if (!start) {
            return;
        }
        myTransform.Translate(0, 0, tempBulletSpeed * Time.deltaTime, Space.Self);
        travelledDistance += Time.deltaTime * tempBulletSpeed;

        if (travelledDistance > shootDistance) {
			DisableBullet();
		}
    }
}
