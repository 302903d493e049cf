/*
 * Plays the level scene through the host's typed commands and checks input, weapons, AI, scoring,
 * respawns and team play. Commands.Run starts a host run with a scratch prefs file and a command
 * script. Do then keeps issuing commands to that same running game and captures what they print,
 * so each fact reads as one session. Commands echo as "> command" lines, and several facts split
 * on these to separate output before a command from output after it. Helpers spawn, find and kill
 * characters directly so a fact need not play its way to a state.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 11-17: host/'s level scene played through typed commands.
public class LevelTests
{
    /// <summary>
    /// Prefs lines are tab-separated; Single seeds GameMode, and TwinStick seeds enableThirdPerson
    /// with 0.
    /// </summary>
    const string Single = "i\tGameMode\t9", TwinStick = "i\tenableThirdPerson\t0";
    /// <summary>
    /// Loads the level, gives its objects time to start, presses respawn and waits again so a
    /// player model exists before a fact's own commands.
    /// </summary>
    static readonly string[] Start = { "load game_level0", "frames 10", "click RespawnButton", "frames 15" };

    static string Prefs(params string[] lines)
    {
        string file = Scratch.File();
        File.WriteAllLines(file, lines);
        return file;
    }

    /// <summary>
    /// Prefixes the fact's commands with Start and returns all printed output.
    /// </summary>
    static string Play(string prefs, params string[] lines) { return Commands.Run(Start.Concat(lines), prefs); }

    // More commands in the running game; returns what they print.
    static string Do(params string[] lines)
    {
        // Debug.Out is swapped for a StringWriter so only these commands' output is captured, then
        // put back.
        var output = new StringWriter();
        TextWriter old = Debug.Out;
        Debug.Out = output;
        foreach (string line in lines) Commands.Execute(line);
        Debug.Out = old;
        return output.ToString();
    }

    static GameObject Player { get { return PlayerSpawner.myActivePlayer; } }
    /// <summary>
    /// The name may be a path such as WeaponButton0/Text, resolved by Commands.FindObject.
    /// </summary>
    static T Find<T>(string name) where T : Component { return Commands.FindObject(name).GetComponent<T>(); }

    static CharacterStats Char(string name)
    {
        GameObject g = GameObject.Find(name);
        // Gives null when the object is gone, as after a kill, so callers can test for a destroyed
        // target.
        return g != null ? g.GetComponent<CharacterStats>() : null;
    }

    static GameObject Spawn(string prefab, Vector3 at, float yaw = 0)
    {
        return (GameObject)Object.Instantiate(LevelPrefabs.Prefab(prefab), at, Quaternion.Euler(0, yaw, 0));
    }

    // Made inactive, so its NetworkAgent is gone before any of its components starts.
    static GameObject SpawnWithoutNetworkAgent(string prefab, Vector3 at)
    {
        // The holder is inactive, so the copy under it gets no Awake or Start. Destroy only takes
        // effect at the end of a frame, which is why one frame runs before the holder is
        // activated. In the other order, the components would start beside a live NetworkAgent.
        GameObject holder = new GameObject("Holder");
        holder.SetActive(false);
        GameObject loner = Object.Instantiate(LevelPrefabs.Prefab(prefab), holder.transform);
        loner.transform.position = at;
        Object.Destroy(loner.GetComponent<NetworkAgent>());
        Do("frames 1");
        holder.SetActive(true);
        return loner;
    }

    [Fact]
    public void Job11_LevelSelectStartsTheLevelOfflineAndRespawnSpawnsTheModelAtItsSpawnPoint()
    {
        string output = Commands.Run(new[] { "frames 3", "click PlayButton", "frames 15", "click game_level0", "frames 10", "screens", "texts",
            "click RespawnButton", "frames 30", "screens", "chars" }, Prefs());
        // Output before the respawn click lands in parts[0] and output after it in parts[1].
        string[] parts = output.Split("> click RespawnButton");
        Assert.Contains("scene game_level0", parts[0]);
        Assert.Contains("screen GameRespawnUI", parts[0]);
        Assert.Contains("text RespawnsLeftValue: 3", parts[0]);
        Assert.Contains("screen GameMainUI", parts[1]);
        // A fresh model spawns at full health, 252, on its spawn point (0, 0, -20).
        Assert.Contains("char PlayerModel6(Clone) team 0 health 252/252 at (0.0, 0.0, -20.0)", parts[1]);
        Assert.True(PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
        Assert.Equal(PlayerSpawner.GameMode.Single, PlayerSpawner.MyGameMode);
        Assert.NotNull(GameObject.Find("directorSurvive(Clone)"));
        Assert.Single(NetworkScoreCounter.NetworkScoreCounters);
        Vector3 behind = Player.GetComponent<ComponentFinder>().LookControlHorizontal.GetChild(0).position;
        // The camera must sit within 0.5 of the first child of the horizontal look transform, the
        // point behind the vehicle.
        Assert.True(Vector3.Distance(Camera.main.transform.position, behind) < 0.5f);
    }

    [Fact]
    public void Job12_AxesMoveAndAimTheLookStickFiresButtonsSwitchWeaponsUseAbilitiesAndTheTouchPadFires()
    {
        // The humanoid start model turning on the spot steps sideways.
        Assert.Contains("DirectionX_f 0.20", Play(Prefs(Single, TwinStick), "axis HorizontalLook -1", "frames 3", "axis HorizontalLook 0", "effects",
            "axis Horizontal 1", "seconds 1", "axis Horizontal 0"));
        // One second of full Horizontal input moves the model more than 3 units along x while z
        // stays within 0.1 of -20.
        Assert.True(Player.transform.position.x > 3f && Mathf.Abs(Player.transform.position.z + 20f) < 0.1f);
        Transform platform = Player.GetComponent<ComponentFinder>().WeaponPlatform();
        Do("axis HorizontalLook 1", "seconds 1", "axis HorizontalLook 0", "frames 1");
        // A second of full look input turns the weapon platform to 90 degrees, compared to whole
        // degrees.
        Assert.Equal(90f, platform.eulerAngles.y, 0);
        // The ammo count on the button fell below 100, because the look stick also fires.
        Assert.True(int.Parse(Find<Text>("WeaponButton0/Text").text) < 100);
        // The turret is either destroyed, so Char gives null, or below 100 health.
        Assert.True(Char("EnemyTurret0") == null || Char("EnemyTurret0").currentHealth < 100);

        Do("click WeaponButton2", "frames 1");
        Assert.Equal(30, Player.GetComponent<WeaponManager>().ActiveWeaponNum);
        Assert.True(Find<Image>("WeaponButton2/ActiveImage").enabled && !Find<Image>("WeaponButton0/ActiveImage").enabled);
        Do("click SpecialButton1", "frames 1");
        Assert.True(Player.GetComponent<ComponentFinder>().forceField.gameObject.activeSelf);
        // Using the same ability again in the next frame shows its error image instead.
        Do("click SpecialButton1", "frames 1");
        Assert.True(Find<Transform>("SpecialButton1/ErrorImage").gameObject.activeSelf);

        // Third person: a drag to the left on the touch pad turns the vehicle and the camera left, and its fire button
        // fires the active weapon.
        float yaw = platform.eulerAngles.y;
        // The touch pad is pressed at (350, -200) and dragged 40 units left while held for a
        // second.
        Do("click CameraModeButton", "click WeaponButton1", "down TouchPad 350 -200", "drag TouchPad -40 0", "seconds 1", "up TouchPad", "frames 1");
        Assert.True(SettingsManager.enableThirdPersonMode);
        // DeltaAngle below -5 means the platform turned left by more than 5 degrees; the camera
        // must then face within 5 degrees of it.
        Assert.True(Mathf.DeltaAngle(yaw, platform.eulerAngles.y) < -5);
        Assert.True(Mathf.Abs(Mathf.DeltaAngle(platform.eulerAngles.y, Camera.main.transform.eulerAngles.y)) < 5);
        Assert.True(int.Parse(Find<Text>("WeaponButton1/Text").text) < 10);

        // A weapon fired dry flashes its error; the pause screen hides the flash, and after it the error flashes again.
        Do("down TouchPad 350 -200", "seconds 12", "click PauseButton", "seconds 0.5", "click ResumeButton", "seconds 0.5");
        Assert.True(Find<Transform>("WeaponButton1").Find("ErrorImage").gameObject.activeSelf);
        Do("up TouchPad");
        // A vehicle that turns out to have no NetworkAgent counts as remote: the move axis leaves it standing.
        GameObject loner = SpawnWithoutNetworkAgent("PlayerModel6", Player.transform.position + new Vector3(-10, 0, 10));
        Vector3 stand = loner.transform.position;
        Do("frames 3", "axis Horizontal 1", "seconds 1", "axis Horizontal 0");
        // Position is compared exactly: no movement at all is allowed.
        Assert.Equal(stand, loner.transform.position);
    }

    [Fact]
    public void Job13_EachBulletAndBeamKindFromTheChosenModelsWeaponsHitsTheTargetInItsPath()
    {
        // Models 0-5 (chosen in the armory) carry every kind: rifle, mortar, laser; slow, homing, lightning; shrapnel,
        // mine, sticky; railgun, napalm, flame; slow, shock wave, healing lock; shrapnel, mortar, healing sticky beam.
        string prefs = Prefs(Enumerable.Range(0, 6).Select(i => "i\tplUnl" + i + "\t1").Append(TwinStick).ToArray());
        for (int model = 0; model < 6; model++)
        {
            // Each model gets its own run through the armory, the menu and the level.
            Commands.Run(new[] { "frames 3", "click ArmoryButton", "seconds 1", "click Item_PlayerModel" + model, "click BackButton_Armory",
                "seconds 0.5", "click PlayButton", "frames 15", "click game_level0", "frames 15", "click RespawnButton", "frames 15" }, prefs);
            Assert.Equal("PlayerModel" + model + "(Clone)", Player.name);
            WeaponManager.Weapon[] weapons = Player.GetComponent<WeaponManager>().weapons;
            for (int slot = 0; slot < 3; slot++)
            {
                string kind = weapons[slot].bulletPrefab.name;
                // Range by kind: 15 for BulletMortar, 3.5 for BulletMine and 6 for the rest,
                // always along -z from the player.
                float distance = kind == "BulletMortar" ? 15 : kind == "BulletMine" ? 3.5f : 6;
                CharacterStats target = Spawn("EnemyTurret", Player.transform.position + new Vector3(0, 0, -distance)).GetComponent<CharacterStats>();
                bool heals = kind == "BeamStickyHealing";
                if (heals)
                {
                    // For the healing beam the target is set to character 5, 0 and damaged by 50,
                    // so healing shows as health rising above 50.
                    target.GetComponent<NetworkAgent>().SetCharacter(5, 0);
                    target.TakeDamage(50, target.transform.position, Bullet.BulletType.Energy, 777);
                }
                Do("frames 2", "click WeaponButton" + slot, "axis VerticalLook 1", "seconds 2.5", "axis VerticalLook 0", "seconds 1");
                // kind is the failure message, naming the bullet that missed.
                Assert.True(heals ? target.currentHealth > 50 : target == null || target.currentHealth < 100, kind);
                if (kind == "BeamFlameThrower") Assert.True(target == null || target.transform.Find("FireEffect").gameObject.activeSelf);
                // Removing each target keeps the next slot's shot from hitting a leftover one.
                if (target != null) Object.Destroy(target.gameObject);
            }
        }
        // A force field takes the shots instead of its vehicle.
        CharacterStats shielded = Spawn("EnemyTurret", Player.transform.position + new Vector3(0, 0, -6)).GetComponent<CharacterStats>();
        Do("frames 2");
        // With the field on, the rifle's hits must leave the turret at its full 100 while the
        // field's Fraction drops below 1.
        shielded.TurnOnForceField();
        Do("click WeaponButton0", "axis VerticalLook 1", "seconds 0.3", "axis VerticalLook 0", "seconds 1");
        Assert.Equal(100, shielded.currentHealth);
        Assert.True(shielded.GetComponent<ComponentFinder>().forceField.Fraction < 1);
        // A mortar shell landing on one vehicle also hurts the one beside it.
        Object.Destroy(shielded.gameObject);
        CharacterStats under = Spawn("EnemyTurret", Player.transform.position + new Vector3(0, 0, -17)).GetComponent<CharacterStats>();
        // Two turrets 17 units out and 3 apart, so a single mortar landing must hurt both.
        CharacterStats beside = Spawn("EnemyTurret", Player.transform.position + new Vector3(3, 0, -17)).GetComponent<CharacterStats>();
        Do("frames 2", "click WeaponButton1", "axis VerticalLook 1", "seconds 0.3", "axis VerticalLook 0", "seconds 2");
        Assert.True(under.currentHealth < 100 && beside.currentHealth < 100);
    }

    [Fact]
    public void Job14_EnemiesAttackHealersHealDronesKeepFormationAndFollowTheModeAndHackTurnsAnEnemy()
    {
        string output = Play(Prefs(Single), "seconds 3", "chars");
        // The part after the chars echo must no longer show the player at full 252 health.
        Assert.DoesNotContain("PlayerModel6(Clone) team 0 health 252/252", output.Split("> chars")[1]);
        CharacterStats turret = Char("EnemyTurret0");
        // 60 damage leaves the turret at 40 of 100, so more than 45 four seconds later means the
        // healer drone repaired it.
        turret.TakeDamage(60, turret.transform.position, Bullet.BulletType.Energy, 0);
        Spawn("EnemyHealerDrone", turret.transform.position + new Vector3(12, 0, 0));
        Do("seconds 4");
        Assert.True(turret.currentHealth > 45);
        Do("click SpecialButton0", "click SpecialButton3", "seconds 3");
        Ai drone = GameObject.Find("ProtectorDrone(Clone)").GetComponent<Ai>();
        Assert.Equal(0, drone.GetComponent<NetworkAgent>().TeamId);
        Assert.True(drone.Protector);
        Transform slot = Player.GetComponentInChildren<DroneFormationHelper>().formationPositions[0];
        // Only horizontal distance counts: the slot's y is replaced by the drone's own height.
        Assert.True(Vector3.Distance(drone.transform.position, new Vector3(slot.position.x, drone.transform.position.y, slot.position.z)) < 1.5f);
        // TeamIdAi 0 shows the hacked turret now counts on the player's team.
        Assert.Equal(0, GameObject.Find("EnemyTurret0").GetComponent<NetworkAgent>().TeamIdAi);
        DroneFormationHelper formation = Player.GetComponentInChildren<DroneFormationHelper>();
        // The first healer gets healer slot 0; a second one falls back to a regular formation
        // slot.
        Assert.Same(formation.healerPositions[0], formation.getFormationPosition(new GameObject("Healer1").transform, true));
        Assert.Contains(formation.getFormationPosition(new GameObject("Healer2").transform, true), formation.formationPositions);
        Do("click DroneModeButton", "frames 1");
        Assert.False(DroneModeControl.DefenceMode || drone.Protector);

        // Out of defence mode the drone has its full speed again.
        Assert.Equal(LevelPrefabs.Prefab("ProtectorDrone").GetComponent<UnityEngine.AI.NavMeshAgent>().speed, drone.MaxSpeed);
        // A unit with no target wanders to a point 20 units from itself.
        Ai wanderer = Spawn("EnemyTank", new Vector3(40, 0, 40), 225).GetComponent<Ai>();
        // Reads Ai's private tp field by reflection: the point the unit is heading for.
        var tp = typeof(Ai).GetField("tp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        Do("frames 5");
        // The increment runs one frame after each check, so 150 consecutive frames are tested;
        // 20.1 leaves 0.1 of slack over the 20 units.
        for (int i = 0; i < 150; i++, Do("frames 1"))
        {
            Assert.True(Vector3.Distance((Vector3)tp.GetValue(wanderer), wanderer.transform.position) < 20.1f);
        }
        // A unit with no NetworkAgent controls itself: it finds the player in its range and aims at him.
        Kill(drone.GetComponent<CharacterStats>());
        GameObject loner = SpawnWithoutNetworkAgent("EnemyTank", Player.transform.position + new Vector3(-10, 0, 0));
        Do("seconds 2");
        Transform aim = loner.GetComponent<ComponentFinder>().WeaponPlatform();
        Vector3 toPlayer = Player.transform.position - aim.position;
        // CalculateDirection must be set, and the aim must lie within 15 degrees of the player,
        // measured on the flat.
        Assert.True(loner.GetComponent<Ai>().CalculateDirection && Vector3.Angle(aim.forward, new Vector3(toPlayer.x, 0, toPlayer.z)) < 15);
    }

    [Fact]
    public void Job15_AKillScoresAndDropsTheBonusThePlayerPicksUpAndTheRadarsShowEachKind()
    {
        // Two seconds of look input aim at EnemyTurret0 and destroy it.
        string output = Play(Prefs(Single, TwinStick), "axis HorizontalLook 1", "seconds 2", "axis HorizontalLook 0", "seconds 1", "chars");
        Assert.DoesNotContain("char EnemyTurret0", output.Split("> chars")[1]);
        // The single kill is worth 20 score and at least 10 experience.
        Assert.Equal(20, PlayerSpawner.myScoreCounter.score);
        Assert.Equal(1, PlayerSpawner.myScoreCounter.kills);
        Assert.True(CrystalsManager.ExperienceCount >= 10);
        Assert.NotNull(GameObject.Find("BonusAmmo(Clone)"));

        // Radar: one arrow per character or bonus, by kind; Radar2 the same with its meshes.
        var arrows = Player.GetComponentInChildren<Radar>().GetComponentsInChildren<RadarArrow>()
            .Select(a => a.arrowRenderers.First(r => r.enabled).name).OrderBy(n => n);
        // The first enabled renderer's name tells each arrow's kind; names are sorted so the order
        // of arrows does not matter.
        Assert.Equal(new[] { "BonusArrow", "EnemyArrow" }, arrows);
        var arrows2 = Player.GetComponentInChildren<Radar2>().GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh.name).OrderBy(n => n);
        Assert.Equal(new[] { "BonusArrow", "EnemySmallArrow" }, arrows2);

        // Driving along x for 2.5 s runs over the ammo bonus, which disappears and refills the
        // weapon to 100.
        Do("axis Horizontal 1", "seconds 2.5", "axis Horizontal 0", "frames 1");
        Assert.Null(GameObject.Find("BonusAmmo(Clone)"));
        Assert.Equal("100", Find<Text>("WeaponButton0/Text").text);
        CharacterStats me = Player.GetComponent<CharacterStats>();
        // 777 is the enemy team's id, as KillEnemies uses; the repair bonus spawned on the spot
        // must undo the 100 damage in full.
        me.TakeDamage(100, me.transform.position, Bullet.BulletType.Energy, 777);
        PhotonNetwork.Instantiate("BonusRepair", me.transform.position, Quaternion.identity, 0);
        Do("frames 2");
        Assert.Equal(me.maxHealth, me.currentHealth);
    }

    /// <summary>
    /// Damage far above any health; the last argument is the other side's id, 777 for a team-0
    /// victim and 0 for anyone else.
    /// </summary>
    static void Kill(CharacterStats c) { c.TakeDamage(100000, c.transform.position, Bullet.BulletType.Explosive, c.GetComponent<NetworkAgent>().TeamId == 0 ? 777 : 0); }

    static void KillEnemies() { foreach (CharacterStats c in Object.FindObjectsOfType<CharacterStats>().Where(c => c.GetComponent<NetworkAgent>().TeamId == 777)) Kill(c); }

    [Fact]
    public void Job16_DeathsUseRespawnsTheLastEndsTheGameAndAWinCompletesTheMissionOrShowsTheReward()
    {
        string prefs = Prefs(Single);
        Play(prefs);
        // The first death uses one of three respawns, leaving 2.
        Kill(Player.GetComponent<CharacterStats>());
        string output = Do("frames 15", "show");
        Assert.Contains("screen GameRespawnUI", output);
        Assert.Contains("text RespawnsLeftValue: 2", output);
        Assert.Contains("text FeedText: Enemy killed Player 0", output);
        Assert.Contains("screen GamePauseUI", Do("click RespawnButton", "frames 15", "click PauseButton", "frames 2", "screens"));
        // The pause screen stops the game clock by setting timeScale to 0.
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("text TutorialMoveText", Do("click ResumeButton", "frames 15", "click HelpButton", "frames 15", "texts"));
        Assert.Contains("screen GameMainUI", Do("click NextButton0", "click CloseTutorialButton", "frames 15", "screens"));
        output = "";
        // Three more deaths use up the remaining respawns (2, 1, 0), so the last one ends the game
        // as a loss with no reward.
        for (int i = 0; i < 3; i++)
        {
            Kill(Player.GetComponent<CharacterStats>());
            output += Do("frames 15", "click RespawnButton", "frames 15");
        }
        output += Do("screens", "texts");
        Assert.Contains("fail to report global score", output);
        Assert.Contains("screen GameOverUI", output);
        Assert.Contains("text YouLoseText: You lose", output);
        Assert.DoesNotContain("RewardValue", output);

        output = Do("click RestartButton", "frames 15", "click RespawnButton", "frames 15", "screens");
        Assert.Contains("screen GameMainUI", output);
        KillEnemies();
        output = Do("seconds 1", "show");
        Assert.Contains("screen GameMissionCompleteUI", output);
        Assert.Contains("text UnlockBonusValue: 20", output);
        // The win unlocks game_level1 (1), and game_level0 holds 4.
        Assert.Equal(1, PlayerPrefs.GetInt("game_level1"));
        Assert.Equal(4, PlayerPrefs.GetInt("game_level0"));

        Do("click RestartButton_Mission", "frames 15", "click RespawnButton", "frames 15");
        KillEnemies();
        output = Do("seconds 1", "show");
        Assert.Contains("text YouWinText: You win!", output);
        // The second win of the same level shows the win screen with a reward of 10, and
        // VictoryCount reads 1.
        Assert.Contains("text RewardValue: 10", output);
        Assert.Equal(1, PlayerPrefs.GetInt("VictoryCount"));
        Assert.Contains("scene menu", Do("click LeaveButton_GameOver", "frames 3", "screens"));

        // Deathmatch: a respawn takes the spawn point whose nearest enemy player is farthest.
        Play(Prefs("i\tGameMode\t1"));
        // Two enemy models stand on respawn points 0 and 2; a second later the player dies and
        // respawns.
        Transform a = Spawn("PlayerModel7", GameObject.Find("RespawnPoint0").transform.position).transform;
        Transform b = Spawn("PlayerModel7", GameObject.Find("RespawnPoint2").transform.position).transform;
        Do("seconds 1");
        Kill(Player.GetComponent<CharacterStats>());
        Do("frames 15", "click RespawnButton", "frames 15");
        // More than 50 units from both means neither occupied point was taken.
        Assert.True(Vector3.Distance(Player.transform.position, a.position) > 50 && Vector3.Distance(Player.transform.position, b.position) > 50);
    }

    [Fact]
    public void Job17_TheSwitchTeamButtonMovesThePlayerOfTheLargerTeamAndChatShowsInTheFeed()
    {
        string output = Commands.Run(new[] { "frames 3", "click MultiplayerButton", "seconds 1", "click CreateServerButton", "frames 5",
            "dropdown ServerModeDropdown 4", "click CreateButton", "seconds 1", "texts", "click SwitchTeamButton", "frames 10", "texts" }, Prefs());
        // The output is split on the switch click's echo; dropdown index 4 chose the server mode.
        string[] parts = output.Split("> click SwitchTeamButton");
        Assert.Contains("text NotificationText: You joined the blue team", parts[0]);
        Assert.Contains("text NotificationText: You joined the red team", parts[1]);
        // After the switch the player is on team 0, shown red, and his score counter agrees.
        Assert.Equal(0, PlayerSpawner.TeamId);
        Assert.Equal(0, PlayerSpawner.myScoreCounter.teamId);
        Assert.Equal(Color.red, Find<Image>("RespawnButton").color);
        Assert.Equal(Char("AllyBase").allyColor, Char("AllyBase").healthFill.color);
        // Chat button 2 sends Help me! as Player 1 into the feed.
        Assert.Contains("text FeedText: Player 1: Help me!", Do("click RespawnButton", "frames 15", "click ChatButton2", "texts"));
    }
}
