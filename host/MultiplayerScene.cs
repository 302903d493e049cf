// The multiplayer screen's content as the editor saved it (MultiplayerUIManager's three panels, NetworkLauncher with
// ServerListUI and its row prefab, the create-server form, the password, version info and connecting status panels),
// and the typed "addroom" command that adds a room to the Photon stand-in as if another player hosted it.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static partial class Scenes
{
    static readonly string[] modeNames = { "Team deathmatch", "Deathmatch", "Defence", "Co-op assault", "Team assault" };

    static partial void BuildMultiplayerUI(Transform screen)
    {
        var ui = UiKit.Group(screen, "MultiplayerUIManager").AddComponent<MultiplayerUIManager>();
        GameObject launcherGo = UiKit.Group(screen, "NetworkLauncher");
        var nl = launcherGo.AddComponent<NetworkLauncher>();
        var list = launcherGo.AddComponent<ServerListUI>();
        // The saved scene's encrypted request id is not known here; empty decrypts to "" (id 0). The signature check
        // it feeds (PingChecker.CheckPing) still runs and, off Android, sets the network version to "0".
        list.networkDnsStats = "";
        list.networkPortStats = "";

        Transform main = UiKit.Group(screen, "MultiplayerMainPanel").transform;
        UiKit.Text(main, "MultiplayerTitleText", "Multiplayer", true, 0, 250);
        MButton(main, "QuickPlayButton", "QuickPlayText", "Quick play", nl, "JoinRandom");
        UiKit.Button(main, "ServerBrowserButton", "ServerBrowserText", "Server list", ui, "ActivateServerBrowserScreen");
        UiKit.Button(main, "CreateServerButton", "CreateServerText", "Create server", ui, "ActivateServerCreateScreen");
        MButton(main, "BackButton_Multiplayer", "BackText", "Back", mm, "GoToDefaultScreen");
        ui.multiplayerUiPanelMain = main.gameObject;
        // The connection's round-trip figures (ms, variance, resent commands), in a corner of the screen.
        Transform ping = UiKit.Node(screen, "NetworkPingPanel", 400, 280, 200, 90).transform;
        var pc = ping.gameObject.AddComponent<NetworkPingChecker>();
        UiKit.Text(ping, "PingText", "Ping");
        pc.roundTripTimeText = UiKit.Text(ping, "RoundTripTimeValue", "", false, 0, -20);
        pc.roundTripTimeVarianceText = UiKit.Text(ping, "RoundTripTimeVarianceValue", "", false, 0, -40);
        pc.rsentReliableCommandsText = UiKit.Text(ping, "ResentReliableCommandsValue", "", false, 0, -60);

        Transform browser = UiKit.Group(screen, "ServerBrowserPanel").transform;
        list.panel = UiKit.Group(browser, "ServerList").transform;
        GameObject bin = UiKit.Group(browser, "TrashBin");
        bin.SetActive(false);
        list.trashBin = bin.transform;
        list.cooldownPanel = UiKit.Node(browser, "RefreshingPanel", 0, -250);
        UiKit.Text(list.cooldownPanel.transform, "RefreshingText", "Refreshing...");
        list.serverListElement = ServerRowPrefab();
        MButton(browser, "RefreshButton", "RefreshText", "Refresh", list, "PopulateServerList");
        MButton(browser, "JoinServerButton", "JoinText", "Join", nl, "JoinRoom");
        UiKit.Button(browser, "BackButton_ServerBrowser", "BackText", "Back", ui, "ActivateMainMultiplayerScreen");
        ui.multiplayerUiPanelServerBrowser = browser.gameObject;
        ui.serverListUi = list;

        GameObject create = UiKit.Group(screen, "ServerCreatePanel");
        var sc = create.AddComponent<MultiplayerUIServerCreate>();
        foreach (string field in new[] { "serverName", "serverPassword" }) // a saved scene holds "" for them
            typeof(MultiplayerUIServerCreate).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(sc, "");
        Transform c = create.transform;
        sc.serverNameInputField = UiKit.Input(c, "ServerNameInput", "ServerNameText", "Server name");
        sc.serverPasswordInputField = UiKit.Input(c, "ServerPasswordInput", "PasswordText", "Password");
        sc.serverMapDropdown = UiKit.Dropdown(c, "ServerMapDropdown", mapNames);
        sc.serverModeDropdown = UiKit.Dropdown(c, "ServerModeDropdown", modeNames);
        sc.playerCountSlider = UiKit.Slider(c, "PlayerCountSlider", 2, 8, 4);
        sc.playerCountSlider.wholeNumbers = true;
        UiKit.Call(sc.playerCountSlider.onValueChanged, sc, "ServerPlayerCountChange");
        UiKit.Text(c, "PlayerCountText", "Players");
        sc.playerCountText = UiKit.Text(c, "PlayerCountValue", "4", false);
        MButton(c, "CreateButton", "CreateText", "Create", sc, "CreateRoom");
        UiKit.Button(c, "BackButton_ServerCreate", "BackText", "Back", ui, "ActivateMainMultiplayerScreen");
        ui.multiplayerUiPanelServerCreate = create;

        // The password check's own FindComponents wires the input's end-edit to EnterPassword.
        var pass = UiKit.Panel<MultiplayerUIPasswordCheck>(screen, "PasswordCheckPanel");
        UiKit.Text(pass.transform, "EnterPasswordText", "Enter the password");
        pass.passwordInputField = UiKit.Input(pass.transform, "PasswordInput", null, null);
        MButton(pass.transform, "PasswordOkButton", "OkText", "OK", pass, "CheckPassword");
        Closes(MButton(pass.transform, "PasswordCancelButton", "CancelText", "Cancel", null, null), pass);
        nl.multiplayerUIPasswordCheck = pass;
        nl.serverIsNewerInfoPanel = InfoPanel(screen, "ServerIsNewerPanel", "ServerIsNewerText", "The server runs a newer version: update the game");
        nl.serverIsOlderInfoPanel = InfoPanel(screen, "ServerIsOlderPanel", "ServerIsOlderText", "The server runs an older version");
        nl.gameIsHackedInfoPanel = InfoPanel(screen, "GameIsHackedPanel", "GameIsHackedText", "This copy of the game is modified");
        nl.connectingStatusPanel = UiKit.Group(screen, "ConnectingStatusPanel");
        UiKit.Text(nl.connectingStatusPanel.transform, "ConnectingText", "Connecting");
        nl.feedbackText = UiKit.Text(nl.connectingStatusPanel.transform, "FeedbackText", "", false, 0, -50);
    }

    static UISingleScreenBase InfoPanel(Transform p, string name, string key, string text)
    {
        var panel = Panel<MultiplayerUIInfoPanel>(p, name, key, text);
        Closes(MButton(panel.transform, "OkButton_" + name, "OkText", "OK", null, null), panel);
        return panel;
    }

    // One server browser row; ServerListUI pools copies of it. The icons carry a label so a text listing shows them.
    static GameObject ServerRowPrefab()
    {
        GameObject row = UiKit.Node(null, "ServerListElement", 0, 0, 600, 40);
        row.AddComponent<Image>();
        var e = row.AddComponent<ServerListElementUI>();
        e.serverNameText = UiKit.Text(row.transform, "ServerName", "", false, -200);
        e.playersText = UiKit.Text(row.transform, "Players", "", false, -50);
        e.mapText = UiKit.Text(row.transform, "Map", "", false, 50);
        e.modeText = UiKit.Text(row.transform, "Mode", "", false, 150);
        e.passwordIcon = UiKit.Image(row.transform, "PasswordIcon", 250, 0, 32, 32).gameObject;
        UiKit.Text(e.passwordIcon.transform, "PasswordIconLabel", "password", false);
        e.wrongVersionIcon = UiKit.Image(row.transform, "WrongVersionIcon", 280, 0, 32, 32).gameObject;
        UiKit.Text(e.wrongVersionIcon.transform, "WrongVersionIconLabel", "other version", false);
        return row;
    }

    // addroom NAME [key=value...]: max, players, open, visible and scene set the room itself, objects the prefabs its
    // master instantiated in it (comma-separated, e.g. the mode's director); every other key is a custom property
    // (version, pass, name, map, mode as NetworkLauncher.CreateRoom writes them). A room with a map plays that map's
    // level, so joining it loads the level.
    static partial void AddRoomImpl(string[] args)
    {
        if (args.Length == 0) throw new ArgumentException("usage: addroom NAME [key=value...]");
        var props = new Hashtable();
        int max = 4, players = 1;
        bool open = true, visible = true;
        string scene = null;
        string[] objects = null;
        foreach (string a in args.Skip(1))
        {
            int eq = a.IndexOf('=');
            if (eq <= 0) throw new ArgumentException("expected key=value: " + a);
            string k = a.Substring(0, eq), v = a.Substring(eq + 1);
            switch (k)
            {
                case "max": max = int.Parse(v, CultureInfo.InvariantCulture); break;
                case "players": players = int.Parse(v, CultureInfo.InvariantCulture); break;
                case "open": open = bool.Parse(v); break;
                case "visible": visible = bool.Parse(v); break;
                case "scene": scene = v; break;
                case "objects": objects = v.Split(','); break;
                default: props[k] = v; break;
            }
        }
        if (scene == null && props["map"] != null) scene = RoomPropsDecoder.GetSceneName(props["map"].ToString());
        Room r = PhotonNetwork.StandInAddRoom(args[0], props, new[] { "game", "version", "pass", "name", "map", "mode" }, max, players, scene, objects);
        r.IsOpen = open;
        r.IsVisible = visible;
        Debug.Out.WriteLine("added " + r + " " + string.Join(" ", props.Select(kv => kv.Key + "=" + kv.Value)) + (scene != null ? " scene=" + scene : "")
            + (objects != null ? " objects=" + string.Join(",", objects) : ""));
    }
}
