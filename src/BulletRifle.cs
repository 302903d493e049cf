/*
 * A hitscan rifle shot: one frame after enabling, it raycasts forward up to shootDistance and
 * stretches its line to the hit or to full range. On a hit it spawns a wall or normal effect and
 * damages any CharacterStats on the hit's root, unless the collider is tagged ForceField. A
 * separate coroutine recycles the object after 0.1 seconds.
 */
using System.Collections;
using UnityEngine;

public class BulletRifle : Bullet {

	private LineRenderer lr;
	private RaycastHit rcHit;
	private  float lifetime;
	private Quaternion rotation;
    private float maxLifeTime = 0.1f;

	protected override void FindComponents() {
		base.FindComponents();
		myTransform = GetComponent<Transform> ();
	}

	void OnEnable() {
		StopAllCoroutines ();
		lr = GetComponent<LineRenderer> ();
		StartCoroutine (wait ());
	}

	void OnDisable() {
		StopAllCoroutines();
	}

	IEnumerator Shoot() {
		lifetime = 0f;

        while (lifetime < maxLifeTime) {
			lifetime += Time.deltaTime;
			yield return null;
		}
		gameObject.Recycle ();
	}

	IEnumerator wait() {
		yield return null;
		StartCoroutine (Shoot ());
		hit ();
	}

	void hit() {
		if (Physics.Raycast (transform.position, myTransform.forward, out rcHit, shootDistance, layerMask)) {
			// The wall effect is used only when the hit layer's single bit equals layerMaskStone
			// and a wall prefab is set.
			if ((1 << rcHit.transform.gameObject.layer == layerMaskStone) && (hitEffectPrefabWall != null)) {
				hitEffect = hitEffectPrefabWall;
			} else {
				hitEffect = hitEffectPrefab;
			}

			lr.SetPosition (1, new Vector3 (0f, 0f, rcHit.distance));
			rotation = Quaternion.LookRotation (rcHit.normal);
			hitEffect.Spawn (rcHit.point, rotation);
			
			characterStats = null;
			characterStats = rcHit.collider.transform.root.GetComponent<CharacterStats> ();
			if ((characterStats != null) && (rcHit.collider.transform.tag != "ForceField")) { 
				characterStats.TakeDamage (damage, rcHit.point, bulletType, playerId);
			}
		} else {
			lr.SetPosition (1, new Vector3 (0f, 0f, shootDistance));
		}
	}
}
