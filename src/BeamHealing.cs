/*
 * Drives a short-lived beam that locks onto the nearest eligible character inside a cone and
 * range. It damages whatever its raycast hits at an interval and draws a curved line to a hit
 * marker. The StickyBeam coroutine owns timing, target loss and periodic re-search.
 * FindNewTargetAdvanced filters the shared CharacterStats list and uses CanSeeTarget for line of
 * sight. Update only redraws the line. When the lifetime ends the object deactivates itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeamHealing : Bullet
{
    public float maxLifeTime = 0.3f;
    public float hetEverySeconds = 0.2f;
    public float renderLightningEverySec = 0.2f;
    public float searchTargetEverySec = 0.25f;

    public int numberOfSegments = 8;
    public float lockAngle;

    public Transform hitEffectStatic;

    public Transform centerTransform;

    public Color startColor = Color.white;
    public Color endColor = Color.white;

    public LineRenderer lineRenderer;

    /// <summary>
    /// Layers 11, 12 and 14 only, used for line-of-sight checks and kept apart from layerMask,
    /// which the damage raycast uses.
    /// </summary>
    protected int hittableLayerMask = ((1 << 11) | (1 << 12) | (1 << 14));

    float lifetime;
    float hitCoolDownTime;
    float renderLightningTime;
    float searchTargetTime;
    float timeSpan;

    float distance, targetDistance;

    float step, stepProgress;

    RaycastHit hit;

    Transform target, healingTarget;
    Transform parentTransform;

    float hitDistance;

    Vector3 endPoint, targetDirection;
    Vector3 theArc = new Vector3(0, 0, 0);
    Vector3 center, relCenter, aimRelCenter;

    RaycastHit rcHit;

    protected List<SearchableCharacter> scTemp = new List<SearchableCharacter>();

    Quaternion rotation;

    protected override void FindComponents()
    {
        base.FindComponents();

        myTransform = transform;
        parentTransform = myTransform.parent;

        lineRenderer.useWorldSpace = false;

        lineRenderer.startColor = startColor;
        lineRenderer.endColor = endColor;

        // numberOfSegments must be at least 2 for this to be finite. With 8 the step is 1/7, so
        // points fall at 0, 1/7 and so on up to 1.
        step = 1.0f / (numberOfSegments - 1);

        lineRenderer.positionCount = numberOfSegments;

        // A negative damage value widens the damage raycast mask to layers 0, 8, 9, 11, 12 and 14.
        if(damage < 0)
        {
            layerMask = ((1 << 0) | (1 << 8) | (1 << 9) | (1 << 11) | (1 << 12) | (1 << 14));
        }
    }
    
    void OnEnable()
    {
        StopAllCoroutines();
        StartCoroutine(StickyBeam());
    }

    void Update()
    {
        if (hitEffectStatic != null)
        {
            center = centerTransform.position;

            relCenter = myTransform.position - center;
            aimRelCenter = hitEffectStatic.position - center;

            // Starting one step below zero makes the first increment land on 0, so the first point
            // is the beam origin and the last is the hit marker.
            stepProgress = -step;

            for (int i = 0; i < numberOfSegments; i++)
            {
                stepProgress += step;

                // Slerping the offsets from center, rather than the endpoints, bends the line into
                // an arc around centerTransform.
                theArc = Vector3.Slerp(relCenter, aimRelCenter, stepProgress);
                lineRenderer.SetPosition(i, theArc + center);
            }
        }
    }

    IEnumerator StickyBeam()
    {
        lifetime = 0;
        hitCoolDownTime = 0;
        renderLightningTime = 0;
       
        while (lifetime < maxLifeTime)
        {
            if(healingTarget != null)
            {
                targetDirection = healingTarget.position - myTransform.position;

                // The target is released once it leaves the cone of lockAngle degrees around the
                // parent's forward direction.
                if (Mathf.Abs(Vector3.Angle(parentTransform.forward, targetDirection)) > lockAngle)
                {
                    healingTarget = null;              
                }
            }

            if (healingTarget != null)
            {
                if (Physics.Raycast(myTransform.position, targetDirection, out rcHit, shootDistance, layerMask))
                {
                    hitDistance = rcHit.distance;

                    if (hitCoolDownTime > hetEverySeconds)
                    {                        
                        SetDamage(rcHit.collider, rcHit.point, 1f, false, false, false);

                        hitCoolDownTime = 0;
                    }
                }
                else
                {
                    hitDistance = shootDistance;
                }
            }

            if (hitEffectStatic != null)
            {
                // The marker sits on the beam's local z axis at the last hit distance, which is
                // also where Update ends the arc.
                hitEffectStatic.localPosition = new Vector3(0, 0, hitDistance);
            }

            // A lockAngle of 0 turns searching off, and since healingTarget is only assigned here,
            // the beam then never locks on.
            if (lockAngle > 0 && searchTargetTime > searchTargetEverySec)
            {
                healingTarget = FindNewTargetAdvanced();
                searchTargetTime = 0;
            }

            timeSpan = Time.deltaTime;

            renderLightningTime += timeSpan;
            searchTargetTime += timeSpan;
            hitCoolDownTime += timeSpan;
            lifetime += timeSpan;

            yield return null;
        }

        this.transform.gameObject.SetActive(false);
    }

    protected Transform FindNewTargetAdvanced()
    {
        targetDistance = shootDistance;
        target = null;

        scTemp.Clear();

        // Skips a candidate that is this object, shares this team id, lies farther than
        // shootDistance + 1, falls outside the lock cone or is out of sight.
        foreach (SearchableCharacter sc in CharacterStats.searhableCharacters)
        {
            if (sc.scTransform == this.transform)
            {
                continue;
            }
            
            if (sc.scTeamId == teamId)
            {
                continue;
            }

            if (Vector3.Distance(sc.scTransform.position, myTransform.position) > shootDistance + 1)
            {
                continue;
            }

            if (Mathf.Abs(Vector3.Angle(parentTransform.forward, sc.scTransform.position - myTransform.position)) > lockAngle)
            {
                continue;
            }

            if (CanSeeTarget(sc.scTransform))
            {
                scTemp.Add(sc);
            }
        }

        if (scTemp.Count == 0)
        {
            return null;
        }

        foreach (SearchableCharacter sc in scTemp)
        {
            distance = Vector3.Distance(sc.scTransform.position, myTransform.position);

            // Only a candidate strictly closer than shootDistance can be chosen. Among several,
            // the nearest wins, and ties keep the first in list order.
            if (distance < targetDistance)
            {
                targetDistance = distance;
                target = sc.scTransform;
            }
        }

        return target;
    }

    protected bool CanSeeTarget(Transform targetTransform)
    {
        Vector3 dir = targetTransform.position - myTransform.position;

        if (Physics.Raycast(myTransform.position, dir, out hit, shootDistance + 1, hittableLayerMask))
        {
            // True only when the first collider hit on the hittable layers is the target itself,
            // so anything nearer along the ray blocks the view.
            if (hit.transform == targetTransform)
            {
                return true;
            }
        }

        return false;
    }
    
    void OnDisable()
    {
        StopAllCoroutines();
    }
}
