/*
 * Runs a timed lifetime for a physics body each time it is enabled. The colliders and rigidbody
 * are reactivated first. A per-frame coroutine then turns the colliders off after
 * maxPhysicsLifeTime seconds and calls Recycle on the object after maxLifeTime.
 */
using System.Collections;
using UnityEngine;

public class DeadBodyLifetime : MonoBehaviour
{
    private Rigidbody rb;
    private Collider[] allChildrenColliders;
    public float maxPhysicsLifeTime = 1.5f;
    private bool physicsIsOff = false;
    public float maxLifeTime = 3f;

    private void Awake()
    {
        allChildrenColliders = GetComponentsInChildren<Collider>();
        rb = GetComponent<Rigidbody>();
    }

    void OnEnable()
    {
        setAlive();

        StartCoroutine(LifeTime());
    }

    void OnDisable()
    {
        // Stopping the coroutine here means a body disabled early starts its timer again from zero
        // on the next OnEnable.
        StopAllCoroutines();
    }

    void setAlive()
    {
        foreach (Collider col in allChildrenColliders)
        {
            col.enabled = true;
        }
        // The rigidbody ends up non-kinematic, so the body is simulated again after being reused.
        rb.isKinematic = true;
        rb.isKinematic = false;
        physicsIsOff = false;
    }

    IEnumerator LifeTime()
    {
        float lifetime = 0;

        while (lifetime < maxLifeTime)
        {
            lifetime += Time.deltaTime;

            // With the defaults 1.5 and 3, the colliders go off on the first frame past 1.5 s and
            // the object is recycled once 3 s have added up; physicsIsOff limits the disable loop
            // to one pass.
            if (lifetime > maxPhysicsLifeTime && !physicsIsOff)
            {
                physicsIsOff = true;
                foreach (Collider col in allChildrenColliders)
                {
                    col.enabled = false;
                }
            }
            yield return null;
        }

        gameObject.Recycle();
    }
}
