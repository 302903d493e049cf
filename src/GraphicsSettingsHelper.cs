/*
 * Each method switches one graphics feature on or off: the global shadow setting together with
 * each light's shadow mode, the WeatherManager, and a pair of water objects of which exactly one
 * is active.
 */
using UnityEngine;

// Applies SettingsManager's graphics level: shadows, the weather cycle and the high quality water.
public class GraphicsSettingsHelper : MonoBehaviour
{
    public Light[] shadowLights;
    public WeatherManager weatherManager;
    public GameObject highSettingsWater;
    public GameObject lowSettingsWater;

    public void EnableShadows(bool enable)
    {
        QualitySettings.shadows = enable ? ShadowQuality.All : ShadowQuality.Disable;

        // Without assigned lights the scene's directional lights cast the shadows.
        bool findLights = shadowLights == null || shadowLights.Length == 0;
        // FindObjectsOfType returns only active lights; lights that were assigned are switched
        // whatever their type.
        Light[] lights = findLights ? FindObjectsOfType<Light>() : shadowLights;
        for (int i = 0; i < lights.Length; i++)
        {
            if (lights[i] != null && (!findLights || lights[i].type == LightType.Directional))
            {
                lights[i].shadows = enable ? LightShadows.Soft : LightShadows.None;
            }
        }
    }

    public void EnableWeather(bool enable)
    {
        if (weatherManager == null)
        {
            // Looked up once and kept; if none exists, the call does nothing.
            weatherManager = FindObjectOfType<WeatherManager>();
        }
        if (weatherManager != null)
        {
            weatherManager.EnableWeatherManager(enable);
        }
    }

    public void EnableHighSettingsWater(bool enable)
    {
        if (highSettingsWater != null)
        {
            // The two water objects are always set opposite to each other.
            highSettingsWater.SetActive(enable);
        }
        if (lowSettingsWater != null)
        {
            lowSettingsWater.SetActive(!enable);
        }
    }
}
