/*
 * Cycles a weather effect forever between a clear phase and an effect phase, with random lengths
 * taken from maxStepTime. Each effect phase is split into tenths: one tenth dims the main light,
 * eight tenths run at full effect and one tenth restores the light. Emission is then zeroed, and
 * the effect object stays active until the longest particle start lifetime has passed, so live
 * particles can expire before it is hidden. MyParticleSystem keeps each emitter's emission module
 * and starting rate so emission can be stopped and restored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    public float maxStepTime;

    public GameObject weatherEffect;
    public Light mainGameLight;

    public float effectOffLightPower;
    public float effectOnLightPower;

    private float nextRainTime;
    private float partTime;
    private float endTime;

    private float lifetime;
    private float rainTime;
    private float sunTime;

    private float LightPower;
    private float difLightPower;

    private float psDisableLifetime;
    private float maxPsLifeTime;

    private bool isRain = false;
    private bool changeLight;

    List<MyParticleSystem> particleEmitters = new List<MyParticleSystem>();

    private void OnEnable()
    {
        // Positive when the clear light is brighter; for example off 1.2 and on 0.4 give 0.8.
        difLightPower = effectOffLightPower - effectOnLightPower;
        
        // The emitter list and maxPsLifeTime are built only on the first enable, so a re-enable
        // does not add duplicates.
        if (particleEmitters.Count == 0)
        foreach (var ps in weatherEffect.GetComponentsInChildren<ParticleSystem>(true))
        {
            particleEmitters.Add(new MyParticleSystem(ps));
            // Only the constant start lifetime is compared.
            if (ps.main.startLifetime.constant > maxPsLifeTime)
            {
                maxPsLifeTime = ps.main.startLifetime.constant;
            }
        }
        weatherEffect.SetActive(false);
        // Without a light, every light fade is skipped, but the effect timing still runs.
        changeLight = mainGameLight != null;
        StartCoroutine(WeatherChangeCor());
        
    }

    IEnumerator WeatherChangeCor()
    {
        while (true)
        {
            //sun state
            sunTime = GetNextRainTime();

            lifetime = 0;
            // The clear phase starts at full clear brightness.
            LightPower = effectOffLightPower;
            if (changeLight)
            { 
                mainGameLight.intensity = LightPower;
            }

            yield return new WaitForSeconds(sunTime);

            //effect wake up state
            rainTime = GetNextRainTime();

            lifetime = 0;
            partTime = rainTime / 10;

            if (changeLight)
            {
                while (lifetime < partTime)
                {
                    // With off 1.2 and on 0.4, halfway through partTime this gives 0.8. The
                    // increment comes after the yield, so the last frame may stop just short of
                    // the on value.
                    LightPower = effectOffLightPower - difLightPower * (lifetime / partTime);
                    mainGameLight.intensity = LightPower;
                    yield return null;
                    lifetime += Time.deltaTime;
                }
            }

            // This re-enables emission and restores the starting rate that DisableEmission set to
            // zero in the previous cycle.
            foreach (var ps in particleEmitters)
            {
                ps.EnablePS();
            }
            weatherEffect.SetActive(true);

            lifetime = 0;
            partTime = rainTime / 10;
            // The full effect holds for eight of the ten parts of rainTime.
            while (lifetime < (partTime * 8))
            {
                yield return null;
                lifetime += Time.deltaTime;
            }

            //effect sleep state
            lifetime = 0;
            partTime = rainTime / 10;
            if (changeLight)
            { 
                while (lifetime < partTime)
                {
                    // This mirrors the dimming step, rising from the on value back towards the off
                    // value.
                    LightPower = effectOnLightPower + difLightPower * (lifetime / partTime);
                    mainGameLight.intensity = LightPower;
                    yield return null;
                    lifetime += Time.deltaTime;
                }
            }

            foreach (var ps in particleEmitters)
            {
                // A zero rate stops new particles but leaves live ones, which the wait below lets
                // expire.
                ps.DisableEmission();
            }

            lifetime = 0;
            while (lifetime< maxPsLifeTime)
            {
                yield return null;
                lifetime += Time.deltaTime;
            }

            weatherEffect.SetActive(false);
            
        }

    }

    public void EnableWeatherManager(bool enable)
    {
        if (enable == false)
        {
            if (this.enabled)
            {
                // Disabling only the component does not stop its coroutines, so they are stopped
                // here before any later OnEnable starts a new one.
                StopAllCoroutines();
                weatherEffect.SetActive(false);
                if (changeLight)
                {
                    mainGameLight.intensity = effectOffLightPower;
                }
                this.enabled = false;
            }
        }

        if (enable == true)
        {
            if (this.enabled == false)
                this.enabled = true;
        }
    }

    private float GetNextRainTime()
    {
        // With maxStepTime 60, a phase lasts between 36 and 60 seconds.
        nextRainTime = Random.Range(0.6f, 1f) * maxStepTime;
        return nextRainTime;
    }

}

/// <summary>
/// Wraps one particle system so its emission can be stopped and restarted at its original rate.
/// </summary>
public class MyParticleSystem
{
    public ParticleSystem ps;
    ParticleSystem.EmissionModule emissionModule;
    float startEmRate; 

    public MyParticleSystem(ParticleSystem newPs)
    {
        ps = newPs;
        // EmissionModule is a struct that refers back to the particle system, so setting
        // properties on this cached copy changes the system itself.
        emissionModule = ps.emission;
        startEmRate = emissionModule.rateOverTime.constant;
    }

    public void DisableEmission()
    {
        emissionModule.rateOverTime = 0;
    }

    public void EnablePS()
    {
        emissionModule.enabled = true;
        emissionModule.rateOverTime = startEmRate;
    }

}
