// The Resources prefabs the code loads by name: player models 0..11, enemies and drones, the mode directors,
// "ScoreCounter", bullets and beams, hit effects, bonuses, dead bodies, shells and radar arrows.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using W = WeaponManager.WeaponType;

public static partial class Scenes
{
    /// <summary>
    /// Build runs the forwarding lambda once per player model, after that model is complete, with
    /// the model and its number 0..11.
    /// </summary>
    static partial void RegisterPrefabs() { LevelPrefabs.Build((model, index) => AddModelEffects(model, index)); }
}

/// <summary>
/// Builds every prefab in code and registers each by name. The order in Build matters: effects and
/// "MortarShell" first, because the bullets look them up. The bullets then fill gunStats, which
/// Character reads. Bodies, bonuses and radar arrows come before the characters that reference
/// them.
/// </summary>
public static class LevelPrefabs
{
    // Layers as the bullets' and the AI's masks read them: 8 walls (stone), 12 vehicles, 14 bases, 21 force
    // fields of the local player's side, 22 those of the others; 13 ground and 2 triggers, which no shot hits.
    public const int LayerNoHit = 2, LayerWall = 8, LayerVehicle = 12, LayerGround = 13, LayerBase = 14, LayerFieldAlly = 21, LayerFieldEnemy = 22;

    /// <summary>
    /// Keyed by the GameObject's name. Reg overwrites an earlier entry with the same name without
    /// warning.
    /// </summary>
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Per bullet name, { fire rate, damage } exactly as given to Shot, unscaled. Character
    /// multiplies them per side.
    /// </summary>
    static readonly Dictionary<string, float[]> gunStats = new Dictionary<string, float[]>();
    /// <summary>
    /// Indexed by player model number. Each row lists the guns for slot 0 (primary), 1 (explosive)
    /// and 2 (energy). Character turns the slot position into the weapon's type.
    /// </summary>
    static readonly string[][] loadouts =
    {
        new[] { "BulletRifle", "BulletMortar", "BeamLaser" }, new[] { "BulletSlow", "BulletHomingMissile", "BeamLightning" },
        new[] { "BulletShrapnel", "BulletMine", "BeamSticky" }, new[] { "BulletRailgun", "BulletNapalmMissile", "BeamFlameThrower" },
        new[] { "BulletSlow", "BulletShockWave", "BeamHealing" }, new[] { "BulletShrapnel", "BulletMortar", "BeamStickyHealing" },
        new[] { "BulletRifle", "BulletHomingMissile", "BeamLaser" }, new[] { "BulletRailgun", "BulletMine", "BeamLightning" },
        new[] { "BulletRifle", "BulletNapalmMissile", "BeamSticky" }, new[] { "BulletSlow", "BulletShockWave", "BeamFlameThrower" },
        new[] { "BulletShrapnel", "BulletHomingMissile", "BeamHealing" }, new[] { "BulletRailgun", "BulletMortar", "BeamLaser" },
    };

    // Each weapon kind's armory number (PriceChecker's weapon list: primary from 0, explosive from 20, energy from 30),
    // which MenuManager unlocks for the start model 6 (0, 20, 30) and the armory's weapon items select.
    static readonly Dictionary<string, int> armoryNumbers = new Dictionary<string, int>
    {
        { "BulletRifle", 0 }, { "BulletSlow", 1 }, { "BulletShrapnel", 2 }, { "BulletRailgun", 3 },
        { "BulletHomingMissile", 20 }, { "BulletMortar", 21 }, { "BulletMine", 22 }, { "BulletNapalmMissile", 23 }, { "BulletShockWave", 24 },
        { "BeamLaser", 30 }, { "BeamLightning", 31 }, { "BeamSticky", 32 }, { "BeamFlameThrower", 33 }, { "BeamHealing", 34 }, { "BeamStickyHealing", 35 },
    };

    /// <summary>
    /// Usable only after Build. An unknown name throws KeyNotFoundException from the dictionary
    /// indexer.
    /// </summary>
    public static GameObject Prefab(string name) { return prefabs[name]; }

    /// <summary>
    /// Stores the prefab and passes it to Resources.RegisterPrefab under the same name. It returns
    /// its argument so calls can chain, as Enemy's return does.
    /// </summary>
    static GameObject Reg(GameObject g)
    {
        prefabs[g.name] = g;
        Resources.RegisterPrefab(g.name, g);
        return g;
    }

    /// <summary>
    /// The coordinates are local to the parent, since the position is set as localPosition after
    /// parenting.
    /// </summary>
    static GameObject Child(Transform parent, string name, float x = 0, float y = 0, float z = 0)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    /// <summary>
    /// Each call makes a new material, so no two prefabs share one and tinting one changes no
    /// other.
    /// </summary>
    static Material Mat(string name) { return new Material(Shader.Find("Standard")) { name = name }; }

    // A blank placeholder mesh (missing art) with its renderer.
    static MeshRenderer Shape(GameObject g, string mesh)
    {
        // Each call gets its own empty mesh and material, both named after the mesh argument.
        g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = mesh };
        MeshRenderer r = g.AddComponent<MeshRenderer>();
        r.sharedMaterial = Mat(mesh);
        return r;
    }

    /// <summary>
    /// Sets the layer of the whole object, not just the collider. A later Col or a direct layer
    /// assignment on the same object therefore wins, as with the bases in BuildEnemies.
    /// </summary>
    static T Col<T>(GameObject g, int layer, bool trigger) where T : Collider
    {
        g.layer = layer;
        T c = g.AddComponent<T>();
        c.isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// Local space keeps the line's points moving with the prefab. Only the point count is set
    /// here; the positions stay at their defaults.
    /// </summary>
    static LineRenderer Line(GameObject g, int points)
    {
        LineRenderer lr = g.AddComponent<LineRenderer>();
        lr.useWorldSpace = false;
        lr.positionCount = points;
        return lr;
    }

    /// <summary>
    /// Particle and sound holder that ObjectLifetime removes after the given seconds. It is
    /// registered so Shot can find it by name.
    /// </summary>
    static GameObject Effect(string name, float life)
    {
        var g = new GameObject(name, typeof(ParticleSystem), typeof(AudioSource));
        g.AddComponent<ObjectLifetime>().maxLifeTime = life;
        return Reg(g);
    }

    /// <summary>
    /// Set by Build before any player model is made, because PlayerModel calls it as its last step.
    /// </summary>
    static System.Action<GameObject, int> modelEffects;

    public static void Build(System.Action<GameObject, int> addModelEffects)
    {
        modelEffects = addModelEffects;
        // These must exist before BuildBullets, since Shot reads "HitEffect", "HitEffectWall" and
        // "HitEffectFlesh", and the missiles and mines use "Explosion" and "NapalmFire".
        Effect("HitEffect", 0.5f);
        Effect("HitEffectWall", 0.5f);
        Effect("HitEffectFlesh", 0.5f);
        Effect("Explosion", 1.5f);
        Effect("NapalmFire", 3f);
        // Registered before BuildBullets because the mortar stores it as its fakeBullet.
        var shell = new GameObject("MortarShell");
        Shape(shell, "MortarShellMesh");
        shell.AddComponent<FakeFastBullet>();
        Reg(shell);
        // Bullets before bodies and characters: every gun name in a loadout needs its gunStats
        // entry, or Character throws.
        BuildBullets();
        // Registers "DeadBody", "Shell", both bonuses and both radar arrows, which Character,
        // Enemy and PlayerModel look up.
        BuildBodies();
        // The loop index is both the name suffix and the loadouts row, so it must stay below
        // loadouts.Length (12).
        for (int i = 0; i < 12; i++) Reg(PlayerModel(i));
        // After the player models, since the models' drone abilities only name "ProtectorDrone"
        // and "HealerDrone" as strings, and Enemy needs the bonus prefabs from BuildBodies.
        BuildEnemies();
        BuildDirectors();
        var sc = new GameObject("ScoreCounter");
        // The score counter's state is synced through its PhotonView, which observes
        // NetworkScoreCounter.
        PhotonView pv = sc.AddComponent<PhotonView>();
        pv.ObservedComponents.Add(sc.AddComponent<NetworkScoreCounter>());
        Reg(sc);
    }

    // A bullet prefab on the no-hit layer; rate and ammo are what the weapons firing it use.
    static T Shot<T>(string name, float damage, float distance, float speed, float rate, string hit = "HitEffect") where T : Bullet
    {
        var g = new GameObject(name);
        g.layer = LayerNoHit;
        T b = g.AddComponent<T>();
        b.damage = damage;
        b.shootDistance = distance;
        b.bulletSpeed = speed;
        // The hit argument must name a registered effect, or the lookup throws.
        b.hitEffectPrefab = prefabs[hit];
        b.hitEffectPrefabWall = prefabs["HitEffectWall"];
        b.hitEffectPrefabFlesh = prefabs["HitEffectFlesh"];
        // For example, BulletRifle stores { 0.15, 10 }. A player's rifle fires at 0.15 for 10
        // damage; an enemy's at 0.45 for 3.
        gunStats[name] = new[] { rate, damage };
        Reg(g);
        return b;
    }

    /// <summary>
    /// The constraint means every bullet built here (slow, shrapnel, homing, napalm) is a
    /// BulletSlow. Each gets a trigger sphere of the given radius, a mesh, a 0.3 s trail and a
    /// smoke child.
    /// </summary>
    static T Flying<T>(string name, float damage, float distance, float speed, float rate, float radius, string hit = "HitEffect") where T : BulletSlow
    {
        T b = Shot<T>(name, damage, distance, speed, rate, hit);
        Col<SphereCollider>(b.gameObject, LayerNoHit, true).radius = radius;
        Shape(b.gameObject, name + "Mesh");
        Child(b.transform, "Trail").AddComponent<TrailRenderer>().time = 0.3f;
        Child(b.transform, "Smoke").AddComponent<ParticleSystem>();
        return b;
    }

    /// <summary>
    /// Argument order for Shot and Flying: name, damage, distance, speed, rate, then the radius for
    /// Flying and an optional hit effect.
    /// </summary>
    static void BuildBullets()
    {
        Line(Shot<BulletRifle>("BulletRifle", 10, 40, 0, 0.15f).gameObject, 2);
        // Frost with power 0, lasting 3.
        Special(Flying<BulletSlow>("BulletSlow", 12, 35, 35, 0.25f, 0.3f), Bullet.BulletSpecialEffect.Frost, 0, 3);
        BulletShrapnel shrapnel = Flying<BulletShrapnel>("BulletShrapnel", 6, 25, 40, 0.1f, 0.2f);
        shrapnel.chaoticSpeed = true;
        shrapnel.destroyWithDelay = true;
        shrapnel.destroyDelay = 0.3f;
        BulletHomingMissile homing = Flying<BulletHomingMissile>("BulletHomingMissile", 40, 40, 18, 1f, 0.4f, "Explosion");
        homing.camShakeCoeff = 0.5f;
        BulletNapalmMissile napalm = Flying<BulletNapalmMissile>("BulletNapalmMissile", 15, 35, 16, 1.5f, 0.4f, "NapalmFire");
        napalm.destroyWithDelay = true;
        napalm.maxBurnTime = 3f;
        napalm.burnEverySec = 0.5f;
        Special(napalm, Bullet.BulletSpecialEffect.Fire, 4, 4);

        // Mortar: 60 damage over 15 units, rate 2.
        BulletMortar mortar = Shot<BulletMortar>("BulletMortar", 60, 15, 0, 2f, "Explosion");
        mortar.maxLifeTime = 1.5f;
        mortar.camShakeCoeff = 1f;
        // The hit place sits 15 ahead and 1 below the muzzle, matching its 15-unit shootDistance.
        // The UI targeting marker is parented under it at 167.
        mortar.hitPlace = Child(mortar.transform, "HitPlace", 0, -1, 15).transform;
        var marker = new GameObject("TargetingSystem", typeof(RectTransform), typeof(Image));
        marker.transform.SetParent(mortar.hitPlace, false);
        mortar.targetingSystem = marker.transform;
        mortar.fakeBullet = prefabs["MortarShell"];

        // The mine has zero distance and speed as a bullet. Its NavMeshAgent is added with speed
        // 0, and its trigger sphere has radius 1.2.
        BulletMine mine = Shot<BulletMine>("BulletMine", 50, 0, 0, 1f, "Explosion");
        mine.explosionRadius = 4f;
        mine.gameObject.AddComponent<NavMeshAgent>().speed = 0f;
        Col<SphereCollider>(mine.gameObject, LayerNoHit, true).radius = 1.2f;
        mine.jumpSuound = mine.gameObject.AddComponent<AudioSource>();
        mine.mineBody = Child(mine.transform, "MineBody").transform;
        mine.myRenderer = Shape(mine.mineBody.gameObject, "MineMesh");
        mine.jumpEffect = Child(mine.transform, "JumpEffect");
        mine.jumpEffect.AddComponent<ParticleSystem>();
        // Three materials for the mine, as it appears to allies, to enemies and when hidden.
        mine.allyMaterial = Mat("MineAlly");
        mine.enemyMaterial = Mat("MineEnemy");
        mine.hiddenMaterial = Mat("MineHidden");

        // Railgun: up to 3 hits per shot, with its line fading over 0.5 s.
        BulletRailgun rail = Shot<BulletRailgun>("BulletRailgun", 45, 50, 0, 1.2f);
        rail.maxHitCount = 3;
        rail.fadeTime = 0.5f;
        var fade = new Gradient();
        // Colour runs from white to blue; every alpha key is 1, so the gradient itself never turns
        // transparent.
        fade.SetKeys(new[] { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.blue, 1) },
            new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 0.5f), new GradientAlphaKey(1, 1) });
        Line(rail.gameObject, 4).colorGradient = fade;

        // The shot's damage of 60 equals maxDamage, with 20 as minDamage and 180 as totalDamage.
        BulletShockWave wave = Shot<BulletShockWave>("BulletShockWave", 60, 20, 20, 1.5f);
        wave.maxDamage = 60;
        wave.minDamage = 20;
        wave.totalDamage = 180;
        wave.expansionCoeff = 2;
        Col<BoxCollider>(wave.gameObject, LayerNoHit, true).size = new Vector3(2, 1, 0.5f);
        Shape(wave.gameObject, "ShockWaveMesh");

        BeamLaser laser = Shot<BeamLaser>("BeamLaser", 12, 30, 0, 1f);
        Line(laser.gameObject, 2);
        laser.hitEffectStatic = Child(laser.transform, "LaserHit").transform;
        laser.camShakeCoeff = 0.2f;

        // Two child lines of 12 points each are drawn for the lightning.
        BeamLightning bolt = Shot<BeamLightning>("BeamLightning", 8, 15, 0, 0.3f);
        bolt.lockAngle = 30;
        bolt.hetEverySeconds = 0.1f;
        bolt.renderLightningEverySec = 0.05f;
        bolt.lineRenderers = new[] { Line(Child(bolt.transform, "Bolt0"), 12), Line(Child(bolt.transform, "Bolt1"), 12) };

        // Special returns the bullet it was given, so lockAngle can be set on the same call chain.
        Special(Sticky<BeamSticky>("BeamSticky", 10, 20, 2f), Bullet.BulletSpecialEffect.Acid, 3, 3).lockAngle = 30;
        // Negative damage (-10) with the Healing effect (power 5 for 2) and the healing flag makes
        // the sticky beam restore health.
        BeamSticky heal = Special(Sticky<BeamSticky>("BeamStickyHealing", -10, 20, 2f), Bullet.BulletSpecialEffect.Healing, 5, 2);
        heal.healing = true;
        heal.lockAngle = 40;
        // Goes through Sticky as well, so it gets the same 8-point arc line and children.
        BeamHealing lockBeam = Sticky<BeamHealing>("BeamHealing", 8, 20, 0.6f);
        lockBeam.lockAngle = 30;
        lockBeam.maxLifeTime = 0.6f;
        lockBeam.hetEverySeconds = 0.15f;

        // Fire with power 4 for 4, reaching 8 units.
        BeamFlameThrower flame = Special(Shot<BeamFlameThrower>("BeamFlameThrower", 6, 8, 0, 1f), Bullet.BulletSpecialEffect.Fire, 4, 4);
        flame.flamePs = flame.gameObject.AddComponent<ParticleSystem>();
        // EmissionModule is a struct view of the particle system, so setting rateOverTime on this
        // copy still sets it to 60 per second on the system.
        ParticleSystem.EmissionModule em = flame.flamePs.emission;
        em.rateOverTime = 60;
    }

    /// <summary>
    /// Sets the effect, its power and its time, and returns the same bullet so the calls in
    /// BuildBullets can chain.
    /// </summary>
    static T Special<T>(T b, Bullet.BulletSpecialEffect effect, float power, float time) where T : Bullet
    {
        b.bulletSpecialEffect = effect;
        b.effectPower = power;
        b.effectTime = time;
        return b;
    }

    // The sticky and healing beams: an arc from the muzzle around centerTransform to the hit point.
    static T Sticky<T>(string name, float damage, float distance, float rate) where T : Bullet
    {
        T b = Shot<T>(name, damage, distance, 0, rate);
        LineRenderer lr = Line(b.gameObject, 8);
        // The arc's control point is 2 up and a third of the range ahead. For range 20, that is z
        // ≈ 6.67.
        Transform center = Child(b.transform, "ArcCenter", 0, 2, distance / 3).transform;
        Transform hit = Child(b.transform, "BeamHit").transform;
        // T may be either beam type. Each as-cast fills only the matching class, and only
        // BeamSticky gets segmentsCount 8, matching the line's 8 points.
        var sticky = b as BeamSticky;
        if (sticky != null)
        {
            sticky.lineRenderer = lr;
            sticky.segmentsCount = 8;
            sticky.centerTransform = center;
            sticky.hitEffectStatic = hit;
        }
        var healing = b as BeamHealing;
        if (healing != null)
        {
            healing.lineRenderer = lr;
            healing.centerTransform = center;
            healing.hitEffectStatic = hit;
        }
        return b;
    }

    /// <summary>
    /// Dead bodies: a solid 2×1×3 box on the no-hit layer with a gravity-free Rigidbody, removed by
    /// DeadBodyLifetime.
    /// </summary>
    static void BuildBodies()
    {
        var body = new GameObject("DeadBody");
        Rigidbody rb = body.AddComponent<Rigidbody>();
        rb.useGravity = false;
        Col<BoxCollider>(body, LayerNoHit, false).size = new Vector3(2, 1, 3);
        Shape(body, "WreckMesh");
        body.AddComponent<DeadBodyLifetime>();
        Reg(body);

        var shell = new GameObject("Shell");
        shell.AddComponent<Rigidbody>().useGravity = false;
        Shape(shell, "ShellMesh");
        shell.AddComponent<ShellLifetime>();
        Reg(shell);

        // The enum's text gives the names "BonusAmmo" and "BonusRepair", which Enemy's bonus
        // argument must match.
        foreach (var bonus in new[] { BonusPickup.BonusType.Ammo, BonusPickup.BonusType.Repair })
        {
            var g = new GameObject("Bonus" + bonus);
            g.AddComponent<PhotonView>();
            Col<SphereCollider>(g, LayerNoHit, true).radius = 1.5f;
            Shape(g, "Bonus" + bonus + "Mesh");
            g.AddComponent<BonusPickup>().bonusType = bonus;
            Reg(g);
        }

        // Radar's arrow: one renderer per kind (0 enemy, 1 bonus, 2 ally), saved hidden. Radar2's: one mesh per kind.
        var arrow = new GameObject("RadarArrow");
        arrow.AddComponent<RadarArrow>().arrowRenderers = new[] { "EnemyArrow", "BonusArrow", "AllyArrow" }
            .Select(n => (Renderer)Shape(Child(arrow.transform, n, 0, 0, 3), n + "Mesh")).ToArray();
        // The renderers start hidden.
        foreach (Renderer r in arrow.GetComponent<RadarArrow>().arrowRenderers) r.enabled = false;
        Reg(arrow);
        var arrow2 = new GameObject("RadarArrow2");
        Shape(arrow2, "RadarArrowMesh");
        RadarArrow2 a2 = arrow2.AddComponent<RadarArrow2>();
        // Seven empty meshes, named after their kind plus "Arrow", for example "AllyBigArrow".
        Mesh[] m = new[] { "AllyBig", "AllySmall", "AllyBase", "EnemyBig", "EnemySmall", "EnemyBase", "Bonus" }.Select(n => new Mesh { name = n + "Arrow" }).ToArray();
        a2.allyBigMesh = m[0]; a2.allySmallMesh = m[1]; a2.allyBaseMesh = m[2];
        a2.enemyBigMesh = m[3]; a2.enemySmallMesh = m[4]; a2.enemyBaseMesh = m[5]; a2.bonusMesh = m[6];
        Reg(arrow2);
    }

    // What every character carries: a solid box on the vehicle layer (kinematic body: nothing pushes it), a
    // PhotonView observing NetworkAgent and NetworkTransformAgent, health, its parts under ComponentFinder, a
    // force field (off) on the side's field layer, a health bar and one weapon per slot of guns (null: none).
    static GameObject Character(string name, float health, Vector3 size, float speed, float hover, int fieldLayer, string[] guns, float power, float slowdown)
    {
        // Parameters: health; size as the box and the basis of every offset; speed (0 means no
        // NavMeshAgent); hover as the agent's baseOffset; the force field's layer; the guns per
        // slot; and damage and fire-rate multipliers.
        var g = new GameObject(name);
        Transform t = g.transform;
        BoxCollider box = Col<BoxCollider>(g, LayerVehicle, false);
        box.size = size;
        // Raises the box by half its height so its bottom sits at the pivot. For height 1.5, the
        // centre y is 0.75.
        box.center = new Vector3(0, size.y / 2, 0);
        g.AddComponent<Rigidbody>().isKinematic = true;
        PhotonView pv = g.AddComponent<PhotonView>();
        CharacterStats cs = g.AddComponent<CharacterStats>();
        cs.maxHealth = health;
        cs.deadBodyPrefab = prefabs["DeadBody"];
        pv.ObservedComponents.Add(g.AddComponent<NetworkAgent>());
        pv.ObservedComponents.Add(g.AddComponent<NetworkTransformAgent>());
        g.AddComponent<MovingMetricsHelper>().calculateWpRotAngle = true;
        // Slot 0 is null; slots 1–4 hold frost, fire, acid and heal children. Skip(1) keeps the
        // null out of the loop that hides the others.
        g.AddComponent<SpecialBulletEffectApplyer>().effectObjects = new[] { null, Child(t, "FrostEffect"), Child(t, "FireEffect"), Child(t, "AcidEffect"), Child(t, "HealEffect") };
        foreach (GameObject fx in g.GetComponent<SpecialBulletEffectApplyer>().effectObjects.Skip(1)) fx.SetActive(false);
        // Turrets and bases pass speed 0 and get no agent, which Enemy also reads as
        // manualMovement.
        if (speed > 0)
        {
            NavMeshAgent nav = g.AddComponent<NavMeshAgent>();
            nav.speed = speed;
            nav.baseOffset = hover;
        }
        ComponentFinder cf = g.AddComponent<ComponentFinder>();
        // The weapon platform, eye and field sit at 60% of the height: 0.9 for a 1.5-high tank.
        float y = size.y * 0.6f;
        cf.battlePlatform = Child(t, "BattlePlatform").transform;
        MeshRenderer bodyRenderer = Shape(cf.battlePlatform.gameObject, name + "Body");
        cf.weaponPlatform = Child(t, "WeaponPlatform", 0, y).transform;
        cf.eyePoint = Child(t, "EyePoint", 0, y).transform;
        GameObject field = Child(t, "ForceField", 0, y);
        field.tag = "ForceField";
        // The field's radius equals the box's depth: 3 for tanks and player models, 1 for drones,
        // 6 for bases.
        Col<SphereCollider>(field, fieldLayer, false).radius = size.z;
        cf.forceField = field.AddComponent<ForceField>();
        cf.forceField.lifeTime = 8f;
        field.SetActive(false);

        WeaponManager wm = g.AddComponent<WeaponManager>();
        var weapons = new List<WeaponManager.Weapon>();
        // Null slots are skipped but still count, so weaponType stays the slot number. EnemyTank's
        // { rifle, null, flamethrower } gives two weapons, of types 0 and 2.
        for (int k = 0; k < guns.Length; k++)
        {
            if (guns[k] == null) continue;
            GameObject gun = Child(cf.weaponPlatform, "Weapon" + k);
            Shape(gun, guns[k] + "Gun");
            // Every gun name must appear in both gunStats and armoryNumbers, or these lookups
            // throw.
            float[] stats = gunStats[guns[k]];
            // The muzzle is half the depth plus 0.5 ahead: 2.0 for depth 3. Only slot 0 ejects
            // shells. shootByNetwork uses the unscaled rate, so a 0.25 rifle counts as fast, but a
            // 0.3 lightning does not, since the test is strict less-than. Max ammo is 100, 10 or
            // 20 by slot.
            weapons.Add(new WeaponManager.Weapon
            {
                weaponId = armoryNumbers[guns[k]], weaponType = (W)k, weaponObject = gun, bulletPrefab = prefabs[guns[k]],
                muzzle = Child(gun.transform, "Muzzle", 0, 0, size.z / 2 + 0.5f).transform, beam = guns[k].StartsWith("Beam"),
                shellPrefab = k == 0 ? prefabs["Shell"] : null, shellEjectPoint = k == 0 ? Child(gun.transform, "ShellEject", 0.4f, 0.2f).transform : null,
                shootByNetwork = stats[0] < 0.3f, fireRate = stats[0] * slowdown, damage = stats[1] * power,
                maxAmmo = k == 0 ? 100 : k == 1 ? 10 : 20
            });
        }
        wm.weapons = weapons.ToArray();

        // The bar floats 1 unit above the top of the box, with its fill Image as a child.
        var bar = new GameObject("HealthBar", typeof(RectTransform));
        bar.transform.SetParent(t, false);
        bar.transform.localPosition = new Vector3(0, size.y + 1, 0);
        cs.healthSlider = bar.AddComponent<Slider>();
        cs.healthFill = new GameObject("Fill", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        cs.healthFill.transform.SetParent(bar.transform, false);
        MaterialManager mm = g.AddComponent<MaterialManager>();
        mm.meshRenderers = new Renderer[] { bodyRenderer };
        // Three material sets, each with its own paint and laser material, all for the single body
        // renderer.
        mm.materialSets = Enumerable.Range(0, 3).Select(i =>
        {
            MaterialSet set = Child(t, "MaterialSet" + i).AddComponent<MaterialSet>();
            set.materialMesh = Mat(name + "Paint" + i);
            set.materialLaser = Mat("Laser" + i);
            return set;
        }).ToArray();
        return g;
    }

    /// <summary>
    /// Adds the Ai component with the given scan and shoot radii, rotation speed 60 and
    /// horizontal-only rotation. Player models pass enabled false; Enemy passes true.
    /// </summary>
    static Ai Brain(GameObject g, float scan, float shoot, bool enabled)
    {
        Ai ai = g.AddComponent<Ai>();
        ai.scanRadius = scan;
        ai.shootRadius = shoot;
        ai.rotationSpeed = 60f;
        ai.rotateOnlyHorizontal = true;
        ai.enabled = enabled;
        return ai;
    }

    // A player model: the character with the player's controller, his abilities and perks, the AI that drives
    // it in the menu's demo battle (off otherwise), the drone slots, the radars and the look pivots.
    static GameObject PlayerModel(int i)
    {
        // Stats vary with the model number: health 150 + 10i, speed 5 + i % 4. Model 7 gets 220
        // health and speed 8. It uses the ally field layer and unscaled guns.
        GameObject g = Character("PlayerModel" + i, 150 + 10 * i, new Vector3(2, 1.5f, 3), 5 + i % 4, 0, LayerFieldAlly, loadouts[i], 1, 1);
        Transform t = g.transform;
        ComponentFinder cf = g.GetComponent<ComponentFinder>();
        // The humanoid walkers (6-8) also measure their weapon's turn speed, which their animation reads.
        g.GetComponent<MovingMetricsHelper>().calculateWpRotSpeed = i >= 6 && i < 9;
        g.AddComponent<PlayerController>();
        Brain(g, 40, 25, false).autoWeaponChange = true;
        // Even models get ForceFieldNetworked and the protector drone; odd models get
        // ForceFieldSimple and the healer drone.
        if (i % 2 == 0) g.AddComponent<ForceFieldNetworked>();
        else g.AddComponent<ForceFieldSimple>();
        AbilitiesManager am = g.AddComponent<AbilitiesManager>();
        am.spawnPoint = Child(t, "AbilitySpawn", 0, 0, 4).transform;
        // Each ability type appears once, so AbilitiesManager.IndexOf finds it. The array
        // positions are what a remote UseAbility call names.
        am.abilities = new[]
        {
            new AbilitiesManager.Ability { abilityType = AbilitiesManager.SpecialAbility.Turrel_Healpack, cooldown = 15, prefabName = i % 2 == 0 ? "ProtectorDrone" : "HealerDrone" },
            new AbilitiesManager.Ability { abilityType = AbilitiesManager.SpecialAbility.Reflector, cooldown = 12 },
            new AbilitiesManager.Ability { abilityType = AbilitiesManager.SpecialAbility.Time, cooldown = 20, duration = 5, radius = 20 },
            new AbilitiesManager.Ability { abilityType = AbilitiesManager.SpecialAbility.Hack, cooldown = 25, duration = 6, radius = 15 },
        };
        g.AddComponent<PerksManager>().perks = new[]
        {
            new PerksManager.Perk { perkId = 0, healthBonus = 0.2f },
            new PerksManager.Perk { perkId = 1, regeneration = 2f },
            new PerksManager.Perk { perkId = 2, healthBonus = 0.3f, regeneration = 1f },
        };
        cf.bonusField = Child(t, "BonusField").transform;
        cf.bonusField.gameObject.AddComponent<ParticleSystem>();
        cf.bonusField.gameObject.SetActive(false);
        // Sits 2 ahead on the weapon platform as a small trigger sphere.
        GameObject checker = Child(cf.weaponPlatform, "CollisionChecker", 0, 0, 2);
        Col<SphereCollider>(checker, LayerNoHit, true).radius = 0.4f;
        checker.AddComponent<CollisionChecker>();
        cf.collisionChecker = checker.transform;
        cf.radar = Child(t, "Radar", 0, 0.2f).transform;
        cf.radar.gameObject.AddComponent<Radar>().dotObjectPrefab = prefabs["RadarArrow"];
        Child(t, "Radar2", 0, 0.3f).AddComponent<Radar2>().arrowPrefab = prefabs["RadarArrow2"];
        cf.LookControlHorizontal = Child(t, "LookControl", 0, 1).transform;
        Child(cf.LookControlHorizontal, "CameraPosThirdPerson", 0, 3, -8);
        // The twin-stick camera point is 8 up and 14 back inside a pivot 1 unit above the root.
        cf.cameraPosTwinStick = Child(Child(t, "TwinStickPivot", 0, 1).transform, "CameraPosTwinStick", 0, 8, -14).transform;
        DroneFormationHelper dfh = Child(t, "DroneFormation").AddComponent<DroneFormationHelper>();
        // Four slots, Slot0..Slot3, at x = -4, 4, -6, 6, each 2 up and 2 back. One healer slot
        // sits 5 back.
        dfh.formationPositions = new[] { -4f, 4f, -6f, 6f }.Select((x, k) => Child(dfh.transform, "Slot" + k, x, 2, -2).transform).ToArray();
        dfh.healerPositions = new[] { Child(dfh.transform, "HealerSlot", 0, 2, -5).transform };
        cf.droneFormationHelper = dfh;
        // Called last, so the callback sees the finished model.
        modelEffects(g, i);
        return g;
    }

    // Enemies (player and team 777 once AutoSetCharacter runs), drones and bases. Enemies shoot at a third of
    // the player's damage and rate; each drops its bonus.
    static GameObject Enemy(string name, float health, Vector3 size, float speed, float hover, string[] guns, string bonus, float scan, float shoot)
    {
        // Power 0.3 and slowdown 3: BulletSlow's 12 damage at rate 0.25 becomes 3.6 damage at rate
        // 0.75.
        GameObject g = Character(name, health, size, speed, hover, LayerFieldEnemy, guns, 0.3f, 3f);
        Ai ai = Brain(g, scan, shoot, true);
        ai.manualMovement = speed == 0;
        // True only when slots 0 and 2 are both filled: EnemyTank and EnemyDrone, not the turret
        // or the healer drones.
        ai.autoWeaponChange = guns.Length > 2 && guns[0] != null && guns[2] != null;
        // The cast applies to health before the integer division: 150 gives 30, and 60 gives 12.
        g.GetComponent<CharacterStats>().rewardScore = (int)health / 5;
        // The bonus name must be registered by BuildBodies. With dropChance 1 the drone prefabs,
        // which pass null, are the only ones that drop nothing.
        if (bonus != null)
        {
            BonusSpawner bs = g.AddComponent<BonusSpawner>();
            bs.bonusPrefabs = new[] { prefabs[bonus] };
            bs.dropChance = 1f;
        }
        return Reg(g);
    }

    static void BuildEnemies()
    {
        var tank = new Vector3(2, 1.5f, 3);
        var drone = new Vector3(1, 0.6f, 1);
        const float hover = 0.5f;
        // Speed 0: no NavMeshAgent, and manualMovement is on.
        Enemy("EnemyTurret", 100, tank, 0, 0, new[] { "BulletSlow" }, "BonusAmmo", 30, 25);
        Enemy("EnemyTank", 150, tank, 3.5f, 0, new[] { "BulletRifle", null, "BeamFlameThrower" }, "BonusRepair", 35, 20);
        Enemy("EnemyDrone", 60, drone, 5, hover, new[] { "BulletShrapnel", null, "BeamLightning" }, "BonusAmmo", 35, 15);
        Enemy("EnemyHealerDrone", 60, drone, 5, hover, new[] { null, null, "BeamStickyHealing" }, "BonusRepair", 35, 15).GetComponent<Ai>().healer = true;
        // The player's drones, which his Turrel_Healpack ability spawns: they take his ids and keep formation.
        Enemy("ProtectorDrone", 80, drone, 6, hover, new[] { "BulletRifle" }, null, 30, 20).GetComponent<Ai>().Protector = true;
        Ai healer = Enemy("HealerDrone", 60, drone, 6, hover, new[] { null, null, "BeamStickyHealing" }, null, 30, 15).GetComponent<Ai>();
        healer.healer = true;
        healer.Protector = true;
        // Bases skip Enemy, so they get no Ai, reward or bonus. They have no guns, 1000 health,
        // and a field layer chosen by side.
        foreach (string side in new[] { "EnemyBase", "AllyBase" })
        {
            GameObject b = Character(side, 1000, new Vector3(6, 4, 6), 0, 0, side == "AllyBase" ? LayerFieldAlly : LayerFieldEnemy, new string[0], 1, 1);
            // Character placed the root on the vehicle layer; this moves only the root, so the
            // field child keeps its field layer.
            b.layer = LayerBase;
            CharacterStats cs = b.GetComponent<CharacterStats>();
            cs.isBase = true;
            cs.rewardScore = 200;
            Reg(b);
        }
    }

    /// <summary>
    /// Game-mode rules, set on each Director before it is registered.
    /// </summary>
    static void BuildDirectors()
    {
        Dir("directorDemo", d => { d.endless = true; d.unlimitedRespawns = true; });
        Dir("directorSurvive", d => { d.respawnCount = 3; d.winWhenNoEnemies = true; });
        Dir("directorDefence", d => { d.respawnCount = 3; d.checkBases = true; d.timeLimit = 300; d.winOnTimeout = true; });
        Dir("directorDeathmatch", d => { d.unlimitedRespawns = true; d.scoreLimit = 10; d.timeLimit = 300; });
        Dir("directorAssault", d => { d.respawnCount = 5; d.checkBases = true; });
        Dir("directorTraining", d => { d.unlimitedRespawns = true; d.endless = true; });
    }

    /// <summary>
    /// Tagged "Director" with a PhotonView. The settings callback runs before Reg, so the stored
    /// prefab already holds them.
    /// </summary>
    static void Dir(string name, System.Action<Director> settings)
    {
        var g = new GameObject(name);
        g.tag = "Director";
        g.AddComponent<PhotonView>();
        settings(g.AddComponent<Director>());
        Reg(g);
    }
}
