/*
 * Runs the pick and ban screen of a two-player match. InitializePickBanMenu fills in both players'
 * names, win counts and colors, marks abilities that are no longer available as banned and sets up
 * the turn panel. FixedUpdate then polls PickBanManager to keep the button label and visibility in
 * step with the current turn. The local player chooses with SelectAbility and sends the choice
 * with ConfirmSelection, and OnSelectAbility refreshes the panel and the ban marks when any
 * selection comes in.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIPickBanMenuController : MonoBehaviour
{
	[SerializeField] private GUIPickBanPanelController pickBanPanelController;

	private BaseAbility.AbilityTypes selectedAbility;

	private GUISelectAbilityButtonController[] abilityControllers;

	private bool initialized = false;

	[SerializeField] private Button pickBanButton = null;
	[SerializeField] private Text pickBanButtonText = null;

	[SerializeField] private Text playerNameTextLeft = null;
	[SerializeField] private GUIWinCounter playerWinCounterLeft = null;
	[SerializeField] private Text playerNameTextRight = null;
	[SerializeField] private GUIWinCounter playerWinCounterRight = null;

	private int currentTurnIndex = 0;

	void Start () 
	{
		
	}
	
	void FixedUpdate () 
	{
		
		if(PickBanManager.IsStarted())
		{

			// Comparing against the stored index relabels the button only when the turn changes,
			// to Ban or Pick according to the turn's type.
			if ( this.currentTurnIndex != PickBanManager.GetCurrentTurnIndex())
			{
				this.currentTurnIndex = PickBanManager.GetCurrentTurnIndex();
				this.pickBanButtonText.text = PickBanManager.GetTurns()[this.currentTurnIndex].Type == PickBanTurn.TurnType.Ban ? "Ban" : "Pick";
			}
			
			// The button is shown only during the local player's own turn, and it is toggled only
			// when its state differs.
			if (PickBanManager.IsPlayerTurn(GameManager.MyPhotonId) && !this.pickBanButton.gameObject.activeSelf)
			{
				this.pickBanButton.gameObject.SetActive(true);
			}
			else if (!PickBanManager.IsPlayerTurn(GameManager.MyPhotonId) && this.pickBanButton.gameObject.activeSelf)
			{
				this.pickBanButton.gameObject.SetActive(false);
			}
		}
		
	}

	public void InitializePickBanMenu()
	{
		this.initialized = true;
		
		// -1 matches no turn index, so the next FixedUpdate always sets the button label.
		this.currentTurnIndex = -1;
		
		this.playerNameTextLeft.text = GameManager.Current.LastMatchInfo.GetPlayerName(GameManager.PlayerSlots[0]);
		this.playerWinCounterLeft.SetCounter(GameManager.GetPlayerWinCount(GameManager.PlayerSlots[0]));
		this.playerWinCounterLeft.SetCounterColor(GameManager.Current.playerColors[0]); 
		this.playerNameTextRight.text = GameManager.Current.LastMatchInfo.GetPlayerName(GameManager.PlayerSlots[1]);
		this.playerWinCounterRight.SetCounter(GameManager.GetPlayerWinCount(GameManager.PlayerSlots[1]));
		this.playerWinCounterRight.SetCounterColor(GameManager.Current.playerColors[1]);

		PickBanTurn[] turns = PickBanManager.GetTurns();

        if (this.abilityControllers == null)
        { 
            // Found once, inactive children included, and reused on later initializations.
            this.abilityControllers = this.GetComponentsInChildren<GUISelectAbilityButtonController>(true);
        }

		for(int i = 0; i < this.abilityControllers.Length; i++)
		{
			// An ability is shown as banned whenever its value is absent from the manager's
			// available values.
			this.abilityControllers[i].BanAbility(!PickBanManager.AvailableValues().Contains((int) this.abilityControllers[i].abilityTypeButton));
		}

		this.pickBanPanelController.InitializePickBanPanel();
	}

	public void OnSelectAbility(string playerId, int turnIndex)
	{
		// Selections that arrive before initialization are ignored.
		if(this.initialized)
		{
			this.pickBanPanelController.OnSelectAbility(playerId, turnIndex);

			for(int i = 0; i < this.abilityControllers.Length; i++)
			{
				this.abilityControllers[i].BanAbility(!PickBanManager.AvailableValues().Contains((int) this.abilityControllers[i].abilityTypeButton));
			}
		}
	}

	public void SelectAbility(BaseAbility.AbilityTypes type)
	{
		if(PickBanManager.IsPlayerTurn(GameManager.MyPhotonId))
		{
			this.selectedAbility = type;
			this.pickBanPanelController.SelectAbility(type);
		}
	}

	public void ConfirmSelection()
	{
		// Sends whatever selectedAbility holds; before any SelectAbility call it is the enum's
		// default value.
		PickBanManager.Select(GameManager.MyPhotonId, (int) this.selectedAbility);
	}
}
