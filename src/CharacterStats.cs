using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A character's health. The client controlling it applies damage (its force field absorbs first)
// and sends the health through NetworkAgent; the others show what they receive. At zero health it
// dies through NetworkAgent.Destroy, which credits the attacker.
public class CharacterStats : MonoBehaviour
{
    public static List<SearchableCharacter> searhableCharacters = new List<SearchableCharacter>();

    public float maxHealth = 100f;
    public float currentHealth;
    public int rewardScore = 10;
    public int rewardExp = 10;
    public bool isBase;
    public bool isBoss;
    public bool isKamikadze;
    public bool isInvisible;
    public GameObject deadBodyPrefab;
    public Slider healthSlider;
    public Image healthFill;
    public Color allyColor = Color.green;
    public Color enemyColor = Color.red;
    public Text levelText;

    private NetworkAgent networkAgent;
    private ForceField forceField;
    private SearchableCharacter searchable;
    private bool dead;

    private bool LocalControl
    {
        get { return networkAgent == null || networkAgent.LocalControl; }
    }

    void Awake()
    {
        networkAgent = GetComponent<NetworkAgent>();
        ComponentFinder componentFinder = GetComponent<ComponentFinder>();
        if (componentFinder != null)
        {
            forceField = componentFinder.forceField;
        }
        currentHealth = maxHealth;
        if (deadBodyPrefab != null)
        {
            deadBodyPrefab.CreatePool(1);
        }
    }

    void Start()
    {
        UpdateHealth(0f);
    }

    void OnEnable()
    {
        if (searchable != null && !dead && !searhableCharacters.Contains(searchable))
        {
            searhableCharacters.Add(searchable);
        }
        PlayerSpawner.OnPlayerTeamChange -= TeamChange; // SetSearhableCharacter runs this again: subscribe once
        PlayerSpawner.OnPlayerTeamChange += TeamChange;
    }

    void OnDisable()
    {
        searhableCharacters.Remove(searchable);
        PlayerSpawner.OnPlayerTeamChange -= TeamChange;
    }

    // The local player changed team: allies and enemies swap their bar colours.
    void TeamChange(int newTeamId)
    {
        ReInitializeHealthSlider();
    }

    // A new owner (master switch) takes over the last health it received.
    public void CheckLocalControl()
    {
        UpdateHealth(0f);
    }

    // Negative damage heals (healing beams).
    public void TakeDamage(float damage, Vector3 hitPos, Bullet.BulletType bulletType, int attackerId)
    {
        if (dead || !LocalControl)
        {
            return;
        }
        if (damage > 0f && forceField != null)
        {
            damage = forceField.Absorb(damage);
        }
        UpdateHealth(-damage);
        if (currentHealth <= 0f)
        {
            dead = true;
            if (networkAgent != null)
            {
                networkAgent.Destroy(attackerId);
            }
            else
            {
                CharacterDeath();
                Destroy(gameObject);
            }
        }
    }

    // The owner changes the health by change; elsewhere the received values are taken.
    public void UpdateHealth(float change)
    {
        if (LocalControl)
        {
            currentHealth = Mathf.Clamp(currentHealth + change, 0f, maxHealth);
            if (networkAgent != null)
            {
                networkAgent.CurrentHealth = currentHealth;
                networkAgent.MaxHealth = maxHealth;
            }
        }
        else
        {
            currentHealth = networkAgent.CurrentHealth;
            if (networkAgent.MaxHealth > 0f)
            {
                maxHealth = networkAgent.MaxHealth;
            }
        }
        if (healthSlider != null)
        {
            healthSlider.maxValue = maxHealth;
            healthSlider.value = currentHealth;
        }
    }

    public void Repair()
    {
        UpdateHealth(maxHealth);
    }

    public void TurnOnForceField()
    {
        if (forceField != null)
        {
            forceField.TurnOn();
        }
    }

    // Called once the NetworkAgent knows its ids (and again when they change).
    public void SetSearhableCharacter()
    {
        if (searchable == null)
        {
            searchable = new SearchableCharacter();
            searchable.scTransform = transform;
            searchable.csCharacterStats = this;
        }
        searchable.scPlayerId = networkAgent.PlayerId;
        searchable.scTeamId = networkAgent.TeamId;
        searchable.scIsPlayer = networkAgent.IsPlayer;
        searchable.scIsBase = isBase;
        searchable.scIsBoss = isBoss;
        searchable.scIsKamikadze = isKamikadze;
        searchable.IsInvisible = isInvisible;
        OnEnable();
        ReInitializeHealthSlider();
    }

    public void CharacterDeath()
    {
        dead = true;
        searhableCharacters.Remove(searchable);
        if (deadBodyPrefab != null)
        {
            deadBodyPrefab.Spawn(transform.position, transform.rotation);
        }
    }

    public int GetRewardScore()
    {
        return rewardScore;
    }

    public int GetRewardExp()
    {
        return rewardExp;
    }

    // Colours the bar by side and shows a player's level.
    public void ReInitializeHealthSlider()
    {
        if (networkAgent != null)
        {
            if (healthFill != null)
            {
                healthFill.color = networkAgent.TeamId == PlayerSpawner.TeamId ? allyColor : enemyColor;
            }
            if (levelText != null && networkAgent.IsPlayer)
            {
                levelText.text = NetworkScoreCounter.GetPlayerLevel(networkAgent.PlayerId).ToString();
            }
        }
        UpdateHealth(0f);
    }
}
