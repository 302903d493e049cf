/*
 * Runs a flame beam for a fixed lifetime each time its object is enabled. The Shoot coroutine
 * raycasts forward at an interval to deal damage, cuts particle emission during the last half
 * second, then deactivates the object. SetFlame switches the flame by rewriting the emission rate
 * instead of stopping the particle system.
 */
using UnityEngine;
using System.Collections;

public class BeamFlameThrower : Bullet
{
    public float maxLifeTime = 1f;
    public float hetEverySeconds = 0.2f;

    public ParticleSystem flamePs;

    float lifetime;
    float hitCoolDownTime;

    float startEmRate;

    ParticleSystem.EmissionModule emissionModule;

    RaycastHit rcHit;

    Transform hittedObject;
    string hittedObjectName;

    bool flameIsActive;

    protected override void FindComponents()
    {
        base.FindComponents();

        myTransform = GetComponent<Transform>();
        flamePs = GetComponent<ParticleSystem>();

        emissionModule = flamePs.emission;
        // Keeps the authored constant emission rate so SetFlame(true) can restore it after it was
        // set to zero.
        startEmRate = emissionModule.rateOverTime.constant;

        SetFlame(false);
    }

    void OnEnable()
    {
        // Stopping first keeps a re-enabled object from running two Shoot loops at once.
        StopAllCoroutines();
        StartCoroutine(Shoot());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator Shoot()
    {
        lifetime = 0;
        hitCoolDownTime = 0;

        SetFlame(true);

        while (lifetime < maxLifeTime)
        {
            // The cooldown starts at 0, so with hetEverySeconds 0.2 the first damage raycast comes
            // on the first frame after more than 0.2 seconds have passed.
            if (hitCoolDownTime > hetEverySeconds)
            {
                if (Physics.Raycast(myTransform.position, myTransform.forward, out rcHit, shootDistance, layerMask))
                {
                    SetDamage(rcHit.collider, rcHit.point, 1f, false, false, false);
                }

                hitCoolDownTime = 0;
            }

            // With maxLifeTime 1 the emission stops once lifetime passes 0.5, while damage
            // raycasts go on until 1.
            if (maxLifeTime - lifetime < 0.5f && flameIsActive)
            {
                SetFlame(false);
            }

            hitCoolDownTime += Time.deltaTime;
            lifetime += Time.deltaTime;

            yield return null;
        }

        this.transform.gameObject.SetActive(false);
    }

    void SetFlame(bool flameActive)
    {
        if (flamePs == null)
        {
            return;
        }

        if (flameActive)
        {
            emissionModule.rateOverTime = startEmRate;
            flameIsActive = true;
        }
        else
        {
            emissionModule.rateOverTime = 0;
            flameIsActive = false;
        }
    }
}
