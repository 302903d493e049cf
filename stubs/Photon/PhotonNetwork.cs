// Stand-in for PhotonNetwork (Photon PUN 1.x). Offline mode is the library's client-side logic, written for real.
// Online, an in-process stand-in of the Photon cloud keeps the rooms; callbacks reach every active
// MonoBehaviour that declares them, a frame after the call (dispatched at EngineLoop.FrameStart). The other
// players are the stand-in's: they join, hold copies of this client's objects and read what it sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PhotonNetwork
{
    enum Net { Disconnected, Connecting, Master, Lobby, Joining, Joined }

    internal const int MaxViewIds = 1000;
    const string BestRegionKey = "PUNCloudBestRegion";

    static Net state;
    static bool offline;
    static Room current;
    static int session;
    static double nextSerialize;
    static PhotonPlayer local = new PhotonPlayer(true, -1, string.Empty);
    static readonly List<Action> pending = new List<Action>();
    static readonly List<Room> serverRooms = new List<Room>();
    static readonly List<PhotonView> copies = new List<PhotonView>();
    static readonly Dictionary<int, int> lastSubId = new Dictionary<int, int>();
    static readonly Dictionary<string, MethodInfo[]> rpcMethods = new Dictionary<string, MethodInfo[]>();
    static readonly NetworkingPeer peer = new NetworkingPeer();
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    internal static CloudRegionCode region = CloudRegionCode.none;

    public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
    public static bool automaticallySyncScene;
    public static bool isMessageQueueRunning = true;
    /// <summary>
    /// sendRate is never read here; in PUN it sets how many times per second outgoing messages are
    /// sent, while here only sendRateOnSerialize paces anything.
    /// </summary>
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;

    // Stand-in server settings: its latency (ms), the region its ping test finds best, whether it answers at all.
    public static int StandInPing = 30;
    const CloudRegionCode BestRegion = CloudRegionCode.eu;

    static PhotonNetwork()
    {
        EngineLoop.FrameStart += OnFrame;
        EngineLoop.Cleared += StandInReset;
    }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && state != Net.Disconnected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            offline = value;
            current = null;
            local.ID = -1;
            session++;
            if (value) Later(() => Send("OnConnectedToMaster"));
        }
    }

    public static bool connected { get { return offline || state >= Net.Master; } }
    public static bool inRoom { get { return current != null; } }
    public static bool isMasterClient { get { return offline || (current != null && current.masterId == local.ID); } }
    public static Room room { get { return current; } }
    public static PhotonPlayer player { get { return local; } }
    public static PhotonPlayer[] playerList { get { return current == null ? new PhotonPlayer[0] : current.players.OrderBy(p => p.ID).ToArray(); } }
    public static PhotonPlayer[] otherPlayers { get { return playerList.Where(p => p != local).ToArray(); } }
    /// <summary>
    /// This is the local clock since startup, not the server time that PUN keeps in step across the
    /// clients of a room.
    /// </summary>
    public static double time { get { return Time.realtimeSinceStartup; } }
    public static NetworkingPeer networkingPeer { get { return peer; } }
    public static int GetPing() { return offline || state < Net.Master ? 0 : peer.RoundTripTime; }

    // Connecting ---------------------------------------------------------------------------------

    public static bool ConnectUsingSettings(string gameVersion)
    {
        // gameVersion is ignored here, and by ConnectToRegion too; in PUN clients with different
        // game versions are kept apart and never see each other's rooms.
        CloudRegionCode best = Region.Parse(PlayerPrefs.GetString(BestRegionKey, string.Empty));
        return Connect(best == CloudRegionCode.none ? BestRegion : best, best == CloudRegionCode.none);
    }

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        if (region == CloudRegionCode.none) { Debug.LogError("ConnectToRegion() failed. The region is none."); return false; }
        return Connect(region, false);
    }

    static bool Connect(CloudRegionCode r, bool storeBest)
    {
        if (state != Net.Disconnected) { Debug.LogWarning("Connect failed. Can only connect while in state 'Disconnected'. Current state: " + state); return false; }
        if (offline)
        {
            Debug.LogWarning("Connecting disabled the offline mode. No longer offline.");
            offlineMode = false;
        }
        state = Net.Connecting;
        Later(() =>
        {
            if (storeBest) PlayerPrefs.SetString(BestRegionKey, r.ToString());
            region = r;
            peer.Sample(true);
            OnMaster();
        });
        return true;
    }

    static void OnMaster()
    {
        state = Net.Lobby;
        Send("OnJoinedLobby");
        Send("OnReceivedRoomListUpdate");
    }

    public static void Disconnect()
    {
        if (offline)
        {
            offline = false;
            current = null;
            local.ID = -1;
            session++;
            Later(() => Send("OnDisconnectedFromPhoton"));
            return;
        }
        if (state == Net.Disconnected) { Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed."); return; }
        Disconnected(false);
    }

    // Online: out of the room and disconnected; a frame later OnLeftRoom, OnConnectionFail when the server dropped
    // the connection, and OnDisconnectedFromPhoton.
    static void Disconnected(bool dropped)
    {
        bool wasInRoom = LeaveServerRoom();
        state = Net.Disconnected;
        region = CloudRegionCode.none;
        session++;
        Later(() =>
        {
            if (wasInRoom) Send("OnLeftRoom");
            if (dropped) Send("OnConnectionFail");
            Send("OnDisconnectedFromPhoton");
        });
    }

    // Rooms --------------------------------------------------------------------------------------

    public static bool CreateRoom(string roomName)
    {
        return CreateRoom(roomName, null, null);
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        roomOptions = roomOptions ?? new RoomOptions();
        if (offline)
        {
            if (current != null) { Debug.LogError("CreateRoom failed. In offline mode you still have to leave a room to enter another."); return false; }
            EnterRoom(new Room(roomName ?? "offline room", roomOptions), true);
            Later(() =>
            {
                Send("OnCreatedRoom");
                Send("OnJoinedRoom");
            });
            return true;
        }
        if (!ReadyForOperation("CreateRoom")) return false;
        string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        Net before = state;
        state = Net.Joining;
        Later(() =>
        {
            if (serverRooms.Any(r => r.name == name))
            {
                state = before;
                Send("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            var room = new Room(name, roomOptions);
            serverRooms.Add(room);
            EnterRoom(room, true);
            Send("OnCreatedRoom");
            Send("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (offline) return CreateRoom(roomName);
        if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinRoom failed. A roomname is required."); return false; }
        if (!ReadyForOperation("JoinRoom")) return false;
        Net before = state;
        state = Net.Joining;
        Later(() =>
        {
            Room r = serverRooms.FirstOrDefault(x => x.name == roomName);
            if (r == null || !r.open || r.IsFull)
            {
                state = before;
                object[] codeAndMsg = r == null ? new object[] { (short)32758, "Game does not exist" }
                    : !r.open ? new object[] { (short)32764, "Game closed" } : new object[] { (short)32765, "Game full" };
                Send("OnPhotonJoinRoomFailed", (object)codeAndMsg);
                return;
            }
            Joined(r);
        });
        return true;
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (offline) return CreateRoom(null);
        if (!ReadyForOperation("JoinRandomRoom")) return false;
        Net before = state;
        state = Net.Joining;
        Later(() =>
        {
            Room r = serverRooms.FirstOrDefault(x => x.open && x.visible && !x.IsFull
                && (expectedMaxPlayers == 0 || x.maxPlayers == expectedMaxPlayers)
                && (expectedCustomRoomProperties == null || expectedCustomRoomProperties.All(kv => x.props.ContainsKey(kv.Key) && Equals(x.props[kv.Key], kv.Value))));
            if (r == null)
            {
                state = before;
                Send("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
                return;
            }
            Joined(r);
        });
        return true;
    }

    public static RoomInfo[] GetRoomList()
    {
        if (offline || state != Net.Lobby) return new RoomInfo[0];
        return serverRooms.Where(r => r.visible).Select(r => r.Listing()).ToArray();
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (offline || current == null || !isMasterClient || masterClientPlayer == null || !current.players.Contains(masterClientPlayer))
        {
            Debug.LogWarning("SetMasterClient failed: only the master client of an online room can hand over to a player in it.");
            return false;
        }
        Room r = current;
        Later(() =>
        {
            r.masterId = masterClientPlayer.ID;
            Send("OnMasterClientSwitched", masterClientPlayer);
        });
        return true;
    }

    static bool ReadyForOperation(string op)
    {
        if (state == Net.Master || state == Net.Lobby) return true;
        Debug.LogError(op + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster. State: " + state);
        return false;
    }

    static void EnterRoom(Room r, bool created)
    {
        current = r;
        local.ID = r.nextActor++;
        r.Add(local);
        if (created || r.masterId == 0) r.masterId = local.ID;
        if (!offline) state = Net.Joined;
        nextSerialize = 0;
    }

    // What the others instantiated in the room reaches the joiner after the synced scene has loaded.
    static void Joined(Room r)
    {
        EnterRoom(r, false);
        Send("OnJoinedRoom");
        string scene = r.props["curScn"] as string;
        if (automaticallySyncScene && scene != null && scene != SceneManager.GetActiveScene().name) SceneManager.LoadScene(scene);
        Later(() =>
        {
            foreach (Instantiation made in r.instantiated.ToList()) Build(Resources.Load<GameObject>(made.prefab), made, null);
        });
    }

    // Leaves the online room: the server drops the player with what he instantiated and buffered (and an empty room),
    // and the client removes the networked objects instantiated in it and the others' copies of its objects.
    static bool LeaveServerRoom()
    {
        if (current == null) return false;
        Room r = current;
        current = null;
        r.Remove(local);
        if (r.players.Count == 0) serverRooms.Remove(r);
        r.instantiated.RemoveAll(x => x.ownerId == local.ID);
        r.bufferedRpcs.RemoveAll(x => (int)x[0] / MaxViewIds == local.ID);
        local.ID = -1;
        foreach (PhotonView v in views.Values.Concat(copies).ToList())
            if (v != null && (v.instantiationId != 0 || v.heldBy != null)) UnityEngine.Object.Destroy(v.gameObject);
        copies.Clear();
        return true;
    }

    public static void LoadLevel(string levelName)
    {
        if (automaticallySyncScene && !offline && current != null && isMasterClient) current.props["curScn"] = levelName;
        SceneManager.LoadScene(levelName);
    }

    // Networked objects --------------------------------------------------------------------------

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
    {
        // The group argument is ignored here and by InstantiateSceneObject; PUN uses it as the
        // interest group of the instantiated objects' updates.
        return Spawn(prefabName, position, rotation, data, false);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        return Spawn(prefabName, position, rotation, data, true);
    }

    // Online the server keeps the instantiation for players who come later.
    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, bool sceneObject)
    {
        if (!connected || current == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room."); return null; }
        if (sceneObject && !isMasterClient) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room."); return null; }
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)"); return null; }
        PhotonView[] pvs = prefab.GetComponentsInChildren<PhotonView>(true);
        if (pvs.Length == 0) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Prefab must have a PhotonView component."); return null; }
        int ownerId = sceneObject ? 0 : local.ID;
        var made = new Instantiation { prefab = prefabName, position = position, rotation = rotation, ownerId = ownerId, data = data,
            viewIds = pvs.Select(v => AllocateViewId(ownerId)).ToArray() };
        if (!offline) current.instantiated.Add(made);
        return Build(prefab, made, null);
    }

    // Clones the source (a prefab, or a scene object for another client's copy of it): its views get the ids, owner
    // and holder for the cloning (so Awake of the clone already sees them), then get their own values back.
    static GameObject Build(GameObject source, Instantiation made, PhotonPlayer heldBy)
    {
        PhotonView[] pvs = source.GetComponentsInChildren<PhotonView>(true);
        var saved = pvs.Select(v => new object[] { v.viewID, v.ownerId, v.instantiationId, v.instData, v.heldBy }).ToArray();
        try
        {
            for (int i = 0; i < pvs.Length; i++)
            {
                pvs[i].viewID = made.viewIds[i];
                pvs[i].ownerId = made.ownerId;
                pvs[i].instantiationId = made.prefab != null ? made.viewIds[0] : pvs[i].instantiationId;
                pvs[i].instData = made.data;
                pvs[i].heldBy = heldBy;
            }
            return (GameObject)UnityEngine.Object.Instantiate(source, made.position, made.rotation);
        }
        finally
        {
            for (int i = 0; i < pvs.Length; i++)
            {
                pvs[i].viewID = (int)saved[i][0];
                pvs[i].ownerId = (int)saved[i][1];
                pvs[i].instantiationId = (int)saved[i][2];
                pvs[i].instData = (object[])saved[i][3];
                pvs[i].heldBy = (PhotonPlayer)saved[i][4];
            }
        }
    }

    internal static int AllocateViewId(int ownerId)
    {
        int sub;
        lastSubId.TryGetValue(ownerId, out sub);
        for (int n = 0; n < MaxViewIds - 1; n++)
        {
            sub = sub % (MaxViewIds - 1) + 1;
            int id = ownerId * MaxViewIds + sub;
            if (!views.ContainsKey(id))
            {
                lastSubId[ownerId] = sub;
                return id;
            }
        }
        Debug.LogError("AllocateViewID() failed. All view ids of player " + ownerId + " are in use.");
        return 0;
    }

    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        PhotonView v = targetGo.GetComponent<PhotonView>();
        if (v == null) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo); return; }
        if (current != null && !v.isMine) { Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + v); return; }
        UnityEngine.Object.Destroy(targetGo);
        if (current == null) return;
        // The server forgets its instantiation and buffered RPCs; the other clients remove their copies.
        int[] ids = targetGo.GetComponentsInChildren<PhotonView>(true).Select(x => x.viewID).ToArray();
        current.instantiated.RemoveAll(x => ids.Contains(x.viewIds[0]));
        current.bufferedRpcs.RemoveAll(x => ids.Contains((int)x[0]));
        foreach (PhotonView c in copies.Where(c => c != null && ids.Contains(c.viewID)).ToList()) UnityEngine.Object.Destroy(c.gameObject);
    }

    public static void DestroyAll()
    {
        if (!isMasterClient) { Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this."); return; }
        foreach (PhotonView v in views.Values.Concat(copies).ToList())
            if (v != null && (v.instantiationId != 0 || v.heldBy != null)) UnityEngine.Object.Destroy(v.gameObject);
        if (current == null) return;
        current.instantiated.Clear();
        current.bufferedRpcs.Clear();
    }

    // RPCs ---------------------------------------------------------------------------------------

    internal static void Rpc(PhotonView view, string method, PhotonTargets target, object[] args)
    {
        args = args ?? new object[0];
        if (!connected) { Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!"); return; }
        if (current == null) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + method + "\" gets executed locally only, if at all."); return; }
        if (view.viewID == 0) { Debug.LogError("Illegal view ID:0 method: " + method + " GO:" + view.gameObject.name); return; }
        // A copy held by another player sends as that player: its others are the original and the other copies.
        PhotonPlayer sender = view.heldBy ?? local;
        bool viaServer = target == PhotonTargets.AllViaServer || target == PhotonTargets.AllBufferedViaServer;
        bool toMe = viaServer || target == PhotonTargets.All || target == PhotonTargets.AllBuffered || (target == PhotonTargets.MasterClient && sender.IsMasterClient);
        bool toOthers = !offline && (target != PhotonTargets.MasterClient || !sender.IsMasterClient);
        if (toOthers)
        {
            if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer)
                current.bufferedRpcs.Add(new object[] { view.viewID, method, args });
            List<PhotonView> others = CopiesOf(view.viewID).Where(c => c.heldBy != sender).ToList();
            PhotonView original;
            if (view.heldBy != null && views.TryGetValue(view.viewID, out original)) others.Add(original);
            foreach (PhotonView other in others)
                if (target != PhotonTargets.MasterClient || (other.heldBy ?? local).IsMasterClient) ExecuteRpc(other, method, args, new PhotonMessageInfo(sender, time, other));
        }
        if (!toMe) return;
        var info = new PhotonMessageInfo(sender, time, view);
        if (viaServer && !offline) Later(() => { if (view != null) ExecuteRpc(view, method, args, info); });
        else ExecuteRpc(view, method, args, info);
    }

    // Calls every [PunRPC] method of that name on the view's GameObject whose parameters take the arguments,
    // with an optional trailing PhotonMessageInfo.
    static void ExecuteRpc(PhotonView view, string method, object[] args, PhotonMessageInfo info)
    {
        bool found = false;
        foreach (UnityEngine.MonoBehaviour b in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo m in RpcMethods(b.GetType(), method))
            {
                object[] a = MatchArgs(m.GetParameters(), args, info);
                if (a == null) continue;
                found = true;
                try { m.Invoke(b, a); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                break;
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + method + "\" marked with the [PunRPC] attribute that takes "
                + args.Length + " argument(s): " + string.Join(",", args.Select(x => x == null ? "null" : x.GetType().Name)));
    }

    static MethodInfo[] RpcMethods(Type t, string method)
    {
        string key = t.FullName + ":" + method;
        MethodInfo[] ms;
        if (rpcMethods.TryGetValue(key, out ms)) return ms;
        var list = new List<MethodInfo>();
        for (Type b = t; b != null && b != typeof(UnityEngine.MonoBehaviour); b = b.BaseType)
            foreach (MethodInfo m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.Name == method && m.IsDefined(typeof(PunRPC), true) && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
        return rpcMethods[key] = list.ToArray();
    }

    static object[] MatchArgs(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
    {
        int n = args.Length;
        bool withInfo = ps.Length == n + 1 && ps[n].ParameterType == typeof(PhotonMessageInfo);
        if (ps.Length != n && !withInfo) return null;
        for (int i = 0; i < n; i++)
            if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return null;
        if (!withInfo) return args;
        var a = new object[n + 1];
        args.CopyTo(a, 0);
        a[n] = info;
        return a;
    }

    // The frame: callbacks queued by the calls of the last frame, then the serialization of my views --------

    internal static void Later(Action a)
    {
        int s = session;
        pending.Add(() => { if (s == session) a(); });
    }

    internal static void Send(string method, params object[] args)
    {
        EngineLoop.Broadcast(method, args);
    }

    static void OnFrame()
    {
        peer.Sample(!offline && state >= Net.Master);
        if (isMessageQueueRunning && pending.Count > 0)
        {
            Action[] due = pending.ToArray();
            pending.Clear();
            foreach (Action a in due) a();
        }
        if (offline || state != Net.Joined || current == null || sendRateOnSerialize <= 0 || time < nextSerialize) return;
        nextSerialize = time + 1.0 / sendRateOnSerialize - 1e-6;
        foreach (PhotonView v in views.Values.ToList())
            if (v != null && v.isActiveAndEnabled && v.synchronization != ViewSynchronization.Off && v.isMine) v.Serialize();
    }

    // Stand-in only --------------------------------------------------------------------------------

    // Adds a room to the stand-in server as if another player hosted it; playerCount others are in it
    // (the first is its master). A scene name is stored as the room's synced scene ("curScn"); objects are the
    // prefabs its master instantiated (at the origin), which a client joining later gets.
    public static Room StandInAddRoom(string name, Hashtable customProps, string[] lobbyProps, int maxPlayers, int playerCount, string scene = null, string[] objects = null)
    {
        var r = new Room(name, new RoomOptions { CustomRoomProperties = customProps, CustomRoomPropertiesForLobby = lobbyProps, MaxPlayers = (byte)maxPlayers });
        for (int i = 0; i < playerCount; i++)
        {
            int id = r.nextActor++;
            r.Add(new PhotonPlayer(false, id, "Player " + id));
        }
        r.masterId = playerCount > 0 ? 1 : 0;
        if (scene != null) r.props["curScn"] = scene;
        int sub = 0;
        foreach (string prefab in objects ?? new string[0])
        {
            GameObject p = Resources.Load<GameObject>(prefab);
            if (p == null) { Debug.LogError("Failed to Instantiate prefab: " + prefab + ". Verify the Prefab is in a Resources folder (and not in a subfolder)"); continue; }
            r.instantiated.Add(new Instantiation { prefab = prefab, position = Vector3.zero, rotation = Quaternion.identity, ownerId = r.masterId,
                viewIds = p.GetComponentsInChildren<PhotonView>(true).Select(v => r.masterId * MaxViewIds + ++sub).ToArray() });
        }
        serverRooms.RemoveAll(x => x.name == name);
        serverRooms.Add(r);
        if (state == Net.Lobby) Later(() => Send("OnReceivedRoomListUpdate"));
        return r;
    }

    // Another player enters the room this client is in (online) with his player properties; everyone hears of it
    // a frame later. A full or closed room refuses him, as JoinRoom does.
    public static PhotonPlayer StandInPlayerJoin(string nickName, Hashtable props)
    {
        if (offline || current == null) { Debug.LogError("StandInPlayerJoin: the client is not in an online room."); return null; }
        Room r = current;
        var p = new PhotonPlayer(false, r.nextActor++, nickName);
        foreach (KeyValuePair<object, object> kv in props) p.CustomProperties[kv.Key] = kv.Value;
        Later(() =>
        {
            if (!r.open || r.IsFull) { Debug.LogError("StandInPlayerJoin: " + nickName + " can't join: " + (r.open ? "Game full" : "Game closed")); return; }
            r.Add(p);
            Send("OnPhotonPlayerConnected", p);
        });
        return p;
    }

    // The server drops this client's connection (a timeout).
    public static void StandInDropConnection()
    {
        if (offline || state == Net.Disconnected) { Debug.LogError("StandInDropConnection: the client is not connected online."); return; }
        Disconnected(true);
    }

    // The first other player in the room makes (or keeps) his client's copy of one of this client's networked
    // objects: built from the room's instantiation of it (a scene object from his own scene's), with the buffered
    // RPCs. From then on it reads every update the original writes and runs every RPC sent to others.
    public static GameObject StandInRemoteCopy(GameObject original)
    {
        PhotonView v = original.GetComponent<PhotonView>();
        PhotonPlayer other = otherPlayers.FirstOrDefault();
        if (v == null || v.heldBy != null || offline || current == null || other == null)
        {
            Debug.LogError("StandInRemoteCopy: " + original.name + " is no networked object of this client in an online room with another player.");
            return null;
        }
        PhotonView kept = CopiesOf(v.viewID).FirstOrDefault();
        if (kept != null) return kept.gameObject;
        Instantiation made = current.instantiated.FirstOrDefault(x => x.viewIds[0] == v.instantiationId);
        GameObject source = made != null ? Resources.Load<GameObject>(made.prefab) : original;
        made = made ?? new Instantiation { position = original.transform.position, rotation = original.transform.rotation, ownerId = v.ownerId,
            data = v.instData, viewIds = original.GetComponentsInChildren<PhotonView>(true).Select(x => x.viewID).ToArray() };
        GameObject copy = Build(source, made, other);
        PhotonView[] cvs = copy.GetComponentsInChildren<PhotonView>(true);
        copies.AddRange(cvs);
        foreach (object[] rpc in current.bufferedRpcs.ToList())
            foreach (PhotonView c in cvs.Where(c => c.viewID == (int)rpc[0])) ExecuteRpc(c, (string)rpc[1], (object[])rpc[2], new PhotonMessageInfo(c.owner, time, c));
        return copy;
    }

    internal static List<PhotonView> CopiesOf(int viewId)
    {
        return copies.Where(c => c != null && c.viewID == viewId).ToList();
    }

    // Back to a fresh client and an empty server (also run by EngineLoop.Reset).
    private static void StandInReset()
    {
        state = Net.Disconnected;
        offline = false;
        current = null;
        session++;
        pending.Clear();
        serverRooms.Clear();
        views.Clear();
        copies.Clear();
        lastSubId.Clear();
        region = CloudRegionCode.none;
        local = new PhotonPlayer(true, -1, string.Empty);
        peer.Clear();
        nextSerialize = 0;
        automaticallySyncScene = false;
        isMessageQueueRunning = true;
        sendRate = 20;
        sendRateOnSerialize = 10;
        StandInPing = 30;
    }
}
