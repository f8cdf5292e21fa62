// Stands in for Photon PUN's client (its NetworkingPeer): one phone's connection to the in-process
// cloud (PhotonServer). The game's own client is PhotonServer.GameClient; PhotonNetwork and
// PhotonView are its API, and its callbacks reach every MonoBehaviour by name.
//
// A second phone, for tests and the host:
//   var other = new PhotonClient("user-2");   // user id (used when no custom auth answers one)
//   other.Connect();                          // next frame: connected, and in the lobby (AutoJoinLobby)
//   other.CreateRoom(name, options, lobby)  other.JoinRoom(name)  other.LeaveRoom()
//   other.JoinRandomRoom(expectedProps, maxPlayers, MatchmakingMode.FillRoom, lobby, "C0 = 5")
//   other.Player.SetCustomProperties(props)   other.Room.SetCustomProperties(props)
//   other.RPC(viewId, "Method", PhotonTargets.All, args...)  // to the others in the room
//   other.RPC(viewId, "Method", player, args...)             // to one player
//   other.SendSerialized(viewId, values...)   // what its OnPhotonSerializeView would write
//   other.Instantiate("Prefab", position, rotation, data)   // as PhotonNetwork.Instantiate; returns the view id
//   other.FindFriends(ids)   other.Disconnect()   other.Drop(cause)   // Drop: the connection is lost
// and read what reached it (each frame, as the engine steps):
//   other.Callbacks (Name, Args)   other.Rpcs (ViewId, Method, Args, Sender)   other.Serialized (ViewId, Values)
//   other.Instantiations (Prefab, ViewId, Owner, Data)
//   other.State, InRoom, InLobby, IsMasterClient, Player, Players, Room, RoomList, Friends, UserId
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public record PhotonCallback(string Name, object[] Args);
public record ReceivedRpc(int ViewId, string Method, object[] Args, PhotonPlayer Sender);
public record ReceivedSerialized(int ViewId, object[] Values);
public record ReceivedInstantiation(string Prefab, int ViewId, PhotonPlayer Owner, object[] Data);

public class PhotonClient
{
    private readonly bool isGame;
    private readonly Queue<Action> inbox = new Queue<Action>();
    private readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();
    private readonly List<KeyValuePair<GameObject, int>> instantiated = new List<KeyValuePair<GameObject, int>>();
    private bool offline;
    private int lastViewId;
    private float nextSerialize;
    private float friendsTime = -1;

    public PhotonClient(string userId) : this(userId, false) { }

    internal PhotonClient(string userId, bool isGame)
    {
        this.isGame = isGame;
        Player = new PhotonPlayer(this, -1, userId, true);
        players[-1] = Player;
        if (userId != null) AuthValues = new AuthenticationValues { UserId = userId };
        PhotonServer.AllClients.Add(this);
    }

    public List<PhotonCallback> Callbacks { get; } = new List<PhotonCallback>();
    public List<ReceivedRpc> Rpcs { get; } = new List<ReceivedRpc>();
    public List<ReceivedInstantiation> Instantiations { get; } = new List<ReceivedInstantiation>();
    public List<ReceivedSerialized> Serialized { get; } = new List<ReceivedSerialized>();

    public PhotonPeer Peer { get; } = new PhotonPeer();
    public PeerState State { get; private set; } = PeerState.PeerCreated;
    public AuthenticationValues AuthValues { get; set; }
    public bool AutoJoinLobby { get; set; } = true;
    public int SendRateOnSerialize { get; set; } = 10;
    public string UserId { get; private set; }
    public PhotonPlayer Player { get; private set; }
    public Room Room { get; private set; }
    public RoomInfo[] RoomList { get; private set; } = new RoomInfo[0];
    public List<FriendInfo> Friends { get; private set; }
    public int FriendsListAge { get { return friendsTime < 0 ? 0 : (int)((Time.time - friendsTime) * 1000); } }

    public List<PhotonPlayer> Players { get { return players.Values.OrderBy(p => p.ID).ToList(); } }
    public bool Connected { get { return offline || Peer.PeerState == PeerStateValue.Connected; } }
    public ConnectionState ConnectionState { get { return offline ? ConnectionState.Connected : (ConnectionState)(int)Peer.PeerState; } }
    public bool InLobby { get { return !offline && State == PeerState.JoinedLobby; } }
    public bool InRoom { get { return Room != null && (offline || State == PeerState.Joined); } }
    public bool IsMasterClient { get { return InRoom && MasterId == Player.ID; } }
    internal int MasterId { get; private set; }

    // Server side: where the server has this client (changes at once; the client learns it later).
    internal ServerRoom RoomOnServer { get; private set; }
    internal int ActorOnServer { get; private set; }
    internal TypedLobby LobbyOnServer { get; private set; }
    private bool OnMaster { get { return !offline && (State == PeerState.ConnectedToMaster || State == PeerState.JoinedLobby); } }

    public bool OfflineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && Connected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            offline = value;
            LeftRoom(false);
            if (value) Post(() => Raise("OnConnectedToMaster"));
        }
    }

    internal PhotonPlayer FindPlayer(int id)
    {
        PhotonPlayer player;
        return players.TryGetValue(id, out player) ? player : null;
    }

    // ---- delivery ----

    private void Post(Action action)
    {
        inbox.Enqueue(action);
        PhotonServer.Hook();
    }

    internal void Dispatch()
    {
        for (int n = inbox.Count; n > 0 && inbox.Count > 0; n--) inbox.Dequeue()();
    }

    private void Raise(string name, params object[] args)
    {
        if (isGame) Engine.SendMessageToAll(name, args);
        else Callbacks.Add(new PhotonCallback(name, args));
    }

    // To the other clients in the room as the server routes it.
    private void SendToOthers(Action<PhotonClient> deliver)
    {
        if (RoomOnServer == null) return;
        foreach (PhotonClient member in RoomOnServer.Members.ToArray())
            if (member != this) member.Post(() => deliver(member));
    }

    // ---- connection ----

    public bool Connect()
    {
        if (offline) { Debug.LogWarning("Can't connect in offline mode."); return false; }
        if (Peer.PeerState != PeerStateValue.Disconnected) { Debug.LogWarning("Connect() failed. Can only connect while disconnected. State: " + Peer.PeerState); return false; }
        Peer.PeerState = PeerStateValue.Connecting;
        State = PeerState.Authenticating;
        Post(() =>
        {
            string userId, refusal;
            if ((refusal = PhotonServer.Authenticate(this, out userId)) != null)
            {
                Closed();
                Raise("OnCustomAuthenticationFailed", refusal);
                Raise("OnDisconnectedFromPhoton");
            }
            else
            {
                UserId = Player.userId = userId;
                if (AuthValues != null) AuthValues.UserId = userId;
                PhotonServer.Connected.Add(this);
                Peer.PeerState = PeerStateValue.Connected;
                State = PeerState.ConnectedToMaster;
                Raise("OnConnectedToPhoton");
                BackOnMaster();
            }
        });
        return true;
    }

    private void BackOnMaster()
    {
        State = PeerState.ConnectedToMaster;
        if (!AutoJoinLobby) { Raise("OnConnectedToMaster"); return; }
        LobbyOnServer = TypedLobby.Default;
        Post(() => { State = PeerState.JoinedLobby; Raise("OnJoinedLobby"); });
        SendRoomList();
    }

    public void Disconnect() { Close(null); }

    /// <summary>The connection is lost: OnConnectionFail(cause), then OnDisconnectedFromPhoton.</summary>
    public void Drop(DisconnectCause cause = DisconnectCause.DisconnectByServerTimeout) { Close(cause); }

    private void Close(DisconnectCause? cause)
    {
        if (offline)
        {
            offline = false;
            LeftRoom(false);
            Post(() => Raise("OnDisconnectedFromPhoton"));
            return;
        }
        if (Peer.PeerState == PeerStateValue.Disconnected) return;
        LeaveOnServer();
        PhotonServer.Connected.Remove(this);
        LobbyOnServer = null;
        inbox.Clear();
        Closed();
        Post(() =>
        {
            if (cause != null) Raise("OnConnectionFail", cause.Value);
            Raise("OnDisconnectedFromPhoton");
        });
    }

    private void Closed()
    {
        Peer.PeerState = PeerStateValue.Disconnected;
        State = PeerState.Disconnected;
        LeftRoom(true);
    }

    // ---- lobby and friends ----

    internal void SendRoomList()
    {
        RoomInfo[] list = PhotonServer.ListedRooms(LobbyOnServer).Select(r => r.ToRoomInfo()).ToArray();
        Post(() =>
        {
            foreach (RoomInfo old in RoomList)
                if (!list.Any(r => r.name == old.name)) old.removedFromList = true;
            RoomList = list;
            Raise("OnReceivedRoomListUpdate");
        });
    }

    public bool FindFriends(string[] userIds)
    {
        if (!OnMaster) return false;
        var found = userIds.Select(id =>
        {
            PhotonClient friend = PhotonServer.Connected.FirstOrDefault(c => c.UserId == id);
            return new FriendInfo { Name = id, IsOnline = friend != null, Room = friend?.RoomOnServer?.Name ?? "" };
        }).ToList();
        Post(() => { Friends = found; friendsTime = Time.time; Raise("OnUpdatedFriendList"); });
        return true;
    }

    // ---- rooms ----

    public bool CreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
    {
        if (offline) return EnterOfflineRoom(roomName, options, true);
        if (!OnMaster) { Debug.LogError("CreateRoom failed. Client is not on the master server or not ready. State: " + State); return false; }
        roomName = roomName ?? Guid.NewGuid().ToString();
        if (PhotonServer.FindRoom(roomName) != null)
            return Failed("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
        JoinOnServer(PhotonServer.CreateRoom(roomName, options, lobby ?? LobbyOnServer ?? TypedLobby.Default), true);
        return true;
    }

    public bool JoinRoom(string roomName)
    {
        if (offline) return EnterOfflineRoom(roomName, null, false);
        if (!OnMaster) { Debug.LogError("JoinRoom failed. Client is not on the master server or not ready. State: " + State); return false; }
        ServerRoom room = PhotonServer.FindRoom(roomName);
        object[] refusal = PhotonServer.JoinRefusal(room);
        if (refusal != null) return Failed("OnPhotonJoinRoomFailed", refusal);
        JoinOnServer(room, false);
        return true;
    }

    public bool JoinRandomRoom(Hashtable expectedProperties, byte expectedMaxPlayers, MatchmakingMode mode, TypedLobby lobby, string sqlFilter)
    {
        if (offline) return EnterOfflineRoom(null, null, false);
        if (!OnMaster) { Debug.LogError("JoinRandomRoom failed. Client is not on the master server or not ready. State: " + State); return false; }
        ServerRoom room = PhotonServer.FindRandomRoom(lobby ?? LobbyOnServer ?? TypedLobby.Default, expectedProperties, expectedMaxPlayers, mode, sqlFilter);
        if (room == null) return Failed("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
        JoinOnServer(room, false);
        return true;
    }

    private bool Failed(string callback, object[] codeAndMessage)
    {
        PeerState before = State;
        State = PeerState.Joining;
        Post(() => { State = before; Raise(callback, new object[] { codeAndMessage }); });
        return true;
    }

    private void JoinOnServer(ServerRoom room, bool created)
    {
        State = PeerState.Joining;
        int actor = ActorOnServer = room.nextActor++;
        if (room.Members.Count == 0) room.MasterId = actor;
        TypedLobby lobby = LobbyOnServer;
        LobbyOnServer = null;
        RoomOnServer = room;
        string userId = UserId;
        Hashtable myProps = Copy(Player.customProperties);
        var others = room.Members.Select(m => new { ID = m.ActorOnServer, m.UserId, Props = Copy(m.Player.customProperties) }).ToList();
        var props = Copy(room.Props);
        int master = room.MasterId;
        SendToOthers(m => m.PlayerJoined(actor, userId, Copy(myProps)));
        room.Members.Add(this);
        Post(() =>
        {
            players.Clear();
            Player.ID = actor;
            players[actor] = Player;
            foreach (var other in others)
            {
                var player = new PhotonPlayer(this, other.ID, other.UserId, false);
                Merge(player.customProperties, other.Props);
                players[other.ID] = player;
            }
            Room = new Room(this, room.Name) { maxPlayers = room.MaxPlayers, open = room.Open, isVisible = room.Visible, customProperties = props };
            MasterId = master;
            RoomList = new RoomInfo[0];
            State = PeerState.Joined;
            if (created) Raise("OnCreatedRoom");
            Raise("OnJoinedRoom");
        });
        foreach (var cached in room.Cached.ToArray()) Post(() => cached.Value(this));
        PhotonServer.RoomListChanged(room.Lobby);
        if (lobby != null) PhotonServer.RoomListChanged(lobby);
    }

    private void PlayerJoined(int actor, string userId, Hashtable props)
    {
        var player = new PhotonPlayer(this, actor, userId, false);
        Merge(player.customProperties, props);
        players[actor] = player;
        Raise("OnPhotonPlayerConnected", player);
    }

    private bool EnterOfflineRoom(string roomName, RoomOptions options, bool created)
    {
        if (Room != null) { Debug.LogError("Offline mode: already in a room."); return false; }
        Room = new Room(this, roomName ?? "offline room") { maxPlayers = options == null ? (byte)0 : options.maxPlayers };
        if (options != null && options.customRoomProperties != null) Merge(Room.customProperties, options.customRoomProperties);
        players.Clear();
        Player.ID = ActorOnServer = 1;
        players[1] = Player;
        MasterId = 1;
        Post(() =>
        {
            if (created) Raise("OnCreatedRoom");
            Raise("OnJoinedRoom");
        });
        return true;
    }

    public bool LeaveRoom()
    {
        if (offline)
        {
            LeftRoom(false);
            Post(() => Raise("OnLeftRoom"));
            return true;
        }
        if (State != PeerState.Joined) { Debug.LogWarning("LeaveRoom: not in a room. State: " + State); return false; }
        State = PeerState.Leaving;
        LeaveOnServer();
        Post(() =>
        {
            LeftRoom(true);
            Raise("OnLeftRoom");
            BackOnMaster();
        });
        return true;
    }

    private void LeaveOnServer()
    {
        ServerRoom room = RoomOnServer;
        if (room == null) return;
        room.Members.Remove(this);
        RoomOnServer = null;
        int actor = ActorOnServer;
        // The leaver's cached instantiations are always dropped, and PlayerLeft destroys its
        // objects on each remaining client, whatever the room options say. PUN does this only
        // while cleanupCacheOnLeave and autoCleanUpPlayerObjects are on, which is their default.
        room.Cached.RemoveAll(e => e.Key == actor);
        if (room.Members.Count == 0)
            PhotonServer.RemoveRoom(room);
        else if (room.MasterId == actor)
            room.MasterId = room.Members.Min(m => m.ActorOnServer);
        int master = room.MasterId;
        foreach (PhotonClient member in room.Members.ToArray())
            member.Post(() => member.PlayerLeft(actor, master));
        PhotonServer.RoomListChanged(room.Lobby);
    }

    private void PlayerLeft(int actor, int master)
    {
        PhotonPlayer player = FindPlayer(actor);
        if (player == null) return;
        DestroyInstantiated(actor);
        players.Remove(actor);
        Raise("OnPhotonPlayerDisconnected", player);
        if (MasterId != master)
        {
            MasterId = master;
            Raise("OnMasterClientSwitched", FindPlayer(master));
        }
    }

    // The client's side of leaving: no room, only the local player; online, no network objects either.
    private void LeftRoom(bool destroyObjects)
    {
        if (destroyObjects) DestroyInstantiated(null);
        Room = null;
        MasterId = 0;
        players.Clear();
        Player.ID = -1;
        players[-1] = Player;
    }

    // ---- properties ----

    internal void SetPlayerProperties(PhotonPlayer player, Hashtable changes)
    {
        Merge(player.customProperties, changes);
        Hashtable copy = Copy(changes);
        int actor = player.isLocal ? ActorOnServer : player.ID;
        if (!offline && RoomOnServer != null) SendToOthers(m => m.PlayerPropertiesChanged(actor, Copy(copy)));
        Post(() => Raise("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { player, copy } }));
    }

    private void PlayerPropertiesChanged(int actor, Hashtable changes)
    {
        PhotonPlayer player = FindPlayer(actor);
        if (player == null) return;
        Merge(player.customProperties, changes);
        Raise("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { player, changes } });
    }

    internal void SetRoomProperties(Hashtable changes)
    {
        Merge(Room.customProperties, changes);
        Hashtable copy = Copy(changes);
        ServerRoom room = RoomOnServer;
        if (!offline && room != null)
        {
            Merge(room.Props, changes);
            SendToOthers(m => m.RoomPropertiesChanged(Copy(copy)));
            if (changes.Keys.Any(k => room.LobbyProps.Contains(k as string))) PhotonServer.RoomListChanged(room.Lobby);
        }
        Post(() => Raise("OnPhotonCustomRoomPropertiesChanged", copy));
    }

    private void RoomPropertiesChanged(Hashtable changes)
    {
        if (Room == null) return;
        Merge(Room.customProperties, changes);
        Raise("OnPhotonCustomRoomPropertiesChanged", changes);
    }

    internal void SetRoomFlags(bool visible, bool open)
    {
        Room.isVisible = visible;
        Room.open = open;
        ServerRoom room = RoomOnServer;
        if (offline || room == null) return;
        room.Visible = visible;
        room.Open = open;
        SendToOthers(m => { if (m.Room != null) { m.Room.isVisible = visible; m.Room.open = open; } });
        PhotonServer.RoomListChanged(room.Lobby);
    }

    // ---- RPCs ----

    /// <summary>Sends an RPC to the players the target names (a targetPlayer overrides target).</summary>
    internal void SendRpc(int viewId, string method, PhotonTargets target, PhotonPlayer targetPlayer, object[] args)
    {
        args = args ?? new object[0];
        if (!InRoom) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + method + "\" is not sent."); return; }
        PhotonServer.Hook();
        int sender = ActorOnServer;
        // The timestamp given to PhotonMessageInfo is the sender's Time.time, not the server time
        // that PUN stamps on each message.
        double time = Time.time;
        bool toSelf = targetPlayer != null ? targetPlayer.isLocal
            : target == PhotonTargets.All || target == PhotonTargets.AllViaServer || (target == PhotonTargets.MasterClient && IsMasterClient);
        // The game's client runs its own RPCs at once, or when the server echoes them (AllViaServer);
        // a second client has no objects to run them on.
        if (toSelf && isGame)
        {
            if (offline || targetPlayer != null || target != PhotonTargets.AllViaServer) ReceiveRpc(viewId, method, args, sender, time);
            else { object[] echo = Copy(args); Post(() => ReceiveRpc(viewId, method, echo, sender, time)); }
        }
        if (offline) return;
        object[] copy = Copy(args);
        // The room keeps no RPC for players who join later; only instantiations are cached. In
        // PUN, buffered targets are replayed to later joiners from the room cache.
        foreach (PhotonClient member in RoomOnServer.Members.ToArray())
        {
            int id = member.ActorOnServer;
            bool send = member != this && (targetPlayer != null ? id == targetPlayer.ID
                : target != PhotonTargets.MasterClient || id == RoomOnServer.MasterId);
            if (send) member.Post(() => member.ReceiveRpc(viewId, method, Copy(copy), sender, time));
        }
    }

    /// <summary>RPC from a second client, as PhotonView.RPC sends it (the sender does not run it).</summary>
    public void RPC(int viewId, string method, PhotonTargets target, params object[] args) { SendRpc(viewId, method, target, null, args); }

    public void RPC(int viewId, string method, PhotonPlayer targetPlayer, params object[] args) { SendRpc(viewId, method, PhotonTargets.Others, targetPlayer, args); }

    private void ReceiveRpc(int viewId, string method, object[] args, int senderId, double time)
    {
        PhotonPlayer sender = FindPlayer(senderId);
        if (!isGame) { Rpcs.Add(new ReceivedRpc(viewId, method, args, sender)); return; }
        PhotonView view = FindView(viewId);
        if (view == null) { Debug.LogWarning("Received RPC \"" + method + "\" for view ID " + viewId + " but this PhotonView does not exist."); return; }
        var info = new PhotonMessageInfo(sender, time);
        int calls = 0;
        foreach (UnityEngine.MonoBehaviour component in ComponentsOf(view))
        {
            MethodInfo target = FindRpcMethod(component.GetType(), method, args);
            if (target == null) continue;
            bool withInfo = target.GetParameters().Length == args.Length + 1;
            calls++;
            try
            {
                object result = target.Invoke(component, withInfo ? args.Concat(new object[] { info }).ToArray() : args);
                if (result is System.Collections.IEnumerator routine) component.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
        if (calls == 0) Debug.LogError("PhotonView with ID " + viewId + " has no method \"" + method + "\" marked with [PunRPC] that takes " + args.Length + " arguments.");
    }

    private static MethodInfo FindRpcMethod(Type type, string name, object[] args)
    {
        for (; type != null; type = type.BaseType)
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (method.Name == name && method.IsDefined(typeof(PunRPC), true) && Matches(method.GetParameters(), args))
                    return method;
        return null;
    }

    private static bool Matches(ParameterInfo[] parameters, object[] args)
    {
        int count = parameters.Length;
        if (count == args.Length + 1 && parameters[count - 1].ParameterType == typeof(PhotonMessageInfo)) count--;
        if (count != args.Length) return false;
        for (int i = 0; i < count; i++)
        {
            Type type = parameters[i].ParameterType;
            if (args[i] == null ? type.IsValueType : !type.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }

    private static PhotonView FindView(int viewId)
    {
        return Engine.Behaviours.OfType<PhotonView>().FirstOrDefault(v => v.viewID == viewId);
    }

    private static List<UnityEngine.MonoBehaviour> ComponentsOf(PhotonView view)
    {
        return Engine.Behaviours.Where(b => b.gameObject == view.gameObject).ToList();
    }

    // ---- instantiation ----

    internal GameObject InstantiateLocal(string prefabName, Vector3 position, Quaternion rotation, object[] data)
    {
        if (!InRoom) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. State: " + State); return null; }
        int firstId = AllocateViewIds(prefabName);
        GameObject go = Spawn(prefabName, position, rotation, firstId, ActorOnServer, data);
        if (go == null) return null;
        if (!offline) SendInstantiation(prefabName, position, rotation, firstId, data);
        return go;
    }

    /// <summary>PhotonNetwork.Instantiate as this second client's player; returns the first view id.</summary>
    public int Instantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data = null)
    {
        int firstId = AllocateViewIds(prefabName);
        SendInstantiation(prefabName, position, rotation, firstId, data);
        return firstId;
    }

    private int AllocateViewIds(string prefabName)
    {
        var template = Resources.Load(prefabName) as GameObject;
        int count = template == null ? 1 : Math.Max(1, template.GetComponentsInChildren<PhotonView>(true).Length);
        // View ids follow PUN's layout of actor number times 1000 plus a sub id, but here the sub
        // id only counts up. Freed ids are never reused, and nothing stops the count at the 999
        // that PUN allows per player. For example, actor 2 spawning a prefab with 3 views gets ids
        // 2001 to 2003, and its next spawn starts at 2004.
        int first = ActorOnServer * 1000 + lastViewId + 1;
        lastViewId += count;
        return first;
    }

    private void SendInstantiation(string prefabName, Vector3 position, Quaternion rotation, int firstId, object[] data)
    {
        int owner = ActorOnServer;
        object[] copy = Copy(data);
        Action<PhotonClient> deliver = m => m.ReceiveInstantiation(prefabName, position, rotation, firstId, owner, Copy(copy));
        // The room caches it for players who join later, until its owner leaves (PUN's room cache).
        if (RoomOnServer != null) RoomOnServer.Cached.Add(new KeyValuePair<int, Action<PhotonClient>>(owner, deliver));
        SendToOthers(deliver);
    }

    private void ReceiveInstantiation(string prefabName, Vector3 position, Quaternion rotation, int firstId, int owner, object[] data)
    {
        if (isGame) Spawn(prefabName, position, rotation, firstId, owner, data);
        else Instantiations.Add(new ReceivedInstantiation(prefabName, firstId, FindPlayer(owner), data));
    }

    private GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int firstId, int owner, object[] data)
    {
        var template = Resources.Load(prefabName) as GameObject;
        if (template == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder."); return null; }
        // Placed before cloning so that Awake sees where the object is, as Instantiate(prefab, position, rotation) does.
        Vector3 oldPosition = template.transform.position;
        Quaternion oldRotation = template.transform.rotation;
        template.transform.position = position;
        template.transform.rotation = rotation;
        GameObject go = UnityEngine.Object.Instantiate(template);
        template.transform.position = oldPosition;
        template.transform.rotation = oldRotation;
        int id = firstId;
        foreach (PhotonView view in go.GetComponentsInChildren<PhotonView>(true))
        {
            view.viewID = id++;
            view.ownerId = owner;
            view.instantiationData = data;
        }
        instantiated.Add(new KeyValuePair<GameObject, int>(go, owner));
        return go;
    }

    internal void DestroyAll()
    {
        if (!offline && !IsMasterClient) { Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this."); return; }
        DestroyInstantiated(null);
        if (!offline) { RoomOnServer.Cached.Clear(); SendToOthers(m => m.DestroyInstantiated(null)); }
    }

    // Destroys the network-instantiated objects of one owner, or all of them.
    private void DestroyInstantiated(int? owner)
    {
        foreach (var entry in instantiated.Where(e => owner == null || e.Value == owner).ToList())
        {
            if (entry.Key != null) UnityEngine.Object.Destroy(entry.Key);
            instantiated.Remove(entry);
        }
    }

    // ---- serialization ----

    internal void SerializeTick()
    {
        // Each tick writes every view of this client that has observed components, whatever its
        // synchronization option, and it sends the values even when they are unchanged. PUN skips
        // views set to Off, and for UnreliableOnChange it skips repeats of the same data.
        if (offline || !InRoom || RoomOnServer == null || Time.time < nextSerialize) return;
        nextSerialize = Time.time + 1f / Math.Max(1, SendRateOnSerialize);
        foreach (PhotonView view in Engine.Behaviours.OfType<PhotonView>().ToList())
        {
            if (view.ObservedComponents.Count == 0 || !view.IsMine) continue;
            var stream = new PhotonStream(true, null);
            var info = new PhotonMessageInfo(Player, Time.time);
            foreach (Component component in view.ObservedComponents) CallSerialize(component, stream, info);
            if (stream.Count > 0) SendSerialized(view.viewID, stream.ToArray());
        }
    }

    /// <summary>Sends a view's serialized values to the others in the room, as OnPhotonSerializeView writes them.</summary>
    public void SendSerialized(int viewId, params object[] values)
    {
        int sender = ActorOnServer;
        double time = Time.time;
        object[] copy = Copy(values);
        SendToOthers(m => m.ReceiveSerialized(viewId, Copy(copy), sender, time));
    }

    private void ReceiveSerialized(int viewId, object[] values, int senderId, double time)
    {
        if (!isGame) { Serialized.Add(new ReceivedSerialized(viewId, values)); return; }
        PhotonPlayer sender = FindPlayer(senderId);
        PhotonView view = FindView(viewId);
        if (view == null || view.IsMine) return;
        var stream = new PhotonStream(false, values);
        var info = new PhotonMessageInfo(sender, time);
        foreach (Component component in view.ObservedComponents) CallSerialize(component, stream, info);
    }

    private static void CallSerialize(Component component, PhotonStream stream, PhotonMessageInfo info)
    {
        MethodInfo method = component.GetType().GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
            null, new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }, null);
        if (method == null) return;
        try { method.Invoke(component, new object[] { stream, info }); }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
    }

    // ---- values as the wire carries them: each receiver gets its own copy ----

    internal static void Merge(Hashtable into, Hashtable changes)
    {
        // Keys of any type are merged here, while PUN's SetCustomProperties keeps only string
        // keys. A null value removes the key, as PUN does when it strips keys with null values.
        foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)changes)
        {
            if (pair.Value == null) into.Remove(pair.Key);
            else into[pair.Key] = Copy(pair.Value);
        }
    }

    internal static Hashtable Copy(Hashtable table) { return (Hashtable)Copy((object)table); }
    internal static object[] Copy(object[] values) { return (object[])Copy((object)values); }

    internal static object Copy(object value)
    {
        if (value is Hashtable table)
        {
            var copy = new Hashtable();
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)table) copy[pair.Key] = Copy(pair.Value);
            return copy;
        }
        if (value is Array array)
        {
            var copy = (Array)array.Clone();
            for (int i = 0; i < copy.Length; i++) copy.SetValue(Copy(copy.GetValue(i)), i);
            return copy;
        }
        // Other values, class instances included, reach every receiver as one shared object. Over
        // the real connection each value is serialized instead, and types without a serializer
        // cannot be sent.
        return value;
    }
}
