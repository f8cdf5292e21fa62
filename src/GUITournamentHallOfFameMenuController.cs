/*
 * Fills the hall-of-fame list with the logged-in user's past tournaments when Initialize is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;


public class GUITournamentHallOfFameMenuController : MonoBehaviour
{
	[SerializeField]
	private GUITournamentHallOfFameList tournamentList;
	public void Initialize()
	{
		tournamentList.InitializeList(LoggedUser.Current.Tournaments.PastTournaments);
	}
}
