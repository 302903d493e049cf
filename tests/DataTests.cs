/*
 * Checks code outside the frame loop: the B64X cipher and encoder, the XML stats loaders, the
 * system-language helper and the scene's character registries. The assembly attribute below runs
 * the facts one at a time. These tests need that because they change environment variables and
 * statics that other tests read. Scratch gives each run its own prefs path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Common;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Job 26: B64X, the XML stats containers read through the program's Resources, the system language's code and
// the scene's character helpers.
public class DataTests
{
    [Fact]
    public void Job26_B64XTheContainersXmlAndTheCharacterHelpers()
    {
        // The same key must restore the text, and Encode and Decode must round-trip without any
        // key.
        string enc = B64X.Encrypt("12345", "key");
        Assert.NotEqual("12345", enc);
        Assert.Equal("12345", B64X.Decrypt(enc, "key"));
        Assert.Equal("level 3", B64X.Decode(B64X.Encode("level 3")));

        MapStatsContainer maps = MapStatsContainer.Load("Data/maps");
        Assert.Equal(2, maps.MapStatsList.Count);
        Assert.Equal("m1", maps.MapStatsList[0].CSIndex);
        Assert.Equal(250, maps.MapStatsList[0].Price);

        LevelsPVEStats level = LevelsPVEStatsContainer.Load("Data/levels").LevelsPVEStatsList[0];
        Assert.Equal(2, level.Lindex);
        Assert.Equal(9, level.MaxWaveNum);
        Assert.Equal(3, level.BossWaveEvery);

        // The variable is saved first and restored in finally, so a failing assertion still leaves
        // LANGUAGE unchanged for later tests.
        string lang = Environment.GetEnvironmentVariable("LANGUAGE");
        Environment.SetEnvironmentVariable("LANGUAGE", "de_DE.UTF-8");
        try
        {
            Assert.Equal("de", LanguageHelper.Get2LetterISOCodeFromSystemLanguage());
            Environment.SetEnvironmentVariable("LANGUAGE", "da_DK.UTF-8");
            Assert.Equal("da", LanguageHelper.Get2LetterISOCodeFromSystemLanguage());
        }
        finally { Environment.SetEnvironmentVariable("LANGUAGE", lang); }

        Commands.Run(new[] { "load game_level0", "frames 2" }, Scratch.File());
        ActiveCharactersHelper helper = EngineLoop.All<ActiveCharactersHelper>().Single();
        Transform turret = GameObject.Find("EnemyTurret0").transform;
        ActiveCharactersHelper.AddToActiveCharacters("Enemy", turret);
        // Reads the private activeCharacters field by reflection to see the turret listed under
        // the key Enemy.
        var kept = (Dictionary<string, List<Transform>>)typeof(ActiveCharactersHelper).GetField("activeCharacters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper);
        Assert.Equal(new[] { turret }, kept["Enemy"]);
        // Assert.Same checks identity: the checker must hold the very list CharacterStats exposes,
        // not a copy.
        Assert.Same(CharacterStats.searhableCharacters, EngineLoop.All<SCchecker>().Single().searhcbleCharacrers);
    }
}

// A new scratch file's path beside the test binaries (cleaned with the build output, not left in /tmp).
static class Scratch
{
    public static string File()
    {
        string dir = System.IO.Path.Combine(System.AppContext.BaseDirectory, "scratch");
        System.IO.Directory.CreateDirectory(dir);
        // The N format gives 32 hex digits without hyphens; only the folder is created here, not
        // the file.
        return System.IO.Path.Combine(dir, System.Guid.NewGuid().ToString("N") + ".txt");
    }
}
