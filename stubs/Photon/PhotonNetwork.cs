// Stand-in for Photon PUN classic (PhotonNetwork, NetworkingPeer, PhotonHandler): offline. Connecting, joining and creating
// rooms succeed; their callbacks (OnConnectedToPhoton, OnJoinedLobby, OnJoinedRoom, ...) are sent as messages to the scene's
// objects' components on the next frame (the engine's frame event), as PUN does; RPCs and raised events reach this client's own views and OnEventCall. There are no
// other players unless a test adds one (StandInAddPlayer) and what that player makes (StandInInstantiate).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Collections;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

public class NetworkingPeer
{
    public readonly Dictionary<int, PhotonPlayer> mActors = new Dictionary<int, PhotonPlayer>();
    public int mMasterClientId;
    public short currentLevelPrefix;
    public bool loadingLevelAndPausedNetwork;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    public int ServerTimeInMilliSeconds => (int)clock.ElapsedMilliseconds;

    /// <summary>Raises an event: it reaches OnEventCall here when its receivers include this client.</summary>
    public virtual bool OpRaiseEvent(byte eventCode, object customEventContent, bool sendReliable, RaiseEventOptions raiseEventOptions)
    {
        if (!PhotonNetwork.inRoom) { UnityEngine.Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room"); return false; }
        var o = raiseEventOptions ?? RaiseEventOptions.Default;
        var me = PhotonNetwork.player;
        bool toMe = o.TargetActors != null ? Array.IndexOf(o.TargetActors, me.ID) >= 0
            : o.Receivers == ReceiverGroup.All || (o.Receivers == ReceiverGroup.MasterClient && PhotonNetwork.isMasterClient);
        if (toMe)
            PhotonNetwork.Post(() => { if (PhotonNetwork.OnEventCall != null) PhotonNetwork.OnEventCall(eventCode, customEventContent, me.ID); });
        return true;
    }
}

public static class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;
    public delegate void EventCallback(byte eventCode, object content, int senderId);
    public static EventCallback OnEventCall;

    public static NetworkingPeer networkingPeer { get; private set; } = new NetworkingPeer();
    public static ServerSettings PhotonServerSettings => settings ?? (settings = ScriptableObject.CreateInstance<ServerSettings>());
    public static bool autoJoinLobby = true;
    public static bool autoCleanUpPlayerObjects = true;
    public static bool isMessageQueueRunning { get; set; } = true;
    public static string gameVersion { get; set; }

    public static bool connected { get; private set; }
    public static bool insideLobby { get; private set; }
    public static bool inRoom => room != null;
    public static Room room { get; private set; }
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1, "");
    public static PhotonPlayer masterClient => room == null ? null : PhotonPlayer.Find(networkingPeer.mMasterClientId);
    public static bool isMasterClient => inRoom && networkingPeer.mMasterClientId == player.ID;
    public static PhotonPlayer[] playerList => room == null ? new PhotonPlayer[0] : room.players.ToArray();
    public static PhotonPlayer[] otherPlayers => room == null ? new PhotonPlayer[0] : room.players.Where(p => !p.isLocal).ToArray();

    static ServerSettings settings;
    static bool pendingConnect;
    static readonly List<Room> rooms = new List<Room>();
    static readonly List<Action> queue = new List<Action>();
    static int lastUsedViewSubId, lastUsedSceneViewSubId, roomCounter;

    // ---- the message pump (PhotonHandler calls Dispatch each frame) ----

    static PhotonNetwork()
    {
        UnityEngine.StandIn.EngineLoop.OnFrame += Dispatch;
        UnityEngine.StandIn.EngineLoop.OnReset += StandInReset;
    }

    internal static void Post(Action a) { lock (queue) queue.Add(a); }

    internal static void Dispatch()
    {
        Action[] now;
        lock (queue) { now = queue.ToArray(); queue.Clear(); }
        foreach (var a in now)
        {
            try { a(); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }
    }

    /// <summary>Sends a PUN callback to every component of the scene's objects that has a method so named taking these
    /// parameters (or none); a callback that returns IEnumerator runs as a coroutine, as in PUN.</summary>
    public static void SendMonoMessage(string methodName, params object[] parameters)
    {
        parameters = parameters ?? new object[0];
        foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (mb == null) continue;
            for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == methodName && Fits(x.GetParameters(), parameters));
                if (m == null) continue;
                try
                {
                    var ps = m.GetParameters().Length == 0 ? null : parameters;
                    if (m.Invoke(mb, ps) is IEnumerator co) mb.StartCoroutine(co);
                }
                catch (TargetInvocationException e) { UnityEngine.Debug.LogException(e.InnerException ?? e); }
                break;
            }
        }
    }

    static bool Fits(ParameterInfo[] ps, object[] given)
    {
        if (ps.Length == 0) return true;
        if (ps.Length != given.Length) return false;
        for (int i = 0; i < ps.Length; i++)
            if (given[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(given[i])) return false;
        return true;
    }

    internal static void MergeProperties(Hashtable target, Hashtable add)
    {
        foreach (var kv in add)
        {
            if (kv.Value == null) target.Remove(kv.Key); else target[kv.Key] = kv.Value;
        }
    }

    // ---- connection ----

    public static bool ConnectUsingSettings(string gameVersion)
    {
        PhotonNetwork.gameVersion = gameVersion;
        pendingConnect = true;
        Post(() =>
        {
            pendingConnect = false;
            if (connected) { UnityEngine.Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'."); return; }
            connected = true;
            SendMonoMessage("OnConnectedToPhoton");
            if (autoJoinLobby) EnterLobby();
            else SendMonoMessage("OnConnectedToMaster");
        });
        return true;
    }

    static void EnterLobby()
    {
        insideLobby = true;
        SendMonoMessage("OnJoinedLobby");
        SendMonoMessage("OnReceivedRoomListUpdate");
    }

    public static void Disconnect()
    {
        Post(() =>
        {
            if (!connected) return;
            if (room != null) LeaveRoomNow();
            if (insideLobby) { insideLobby = false; SendMonoMessage("OnLeftLobby"); }
            connected = false;
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    // ---- rooms ----

    public static RoomInfo[] GetRoomList() => rooms.Where(r => r.visible && r != room).Cast<RoomInfo>().ToArray();
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) => CreateRoom(roomName, roomOptions, typedLobby, null);
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers)
    {
        Post(() =>
        {
            if (!connected || room != null) { SendMonoMessage("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "Not connected or already in a room" }); return; }
            string n = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            if (rooms.Exists(r => r.name == n)) { SendMonoMessage("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "A game with the specified id already exist." }); return; }
            var r2 = new Room(n, roomOptions ?? new RoomOptions());
            rooms.Add(r2);
            EnterRoom(r2, true);
        });
        return true;
    }

    /// <summary>Joins the room so named; a name that no room has makes that room (there is no server to refuse it).</summary>
    public static bool JoinRoom(string roomName) => JoinRoom(roomName, null);
    public static bool JoinRoom(string roomName, string[] expectedUsers)
    {
        Post(() =>
        {
            if (!connected || room != null || string.IsNullOrEmpty(roomName)) { SendMonoMessage("OnPhotonJoinRoomFailed", (object)new object[] { (short)32758, "Game does not exist" }); return; }
            var r = rooms.Find(x => x.name == roomName);
            if (r == null) { r = new Room(roomName, new RoomOptions()); rooms.Add(r); }
            EnterRoom(r, false);
        });
        return true;
    }

    static void EnterRoom(Room r, bool created)
    {
        insideLobby = false;
        player.ID = r.players.Count == 0 ? 1 : r.players.Max(p => p.ID) + 1;
        r.players.Add(player);
        networkingPeer.mActors.Clear();
        foreach (var p in r.players) networkingPeer.mActors[p.ID] = p;
        if (r.players.Count == 1) networkingPeer.mMasterClientId = player.ID;
        room = r;
        if (created) SendMonoMessage("OnCreatedRoom");
        SendMonoMessage("OnJoinedRoom");
    }

    static void LeaveRoomNow()
    {
        var r = room;
        r.players.Remove(player);
        if (r.players.Count == 0) rooms.Remove(r);
        room = null;
        player.ID = -1;
        networkingPeer.mActors.Clear();
        networkingPeer.mMasterClientId = 0;
        SendMonoMessage("OnLeftRoom");
    }

    /// <summary>Stand-in only: another player enters the current room (OnPhotonPlayerConnected on the next frame).</summary>
    public static PhotonPlayer StandInAddPlayer(string nickName = null, Hashtable customProperties = null)
    {
        if (room == null) throw new InvalidOperationException("Not in a room.");
        var p = new PhotonPlayer(false, room.players.Max(x => x.ID) + 1, nickName);
        if (customProperties != null) MergeProperties(p.customProperties, customProperties);
        room.players.Add(p);
        networkingPeer.mActors[p.ID] = p;
        Post(() => SendMonoMessage("OnPhotonPlayerConnected", p));
        return p;
    }

    /// <summary>Stand-in only: a player leaves the current room (the lowest remaining ID becomes master if it was master); what
    /// that player made goes with them (autoCleanUpPlayerObjects).</summary>
    public static void StandInRemovePlayer(PhotonPlayer p)
    {
        if (room == null || p == null || p.isLocal || !room.players.Remove(p)) return;
        networkingPeer.mActors.Remove(p.ID);
        bool wasMaster = networkingPeer.mMasterClientId == p.ID;
        if (wasMaster) networkingPeer.mMasterClientId = room.players.Min(x => x.ID);
        Post(() =>
        {
            SendMonoMessage("OnPhotonPlayerDisconnected", p);
            if (wasMaster) SendMonoMessage("OnMasterClientSwitched", masterClient);
            if (autoCleanUpPlayerObjects)
                foreach (var v in Object.FindObjectsOfType<PhotonView>()) if (v.ownerId == p.ID) Object.Destroy(v.gameObject);
        });
    }

    /// <summary>Stand-in only: back to the state before any connection (tests).</summary>
    public static void StandInReset()
    {
        lock (queue) queue.Clear();
        rooms.Clear(); room = null; connected = false; insideLobby = false; pendingConnect = false;
        networkingPeer = new NetworkingPeer(); player = new PhotonPlayer(true, -1, "");
        OnEventCall = null; lastUsedViewSubId = lastUsedSceneViewSubId = 0; isMessageQueueRunning = true;
    }

    // ---- views, RPCs, instantiation ----

    public static int AllocateViewID() => Math.Max(player.ID, 0) * MAX_VIEW_IDS + (++lastUsedViewSubId % MAX_VIEW_IDS);
    public static int AllocateSceneViewID() => ++lastUsedSceneViewSubId % MAX_VIEW_IDS;

    public static void RemoveRPCs(PhotonPlayer targetPlayer) { }
    public static void RemoveRPCs(PhotonView targetPhotonView) { }

    /// <summary>Makes the prefab of Resources at prefabName (with a PhotonView owned by this client) and sends it OnPhotonInstantiate.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group) => Instantiate(prefabName, position, rotation, group, null);
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
        => InstantiateAs(player, AllocateViewID(), prefabName, position, rotation, data);

    /// <summary>Stand-in only: what another player in the room made with PhotonNetwork.Instantiate appears here, owned by that
    /// player (its RPCs, buffered or not, a test sends with the view's ExecuteRpc and that player as the sender).</summary>
    public static GameObject StandInInstantiate(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data = null)
        => InstantiateAs(owner, owner.ID * MAX_VIEW_IDS + (++lastUsedViewSubId % MAX_VIEW_IDS), prefabName, position, rotation, data);

    static GameObject InstantiateAs(PhotonPlayer owner, int viewID, string prefabName, Vector3 position, Quaternion rotation, object[] data)
    {
        var prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) { UnityEngine.Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder."); return null; }
        var go = (GameObject)Object.Instantiate(prefab, position, rotation);
        var view = go.GetComponent<PhotonView>() ?? go.AddComponent<PhotonView>();
        view.viewID = viewID;
        view.ownerId = owner.ID;
        view.instantiationId = view.viewID;
        view.instantiationData = data;
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(owner, networkingPeer.ServerTimeInMilliSeconds, view), SendMessageOptions.DontRequireReceiver);
        return go;
    }
}

/// <summary>PUN's host object: here it only hands on the application's pause (OnPauseAsObservable); the engine's frame event
/// delivers the queued callbacks, RPCs and events.</summary>
public class PhotonHandler : MonoBehaviour
{
    static PhotonHandler instance;
    static UniRx.Subject<bool> pause;

    void OnApplicationPause(bool pauseStatus) { if (pause != null) pause.OnNext(pauseStatus); }

    /// <summary>The application's pause changes (true: paused).</summary>
    public static IObservable<bool> OnPauseAsObservable()
    {
        if (instance == null)
        {
            var go = new GameObject("PhotonMono");
            instance = go.AddComponent<PhotonHandler>();
            DontDestroyOnLoad(go);
        }
        return pause ?? (pause = new UniRx.Subject<bool>());
    }
}
