/*
 * Drives the multiplayer menu, the server browser and online levels through the host's commands,
 * then inspects PhotonNetwork state, scene objects and prefs. Rooms are added with "addroom" and
 * other players with "join". Run starts a fresh launch on a new prefs file, Exec continues the
 * current session while capturing Debug.Out, and Commands.Run can relaunch on the same prefs. Open
 * is the shared prefix that reaches the multiplayer screen, Rooms adds three rooms that differ in
 * version, password and player count, and Rows gives the browser's room names, sorted.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Jobs 18-22 through the host's typed commands, then the rules they rest on.
public class MultiplayerTests
{
    /// <summary>
    /// Prefs path of the latest Run; Job20's second launch reuses it.
    /// </summary>
    static string prefs;

    static string Run(params string[] lines)
    {
        prefs = Scratch.File();
        return Commands.Run(lines, prefs);
    }

    static T Find<T>(string name) where T : Component { return Commands.FindObject(name).GetComponent<T>(); }

    /// <summary>
    /// Whether the named icon child under a browser row is active.
    /// </summary>
    static bool Icon(string row, string icon) { return Commands.FindObject(row).transform.Find(icon).gameObject.activeSelf; }

    static NetworkLauncher Launcher { get { return Object.FindObjectOfType<NetworkLauncher>(); } }

    static readonly string[] Open = { "frames 3", "click MultiplayerButton", "seconds 0.25" };

    [Fact]
    public void Job18_ConnectsWithStatusPanelAndDisconnectsOnLeaving()
    {
        string o = Run("frames 3", "click MultiplayerButton", "texts", "frames 3", "screens");
        Assert.Contains("text FeedbackText: Connecting...", o);
        // With no region chosen, the connection goes to the automatically chosen region.
        Assert.Contains("Connect to Automatically chosen region", o);
        Assert.True(PhotonNetwork.connected);
        Assert.False(Launcher.connectingStatusPanel.activeSelf);
        // Network version "0" is both saved and used by the launcher.
        Assert.Equal("0", PlayerPrefs.GetString("NetworkVersion"));
        Assert.Equal("0", Launcher.NetworkVersion);
        // The round trip time reads 30, the same value later published as the player's Ping
        // property.
        Assert.Contains("text RoundTripTimeValue: 30", Exec("texts"));

        // Choosing region entry 1 in settings makes the next connect use the manual region "us".
        o = Exec("click BackButton_Multiplayer", "seconds 0.5", "click SettingsButton", "seconds 0.5", "dropdown RegionDropdown 1",
            "click BackButton_Settings", "seconds 0.5", "click MultiplayerButton", "seconds 0.25");
        Assert.Contains("Connect to Manually chosen region: us", o);
        Assert.Equal(CloudRegionCode.us, PhotonNetwork.networkingPeer.CloudRegion);
        Exec("click BackButton_Multiplayer", "frames 2");
        // Leaving the multiplayer screen disconnects.
        Assert.False(PhotonNetwork.connected);

        // A character of the menu's demo that starts now (offline mode left, no room) still sets itself up locally.
        NetworkAgent turret = ((GameObject)Object.Instantiate(Resources.Load<GameObject>("EnemyTurret"), new Vector3(500, 0, 500), Quaternion.identity)).GetComponent<NetworkAgent>();
        Exec("seconds 1");
        // After one second the turret has local control and team 777.
        Assert.True(turret.LocalControl);
        Assert.Equal(777, turret.TeamId);
    }

    /// <summary>
    /// Same capture as MenuTests.Exec, but the commands arrive as separate lines instead of a
    /// ';'-joined string.
    /// </summary>
    static string Exec(params string[] lines)
    {
        var w = new StringWriter();
        TextWriter old = Debug.Out;
        Debug.Out = w;
        try { foreach (string l in lines) Commands.Execute(l); }
        finally { Debug.Out = old; }
        return w.ToString();
    }

    /// <summary>
    /// alpha and gamma share the client's version 0 while beta has 30; gamma alone has a password
    /// and sets max, players and objects.
    /// </summary>
    static readonly string[] Rooms =
    {
        "addroom alpha version=0 pass= name=Alpha map=1 mode=1",
        "addroom beta version=30 pass= name=Beta map=2 mode=0",
        "addroom gamma version=0 pass=secret name=Gamma map=3 mode=0 max=8 players=3 objects=directorDeathmatch",
    };

    [Fact]
    public void Job19_BrowserListsRoomsMarksVersionAndSelects()
    {
        // beta's version 30 differs from the client's "0" and gets the wrong-version icon;
        // selecting a row turns it yellow and leaves the others white.
        string o = Run(Open.Concat(Rooms).Concat(new[] { "seconds 3", "click ServerBrowserButton", "frames 5", "texts", "click beta" }).ToArray());
        Assert.Contains("text ServerName: Beta", o);
        Assert.Contains("text Players: 3/8", o);
        Assert.Contains("text Mode: Deathmatch", o);
        Assert.True(Icon("beta", "WrongVersionIcon"));
        Assert.False(Icon("alpha", "WrongVersionIcon"));
        Assert.True(Icon("gamma", "PasswordIcon"));
        Assert.False(Icon("alpha", "PasswordIcon"));
        Assert.Equal("beta", Launcher.SelectedRoomName);
        Assert.Equal(Color.yellow, Find<Image>("beta").color);
        Assert.Equal(Color.white, Find<Image>("alpha").color);

        // The list enabled again while two rooms are listed keeps each row once: the next refresh still shows both.
        ServerListUI list = Launcher.GetComponent<ServerListUI>();
        // Re-adding gamma with open=false closes it; after the list component is toggled and four
        // seconds pass, a refresh shows alpha and beta, each exactly once.
        Exec("addroom gamma version=0 pass=secret name=Gamma map=3 mode=0 open=false");
        list.enabled = false;
        list.enabled = true;
        Exec("seconds 4", "click RefreshButton", "frames 5");
        Assert.Equal("alpha beta", Rows());
    }

    [Fact]
    public void Job20_CreateServerRestoresFormAndLoadsItsLevel()
    {
        Run(Open.Concat(new[] { "click CreateServerButton", "frames 2", "input ServerNameInput Mine", "input ServerPasswordInput pw",
            "dropdown ServerMapDropdown 2", "dropdown ServerModeDropdown 2" }).ToArray());
        Slider count = Find<Slider>("PlayerCountSlider");
        // The player-count slider tops out at 4.
        Assert.Equal(4, count.maxValue);
        Exec("slider PlayerCountSlider 3", "click CreateButton", "frames 5");
        Assert.Equal("game_level2", SceneManager.GetActiveScene().name);
        // Slider value 3 becomes MaxPlayers, map entry 2 loads game_level2, and mode entry 2 gives
        // Defence.
        Assert.Equal(3, PhotonNetwork.room.MaxPlayers);
        Assert.Equal("Mine", PhotonNetwork.room.CustomProperties["name"]);
        Assert.Equal("pw", PhotonNetwork.room.CustomProperties["pass"]);
        Assert.Equal(PlayerSpawner.GameMode.Defence, PlayerSpawner.MyGameMode);

        // A relaunch on the same prefs restores the create form's name, map and mode.
        Commands.Run(Open.Concat(new[] { "click CreateServerButton", "frames 2" }), prefs);
        Assert.Equal("Mine", Find<InputField>("ServerNameInput").text);
        Assert.Equal(2, Find<Dropdown>("ServerMapDropdown").value);
        Assert.Equal(2, Find<Dropdown>("ServerModeDropdown").value);
    }

    [Fact]
    public void Job21_JoinsThroughVersionAndPasswordPanelsAndAtRandom()
    {
        Run(Open.Concat(Rooms).Concat(new[] { "seconds 3", "click ServerBrowserButton", "frames 5", "click beta", "click JoinServerButton", "frames 2" }).ToArray());
        // Joining beta, whose version differs, opens the hacked-game info panel.
        Assert.True(Launcher.gameIsHackedInfoPanel.ScreenActivated);
        Exec("click OkButton_GameIsHackedPanel", "click gamma", "click JoinServerButton", "frames 2", "input PasswordInput Secret", "click PasswordOkButton");
        Image field = Find<Image>("PasswordInput");
        // A password with the wrong case turns the field red; it is white again after one second
        // and the room is not joined.
        Assert.Equal(new Color(1, 0, 0), field.color);
        Exec("seconds 1");
        Assert.Equal(Color.white, field.color);
        Assert.False(PhotonNetwork.inRoom);
        // The exact password joins gamma, whose map 3 loads game_level3, and the joiner is not
        // master.
        Exec("input PasswordInput secret", "click PasswordOkButton", "frames 5");
        Assert.Equal("gamma", PhotonNetwork.room.Name);
        Assert.Equal("game_level3", SceneManager.GetActiveScene().name);
        Assert.Contains("screen GameRespawnUI", Exec("frames 5", "screens"));
        Assert.False(PhotonNetwork.isMasterClient);

        // Quick play skips the password-protected room and joins "free", loading its map 4 level.
        Run(Open.Concat(new[] { "addroom locked version=0 pass=x map=0 mode=1", "addroom free version=0 pass= map=4 mode=1", "click QuickPlayButton", "frames 5" }).ToArray());
        Assert.Equal("free", PhotonNetwork.room.Name);
        Assert.Equal("game_level4", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Mode entry 0 and map entry 1 create a team deathmatch on game_level1.
    /// </summary>
    static readonly string[] CreateTeamDeathmatch = Open.Concat(new[] { "click CreateServerButton", "frames 2",
        "dropdown ServerModeDropdown 0", "dropdown ServerMapDropdown 1", "click CreateButton", "frames 10" }).ToArray();

    [Fact]
    public void Job22_OnlineLevelTeamsSyncRemoteCopiesMasterSwitchToBestPingAndDisconnectToMenu()
    {
        Run(CreateTeamDeathmatch.Concat(new[] { "join Bob 10", "frames 2", "click RespawnButton",
            "remote PlayerModel6(Clone)", "remote ScoreCounter(Clone)", "remote SerializeTest", "seconds 3" }).ToArray());
        Assert.Equal("game_level1", SceneManager.GetActiveScene().name);
        Assert.Equal(PlayerSpawner.GameMode.TeamDeathmatch, PlayerSpawner.MyGameMode);
        Assert.True(PlayerSpawner.TeamBasedGameMode);
        // This player is on team 1, and the remote copy shares that team.
        Assert.Equal(1, PlayerSpawner.TeamId);
        Assert.Equal("", PhotonNetwork.room.CustomProperties["pass"]); // nothing typed: listed and randomly joinable

        // Bob's copies read what ours write: the score counter's team, SerializeTest's float, the vehicle's buffered
        // ids and its state.
        Assert.Equal(new[] { 1, 1 }, NetworkScoreCounter.NetworkScoreCounters.Select(c => c.teamId));
        SerializeTest[] tests = Object.FindObjectsOfType<SerializeTest>();
        Assert.True(tests[0].testFloat > 0);
        Assert.Equal(tests[0].testFloat, tests[1].testFloat);
        NetworkAgent a = PlayerSpawner.myActivePlayer.GetComponent<NetworkAgent>();
        NetworkAgent b = Object.FindObjectsOfType<NetworkAgent>().Single(x => x != a);
        Assert.False(b.LocalControl);
        Assert.Equal(1, b.TeamId);
        // Damage of 30 on our vehicle must show on the copy as MaxHealth - 30.
        a.GetComponent<CharacterStats>().TakeDamage(30, Vector3.zero, Bullet.BulletType.Ballistic, 777);
        // The values are set again every frame, for up to ten frames, until the copy reports
        // Shooting.
        for (int i = 0; i < 10 && !b.Shooting; i++)
        {
            a.WpRotAngle = 15;
            a.BattlePlatformRotationAngle = 30;
            a.WeaponPlatformRotationAngle = 45;
            a.ActiveVeaponNum = 1;
            a.Shooting = true;
            Commands.Frames(1);
        }
        Assert.Equal(a.MaxHealth - 30, b.CurrentHealth);
        Assert.Equal(a.MaxHealth, b.GetComponent<CharacterStats>().maxHealth);
        Assert.Equal(15, b.WpRotAngle);
        Assert.Equal(30, b.BattlePlatformRotationAngle);
        Assert.Equal(45, b.WeaponPlatformRotationAngle);
        Assert.Equal(1, b.ActiveVeaponNum);
        Assert.True(b.Shooting);
        // An RPC to the others (the shield ability) runs on the copy at once.
        Exec("click SpecialButton1");
        Assert.True(b.GetComponent<ComponentFinder>().forceField.gameObject.activeSelf);

        // After 25 seconds our Ping property is 30 and the master role has moved to the other
        // player.
        Exec("seconds 25");
        Assert.Equal(30f, PhotonNetwork.player.CustomProperties["Ping"]);
        Assert.True(PhotonNetwork.otherPlayers[0].IsMasterClient);
        Assert.False(PhotonNetwork.isMasterClient);

        // A dropped connection returns to the menu with the disconnected panel and switches to
        // offline mode.
        string o = Exec("drop", "frames 5", "screens");
        Assert.Contains("scene menu", o);
        Assert.Contains("panel DisconnectedPanel", o);
        Assert.True(PhotonNetwork.offlineMode);

        // A vehicle whose navmesh agent cannot turn syncs no rotation: its copy keeps the facing it was made with.
        Run(CreateTeamDeathmatch.Concat(new[] { "join Bob 10", "frames 2" }).ToArray());
        UnityEngine.AI.NavMeshAgent nav = Resources.Load<GameObject>("PlayerModel6").GetComponent<UnityEngine.AI.NavMeshAgent>();
        float turn = nav.angularSpeed;
        // The change is made on the loaded prefab, so finally restores angularSpeed for every
        // later spawn.
        nav.angularSpeed = 0;
        try { Exec("click RespawnButton", "remote PlayerModel6(Clone)", "seconds 1"); }
        finally { nav.angularSpeed = turn; }
        Transform[] both = Object.FindObjectsOfType<NetworkTransformAgent>().Select(x => x.transform).ToArray();
        // Both copies face within one degree of each other.
        Assert.Equal(both[0].eulerAngles.y, both[1].eulerAngles.y, 1);
    }

    [Fact]
    public void Rules_TimeAndPingChecksDisconnectWithTheirMessages()
    {
        Run(CreateTeamDeathmatch);
        // Doubling the time scale trips the time check, which disconnects within eight seconds.
        Time.timeScale = 2;
        Assert.Contains("panel DisconnectedPanel", Exec("seconds 8", "screens"));

        // A manual region (chosen after the first connection) and a ping over the limit.
        Assert.DoesNotContain("[exception]", Run(Open.Concat(new[] { "click BackButton_Multiplayer", "seconds 0.5", "click SettingsButton", "seconds 0.5", "dropdown RegionDropdown 1",
            "click BackButton_Settings", "seconds 0.5" }).Concat(CreateTeamDeathmatch.Skip(1)).Concat(new[] { "click RespawnButton", "ping 300", "seconds 11" }).ToArray()));
        // A ping of 300 held for eleven seconds ends on the ping-disconnect panel.
        Assert.Contains("panel PingDisconnectedPanel", Exec("screens"));
    }

    [Fact]
    public void Rules_VersionComparisonAndRoomFilter()
    {
        Run(Open.Concat(Rooms).Concat(new[] { "addroom shut version=0 pass= name=S map=0 mode=0 open=false",
            "addroom hid version=0 pass= name=H map=0 mode=0 visible=false", "addroom bare version=0 pass= name=B map=0",
            "seconds 3", "click ServerBrowserButton", "frames 5" }).ToArray());
        // Closed, hidden and mode-less rooms are never listed.
        Assert.Equal("alpha beta gamma", Rows());
        Exec("addroom alpha version=0 pass= name=Alpha map=1 mode=1 open=false", "click RefreshButton", "frames 5");
        // A refresh right after alpha closes keeps the old list; after three more seconds the
        // refresh drops alpha.
        Assert.Equal("alpha beta gamma", Rows());
        Exec("seconds 3", "click RefreshButton", "frames 5");
        Assert.Equal("beta gamma", Rows());

        NetworkLauncher nl = Launcher;
        // Room version 31 against client version 30 opens the newer-server panel, and 29 opens the
        // older-server panel.
        nl.NetworkVersion = "30";
        nl.SelectRoom("31", "beta", "");
        nl.JoinRoom();
        Assert.True(nl.serverIsNewerInfoPanel.ScreenActivated);
        nl.SelectRoom("29", "beta", "");
        nl.JoinRoom();
        Assert.True(nl.serverIsOlderInfoPanel.ScreenActivated);
    }

    /// <summary>
    /// Sorting makes the result independent of the browser's row order.
    /// </summary>
    static string Rows() { return string.Join(" ", EngineLoop.All<ServerListElementUI>().Select(r => r.RoomName).OrderBy(n => n)); }
}
