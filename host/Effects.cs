// World effects as the editor placed them: the level's weather cycle on its sun light with the rain particles, the
// high and low quality water of the graphics settings, the storm flashes with thunder, a fire (flames, smoke,
// flickering light), a blinking beacon, a lightning arc, the spawn beam and the scene helpers; the effect parts of
// each player model (laser sight, antenna, level health bar, tracks, hover pads, humanoid body with animator and
// melee weapon, energy arc); the menu's mixer sliders and TimeManager; and the "effects" command's report of their
// state.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityStandardAssets.Effects;

public static partial class Scenes
{
    /// <summary>
    /// SetParent with false keeps local values, so pos is the position relative to the parent.
    /// </summary>
    static GameObject Part(Transform parent, string name, Vector3 pos, params Type[] types)
    {
        var g = new GameObject(name, types);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = pos;
        return g;
    }

    static T Part<T>(Transform parent, string name, Vector3 pos) where T : Component
    {
        // Returns the component added by the type list, so the caller can set it up at once.
        return Part(parent, name, pos, typeof(T)).GetComponent<T>();
    }

    static ParticleSystem Particles(Transform parent, string name, float lifetime, float rate)
    {
        var ps = Part<ParticleSystem>(parent, name, Vector3.zero);
        // The module structs write through to the particle system, so setting lifetime and rate on
        // the copies changes the system itself.
        ParticleSystem.MainModule main = ps.main;
        main.startLifetime = lifetime;
        ParticleSystem.EmissionModule em = ps.emission;
        em.rateOverTime = rate;
        return ps;
    }

    static AudioSource Sound(Transform parent, string name, float seconds, bool loop = false)
    {
        var a = Part<AudioSource>(parent, name, Vector3.zero);
        // A looping sound plays on awake and a one-shot does not. The clip is silent mono at 44100
        // Hz of the given length, so 3 seconds is 132300 samples.
        a.playOnAwake = loop;
        a.loop = loop;
        a.clip = AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        return a;
    }

    static Light Lamp(Transform parent, string name, Vector3 pos, LightType type, float intensity)
    {
        var l = Part<Light>(parent, name, pos);
        // Type and intensity are set after creation. The report reads intensity back.
        l.type = type;
        l.intensity = intensity;
        return l;
    }

    static Transform FindDeep(Transform t, string name)
    {
        // Depth-first search that checks the start transform first and returns the first match, or
        // null when no descendant has that name.
        if (t.name == name) return t;
        foreach (Transform c in t)
        {
            Transform f = FindDeep(c, name);
            if (f != null) return f;
        }
        return null;
    }

    static partial void AddWorldEffects(Transform root)
    {
        Transform fx = Part(root, "Effects", Vector3.zero).transform;
        // Uses the first directional light already in the scene as the sun. The search runs before
        // StormLight is created below, so it can never pick the storm light. A sun is made only
        // when there is none.
        Light sun = UnityEngine.Object.FindObjectsOfType<Light>().FirstOrDefault(l => l.type == LightType.Directional);
        if (sun == null)
        {
            sun = Lamp(root, "Directional Light", new Vector3(0, 20, 0), LightType.Directional, 1f);
            sun.transform.rotation = Quaternion.Euler(50, -30, 0);
        }

        var weather = Part<WeatherManager>(fx, "Weather", Vector3.zero);
        weather.maxStepTime = 20f;
        weather.mainGameLight = sun;
        // The weather dims the sun to 40 percent while the effect is on. A sun of intensity 1 goes
        // to 0.4.
        weather.effectOffLightPower = sun.intensity;
        weather.effectOnLightPower = sun.intensity * 0.4f;
        // The rain object sits 15 above the effects root. Its first particle system, RainDrops at
        // 400 a second, is the rate the effects report shows.
        weather.weatherEffect = Part(weather.transform, "Rain", new Vector3(0, 15, 0));
        Particles(weather.weatherEffect.transform, "RainDrops", 1.2f, 400f);
        Particles(weather.weatherEffect.transform, "RainSplashes", 0.4f, 150f);
        // Every GraphicsSettingsHelper gets the same weather manager and its own pair of water
        // objects, both 0.2 below the root.
        foreach (GraphicsSettingsHelper g in UnityEngine.Object.FindObjectsOfType<GraphicsSettingsHelper>())
        {
            g.weatherManager = weather;
            g.highSettingsWater = Part(root, "WaterHigh", new Vector3(0, -0.2f, 0), typeof(MeshFilter), typeof(MeshRenderer));
            g.lowSettingsWater = Part(root, "WaterLow", new Vector3(0, -0.2f, 0), typeof(MeshFilter), typeof(MeshRenderer));
        }

        // A second, dim directional light that the storm manager flashes, separate from the sun.
        Light flash = Lamp(fx, "StormLight", new Vector3(0, 30, 0), LightType.Directional, 0.2f);
        var storm = flash.gameObject.AddComponent<WeatherManagerStorm>();
        storm.maxStepTime = 15f;
        storm.mainGameLight = flash;
        // Two thunder clips, of 3 and 4 seconds. The report calls the storm "playing" while either
        // plays.
        storm.thunderSounds = new[] { Sound(flash.transform, "Thunder1", 3f), Sound(flash.transform, "Thunder2", 4f) };

        // ExtinguishableParticleSystem sits on the parent, and the flames and smoke are its
        // children, which the report lists one by one.
        Transform fire = Part(fx, "Fire", new Vector3(8, 0, 12), typeof(ExtinguishableParticleSystem)).transform;
        Particles(fire, "Flames", 1f, 30f);
        // The smoke's one extinguish clip is 44100 samples at 44100 Hz, so one second.
        Particles(fire, "Smoke", 4f, 10f).gameObject.AddComponent<SmokeParticles>().extinguishSounds =
            new[] { AudioClip.Create("extinguish", 44100, 1, 44100, false) };
        Light fl = Lamp(fire, "FireLight", Vector3.up, LightType.Point, 1f);
        fl.color = new Color(1f, 0.6f, 0.2f);
        fl.gameObject.AddComponent<FireLight>();

        // The beacon starts dark, at intensity 0, and LightBlink gives it its light.
        Lamp(fx, "BeaconLight", new Vector3(-10, 6, 20), LightType.Point, 0f).gameObject.AddComponent<LightBlink>();
        Part<LightningEffect>(fx, "TeslaArc", new Vector3(-8, 3, 10)).shootDistance = 4f;

        // Inactive children are searched too. In the level builder, PlayerSpawnPosPVE is the first
        // such child, so the beam stands on it. With no match it stands at the origin.
        Transform spawn = root.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name.StartsWith("PlayerSpawnPos"));
        var beam = Part<LineRenderer>(fx, "SpawnBeam", spawn != null ? spawn.position : Vector3.zero);
        beam.startWidth = beam.endWidth = 0.6f;
        // Turning -90 degrees about x points the line's forward axis straight up.
        beam.transform.rotation = Quaternion.Euler(-90, 0, 0);
        var ray = beam.gameObject.AddComponent<LaserRay>();
        // The ray grows up to 30 long and lives for 2 seconds. The report shows its width and
        // length.
        ray.maxLength = 30f;
        ray.maxLifeTime = 2f;

        Part(fx, "ActiveCharactersHelper", Vector3.zero, typeof(ActiveCharactersHelper));
        Part(fx, "SCchecker", Vector3.zero, typeof(SCchecker));
    }

    // Models 0-2 run on tracks, 3-5 hover, 6-8 are humanoid walkers with a melee weapon, 9-11 carry an energy arc.
    static partial void AddModelEffects(GameObject model, int index)
    {
        Transform m = model.transform;
        // Without a WeaponPlatform child, the sight, hand targets and arcs hang on the model root.
        Transform wp = FindDeep(m, "WeaponPlatform") ?? m;
        var sight = Part<LineRenderer>(wp, "LaserSight", new Vector3(0, 0.3f, 0.8f));
        sight.startWidth = sight.endWidth = 0.03f;
        // Local-space points, so the sight turns with the weapon platform. The report reads its
        // length as the z of the second point.
        sight.useWorldSpace = false;
        sight.gameObject.AddComponent<LaserSightScript>().maxLength = 40f;
        Part<Rotate>(m, "Antenna", new Vector3(0, 2.2f, -0.5f));
        // An existing HealthBar is reused. Otherwise one is made 3 above the model, and a Canvas
        // is added only when missing.
        GameObject bar = (FindDeep(m, "HealthBar") ?? Part(m, "HealthBar", new Vector3(0, 3, 0)).transform).gameObject;
        if (bar.GetComponent<Canvas>() == null) bar.AddComponent<Canvas>();
        bar.AddComponent<RotationStabilisator>().stabilizeRotation = true;

        if (index < 3)
        {
            var tracks = Part<MeshRenderer>(m, "Tracks", Vector3.zero);
            tracks.sharedMaterial = new Material(Shader.Find("Standard")) { name = "TrackMaterial" };
            var ttc = tracks.gameObject.AddComponent<TankTrackControl>();
            ttc.rend = tracks;
            // Each tracked model runs its tracks at its own speed. Index 0 gives -1, 1 gives -1.5
            // and 2 gives -2.
            ttc.speedCoeff = -1f - 0.5f * index;
            // The engine sound loops and plays on awake, because Sound sets playOnAwake from loop.
            ttc.engineAudio = Sound(m, "EngineSound", 2f, true);
        }
        else if (index < 6)
        {
            // The pads bob at speed 2 over a range of 0.25, which the report shows as the pads'
            // local y.
            var hover = Part<LocalHover>(m, "HoverPads", Vector3.zero);
            hover.hoverSpeed = 2f;
            hover.hoverDiap = 0.25f;
        }
        else if (index < 9)
        {
            Transform body = Part(m, "Body", Vector3.zero).transform;
            // The second layer is named so the effects report can find MeleeAttackLayer by name
            // and print its weight.
            body.gameObject.AddComponent<Animator>().layerNames = new[] { "Base Layer", "MeleeAttackLayer" };
            var hac = body.gameObject.AddComponent<HumanoidAnimationControl>();
            hac.ikActive = true;
            // Three right-hand targets on the weapon platform, at heights 0.4, 0 and -0.4.
            hac.rightHandTargetUpper = HandTarget(wp, "HandTargetUpper", 0.4f);
            hac.rightHandTargetMiddle = HandTarget(wp, "HandTargetMiddle", 0f);
            hac.rightHandTargetLower = HandTarget(wp, "HandTargetLower", -0.4f);
            // The look target is 10 ahead of the weapon platform, so the body looks where the
            // weapon points.
            hac.lookObj = Part(wp, "LookTarget", new Vector3(0, 0, 10)).transform;

            Transform melee = Part(body, "MeleeWeapon", new Vector3(0.6f, 1f, 0.4f)).transform;
            var wcm = melee.gameObject.AddComponent<WeaponCustomizerMelee>();
            var blade = Part<MeshRenderer>(melee, "Blade", Vector3.zero);
            blade.sharedMaterial = new Material(Shader.Find("Standard")) { name = "BladeMaterial" };
            wcm.meshRenderers = new[] { blade };
            // A ghost renderer with its own transparent material, hidden at first. The report says
            // "ghost" when the real blade's renderer is off.
            wcm.tempMeshRenderer = Part<MeshRenderer>(melee, "BladeGhost", Vector3.zero);
            wcm.tempMeshRenderer.sharedMaterial = new Material(Shader.Find("Transparent")) { name = "GhostMaterial" };
            wcm.tempMeshRenderer.enabled = false;
            wcm.psRenderers = new[] { Particles(melee, "BladeSparks", 0.3f, 20f) };
            wcm.targetPsColor = new Color(0f, 1f, 1f);
        }
        else
        {
            // The fourth group has no body parts, only an arc 3 long on the weapon platform.
            Part<LightningEffect>(wp, "EnergyArc", new Vector3(0, 0.2f, 0.6f)).shootDistance = 3f;
        }
    }

    // The right-hand target with the left-hand target as its first child.
    static Transform HandTarget(Transform wp, string name, float y)
    {
        // The right-hand target is 0.3 to the right and 0.5 ahead. Its LeftHand child is 0.6 to
        // its left, so the two hands sit mirrored about the platform's centre.
        Transform t = Part(wp, name, new Vector3(0.3f, y, 0.5f)).transform;
        Part(t, "LeftHand", new Vector3(-0.6f, 0, 0));
        return t;
    }

    // The menu's part: music and music-layer level sliders on the settings screen, and the TimeManager.
    static void AddMenuEffects(Transform settings, AudioMixer master)
    {
        // The music slider runs from -80 to 0, starts at 0, and is wired to SetMusicLvl on
        // MixLevels, which holds the master mixer.
        var mix = UiKit.Group(settings, "MixLevels").AddComponent<MixLevels>();
        mix.masterMixer = master;
        UiKit.Call(UiKit.Slider(settings, "MusicLevelSlider", -80f, 0f, 0f).onValueChanged, mix, "SetMusicLvl");
        var layers = UiKit.Group(settings, "LayerLevels").AddComponent<LayerLevels>();
        // The layer sliders drive a mixer of their own, apart from the master mixer. The report
        // reads l1Vol to l3Vol from it.
        layers.layersMixer = new AudioMixer { name = "LayersMixer" };
        // Sliders 1 to 3 are wired to Setl1Lvl, Setl2Lvl and Setl3Lvl in turn.
        for (int i = 1; i <= 3; i++)
            UiKit.Call(UiKit.Slider(settings, "MusicLayer" + i + "Slider", -80f, 0f, 0f).onValueChanged, layers, "Setl" + i + "Lvl");
        // TimeManager hangs under the settings screen's root, not under the settings screen.
        new GameObject("TimeManager", typeof(TimeManager)).transform.SetParent(settings.root, false);
    }

    /// <summary>
    /// Formats with the invariant culture, so decimals always print with a dot.
    /// </summary>
    static void P(string f, params object[] a) { Debug.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, f, a)); }

    /// <summary>
    /// A root object is named alone. A child is named with its root, as "Player/LaserSight", so
    /// parts of several models stay apart.
    /// </summary>
    static string Id(Component c) { return c.transform.root == c.transform ? c.name : c.transform.root.name + "/" + c.name; }

    // The "effects" command: the state each effect component keeps, as a run shows it changing.
    public static void PrintEffects()
    {
        foreach (WeatherManager w in EngineLoop.All<WeatherManager>())
            P("weather {0}: {1}, light {2:F2}, rain {3}", Id(w), w.enabled ? "on" : "off", w.mainGameLight.intensity,
                w.weatherEffect.activeSelf ? "shown, rate " + w.weatherEffect.GetComponentInChildren<ParticleSystem>().emission.rateOverTime.constant : "hidden");
        foreach (WeatherManagerStorm s in EngineLoop.All<WeatherManagerStorm>())
            P("storm {0}: light {1:F2}, thunder {2}", Id(s), s.mainGameLight.intensity, s.thunderSounds.Any(t => t.isPlaying) ? "playing" : "quiet");
        foreach (GraphicsSettingsHelper g in EngineLoop.All<GraphicsSettingsHelper>())
            P("water: high {0}, low {1}", g.highSettingsWater.activeSelf ? "shown" : "hidden", g.lowSettingsWater.activeSelf ? "shown" : "hidden");
        foreach (LightBlink b in EngineLoop.All<LightBlink>()) P("blink {0}: light {1:F2}", Id(b), b.GetComponent<Light>().intensity);
        foreach (FireLight f in EngineLoop.All<FireLight>())
        {
            Light l = f.GetComponent<Light>();
            P("fire {0}: {1}, light {2:F2} at {3}", Id(f), l.enabled ? "burning" : "out", l.intensity, f.transform.localPosition);
        }
        foreach (ExtinguishableParticleSystem e in EngineLoop.All<ExtinguishableParticleSystem>())
            foreach (ParticleSystem ps in e.GetComponentsInChildren<ParticleSystem>())
                P("particles {0}/{1}: {2}, emission {3}", Id(e), ps.name, ps.isPlaying ? "playing" : "stopped", ps.emission.enabled ? "on" : "off");
        foreach (LightningEffect l in EngineLoop.All<LightningEffect>())
        {
            LineRenderer lr = l.GetComponent<LineRenderer>();
            // The middle point is at index positionCount / 2. With 5 points, that is the point at
            // index 2.
            P("lightning {0}: {1} points, middle {2}, tilt {3}", Id(l), lr.positionCount, lr.GetPosition(lr.positionCount / 2), l.transform.localEulerAngles);
        }
        // Laser and sight lengths are the z of the line's second point, which is the length in the
        // line's own axis.
        foreach (LaserRay r in EngineLoop.All<LaserRay>()) P("laser {0}: width {1:F2}, length {2:F1}", Id(r), r.GetComponent<LineRenderer>().startWidth, r.GetComponent<LineRenderer>().GetPosition(1).z);
        foreach (LaserSightScript s in EngineLoop.All<LaserSightScript>()) P("sight {0}: length {1:F1}", Id(s), s.GetComponent<LineRenderer>().GetPosition(1).z);
        foreach (LocalHover h in EngineLoop.All<LocalHover>()) P("hover {0}: y {1:F3}", Id(h), h.transform.localPosition.y);
        foreach (Rotate r in EngineLoop.All<Rotate>()) P("rotate {0}: yaw {1:F1}", Id(r), r.transform.localEulerAngles.y);
        foreach (RotationStabilisator r in EngineLoop.All<RotationStabilisator>())
            P("stabiliser {0}: {1}, rotation {2}, canvas {3}", Id(r), r.enabled ? "on" : "off", r.transform.eulerAngles, r.GetComponent<Canvas>() != null && r.GetComponent<Canvas>().enabled ? "shown" : "hidden");
        foreach (TankTrackControl t in EngineLoop.All<TankTrackControl>())
            P("tracks {0}: speed {1:F2}, offset {2:F3}, engine volume {3:F2}", Id(t), t.Speed, t.rend.material.mainTextureOffset.x, t.engineAudio.volume);
        foreach (HumanoidAnimationControl h in EngineLoop.All<HumanoidAnimationControl>())
        {
            Animator a = h.GetComponent<Animator>();
            // Speed and the two direction floats are read by name from the animator, with the
            // melee layer's weight and the right hand's IK weight.
            P("animator {0}: Speed {1:F2}, DirectionX_f {2:F2}, DirectionY_f {3:F2}, melee layer {4:F2}, hand IK {5:F2}", Id(h), a.GetFloat("Speed"),
                a.GetFloat("DirectionX_f"), a.GetFloat("DirectionY_f"), a.GetLayerWeight(a.GetLayerIndex("MeleeAttackLayer")), a.GetIKPositionWeight(AvatarIKGoal.RightHand));
        }
        foreach (WeaponCustomizerMelee w in EngineLoop.All<WeaponCustomizerMelee>())
            P("melee {0}: material {1}, {2}", Id(w), w.meshRenderers[0].sharedMaterial != null ? w.meshRenderers[0].sharedMaterial.name : "none",
                w.meshRenderers[0].enabled ? "shown" : "ghost");
        // Each mixer prints its named parameters, or "unset" for any it does not have.
        foreach (MixLevels x in EngineLoop.All<MixLevels>()) Mixer(x.masterMixer, "musicVol");
        foreach (LayerLevels x in EngineLoop.All<LayerLevels>()) Mixer(x.layersMixer, "l1Vol", "l2Vol", "l3Vol");
        foreach (DeadBodyLifetime d in EngineLoop.All<DeadBodyLifetime>())
            P("dead body {0}: colliders {1}", Id(d), d.GetComponentsInChildren<Collider>().Any(c => c.enabled) ? "on" : "off");
        // All shells in the scene, active or not. An active shell still parented to ObjectPool
        // counts in both numbers.
        GameObject[] shells = EngineLoop.SceneObjects().Where(g => g.GetComponent<ShellLifetime>() != null).ToArray();
        P("shells: {0} ejected, {1} in the pool", shells.Count(g => g.activeInHierarchy), shells.Count(g => g.transform.parent != null && g.transform.parent.name == "ObjectPool"));
    }

    static void Mixer(AudioMixer mx, params string[] names)
    {
        float v;
        // GetFloat reports false for a parameter that is not set, and that prints as "unset". The
        // value prints with one decimal.
        P("mixer {0}: {1}", mx.name, string.Join(", ", names.Select(n => n + " " + (mx.GetFloat(n, out v) ? v.ToString("F1", CultureInfo.InvariantCulture) : "unset"))));
    }
}
