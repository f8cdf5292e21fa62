// Stands in for Photon PUN's PhotonNetwork: the static API of the game's own client, which is
// PhotonServer.GameClient (see PhotonClient.cs). Callbacks reach every MonoBehaviour by name.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Forwards each of PUN's static calls and properties to the game's client that PhotonServer holds,
/// so each read reflects that client's current state.
/// </summary>
public static class PhotonNetwork
{
    private static PhotonClient Client { get { return PhotonServer.GameClient; } }

    public static bool offlineMode { get { return Client.OfflineMode; } set { Client.OfflineMode = value; } }
    public static bool autoJoinLobby { get { return Client.AutoJoinLobby; } set { Client.AutoJoinLobby = value; } }
    public static AuthenticationValues AuthValues { get { return Client.AuthValues; } set { Client.AuthValues = value; } }
    public static int sendRate { get; set; } = 20;
    public static int sendRateOnSerialize { get { return Client.SendRateOnSerialize; } set { Client.SendRateOnSerialize = value; } }
    public static PhotonLogLevel logLevel { get; set; }

    public static PhotonPeer networkingPeer { get { return Client.Peer; } }
    public static bool connected { get { return Client.Connected; } }
    public static ConnectionState connectionState { get { return Client.ConnectionState; } }
    public static PeerState connectionStateDetailed { get { return Client.State; } }
    public static bool insideLobby { get { return Client.InLobby; } }
    public static bool inRoom { get { return Client.InRoom; } }
    public static bool isMasterClient { get { return Client.IsMasterClient; } }
    public static PhotonPlayer player { get { return Client.Player; } }
    public static PhotonPlayer[] playerList { get { return Client.Players.ToArray(); } }
    public static Room room { get { return Client.Room; } }
    public static List<FriendInfo> Friends { get { return Client.Friends; } }
    public static int FriendsListAge { get { return Client.FriendsListAge; } }

    /// <summary>
    /// The gameVersion is ignored here, unlike PUN, which sends it as the app version.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion) { return Client.Connect(); }
    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion) { return Client.Connect(); }

    /// <summary>Keeps the region that connecting picks; this one cloud serves every region.</summary>
    public static bool OverrideBestCloudServer(CloudRegionCode region) { return true; }

    public static void Disconnect() { Client.Disconnect(); }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return Client.CreateRoom(roomName, roomOptions, typedLobby);
    }

    public static bool JoinRoom(string roomName) { return Client.JoinRoom(roomName); }

    public static bool JoinRandomRoom() { return Client.JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, null, null); }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType,
        TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null)
    {
        // The expectedUsers argument is dropped, so no slots are reserved for those users as PUN
        // does.
        return Client.JoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers, matchingType, typedLobby, sqlLobbyFilter);
    }

    public static bool LeaveRoom() { return Client.LeaveRoom(); }

    public static RoomInfo[] GetRoomList() { return Client.RoomList; }

    public static bool FindFriends(string[] friendsToFind) { return Client.FindFriends(friendsToFind); }

    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        if (customProperties == null) customProperties = new Hashtable();
        Client.Player.SetCustomProperties(customProperties);
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        // The group is ignored, though PUN uses it as the interest group.
        return Client.InstantiateLocal(prefabName, position, rotation, data);
    }

    public static void DestroyAll() { Client.DestroyAll(); }
}
