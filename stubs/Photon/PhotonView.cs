// Stand-in for PhotonView (Photon PUN 1.x): view id, owner, isMine, RPC, instantiation data and the
// OnPhotonSerializeView calls on its observed components. A view can also be another player's client's copy of one
// of ours (PhotonNetwork.StandInRemoteCopy): it reads what ours writes.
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
    // The other player whose client holds this view as its copy of ours; null for this client's own views.
    internal PhotonPlayer heldBy;
    [NonSerialized] bool registered;
    [NonSerialized] object[] lastRead;

    internal int viewID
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

    // Mine when I (or the client holding this copy) own it, or when its owner is not in the room (scene objects)
    // and I am the master client.
    public bool isMine
    {
        get
        {
            PhotonPlayer me = heldBy ?? PhotonNetwork.player;
            return ownerId == me.ID || (owner == null && me.IsMasterClient);
        }
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.Rpc(this, methodName, target, parameters);
    }

    protected internal override void OnEngineEnable()
    {
        if (registered || heldBy != null) return;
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
        foreach (PhotonView copy in PhotonNetwork.CopiesOf(id)) copy.Read(s.ToArray());
    }

    // A copy reads an update its original wrote; "on change" views get none that repeats the last.
    void Read(object[] data)
    {
        if (synchronization == ViewSynchronization.UnreliableOnChange && lastRead != null && lastRead.SequenceEqual(data)) return;
        lastRead = data;
        var s = new PhotonStream(false, data);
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
