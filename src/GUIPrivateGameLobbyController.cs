/*
 * Keeps the private-game lobby screen in sync with the Photon room: the two player slots, a list
 * of observer panels and the ready buttons. RefreshPlayers rebuilds everything from
 * GameManager.PlayerSlots and the local player's properties. It runs on enable and on every Photon
 * property change, player connection and disconnection. RefreshObservers grows a pool of panels
 * cloned from observerObject up to the room's maximum players and fills it with each room player
 * not in a slot. Kick clicks from any panel end in GameManager.KickPlayer, and the other public
 * methods pass button actions on to GameManager.
 */
using Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GUIPrivateGameLobbyController : PunBehaviour {

    [SerializeField]
    private GUIPlayerController player1;
	[SerializeField]
    private GUIPlayerController player2;
    [SerializeField]
    private Button setPlayer1;
	[SerializeField]
    private Button setPlayer2;
    [SerializeField]
    private Button readyButton;
	[SerializeField]
    private Button notReadyButton;
    [SerializeField]
    private GUIPlayerController observerObject;

    /// <summary>
    /// The pool only grows; spare panels are hidden, not destroyed.
    /// </summary>
    private List<GUIPlayerController> observerPanels = new List<GUIPlayerController>();

    void Start() {
        // Observer panels subscribe when they are created, in RefreshObservers.
        player1.PlayerKicked += KickPlayer;
        player2.PlayerKicked += KickPlayer;
    }

    #region PUBLIC_METHODS

    /// <summary>
    /// Refreshes list of observers.
    /// </summary>
    public void RefreshObservers() {
        int observersCount = 0;

        // The pool is sized to maxPlayers so every player could be listed; for example, a maximum
        // of 6 with 2 panels creates 4 more.
        if (observerPanels.Count < PhotonNetwork.room.maxPlayers) {
            for (int i = observerPanels.Count; i < PhotonNetwork.room.maxPlayers; i++) {
                GUIPlayerController observerPanel = Instantiate<GUIPlayerController>(observerObject);
                observerPanel.PlayerKicked += KickPlayer;
                // Clones go under the template's parent, and passing false keeps their local
                // layout rather than their world position.
                observerPanel.transform.SetParent(observerObject.transform.parent, false);
                observerPanels.Add(observerPanel);
            }
        }
        Debug.LogWarning("Refreshing observers");
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
            string playerId = (string)PhotonNetwork.playerList[i].customProperties["id"];
            Debug.LogWarning(playerId);
            // Any player whose id is in neither slot is listed as an observer.
            if (!GameManager.PlayerSlots.Contains(playerId)) {
                Debug.LogWarning("Contain" + i);
                observerPanels[observersCount].SetPlayer(playerId);
                observerPanels[observersCount].RefresData();
                observerPanels[observersCount].gameObject.SetActive(true);
                observersCount++;
            }
        }

        // Panels beyond the observer count are hidden; for example, 2 observers with 6 panels
        // hides 4.
        for (int i = observersCount; i < observerPanels.Count; i++) {
            observerPanels[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Refreshed players in lobby.
    /// </summary>
    private void RefreshPlayers() {
        // An empty slot shows its set-player button in place of the player panel.
        if (string.IsNullOrEmpty(GameManager.PlayerSlots[0])) {
            this.player1.gameObject.SetActive(false);
            this.setPlayer1.gameObject.SetActive(true);
        }
        else {
            this.player1.SetPlayer(GameManager.PlayerSlots[0]);
            this.player1.RefresData();
            this.player1.gameObject.SetActive(true);
            this.setPlayer1.gameObject.SetActive(false);
        }

        if (string.IsNullOrEmpty(GameManager.PlayerSlots[1])) {
            this.player2.gameObject.SetActive(false);
            this.setPlayer2.gameObject.SetActive(true);
        }
        else {
            this.player2.SetPlayer(GameManager.PlayerSlots[1]);
            this.player2.RefresData();
            this.player2.gameObject.SetActive(true);
            this.setPlayer2.gameObject.SetActive(false);
        }

        RefreshObservers();
        
        // The ready and not-ready buttons reflect only the local player's isready property.
        if ((bool)PhotonNetwork.player.customProperties["isready"]) {
            readyButton.gameObject.SetActive(false);
            notReadyButton.gameObject.SetActive(true);
        }
        else {
            readyButton.gameObject.SetActive(true);
            notReadyButton.gameObject.SetActive(false);
        }
    }

    private void OnEnable() {
        // Refreshing on enable draws the current state each time the lobby is shown.
        RefreshPlayers();
    }

    /// <summary>
    /// Throws event for bound player kicking.
    /// </summary>
    /// <param name="playerId"></param>
    private void KickPlayer(string playerId) {
        GameManager.KickPlayer(playerId);
    }

    /// <summary>
    /// Throws event for setting user as player.
    /// </summary>
    /// <param name="slotIndex"></param>
    public void SetUserAsPlayer(int slotIndex) {
        GameManager.SetUserAsPlayer(slotIndex);
    }

    /// <summary>
    /// Throws event for setting user as observer.
    /// </summary>
    public void SetUserAsObserver() {
        GameManager.SetUserAsObserver();
    }

    /// <summary>
    /// Throws event for seting bound user ready.
    /// </summary>
    /// <param name="isReady"></param>
    public void SetUserReady(bool isReady) {
        GameManager.SetUserReady(isReady);
    }

    /// <summary>
    /// Leaves lobby.
    /// </summary>
    public void LeaveLobby() {
        GameManager.LeaveGame();
    }
    #endregion

    #region PHOTON_EVENTS
    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) {
        RefreshPlayers();
    }

    public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged) {
        RefreshPlayers();
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        RefreshPlayers();
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
        RefreshPlayers();
    }
    #endregion
}
