/*
 * Creates a private game from the dialog's visibility toggles. Initialize stores the game mode to
 * use. CreatePrivateGame checks the public, friends and custom toggles in that order and sends
 * GameSettings with two players and up to MAXOBSERVERS observers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUIPrivateGameDialogController : MonoBehaviour {
    private const int MAXOBSERVERS = 4;

    public Toggle publicToggle;
    public Toggle friendsToggle;
    public Toggle customToggle;

    private GameManager.GameMode gameMode;

	#region PUBLIC_METHODS

    public void Initialize(GameManager.GameMode gameMode) {
        this.gameMode = gameMode;
    }

    /// <summary>
    /// Creates a new private game based on selection in GUI.
    /// </summary>
    public void CreatePrivateGame() {
        // Only the first toggle found on is used; with none on, nothing is created.
        if (publicToggle.isOn) {
            GameManager.Current.CreatePrivateGame(new GameManager.GameSettings() {
                Visibility = GameManager.PrivateGameVisibility.All,
                MaxNumberOfObservers = MAXOBSERVERS,
                MaxNumberOfPlayers = 2,
                Mode = gameMode
            });
        }
        else if (friendsToggle.isOn) {
            GameManager.Current.CreatePrivateGame(new GameManager.GameSettings() {
                Visibility = GameManager.PrivateGameVisibility.FriendsOnly,
                MaxNumberOfObservers = MAXOBSERVERS,
                MaxNumberOfPlayers = 2,
                Mode = gameMode
            });
        }
        else if(customToggle.isOn) {
            List<string> friendsIds = new List<string>();
            // Custom visibility collects the IDs of the friend panels under this dialog that are
            // marked selected.
            GUIFriendPanelController[] panels = this.GetComponentsInChildren<GUIFriendPanelController>();
            for (int i = 0; i < panels.Length; i++) {
                if (panels[i].IsSelected) {
                    friendsIds.Add(panels[i].UserFriend.ID);
                }
            }

            // With no friend selected, no game is created.
            if (friendsIds.Count > 0) {
                GameManager.Current.CreatePrivateGame(new GameManager.GameSettings() {
                    Visibility = GameManager.PrivateGameVisibility.Custom,
                    MaxNumberOfObservers = MAXOBSERVERS,
                    MaxNumberOfPlayers = 2,
                    FriendsIds = friendsIds.ToArray(),
                    Mode = gameMode
                });
            }
        }
    }
    #endregion
}
