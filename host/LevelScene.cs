// The level scenes "game_level0".. as the editor saved them, one builder for all by level number: ground,
// walls and rocks, spawn points, camera, enemies standing in the level (none in PVP modes; bases in base
// modes), the GameManager with the game screens and their controls, and PlayerSpawner with its models and
// directors, and the controls layout editor whose live controls are the HUD's.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GM = PlayerSpawner.GameMode;
using S = UIScreen.UIScreenType;

public static partial class Scenes
{
    /// <summary>
    /// Every level scene gets the world effects built under its World object.
    /// </summary>
    static partial void RegisterLevels() { LevelScene.Register(root => AddWorldEffects(root)); }
}

public static class LevelScene
{
    /// <summary>
    /// Level numbers 0 to 8 and 19. Each becomes a scene named "game_level" plus the number.
    /// </summary>
    public static readonly int[] Levels = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 19 };
    /// <summary>
    /// The co-op spawn point. The enemies placed in non-PVP modes are laid out relative to it.
    /// </summary>
    public static readonly Vector3 SpawnPVE = new Vector3(0, 0, -20);

    /// <summary>
    /// Set by Register and called by Build once the world and spawn points exist.
    /// </summary>
    static Action<Transform> worldEffects;
    /// <summary>
    /// Set at the start of BuildUI. Btn reads it, so Btn works only after that point.
    /// </summary>
    static GameManager gm;

    public static void Register(Action<Transform> addWorldEffects)
    {
        worldEffects = addWorldEffects;
        // A fresh engine is a fresh game: no characters, score counters or player of an earlier run are left.
        CharacterStats.searhableCharacters.Clear();
        NetworkScoreCounter.NetworkScoreCounters.Clear();
        PlayerSpawner.myActivePlayer = null;
        DroneModeControl.DefenceMode = true;
        foreach (int n in Levels)
        {
            // Each registered builder gets its own level number to build.
            int level = n;
            SceneManager.RegisterScene("game_level" + n, () => Build(level));
        }
    }

    // The mode PlayerSpawner will read: the room's in an online room, else the one LevelButton stored.
    static GM Mode()
    {
        Room room = PhotonNetwork.room;
        // An online room's mode property wins. Offline, or without the property, the stored
        // GameMode is used, with 15 when none is stored.
        if (!PhotonNetwork.offlineMode && room != null && room.CustomProperties["mode"] != null)
        {
            return RoomPropsDecoder.GetModeType(room.CustomProperties["mode"].ToString());
        }
        return (GM)PlayerPrefs.GetInt("GameMode", 15);
    }

    static GameObject Place(string name, Vector3 pos, float yaw, Transform parent = null)
    {
        var g = new GameObject(name);
        // With a null parent the object stays at the scene root. The position and yaw are set in
        // world space after parenting.
        g.transform.SetParent(parent, false);
        g.transform.position = pos;
        g.transform.rotation = Quaternion.Euler(0, yaw, 0);
        return g;
    }

    static void Block(Transform world, string name, int layer, Vector3 pos, Vector3 size)
    {
        // A box of the given size on the given layer, with an empty named mesh and a renderer, so
        // it collides and shows up in the scene lists.
        GameObject g = Place(name, pos, 0, world);
        g.layer = layer;
        g.AddComponent<BoxCollider>().size = size;
        g.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = name + "Mesh" };
        g.AddComponent<MeshRenderer>();
    }

    static GameObject Spawn(string prefab, string name, Vector3 pos, float yaw)
    {
        // Instantiate returns Object, so the cast is needed. The copy is renamed so commands can
        // find it by a short name.
        var g = (GameObject)UnityEngine.Object.Instantiate(LevelPrefabs.Prefab(prefab), pos, Quaternion.Euler(0, yaw, 0));
        g.name = name;
        return g;
    }

    // The ids a scene character's NetworkAgent is saved with (private serialized fields the inspector sets);
    // it announces them itself once it starts.
    static void Owner(GameObject g, int playerId, int teamId)
    {
        NetworkAgent agent = g.GetComponent<NetworkAgent>();
        var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        // The fields are set through reflection because they are private. They must be set before
        // the object starts, when the agent announces them.
        typeof(NetworkAgent).GetField("playerId", flags).SetValue(agent, playerId);
        typeof(NetworkAgent).GetField("teamId", flags).SetValue(agent, teamId);
    }

    static void Build(int n)
    {
        GM mode = Mode();
        // In these modes no enemies stand in the level.
        bool pvp = mode == GM.Deathmatch || mode == GM.TeamDeathmatch || mode == GM.TeamAssault;
        // The half size grows with the last digit of the level number. Level 0 gives 50, level 5
        // gives 60 and level 19 gives 68.
        float half = 50 + 2 * (n % 10);

        new GameObject("EventSystem", typeof(EventSystem));
        var cam = Place("Main Camera", new Vector3(0, 20, -45), 0);
        cam.transform.rotation = Quaternion.Euler(30, 0, 0);
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        cam.AddComponent<CameraFollow>();
        // The scene's own sun. AddWorldEffects finds this directional light and uses it.
        Place("Sun", new Vector3(0, 30, 0), 0).AddComponent<Light>().type = LightType.Directional;
        new GameObject("GraphicsSettingsHelper", typeof(GraphicsSettingsHelper));

        Transform world = new GameObject("World").transform;
        // The ground is 1 thick with its centre at -0.5, so its top is at y 0, and it spans 2 ×
        // half on each side.
        Block(world, "Ground", LevelPrefabs.LayerGround, new Vector3(0, -0.5f, 0), new Vector3(2 * half, 1, 2 * half));
        for (int i = 0; i < 4; i++)
        {
            // Turning (0, 2, half) by 0, 90, 180 and 270 degrees puts walls on the north, east,
            // south and west edges. Even walls run along x and odd walls along z.
            Vector3 side = Quaternion.Euler(0, 90 * i, 0) * new Vector3(0, 2, half);
            Block(world, "Wall" + i, LevelPrefabs.LayerWall, side, i % 2 == 0 ? new Vector3(2 * half, 4, 1) : new Vector3(1, 4, 2 * half));
        }
        // The number of rocks is 2 plus the level mod 4. Level 0 gets 2 and level 3 gets 5. They
        // step 12 apart in x and alternate between z 8 and 14.
        for (int i = 0; i < 2 + n % 4; i++)
        {
            Block(world, "Rock" + i, LevelPrefabs.LayerWall, new Vector3(-25 + 12 * i, 1, 8 + 6 * (i % 2)), new Vector3(3, 2, 3));
        }
        Place("PlayerSpawnPosPVE", SpawnPVE, 0, world);
        for (int i = 0; i < 4; i++)
        {
            // Four respawn points on the diagonals, at 0.8 of half from the centre. Yaw 225 + 90i
            // turns each one to face the centre. The first one sits to the north-east and faces
            // south-west.
            Place("RespawnPoint" + i, Quaternion.Euler(0, 45 + 90 * i, 0) * new Vector3(0, 0, half * 0.8f), 225 + 90 * i, world).tag = "Respawn";
        }
        // The two assault spawns stand 12 inside the south and north walls, facing each other.
        Place("PlayerSpawnPosAssault1", new Vector3(0, 0, 12 - half), 0, world);
        Place("PlayerSpawnPosAssault2", new Vector3(0, 0, half - 12), 180, world);
        // Called after all spawn points exist, so the spawn beam finds PlayerSpawnPosPVE.
        worldEffects(world);

        // SerializeTest on its own networked object, its view observing it.
        var serializeTest = new GameObject("SerializeTest", typeof(PhotonView));
        // The view observes the component added on the same line.
        serializeTest.GetComponent<PhotonView>().ObservedComponents.Add(serializeTest.AddComponent<SerializeTest>());
        GameObject spawnerGo = new GameObject("PlayerSpawner", typeof(PhotonView));
        // The spawner stays inactive until the end of Build, so it starts only after the UI,
        // enemies and bases exist.
        spawnerGo.SetActive(false);
        PlayerSpawner ps = Scenes.AddPlayerSpawner(spawnerGo);

        BuildUI(ps);

        if (!pvp)
        {
            // One turret always stands 15 to the right of the co-op spawn, facing it.
            Spawn("EnemyTurret", "EnemyTurret0", SpawnPVE + new Vector3(15, 0, 0), -90);
            if (n == 19 || mode == GM.Training)
            {
                // Level 19 and Training add two more turrets, 10 and 20 further along z.
                for (int i = 1; i < 3; i++) Spawn("EnemyTurret", "EnemyTurret" + i, SpawnPVE + new Vector3(15, 0, 10 * i), -90);
            }
            else
            {
                // The number of tanks is 1 plus min(n/3, 3). Level 0 gets 1, level 4 gets 2 and
                // levels 9 and 19 get 4.
                for (int i = 0; i < 1 + Mathf.Min(n / 3, 3); i++) Spawn("EnemyTank", "EnemyTank" + i, new Vector3(-20 + 15 * i, 0, 20 + 5 * (i % 2)), 180);
                // There are no drones at level 0. Otherwise there are 1 + n/4 drones, so level 1
                // gets 1 and level 8 gets 3.
                for (int i = 0; i < (n > 0 ? 1 + n / 4 : 0); i++) Spawn("EnemyDrone", "EnemyDrone" + i, new Vector3(15 * i - 10, 0, 35), 180);
                // The healer drone appears from level 2 on.
                if (n >= 2) Spawn("EnemyHealerDrone", "EnemyHealerDrone0", new Vector3(0, 0, 40), 180);
            }
        }
        if (mode == GM.Defence || mode == GM.CoopAssault || mode == GM.TeamAssault)
        {
            // The ally base stands 4 inside the south wall, saved with player id 900 and team 0.
            Owner(Spawn("AllyBase", "AllyBase", new Vector3(0, 0, 4 - half), 0), 900, 0);
        }
        if (mode == GM.CoopAssault || mode == GM.TeamAssault)
        {
            GameObject enemyBase = Spawn("EnemyBase", "EnemyBase", new Vector3(0, 0, half - 6), 180);
            // The enemy base always stands 6 inside the north wall. It gets its owner ids, 901 and
            // team 1, only in TeamAssault.
            if (mode == GM.TeamAssault) Owner(enemyBase, 901, 1);
        }
        // Switching it on last starts PlayerSpawner with the whole scene in place.
        spawnerGo.SetActive(true);
    }

    static Button Btn(Transform p, string name, string key, string label, UnityEngine.Object target, string method, object arg = null)
    {
        Button b = UiKit.Button(p, name, key, label);
        // Every button first plays the click sound through the GameManager, then calls its own
        // target. This needs gm to be set already.
        UiKit.Call(b.onClick, gm, "clickPlay");
        UiKit.Call(b.onClick, target, method, arg);
        return b;
    }

    static JoystickAdvanced Stick(Transform p, string name, float x, string horizontal, string vertical)
    {
        // The stick is a 200-square image at the given x and y -200. Its 80-square knob starts
        // centred.
        GameObject g = UiKit.Image(p, name, x, -200, 200, 200).gameObject;
        JoystickAdvanced j = g.AddComponent<JoystickAdvanced>();
        j.joystickHandle = (RectTransform)UiKit.Image(g.transform, name + "Knob", 0, 0, 80, 80).transform;
        j.horizontalAxisName = horizontal;
        j.verticalAxisName = vertical;
        return j;
    }

    static void Images(Transform p, params string[] names)
    {
        foreach (string n in names)
        {
            Image i = UiKit.Image(p, n, 0, 0, 80, 80);
            // Flash and error images get a CanvasGroup. The cooldown and active images do not.
            if (n.EndsWith("FlashImage") || n.EndsWith("ErrorImage")) i.gameObject.AddComponent<CanvasGroup>();
        }
    }

    // The game UI, saved active with its screens (they hide themselves a frame after start): built inactive
    // and switched on at once so GameManager finds its screens.
    static void BuildUI(PlayerSpawner ps)
    {
        GameObject root = UiKit.Group(null, "GameUI");
        // Built inactive, so none of the components added below start before the whole UI exists.
        root.SetActive(false);
        Transform r = root.transform;
        gm = root.AddComponent<GameManager>();
        gm.defaultScreen = S.GameMainUI;
        gm.clickSource = root.AddComponent<AudioSource>();
        // The click source must not play when the UI starts, only on clicks.
        gm.clickSource.playOnAwake = false;
        ButtonsListener listener = root.AddComponent<ButtonsListener>();

        // The HUD: sticks, the third-person touch pad with its fire button, weapon, ability, chat and mode buttons.
        var main = UiKit.Screen<UIScreenGame>(r, "GameMainScreen", S.GameMainUI);
        Transform m = main.transform;
        main.gameAdditionalUI = UiKit.Group(m, "AdditionalUI");
        main.HealthBarsCanvas = UiKit.Group(r, "HealthBarsCanvas").AddComponent<Canvas>();
        SettingsManager sm = UiKit.Group(r, "SettingsManager").AddComponent<SettingsManager>();
        sm.masterMixer = new UnityEngine.Audio.AudioMixer { name = "MasterMixer" };
        // The two sticks sit at x -350 and 350, both at y -200. One feeds the move axes and the
        // other the look axes.
        sm.twinStickControlsMove = Stick(m, "MoveJoystick", -350, "Horizontal", "Vertical").gameObject;
        sm.twinStickControlsLook = Stick(m, "LookJoystick", 350, "HorizontalLook", "VerticalLook").gameObject;
        // The pad covers the right half from the screen's centre, so its fire button shares the other controls' frame.
        MyTouchPad pad = UiKit.Image(m, "TouchPad", 0, 0, 640, 720).gameObject.AddComponent<MyTouchPad>();
        ((RectTransform)pad.transform).pivot = new Vector2(0, 0.5f);
        pad.horizontalAxisName = "HorizontalLook";
        // The pad turns the camera through the horizontal look axis only.
        pad.axesToUse = MyTouchPad.AxisOption.OnlyHorizontal;
        pad.fireButtonArea = (RectTransform)UiKit.Image(pad.transform, "FireButton", 350, -200, 140, 140).transform;
        pad.buttonListener = listener;
        sm.thirdPersonControls = pad.gameObject;
        Transform weapons = UiKit.Node(m, "WeaponButtons", 0, 250, 360, 90).transform;
        for (int i = 0; i < 3; i++)
        {
            // Weapon buttons stand at x -100, 0 and 100. Each calls WeaponChange with its index,
            // and the same index becomes its weapon type.
            Button b = Btn(weapons, "WeaponButton" + i, null, null, listener, "WeaponChange", i);
            b.transform.localPosition = new Vector3(-100 + 100 * i, 0, 0);
            b.gameObject.AddComponent<WeaponButtonHelper>().weaponType = (WeaponManager.WeaponType)i;
            UiKit.Text(b.transform, "Text", "", false);
            Images(b.transform, "CooldownImage", "ActiveImage", "ErrorImage");
        }
        string[] abilities = { "DroneText", "ShieldText", "SlowTimeText", "HackText" };
        Transform specials = UiKit.Node(m, "SpecialButtons", 250, 0, 90, 90).transform;
        for (int i = 0; i < 4; i++)
        {
            // Ability buttons stack at y -100, 0, 100 and 200. Each is labelled with its key less
            // "Text", so the first reads "Drone".
            Button b = Btn(specials, "SpecialButton" + i, null, null, listener, "SpecialFire", i);
            b.transform.localPosition = new Vector3(0, 100 * i - 100, 0);
            b.gameObject.AddComponent<WeaponSpecialButtonHelper>();
            UiKit.Text(b.transform, "Text", abilities[i].Replace("Text", ""), false);
            Images(b.transform, "CooldownImage", "FlashImage", "ErrorImage");
        }
        string[] chat = { "ChatAttackText", "ChatDefendText", "ChatHelpText", "ChatThanksText" };
        // Chat labels drop the "Chat" prefix and turn "Text" into "!", so "ChatAttackText" reads
        // "Attack!".
        for (int i = 0; i < 4; i++) Btn(m, "ChatButton" + i, chat[i], chat[i].Substring(4).Replace("Text", "!"), listener, "Chat", i);
        Btn(m, "DroneModeButton", "DroneModeText", "Drones", listener, "SwitchDroneMode");
        Btn(m, "CameraModeButton", "CameraModeText", "Camera", sm, "ThirdPersonModeSwitch");
        // The pause and help buttons switch the GameManager to those screens.
        Btn(m, "PauseButton", "PauseText", "Pause", gm, "ChangeMode", S.GamePauseUI);
        Btn(m, "HelpButton", "HelpText", "Help", gm, "ChangeMode", S.GameTutorialUI);

        var rs = UiKit.Screen<UIScreenRespawn>(r, "RespawnScreen", S.GameRespawnUI);
        Transform t = rs.transform;
        UiKit.Text(t, "RespawnsLeftText", "Respawns left");
        rs.respawnsLeftCount = UiKit.Text(t, "RespawnsLeftValue", "", false);
        // The respawn button calls PlayerSpawn on the spawner. Its image and colours let the
        // respawn screen tint it.
        Button respawn = Btn(t, "RespawnButton", "RespawnText", "Respawn", ps, "PlayerSpawn");
        rs.respawnButtonGo = respawn.gameObject;
        rs.respawnButtonImage = respawn.GetComponent<Image>();
        rs.respawnButtonColorDefault = Color.white;
        rs.respawnButtonColorRed = Color.red;
        rs.respawnButtonColorBlue = Color.blue;
        rs.gameRestartingTextGo = UiKit.Text(t, "GameRestartingText", "The game is restarting").gameObject;
        Button sw = UiKit.Button(t, "SwitchTeamButton", "SwitchTeamText", "Switch team");
        TeamSwitchButton tsb = sw.gameObject.AddComponent<TeamSwitchButton>();
        tsb.redColor = Color.red;
        tsb.blueColor = Color.blue;
        // Wired by hand instead of through Btn, because its target, TeamSwitchButton, exists only
        // after the button is made. It starts hidden.
        UiKit.Call(sw.onClick, gm, "clickPlay");
        UiKit.Call(sw.onClick, tsb, "TeamSwitch");
        sw.gameObject.SetActive(false);
        rs.switchTeamButton = sw.gameObject;
        Btn(t, "LeaveButton_Respawn", "LeaveText", "Leave", gm, "LeaveGame");

        var pause = UiKit.Screen<UIScreenPause>(r, "PauseScreen", S.GamePauseUI);
        // Zero time scale while this screen is up, so the game stands still while paused.
        pause.forcedTimeScale = 0;
        UiKit.Text(pause.transform, "PausedText", "Paused");
        Btn(pause.transform, "ResumeButton", "ResumeText", "Resume", gm, "ChangeMode", S.GameMainUI);
        var csm = UiKit.Group(r, "ControlsSettingsManager").AddComponent<ControlsSettingsManager>();
        // This button opens the controls layout editor built further below.
        Btn(pause.transform, "ControlsSettingsButton", "ControlsSettingsText", "Controls layout", csm, "ShowControlsSettingsScreen");
        Btn(pause.transform, "RestartButton_Pause", "RestartText", "Restart", ps, "RestartGame");
        Btn(pause.transform, "LeaveButton_Pause", "LeaveText", "Leave", gm, "LeaveGame");

        var over = UiKit.Screen<UIScreenGameOver>(r, "GameOverScreen", S.GameOverUI);
        t = over.transform;
        over.winnerPanel = UiKit.Group(t, "WinnerPanel");
        UiKit.Text(over.winnerPanel.transform, "YouWinText", "You win!");
        over.looserPanel = UiKit.Group(t, "LoserPanel");
        UiKit.Text(over.looserPanel.transform, "YouLoseText", "You lose");
        over.rewardGroup = UiKit.Group(t, "RewardGroup");
        UiKit.Text(over.rewardGroup.transform, "RewardText", "Reward");
        over.rewardText = UiKit.Text(over.rewardGroup.transform, "RewardValue", "", false);
        // The game over screen keeps its restart button so it can show or hide it.
        over.restartButton = Btn(t, "RestartButton", "RestartText", "Restart", ps, "RestartGame").gameObject;
        Btn(t, "LeaveButton_GameOver", "LeaveText", "Leave", gm, "LeaveGame");

        var done = UiKit.Screen<UIScreenMissionComplete>(r, "MissionCompleteScreen", S.GameMissionCompleteUI);
        t = done.transform;
        UiKit.Text(t, "MissionCompleteText", "Mission complete!");
        UiKit.Text(t, "UnlockBonusText", "Next level unlocked, bonus");
        done.unlockBonusText = UiKit.Text(t, "UnlockBonusValue", "", false);
        Btn(t, "RestartButton_Mission", "RestartText", "Restart", ps, "RestartGame");
        // Continue leaves the game, the same as the other leave buttons.
        Btn(t, "ContinueButton", "ContinueText", "Continue", gm, "LeaveGame");

        var tutorial = UiKit.Screen<UIScreenTutorial>(r, "TutorialScreen", S.GameTutorialUI);
        TutorialUIManager tum = UiKit.Group(tutorial.transform, "Tutorial").AddComponent<TutorialUIManager>();
        string[] pages = { "TutorialMoveText", "TutorialAimText", "TutorialWeaponsText" };
        string[] help = { "Left stick moves", "Right stick aims; pushed far it fires", "Buttons switch weapons and use abilities" };
        for (int i = 0; i < pages.Length; i++)
        {
            GameObject page = UiKit.Group(tum.transform, "TutorialPage" + i);
            UiKit.Text(page.transform, pages[i], help[i]);
            // Every page but the last has a Next button on the tutorial manager.
            if (i < pages.Length - 1) Btn(page.transform, "NextButton" + i, "NextText", "Next", tum, "NextPage");
        }
        // Close returns to the screen that was open before the tutorial.
        Btn(tutorial.transform, "CloseTutorialButton", "CloseText", "Close", gm, "ChangeMode", S.Previous);

        var feed = UiKit.Group(r, "MessageFeed").AddComponent<NetworkMsgVisualizer>();
        feed.feedText = UiKit.Text(feed.transform, "FeedText", "", false);
        var notes = UiKit.Group(r, "NotificationsManager").AddComponent<NotificationsManager>();
        notes.notificationText = UiKit.Text(notes.transform, "NotificationText", "", false);

        // The controls layout editor (opened from the pause screen) with the HUD as its live controls: its Awake
        // moves them to the saved layout, Save moves them again.
        Scenes.BuildControlsPanels(UiKit.Group(r, "Panels").transform, csm, gm);
        // The order matters. The first two entries are the sticks, whose knobs become the child
        // elements, and then come the fire button and the two button rows.
        RectTransform[] live = { sm.twinStickControlsMove.transform as RectTransform, sm.twinStickControlsLook.transform as RectTransform,
            pad.fireButtonArea, weapons as RectTransform, specials as RectTransform };
        for (int i = 0; i < live.Length; i++)
        {
            csm.controlElements[i].rectTransform = live[i];
            if (i < 2) csm.controlElements[i].rectTransformChild = live[i].GetComponent<JoystickAdvanced>().joystickHandle;
        }
        // Switching on here starts GameManager, the screens and the layout manager together, with
        // everything in place.
        root.SetActive(true);
    }
}
