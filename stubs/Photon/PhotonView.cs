// Stands in for Photon PUN's PhotonView (a networked object's id, owner and RPCs) and its base
// classes Photon.MonoBehaviour and Photon.PunBehaviour (whose callbacks PUN sends by name).
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    /// <summary>PUN's callbacks as overridable methods; PUN calls them by name on every MonoBehaviour.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnUpdatedFriendList() { }
    }
}

/// <summary>
/// A networked object of the game's client. Scene views get their viewID from whoever builds the
/// scene (owner: the master client); PhotonNetwork.Instantiate gives ids owned by a player.
/// ObservedComponents get OnPhotonSerializeView at PhotonNetwork.sendRateOnSerialize.
/// </summary>
public class PhotonView : Photon.MonoBehaviour
{
    public int viewID;
    /// <summary>The owner's player id in the room; 0 for a scene view.</summary>
    public int ownerId;
    public object[] instantiationData;
    public List<Component> ObservedComponents = new List<Component>();

    public PhotonPlayer owner { get { return PhotonServer.GameClient.FindPlayer(ownerId); } }

    /// <summary>Whether the game's client controls this view (writes its serialized state).</summary>
    internal bool IsMine
    {
        get
        {
            PhotonClient client = PhotonServer.GameClient;
            if (client.OfflineMode) return true;
            return ownerId == 0 ? client.IsMasterClient : ownerId == client.Player.ID;
        }
    }

    public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonServer.GameClient.SendRpc(viewID, methodName, target, null, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonServer.GameClient.SendRpc(viewID, methodName, PhotonTargets.Others, targetPlayer, parameters);
    }
}
