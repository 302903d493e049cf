/*
 * Holds a vehicle's special abilities and their cooldowns, and applies them. InitializeLocal,
 * called for the local player, shows only the HUD buttons whose number matches an ability type
 * here and binds them. A local UseAbility (id -1) finds the entry by type, enforces the cooldown,
 * sends the type and entry index to the other clients, and applies it. A remote call arrives with
 * that index and applies it directly, without a cooldown check. Apply spawns a drone, raises the
 * force field, or slows or hacks every enemy Ai within the radius.
 */
using System.Collections;
using UnityEngine;

// The vehicle's special abilities, each with a cooldown shown on the HUD button whose name holds
// the ability's number (WeaponSpecialButtonHelper.GetMyNum). Turrel_Healpack spawns its prefab in
// front, Reflector raises the force field, Time slows and Hack turns the enemy AIs in radius for
// duration. A local use is repeated on the other clients by NetworkAgent.SendAbilityRPC.
public class AbilitiesManager : MonoBehaviour
{
    /// <summary>
    /// The enum's integer values are what UseAbility's abilityType and IndexOf compare with.
    /// </summary>
    public enum SpecialAbility { Turrel_Healpack, Reflector, Time, Hack }

    [System.Serializable]
    public class Ability
    {
        public SpecialAbility abilityType;
        public float cooldown = 10f;
        public float duration = 5f;
        public float radius = 15f;
        public string prefabName;

        /// <summary>
        /// Time.time at which the ability may be used again; it starts at 0, so every ability is
        /// ready at first.
        /// </summary>
        [System.NonSerialized] public float readyTime;
        [System.NonSerialized] public WeaponSpecialButtonHelper button;
    }

    public Ability[] abilities = new Ability[0];
    public Transform spawnPoint;

    private NetworkAgent networkAgent;
    private CharacterStats characterStats;

    void Awake()
    {
        networkAgent = GetComponent<NetworkAgent>();
        characterStats = GetComponent<CharacterStats>();
    }

    /// <summary>
    /// Scans buttons including inactive ones, so a button hidden earlier can reappear. Without a
    /// GameManager, no buttons are bound and UseAbility skips all button feedback.
    /// </summary>
    public void InitializeLocal()
    {
        GameManager gameManager = ObjectFinder.GetGameManager();
        if (gameManager == null)
        {
            return;
        }
        foreach (WeaponSpecialButtonHelper button in gameManager.GetComponentsInChildren<WeaponSpecialButtonHelper>(true))
        {
            int i = IndexOf(button.GetMyNum());
            button.gameObject.SetActive(i >= 0);
            if (i >= 0)
            {
                abilities[i].button = button;
            }
        }
    }

    // abilityId -1 is a local request, checked against the cooldown; a remote one names the entry.
    public void UseAbility(int abilityType, int abilityId)
    {
        // For example, a local request for type 3 (Hack) on a player model resolves to entry 3. A
        // remote call with abilityId 3 uses entry 3 as sent.
        int i = abilityId >= 0 ? abilityId : IndexOf(abilityType);
        if (i < 0 || i >= abilities.Length)
        {
            return;
        }
        Ability ability = abilities[i];
        if (abilityId < 0)
        {
            // With cooldown 15 used at t = 10, readyTime becomes 25, and a request at t = 20 only
            // flashes the button's error.
            if (Time.time < ability.readyTime)
            {
                if (ability.button != null)
                {
                    ability.button.VisualiseError();
                }
                return;
            }
            ability.readyTime = Time.time + ability.cooldown;
            if (ability.button != null)
            {
                ability.button.VisualiseCooldown(ability.cooldown);
            }
            if (networkAgent != null)
            {
                // Sends the resolved index, so receivers take the remote branch and never re-send.
                networkAgent.SendAbilityRPC(abilityType, i);
            }
        }
        Apply(ability);
    }

    private void Apply(Ability ability)
    {
        if (ability.abilityType == SpecialAbility.Turrel_Healpack)
        {
            Transform place = spawnPoint != null ? spawnPoint : transform;
            if (networkAgent != null && !string.IsNullOrEmpty(ability.prefabName))
            {
                networkAgent.ClientSpawn(ability.prefabName, DroneModeControl.DefenceMode, place.position, place.rotation);
            }
            return;
        }
        if (ability.abilityType == SpecialAbility.Reflector)
        {
            if (characterStats != null)
            {
                characterStats.TurnOnForceField();
            }
            return;
        }
        // Only Time and Hack reach here. Targets are characters on another team, not bonuses,
        // within the radius, with an active and enabled Ai. The list is copied first, so
        // characters added or removed during the loop cannot break the iteration.
        int myTeamId = networkAgent != null ? networkAgent.TeamId : 0;
        foreach (SearchableCharacter sc in CharacterStats.searhableCharacters.ToArray())
        {
            if (sc.scTeamId == myTeamId || sc.scIsBonus || Vector3.Distance(sc.scTransform.position, transform.position) > ability.radius)
            {
                continue;
            }
            Ai ai = sc.GetComponent<Ai>();
            if (ai == null || !ai.isActiveAndEnabled)
            {
                continue;
            }
            if (ability.abilityType == SpecialAbility.Hack)
            {
                ai.Hack(myTeamId, ability.duration);
            }
            else
            {
                StartCoroutine(SlowCor(ai, ability.duration));
            }
        }
    }

    /// <summary>
    /// Slowdown is switched off after the duration. A destroyed Ai compares equal to null in Unity,
    /// so it is skipped.
    /// </summary>
    IEnumerator SlowCor(Ai ai, float duration)
    {
        ai.SlowDown(true);
        yield return new WaitForSeconds(duration);
        if (ai != null)
        {
            ai.SlowDown(false);
        }
    }

    /// <summary>
    /// Returns the first entry of that type, or -1 when there is none.
    /// </summary>
    private int IndexOf(int abilityType)
    {
        for (int i = 0; i < abilities.Length; i++)
        {
            if ((int)abilities[i].abilityType == abilityType)
            {
                return i;
            }
        }
        return -1;
    }
}
