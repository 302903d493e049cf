/*
 * Drives a curved beam that, for maxLifeTime after each activation, holds one target inside
 * lockAngle of the parent's forward. It drops the target when it leaves that cone and searches
 * again every searchEverySeconds for the visible candidate closest to the aim axis. When healing
 * is set, the candidates are teammates. Every hetEverySeconds it raycasts toward the target and
 * applies damage through SetDamage. The line is redrawn only while hitEffectStatic is set: that
 * effect is moved onto the target, and the line bends as an arc around centerTransform from the
 * beam to the effect. At the end it collapses the line and deactivates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeamSticky : Bullet
{
    public float maxLifeTime = 2.0f;
    public float hetEverySeconds = 0.2f;
    public float searchEverySeconds = 0.25f;
    public float lockAngle = 30.0f;

    public Transform target;
    public Transform centerTransform;
    public LineRenderer lineRenderer;
    public int segmentsCount;
    public Transform hitEffectStatic;

    Vector3 theArc = new Vector3( 0f, 0f, 0f );

    Vector3 relCenter;
    Vector3 aimRelCenter;
    Vector3 targetDirection;
    /// <summary>
    /// World position of centerTransform, refreshed each frame. The arc endpoints are stored
    /// relative to it.
    /// </summary>
    Vector3 center = new Vector3( 0f, 0f, 0f );

    float step;
    float targetAngle;
    float distance;
    float angle;
    float x = -0.125f;
    float timeSpan;
    float searchTargetTime;
    float hitCoolDownTime;
    float lifetime;

    /// <summary>
    /// Loop cursor for the arc. It starts one below the first index because the loop increments
    /// before writing.
    /// </summary>
    int index = -1;

    Transform parentTransform;
    Transform rootTransform;

    RaycastHit hit;

    protected int hittableLayerMask = 22528; // players, walls
    protected List <SearchableCharacter> scTemp = new List <SearchableCharacter>();

    protected override void FindComponents()
    {
        base.FindComponents();

        // Fraction of the arc between points. With segmentsCount 5 it is 0.25, giving Slerp
        // fractions 0, 0.25, 0.5, 0.75 and 1.
        step              = 1f / ( segmentsCount - 1 );
        lineRenderer.positionCount = segmentsCount;

        myTransform       = transform;
        parentTransform   = myTransform.parent;
        rootTransform     = myTransform.root;

        if ( damage < 0 )
        {
            // A negative damage starts with mask 23297. SetBullet overwrites layerMask whenever it
            // runs.
            layerMask = 23297; //All characters and walls
        }
    }

    void OnEnable() 
    {
        StopAllCoroutines();
        StartCoroutine( StickyBeam() );
    }

    void OnDisable ()
    {
        StopAllCoroutines();
    }

    IEnumerator StickyBeam()
    {
        lifetime = 0.0f;
        // Starting at half the interval makes the first tick come after about hetEverySeconds / 2.
        // With 0.2, that is about 0.1 s.
        hitCoolDownTime = hetEverySeconds / 2.0f;
  
        // Collapses the line onto the beam's position, so nothing from the last shot is drawn
        // before the first arc.
        ReloadLineRenderer();

        while ( lifetime < maxLifeTime )
        {
            if ( target != null )
            {
                targetDirection = target.position - myTransform.position;
                
                // The damage raycast below takes targetDirection afresh, since the search in
                // between may pick a new target.
                if ( Mathf.Abs ( Vector3.Angle ( parentTransform.forward, targetDirection ) ) > lockAngle )
                {
                    target = null;
                }
            }

            if ( lockAngle > 0 && searchTargetTime > searchEverySeconds )
            {
                // Replaces target, and may return null, which ends the lock until a later search
                // finds someone.
                target = FindNewTargetAdvanced();
                searchTargetTime = 0.0f;
            }


            // The interval restarts whether or not damage landed, so the ticks keep a fixed
            // cadence.
            if ( hitCoolDownTime > hetEverySeconds )
            {
                if ( target != null )
                {
                    targetDirection = target.position - myTransform.position;
                    // Uses layerMask, not the visibility mask, so whatever this mask hits first
                    // along the line takes the damage.
                    if ( Physics.Raycast( myTransform.position, targetDirection, out hit, shootDistance, layerMask ) && hitCoolDownTime > hetEverySeconds )
                    {
                        SetDamage( hit.collider, hit.point, 1.0f, false, false );
                        hitCoolDownTime = 0.0f;
                    }
                }
                hitCoolDownTime = 0.0f;
            }
            

            if ( hitEffectStatic != null )
            {
                if ( target != null )
                {
                    // The effect follows the target in world space. Without a target it returns to
                    // its parent's origin.
                    hitEffectStatic.position = target.position;
                }
                else
                {
                    hitEffectStatic.localPosition = Vector3.zero;
                }
            }

            if ( hitEffectStatic != null )
            {
                center = centerTransform.position;
                relCenter = myTransform.position - center;
                aimRelCenter = hitEffectStatic.position - center;

                x = - step;
                index = -1;
                while ( index < segmentsCount - 1 )
                {
                    x += step;
                    index++;
                    // Slerp of the two center-relative vectors turns the direction and blends the
                    // length, so the points bend around the center instead of running straight.
                    theArc = Vector3.Slerp( relCenter, aimRelCenter, x );
                    lineRenderer.SetPosition( index, theArc + center );
                }
            }

            timeSpan     = Time.deltaTime;
            searchTargetTime += timeSpan;
            hitCoolDownTime  += timeSpan;
            lifetime    += timeSpan;
            yield return null;
        }

        if ( hitEffectStatic != null )
        {
            // Resets the effect and collapses the line so the next activation starts clean.
            hitEffectStatic.localPosition = Vector3.zero;
        }
        ReloadLineRenderer();

        gameObject.SetActive( false );
    }

    /// <summary>
    /// Puts every point at the beam's current world position, which draws the line as a single
    /// point.
    /// </summary>
    void ReloadLineRenderer()
    {
        Vector3 origin = myTransform.position;
        
        for ( int r = 0; r < segmentsCount; r++ )
        {
            lineRenderer.SetPosition( r, origin );
        }
    }

    /// <summary>
    /// Writes the shared target field as it goes and returns the result, which the caller stores
    /// there again.
    /// </summary>
    protected Transform FindNewTargetAdvanced()
    {
        targetAngle = lockAngle;
        target = null;
        scTemp.Clear();

        foreach ( SearchableCharacter sc in CharacterStats.searhableCharacters )
        {
            if ( sc.scTransform == rootTransform )
            {
                continue;
            }

            // A healing beam looks only at teammates; a normal beam skips them.
            if ( !healing )
            {
                if ( sc.scTeamId == teamId )
                {
                    continue;
                }
            }
            else
            {
                if ( sc.scTeamId != teamId )
                {
                    continue;
                }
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

        foreach ( SearchableCharacter sc in scTemp )
        {
            // Chooses the smallest angle to the aim axis rather than the shortest distance.
            // targetAngle starts at lockAngle, so a candidate exactly on the cone edge is not
            // picked.
            angle = Mathf.Abs( Vector3.Angle( parentTransform.forward, sc.scTransform.position - myTransform.position ) );

            if ( angle < targetAngle )
            {
                targetAngle = angle;
                target = sc.scTransform;
            }
        }

        return target;
    }

    protected bool CanSeeTarget( Transform targetTransform )
    {
        // Same line-of-sight rule as the lightning beam: the first hit on hittableLayerMask within
        // shootDistance + 1 must be the target's own transform.
        Vector3 direction = targetTransform.position - myTransform.position;

        if ( Physics.Raycast( myTransform.position, direction, out hit, shootDistance + 1.0f, hittableLayerMask ) && hit.transform == targetTransform )
        {
            return true;
        }

        return false;
    }
}
