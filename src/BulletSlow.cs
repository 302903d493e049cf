/*
 * Moves the projectile along its local forward each frame, stops it at shootDistance, and on a
 * trigger contact with a layer in layerMask applies damage scaled by how far it has flown.
 * OnEnable resets the per-flight state and shows the bullet. DisableBullet clears that state and
 * recycles the object, either at once or after a hidden delay run as a coroutine.
 */
using System.Collections;
using UnityEngine;

// A projectile that flies: it moves forward at bulletSpeed until shootDistance and damages what it
// enters (passing friends). With destroyWithDelay it is hidden first and recycled a moment later,
// so its trail and particles can fade.
public class BulletSlow : Bullet
{
    public bool destroyWithDelay;
    public float destroyDelay = 1f;

    /// <summary>
    /// The flight is live only while this is true; Update and the trigger do nothing otherwise.
    /// </summary>
    protected bool start;
    protected bool collided;
    protected float travelledDistance;
    protected Renderer myRenderer;
    protected Collider myCollider;
    protected TrailRenderer myTrailRenderer;
    protected ParticleSystem myParticleSystem;

    protected override void FindComponents()
    {
        base.FindComponents();
        myTransform = transform;
        myRenderer = GetComponent<Renderer>();
        myCollider = GetComponent<Collider>();
        myTrailRenderer = GetComponentInChildren<TrailRenderer>();
        myParticleSystem = GetComponentInChildren<ParticleSystem>();
    }

    protected virtual void OnEnable()
    {
        if (myTrailRenderer != null)
        {
            // Clearing the trail keeps it from drawing a streak from where the object last was.
            myTrailRenderer.Clear();
        }
        start = true;
        collided = false;
        travelledDistance = 0f;
        ShowBullet(true);
    }

    void Update()
    {
        if (!start)
        {
            return;
        }
        float step = bulletSpeed * Time.deltaTime;
        myTransform.Translate(0f, 0f, step, Space.Self);
        travelledDistance += step;
        if (travelledDistance > shootDistance)
        {
            DisableBullet();
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (!start || collided || ((1 << other.gameObject.layer) & layerMask) == 0)
        {
            return;
        }
        // collided takes SetDamage's result, so only a true return stops further hits; a false one
        // leaves the bullet flying and able to hit something else.
        collided = SetDamage(other, myTransform.position, DistanceCoefficient(), true, true, true);
    }

    // Full damage up to 60% of the range, then down linearly to a floor of 0.1.
    protected float DistanceCoefficient()
    {
        if (!reduceDamageWithDistance || shootDistance <= 0f || travelledDistance < shootDistance * 0.6f)
        {
            return 1f;
        }
        // Example with shootDistance 100: at 80 travelled, (1 - 0.8) / 0.4 = 0.5; at 96 it is 0.1,
        // and beyond that the floor holds.
        return Mathf.Max(0.1f, (1f - travelledDistance / shootDistance) / 0.4f);
    }

    protected override void DisableBullet()
    {
        start = false;
        travelledDistance = 0f;
        // Coroutines cannot start on an inactive object, so an inactive bullet is recycled at once
        // even with destroyWithDelay set.
        if (destroyWithDelay && gameObject.activeInHierarchy)
        {
            StartCoroutine(RecycleWithDelay());
        }
        else
        {
            gameObject.Recycle();
        }
    }

    IEnumerator RecycleWithDelay()
    {
        // Renderer, collider and emission are switched off, so nothing more is hit during the
        // delay while the trail and the existing particles run out.
        ShowBullet(false);
        yield return new WaitForSeconds(destroyDelay);
        gameObject.Recycle();
    }

    protected void ShowBullet(bool show)
    {
        if (myRenderer != null)
        {
            myRenderer.enabled = show;
        }
        if (myCollider != null)
        {
            myCollider.enabled = show;
        }
        if (myParticleSystem != null)
        {
            // The emission module is a handle onto the system, so setting enabled on this local
            // copy changes the particle system itself.
            ParticleSystem.EmissionModule em = myParticleSystem.emission;
            em.enabled = show;
        }
    }
}
