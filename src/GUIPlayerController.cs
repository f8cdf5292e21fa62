/*
 * Fills one player's panel in the private-game lobby from the Photon custom properties of a bound
 * player id, and raises PlayerKicked when its kick control is used. SetPlayer must be called
 * before RefresData, which reads the properties again on each call.
 */
using Photon;
using System;
using UnityEngine;
using UnityEngine.UI;

public class GUIPlayerController : UnityEngine.MonoBehaviour {

    public event Action<string> PlayerKicked;

    private string playerId;

    [SerializeField]
    private GameObject[] adminObjects;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text rankText;
    [SerializeField]
    private GameObject readyStatusObject;
    [SerializeField]
    private GameObject notReadyStatusObject;

    /// <summary>
    /// Sets bound player id.
    /// </summary>
    /// <param name="playerId"></param>
    public void SetPlayer(string playerId) {
        this.playerId = playerId;
    }

    /// <summary>
    /// Updates player panel with new player data.
    /// </summary>
    public void RefresData() {
        PhotonPlayer photonPlayer = GameManager.GetPhotonPlayer(this.playerId);

        string name = (string)photonPlayer.customProperties["name"];
        int rank = (int)photonPlayer.customProperties["rank"];
        bool isReady = (bool)photonPlayer.customProperties["isready"];
        // Kick controls appear only when the local user's id equals the room's "c" property and
        // this panel shows a different player.
        bool showKick = ((string)PhotonNetwork.room.customProperties["c"] == (string)PhotonNetwork.player.customProperties["id"]) &&
            playerId != (string)PhotonNetwork.player.customProperties["id"];

        if (nameText != null) {
            this.nameText.text = name;
        }

        if (rankText != null) {
            this.rankText.text = rank.ToString();
        }

        if (readyStatusObject != null) {
            readyStatusObject.SetActive(isReady);
        }

        if (notReadyStatusObject != null) {
            notReadyStatusObject.SetActive(!isReady);
        }

        // Every admin object follows showKick, so they all show or hide together.
        for (int i = 0; i < adminObjects.Length; i++) {
            adminObjects[i].SetActive(showKick);
        }
    }

    /// <summary>
    /// Throws event for bound player kicking.
    /// </summary>
    public void KickPlayer() {
        // Nothing is raised when no listener is attached or no player has been bound yet.
        if (PlayerKicked != null && !string.IsNullOrEmpty(this.playerId)) {
            PlayerKicked(this.playerId);
        }
    }
}
