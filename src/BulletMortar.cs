/*
 * A mortar shell that shows a team-colored targeting marker shrinking over its lifetime, then
 * strikes at hitPlace. Once maxLifeTime passes, Explode finds the impact point by raycasting down
 * from above, or else falls back to the nearest NavMesh point. It then spawns the visual falling
 * bullet and the hit effect and damages colliders in the blast radius. DisableBullet resets the
 * rotation and returns the object to its pool.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class BulletMortar : Bullet {
	public float explosionRadius = 5f;
    public float maxLifeTime = 3f;        
	public int maxHits = 4;
    public Transform hitPlace;
    public Transform targetingSystem;
    public GameObject fakeBullet;

    private float lifetime;
    private Collider[] colliders;    
    private int hits;
    private float scaleFactor;
    private float damageReduceDist;
    private NavMeshHit nmHit;
    private RaycastHit rcHit;
    private Vector3 upperPoint;
    private Collider directHitCollider;

    private Color allyColor = new Color(0, 255, 0, 0.5f);
    private Color enemyColor = new Color(255, 0, 0, 0.6f);

    private int hittableLayerMask = 6315008;

    void OnEnable() {
        StartCoroutine(ArtillaryStrike());
    }

    IEnumerator ArtillaryStrike() {
        // The one-frame wait lets TeamId be assigned after spawning, before the marker color is
        // chosen.
        yield return null;
        lifetime = 0f;
        scaleFactor = 1f;
        targetingSystem.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
		if (TeamId == PlayerSpawner.TeamId) {
			targetingSystem.GetComponent<Image> ().color = allyColor;
		} else {
			targetingSystem.GetComponent<Image> ().color = enemyColor;
		}
        
		while (lifetime < maxLifeTime) {
            yield return null;
            lifetime += Time.deltaTime;

            // The marker never shrinks to zero. With maxLifeTime 3 it goes from 1 down to 0.25,
            // and after 1.5 seconds it is (4 - 1.5) / 4 = 0.625.
            scaleFactor = (maxLifeTime + 1 - lifetime) / (maxLifeTime + 1);
            targetingSystem.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }
        hitPlace.rotation = Quaternion.identity;
        Explode(hitPlace.position);
        DisableBullet();
    }

    void Explode(Vector3 explosionPos) {
        upperPoint = new Vector3(explosionPos.x, explosionPos.y + 10, explosionPos.z);
        // The ray starts 10 units above and reaches 12, so it finds surfaces up to 2 units below
        // the marked point. A hit also names the collider that takes full damage.
        if (Physics.Raycast(upperPoint, -transform.up, out rcHit, 12f, layerMask)) {
            directHitCollider = rcHit.collider;
            explosionPos = rcHit.point;
        } else {
            directHitCollider = null;
            // With no ray hit, the point snaps to the NavMesh within 1 unit, or stays as it is if
            // none is found.
            if (NavMesh.SamplePosition(explosionPos, out nmHit, 1f, NavMesh.AllAreas)) {
                explosionPos = nmHit.position;
            }
        }

        if (fakeBullet != null) {
            // The visual projectile starts 100 units above the impact point, facing straight down.
            fakeBullet.Spawn(explosionPos + new Vector3(0, 100, 0), Quaternion.Euler(90, 0, 0))
                .GetComponent<FakeFastBullet>().SetDistance(100);
        }

        hitEffectPrefab.Spawn(explosionPos, Quaternion.identity);
        colliders = null;
		colliders = Physics.OverlapSphere(explosionPos, explosionRadius, hittableLayerMask);
		hits = 0;
        // A direct hit takes full damage, and the splash loop skips that collider.
        if (directHitCollider != null) {
            SetDamage(directHitCollider, explosionPos, 1f, false, false);
        }
        foreach (var col in colliders) {
            if (col == directHitCollider) {
                continue;
            }
            // Splash uses the collider's own transform, not its root. With radius 5, a collider 4
            // units away takes 0.2 of the damage.
            damageReduceDist = 1f - Vector3.Distance(col.transform.position, explosionPos) / explosionRadius;
            damageReduceDist = Mathf.Max(0f, damageReduceDist);
            SetDamage(col, explosionPos, damageReduceDist, false, false, false);

            hits++;
            // The count is checked after damage, so up to maxHits + 1 splash colliders are hit
            // besides the direct one.
            if (hits > maxHits) {
                break;
            }
        }
    }

	protected override void DisableBullet() {
		base.DisableBullet();
        transform.rotation = Quaternion.identity;
        gameObject.Recycle();
    }

    void OnDisable() {
        StopAllCoroutines();
    }
}
