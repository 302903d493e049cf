// Stand-in for PhotonView (Photon PUN 1.x): view id, owner, isMine, RPC, instantiation data and the
// OnPhotonSerializeView calls on its observed components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class PhotonView : Photon.MonoBehaviour
{
    int id;
    public int ownerId;
    public int instantiationId;
    public ViewSynchronization synchronization = ViewSynchronization.UnreliableOnChange;
    public List<Component> ObservedComponents = new List<Component>();
    internal object[] instData;
    [NonSerialized] bool registered;

    // The last stream this view wrote while serializing in an online room (read it back with StandInDeliver).
    [NonSerialized] public PhotonStream StandInLastStream;

    public int viewID
    {
        get { return id; }
        set
        {
            if (registered && PhotonNetwork.views.TryGetValue(id, out PhotonView v) && v == this) PhotonNetwork.views.Remove(id);
            id = value;
            if (registered) PhotonNetwork.views[id] = this;
        }
    }

    public bool isSceneView { get { return id / PhotonNetwork.MaxViewIds == 0; } }
    public PhotonPlayer owner { get { return PhotonPlayer.Find(ownerId); } }

    // Mine when I own it, or when its owner is not in the room (scene objects) and I am the master client.
    public bool isMine { get { return ownerId == PhotonNetwork.player.ID || (owner == null && PhotonNetwork.isMasterClient); } }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.Rpc(this, methodName, target, parameters);
    }

    protected internal override void OnEngineEnable()
    {
        if (registered) return;
        registered = true;
        if (id == 0) id = PhotonNetwork.AllocateViewId(0);
        PhotonNetwork.views[id] = this;
    }

    protected internal override void OnEngineDestroy()
    {
        if (registered && PhotonNetwork.views.TryGetValue(id, out PhotonView v) && ReferenceEquals(v, this)) PhotonNetwork.views.Remove(id);
        registered = false;
    }

    internal void Serialize()
    {
        var s = new PhotonStream(true, null);
        var info = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this);
        foreach (Component c in Observed()) Observe(c, s, info);
        StandInLastStream = s;
    }

    // Reads a stream written by the owner's copy into this (remote) copy, as an incoming update would.
    public void StandInDeliver(PhotonStream written)
    {
        var s = new PhotonStream(false, written.ToArray());
        var info = new PhotonMessageInfo(owner, PhotonNetwork.time, this);
        foreach (Component c in Observed()) Observe(c, s, info);
    }

    // The observed list as set on the view; when empty, the components beside it that serialize.
    IEnumerable<Component> Observed()
    {
        if (ObservedComponents != null && ObservedComponents.Count(c => c != null) > 0) return ObservedComponents.Where(c => c != null).ToList();
        return GetComponents<UnityEngine.MonoBehaviour>().Where(c => c != this &&
            (c is IPunObservable || EngineLoop.FindMethod(c.GetType(), "OnPhotonSerializeView") != null)).Cast<Component>().ToList();
    }

    static void Observe(Component c, PhotonStream s, PhotonMessageInfo info)
    {
        try
        {
            var o = c as IPunObservable;
            if (o != null) { o.OnPhotonSerializeView(s, info); return; }
            MethodInfo m = EngineLoop.FindMethod(c.GetType(), "OnPhotonSerializeView");
            if (m != null) m.Invoke(c, new object[] { s, info });
        }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        catch (Exception e) { Debug.LogException(e); }
    }

    public override string ToString() { return "View (" + id + ") on " + (gameObject != null ? gameObject.name : "?"); }
}
