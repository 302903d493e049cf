/*
 * Flies forward like its base projectile, but while it has no lock it looks every quarter second
 * for the closest visible character that is neither friendly nor a bonus, lies in a cone ahead and
 * is within the range it has left. Once locked, it turns toward that target with a per-frame
 * Slerp. Reaching shootDistance or entering a matching trigger ends the flight in Explode. Explode
 * damages the struck collider fully and nearby colliders by distance, then hands the object to
 * DisableBullet. The start flag is cleared before every explosion, so a flight explodes only once.
 */
using UnityEngine;

// A missile that turns toward the nearest visible enemy ahead of it and explodes on contact or at
// the end of its range, damaging everything in explosionRadius with linear falloff.
public class BulletHomingMissile : BulletSlow
{
    public float explosionRadius = 4f;
    public float homingSpeed = 3f;
    public float lockAngle = 45f;

    /// <summary>
    /// Layers that the explosion's overlap sphere collects; separate from layerMask, which decides
    /// which trigger contacts set off the explosion.
    /// </summary>
    protected int hittableLayerMask = 22528;
    protected int maxHits = 5;
    protected int hits;
    protected float damageReduceDist;
    protected Collider[] colliders;
    protected ParticleSystem.EmissionModule emission;

    private Transform target;
    private float searchTime;

    protected override void FindComponents()
    {
        base.FindComponents();
        if (myParticleSystem != null)
        {
            emission = myParticleSystem.emission;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The lock and the search timer are cleared each time the object is enabled, so a new
        // flight starts unlocked and searches on its first frame.
        target = null;
        searchTime = 0f;
    }

    void Update()
    {
        if (!start)
        {
            return;
        }
        searchTime -= Time.deltaTime;
        // Searches only while unlocked, at most every 0.25 s; a found target is kept until it
        // becomes null, even if it leaves the cone or turns invisible.
        if (target == null && searchTime <= 0f)
        {
            target = FindTarget();
            searchTime = 0.25f;
        }
        if (target != null)
        {
            Vector3 toTarget = target.position - myTransform.position;
            if (toTarget != Vector3.zero)
            {
                // With t = homingSpeed * deltaTime, homingSpeed 3 at 0.02 s per frame closes 6% of
                // the remaining angle each frame, so the turn slows as the nose lines up. The zero
                // check keeps LookRotation from receiving a zero vector.
                myTransform.rotation = Quaternion.Slerp(myTransform.rotation, Quaternion.LookRotation(toTarget), homingSpeed * Time.deltaTime);
            }
        }
        float step = bulletSpeed * Time.deltaTime;
        myTransform.Translate(0f, 0f, step, Space.Self);
        travelledDistance += step;
        // Range end: start goes false first so no trigger can explode it again, and Explode(null)
        // deals only radius damage.
        if (travelledDistance > shootDistance)
        {
            start = false;
            Explode(null);
        }
    }

    private Transform FindTarget()
    {
        Transform best = null;
        // Starting from the remaining range means a candidate must be closer than the distance the
        // missile can still fly; the nearest one inside the cone wins.
        float bestDistance = shootDistance - travelledDistance;
        foreach (SearchableCharacter sc in CharacterStats.searhableCharacters)
        {
            if (sc.scTeamId == teamId || sc.scIsBonus || sc.IsInvisible)
            {
                continue;
            }
            Vector3 toTarget = sc.scTransform.position - myTransform.position;
            float distance = toTarget.magnitude;
            // Vector3.Angle is 0..180, so a lockAngle of 45 accepts a cone 90 degrees wide around
            // the nose.
            if (distance < bestDistance && Vector3.Angle(myTransform.forward, toTarget) < lockAngle)
            {
                bestDistance = distance;
                best = sc.scTransform;
            }
        }
        return best;
    }

    protected override void OnTriggerEnter(Collider other)
    {
        if (!start || ((1 << other.gameObject.layer) & layerMask) == 0)
        {
            return;
        }
        // Anything whose root NetworkAgent shares this missile's team is passed; objects without
        // an agent set it off.
        NetworkAgent agent = other.transform.root.GetComponent<NetworkAgent>();
        if (agent != null && agent.TeamId == TeamId)
        {
            return;
        }
        // Clearing start before Explode stops a second trigger contact from exploding it again.
        start = false;
        collided = true;
        Explode(other);
    }

    // The collider hit directly takes full damage, the others in the radius less with distance.
    protected virtual void Explode(Collider otherCol)
    {
        if (hitEffectPrefab != null)
        {
            hitEffectPrefab.Spawn(myTransform.position, myTransform.rotation);
        }
        ShakeCamera();
        colliders = Physics.OverlapSphere(myTransform.position, explosionRadius, hittableLayerMask);
        hits = 0;
        if (otherCol != null)
        {
            // The struck collider takes factor 1 and is skipped in the loop below, so it is not
            // damaged twice.
            SetDamage(otherCol, myTransform.position, 1f, false, false, false);
            hits++;
        }
        foreach (Collider col in colliders)
        {
            // Checked before each damage, so the loop stops once hits has gone past maxHits.
            if (hits > maxHits)
            {
                break;
            }
            if (col == otherCol)
            {
                continue;
            }
            // Falloff uses the distance to the collider's root, not to the collider: with radius
            // 4, a root 1 away gives 1 - 1/4 = 0.75, while a root at or past the radius gives 0
            // through Mathf.Max, even when its collider lies inside the sphere.
            damageReduceDist = Mathf.Max(0f, 1f - Vector3.Distance(col.transform.root.position, myTransform.position) / explosionRadius);
            SetDamage(col, myTransform.position, damageReduceDist, false, false, false);
            hits++;
        }
        // Goes through BulletSlow's DisableBullet, which may hide the missile and recycle it after
        // destroyDelay.
        DisableBullet();
    }
}
