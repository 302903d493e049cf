/*
 * Runs one coroutine per effect index for as long as that effect's end time lies ahead.
 * ApplyEffect starts that coroutine only when none is running. A repeated hit only moves the end
 * time and replaces the power and attacker, which the running loop reads again on every tick.
 * Value 0 and values above 4 are ignored. Disabling the component stops every loop and clears the
 * end times, so the next hit starts afresh.
 */
using System.Collections;
using UnityEngine;

// Lasting effects of special bullets on this character: frost slows it, fire and acid burn power
// per second, healing restores power per second, each for its time (a new hit restarts the time).
// effectObjects, indexed by the effect, are shown while it lasts.
public class SpecialBulletEffectApplyer : MonoBehaviour
{
    public float tickTime = 0.5f;
    public GameObject[] effectObjects = new GameObject[0];

    /// <summary>
    /// Indexed by the BulletSpecialEffect value; with five slots only values 1 to 4 can take
    /// effect.
    /// </summary>
    private float[] endTime = new float[5];
    private float[] power = new float[5];
    private int[] attacker = new int[5];
    private CharacterStats characterStats;
    private Ai ai;
    private PlayerController playerController;

    void Awake()
    {
        characterStats = GetComponent<CharacterStats>();
        ai = GetComponent<Ai>();
        playerController = GetComponent<PlayerController>();
    }

    public void ApplyEffect(Bullet.BulletSpecialEffect effect, float effectPower, float effectTime, int attackerId)
    {
        int i = (int)effect;
        // Inactive objects are skipped because StartCoroutine needs an active game object.
        if (i <= 0 || i >= endTime.Length || !isActiveAndEnabled)
        {
            return;
        }
        // Read before the end time is overwritten. A loop that is already running picks up the new
        // end time by itself, so starting a second one would double the ticks.
        bool running = Time.time < endTime[i];
        endTime[i] = Time.time + effectTime;
        power[i] = effectPower;
        attacker[i] = attackerId;
        if (!running)
        {
            // With a zero or negative time the loop checks its condition once and ends at once:
            // the effect flashes on and off with no tick.
            StartCoroutine(EffectCor(effect));
        }
    }

    IEnumerator EffectCor(Bullet.BulletSpecialEffect effect)
    {
        int i = (int)effect;
        ShowEffect(i, true);
        if (effect == Bullet.BulletSpecialEffect.Frost)
        {
            Slow(true);
        }
        while (Time.time < endTime[i])
        {
            // The time check comes before the wait, so the last tick can land after the end time.
            // Example: a hit at 0 with time 1.1 and tickTime 0.5 ticks at 0.5, 1.0 and 1.5.
            yield return new WaitForSeconds(tickTime);
            if (characterStats == null)
            {
                continue;
            }
            if (effect == Bullet.BulletSpecialEffect.Healing)
            {
                characterStats.UpdateHealth(power[i] * tickTime);
            }
            else if (effect != Bullet.BulletSpecialEffect.Frost)
            {
                // Power is per second: power 10 with tickTime 0.5 deals 5 per tick, credited to
                // the attacker of the latest hit.
                characterStats.TakeDamage(power[i] * tickTime, transform.position, Bullet.BulletType.Energy, attacker[i]);
            }
        }
        if (effect == Bullet.BulletSpecialEffect.Frost)
        {
            Slow(false);
        }
        ShowEffect(i, false);
    }

    void Slow(bool slow)
    {
        if (ai != null && ai.isActiveAndEnabled)
        {
            ai.SlowDown(slow);
        }
        if (playerController != null && playerController.isActiveAndEnabled)
        {
            // Frost sets the speed to 60% of MaxSpeed, and ending it restores MaxSpeed itself
            // rather than the speed the player had before.
            playerController.PlayerSpeed = slow ? playerController.MaxSpeed * 0.6f : playerController.MaxSpeed;
        }
    }

    void ShowEffect(int i, bool show)
    {
        if (i < effectObjects.Length && effectObjects[i] != null)
        {
            effectObjects[i].SetActive(show);
        }
    }

    void OnDisable()
    {
        StopAllCoroutines();
        // Zeroed end times make the next ApplyEffect see no running loop, which matters because
        // the coroutines were just stopped.
        for (int i = 0; i < endTime.Length; i++)
        {
            endTime[i] = 0f;
        }
    }
}
