/*
 * Caches tournament season data for the signed-in user. When given a newer timestamp,
 * LoadTournaments asks the service for the data. On success it rebuilds the past tournaments, the
 * next tournament and its registered users from the JSON, then saves the user and raises the
 * tournaments update event. Past and next tournaments share the Tournament class, and each fills
 * only the fields its JSON carries.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Tournaments
{
	public enum TournamentStatus
	{
		Unknown = -1,
		NotStarted = 0,
		InvitationOpen = 1,
		InvitationClose = 2,
		Finished = 3,
		Canceled = 4,
	}

	/// <summary>
	/// Set while a request is in flight, so overlapping calls are ignored; it is cleared on any
	/// reply, success or error.
	/// </summary>
	private bool isLoading;

	public Tournaments()
	{
		PastTournaments = new List<Tournament>();
		NextTournamentUsers = new List<StringKeyValuePair>();
		LastTournamentUpdate = System.DateTime.MinValue;
		isLoading = false;
	}

	public List<Tournament> PastTournaments { get; set; }

	public Tournament NextTournament { get; set; }

	public List<StringKeyValuePair> NextTournamentUsers { get; set; }

	public System.DateTime LastTournamentUpdate { get; set; }

	public void LoadTournaments(System.DateTime lastTournamentUpdate)
	{
		if (!isLoading && LastTournamentUpdate < lastTournamentUpdate)
		{
			isLoading = true;
			AzureServiceManager.GetTournamentSeasonData(new AzureServiceCallback(result => {

				if (!result.HasError)
				{
					// All three collections are reset before refilling, so a section missing from
					// the response ends up empty rather than stale. The timestamp advances only
					// here, so a failed request can be retried with the same value.
					LastTournamentUpdate = lastTournamentUpdate;
					PastTournaments.Clear();
					NextTournament = null;
					NextTournamentUsers.Clear();
					// A date that fails to parse becomes DateTime.MinValue.
					System.DateTime validTournamentTime;
					System.DateTime tournamentTime;
					System.DateTime inviteOpenTime;
					System.DateTime inviteCloseTime;
				
					for (int i = 0; i < result.Result["previousTournaments"].list.Count; i++)
					{
						JSONObject tournamentJson = result.Result["previousTournaments"].list[i];

						System.DateTime.TryParse(tournamentJson["tournamenttime"].str, out tournamentTime);
						System.DateTime.TryParse(tournamentJson["replayexpires"].str, out validTournamentTime);

						// Status is cast without a range check, so an unexpected number is kept as
						// an unnamed TournamentStatus value.
						PastTournaments.Add(new Tournament
						{
							Id = tournamentJson["id"].str,
							Status = (TournamentStatus)(int)tournamentJson["status"].n,
							Season = (int)tournamentJson["season"].n,
							SeasonPart = (int)tournamentJson["seasonpart"].n,
							Winner = tournamentJson["winner"].str,
							Time = tournamentTime.ToUniversalTime(),
							ReplayUrl = tournamentJson["replay"].str,
							ReplayExpires = validTournamentTime.ToUniversalTime(),
							HighlightsUrl = tournamentJson["highlights"].str,
						});
					}

					JSONObject nextTournamentJson = result.Result["nextTournament"];
					// A next tournament exists only when the object has an id; otherwise
					// NextTournament stays null from the reset above.
					if (nextTournamentJson.HasField("id"))
					{
						System.DateTime.TryParse(nextTournamentJson["tournamenttime"].str, out tournamentTime);
						System.DateTime.TryParse(nextTournamentJson["invitationopens"].str, out inviteOpenTime);
						System.DateTime.TryParse(nextTournamentJson["invitationcloses"].str, out inviteCloseTime);

						NextTournament = new Tournament
						{
							Id = nextTournamentJson["id"].str,
							Status = (TournamentStatus)(int)nextTournamentJson["status"].n,
							Season = (int)nextTournamentJson["season"].n,
							SeasonPart = (int)nextTournamentJson["seasonpart"].n,
							Time = tournamentTime.ToUniversalTime(),
							InvitationOpenTime = inviteOpenTime.ToUniversalTime(),
							InvitationCloseTime = inviteCloseTime.ToUniversalTime(),
							MaxInvites = (int)nextTournamentJson["maxinvites"].n,
							StreamUrl = nextTournamentJson["stream"].str,
						};
					}

					JSONObject nextTournamentUsersJson = result.Result["nextTournamentUsers"];
					for (int i = 0; i < nextTournamentUsersJson.list.Count; i++)
					{
						JSONObject userJson = nextTournamentUsersJson.list[i];
						// Each registered user is stored as an id and nickname pair.
						NextTournamentUsers.Add(new StringKeyValuePair(userJson["id"].str, userJson["nick"].str));
					}

					LoggedUser.Current.SaveUser();
					LoggedUser.Current.onTournamentsUpdate.Invoke();
				}
				isLoading = false;

			}));
		}
	}

	/// <summary>
	/// Past entries fill Winner and the replay and highlights fields, while the next tournament
	/// fills the invitation times, MaxInvites and StreamUrl. Fields a load does not fill keep their
	/// defaults.
	/// </summary>
	[System.Serializable]
	public class Tournament
	{
		public string Id { get; set; }
		public TournamentStatus Status { get; set; }
		public System.DateTime Time { get; set; }
		public System.DateTime InvitationOpenTime { get; set; }
		public System.DateTime InvitationCloseTime { get; set; }
		public int Season { get; set; }
		public int SeasonPart { get; set; }
		public int MaxInvites { get; set; }
		public string Winner { get; set; }
		public string ReplayUrl { get; set; }
		public System.DateTime ReplayExpires { get; set; }
		public string StreamUrl { get; set; }
		public string HighlightsUrl { get; set; }

	}
}
