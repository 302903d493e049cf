/*
 * Keeps a fixed pool of arrow objects that point from the player toward other characters. Awake
 * spawns the pool once as children of the radar and finds the root NetworkAgent. While the radar
 * is enabled, a coroutine rebuilds it about every 0.3 s: it takes the first characters in
 * CharacterStats.searhableCharacters, skips the player, picks an arrow type by team, and hands
 * each target to a RadarArrow, which then turns itself. Unused pool entries are hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Radar : MonoBehaviour
{
    private List<GameObject> dotObjects = new List<GameObject>();
    private List<RadarArrow> dotObjectsScripts = new List<RadarArrow>();
    public GameObject dotObjectPrefab;
    private bool localControl;
    private NetworkAgent networkAgent;
    private int myTeamId;
    /// <summary>
    /// Team id that marks bonus targets; characters with this id get arrow type 1.
    /// </summary>
    private int bonusConst = 999;
    private Transform myTransform;
    /// <summary>
    /// Pool size: Awake spawns exactly this many arrows, so at most 12 other characters are shown
    /// at once.
    /// </summary>
    private int maxDotCount = 12;
    private float pauseEndTime;
    private GameObject dotObject;
    private RadarArrow dotScript;
    private int dotNum;
    private int arrowTypeIndex;

    void Awake()
    {
        dotObjects.Clear();
        dotObjectsScripts.Clear();

        for (int i = 0; i < maxDotCount; i++)
        {
            dotObject = dotObjectPrefab.Spawn(transform.position, transform.rotation);
            // Each arrow is parented to the radar, and its RadarArrow is stored at the same index,
            // so dotObjects[i] and dotObjectsScripts[i] refer to one arrow.
            dotObject.transform.parent = transform;
            dotObjects.Add(dotObject);
            dotObjectsScripts.Add(dotObject.GetComponent<RadarArrow>());
        }

        networkAgent = transform.root.GetComponent<NetworkAgent>();
        if (networkAgent != null)
        {
            localControl = networkAgent.LocalControl;
        }
        myTransform = transform.root;
        // Set here because Awake runs before OnEnable starts the coroutine that reads it.
        radarRebuildCdTime = 0.3f;
    }

    void OnEnable()
    {
        StartCoroutine(RebuildRadarCor());
    }

    private void RebuildRadar()
    {
        if (!localControl)
        {
            gameObject.SetActive(false);
        }
        myTeamId = networkAgent.TeamId;
        dotNum = 0;
        foreach (SearchableCharacter searchableCharacter in CharacterStats.searhableCharacters)
        {
            if (dotNum >= maxDotCount)
            {
                break;
            }
            // Skip the character whose transform is this player's root, so the radar never points
            // at itself.
            if (searchableCharacter.scTransform == myTransform)
            {
                continue;
            }
            // Own team gives type 2, team 999 gives 1, any other team gives 0; the index selects
            // the renderer in RadarArrow.
            if (searchableCharacter.scTeamId == myTeamId)
            {
                arrowTypeIndex = 2;
            }
            else if (searchableCharacter.scTeamId == bonusConst)
            {
                arrowTypeIndex = 1;
            }
            else
            {
                arrowTypeIndex = 0;
            }
            dotObject = dotObjects[dotNum];
            dotScript = dotObjectsScripts[dotNum];
            if (dotObject != null)
            {
                if (!dotObject.activeSelf)
                {
                    dotObject.SetActive(true);
                }
                dotScript.SetTarget(searchableCharacter.scTransform, arrowTypeIndex);
            }
            dotNum++;
        }
        // Hide the leftover pool entries; e.g. with 5 other characters shown, dots 5 to 11 are
        // deactivated.
        while (dotNum < maxDotCount)
        {
            dotObjects[dotNum].SetActive(false);
            dotNum++;
        }
    }

    private float radarRebuildCurTime;
    private float radarRebuildCdTime;
    IEnumerator RebuildRadarCor()
    {
        while (true)
        {
            yield return null;
            radarRebuildCurTime = 0;
            // Frame deltas are summed up to 0.3 s, so a rebuild runs about three times a second
            // rather than every frame.
            while (radarRebuildCurTime < radarRebuildCdTime)
            {
                yield return null;
                radarRebuildCurTime += Time.deltaTime;
            }
            if (networkAgent != null)
            {
                localControl = networkAgent.LocalControl;
                RebuildRadar();
            }
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }
}
