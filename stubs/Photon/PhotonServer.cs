// Stands in for the Photon cloud: one in-process server (one region, one app version) that keeps
// the connected clients, the lobbies' rooms and each room's players, and routes events between
// clients. Tests and the host use:
//   PhotonServer.Reset()          forget every client and room; a fresh GameClient (PhotonNetwork's)
//   PhotonServer.GameClient       the game's own client, also for Drop(cause) (OnConnectionFail)
//   PhotonServer.CustomAuth       custom authentication: AuthenticationValues -> user id (null refuses)
//   PhotonServer.RefuseSignedInElsewhere  when set, a user id that another connected client has is
//                                 refused with this message (OnCustomAuthenticationFailed)
//   PhotonServer.Rooms            the open rooms, for reading (name, lobby, players, properties)
//   PhotonServer.Service()        deliver every client's pending events; runs at each engine frame
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonServer
{
    public static PhotonClient GameClient { get; private set; }
    public static Func<AuthenticationValues, string> CustomAuth;
    public static string RefuseSignedInElsewhere;

    internal static readonly List<PhotonClient> AllClients = new List<PhotonClient>();
    internal static readonly List<PhotonClient> Connected = new List<PhotonClient>();
    private static readonly List<ServerRoom> rooms = new List<ServerRoom>();

    public static IReadOnlyList<ServerRoom> Rooms { get { return rooms; } }

    static PhotonServer() { Reset(); }

    public static void Reset()
    {
        AllClients.Clear();
        Connected.Clear();
        rooms.Clear();
        CustomAuth = null;
        RefuseSignedInElsewhere = null;
        GameClient = new PhotonClient(null, true);
        Hook();
    }

    /// <summary>Makes sure events are delivered in the engine's frame loop (Engine.Reset may clear it).</summary>
    internal static void Hook()
    {
        Engine.FrameStarted -= Service;
        Engine.FrameStarted += Service;
    }

    public static void Service()
    {
        foreach (PhotonClient client in AllClients.ToArray()) client.Dispatch();
        GameClient.SerializeTick();
    }

    // Custom authentication: the user id, or the message that refuses it.
    internal static string Authenticate(PhotonClient client, out string userId)
    {
        AuthenticationValues auth = client.AuthValues;
        userId = auth == null ? null : auth.UserId;
        if (auth != null && auth.AuthType == CustomAuthenticationType.Custom)
        {
            if (CustomAuth != null && (userId = CustomAuth(auth)) == null) return "Custom authentication failed";
        }
        if (userId == null) userId = Guid.NewGuid().ToString();
        string id = userId;
        if (RefuseSignedInElsewhere != null && Connected.Any(c => c != client && c.UserId == id)) return RefuseSignedInElsewhere;
        return null;
    }

    internal static void RemoveRoom(ServerRoom room) { rooms.Remove(room); }

    internal static ServerRoom FindRoom(string name) { return rooms.FirstOrDefault(r => r.Name == name); }

    internal static ServerRoom CreateRoom(string name, RoomOptions options, TypedLobby lobby)
    {
        var room = new ServerRoom
        {
            Name = name,
            Lobby = lobby,
            MaxPlayers = options == null ? (byte)0 : options.maxPlayers,
            Open = options == null || options.isOpen,
            Visible = options == null || options.isVisible,
            LobbyProps = options == null || options.customRoomPropertiesForLobby == null ? new string[0] : options.customRoomPropertiesForLobby,
        };
        if (options != null && options.customRoomProperties != null) PhotonClient.Merge(room.Props, options.customRoomProperties);
        rooms.Add(room);
        return room;
    }

    /// <summary>Why the room cannot be joined (code and message), or null.</summary>
    internal static object[] JoinRefusal(ServerRoom room)
    {
        if (room == null) return new object[] { (short)32758, "Game does not exist" };
        if (!room.Open) return new object[] { (short)32764, "Game closed" };
        if (room.IsFull) return new object[] { (short)32765, "Game full" };
        return null;
    }

    internal static ServerRoom FindRandomRoom(TypedLobby lobby, Hashtable expected, byte maxPlayers, MatchmakingMode mode, string sqlFilter)
    {
        var matches = rooms.Where(r => r.Lobby.SameAs(lobby) && r.Visible && JoinRefusal(r) == null
            && (maxPlayers == 0 || r.MaxPlayers == maxPlayers)
            && (expected == null || expected.Keys.All(k => Equals(r.Props[k], expected[k])))
            && SqlMatches(r.Props, sqlFilter)).ToList();
        if (matches.Count == 0) return null;
        return mode == MatchmakingMode.RandomMatching ? matches[new System.Random().Next(matches.Count)] : matches[0];
    }

    // The SQL lobby filter as the game writes it: "C0 = 5", clauses joined by AND.
    private static bool SqlMatches(Hashtable props, string filter)
    {
        if (string.IsNullOrWhiteSpace(filter)) return true;
        foreach (string clause in filter.Split(new[] { " AND ", " and " }, StringSplitOptions.None))
        {
            string[] sides = clause.Split('=');
            if (sides.Length != 2) throw new NotSupportedException("SQL lobby filter: " + filter);
            object value = props[sides[0].Trim()];
            string literal = sides[1].Trim().Trim('\'', '"');
            if (value == null || Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) != literal) return false;
        }
        return true;
    }

    /// <summary>Sends the lobby's room list to every client inside that lobby.</summary>
    internal static void RoomListChanged(TypedLobby lobby)
    {
        foreach (PhotonClient client in Connected.Where(c => c.LobbyOnServer != null && c.LobbyOnServer.SameAs(lobby)))
            client.SendRoomList();
    }

    internal static List<ServerRoom> ListedRooms(TypedLobby lobby)
    {
        return rooms.Where(r => r.Visible && r.Lobby.SameAs(lobby)).ToList();
    }
}

/// <summary>A room on the server: its settings, properties and players (clients, by actor number).</summary>
public class ServerRoom
{
    public string Name { get; internal set; }
    public TypedLobby Lobby { get; internal set; }
    public byte MaxPlayers { get; internal set; }
    public bool Open { get; internal set; }
    public bool Visible { get; internal set; }
    public Hashtable Props { get; } = new Hashtable();
    public string[] LobbyProps { get; internal set; }
    public List<PhotonClient> Members { get; } = new List<PhotonClient>();
    public int MasterId { get; internal set; }
    internal int nextActor = 1;
    /// <summary>The room's cached instantiations (owner actor, delivery), replayed to players who join.</summary>
    internal readonly List<KeyValuePair<int, Action<PhotonClient>>> Cached = new List<KeyValuePair<int, Action<PhotonClient>>>();

    internal bool IsFull { get { return MaxPlayers > 0 && Members.Count >= MaxPlayers; } }

    internal RoomInfo ToRoomInfo()
    {
        var info = new RoomInfo(Name) { maxPlayers = MaxPlayers, open = Open, isVisible = Visible, listedPlayerCount = Members.Count };
        foreach (string key in LobbyProps)
            if (Props.ContainsKey(key)) info.customProperties[key] = PhotonClient.Copy(Props[key]);
        return info;
    }
}
