/*
 * Drives a straight beam weapon that runs for maxLifeTime after each activation. Shoot casts a ray
 * along the object's forward every frame and moves the LineRenderer's second point to the hit
 * distance, or to shootDistance on a miss. The shot passes through a thin warm-up, a width ramp
 * and a full-power phase, and only the full-power phase deals periodic, distance-scaled damage
 * through the inherited SetDamage. Optional rotation coroutines turn the transform alongside Shoot
 * so the same ray sweeps. At the end the object deactivates itself, OnDisable stops every
 * coroutine, and the next enable starts a fresh shot.
 */
using UnityEngine;
using System.Collections;

public class BeamLaser : Bullet
{
    public float maxBeamPower = 0.3f;
    public float warmUpLifetime = 0.4f;
    public float maxLifeTime = 1.0f;
    public float rotateAngle;
    public bool randomRotation;
    public float hetEverySeconds = 0.2f;
    public Transform hitEffectStatic;

    float lifetime;
    float rotateLifetime;
    float randomLifeTime;
    float beamPower = 0.1f;
    /// <summary>
    /// Yaw speed in degrees per second for RotateBeam, recomputed on each enable. With rotateAngle
    /// 20 and maxLifeTime 1 it is 30, so the sweep turns 1.5 times rotateAngle over the beam's
    /// life.
    /// </summary>
    float coeff;
    float hitCoolDownTime;
    RaycastHit rcHit;
    LineRenderer lr;
    Quaternion rotation;
    Transform hittedObject;
    string hittedObjectName;

    /// <summary>
    /// Start runs after Bullet.Awake, so this pool of 10 follows the base pool of 1. hitEffect is
    /// set only here because SetDamage is always called with spawnHitEffect false, so the base
    /// class never picks an effect for this beam.
    /// </summary>
    void Start ()
    {
        if ( hitEffectPrefab != null )
        {
            hitEffectPrefab.CreatePool( 10 );
            hitEffect = hitEffectPrefab;
        }
    }

    void OnEnable ()
    {
        // Stops any Shoot or rotation coroutine left over from an earlier activation, so two shots
        // never drive the same renderer at once.
        StopAllCoroutines();
        coeff = rotateAngle * 1.5f / maxLifeTime;
        StartCoroutine( Shoot() );
    }

    void OnDisable ()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Starts at -rotateAngle yaw and turns at coeff for maxLifeTime. With rotateAngle 20 and coeff
    /// 30 it ends near +10, not at +20.
    /// </summary>
    IEnumerator RotateBeam()
    {
        rotateLifetime = 0.0f;
        myTransform.localEulerAngles = new Vector3( 0.0f, -rotateAngle, 0.0f );
        while ( rotateLifetime < maxLifeTime )
        {
            myTransform.Rotate( Vector3.up, Time.deltaTime * coeff, Space.Self );
            rotateLifetime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Snaps to a new random Euler angle, each axis within ±rotateAngle, once more than 0.1 s has
    /// passed. It does not interpolate, and for the first 0.1 s the angles stay at zero.
    /// </summary>
    IEnumerator RotateBeamRandom()
    {
        rotateLifetime = 0.0f;
        randomLifeTime = 0.0f;
        Vector3 targetRot = Vector3.zero;
        while ( rotateLifetime < maxLifeTime )
        {
            if ( randomLifeTime > 0.1f )
            {
                randomLifeTime = 0.0f;
                targetRot = new Vector3( Random.Range( -rotateAngle, rotateAngle ), Random.Range( -rotateAngle, rotateAngle ), Random.Range( -rotateAngle, rotateAngle ) );
            }
            myTransform.localEulerAngles = targetRot;
            randomLifeTime += Time.deltaTime;
            rotateLifetime += Time.deltaTime;
            yield return null;
        }
    }

    IEnumerator Shoot()
    {
        lifetime = 0.0f;
        // The cooldown only grows in the full-power loop, so the first damage tick comes about
        // hetEverySeconds after full power, not after enable.
        hitCoolDownTime = 0.0f;
        beamPower = 0.1f;
        lr.startWidth = beamPower;
        lr.endWidth   = beamPower;

        if ( hitEffectStatic != null )
        {
            hitEffectStatic.gameObject.SetActive( false );
        }

        // The rotation coroutines use their own rotateLifetime and end on their own after
        // maxLifeTime. Deactivation also stops them.
        if ( rotateAngle > 0.0f )
        {
            if ( randomRotation )
            {
                StartCoroutine( RotateBeamRandom() );
            }
            else
            {
                StartCoroutine( RotateBeam() );
            }
        }
            
        // The first 75% of warmUpLifetime only tracks the hit point, at the starting width of 0.1.
        while ( lifetime < warmUpLifetime * 0.75f )
        {
            if ( Physics.Raycast( myTransform.position, myTransform.forward, out rcHit, shootDistance, layerMask ) )
            {
                lr.SetPosition( 1, new Vector3( 0, 0, rcHit.distance ) );
            }
            else
            {
                lr.SetPosition( 1, new Vector3( 0, 0, shootDistance ) );
            }
            lifetime += Time.deltaTime;
            yield return null;
        }

        if ( camShakeCoeff > 0.0f )
        {
            // Fires once per shot, at the moment the width ramp begins.
            ShakeCamera();
        }

        while ( lifetime < warmUpLifetime )
        {
            // Linear ramp over the last 25% of warm-up. With warmUpLifetime 0.4 and maxBeamPower
            // 0.3, lifetime 0.35 gives (0.35 - 0.3) / 0.1 × 0.3 = 0.15, so the width restarts near
            // zero and reaches 0.3 at 0.4.
            beamPower = ( lifetime - warmUpLifetime * 0.75f ) / ( warmUpLifetime * 0.25f ) * maxBeamPower;
            lr.startWidth = beamPower;
            lr.endWidth   = beamPower;
            
            if ( Physics.Raycast( myTransform.position, myTransform.forward, out rcHit, shootDistance, layerMask ) )
            {
                lr.SetPosition( 1, new Vector3( 0, 0, rcHit.distance ) );
            }
            else
            {
                lr.SetPosition( 1, new Vector3( 0, 0, shootDistance ) );
            }
            lifetime += Time.deltaTime;
            yield return null;
        }
        
        if ( hitEffectStatic != null )
        {
            hitEffectStatic.gameObject.SetActive( true );
        }
        
        beamPower   = maxBeamPower;
        lr.startWidth = beamPower;
        lr.endWidth   = beamPower;
        
        while ( lifetime < maxLifeTime )
        {
            if ( Physics.Raycast( myTransform.position, myTransform.forward, out rcHit, shootDistance, layerMask ) )
            {
                lr.SetPosition( 1, new Vector3( 0, 0, rcHit.distance ) );

                if ( hitEffectStatic != null )
                {
                    hitEffectStatic.localPosition = new Vector3( 0, 0, rcHit.distance );
                }

                // Damage lands at most once per hetEverySeconds, and only while the ray hits
                // something.
                if ( hitCoolDownTime > hetEverySeconds )
                {
                    if ( damage > 0.0f && reduceDamageWithDistance )
                    {
                        // Full damage up to 60% of shootDistance, then a linear fall to zero at
                        // the range limit, with a floor of 0.1. With shootDistance 50, a hit at 40
                        // gives 0.2 / 0.4 = 0.5, and a hit at 49 gives 0.05, which is raised to
                        // 0.1.
                        if ( rcHit.distance / shootDistance < 0.6f )
                        {
                            distanceDamageReduceCoeff = 1.0f;
                        }
                        else
                        {
                            distanceDamageReduceCoeff = ( 1.0f - rcHit.distance / shootDistance ) / 0.4f;
                            distanceDamageReduceCoeff = distanceDamageReduceCoeff < 0.1f ? 0.1f : distanceDamageReduceCoeff;
                        }
                    }
                    else
                    {
                        distanceDamageReduceCoeff = 1.0f;
                    }
                    SetDamage( rcHit.collider, rcHit.point, distanceDamageReduceCoeff, false, false );

                    if ( hitEffect != null )
                    {
                        rotation = Quaternion.LookRotation( rcHit.normal );
                        hitEffect.Spawn( rcHit.point, rotation );
                    }

                    hitCoolDownTime = 0.0f;
                }
            }
            else
            {
                lr.SetPosition( 1, new Vector3( 0, 0, shootDistance ) );
                if ( hitEffectStatic != null )
                {
                    hitEffectStatic.localPosition = new Vector3( 0, 0, shootDistance );
                }
            }
            hitCoolDownTime += Time.deltaTime;
            lifetime += Time.deltaTime;
            yield return null;
        }

        // Deactivating triggers OnDisable, which also ends any rotation coroutine still running.
        transform.gameObject.SetActive( false );
    }

    protected override void FindComponents()
    {
        base.FindComponents();

        myTransform = GetComponent <Transform>();
        lr          = GetComponent <LineRenderer>();

        // A negative damage starts with mask 23297 instead of the base default. SetBullet
        // overwrites layerMask whenever it runs.
        if ( damage < 0 )
        {
            layerMask = 23297; //All characters and walls
        }
    }
}
