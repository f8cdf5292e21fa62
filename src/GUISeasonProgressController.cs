/*
 * Draws the season header and its tournament markers. UpdateProgress writes the season number, the
 * day with an ordinal suffix and the bar fill, then calls UpdateTournamentInfo. That method
 * collects this season's past tournaments and appends the next tournament if it belongs to the
 * same season. It fills up to four markers, giving the next tournament the active colour, and
 * hides markers from the tournament count onward. The private helpers turn a tournament's status,
 * season part and time into subtitle, title, trophy label and bar position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUISeasonProgressController : MonoBehaviour
{
    public Text seasonText;
    public Text seasonDayText;
    public Image seasonProgressImage;
    public GUISeasonProgressBarTournamentInfoController[] tournamentInfo;

    public Color activeTournamentInfo;
    public Color nonActiveTournamentInfo;


    public void UpdateProgress()
    {
        this.seasonText.text = LoggedUser.Current.UserData.Season.ToString();
        // The day number takes its English ordinal suffix: 1st, 2nd, 3rd, 4th, ... 11th, ... 21st.
        int day = LoggedUser.Current.UserData.SeasonDay;
        // The tens digit is tested first, so 13 gives 13 / 10 % 10 = 1 and takes th rather than
        // rd; 112 likewise gives 11 % 10 = 1 and takes th.
        this.seasonDayText.text = day.ToString() + (day / 10 % 10 == 1 ? "th" : day % 10 == 1 ? "st" : day % 10 == 2 ? "nd" : day % 10 == 3 ? "rd" : "th");
        this.seasonProgressImage.fillAmount = LoggedUser.Current.UserData.SeasonProgress;

        this.UpdateTournamentInfo();
    }

    public void UpdateTournamentInfo()
    {
        var filteredTournaments = new List<Tournaments.Tournament>();

        // Walking backwards adds this season's past tournaments in reverse list order, before the
        // next tournament.
        for (int i = LoggedUser.Current.Tournaments.PastTournaments.Count - 1; i >= 0; i--) 
        {
            if (LoggedUser.Current.Tournaments.PastTournaments[i].Season == LoggedUser.Current.UserData.Season) 
            {
                filteredTournaments.Add(LoggedUser.Current.Tournaments.PastTournaments[i]);
            }
        }

        // Stays empty when the next tournament is missing or in another season, so then no marker
        // uses the active colour.
        string nextTournamentId = string.Empty;
        if (LoggedUser.Current.Tournaments.NextTournament != null && LoggedUser.Current.Tournaments.NextTournament.Season == LoggedUser.Current.UserData.Season) 
        {
            filteredTournaments.Add(LoggedUser.Current.Tournaments.NextTournament);
            nextTournamentId = LoggedUser.Current.Tournaments.NextTournament.Id;
        }

        // At most four markers are filled, and each one is activated after SetInfo.
        for (int i = 0; i < filteredTournaments.Count && i < 4; i++) 
        {
            this.tournamentInfo[i].SetInfo(
                GetTournamentPosition(filteredTournaments[i]), 
                filteredTournaments[i].Id == nextTournamentId ? this.activeTournamentInfo : this.nonActiveTournamentInfo, 
                GetTournamentThrophyText(filteredTournaments[i]), 
                GetTournamentTitle(filteredTournaments[i]), 
                GetTournamentSubtitle(filteredTournaments[i])
            );

            this.tournamentInfo[i].gameObject.SetActive(true);
        }

        // Markers with no tournament are hidden.
        for (int i = filteredTournaments.Count; i < tournamentInfo.Length; i++) 
        {
            this.tournamentInfo[i].gameObject.SetActive(false);   
        }
    }
		
	private string GetTournamentSubtitle(Tournaments.Tournament tournament) 
    {
		switch (tournament.Status) 
        {
			case Tournaments.TournamentStatus.NotStarted:
			case Tournaments.TournamentStatus.InvitationOpen:
			case Tournaments.TournamentStatus.InvitationClose:
				// Tournaments not yet played show their start converted from UTC to CET, formatted
				// as the bold weekday name, then hour:minute and "CET"; the quoted tags are
				// literal rich text.
				return TimeZoneConverter.FromUTCToTimezone(tournament.Time, "CET").ToString("'<b>'dddd'</b>' HH:mm CET");
			
            case Tournaments.TournamentStatus.Finished:
				// Finished tournaments show the winner as the subtitle, under the "Winner" title.
				return tournament.Winner;

			case Tournaments.TournamentStatus.Unknown:
			case Tournaments.TournamentStatus.Canceled:
			default:
				return "-";
		}
	}
		
	private string GetTournamentTitle(Tournaments.Tournament tournament)
    {
		switch (tournament.Status) 
        {
			case Tournaments.TournamentStatus.NotStarted:
			case Tournaments.TournamentStatus.InvitationOpen:
			case Tournaments.TournamentStatus.InvitationClose:
				return "Tournament";
			
            case Tournaments.TournamentStatus.Canceled:
				return"Canceled";
			
            case Tournaments.TournamentStatus.Finished:
				return "Winner";
			
            case Tournaments.TournamentStatus.Unknown:
			default:
				return "-";
		}
	}
		
	private string GetTournamentThrophyText(Tournaments.Tournament tournament) 
    {
		// Season parts 1 to 4 become Roman numerals; any other value is shown as its plain number.
		switch (tournament.SeasonPart) 
        {
			case 1:
				return "I.";
			case 2:
				return "II.";
			case 3:
				return "III.";
			case 4:
				return "IV.";
			default:
				return tournament.SeasonPart.ToString();
		}
	}
		
	/// <summary>
	/// Offset from the start of the tournament's month, divided by a fixed 28 days. Day 15 at 00:00
	/// gives 14/28 = 0.5. Dates after day 28 are kept at the end of the bar, 1.
	/// </summary>
	private float GetTournamentPosition(Tournaments.Tournament tournament) 
    {
		return Mathf.Min((float)((tournament.Time - new DateTime(tournament.Time.Year, tournament.Time.Month, 1)).TotalMinutes / TimeSpan.FromDays(28).TotalMinutes), 1f);
	}
		
}
