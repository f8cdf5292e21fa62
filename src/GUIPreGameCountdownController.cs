/*
 * Runs the screen shown before a match: two dressed character models with names and either ranks
 * or win counts, plus either a countdown or the pick/ban panel. Initialize sets up the characters
 * and labels once per activation, guarded by isInitialized. On every call it also chooses between
 * the countdown and the pick/ban panel from PickBanManager state. Deinitialize hides the
 * characters and clears the guard, so the next Initialize rebuilds everything. FixedUpdate copies
 * GameManager.CurrentCountdown into the countdown label while the game is Loaded or in PickBan and
 * the countdown is showing.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIPreGameCountdownController : MonoBehaviour {
    public Text player1Name, player1Rank, player2Name, player2Rank, countdown;
    
	public Text countdownText;

    [SerializeField]
    private Character character1, character2;
    [SerializeField]
    private GameObject characterContainer;
    [SerializeField]
    private GUIPickBanPanelController pickBanPanelController;
    [SerializeField]
    private GUIWinCounter player1WinCounter, player2WinCounter;

    private bool isInitialized;

    void FixedUpdate() {
        if(GameManager.GameState == GameManager.PlayerGameState.Loaded || GameManager.GameState == GameManager.PlayerGameState.PickBan){
            // The check is on countdownText, which Initialize shows and hides together with
            // countdown.
            if (countdownText.gameObject.activeSelf) {
                this.countdown.text = GameManager.CurrentCountdown.ToString();
            }
        }
    }

    #region PUBLIC_METHODS

    /// <summary>
    /// Initializes countdown screen, sets player character and name of players.
    /// </summary>
    public void Initialize() {
        // Setup runs only once until Deinitialize is called; the countdown or pick/ban switch at
        // the end runs on every call.
        if (!isInitialized) {
            isInitialized = true;

            // The pick/ban panel is prepared only while a pick/ban is running.
            if (PickBanManager.IsStarted() && !PickBanManager.IsFinished()) {
                pickBanPanelController.InitializePickBanPanel();
            }

            characterContainer.SetActive(true);

            // Unequipping first keeps items from an earlier setup off the models.
            this.character1.UnequipAll();
            this.character2.UnequipAll();

            // Player 1 is always LastMatchInfo.PlayerId and player 2 is Player2Id, for items,
            // colors, names, ranks and wins alike.
            string[] player1Items = GameManager.GetPlayerItems(GameManager.Current.LastMatchInfo.PlayerId);
            string[] player2Items = GameManager.GetPlayerItems(GameManager.Current.LastMatchInfo.Player2Id);

            Color player1Color = GameManager.GetPlayerColor(GameManager.Current.LastMatchInfo.PlayerId);
            Color player2Color = GameManager.GetPlayerColor(GameManager.Current.LastMatchInfo.Player2Id);

            string player1Name = GameManager.Current.LastMatchInfo.PlayerName;
            string player1Rank = GameManager.Current.LastMatchInfo.PlayerRank.ToString();

            string player2Name = GameManager.Current.LastMatchInfo.Player2Name; ;
            string player2Rank = GameManager.Current.LastMatchInfo.Player2Rank.ToString();

            int player1Wins = GameManager.Current.LastMatchInfo.PlayerWins;
            int player2Wins = GameManager.Current.LastMatchInfo.Player2Wins;

            foreach (string itemId in player1Items) {
                this.character1.EquipItem(itemId);
            }

            foreach (string itemId in player2Items) {
                this.character2.EquipItem(itemId);
            }

            this.character1.CharacterColor = player1Color;
            this.character2.CharacterColor = player2Color;

            this.player1Name.text = player1Name;
            this.player1Rank.text = player1Rank;

            this.player2Name.text = player2Name;
            this.player2Rank.text = player2Rank;

            // Private games show win counters in place of ranks; other game types show ranks and
            // hide the counters. Each rank's parent object is toggled, so its whole container
            // hides.
            if (GameManager.CurrentGameType == GameManager.GameType.Private) {
                player1WinCounter.gameObject.SetActive(true);
                player1WinCounter.SetCounter(player1Wins);
                player1WinCounter.SetCounterColor(player1Color);

                player2WinCounter.gameObject.SetActive(true);
                player2WinCounter.SetCounter(player2Wins);
                player2WinCounter.SetCounterColor(player2Color);

                this.player1Rank.transform.parent.gameObject.SetActive(false);
                this.player2Rank.transform.parent.gameObject.SetActive(false);
            }
            else {
                player1WinCounter.gameObject.SetActive(false);
                player2WinCounter.gameObject.SetActive(false);

                this.player1Rank.transform.parent.gameObject.SetActive(true);
                this.player2Rank.transform.parent.gameObject.SetActive(true);
            }
        }

        // The countdown shows when no pick/ban has started, or when it has finished and the game
        // has left the PickBan state; a finished pick/ban while still in PickBan keeps the panel
        // up.
        if (!PickBanManager.IsStarted() || (PickBanManager.IsFinished() && GameManager.GameState != GameManager.PlayerGameState.PickBan)) {
            countdown.gameObject.SetActive(true);
            countdownText.gameObject.SetActive(true);
            pickBanPanelController.gameObject.SetActive(false);
        }
        else {
            countdown.gameObject.SetActive(false);
            countdownText.gameObject.SetActive(false);
            pickBanPanelController.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Deactivates panel.
    /// </summary>
    public void Deinitialize() {
        // Only the characters are hidden here; the labels keep their text until the next setup.
        characterContainer.SetActive(false);
        isInitialized = false;
    }
    #endregion

}
