/*
 * Plays repeating lightning bursts on the main light: two or three short flashes, then an optional
 * thunder sound, then a random quiet gap. The light's intensity at enable is kept as the baseline
 * and is restored between bursts and on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeatherManagerStorm : MonoBehaviour
{
    public float maxStepTime;

    public Light mainGameLight;

    public AudioSource[] thunderSounds;

    private float effectOffLightPower;
    private float effectOnLightPower;

    private float partTime;

    private float lifetime;
    private float sunTime;

    private float lightningTime = 0.3f;

    private void OnEnable()
    {
        // Captured on every enable, so the baseline is whatever intensity the light has at that
        // moment.
        effectOffLightPower = mainGameLight.intensity;
        StartCoroutine(StormEffectCor());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        mainGameLight.intensity = effectOffLightPower;
    }

    private float GetNextRainTime()
    {
        // With maxStepTime 10, the gap lasts between 7 and 12 seconds.
        return Random.Range(0.7f, 1.2f) * maxStepTime; ;
    }

    float ratio;

    IEnumerator StormEffectCor()
    {
        while (true)
        {
            lifetime = 0;
            // The integer overload excludes its upper bound, so this gives 2 or 3 flashes.
            int numOfLightings = Random.Range(2, 4);
            for (int i = 0; i < numOfLightings; i++)
            {
                lifetime = 0;
                // Each flash lasts 0.15 to 0.45 seconds.
                partTime = Random.Range(0.5f,1.5f) * lightningTime;
                effectOnLightPower = Random.Range(5, 10f) * effectOffLightPower;
                while (lifetime < partTime)
                {
                    // The cosine runs from about 0 at the start up to 1 at the midpoint and back
                    // to about 0 at the end, so at the midpoint the full 5 to 10 times baseline is
                    // added.
                    ratio = 1f * Mathf.Cos(3.14f * (lifetime / partTime - 0.5f));
                    mainGameLight.intensity = effectOffLightPower + effectOnLightPower * ratio;
                    lifetime += Time.deltaTime;
                    yield return null;
                }
            }

            //sfx
            if (SettingsManager.enableSounds)
            {
                int soundIndex = Random.Range(0, thunderSounds.Length);
                // A null entry in the array skips the sound for that burst.
                if (thunderSounds[soundIndex] != null)
                {
                    thunderSounds[soundIndex].Play();
                }
            }


            sunTime = GetNextRainTime();

            lifetime = 0;
            mainGameLight.intensity = effectOffLightPower;

            while (lifetime < sunTime)
            {
                yield return null;
                lifetime += Time.deltaTime;
            }
            
        }
    }

}
