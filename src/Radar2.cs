/*
 * Draws one arrow per nearby character around the local player, created on demand rather than
 * pooled. After a half-second wait, the coroutine runs only for the local active player outside
 * demo mode. About every 0.2 s it scans the shared character list and spawns arrows for characters
 * without one, linking the arrow back through ScRadarArrow. Every frame it eases each arrow toward
 * its target and destroys arrows whose target is gone. When the player's team changes, all arrows
 * pick their meshes again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Radar2 : MonoBehaviour
{
    public GameObject arrowPrefab;

    private List<RadarArrow2> arrowScripts = new List<RadarArrow2>();
    private List<SearchableCharacter> searchableCharacters = new List<SearchableCharacter>();

    /// <summary>
    /// Lerp factor per second; at 60 fps each frame turns an arrow about 2/60 of its remaining
    /// angle.
    /// </summary>
    private float speed = 2.0f;

    private float cooldownTime;

    /// <summary>
    /// Seconds between scans; cooldownTime sums frame deltas and is reset after each scan.
    /// </summary>
    private float maxCooldownTime = 0.2f;

    private Transform arrowTransform;
    private Transform targetTransform;
    private Transform playerTransform;
    private Transform radarTransform;

    private Vector3 targetPosCorrected;
    private Vector3 myPos;
    private float myPosY;

    private float frameTime;

    private SearchableCharacter searchableCharacter;
    private RadarArrow2 radarArrowScript;
    private int arrowsCount;

    private int myTeamId;

    private void OnEnable()
    {
        radarTransform = transform;
        playerTransform = transform.root.GetComponent<Transform>();

        StartCoroutine(UpdateRadar());
    }

    private IEnumerator UpdateRadar()
    {
        yield return new WaitForSeconds(0.5f);

        // A radar on any character other than PlayerSpawner.myActivePlayer ends here and draws
        // nothing.
        if (playerTransform.gameObject != PlayerSpawner.myActivePlayer)
        {
            yield break;
        }

        if (ObjectFinder.GetDemoMode())
        {
            yield break;
        }

        myTeamId = PlayerSpawner.TeamId;

        searchableCharacters = CharacterStats.searhableCharacters;

        while (true)
        {
            yield return null;

            // Resetting the radar to world identity each frame keeps it from turning with the
            // player.
            radarTransform.rotation = Quaternion.identity;

            myPos = radarTransform.position;
            myPosY = myPos.y;
            frameTime = Time.deltaTime;

            if (cooldownTime > maxCooldownTime)
            {
                // If my team id has changed (let's say, I've chosen bonus team)
                if(myTeamId != PlayerSpawner.TeamId)
                {
                    // Update my team id
                    myTeamId = PlayerSpawner.TeamId;

                    // Reinitialize arrow (so colors will changed)
                    ReinitializeArrows();
                }

                // Looking for new enemy
                for (int i = 0; i < searchableCharacters.Count; i++)
                {
                    searchableCharacter = searchableCharacters[i];

                    if (searchableCharacter.scIsKamikadze)
                    {
                        continue;
                    }

                    // Нашли себя, пропускаем отрисовку
                    if (searchableCharacter.scTransform == playerTransform)
                    {
                        continue;
                    }

                    // A character that already has an arrow is skipped, so each character gets at
                    // most one.
                    radarArrowScript = searchableCharacter.ScRadarArrow;
                    if (radarArrowScript == null)
                    {
                        arrowsCount = arrowScripts.Count;
                        // Ordinary targets are capped: once 16 arrows exist, only players, bosses
                        // and bases still get new arrows, so the count can exceed 16.
                        if (arrowsCount < 16 || searchableCharacter.scIsPlayer || searchableCharacter.scIsBoss || searchableCharacter.scIsBase)
                        {
                            GameObject arrow = arrowPrefab.Spawn(radarTransform);
                            arrowTransform = arrow.transform;
                            radarArrowScript = arrow.GetComponent<RadarArrow2>();
                            radarArrowScript.Initialize(searchableCharacter, this);
                            searchableCharacter.ScRadarArrow = radarArrowScript;
                            arrowScripts.Add(radarArrowScript);

                            // The new arrow points straight at its target instead of easing from
                            // its spawn rotation; the target's height is replaced by the radar's
                            // so the arrow stays level.
                            targetPosCorrected = searchableCharacter.scTransform.position;
                            targetPosCorrected.y = myPosY;
                            arrowTransform.rotation = Quaternion.LookRotation(targetPosCorrected - myPos);
                        }
                    }
                }
                cooldownTime = 0;
            }

            cooldownTime += frameTime;

            for (int i = 0; i < arrowScripts.Count; i++)
            {
                radarArrowScript = arrowScripts[i];
                arrowTransform = radarArrowScript.myTransform;
                targetTransform = radarArrowScript.myTargetTransform;
                if (targetTransform != null)
                {
                    targetPosCorrected = targetTransform.position;
                    targetPosCorrected.y = myPosY;
                    // The same height flattening keeps arrows horizontal while they ease toward
                    // the target.
                    arrowTransform.rotation = Quaternion.Lerp(arrowTransform.rotation, Quaternion.LookRotation(targetPosCorrected - myPos), frameTime * speed);
                }
                else
                {
                    // An arrow whose target transform is gone is dropped from the list and
                    // destroyed.
                    arrowScripts.Remove(radarArrowScript);
                    Destroy(radarArrowScript.gameObject);
                }
            }
        }
    }

    // Method for reinitialize arrow colors
    private void ReinitializeArrows()
    {
        for (int i = 0; i < arrowScripts.Count; i++)
        {
            radarArrowScript = arrowScripts[i];
            radarArrowScript.ReInitialize();
        }
    }

    /// <summary>
    /// Drops an arrow from the per-frame rotation list without destroying it.
    /// </summary>
    public void RemoveArrow(RadarArrow2 arrow)
    {
        arrowScripts.Remove(arrow);
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }
}
