/*
 * Runs the versus match end screen. SetValues fills the result, opponent, stats and daily quests
 * once, copies the abilities used in the last match into the loadout controller's shared
 * selection, and shows win counters for private games or the rank otherwise. FixedUpdate keeps the
 * screen live. It enables find-match only while in the Photon lobby, shows the rematch button only
 * when every expected player is in the room, and refreshes ability icons when the selections
 * change. Quest panels also redraw on each user data update until the screen is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Linq;

public class GUIVersusEndController : MonoBehaviour
{
	public Text title;
	public Text rank;
	public Text opponetName;
	public Text distance;
	public Text time;
	public Button findMatchButton;
	public Button rematchButton;
	public Text rematchButtonText;

	[SerializeField]
	private Image abilityIcon1;
	[SerializeField]
	private Image abilityIcon2;

	[SerializeField]
    private Image opponentAbilityIcon1;
    [SerializeField]
    private Image opponentAbilityIcon2;

    [SerializeField]
    private GUIDailyQuestPanelSmallController[] questControllers;

	[SerializeField]
	private Button changeSpellsButton;

	[SerializeField]
	private GUIWinCounter playerWinCounter;
	[SerializeField]
	private GUIWinCounter opponentWinCounter;

	[SerializeField]
	private Button saveLastRecord;

    private void Start()
    {
        // Quest panels redraw whenever the user's data updates, until this screen is destroyed.
        LoggedUser.Current.onDataUpdate.AddListener(UpdateQuests);
    }

    private void OnDestroy()
    {
        // Checked for null so teardown without a logged-in user does not throw.
        if (LoggedUser.Current != null)
        {
            LoggedUser.Current.onDataUpdate.RemoveListener(UpdateQuests);
        }
    }

    private void UpdateQuests()
    {
        // Requires questControllers to hold at least as many panels as the user has daily quests.
        for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
        {
            questControllers[i].BindData(LoggedUser.Current.UserData.DailyQuests[i]);
        }
    }

    private void FixedUpdate()
	{
		// Compared first so the property is written only when the lobby state differs from the
		// button.
		if (findMatchButton.interactable != (PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby))
		{
			findMatchButton.interactable = PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby;
		}

		if (GameManager.CurrentGameType == GameManager.GameType.Private && PhotonNetwork.room != null)
		{
			// Counts room players whose id custom property is one of the player slots; with 2
			// slots and 1 matching player, the rematch button is hidden.
			int count = 0;
			for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {

				var id = ((string)PhotonNetwork.playerList[i].customProperties["id"]);
				if (GameManager.PlayerSlots.Contains(id))
				{
					count++;
				}

			}
			rematchButton.gameObject.SetActive(count == GameManager.PlayerSlots.Length);

			// Once a rematch request is in, the button label changes to accepting it.
			if (GameManager.GameState == GameManager.PlayerGameState.RematchRequest)
			{
				rematchButtonText.text = "Accept rematch";
			}
		}

		BindData();
	}

	/// <summary>
	/// Ability types last drawn; icons are looked up again only when a selection differs from
	/// these.
	/// </summary>
	BaseAbility.AbilityTypes selectedAbility1;
	BaseAbility.AbilityTypes selectedAbility2;

	BaseAbility.AbilityTypes opponentSelectedAbility1;
	BaseAbility.AbilityTypes opponentSelectedAbility2;

	private void BindData()
	{
		// Player icons follow the static loadout selection and opponent icons follow the last
		// match info; each pair redraws when either of its two abilities differs.
		if (GUILoadoutAbilityController.selectedAbility1 != selectedAbility1 ||
			GUILoadoutAbilityController.selectedAbility2 != selectedAbility2)
		{
			selectedAbility1 = GUILoadoutAbilityController.selectedAbility1;
			selectedAbility2 = GUILoadoutAbilityController.selectedAbility2;

			abilityIcon1.sprite = AbilityLoadoutManager.Instance[selectedAbility1].abilityIcon;
			abilityIcon2.sprite = AbilityLoadoutManager.Instance[selectedAbility2].abilityIcon;
		}

		if (GameManager.Current.LastMatchInfo.Player2UsedAbility1 != opponentSelectedAbility1 ||
			GameManager.Current.LastMatchInfo.Player2UsedAbility2 != opponentSelectedAbility2)
		{
			opponentSelectedAbility1 = GameManager.Current.LastMatchInfo.Player2UsedAbility1;
			opponentSelectedAbility2 = GameManager.Current.LastMatchInfo.Player2UsedAbility2;

			opponentAbilityIcon1.sprite = AbilityLoadoutManager.Instance[opponentSelectedAbility1].abilityIcon;
			opponentAbilityIcon2.sprite = AbilityLoadoutManager.Instance[opponentSelectedAbility2].abilityIcon;
		}
	}

	public GUIRankController rankController;

	public void SetValues(bool win, string opponetName, int opponentRank, float distance, float time)
	{
		// Disabled here; FixedUpdate re-enables it once the client is in the lobby.
		findMatchButton.interactable = false;
        if (win)
        {
            title.text = "Victory!";
        }
        else
        {
            title.text = "Defeat";
        }

        this.opponetName.text = opponetName;
        rank.text = opponentRank.ToString();
        this.distance.text = distance.ToString("0.0");
        this.time.text = time.ToString("0.0");

        // Seeds the shared loadout selection with the abilities just used, so BindData below shows
        // them.
        GUILoadoutAbilityController.selectedAbility1 = GameManager.Current.LastMatchInfo.UsedAbility1;
        GUILoadoutAbilityController.selectedAbility2 = GameManager.Current.LastMatchInfo.UsedAbility2;

		// Changing spells is offered only in the normal private game mode.
		if (GameManager.PrivateGameMode == GameManager.GameMode.Normal)
		{
			changeSpellsButton.gameObject.SetActive(true);
		} else
		{
			changeSpellsButton.gameObject.SetActive(false);
		}

        for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
        {
            questControllers[i].BindData(LoggedUser.Current.UserData.DailyQuests[i]);
        }

		// Private games show each player's win count in that player's colour in place of the
		// opponent rank.
		if (GameManager.CurrentGameType == GameManager.GameType.Private)
		{
			playerWinCounter.gameObject.SetActive(true);
			playerWinCounter.SetCounter(GameManager.Current.LastMatchInfo.PlayerWins);
			playerWinCounter.SetCounterColor(GameManager.GetPlayerColor(GameManager.Current.LastMatchInfo.PlayerId));

			opponentWinCounter.gameObject.SetActive(true);
			opponentWinCounter.SetCounter(GameManager.Current.LastMatchInfo.Player2Wins);
			opponentWinCounter.SetCounterColor(GameManager.GetPlayerColor(GameManager.Current.LastMatchInfo.Player2Id));

			rank.transform.parent.gameObject.SetActive(false);
			rankController.gameObject.SetActive(false);
		} else
		{
			playerWinCounter.gameObject.SetActive(false);
			opponentWinCounter.gameObject.SetActive(false);

			rank.transform.parent.gameObject.SetActive(true);
			rankController.gameObject.SetActive(true);
		}

		// The save-record button appears only in debug builds while autoplay recording is on.
		if (Debug.isDebugBuild && AutoplayManager.Instance.IsRecording)
		{
			saveLastRecord.gameObject.SetActive(true);
		}

		BindData();
    }
}
