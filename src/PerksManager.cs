/*
 * Initialize runs once. It adds up the health bonus and regeneration of every perk whose unlock
 * key in PlayerPrefs holds 1, raises CharacterStats.maxHealth by the summed bonus, and calls
 * Repair. Update then adds regeneration per second while the vehicle is alive and below its
 * maximum.
 */
using UnityEngine;

// The perks unlocked in the armory (PlayerPrefs peUnl + perkId) strengthen the local player's
// vehicle: more maximum health and health regenerated per second.
public class PerksManager : MonoBehaviour
{
    [System.Serializable]
    public class Perk
    {
        public int perkId;
        public float healthBonus;
        public float regeneration;
    }

    public Perk[] perks = new Perk[0];

    private CharacterStats characterStats;
    /// <summary>
    /// Stays 0 until Initialize runs, so Update does nothing before then.
    /// </summary>
    private float regeneration;
    private bool initialized;

    public void Initialize()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;
        characterStats = GetComponent<CharacterStats>();
        float healthBonus = 0f;
        foreach (Perk perk in perks)
        {
            if (PlayerPrefs.GetInt(ArmoryManager.peUnl + perk.perkId, 0) == 1)
            {
                healthBonus += perk.healthBonus;
                regeneration += perk.regeneration;
            }
        }
        if (characterStats != null && healthBonus > 0f)
        {
            // Bonuses are summed before multiplying: perks of 0.1 and 0.15 turn a maximum of 400
            // into 400 * 1.25 = 500.
            characterStats.maxHealth *= 1f + healthBonus;
            characterStats.Repair();
        }
    }

    void Update()
    {
        if (regeneration > 0f && characterStats != null && characterStats.currentHealth > 0f && characterStats.currentHealth < characterStats.maxHealth)
        {
            // Scaled by frame time: 2 per second over a 0.5 s frame adds 1.
            characterStats.UpdateHealth(regeneration * Time.deltaTime);
        }
    }
}
