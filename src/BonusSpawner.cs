using System.Collections.Generic;
using UnityEngine;

// What a character drops when it dies: each bonus prefab with the drop chance.
public class BonusSpawner : MonoBehaviour
{
    public GameObject[] bonusPrefabs = new GameObject[0];
    [Range(0f, 1f)]
    public float dropChance = 0.5f;

    public List<GameObject> GetBonusPack()
    {
        List<GameObject> pack = new List<GameObject>();
        foreach (GameObject bonus in bonusPrefabs)
        {
            if (bonus != null && Random.Range(0f, 1f) < dropChance)
            {
                pack.Add(bonus);
            }
        }
        return pack;
    }
}
