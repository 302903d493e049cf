/*
 * Loads player options from PlayerPrefs into static fields, binds them to the UI toggles, slider
 * and dropdowns, and applies each one. The options cover audio mixer volumes, joystick mode,
 * control scheme, look sensitivity, graphics features and a preferred network region. Each setter
 * writes its value back to PlayerPrefs and saves at once, so UI callbacks and the first pass in
 * Start share one path. Other code reads the static fields and subscribes to the two static
 * events. Start must run before the setters, since it resolves the joysticks, graphics helper and
 * menu flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

public class SettingsManager : MonoBehaviour
{
    public delegate void ThirdPersonModeChangeAction(bool enabled);
    /// <summary>
    /// Raised by SetThirdPersonMode with the new mode, including the first call from Start.
    /// </summary>
    public static event ThirdPersonModeChangeAction OnThirdPersonModeChange;

    public delegate void LookSensSettingsChangeAction(float sens);
    /// <summary>
    /// Raised through ApplyLookSensitivity whenever the sensitivity is set.
    /// </summary>
    public static event LookSensSettingsChangeAction OnLookSensSettingsChange;

    public Toggle musicToggle;
    public Toggle soundsToggle;
    public Toggle dynJoyToggle;
    public Toggle thirdPersonModeToggle;
    public Slider sensitivitySlider;
    public Dropdown graphicsDropdown;
    public Dropdown regionDropdown;
    public GameObject thirdPersonControls;
    public GameObject twinStickControlsLook;
    public GameObject twinStickControlsMove;

    [Space(10)]
    public AudioMixer masterMixer;

    private JoystickAdvanced joystickMove;
    private JoystickAdvanced joystickLook;
    private GraphicsSettingsHelper gsh;

    /// <summary>
    /// Static, so the values live across scenes and other classes can read them without a
    /// reference; beyond the defaults given here they are filled in by Start.
    /// </summary>
    public static bool enableSounds;
    public static bool enableMusic;
    public static bool enableDynJoystick;
    public static bool enableThirdPersonMode = true;
    /// <summary>
    /// Follows the user's sound choice, unlike enableSounds, which is forced off in the menu.
    /// </summary>
    public static bool enableClicks;

    public static int graphicsQualityLevel;

    public static float lookSensitivity;

    string ENABLE_SOUNDS = "enableSounds";
    string ENABLE_MUSIC = "enableMusic";
    string ENABLE_DYNAMIC_JOYSTICK = "enableDynJoy";
    string ENABLE_THIRD_PERSON_MODE = "enableThirdPerson";
    string GRAPHICS_QUALITY = "graphicsQuality";
    string REGION_KEY_MANUAL = "PUNCloudManualRegion";
    string REGION_KEY_AUTO = "PUNCloudBestRegion";
    string LOOK_SENSITIVITY = "lookSensitivity";

    string prefsRegionManual;
    bool isMenu;

    void Start()
    {
        if (graphicsDropdown != null)
        {
            // Assumes the graphics dropdown has at least three options, in the same order as
            // quality levels 0 to 2.
            graphicsDropdown.options[0].text = LocalisationManager.Translate("MinimumText");
            graphicsDropdown.options[1].text = LocalisationManager.Translate("MediumText");
            graphicsDropdown.options[2].text = LocalisationManager.Translate("MaximumText");
        }

        gsh = FindObjectOfType<GraphicsSettingsHelper>();

        isMenu = ObjectFinder.GetDemoMode();

        // First-run defaults: sounds, music and third-person mode on, dynamic joystick off,
        // graphics level 2, sensitivity 0.5.
        enableSounds = PlayerPrefs.GetInt(ENABLE_SOUNDS, 1) > 0 ? true : false;
        enableMusic = PlayerPrefs.GetInt(ENABLE_MUSIC, 1) > 0 ? true : false;
        enableDynJoystick = PlayerPrefs.GetInt(ENABLE_DYNAMIC_JOYSTICK, 0) > 0 ? true : false;
        graphicsQualityLevel = PlayerPrefs.GetInt(GRAPHICS_QUALITY, 2);
        // Read only here; UpdateRegionSettings uses this cached value and does not read the key
        // again.
        prefsRegionManual = PlayerPrefs.GetString(REGION_KEY_MANUAL, null);
        enableThirdPersonMode = PlayerPrefs.GetInt(ENABLE_THIRD_PERSON_MODE, 1) > 0 ? true : false;
        lookSensitivity = PlayerPrefs.GetFloat(LOOK_SENSITIVITY, 0.5f);

        if (twinStickControlsLook != null)
        {
            joystickLook = twinStickControlsLook.GetComponent<JoystickAdvanced>();
        }

        if (twinStickControlsMove != null)
        {
            joystickMove = twinStickControlsMove.GetComponent<JoystickAdvanced>();
        }

        if (musicToggle != null)
        {
            // Listeners are cleared before isOn is assigned so the assignment can't call a setter,
            // then added back once, so they never stack.
            musicToggle.onValueChanged.RemoveAllListeners();

            musicToggle.isOn = enableMusic;
            musicToggle.onValueChanged.AddListener(SetMusic);
        }

        // Called even without a toggle so the stored value still reaches the mixer.
        SetMusic(enableMusic);

        if (soundsToggle != null)
        {
            soundsToggle.onValueChanged.RemoveAllListeners();

            soundsToggle.isOn = enableSounds;
            soundsToggle.onValueChanged.AddListener(SetSounds);
        }

        SetSounds(enableSounds);

        if (dynJoyToggle != null)
        {
            dynJoyToggle.onValueChanged.RemoveAllListeners();

            dynJoyToggle.isOn = enableDynJoystick;
            dynJoyToggle.onValueChanged.AddListener(SetDynamicJoystick);
        }

        SetDynamicJoystick(enableDynJoystick);

        if (thirdPersonModeToggle != null)
        {
            thirdPersonModeToggle.onValueChanged.RemoveAllListeners();

            thirdPersonModeToggle.isOn = enableThirdPersonMode;
            thirdPersonModeToggle.onValueChanged.AddListener(SetThirdPersonMode);
        }

        SetThirdPersonMode(enableThirdPersonMode);

        if (sensitivitySlider != null)
        {
            sensitivitySlider.onValueChanged.RemoveAllListeners();

            sensitivitySlider.value = lookSensitivity;
            sensitivitySlider.onValueChanged.AddListener(SetSensitivity);
        }

        SetSensitivity(lookSensitivity);

        if (graphicsDropdown != null)
        {
            graphicsDropdown.onValueChanged.RemoveAllListeners();

            graphicsDropdown.value = graphicsQualityLevel;
            graphicsDropdown.onValueChanged.AddListener(GraphicsDropdownValChange);
        }

        SetGraphics(graphicsQualityLevel);

        if (regionDropdown != null)
        {
            regionDropdown.onValueChanged.RemoveAllListeners();

            // Labels and selection are loaded before the listener is attached, so loading them
            // writes no preference.
            UpdateRegionSettings();
            regionDropdown.onValueChanged.AddListener(RegionDropdownValChange);
        }

        if (isMenu)
        {
            enableSounds = false;
        }

        StartCoroutine(AudioMixerCor());
    }

    IEnumerator AudioMixerCor()
    {
        // Waits one frame, then calls SetMusic again so the mixer gets the stored music volume a
        // second time.
        yield return null;

        SetMusic(enableMusic);
    }

    public void SetSounds(bool _sfxEnabled)
    {
        enableSounds = _sfxEnabled;
        // The click flag copies the choice before the menu override, so clicks follow the user's
        // setting even in the menu.
        enableClicks = enableSounds;

        // The user's choice is saved before the override, so the menu never overwrites the stored
        // preference.
        PlayerPrefs.SetInt(ENABLE_SOUNDS, enableSounds ? 1 : 0);
        PlayerPrefs.Save();

        // disable sound effects in main menu
        if (isMenu)
        {
            enableSounds = false;
        }
    }

    public void SetMusic(bool _musicEnabled)
    {
        enableMusic = _musicEnabled;

        PlayerPrefs.SetInt(ENABLE_MUSIC, enableMusic ? 1 : 0);
        PlayerPrefs.Save();

        // 0.001 is about -60 dB in ApplyMusicVolume, below its -25 dB cutoff, so disabled music
        // ends up at -80 dB.
        ApplyMusicVolume(enableMusic ? 1f : 0.001f);
    }

    public void SetDynamicJoystick(bool _dynJoyOn)
    {
        enableDynJoystick = _dynJoyOn;

        if (joystickLook != null)
        {
            // Dynamic mode on means both sticks are told not to be static.
            joystickLook.SetStaticJoystick(!enableDynJoystick);
        }

        if (joystickMove != null)
        {
            joystickMove.SetStaticJoystick(!enableDynJoystick);
        }

        PlayerPrefs.SetInt(ENABLE_DYNAMIC_JOYSTICK, enableDynJoystick ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void ThirdPersonModeSwitch()
    {
        enableThirdPersonMode = !enableThirdPersonMode;

        if(thirdPersonModeToggle != null)
        {
            // Listeners are removed while the toggle is synced, so SetThirdPersonMode runs once,
            // from the call below, and not also from the toggle event.
            thirdPersonModeToggle.onValueChanged.RemoveAllListeners();
            thirdPersonModeToggle.isOn = enableThirdPersonMode;
            thirdPersonModeToggle.onValueChanged.AddListener(SetThirdPersonMode);
        }

        SetThirdPersonMode(enableThirdPersonMode);
    }

    public void SetThirdPersonMode(bool _enableThirdPersonMode)
    {
        enableThirdPersonMode = _enableThirdPersonMode;

        if (enableThirdPersonMode)
        {
            // Third-person mode hides the twin-stick look control and shows the touch pad; the
            // other mode does the reverse. Either way the move stick is left alone.
            if (twinStickControlsLook != null)
            {
                twinStickControlsLook.SetActive(false);
            }

            if (thirdPersonControls != null)
            {
                thirdPersonControls.SetActive(true);
                // Virtual axes are created again on each switch, for the control that was just
                // activated.
                thirdPersonControls.GetComponent<MyTouchPad>().CreateVirtualAxes();
            }
        }
        else
        {
            if (thirdPersonControls != null)
            {
                thirdPersonControls.SetActive(false);
            }

            if (twinStickControlsLook != null)
            {
                twinStickControlsLook.SetActive(true);
                twinStickControlsLook.GetComponent<JoystickAdvanced>().CreateVirtualAxes();
            }
        }
        
        // A static event with no subscribers is null, so it is checked before raising.
        if (OnThirdPersonModeChange != null)
        {
            OnThirdPersonModeChange(enableThirdPersonMode);
        }

        PlayerPrefs.SetInt(ENABLE_THIRD_PERSON_MODE, enableThirdPersonMode ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void GraphicsDropdownValChange(int _graphicsLevel)
    {
        // With no dropdown assigned, the change is ignored, including the preference write.
        if (graphicsDropdown != null)
        {
            graphicsQualityLevel = _graphicsLevel;

            PlayerPrefs.SetInt(GRAPHICS_QUALITY, graphicsQualityLevel);
            PlayerPrefs.Save();

            SetGraphics(graphicsQualityLevel);
        }
    }

    public void SetSensitivity(float _lookSensitivity)
    {
        lookSensitivity = _lookSensitivity;

        PlayerPrefs.SetFloat(LOOK_SENSITIVITY, lookSensitivity);
        PlayerPrefs.Save();

        ApplyLookSensitivity(lookSensitivity);
    }

    public void RegionDropdownValChange(int _regionManualNum)
    {
        if (regionDropdown != null)
        {
            // Index 8 means no manual region, so the manual key is set to null.
            if (_regionManualNum == 8)
            {
                PlayerPrefs.SetString(REGION_KEY_MANUAL, null);
            }
            else
            {
                string autoRegion = PlayerPrefs.GetString(REGION_KEY_AUTO, string.Empty);

                string newRegion = GetRegionToken(_regionManualNum);

                // Choosing the region that matches the stored best region also clears the manual
                // key, so one is kept only when it differs. With auto region "eu", choosing index
                // 0 gives "eu", which clears it.
                if (newRegion == autoRegion)
                {
                    PlayerPrefs.SetString(REGION_KEY_MANUAL, null);
                }
                else
                {
                    PlayerPrefs.SetString(REGION_KEY_MANUAL, newRegion);
                }
            }

            PlayerPrefs.Save();
        }
    }

    public void UpdateRegionSettings()
    {
        if (regionDropdown != null)
        {
            // Index 8 is the fallback entry, and GetRegionNum also returns 8 for any unknown
            // token, so the dropdown needs at least nine options.
            int autoRegionNum = 8;

            string autoRegion = PlayerPrefs.GetString(REGION_KEY_AUTO, string.Empty);

            if (!string.IsNullOrEmpty(autoRegion))
            {
                autoRegionNum = GetRegionNum(autoRegion);

                // The suffix goes on the option itself, so a caption copied from that option below
                // shows it too.
                regionDropdown.options[autoRegionNum].text = regionDropdown.options[autoRegionNum].text + " (AUTO)";
            }

            // A stored manual region comes first. Otherwise the auto region is selected, and with
            // neither, index 8.
            if (!string.IsNullOrEmpty(prefsRegionManual))
            {
                int manualRegionNum = GetRegionNum(prefsRegionManual);

                regionDropdown.value = manualRegionNum;
                regionDropdown.captionText.text = regionDropdown.options[manualRegionNum].text;
            }
            else
            {
                if (!string.IsNullOrEmpty(autoRegion))
                {
                    regionDropdown.value = autoRegionNum;
                    regionDropdown.captionText.text = regionDropdown.options[autoRegionNum].text;
                }
                else
                {
                    regionDropdown.value = 8;
                }
            }
        }
    }

    public void ApplySoundsVolume(float _volume)
    {
        float temp;

        // Converts a linear volume to decibels: 1 gives 0 dB, 0.5 about -6 dB and 0.1 gives -20
        // dB.
        temp = 20f * Mathf.Log10(_volume);

        // Anything below -25 dB, meaning volumes under about 0.056, including 0, whose log is
        // negative infinity, is set to -80 dB and the flag is cleared.
        if (temp < -25)
        {
            temp = -80f;

            enableSounds = false;
        }
        else
        {
            enableSounds = true;
        }

        // The name must match a parameter exposed on masterMixer.
        masterMixer.SetFloat("sfxVol", temp);
    }

    public void ApplyMusicVolume(float _volume)
    {
        float temp;

        temp = 20f * Mathf.Log10(_volume);

        // Same cutoff as for sound effects: SetMusic's 0.001 gives -60 dB, so it becomes -80 and
        // enableMusic is cleared.
        if (temp < -25)
        {
            temp = -80f;

            enableMusic = false;
        }
        else
        {
            enableMusic = true;
        }

        masterMixer.SetFloat("musicVol", temp);
    }

    public void ApplyLookSensitivity(float _sensitivity)
    {
        if (OnLookSensSettingsChange != null)
        {
            OnLookSensSettingsChange(_sensitivity);
        }
    }

    void SetGraphics(int qualityLevel)
    {
        // Level 2 turns on shadows, weather and high-quality water; 1 drops shadows; 0 turns all
        // three off. Any other value turns on shadows and weather and leaves water as it was.
        switch (qualityLevel)
        {
            case 2:
                EnableShadows(true);
                EnableWeather(true);
                EnableHighSettingsWater(true);
                break;
            case 1:
                EnableShadows(false);
                EnableWeather(true);
                EnableHighSettingsWater(true);
                break;
            case 0:
                EnableShadows(false);
                EnableWeather(false);
                EnableHighSettingsWater(false);
                break;
            default:
                EnableShadows(true);
                EnableWeather(true);
                break;
        }
    }

    void EnableShadows(bool enable)
    {
        // Each helper call is skipped when Start found no GraphicsSettingsHelper.
        if (gsh != null)
        {
            gsh.EnableShadows(enable);
        }
    }

    void EnableWeather(bool enable)
    {
        if (gsh != null)
        {
            gsh.EnableWeather(enable);
        }
    }

    void EnableHighSettingsWater(bool enable)
    {
        if (gsh != null)
        {
            gsh.EnableHighSettingsWater(enable);
        }
    }

    string GetRegionToken(int listNum)
    {
        // Indices 0 to 7 map to region tokens in dropdown order; GetRegionNum does the reverse.
        // Any other index returns null.
        switch(listNum)
        {
            case 0:
                return "eu";
            case 1:
                return "us";
            case 2:
                return "sa";
            case 3:
                return "asia";
            case 4:
                return "kr";
            case 5:
                return "au";
            case 6:
                return "in";
            case 7:
                return "ru";
            default:
                return null;
        }
    }

    int GetRegionNum(string region)
    {
        // Unknown or empty tokens map to 8, the fallback entry.
        switch (region)
        {
            case "eu":
                return 0;
            case "us":
                return 1;
            case "sa":
                return 2;
            case "asia":
                return 3;
            case "kr":
                return 4;
            case "au":
                return 5;
            case "in":
                return 6;
            case "ru":
                return 7;
            default:
                return 8;
        }
    }
}
