/*
 * Connects to Photon, creates rooms tagged with a network version, password, name, map and mode,
 * and joins rooms picked from a list after comparing versions and checking passwords. Connect,
 * JoinRandom and CreateRoom each test PhotonNetwork.connected first. When offline, JoinRandom and
 * CreateRoom store themselves in connectedAction and start a connection, and OnJoinedLobby replays
 * that action once. isConnecting and connectedAction are shared with the Photon callbacks, and
 * OnDisconnectedFromPhoton clears both. SelectRoom must set the selected room before JoinRoom runs
 * its checks, and the first player in a joined room loads the map scene, which other clients then
 * follow through scene sync.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ExitGames.Client.Photon; // hashing tables for server properties
using Hashtable = ExitGames.Client.Photon.Hashtable;

// This is main script for creating room or connecting to one
public class NetworkLauncher : Photon.PunBehaviour {
    [Tooltip("Game version")]
    string _gameVersion = "cs_2";
    [Tooltip("Version name")]
    string networkVersion = "30";
    /// <summary>
    /// The maximum number of players per room. When a room is full, it can't be joined by new players, and so new room will be created
    /// </summary>
    [Tooltip("The maximum number of players per room")]
    public byte maxPlayersPerRoom = 4;

    [Tooltip("Password check panel")]
    [SerializeField]
    public MultiplayerUIPasswordCheck multiplayerUIPasswordCheck;
    [Tooltip("Server is newer info panel")]
    [SerializeField]
    public UISingleScreenBase serverIsNewerInfoPanel;
    [Tooltip("Server is older info panel")]
    [SerializeField]
    public UISingleScreenBase serverIsOlderInfoPanel;
     [Tooltip("Game is hacked info panel")]
    [SerializeField]
    public UISingleScreenBase gameIsHackedInfoPanel;
    [Tooltip("Connection information panel")]
    [SerializeField]
    public GameObject connectingStatusPanel;
    [Tooltip("The Ui Text to inform the user about the connection progress")]
    [SerializeField]
    public Text feedbackText;

    /// <summary>
    /// Set by CreateRoom from the map argument, then replaced in OnJoinedRoom by the name
    /// RoomPropsDecoder derives from the room's "map" property.
    /// </summary>
    string serverSceneName;

    /// <summary>
    /// SelectRoom fills this and the two fields below, and ResetRoomSelection clears them. JoinRoom
    /// reads all three, and selectedRoomVersion must parse as an int there.
    /// </summary>
    [SerializeField]
    string selectedRoomName;
    [SerializeField]
    string selectedRoomPassword;
    [SerializeField]
    string selectedRoomVersion;

    /// <summary>
    /// Set by Connect, JoinRandom and CreateRoom and cleared on disconnect. OnConnectedToMaster
    /// updates the status text only while it is true.
    /// </summary>
    bool isConnecting;
    // The random join or room creation asked for while disconnected, made once the lobby is joined.
    System.Action connectedAction;

    public string SelectedRoomName
    {
        get
        {
            return selectedRoomName;
        }

        set
        {
            selectedRoomName = value;
        }
    }

    /// <summary>
    /// ServerListUI compares every room's version against this value and may overwrite it with "0".
    /// </summary>
    public string NetworkVersion
    {
        get
        {
            return networkVersion;
        }

        set
        {
            networkVersion = value;
        }
    }

    void Awake()
    {
        PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;

        //sync scene changes
        PhotonNetwork.automaticallySyncScene = true;

        // A failed DamageChecker check stores a persistent DamageShown flag. Every later launch
        // that reads the flag sets networkVersion to "0", even if the check now passes. With
        // version 0, JoinRoom answers any room with a higher version by showing
        // gameIsHackedInfoPanel.
        if (!DamageChecker.CheckDamage())
        {
            PlayerPrefs.SetInt("DamageShown", 1);
            PlayerPrefs.Save();
        }
        if (PlayerPrefs.GetInt("DamageShown", 0) == 1) networkVersion = "0";
        
        LocalisationManager.Initialise(multiplayerUIPasswordCheck.gameObject);
        LocalisationManager.Initialise(connectingStatusPanel.gameObject);
        // Every panel starts hidden, and the connect and join paths show them as needed.
        multiplayerUIPasswordCheck.gameObject.SetActive(false);
        connectingStatusPanel.gameObject.SetActive(false);
        serverIsNewerInfoPanel.gameObject.SetActive(false);
        serverIsOlderInfoPanel.gameObject.SetActive(false);
        gameIsHackedInfoPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called by ServerListUI when a row is highlighted. The version is kept as a string and is
    /// only parsed later, in JoinRoom.
    /// </summary>
    public void SelectRoom(string roomVersion, string roomName, string roomPassword)
    {
        selectedRoomVersion = roomVersion;
        selectedRoomName = roomName;
        selectedRoomPassword = roomPassword;
    }

    /// <summary>
    /// JoinRoom needs a new SelectRoom after this, because int.Parse throws on the null version.
    /// </summary>
    public void ResetRoomSelection()
    {
        selectedRoomVersion = null;
        selectedRoomName = null;
        selectedRoomPassword = null;
    }

    public void Connect()
    {
        feedbackText.text = string.Empty;
        isConnecting = true;

        // version of your game, could contain major and minor version.
        if (PlayerPrefs.GetString("NetworkVersion") != networkVersion)
        {
            PlayerPrefs.SetString("NetworkVersion", networkVersion);
            PlayerPrefs.SetString("PUNCloudBestRegion", string.Empty);
            PlayerPrefs.SetString("PUNCloudManualRegion", string.Empty);
            PlayerPrefs.Save();
        }

        // check if we already connected. join a room than.
        if (PhotonNetwork.connected)
        {
            LogFeedback("Connected");
            connectingStatusPanel.SetActive(false);
        }
        else
        {
            LogFeedback("Connecting...");
            connectingStatusPanel.SetActive(true);

            string PUNCloudManualRegionKey = "PUNCloudManualRegion";
            // A non-empty saved manual region is connected to directly; otherwise PUN's settings
            // choose the region.
            string regionCode = PlayerPrefs.GetString(PUNCloudManualRegionKey, string.Empty);
            if (!string.IsNullOrEmpty(regionCode))
            {
                CloudRegionCode region = Region.Parse(regionCode);
                Debug.Log("Connect to Manually chosen region: " + region);
                PhotonNetwork.ConnectToRegion(region, _gameVersion);
            }
            else
            {
                Debug.Log("Connect to Automatically chosen region");
                // #Critical, we must first and foremost connect to Photon Online Server.
                PhotonNetwork.ConnectUsingSettings(_gameVersion);
            }
        }
    }

    public void JoinRandom()
    {
        isConnecting = true;

        // Only rooms whose "version" equals networkVersion and whose "pass" is empty can match.
        // The 0 passed below means no filter on the maximum player count.
        Hashtable expectedCustomRoomProperties = new Hashtable() {
            { "version", networkVersion},
            { "pass", string.Empty}
        };

        // check if we already connected. join a room than.
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.JoinRandomRoom(expectedCustomRoomProperties, 0);
        }
        else
        {
            LogFeedback("Connecting...");
            connectingStatusPanel.SetActive(true);
            // OnJoinedLobby calls this again after connecting, and by then PhotonNetwork.connected
            // takes the direct join path.
            connectedAction = JoinRandom;

            // #Critical, we must first and foremost connect to Photon Online Server.
            PhotonNetwork.ConnectUsingSettings(_gameVersion);
        }
       
    }

    void OnPhotonRandomJoinFailed()
    {
        Debug.Log("OnPhotonRandomJoinFailed");
    }

    public void CreateRoom(int maxPlayers, string serverPassword, string serverName, string map, string mode)
    {
        isConnecting = true;
        
        // Example: map "3" gives "game_level3".
        serverSceneName = "game_level" + map;

        // check if we already connected. join a room than.
        if (PhotonNetwork.connected)
        {
            // create a room and provide room properties
            RoomOptions roomOptions = new RoomOptions()
            {
                CustomRoomPropertiesForLobby = new[] { "game", "version", "pass", "name", "map", "mode" },
                // we establish hash table which will store our room parameters
                // version contains server version, pass contains the room password
                // name contains name that will be shown in room parameters pannel
                // map contains map id
                // mode stores game type
                CustomRoomProperties = new Hashtable { 
                    { "version", networkVersion },
                    { "pass", serverPassword }, 
                    { "name", serverName },
                    { "map", map},
                    { "mode", mode}
                },
                IsVisible = true,
                MaxPlayers = System.Convert.ToByte(maxPlayers)
            };

            // The log records only whether a password exists, never the password itself.
            Debug.Log("Create new room. Settings:  network version: " + networkVersion + "  has pass: " + !string.IsNullOrEmpty(serverPassword) + " name: " + serverName + " map: " + map + " mode: " + mode);
            // A null room name lets the server generate a unique one. The lobby-listed keys in
            // roomOptions are what ServerListUI later reads from each RoomInfo. Convert.ToByte
            // throws if maxPlayers is outside 0 to 255.
            PhotonNetwork.CreateRoom(null, roomOptions, null);
        }
        else
        {
            LogFeedback("Connecting...");
            connectingStatusPanel.SetActive(true);
            // The lambda captures the arguments so the same room is created once the lobby is
            // joined.
            connectedAction = () => CreateRoom(maxPlayers, serverPassword, serverName, map, mode);

            // #Critical, we must first and foremost connect to Photon Online Server.
            PhotonNetwork.ConnectUsingSettings(_gameVersion);
        }
    }

    /// <summary>
    /// Compares the selected room's version with this client's, both parsed as ints, and shows an
    /// info panel instead of joining when they differ.
    /// </summary>
    public void JoinRoom()
    {
        int roomVersion = int.Parse(selectedRoomVersion);
        int gameVersion = int.Parse(networkVersion);

        // Example: room "31" with client "30" shows serverIsNewerInfoPanel. Room "31" with client
        // "0" shows gameIsHackedInfoPanel. Room "29" with client "30" shows
        // serverIsOlderInfoPanel.
        if (roomVersion > gameVersion)
        {
            if (gameVersion == 0)
                gameIsHackedInfoPanel.ActivateScreen();
            else
                serverIsNewerInfoPanel.ActivateScreen();
        }
        else if (roomVersion < gameVersion)
        {
            serverIsOlderInfoPanel.ActivateScreen();
        }
        else
        {
            // Without a password the join goes out at once. Otherwise the check panel receives the
            // expected password, and JoinRoomWithPassword is what finally joins.
            if (string.IsNullOrEmpty(selectedRoomPassword))
            {
                JoinRoom(selectedRoomName);
            }
            else
            {
                multiplayerUIPasswordCheck.ActivateScreen();
                multiplayerUIPasswordCheck.SetPassword(selectedRoomPassword);
            }
        }

    }

    /// <summary>
    /// Joins selectedRoomName with no checks of its own.
    /// </summary>
    public void JoinRoomWithPassword()
    {
        JoinRoom(selectedRoomName);
    }

    public void JoinRoom(string roomName)
    {
        PhotonNetwork.JoinRoom(roomName);
    }

    /// <summary>
    /// Returns without effect when feedbackText is unassigned, so callbacks can report status in
    /// scenes without the text.
    /// </summary>
    void LogFeedback(string message)
    {
        if (feedbackText == null)
        {
            return;
        }
        feedbackText.text = message;
    }

    public override void OnConnectedToMaster()
    {
        Debug.Log("Region:" + PhotonNetwork.networkingPeer.CloudRegion);

        // Only attempts started through Connect, JoinRandom or CreateRoom update the status here.
        // The pending join or creation runs later, in OnJoinedLobby.
        if (isConnecting)
        {
            LogFeedback("Join Random Server");
            Debug.Log("DemoAnimator/Launcher: OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room.\n Calling: PhotonNetwork.JoinRandomRoom(); Operation will fail if no room found");
            connectingStatusPanel.SetActive(false);
        }
    }

    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();
        connectingStatusPanel.SetActive(false);
        // The pending action runs at most once: clearing it right after stops a later lobby join
        // from repeating a join or room creation.
        if (connectedAction != null) connectedAction();
        connectedAction = null;
    }

    public override void OnReceivedRoomListUpdate()
    {
    }


    /// <summary>
    /// Only reports the failure, in the feedback text and the log.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        LogFeedback("<Color=Red>Server Join Failed</Color>: Next -> Create a new Room");
        Debug.Log("DemoAnimator/Launcher:OnPhotonRandomJoinFailed() was called by PUN. No random room available, so we create one.\nCalling: PhotonNetwork.CreateRoom(null, new RoomOptions() {maxPlayers = 4}, null);");
    }

    public override void OnDisconnectedFromPhoton()
    {
        LogFeedback("<Color=Red>Disconnected</Color>");
        Debug.LogError("<Color=Red>Disconnected/Color>");
        // Clearing both means a stale join or creation never fires after a reconnect.
        isConnecting = false;
        connectedAction = null;
    }

    public void OnConnectionFail()
    {
        Debug.LogError("<Color=Red>OnConnectionFail/Color>");
    }

    public void OnFailedToConnectToPhoton()
    {
        Debug.LogError("<Color=Red>OnFailedToConnectToPhoton/Color>");
    }

    public override void OnJoinedRoom()
    {
        // #Critical: We only load if we are the first player, else we rely on  PhotonNetwork.automaticallySyncScene to sync our instance scene.
        LogFeedback("<Color=Green>Joined Server</Color> with " + PhotonNetwork.room.PlayerCount + " Player(s)");
        // Only the first player, and only in online mode, loads the scene. The map id goes through
        // RoomPropsDecoder, and later players follow through automaticallySyncScene, which Awake
        // turns on.
        if (PhotonNetwork.room.PlayerCount == 1 && !PhotonNetwork.offlineMode)
        {
            string sceneId = PhotonNetwork.room.CustomProperties["map"].ToString();
            serverSceneName = RoomPropsDecoder.GetSceneName(sceneId);
            PhotonNetwork.LoadLevel(serverSceneName);

        }
    }
}
