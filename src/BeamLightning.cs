/*
 * Drives a short lightning beam that, for maxLifeTime after each activation, casts a ray from the
 * object every frame, damages what it hits every hetEverySeconds, and places an optional static
 * effect at the hit distance. When lockAngle is positive, it periodically searches the shared
 * character list for the nearest visible enemy inside a cone around the parent's forward, and it
 * turns toward that target while the target stays in the cone. Otherwise it faces along its
 * parent. The flicker comes from cycling through lineRenderers and redrawing one of them at a time
 * as a randomly bent arc. At the end the object deactivates itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeamLightning : Bullet
{
    public float maxLifeTime = 0.3f;
    public float hetEverySeconds = 0.2f;
    public float renderLightningEverySec = 0.2f;
    public float searchTargetEverySec = 0.25f;
    public LineRenderer[] lineRenderers;

    /// <summary>
    /// Index of the renderer redrawn next. It wraps to 0 after the last one.
    /// </summary>
    int curRendLrNum;
    float lifetime;
    float hitCoolDownTime;
    float renderLightningTime;
    float searchTargetTime;
    float timeSpan;
    float distance;
    float targetDistance;

    LineRenderer lineRenderer;
    RaycastHit hit;
    Transform target;
    Transform lightningTarget;
    Transform parentTransform;
    Transform rootTransform;

    protected int hittableLayerMask = 22528; // players, walls
    public int numberOfSegments = 12;
    public float Randomness = 0.01f;
    /// <summary>
    /// Bounds the random sideways bend of each drawn arc; Randomness adds a small extra jitter per
    /// point.
    /// </summary>
    public float Radius = 10;
    public Color startColor = Color.white;
    public Color endColor = Color.white;
    public float lockAngle;
    public Transform hitEffectStatic;

    float hitDistance;
    Vector3 endPoint;

    protected List <SearchableCharacter> scTemp = new List <SearchableCharacter>();

    RaycastHit rcHit;
    Quaternion rotation;

    protected override void FindComponents()
    {
        base.FindComponents();

        myTransform = transform;
        // The root is used to skip the beam's own character in the target search, and the parent's
        // forward is the axis of the aim cone.
        rootTransform   = myTransform.root;
        parentTransform = myTransform.parent;

        for ( int i = 0; i < lineRenderers.Length; i++ )
        {
            lineRenderer = lineRenderers[i];
            // Local space lets RenderLightning lay points out along local z, so every arc follows
            // the beam's current rotation.
            lineRenderer.useWorldSpace = false;
            lineRenderer.startColor = startColor;
            lineRenderer.endColor = endColor;
        }
    }

    void OnEnable() 
    {
        StopAllCoroutines();
        StartCoroutine( Lightning() );
    }

    IEnumerator Lightning()
    {
        lifetime = 0.0f;
        hitCoolDownTime = 0.0f;
        renderLightningTime = 0.0f;

        curRendLrNum = 0;
        while ( lifetime < maxLifeTime )
        {
            // The target is re-checked against the cone every frame. If it leaves the cone, the
            // beam points straight along its parent, but lightningTarget is kept until the next
            // search replaces it.
            if ( lightningTarget != null )
            {
                if ( Mathf.Abs ( Vector3.Angle ( parentTransform.forward, lightningTarget.position - myTransform.position ) ) > lockAngle )
                {
                    myTransform.localRotation = Quaternion.identity;
                }
                else
                {
                    myTransform.rotation = Quaternion.LookRotation( lightningTarget.position - myTransform.position );
                }
            }
            else
            {
                myTransform.localRotation = Quaternion.identity;
            }

            if ( Physics.Raycast( myTransform.position, myTransform.forward, out rcHit, shootDistance, layerMask ) )
            {
                hitDistance = rcHit.distance;

                // One hit per hetEverySeconds. Frames inside the cooldown still update hitDistance
                // for drawing.
                if ( hitCoolDownTime > hetEverySeconds )
                {
                    SetDamage( rcHit.collider, rcHit.point, 1.0f, false, false );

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
                hitDistance = shootDistance;
            }

            if ( hitEffectStatic != null )
            {
                hitEffectStatic.localPosition = new Vector3( 0, 0, hitDistance );
            }

            // Redraws only one renderer per interval. The others keep their older arcs, so several
            // differently bent bolts show at once.
            if ( renderLightningTime > renderLightningEverySec )
            {
                RenderLightning( lineRenderers[curRendLrNum], hitDistance );
                curRendLrNum++;

                if ( curRendLrNum >= lineRenderers.Length )
                {
                    curRendLrNum = 0;
                }

                renderLightningTime = 0.0f;
            }

            // With lockAngle 0 no search runs and the beam never aims at anything.
            if ( lockAngle > 0 && searchTargetTime > searchTargetEverySec )
            {
                lightningTarget = FindNewTargetAdvanced();
                searchTargetTime = 0.0f;
            }

            // One deltaTime is read and added to all four timers, so they advance in step.
            timeSpan = Time.deltaTime;
            renderLightningTime += timeSpan;
            searchTargetTime += timeSpan;
            hitCoolDownTime += timeSpan;
            lifetime += timeSpan;
            yield return null;
        }

        transform.gameObject.SetActive( false );
    }

    void RenderLightning( LineRenderer lr, float dist )
    {
        // One random offset per draw, shared by every point, makes the whole arc bow to one side.
        Vector2 tempSpot = Random.insideUnitCircle * Radius;
        lr.positionCount = numberOfSegments;

        for ( int j = 1; j < numberOfSegments - 1; j++ )
        {
            // A zero distance becomes 1 so the divisions below stay finite.
            dist = ( dist == 0 ? 1 : dist );

            float x = j * dist / (  numberOfSegments - 1 );
            // The offset equals tempSpot × x(dist − x) / (2·dist), which is zero at both ends and
            // peaks at the middle. With dist 16, x = 8 gives 2 × tempSpot.
            float xSpot = -tempSpot.x * ( x * x ) / ( 2f * dist ) + x * tempSpot.x / 2f;
            float ySpot = -tempSpot.y * ( x * x ) / ( 2f * dist ) + x * tempSpot.y / 2f;

            lr.SetPosition( j, new Vector3( xSpot + Random.Range( Randomness, -Randomness ), ySpot + Random.Range( Randomness, -Randomness ), x ) );
        }
        // The last point is pinned to the hit distance on the axis. Index 0 is never written here.
        lr.SetPosition( numberOfSegments - 1, new Vector3( 0, 0, dist ) );
    }

    protected Transform FindNewTargetAdvanced()
    {
        // Starting one unit past the search range lets any candidate that passed the distance
        // filter, short of exactly that limit, replace it.
        targetDistance = shootDistance + 1.0f;
        target = null;
        scTemp.Clear();

        // Skips the beam's own character, teammates, anything beyond shootDistance + 1, anything
        // outside lockAngle of the parent's forward, and anything not in line of sight. Survivors
        // are collected in scTemp.
        foreach ( SearchableCharacter sc in CharacterStats.searhableCharacters )
        {
            if ( sc.scTransform == rootTransform )
            {
                continue;
            }

            if ( sc.scTeamId == teamId )
            {
                continue;
            }

            if ( Vector3.Distance( sc.scTransform.position, myTransform.position ) > shootDistance + 1.0f )
            {
                continue;
            }

            if ( Mathf.Abs ( Vector3.Angle ( parentTransform.forward, sc.scTransform.position - myTransform.position ) ) > lockAngle )
            {
                continue;
            }

            if ( CanSeeTarget( sc.scTransform ) )
            {
                scTemp.Add( sc );
            }
        }

        if ( scTemp.Count == 0 )
        {
            return null;
        }

        // Picks the nearest survivor. Ties keep the one listed first.
        foreach ( SearchableCharacter sc in scTemp )
        {
            distance = Vector3.Distance( sc.scTransform.position, myTransform.position );

            if ( distance < targetDistance )
            {
                targetDistance = distance;
                target = sc.scTransform;
            }
        }

        return target;
    }

    protected bool CanSeeTarget( Transform targetTransform )
    {
        Vector3 direction = targetTransform.position - myTransform.position;

        // True only when the first collider on hittableLayerMask along the line belongs exactly to
        // targetTransform; anything in between gives false.
        if ( Physics.Raycast( myTransform.position, direction, out hit, shootDistance + 1.0f, hittableLayerMask ) && hit.transform == targetTransform )
        {
            return true;
        }

        return false;
    }

    void OnDisable ()
    {
        StopAllCoroutines();
    }
}
