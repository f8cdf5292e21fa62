/*
 * Keeps one turn row for each pick or ban turn and reuses the rows between matches. Rows are
 * clones of a template placed under the template's parent. SelectAbility and OnSelectAbility
 * update the row for a given turn index.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GUIPickBanPanelController : MonoBehaviour
{
	[SerializeField] private GUIPickBanTurnController turnControllerObject = null;

	private List<GUIPickBanTurnController> turnControllers;

	private bool initialized = false;

	void Start () 
	{
		
	}

	public void InitializePickBanPanel()
	{
		this.initialized = true;

		PickBanTurn[] turns = PickBanManager.GetTurns();

		if(this.turnControllers == null)
			this.turnControllers = new List<GUIPickBanTurnController>(10);

		if(this.turnControllers.Count < turns.Length)
		{
			int existingCount = this.turnControllers.Count;
			// Creates only the missing rows: with 6 turns and 4 existing rows, 2 clones are added.
			for(int i = 0; i < turns.Length - existingCount; i++)
			{
				GUIPickBanTurnController turnController = GameObject.Instantiate<GUIPickBanTurnController>(this.turnControllerObject);
				turnController.transform.SetParent(this.turnControllerObject.transform.parent, false);
				this.turnControllers.Add(turnController);
			}
		}

		for(int i = 0; i < turns.Length; i++)
		{
			this.turnControllers[i].Initialize(turns[i]);
			this.turnControllers[i].gameObject.SetActive(true);
		}

		// Rows beyond the current turn count are hidden, not destroyed, so with 3 turns after a
		// match of 6 the last 3 rows stay inactive.
		for(int i = turns.Length; i < this.turnControllers.Count; i++)
		{
			this.turnControllers[i].gameObject.SetActive(false);
		}
	}

	public void OnSelectAbility(string playerId, int turnIndex)
	{
		if(this.initialized)
		{
			this.turnControllers[turnIndex].ReloadSpellIcon(playerId);
		}
	}

	public void SelectAbility(BaseAbility.AbilityTypes type)
	{
		if(PickBanManager.IsPlayerTurn(GameManager.MyPhotonId))
		{
			this.turnControllers[PickBanManager.GetCurrentTurnIndex()].SetIconForPlayer(GameManager.MyPhotonId, type);
		}
	}
}
