/*
 * Sets up a Photon match when a gameplay scene starts, then keeps the local player's session
 * running. Start makes sure a room exists, creating an offline room if needed, and reads the game
 * mode from PlayerPrefs or from the room's "mode" property. From the mode it sets the shared
 * static PvP, team and individual flags and the team id, spawns one director scene object and
 * spawns this player's score counter. PlayerSpawn creates the local character at a spawn point
 * chosen by mode, team and enemy positions, and hands it to the camera. While online, coroutines
 * compare local time with network time, average the ping, and let the master client pass its role
 * to the lowest-ping player.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using ExitGames.Client.Photon;


public class PlayerSpawner : Photon.PunBehaviour {

    /// <summary>
    /// Raised by SetTeam after the static team id, the score counter and the character registry
    /// have all been updated.
    /// </summary>
    public static event PlayerSpawnedCam OnPlayerSpawnedCam;
    public delegate void PlayerSpawnedCam(Transform player, int ownerId);
    public static event PlayerTeamChange OnPlayerTeamChange;
    public delegate void PlayerTeamChange(int newTeamId);

    /// <summary>
    /// GetGameSettings casts a stored PlayerPrefs integer to this enum, so reordering or inserting
    /// values changes what saved settings mean.
    /// </summary>
    public enum GameMode { TeamDeathmatch, Deathmatch, Defence, CoopAssault, TeamAssault, PlaceHolder1, PlaceHolder2, PlaceHolder3, Training, Single, Demo, Survive, PlaceHolder5, PlaceHolder6, Empty }
    public static int currentAppVersion = 56;

    /// <summary>
    /// A value above zero picks models[playerModel - 1]. Zero or less lets PlayerPrefs choose the
    /// model.
    /// </summary>
    public int playerModel; 
    public GameObject[] models;
    public GameObject directorDemo;
    public GameObject directorSurvive;
    public GameObject directorDefence;
    public GameObject directorDeathmatch;
    public GameObject directorAssault;
    public GameObject directorTraining;
    /// <summary>
    /// Static, so the team id survives scene reloads. In Deathmatch and the default modes it is set
    /// equal to the player id, so every other player counts as an enemy.
    /// </summary>
    [SerializeField]
    static int teamId;
    [SerializeField]
    static int playerId;
    [SerializeField]
    static GameMode gameMode;
    [SerializeField]
    bool localGame;
    /// <summary>
    /// Reset to false and then set again on every GetGameSettings call. Modes not handled by its
    /// switch leave all three false.
    /// </summary>
    static bool teamBasedGameMode;
    static bool pvpGameMode;
    static bool individulaBasedGameMode;
    /// <summary>
    /// Becomes true only at the end of GetGameSettings, after the mode, ids and flags are in place.
    /// </summary>
    static bool initiaziled;
    bool maxPingExceeded;
    bool demo;
    bool pingCheckerRunning;

    int activeModel; 
    /// <summary>
    /// Static handle to the one networked character this client owns. PlayerSpawn destroys it
    /// before creating a new one.
    /// </summary>
    public static GameObject myActivePlayer;
    public static NetworkScoreCounter myScoreCounter;
    PlayerController ownerPlayerController;
    NetworkAgent networkAgent;
    Ai ai;

    /// <summary>
    /// Filled in FindComponents. GetSpawnTransform searches for the markers again if they were
    /// absent then.
    /// </summary>
    GameObject[] respawnPositions;
    GameObject[] players;
    GameObject playerSpawnPosPVE;
    GameObject playerSpawnPosAssault_1;
    GameObject playerSpawnPosAssault_2;
    string sceneName;
    string mySceneName;
    string playerName;
    int connectedPlayerId;
    GameManager gameManager;
    float waitTime;
    bool randomSpawnPos;
    Transform spawnPosTransform;
    Transform spawnPosPVETransform;
    Transform spawnPosAssaultTransform;
    /// <summary>
    /// Reused on each GetSpawnPositionPVP call and cleared at its start.
    /// </summary>
    List<Transform> enemyTransforms = new List<Transform>();
    /// <summary>
    /// Assigned in Start. The lazily searched _instance further down is a separate handle to the
    /// same kind of object.
    /// </summary>
    public static PlayerSpawner Instance;
    CameraFollow cameraFollow;
    
    List<NetworkScoreCounter> networkScoreCounters;
    NetworkScoreCounter networkScoreCounter;

    public static GameMode MyGameMode
    {
        get
        {
            return gameMode;
        }

        set
        {
            gameMode = value;
        }
    }

    public static bool PvpGameMode
    {
        get
        {
            return pvpGameMode;
        }
    }

    public static bool TeamBasedGameMode
    {
        get
        {
            return teamBasedGameMode;
        }
    }

    public static bool IndividulaBasedGameMode
    {
        get
        {
            return individulaBasedGameMode;
        }
    }

    public static bool Initiaziled
    {
        get
        {
            return initiaziled;
        }
    }

    public bool LocalGame
    {
        get
        {
            return localGame;
        }

        set
        {
            localGame = value;
        }
    }


    public static int PlayerId
    {
        get
        {
            return playerId;
        }

        set
        {
            playerId = value;
        }
    }

    public static int TeamId
    {
        get
        {
            return teamId;
        }

        set
        {
            teamId = value;
        }
    }

    public PlayerController OwnerPlayerController
    {
        get
        {
            return ownerPlayerController;
        }
    }

    /// <summary>
    /// ObjectFinder must be initialised before FindComponents, because FindComponents asks it for
    /// the game manager. Start relies on sceneName and demo being set here.
    /// </summary>
    void Awake()
    {
        ObjectFinder.Initialise();
        FindComponents();
    }

    // Use this for initialization
    void Start () {
        Instance = this;
        CreateSessionId();

        cameraFollow = ObjectFinder.GetCamera().GetComponent<CameraFollow>();

        Debug.LogWarning("Connected to network: <Color=Blue><b> " + !PhotonNetwork.offlineMode +" </b></Color>", this);

        // The menu scene always forces offline mode. Other scenes switch to offline only when no
        // room was joined before loading, so an online room is kept.
        if (demo)
        {
            PhotonNetwork.offlineMode = true;
            if(!PhotonNetwork.inRoom)
            PhotonNetwork.CreateRoom("oflineRoom");
        }
        else
        {
            if (!PhotonNetwork.inRoom)
            {
                PhotonNetwork.offlineMode = true;
                PhotonNetwork.CreateRoom("oflineRoom");
            }
        }

        // Lets clients follow the master's LoadLevel calls. It also restarts message processing,
        // which LoadMyScene paused while the level was loading.
        PhotonNetwork.automaticallySyncScene = true;
        PhotonNetwork.isMessageQueueRunning = true;

        // Offline, a character spawns here only in demo mode. Otherwise spawning waits for
        // PlayerModelChangeEvent or another call to PlayerSpawn.
        if (PhotonNetwork.offlineMode)
        {
            GetGameSettings(true);
            if (ObjectFinder.GetDemoMode())
            {
                PlayerSpawn();
            }
            SpawnDirector();
        }
        else
        {
            GetGameSettings(false);
            // Only the master makes the room visible, sends the current scene name to the others
            // and spawns the director, so the room gets a single director.
            if (PhotonNetwork.isMasterClient)
            {
                PhotonNetwork.room.IsVisible = true;
                photonView.RPC("LoadMyScene", PhotonTargets.Others, SceneManager.GetActiveScene().name);

                SpawnDirector();
               
            }

            if (!pingCheckerRunning)
            {
                StartCoroutine(PingChecker());
            }

            StartCoroutine(TimeChecker());
        }
        string newPlayername = PhotonNetwork.player.NickName;

        // A default nickname gets the id appended: player id 3 becomes "Player 3". Offline the id
        // is 0, giving "Player 0".
        if (newPlayername == "Player")
        {
            newPlayername = "Player " + PlayerId;
            PhotonNetwork.player.NickName = newPlayername;
        }

        // Runs after GetGameSettings, so the counter starts with the resolved team. In team modes
        // SetTeamOnStart may change that team two frames later.
        SpawnScoreCounter(PlayerId, TeamId, newPlayername);

        // PUN sends packages 20 times a second and calls serialization 15 times a second.
        PhotonNetwork.sendRate = 20;
        PhotonNetwork.sendRateOnSerialize = 15;

        PhotonNetwork.player.SetScore(0);
    }

    public static string sessionId;
   /// <summary>
   /// Builds a four-character id by picking characters at random, with repeats allowed, from a
   /// fixed pool. Random.Range with integers excludes its upper bound, so every index stays inside
   /// the pool. Each Start overwrites the static value.
   /// </summary>
   void CreateSessionId()
    {
        StringBuilder br = new StringBuilder();
        string rndStr = "XJ4UKM28xBz452tMdYGUrheB8B3zk4sp";
        for (int i = 0; i < 4; i++)
        {
            br.Append(rndStr[UnityEngine.Random.Range(0, rndStr.Length)]);
        }

        sessionId = br.ToString();
    }

    /// <summary>
    /// Does something only in the menu demo. Elsewhere it leaves the connection mode unchanged.
    /// </summary>
    public void ReInitializeOfflineMode()
    {
        if (demo)
        {
            PhotonNetwork.offlineMode = true;
            if(!PhotonNetwork.inRoom)
                PhotonNetwork.CreateRoom("oflineRoom");
        }
    }

    /// <summary>
    /// Called on a non-master client, this does nothing. On the master, every networked object is
    /// destroyed before the scene reloads, and clients follow the reload through
    /// automaticallySyncScene.
    /// </summary>
    public void RestartGame()
    {
        if (PhotonNetwork.isMasterClient)
        {
            Debug.Log("I am master client. Restarting scene!");
            PhotonNetwork.DestroyAll();
            PhotonNetwork.LoadLevel(SceneManager.GetActiveScene().name);
        }
    }
    /// <summary>
    /// The message is shown locally by a direct call and sent only to Others, so the sender never
    /// sees it twice. A spam message stays local.
    /// </summary>
    public void SendChatRPC(int messageType, bool isSpam = false)
    {
        ChatRPC(playerId, teamId, messageType);

        if (!isSpam)
        {
            photonView.RPC("ChatRPC", PhotonTargets.Others, playerId, teamId, messageType); 
        }
    }

    [PunRPC]
    public void LoadMyScene(string sceneName)
    {
        // Pauses incoming network messages so none are handled during the scene change. Start
        // turns the queue back on in the new scene.
        PhotonNetwork.isMessageQueueRunning = false;
        PhotonNetwork.LoadLevel(sceneName);
    }

    [PunRPC]
    public void ChatRPC(int _playerId, int _teamId, int _messageType)
    {
        NetworkMsgVisualizer.ShowChatMessage(_playerId, _teamId,  _messageType);
    }

    /// <summary>
    /// A local game always uses team 0 and player 0, with the mode taken from PlayerPrefs. The menu
    /// scene overrides the mode to Demo.
    /// </summary>
    void GetGameSettings(bool local)
    {
        pvpGameMode = false;
        teamBasedGameMode = false;
        individulaBasedGameMode = false;

        if (local)
        {
            teamId = 0;
            playerId = 0;
            MyGameMode = (GameMode)PlayerPrefs.GetInt("GameMode", 15);
            if (sceneName == "menu")
            {
                gameMode = PlayerSpawner.GameMode.Demo;
            }

        }
        else
        {
            // Without a room the flags stay false and the mode keeps its previous value. With a
            // room, the room is expected to carry a "mode" property.
            if (PhotonNetwork.room != null)
            {
                string modeRaw =  PhotonNetwork.room.CustomProperties["mode"].ToString();
            
                MyGameMode = RoomPropsDecoder.GetModeType(modeRaw);
            
                playerId = PhotonNetwork.player.ID;
          
                switch (MyGameMode)
                {
                    case GameMode.Deathmatch:

                        // Each player forms a team of their own. Player ID 4 gets team 4.
                        teamId = playerId;
                        pvpGameMode = true;
                        teamBasedGameMode = false;
                        individulaBasedGameMode = true;
                        break;
				case GameMode.Defence:
						teamId = 0;
                        pvpGameMode = false;
                        teamBasedGameMode = false;
                        individulaBasedGameMode = false;
						break;
                    case GameMode.CoopAssault:
						teamId = 0;
                        pvpGameMode = false;
                        teamBasedGameMode = false;
                        individulaBasedGameMode = false;
                        break;
				// Both team modes start everyone on team 0. SetTeamOnStart then balances the
				// teams.
				case GameMode.TeamAssault:
					    teamId = 0;
                        pvpGameMode = true;
                        teamBasedGameMode = true;
                        individulaBasedGameMode = false;
                        StartCoroutine(SetTeamOnStart());
                        break;

				case GameMode.TeamDeathmatch:

						teamId = 0;
                        pvpGameMode = true;
                        teamBasedGameMode = true;
                        individulaBasedGameMode = false;
                        StartCoroutine(SetTeamOnStart());
                        break;

                    // Covers Demo, Survive, Training, Single and the rest, with no PvP and the
                    // player id used as the team id.
                    default:
                        pvpGameMode = false;
                        teamBasedGameMode = false;
                        individulaBasedGameMode = false;
                        teamId = playerId;
                        break;
                }
            }
        }

        initiaziled = true;
    }

    /// <summary>
    /// Yields two frames, so the count runs after Start has spawned this player's score counter. A
    /// threshold of 1 moves the player whenever their team has at least one more counter than the
    /// other team.
    /// </summary>
    IEnumerator SetTeamOnStart()
    {
        yield return null;
        yield return null;
        TeamSwitch(1);
    }

    /// <summary>
    /// Does nothing in the lobby or when a "Director" tagged object already exists, which prevents
    /// duplicates if the method runs again. The prefab is instantiated by name, so PUN must be able
    /// to load it under that name.
    /// </summary>
    void SpawnDirector()
    {
        if (sceneName == "lobby")
            return;
        GameObject[] directors;
        directors = GameObject.FindGameObjectsWithTag("Director");
        if (directors.Length > 0)
            return;

        GameObject instantiatedDierectorObject;
        GameObject dirToSpawn;

        switch (gameMode)
        {
            case GameMode.Demo:
                dirToSpawn = directorDemo;
                break;
            case GameMode.Deathmatch:
                dirToSpawn = directorDeathmatch;
                break;
            case GameMode.TeamDeathmatch:
                dirToSpawn = directorDeathmatch;
                break;
            case GameMode.Defence:
                dirToSpawn = directorDefence;
                break;
            case GameMode.CoopAssault:
                dirToSpawn = directorAssault;
                break;
            case GameMode.TeamAssault:
                dirToSpawn = directorAssault;
                break;
            case GameMode.Training:
                dirToSpawn = directorTraining;
                break;
            case GameMode.Single:
                dirToSpawn = directorSurvive;
                break;
            default:
                dirToSpawn = directorSurvive;
                break;
        }
        instantiatedDierectorObject = PhotonNetwork.InstantiateSceneObject(dirToSpawn.name, Vector3.zero, Quaternion.identity, 0, null);
    }

    /// <summary>
    /// Stores the counter in the static myScoreCounter, which SetTeam later needs.
    /// </summary>
    void SpawnScoreCounter(int newPlayerId, int newTeamId, string newPlayername)
    {
        GameObject myScoreCounterObject = PhotonNetwork.Instantiate("ScoreCounter", Vector3.zero, Quaternion.identity, 0);
        myScoreCounter = myScoreCounterObject.GetComponent<NetworkScoreCounter>();
        myScoreCounter.SetScoreCounter(newPlayerId, newTeamId, newPlayername, ExperienceVisualizer .GetCurrentLevel());
    }

    /// <summary>
    /// Only counters on teams 0 and 1 are counted. The player leaves their team only when it
    /// outnumbers the other by at least the threshold. With team 0 at 3 and team 1 at 2, a
    /// threshold of 1 moves a team-0 player to team 1 and shows the Blue notification.
    /// </summary>
    public void TeamSwitch(int _switchPlayerCountDifferenceThreshold)
    {
        int teamZero = 0;
        int teamOne = 0;

        networkScoreCounters = NetworkScoreCounter.NetworkScoreCounters;

        for (int i = 0; i < networkScoreCounters.Count; i++)
        {
            networkScoreCounter = networkScoreCounters[i];
            if(networkScoreCounter.teamId == 0)
            {
                teamZero++;
            }
            else if(networkScoreCounter.teamId == 1)
            {
                teamOne++;
            }
        }


        if(teamId == 0)
        {
            if (teamZero - teamOne >= _switchPlayerCountDifferenceThreshold)
            {
                SetTeam(1);
                NotificationsManager.ShowNotification(NotificationsManager.NotificationType.Blue);
            }
        }
        else
        {
            if (teamId == 1)
            {
                if (teamOne - teamZero >= _switchPlayerCountDifferenceThreshold)
                {
                    SetTeam(0);
                    NotificationsManager.ShowNotification(NotificationsManager.NotificationType.Red);
                }
            }
        }
    }

    /// <summary>
    /// myScoreCounter must already exist, so this can only run after SpawnScoreCounter. The event
    /// fires last, so listeners see the new team everywhere.
    /// </summary>
    void SetTeam(int newTeamId)
    {
        TeamId =  newTeamId;
        myScoreCounter.SetTeam(newTeamId);
        SearchableCharacter.SetTeam(PlayerId, newTeamId);

        if (OnPlayerTeamChange != null)
        {
            OnPlayerTeamChange(newTeamId);
        }
    }



    public void PlayerSpawn(int modelNum)
    {
        PlayerSpawn();
    }

    /// <summary>
    /// Any previous character is destroyed first, so the client keeps at most one. With playerModel
    /// 2 the index is 1. The index must fall within models, whether it comes from the field or from
    /// PlayerPrefs.
    /// </summary>
    public void PlayerSpawn()
    {
        if(myActivePlayer!=null)
        {
            PhotonNetwork.Destroy(myActivePlayer);
            myActivePlayer = null;
        }
        

        if (playerModel > 0)
        {
            activeModel = playerModel - 1;
        }
        else
        {
            activeModel = PlayerPrefs.GetInt(ArmoryManager.playerKey, 6) ;
        }
        if (models[activeModel] == null)
        {
            Debug.LogError("<Color=Red><b>Missing</b></Color> playerPrefab Reference. Please set it up in GameObject 'Game Manager'", this);
            return;
        }
        else
        {
            
            if (myActivePlayer == null)
            {
                Transform spawnTransform = GetSpawnTransform();

                myActivePlayer = PhotonNetwork.Instantiate(models[activeModel].name, spawnTransform.position, spawnTransform.rotation, 0);

                // The menu demo character is driven by Ai. In play, PlayerController drives it
                // instead.
                Ai modelAi = myActivePlayer.GetComponent<Ai>();
                if (modelAi != null)
                { 
                    modelAi.enabled = demo;
                }

                ownerPlayerController = myActivePlayer.GetComponent<PlayerController>();
                if (ownerPlayerController != null)
                {
                    ownerPlayerController.enabled = !demo;
                }
                   
                // The prefab must have a NetworkAgent. It receives the current player and team ids
                // before the camera starts following the character.
                NetworkAgent tmpNetworkAgent = myActivePlayer.GetComponent<NetworkAgent>();
                tmpNetworkAgent.SetCharacter(playerId, teamId);
                tmpNetworkAgent.SetMaterial(0);
                cameraFollow.SetTarget(myActivePlayer.transform, playerId);
            }
            else
            {
                cameraFollow.SetTarget(myActivePlayer.transform, playerId);
            }
            
            // Resets the stored "TeamChanged" flag after every successful spawn.
            PlayerPrefs.SetInt("TeamChanged", 0);
            PlayerPrefs.Save();
            
        }
    }

    /// <summary>
    /// Deathmatch always uses the enemy-distance search. TeamDeathmatch uses it only when "Respawn"
    /// points exist. Co-op Assault and Defence use the first assault marker, TeamAssault uses one
    /// marker per team, and everything else falls back to the PVE marker.
    /// </summary>
    public Transform GetSpawnTransform()
    {
        Transform outputTransform;

        if (respawnPositions.Length == 0)
        {
            respawnPositions = GameObject.FindGameObjectsWithTag("Respawn");
        }

        if (playerSpawnPosPVE == null)
        {
            playerSpawnPosPVE = GameObject.Find("PlayerSpawnPosPVE");
        }

        if (playerSpawnPosAssault_1 == null)
        {
            playerSpawnPosAssault_1 = GameObject.Find("PlayerSpawnPosAssault1");
        }

        if (playerSpawnPosAssault_2 == null)
        {
            playerSpawnPosAssault_2 = GameObject.Find("PlayerSpawnPosAssault2");
        }

        if (gameMode == GameMode.Deathmatch 
            || (gameMode == GameMode.TeamDeathmatch && respawnPositions.Length > 0))
        {
            outputTransform = GetSpawnPositionPVP();
        }
		else
		{
            if ((gameMode == GameMode.CoopAssault || gameMode == GameMode.Defence) && playerSpawnPosAssault_1 != null)
            {
                outputTransform = playerSpawnPosAssault_1.transform;
            }
            else
            {
                if (gameMode == GameMode.TeamAssault && playerSpawnPosAssault_1 != null && playerSpawnPosAssault_2 != null)
                {
                    if (TeamId == 0)
                    {
                        outputTransform = playerSpawnPosAssault_1.transform;
                    }
                    else
                    {
                        outputTransform = playerSpawnPosAssault_2.transform;
                    }
                }
                else
                {
                    outputTransform = playerSpawnPosPVE.transform;
                }
            }
        }

        return outputTransform;
    }

    /// <summary>
    /// Only players on another team count as enemies. With no enemies, a random respawn point is
    /// used. Otherwise the method picks the point whose nearest enemy is farthest away.
    /// </summary>
    Transform GetSpawnPositionPVP()
    {

        Transform outputTransform = null;
        Transform tmpTransform;

        float tmpPlayerDist = 0f;
        float maxDistance = -1f;

        enemyTransforms.Clear();

        foreach(SearchableCharacter sc in CharacterStats.searhableCharacters)
        {
            if (!sc.scIsPlayer)
                continue;

            if (sc.scTeamId == teamId)
                continue;

            enemyTransforms.Add(sc.scTransform);
        }

        if (enemyTransforms.Count == 0)
        {
            outputTransform = respawnPositions[UnityEngine.Random.Range(0, respawnPositions.Length)].transform;
        }
        else
        {
            // Given point A with enemies 10 and 30 away and point B with enemies 15 and 20 away,
            // the nearest-enemy distances are 10 and 15, so B is chosen. Starting maxDistance at
            // -1 means the first point is taken even at distance 0.
            for (int i = 0; i < respawnPositions.Length; i++)
            {
                tmpTransform = respawnPositions[i].transform;
                tmpPlayerDist = float.MaxValue;
                for (int j = 0; j < enemyTransforms.Count; j++)
                {
                    tmpPlayerDist = Mathf.Min(tmpPlayerDist, Vector3.Distance(tmpTransform.position, enemyTransforms[j].position));
                }
                if (tmpPlayerDist > maxDistance)
                {
                    maxDistance = tmpPlayerDist;
                    outputTransform = tmpTransform;
                }
            }
        }


        return outputTransform;
    }

    void FindComponents()
    {
        playerName = PlayerPrefs.GetString("PlayerName");

       sceneName = SceneManager.GetActiveScene().name;

        // An empty or missing saved name becomes "Player".
        if (playerName == null || playerName == string.Empty)
        { 
            playerName = "Player";
        }

        // Demo mode is on only in the scene named "menu". It decides offline mode, model control
        // and ReInitializeOfflineMode.
        if (sceneName == "menu")
        {
            demo = true;
        }
		else
		{
            demo = false;
		}

        respawnPositions = GameObject.FindGameObjectsWithTag("Respawn");
        playerSpawnPosPVE = GameObject.Find("PlayerSpawnPosPVE");
        playerSpawnPosAssault_1 = GameObject.Find("PlayerSpawnPosAssault1");
        playerSpawnPosAssault_2 = GameObject.Find("PlayerSpawnPosAssault2");

        sceneName = SceneManager.GetActiveScene().name;

        // Records whether the game was offline at Awake. Disconnect handling later passes this
        // value on.
        localGame = PhotonNetwork.offlineMode;

        gameManager = ObjectFinder.GetGameManager();

        // Static event subscription. OnDisable removes it, and the pair must stay matched or a
        // disabled spawner would keep receiving PlayerSpawn calls.
        ButtonsListener.PlayerModelChangeEvent += PlayerSpawn;
    }

    public override void OnDisconnectedFromPhoton()
    {
        if (gameManager != null)
        {
            // maxPingExceeded is true only when PingChecker disconnected because of high ping, so
            // the game manager can tell that exit apart.
            gameManager.ExitOnDisconnect(localGame, maxPingExceeded);
        }
    }

    void OnApplicationPause(bool paused)
    {
        // Only an online master disconnects when paused, which gives up the master role.
        if (paused && PhotonNetwork.isMasterClient && !PhotonNetwork.offlineMode)
        {
            PhotonNetwork.Disconnect();
        }
    }

    public static PlayerSpawner _instance;

    public static PlayerSpawner instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(PlayerSpawner)) as PlayerSpawner;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Stops TimeChecker, PingChecker and ServerPingChecker as well.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        ButtonsListener.PlayerModelChangeEvent -= PlayerSpawn;
    }

    void OnApplicationQuit()
    {
    }


    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }

    /// <summary>
    /// A new master measures its own ping. When that measurement finishes, PingChecker starts
    /// ServerPingChecker on it.
    /// </summary>
    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);
        if (PhotonNetwork.isMasterClient)
        {
            Debug.Log("I am the new master client. Check my ping");

            if (!pingCheckerRunning)
            {
                StartCoroutine(PingChecker());
            }
        }
    }

    /// <summary>
    /// Measures five seconds of frame time and compares it with the network clock's progress over
    /// the same frames. Five local seconds against 2.5 network seconds gives a ratio of 2. A ratio
    /// above RemoteSettingsManager.SHLimit adds a warning, and any other ratio removes one, never
    /// going below zero. Reaching two warnings disconnects.
    /// </summary>
    IEnumerator TimeChecker()
    {
        float localTimeSpan = 5f; // in seconds
        double startTimeNetwork;
        double endTimeNetwork;
        float networkTimeSpan = 0f;

        int warnings = 0;

        while (true)
        {
            startTimeNetwork = PhotonNetwork.time;
            float factTimePassed = 0f;
            while (factTimePassed < localTimeSpan)
            {
                yield return null;
                factTimePassed += Time.deltaTime;
            }
            endTimeNetwork = PhotonNetwork.time;

            networkTimeSpan = (float)(endTimeNetwork - startTimeNetwork);

            // A window where network time did not advance is skipped, which also avoids dividing
            // by zero.
            if (networkTimeSpan > 0)
            {
                if((factTimePassed / networkTimeSpan) > RemoteSettingsManager.SHLimit)
                {
                    warnings++;
                }
                else
                {
                    warnings--;
                    warnings = warnings < 0 ? 0 : warnings;
                }

                if(warnings > 1)
                {
                    PhotonNetwork.Disconnect();
                }
            }
        }
    }


    /// <summary>
    /// The guard flag stops Start and OnMasterClientSwitched from running two checks at once.
    /// Offline it returns immediately.
    /// </summary>
    IEnumerator PingChecker()
    {
        if (PhotonNetwork.offlineMode)
        {
            yield break;
        }
        pingCheckerRunning = true;
        int tickNum = 0;
        float summPing = 0;

        float averagePing = 0;

        float maxAllowedPing = 200; // max ping allowed in milliseconds

        // wait 10 seconds to get big enough info about the ping
        while (tickNum < 10)
        {
            yield return new WaitForSeconds(1);
            summPing += PhotonNetwork.networkingPeer.RoundTripTime;
            tickNum++;
        }

        // Ten one-second samples summing to 2400 ms give an average of 240, which is over the 200
        // ms limit.
        averagePing = summPing / tickNum;

        // The published "Ping" property is what ServerPingChecker on the master reads for every
        // player.
        ExitGames.Client.Photon.Hashtable setPlayerPing = new ExitGames.Client.Photon.Hashtable() { { "Ping", averagePing } };
        PhotonNetwork.player.SetCustomProperties(setPlayerPing);

        if (averagePing > maxAllowedPing)
        {
            string key = "PUNCloudManualRegion";
            string connectRegion = PlayerPrefs.GetString(key, string.Empty);

            // High ping disconnects only if a manual region was stored. That value is cleared
            // first. Without a stored region the player stays connected.
            if (!string.IsNullOrEmpty(connectRegion))
            {
                PlayerPrefs.SetString("PUNCloudManualRegion", string.Empty);
                PlayerPrefs.Save();
                maxPingExceeded = true;

                PhotonNetwork.Disconnect();
                pingCheckerRunning = false;
                yield break;
            }
        }
        if (PhotonNetwork.isMasterClient)
        {
            StartCoroutine(ServerPingChecker());
        }
        pingCheckerRunning = false;
    }

    /// <summary>
    /// Waits 15 seconds (a quarter of 60) at first, then checks every 60 seconds. The loop ends as
    /// soon as the role has been handed over.
    /// </summary>
    IEnumerator ServerPingChecker()
    {
        float maxCdTime = 60f;
        float cdTime = 0f;

        while(cdTime < (maxCdTime/4f))
        {
            yield return null;
            cdTime += Time.deltaTime;
        }

        while (true)
        {
            if (PhotonNetwork.otherPlayers.Length > 0)
            {
                float lowPing = 1000f;
                float curPing = 1000f;
                PhotonPlayer player = null;
                PhotonPlayer playerbest = null;
                for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
                {
                    player = PhotonNetwork.playerList[i];

                    // A player with no published ping counts as 1000. Because the comparison is
                    // strict, such a player can never be chosen.
                    if (player.CustomProperties["Ping"] != null)
                    {
                        curPing = (float)player.CustomProperties["Ping"];
                    }
                    else
                    {
                        curPing = 1000f;
                    }

                    if (curPing < lowPing)
                    {
                        lowPing = curPing;
                        playerbest = player;
                    }
                }

                // The master role moves only to a different player with a lower ping. This master
                // includes itself in the search, so it keeps the role when it has the lowest ping.
                if (playerbest != null && playerbest != PhotonNetwork.player)
                {
                    PhotonNetwork.SetMasterClient(playerbest);
                    yield break;
                }
            }
            cdTime = 0f;
            while (cdTime < maxCdTime)
            {
                yield return null;
                cdTime += Time.deltaTime;
            }
        }
    }
}
