/*
 * Drives the host through typed commands and checks world effects, audio mixing, player-model
 * behaviour, the stored launch day and remote settings. Each fact starts a host run with its own
 * scratch prefs file. It then keeps stepping that same running game with Commands.Execute or
 * Commands.Frames and inspects live objects found through EngineLoop. Seconds is the shared clock:
 * it ends a wait early once the awaited effect has happened.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using UnityStandardAssets.Effects;
using Xunit;

// Jobs 23-25 through the host: world effects, server time, remote settings.
public class EffectsTests
{
    /// <summary>
    /// A fresh prefs file per run keeps values saved by earlier facts out of this one.
    /// </summary>
    static string Run(params string[] lines)
    {
        string prefs = Scratch.File();
        return Commands.Run(lines, prefs);
    }

    /// <summary>
    /// First live instance the engine loop reports; First throws if there is none.
    /// </summary>
    static T One<T>() where T : class { return EngineLoop.All<T>().First(); }

    /// <summary>
    /// Steps whole frames, so the returned time can pass s by up to one frame; with until given, it
    /// stops at the first check where until returns true.
    /// </summary>
    static float Seconds(float s, Func<bool> until = null)
    {
        float t0 = Time.time;
        while (Time.time - t0 < s && (until == null || !until())) Commands.Frames(1);
        return Time.time - t0;
    }

    [Fact]
    public void Job23_WeatherCycleShowsTheRainTracksFollowTheDrivenSpeedShellsReturnToThePoolAndADeadBodyStopsCollidingAfterItsPhysicsTimeAndReturnsToThePool()
    {
        string prefs = Scratch.File();
        File.WriteAllLines(prefs, new[] { "i\tplayerKey\t0", "i\tenableThirdPerson\t0" });
        Commands.Run(new[] { "load game_level0", "frames 2" }, prefs);
        WeatherManager w = One<WeatherManager>();
        Light sun = w.mainGameLight;
        Assert.Equal("Sun", sun.name);
        Assert.False(w.weatherEffect.activeSelf);
        // Waits up to 25 s of game time for the rain to start; the next assertion fails if it
        // never did.
        Seconds(25f, () => w.weatherEffect.activeSelf);
        Assert.True(w.weatherEffect.activeSelf);
        // While raining, the sun must sit at effectOnLightPower with 0.02 of slack, below the dry
        // value.
        Assert.InRange(sun.intensity, w.effectOnLightPower, w.effectOnLightPower + 0.02f);
        Assert.True(sun.intensity < w.effectOffLightPower);
        Seconds(25f, () => !w.weatherEffect.activeSelf);
        Assert.False(w.weatherEffect.activeSelf);
        Assert.Equal(w.effectOffLightPower, sun.intensity, 2);
        // Switched off and on after a rain, the next rain falls at its own rate.
        w.EnableWeatherManager(false);
        w.EnableWeatherManager(true);
        Seconds(25f, () => w.weatherEffect.activeSelf);
        // Every particle system under the effect must emit at a positive rate, so a re-enabled
        // manager must not bring a rain with zero emission.
        Assert.All(w.weatherEffect.GetComponentsInChildren<ParticleSystem>(), p => Assert.True(p.emission.rateOverTime.constant > 0));

        // Model 0 runs on tracks and its rifle ejects shells.
        foreach (string c in new[] { "click RespawnButton", "frames 15", "axis Vertical 1", "seconds 1" }) Commands.Execute(c);
        TankTrackControl tracks = PlayerSpawner.myActivePlayer.GetComponentInChildren<TankTrackControl>();
        // After one second of full throttle the tracks run faster than 2 and the scrolled texture
        // offset is past -1.
        Assert.True(tracks.Speed > 2f && tracks.rend.material.mainTextureOffset.x < -1f);
        // Engine volume follows speed / 5: a speed of 3 gives 0.6, compared to three decimals.
        Assert.Equal(tracks.Speed / 5f, tracks.engineAudio.volume, 3);
        foreach (string c in new[] { "axis Vertical 0", "seconds 1", "axis HorizontalLook 1", "frames 3", "axis HorizontalLook 0" }) Commands.Execute(c);
        Assert.True(tracks.Speed < 0.1f);
        ShellLifetime shell = One<ShellLifetime>();
        // The shell must leave the scene within 1.5 s and be parented back under the ObjectPool
        // object.
        Seconds(1.5f, () => !shell.gameObject.activeSelf);
        Assert.Equal("ObjectPool", shell.transform.parent.name);

        // An enemy's dead body collides for its physics time, then waits in the pool.
        CharacterStats enemy = EngineLoop.All<CharacterStats>().First(c => c.deadBodyPrefab != null && !c.GetComponent<NetworkAgent>().IsPlayer);
        enemy.TakeDamage(1e6f, enemy.transform.position, Bullet.BulletType.Ballistic, 0);
        Commands.Frames(1);
        DeadBodyLifetime body = One<DeadBodyLifetime>();
        Collider col = body.GetComponentInChildren<Collider>();
        // The body still collides at 1.4 s and has stopped by 1.6 s, so its physics time lies
        // between the two; about 3.1 s after death it is inactive in the pool.
        Seconds(1.4f);
        Assert.True(col.enabled);
        Seconds(0.2f);
        Assert.False(col.enabled);
        Seconds(1.5f);
        Assert.False(body.gameObject.activeSelf);
        Assert.Equal("ObjectPool", body.transform.parent.name);
        // The next death takes the same body from the pool, colliding again.
        EngineLoop.All<CharacterStats>().First(c => c.deadBodyPrefab != null && !c.GetComponent<NetworkAgent>().IsPlayer)
            .TakeDamage(1e6f, Vector3.zero, Bullet.BulletType.Ballistic, 0);
        Commands.Frames(1);
        // body and col are the references taken earlier, so this proves the pooled object itself
        // was reused, collider enabled.
        Assert.True(body.gameObject.activeInHierarchy && col.enabled);
    }

    [Fact]
    public void Job23_EffectRules()
    {
        // With no load command the run stays in the starting scene, where the settings sliders
        // write into the mixer parameters musicVol and l3Vol.
        Run("frames 2", "click SettingsButton", "slider MusicLevelSlider -12", "slider MusicLayer3Slider -30");
        float v;
        Assert.True(One<MixLevels>().masterMixer.GetFloat("musicVol", out v) && v == -12f);
        Assert.True(One<LayerLevels>().layersMixer.GetFloat("l3Vol", out v) && v == -30f);

        // Beacon: 1 s off, 1 s on. Storm: the first burst flashes 5 to 10 times the base light above it.
        Light beacon = One<LightBlink>().GetComponent<Light>(), flash = One<WeatherManagerStorm>().mainGameLight;
        float peak = 0;
        // The condition records the brightest flash and always returns false, since peak is never
        // negative, so Seconds samples every frame of the full span.
        Seconds(0.5f, () => (peak = Mathf.Max(peak, flash.intensity)) < 0);
        float a = beacon.intensity;
        Seconds(1f, () => (peak = Mathf.Max(peak, flash.intensity)) < 0);
        // After one more second the beacon has flipped: if it read 0, it now reads 1.
        Assert.True(beacon.intensity == 1f - a && peak > 1f);
        // Disabled mid-cycle, the beacon blinks again once enabled; a storm disabled mid-flash leaves its base light.
        LightBlink blink = One<LightBlink>();
        blink.enabled = false;
        blink.enabled = true;
        a = beacon.intensity;
        // 2.1 s covers a full 2 s cycle plus a frame, so a blinker that stalled after re-enabling
        // fails here.
        Seconds(2.1f, () => beacon.intensity != a);
        Assert.NotEqual(a, beacon.intensity);
        Seconds(20f, () => flash.intensity > 1f);
        One<WeatherManagerStorm>().enabled = false;
        Assert.Equal(0.2f, flash.intensity);
        FireLight fire = One<FireLight>();
        Assert.InRange(fire.GetComponent<Light>().intensity, 0f, 2f);
        fire.Extinguish();
        Assert.False(fire.GetComponent<Light>().enabled);
        ExtinguishableParticleSystem eps = One<ExtinguishableParticleSystem>();
        eps.Extinguish();
        Assert.All(eps.GetComponentsInChildren<ParticleSystem>(), p => Assert.False(p.emission.enabled));
        LineRenderer arc = One<LightningEffect>().GetComponent<LineRenderer>();
        Assert.Equal(9, arc.positionCount);
        Assert.Equal(new Vector3(0, 0, 4), arc.GetPosition(8));
        Assert.Equal(40f, One<LaserSightScript>().GetComponent<LineRenderer>().GetPosition(1).z);

        // Player models: hover, antenna, humanoid melee action, melee weapon material.
        GameObject hover = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PlayerModel3"));
        Transform antenna = hover.transform.Find("Antenna");
        float yaw = antenna.localEulerAngles.y;
        Seconds(1f);
        Assert.InRange(Mathf.Abs(hover.GetComponentInChildren<LocalHover>().transform.localPosition.y), 0.001f, 0.25f);
        // DeltaAngle handles wrap-around: a turn from 350 to 20 degrees counts as 30, the turn
        // expected in one second.
        Assert.InRange(Mathf.DeltaAngle(yaw, antenna.localEulerAngles.y), 29f, 31f);
        HumanoidAnimationControl human = One<HumanoidAnimationControl>();
        Animator anim = human.GetComponent<Animator>();
        int layer = anim.GetLayerIndex("MeleeAttackLayer");
        // StartAction(0, 2) must raise the melee layer to full weight and set the hit type to 2;
        // after StopAction the weight fades below 0.05.
        human.StartAction(0, 2);
        Assert.Equal(1f, anim.GetLayerWeight(layer));
        Assert.Equal(2, anim.GetInteger("MeleeHitType_i"));
        human.StopAction();
        Seconds(2f);
        Assert.True(anim.GetLayerWeight(layer) < 0.05f);
        Assert.Empty(EngineLoop.All<LaserRay>());   // the spawn beam narrowed and switched off
        MaterialManager mm = human.transform.root.GetComponent<MaterialManager>();
        mm.SetDefaultMaterial(2);
        // Assert.Same compares references, so the weapon's first renderer must use set 2's mesh
        // material object itself.
        Assert.Same(mm.materialSets[2].materialMesh, human.GetComponentInChildren<WeaponCustomizerMelee>().meshRenderers[0].sharedMaterial);
    }

    [Fact]
    public void Job24_TimeServersAnswerBecomesTheStoredLaunchDay()
    {
        string prefs = Scratch.File();
        Commands.Run(new[] { "frames 2" }, prefs);
        string saved = PlayerPrefs.GetString(DailyBonusManager.thisLaunchedDayKey);
        string day = B64X.Decrypt(saved, DailyBonusManager.dateFormat);
        // Day number = floor(Unix seconds / 86400); e.g. 172800 s gives day 2. The value is
        // decrypted above with dateFormat as the key. A float holds today's seconds only in steps
        // of 128 s, so the range also accepts the day before.
        float today = Mathf.Floor((float)DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400);
        Assert.InRange(float.Parse(day), today - 1, today);
        // The saved prefs, reloaded, hold the same day.
        PlayerPrefs.Open(prefs);
        Assert.Equal(saved, PlayerPrefs.GetString(DailyBonusManager.thisLaunchedDayKey));
    }

    [Fact]
    public void Job25_RemoteUpdateWithAChangedConstantSetsTheFlagAndClampsSHLimitAndUnchangedRemoteConstantsLeaveTheFlag()
    {
        string file = Scratch.File();
        File.WriteAllLines(file, new[] { "SHLimit=25", "AppVersionAndroid=60", "StartLevelExpAndroid=6000", "LevelRiseSpeedAndroid=2.5" });
        // The host reads remote settings from the file this variable names; clearing it in finally
        // keeps later runs from seeing it.
        Environment.SetEnvironmentVariable("REMOTE_SETTINGS_FILE", file);
        string shown;
        try { shown = Run("frames 3", "click GetExpButton", "click ExpShopButton", "frames 1", "texts"); }
        finally { Environment.SetEnvironmentVariable("REMOTE_SETTINGS_FILE", null); }
        // Level 50 would need more experience than an int holds: the maximum is what level 46 needs.
        Assert.Contains("text ExperienceValue: 0/1960130816", shown);
        // An SHLimit sent as 25 ends at 10, and the 1 sent later comes out as 1.05, so it is held
        // within 1.05 to 10.
        Assert.Equal(10f, RemoteSettingsManager.SHLimit);
        Assert.Equal(60, RemoteSettingsManager.appVersion);
        Assert.Equal(1, PlayerPrefs.GetInt(RemoteSettingsManager.levSettingsUpdatedK));
        Func<string, string> dec = k => B64X.Decrypt(PlayerPrefs.GetString(k), CrystalsManager.ep);
        Assert.Equal("6000", dec(RemoteSettingsManager.progrConstCountK));
        Assert.Equal("1.29", dec(RemoteSettingsManager.progrConstSpeedK));
        // Values are stored encrypted with CrystalsManager.ep as the key; the prev keys hold the
        // constants in force before this update, 5000 and 1.08.
        Assert.Equal("5000", dec(RemoteSettingsManager.prevProgrConstCountK));
        Assert.Equal("1.08", dec(RemoteSettingsManager.prevProgrConstSpeedK));

        // An update that keeps the constants leaves the flag unset.
        File.WriteAllLines(file, new[] { "SHLimit=1", "StartLevelExpAndroid=5000" });
        Environment.SetEnvironmentVariable("REMOTE_SETTINGS_FILE", file);
        try { Run("frames 3"); }
        finally { Environment.SetEnvironmentVariable("REMOTE_SETTINGS_FILE", null); }
        Assert.Equal(1.05f, RemoteSettingsManager.SHLimit);
        // HasKey false means the flag key is absent, not merely 0.
        Assert.False(PlayerPrefs.HasKey(RemoteSettingsManager.levSettingsUpdatedK));
    }
}
