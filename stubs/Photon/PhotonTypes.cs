// Stands in for Photon PUN's plain types: the enums, RoomOptions, TypedLobby, AuthenticationValues,
// FriendInfo, the PunRPC attribute, PhotonMessageInfo, PhotonStream, PhotonPlayer, RoomInfo and Room.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public enum PhotonTargets { All, Others, MasterClient, AllViaServer }

public enum CloudRegionCode { eu, us, asia, jp, au, none }

/// <summary>PUN's summary of the connection, from the low-level peer state.</summary>
public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

/// <summary>PUN's detailed client state (connectionStateDetailed).</summary>
public enum PeerState { PeerCreated, Authenticating, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }

public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerTimeout, DisconnectByClientTimeout, DisconnectByServerUserLimit, InternalReceiveException, Exception, AuthenticationTicketExpired }

public enum PhotonLogLevel { ErrorsOnly, Informational, Full }

public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

public enum MatchmakingMode : byte { FillRoom = 0, SerialMatching = 1, RandomMatching = 2 }

public enum CustomAuthenticationType : byte { Custom = 0, Steam = 1, Facebook = 2, None = byte.MaxValue }

/// <summary>Marks a method that PhotonView.RPC may call.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class TypedLobby
{
    public string Name;
    public LobbyType Type;

    public TypedLobby() { Name = ""; }
    public TypedLobby(string name, LobbyType type) { Name = name ?? ""; Type = type; }

    internal static readonly TypedLobby Default = new TypedLobby();
    internal bool SameAs(TypedLobby other) { return other != null && other.Name == Name && other.Type == Type; }
}

public class RoomOptions
{
    public bool isVisible = true;
    public bool isOpen = true;
    public byte maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

public class AuthenticationValues
{
    public CustomAuthenticationType AuthType = CustomAuthenticationType.None;
    /// <summary>The parameters of the custom authentication, as a query string ("a=1&amp;b=2").</summary>
    public string AuthGetParameters = "";
    /// <summary>The user id; set by the server's authentication when it connects.</summary>
    public string UserId;

    public void AddAuthParameter(string key, string value)
    {
        string prefix = string.IsNullOrEmpty(AuthGetParameters) ? "" : "&";
        AuthGetParameters += prefix + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? "");
    }

    /// <summary>The value of one auth parameter, or null (for the server's authentication).</summary>
    public string GetAuthParameter(string key)
    {
        foreach (string part in AuthGetParameters.Split('&'))
        {
            int eq = part.IndexOf('=');
            if (eq > 0 && Uri.UnescapeDataString(part.Substring(0, eq)) == key)
                return Uri.UnescapeDataString(part.Substring(eq + 1));
        }
        return null;
    }
}

public class FriendInfo
{
    public string Name { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
    public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(Room); } }
}

public class PhotonMessageInfo
{
    public PhotonPlayer sender { get; private set; }
    public double timestamp { get; private set; }

    public PhotonMessageInfo(PhotonPlayer sender, double timestamp)
    {
        this.sender = sender;
        this.timestamp = timestamp;
    }
}

/// <summary>The values of one OnPhotonSerializeView call: written by the owner, read in order by the others.</summary>
public class PhotonStream
{
    private readonly List<object> data;
    private int next;

    public PhotonStream(bool write, object[] incoming)
    {
        isWriting = write;
        data = incoming == null ? new List<object>() : new List<object>(incoming);
    }

    public bool isWriting { get; private set; }
    public int Count { get { return data.Count; } }

    public void SendNext(object value)
    {
        if (!isWriting) throw new InvalidOperationException("SendNext on a reading stream");
        data.Add(value);
    }

    public object ReceiveNext()
    {
        if (isWriting) throw new InvalidOperationException("ReceiveNext on a writing stream");
        return data[next++];
    }

    public void Serialize(ref float value) { object v = value; Serialize(ref v); value = (float)v; }
    public void Serialize(ref int value) { object v = value; Serialize(ref v); value = (int)v; }

    // Writes the value, or reads the next one when there is one (a missing value is left as it is).
    private void Serialize(ref object value)
    {
        if (isWriting) data.Add(value);
        else if (next < data.Count) value = data[next++];
    }

    internal object[] ToArray() { return data.ToArray(); }
}

/// <summary>A player in a room as one client sees it.</summary>
public class PhotonPlayer
{
    internal readonly PhotonClient client;

    internal PhotonPlayer(PhotonClient client, int id, string userId, bool isLocal)
    {
        this.client = client;
        ID = id;
        this.userId = userId;
        this.isLocal = isLocal;
        customProperties = new Hashtable();
    }

    public int ID { get; internal set; }
    public string name { get; internal set; } = "";
    public string userId { get; internal set; }
    public bool isLocal { get; private set; }
    public Hashtable customProperties { get; private set; }
    public bool isMasterClient { get { return client.MasterId == ID && client.InRoom; } }

    /// <summary>Merges the properties (a null value removes one) and tells the room.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        client.SetPlayerProperties(this, propertiesToSet);
    }

    public override string ToString() { return "#" + ID + " '" + name + "'" + (isMasterClient ? "(master)" : ""); }
}

/// <summary>A room as the lobby lists it.</summary>
public class RoomInfo
{
    internal RoomInfo(string name) { this.name = name; customProperties = new Hashtable(); }

    public string name { get; private set; }
    public Hashtable customProperties { get; internal set; }
    public bool removedFromList { get; internal set; }
    public bool open { get; internal set; } = true;
    public byte maxPlayers { get; internal set; }
    public virtual int playerCount { get { return listedPlayerCount; } }
    internal int listedPlayerCount;
    internal bool isVisible = true;

    public string ToStringFull()
    {
        return string.Format("Room: '{0}' {1},{2} {3}/{4} players. customProps: {5}", name,
            isVisible ? "visible" : "hidden", open ? "open" : "closed", playerCount, maxPlayers, customProperties);
    }
}

/// <summary>The room the client is in.</summary>
public class Room : RoomInfo
{
    internal readonly PhotonClient client;

    internal Room(PhotonClient client, string name) : base(name) { this.client = client; }

    public override int playerCount { get { return client.Players.Count; } }

    public bool visible
    {
        get { return isVisible; }
        set { client.SetRoomFlags(value, open); }
    }

    /// <summary>Merges the properties (a null value removes one) and tells the room.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        client.SetRoomProperties(propertiesToSet);
    }
}
