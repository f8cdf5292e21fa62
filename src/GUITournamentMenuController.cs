/*
 * Fills the tournament menu summary: the latest past winner, the next start time converted to CET,
 * and a stream button that appears from three hours before the start. Without a next tournament
 * the button is hidden and a placeholder text is shown.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

public class GUITournamentMenuController : MonoBehaviour
{
	#region Inspector variables
	[SerializeField]
	private Text lastWeekWinner;

	[SerializeField]
	private Text nextTournamentTime;

	[SerializeField]
	private GameObject watchTournamentButton;
	#endregion

    #region Public methods
    public void Initialize()
	{
		// Requires at least one past tournament; index 0 is read as last week's.
		lastWeekWinner.text = LoggedUser.Current.Tournaments.PastTournaments[0].Winner;

		if (LoggedUser.Current.Tournaments.NextTournament != null)
		{
			nextTournamentTime.text = TimeZoneConverter.FromUTCToTimezone(LoggedUser.Current.Tournaments.NextTournament.Time, "CET").ToString("'<b>'dddd'</b>' HH:mm CET");

			// Example: a start at 18:00 UTC shows the button from 15:00 UTC on, including after
			// the start.
			if (LoggedUser.Current.Tournaments.NextTournament.Time.AddHours(-3) < DateTime.UtcNow)
			{
				watchTournamentButton.SetActive(true);
			} else
			{
				watchTournamentButton.SetActive(false);
			}
		} else
		{
			watchTournamentButton.SetActive(false);
			nextTournamentTime.text = "Coming soon...";
		}
	}

	public void WatchTournament()
	{
		Application.OpenURL(LoggedUser.Current.Tournaments.NextTournament.StreamUrl);
	}
	#endregion
}
