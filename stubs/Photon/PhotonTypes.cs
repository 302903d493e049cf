// Stand-in for the small Photon PUN 1.x types: enums, PunRPC, IPunObservable, PhotonStream, PhotonMessageInfo,
// PhotonPlayer (with the score extension), RoomInfo/Room (with what the server keeps for players who join later),
// RoomOptions, TypedLobby, Region, NetworkingPeer figures and Photon.MonoBehaviour/PunBehaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Player property changes are written straight into the shared objects and announced through
/// PhotonNetwork a frame later, while PhotonStream and NetworkingPeer work without any real
/// connection.
/// </summary>
public enum PhotonLogLevel { ErrorsOnly, Informational, Full }
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }
public enum CloudRegionCode { eu, us, asia, jp, au, usw, sa, cae, kr, @in, ru, rue, none }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public class PhotonStream
{
    readonly bool write;
    readonly List<object> data;
    int readPos;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get { return write; } }
    public bool isReading { get { return !write; } }
    public object[] ToArray() { return data.ToArray(); }

    public void SendNext(object obj)
    {
        if (!write) { Debug.LogError("Error: you cannot write/send to a stream that's being read"); return; }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write) { Debug.LogError("Error: you cannot read this stream for you are writing it"); return null; }
        // Reading past the last value logs an error and gives null in this stub, whereas PUN
        // indexes its data directly and throws.
        if (readPos >= data.Count) { Debug.LogError("Error: the stream holds only " + data.Count + " values"); return null; }
        return data[readPos++];
    }
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    public readonly double timestamp;

    public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
    {
        sender = player;
        this.timestamp = timestamp;
        photonView = view;
    }
}

public class PhotonPlayer
{
    readonly bool isLocal;
    string nickName;
    readonly Hashtable props = new Hashtable();

    internal PhotonPlayer(bool isLocal, int id, string nickName)
    {
        this.isLocal = isLocal;
        ID = id;
        this.nickName = nickName;
    }

    public int ID { get; internal set; }
    /// <summary>
    /// Any player can be renamed here, and null becomes an empty name; in PUN only the local
    /// player's name can be set, and a null or empty name is ignored.
    /// </summary>
    public string NickName { get { return nickName; } set { nickName = value ?? string.Empty; } }
    public Hashtable CustomProperties { get { return props; } }
    public bool IsMasterClient { get { return PhotonNetwork.room != null ? PhotonNetwork.room.masterId == ID : isLocal && PhotonNetwork.offlineMode; } }

    // Null values remove keys. In a room every client hears of the change a frame later.
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        foreach (KeyValuePair<object, object> kv in propertiesToSet)
        {
            if (kv.Value == null) props.Remove(kv.Key);
            else props[kv.Key] = kv.Value;
        }
        if (PhotonNetwork.inRoom) PhotonNetwork.Later(() => PhotonNetwork.Send("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet }));
    }

    internal static PhotonPlayer Find(int id)
    {
        Room r = PhotonNetwork.room;
        return r == null ? null : r.players.FirstOrDefault(p => p.ID == id);
    }

    public override string ToString() { return "#" + ID.ToString("00") + " '" + nickName + "'"; }
}

public static class ScoreExtensions
{
    private const string PlayerScoreProp = "score";

    public static void SetScore(this PhotonPlayer player, int newScore)
    {
        player.SetCustomProperties(new Hashtable { { PlayerScoreProp, newScore } });
    }

    public static void AddScore(this PhotonPlayer player, int scoreToAddToCurrent)
    {
        player.SetScore(player.GetScore() + scoreToAddToCurrent);
    }

    /// <summary>
    /// GetScore is private in this stub, while PUN's score extension makes it public.
    /// </summary>
    private static int GetScore(this PhotonPlayer player)
    {
        object s = player.CustomProperties[PlayerScoreProp];
        return s is int ? (int)s : 0;
    }
}

public class RoomInfo
{
    internal string name;
    internal Hashtable props = new Hashtable();
    internal bool open = true, visible = true;
    internal int maxPlayers, playerCount;

    internal RoomInfo() { }

    public string Name { get { return name; } }
    public Hashtable CustomProperties { get { return props; } }
    public bool IsOpen { get { return open; } }
    public byte MaxPlayers { get { return (byte)maxPlayers; } }
    public int PlayerCount { get { return playerCount; } }
    public override string ToString() { return "Room: '" + name + "' " + (visible ? "visible" : "hidden") + "," + (open ? "open" : "closed") + " " + playerCount + "/" + maxPlayers; }
}

// A room as the stand-in server keeps it; the client in it sees the same object. The server also keeps what its
// players instantiated and their buffered RPCs ({ viewID, method name, object[] args }) for those who come later.
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly List<Instantiation> instantiated = new List<Instantiation>();
    internal readonly List<object[]> bufferedRpcs = new List<object[]>();
    internal int masterId, nextActor = 1;
    internal string[] lobbyProps;

    internal Room(string roomName, RoomOptions o)
    {
        name = roomName;
        open = o.IsOpen;
        visible = o.IsVisible;
        maxPlayers = o.MaxPlayers;
        lobbyProps = o.CustomRoomPropertiesForLobby ?? new string[0];
        if (o.CustomRoomProperties != null)
            foreach (KeyValuePair<object, object> kv in o.CustomRoomProperties) props[kv.Key] = kv.Value;
    }

    public new bool IsOpen { get { return open; } set { open = value; } }
    public new bool IsVisible { get { return visible; } set { visible = value; } }
    internal bool IsFull { get { return maxPlayers > 0 && players.Count >= maxPlayers; } }

    internal void Add(PhotonPlayer p)
    {
        players.Add(p);
        playerCount = players.Count;
    }

    internal void Remove(PhotonPlayer p)
    {
        players.Remove(p);
        playerCount = players.Count;
        if (p.ID == masterId) masterId = players.Count > 0 ? players.Min(x => x.ID) : 0;
    }

    // What a client in the lobby gets: only the custom properties listed for the lobby.
    internal RoomInfo Listing()
    {
        var i = new RoomInfo { name = name, open = open, visible = visible, maxPlayers = maxPlayers, playerCount = playerCount };
        foreach (string k in lobbyProps) if (props.ContainsKey(k)) i.props[k] = props[k];
        return i;
    }
}

// One PhotonNetwork.Instantiate as the server relays it: the prefab, where, its views' ids, owner and data.
internal class Instantiation
{
    internal string prefab;
    internal Vector3 position;
    internal Quaternion rotation;
    internal int ownerId;
    internal int[] viewIds;
    internal object[] data;
}

public class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class TypedLobby
{
}

public class Region
{
    public static CloudRegionCode Parse(string codeAsString)
    {
        CloudRegionCode c;
        // A null code gives none here; PUN lowercases the string first and so throws on null.
        if (codeAsString != null && Enum.TryParse(codeAsString.ToLowerInvariant(), out c) && Enum.IsDefined(typeof(CloudRegionCode), c)) return c;
        return CloudRegionCode.none;
    }
}

// Connection figures of the in-process link: the round trip is sampled each frame from the stand-in
// server's latency and smoothed; nothing is ever lost, so nothing is resent.
public class NetworkingPeer
{
    double rtt, rttVar;
    bool sampled;

    public int RoundTripTime { get { return (int)Math.Round(rtt); } }
    public int RoundTripTimeVariance { get { return (int)Math.Round(rttVar); } }
    public int ResentReliableCommands { get; internal set; }
    public CloudRegionCode CloudRegion { get { return PhotonNetwork.region; } }

    internal void Sample(bool connected)
    {
        if (!connected) { sampled = false; return; }
        double s = PhotonNetwork.StandInPing;
        if (!sampled) { rtt = s; rttVar = 0; sampled = true; return; }
        rttVar += (Math.Abs(s - rtt) - rttVar) / 4;
        rtt += (s - rtt) / 8;
    }

    internal void Clear()
    {
        rtt = rttVar = 0;
        sampled = false;
        ResentReliableCommands = 0;
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        [NonSerialized] PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
    }
}
