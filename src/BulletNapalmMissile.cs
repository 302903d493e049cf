/*
 * A homing missile variant that, on impact, spawns its hit effect above the ground below it and
 * deals one burst of splash damage. If no NavMesh lies within 1.5 units, the effect is placed at
 * the missile instead. With destroyWithDelay set, it hides its renderer, collider and particle
 * emission. It then keeps burning the area every burnEverySec for maxBurnTime before returning to
 * the pool.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class BulletNapalmMissile : BulletHomingMissile {
    public float maxBurnTime;
    public float burnEverySec;

    private float totalBurnTime;
    private float burnTime;

    protected override void Explode(Collider otherCol) {
        var rot = Quaternion.LookRotation(myTransform.forward, Vector3.up);
        Vector3 pos;
        NavMeshHit nmHit = new NavMeshHit();

        if (NavMesh.SamplePosition(myTransform.position, out nmHit, 1.5f, NavMesh.AllAreas)) {
            // The effect sits 1.5 units above the sampled NavMesh point.
            pos = nmHit.position + new Vector3(0, 1.5f, 0);
        } else {
            pos = myTransform.position;
        }

        hitEffectPrefab.Spawn(pos, rot);
        Burn();
        DisableBullet();
    }

    void Burn() {
        colliders = null;
        colliders = Physics.OverlapSphere(transform.position, explosionRadius, hittableLayerMask);
        maxHits = 5;
        hits = 0;
        foreach (var col in colliders) {
            damageReduceDist = (1f - Vector3.Distance(col.transform.root.position, myTransform.position) / explosionRadius);
            damageReduceDist = Mathf.Max(0f, damageReduceDist);
            SetDamage(col, myTransform.position, damageReduceDist, false, false, false);
            hits++;
            // Here the check is >=, so at most five colliders take damage per burn.
            if (hits >= maxHits) {
                break;
            }
        }
    }

    protected override void DisableBullet() {
        start = false;
        if (destroyWithDelay) {
            StartCoroutine(BurnBeforeDestroy());
        } else {
            myTransform.rotation = Quaternion.identity;
            gameObject.Recycle();
        }
    }

    protected IEnumerator BurnBeforeDestroy() {
        if (myRenderer != null) {
            myRenderer.enabled = false;
        }
        myCollider.enabled = false;
        if (myParticleSystem != null) {
            emission.enabled = false;
        }
        totalBurnTime = 0f;
        while (totalBurnTime < maxBurnTime) {
            // The impact burn from Explode has already happened, and each later burn comes once
            // burnTime passes burnEverySec. The sphere stays centered where the missile stopped.
            if (burnTime > burnEverySec) {
                Burn();
                burnTime = 0f;
            }
            burnTime += Time.deltaTime;
            totalBurnTime += Time.deltaTime;
            yield return null;
        }
        myTransform.rotation = Quaternion.identity;
        gameObject.Recycle();
    }
}
