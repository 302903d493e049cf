/*
 * Keeps the crystal and experience totals in memory, loading them from PlayerPrefs on first use
 * and writing each change back as a string encrypted with ep. Values never go below zero. Crystal
 * changes are saved to disk at once and announced through OnChangeCrystalsCount; experience
 * changes are only written to PlayerPrefs unless SetExperienceCount is asked to save.
 */
using System;
using UnityEngine;

// Crystal and experience counts, kept in PlayerPrefs encrypted with ep the way
// RemoteSettingsManager keeps its progression constants.
public static class CrystalsManager
{
    public delegate void ChangeCrystalsCount(int change);
    public static event ChangeCrystalsCount OnChangeCrystalsCount;

    /// <summary>
    /// Store and Load both use this key, so the MenuManager values it is built from must be the
    /// same when a value is read as when it was written.
    /// </summary>
    public static string ep { get { return "c9S" + MenuManager.MidState + MenuManager.EndState; } }

    static string crystalsCountK = "CrystalsCountK";
    static string experienceCountK = "ExperienceCountK";

    static bool initialised;
    static int crystals;
    static int experience;

    public static int CrystalsCount
    {
        get
        {
            CheckInitialised();
            return crystals;
        }
    }

    public static int ExperienceCount
    {
        get
        {
            CheckInitialised();
            return experience;
        }
    }

    public static void Initialise()
    {
        crystals = Load(crystalsCountK);
        experience = Load(experienceCountK);
        initialised = true;
    }

    public static void changeCrystalsCount(int change)
    {
        CheckInitialised();
        // Clamped at zero: 30 crystals with a change of -50 stores 0, yet listeners still receive
        // -50.
        crystals = Mathf.Max(0, crystals + change);
        Store(crystalsCountK, crystals);
        PlayerPrefs.Save();

        if (OnChangeCrystalsCount != null)
        {
            OnChangeCrystalsCount(change);
        }
    }

    public static void ChangeExperienceCount(int change)
    {
        CheckInitialised();
        experience = Mathf.Max(0, experience + change);
        // There is no PlayerPrefs.Save here, so the new value reaches disk only on a later save.
        Store(experienceCountK, experience);
    }

    public static void SetExperienceCount(int count, bool save)
    {
        CheckInitialised();
        experience = Mathf.Max(0, count);
        Store(experienceCountK, experience);

        if (save)
        {
            PlayerPrefs.Save();
        }
    }

    static void CheckInitialised()
    {
        if (!initialised)
        {
            Initialise();
        }
    }

    static int Load(string key)
    {
        int value;
        // A missing key reads as 0 without a warning.
        if (!PlayerPrefs.HasKey(key))
        {
            return 0;
        }

        try
        {
            string s = Assets.Scripts.Common.B64X.Decrypt(PlayerPrefs.GetString(key), ep);
            if (Int32.TryParse(s, out value))
            {
                return value;
            }
        }
        catch (FormatException)
        {
        }
        // Reached when decryption throws FormatException or the text is not an integer; other
        // exception types are not caught.
        Debug.LogWarning("CrystalsManager: unreadable value under " + key + ", using 0");
        return 0;
    }

    static void Store(string key, int value)
    {
        PlayerPrefs.SetString(key, Assets.Scripts.Common.B64X.Encrypt(value.ToString(), ep));
    }
}
