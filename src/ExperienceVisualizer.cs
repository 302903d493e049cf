using System;
using UnityEngine;

// Player level from experience: players start at level 1, level 2 needs the start level
// experience and each next level levelRiseSpeed times more than the one before. The constants come from RemoteSettingsManager.
public static class ExperienceVisualizer
{
    public static int maxLevel = 50;

    public static int GetCurrentLevel()
    {
        int exp = CrystalsManager.ExperienceCount;
        float levelExp = GetStartLevelExp();
        float riseSpeed = GetLevelRiseSpeed();
        float total = 0;
        int level = 1;

        while (level < maxLevel && exp >= total + levelExp)
        {
            total += levelExp;
            levelExp *= riseSpeed;
            level++;
        }
        return level;
    }

    // Experience needed to reach maxLevel, or the highest level an int experience count can reach
    // when the remote constants make maxLevel need more.
    public static int GetMaxExpCount()
    {
        float levelExp = GetStartLevelExp();
        float riseSpeed = GetLevelRiseSpeed();
        float total = 0;

        for (int i = 1; i < maxLevel && total + levelExp < int.MaxValue; i++)
        {
            total += levelExp;
            levelExp *= riseSpeed;
        }
        return Mathf.CeilToInt(total);
    }

    static float GetStartLevelExp()
    {
        int value;
        if (Int32.TryParse(ReadConst(RemoteSettingsManager.progrConstCountK), out value) && value > 0)
        {
            return value;
        }
        return RemoteSettingsManager.defaultStartExpCount;
    }

    static float GetLevelRiseSpeed()
    {
        float value;
        if (float.TryParse(ReadConst(RemoteSettingsManager.progrConstSpeedK), out value) && value >= 1f)
        {
            return value;
        }
        return RemoteSettingsManager.defaultLevelRiseSpeed;
    }

    static string ReadConst(string key)
    {
        if (!PlayerPrefs.HasKey(key))
        {
            return null;
        }
        try
        {
            return Assets.Scripts.Common.B64X.Decrypt(PlayerPrefs.GetString(key), CrystalsManager.ep);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
