/*
 * Fills one hall-of-fame row from a tournament: the winner, a season and week line, and replay and
 * highlights buttons. The initialize and refresh hooks both rebind the same way. The replay button
 * shows only while a replay URL exists and its expiry lies in the future, compared in UTC. The
 * stored URLs are opened in the browser by the two button handlers.
 */
using UnityEngine;
using UnityEngine.UI;


using System;

public class GUITournamentHallOfFameListItem : GUIGroupListItemController<Tournaments.Tournament>
{
	/// <summary>
	/// Season and week numbers are wrapped in rich-text colour tags that the Text component
	/// renders.
	/// </summary>
	const string TOURNAMENT_INFOTEXT = "Season <color=\"#D91E18FF\">{0}</color> - Week <color=\"#D91E18FF\">{1}</color>";

	#region Inspector values
	[SerializeField]
	private Text winner;

	[SerializeField]
	private Text tournamentInfo;

	[SerializeField]
	private GameObject watchReplayButton;

	[SerializeField]
	private GameObject watchHighlightsButton;
	#endregion

	#region Properties
	private string replayUrl;

	private string highlightsUrl;
	#endregion

	#region Public methods
	protected override void OnInitializeItem(Tournaments.Tournament item)
	{
		BindData(item);
	}
	protected override void OnRefreshItem(Tournaments.Tournament item)
	{
		BindData(item);
	}
	#endregion

	#region Private methods
	private void BindData(Tournaments.Tournament item)
	{
		winner.text = item.Winner;
		tournamentInfo.text = string.Format(TOURNAMENT_INFOTEXT, item.Season, item.SeasonPart);

		if (!string.IsNullOrEmpty(item.ReplayUrl) && item.ReplayExpires > DateTime.UtcNow)
		{
			replayUrl = item.ReplayUrl;
			watchReplayButton.SetActive(true);
		} else
        {
			watchReplayButton.SetActive(false);
        }

		if (!string.IsNullOrEmpty(item.HighlightsUrl))
		{
			highlightsUrl = item.HighlightsUrl;
			watchHighlightsButton.SetActive(true);
        } else
        {
			watchHighlightsButton.SetActive(false);
        }
	}
	#endregion
	public void WatchReplay()
    {
		Application.OpenURL(this.replayUrl);
    }

	public void WatchHighlights()
    {
		Application.OpenURL(this.highlightsUrl);
    }
}
