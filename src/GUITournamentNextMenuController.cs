/*
 * Drives the next-tournament screen from the logged-in user's data. Depending on the tournament
 * status it shows an information message, the invited-player lists, or the user's own invite with
 * accept and decline buttons. Initialize first hides every section and then enables only those the
 * status calls for, so it can be rerun after accepting or declining to redraw. Invites are found
 * by scanning tournament-invite notifications for the tournament id. Players are split into a top
 * list of MaxInvites slots, padded with placeholders, and an overflow list holding the rest.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class GUITournamentNextMenuController : MonoBehaviour
{
	#region Inspector variables
	[SerializeField]
	private GUITournamentInvitedUserList invitedTopList;
	[SerializeField]
	private GUITournamentInvitedUserList invitedBottomList;
	[SerializeField]
	private GameObject inviteListContainer;
	[SerializeField]
	private Text informationText;

	[SerializeField]
	private Text inviteInformationText;

	[SerializeField]
	private GameObject acceptInviteButton;
	[SerializeField]
	private GameObject declineInviteButton;
	[SerializeField]
	private GameObject inviteContainer;
	#endregion

	#region Public methods
	public void Initialize()
	{
		Tournaments.Tournament tournament = LoggedUser.Current.Tournaments.NextTournament;

		if (tournament == null)
		{
			inviteContainer.SetActive(false);
			inviteListContainer.SetActive(false);

			informationText.text = "Next tournament date has not been set yet. Come back later.";
			informationText.gameObject.SetActive(true);
		} else
		{
			// Every section starts hidden so a repeat call does not leave panels from an earlier
			// status visible.
			inviteContainer.SetActive(false);
			inviteListContainer.SetActive(false);

			informationText.gameObject.SetActive(false);
			inviteInformationText.gameObject.SetActive(false);
			acceptInviteButton.SetActive(false);
			declineInviteButton.SetActive(false);

			switch (tournament.Status)
			{
				case Tournaments.TournamentStatus.NotStarted:
					// The format wraps the weekday name in bold tags before the hour and minute.
					informationText.text = string.Format("Invites will be send out on {0}. Come back to check out who will play.", TimeZoneConverter.FromUTCToTimezone(tournament.InvitationOpenTime, "CET").ToString("'<b>'dddd'</b>' HH:mm CET"));
					informationText.gameObject.SetActive(true);
					break;

				case Tournaments.TournamentStatus.InvitationOpen:
					// Only while invitations are open is the user's own invite checked, so accept
					// and decline can appear only in this state.
					LoadInvitedList();
					CheckInvite(tournament.Id);
					inviteListContainer.SetActive(true);
					break;

				case Tournaments.TournamentStatus.InvitationClose:
					LoadInvitedList();
					inviteListContainer.SetActive(true);
					break;

				case Tournaments.TournamentStatus.Finished:
					informationText.text = string.Format("Tournament has finished. We are processing results...");
					informationText.gameObject.SetActive(true);
					break;

				case Tournaments.TournamentStatus.Canceled:
					informationText.text = string.Format("Tournament has been canceled. Sorry :'(");
					informationText.gameObject.SetActive(true);
					break;

				case Tournaments.TournamentStatus.Unknown:
					informationText.text = "Tournament is currently in unknown status.";
					informationText.gameObject.SetActive(true);
					break;

				default:
					informationText.text = "Tournament is currently in unknown status.";
					informationText.gameObject.SetActive(true);
					break;

			}

		}
    }

	/// <summary>
	/// Shows the user's invite state for the given tournament; when no notification matches, the
	/// invite area keeps the hidden state set by Initialize.
	/// </summary>
	private void CheckInvite(string tournamentId)
	{
		Notifications.TournamentInviteNotification inviteNotification = null;
		List<Notifications.Notification> notifications = LoggedUser.Current.Notifications.GetNotificationByType(Notifications.NotificationType.TournamentIvite);
		for (int i = 0; i < notifications.Count; i++)
		{
			// An as-cast that yields null makes this access throw; if several notifications match,
			// the last one is kept because the loop does not stop early.
			if ((notifications[i] as Notifications.TournamentInviteNotification).TournamentId == tournamentId)
			{
				inviteNotification = notifications[i] as Notifications.TournamentInviteNotification;
			}
		}

		if (inviteNotification != null)
		{

			// While the invite is processing, only the status text shows and both buttons stay
			// hidden.
			if (inviteNotification.Processing)
			{
				inviteInformationText.text = "Processing your invitation...";
				inviteInformationText.gameObject.SetActive(true);
			}
			else
			{
				switch (inviteNotification.InviteStatus)
				{
					case Notifications.TournamentInviteNotification.Status.Invited:
						inviteInformationText.text = "You have been invited to the tournament. Please accept or decline your invitation.";
						inviteInformationText.gameObject.SetActive(true);

						inviteContainer.SetActive(true);

						acceptInviteButton.SetActive(true);
						declineInviteButton.SetActive(true);
						break;

					// A confirmed invite shows only the decline button, so the user can still
					// withdraw.
					case Notifications.TournamentInviteNotification.Status.Confirmed:
						inviteInformationText.text = "You have confirmed your invite, instructions will be sent to you in few hours time. If you cannot make it to the tournament please decline your invitation, otherwise you will receive ban for next 2 tournaments.";
						inviteInformationText.gameObject.SetActive(true);

						inviteContainer.SetActive(true);
						declineInviteButton.SetActive(true);
						break;

					case Notifications.TournamentInviteNotification.Status.Declined:
						inviteInformationText.text = "Your invitation has been declined.";
						inviteInformationText.gameObject.SetActive(true);
						break;

					case Notifications.TournamentInviteNotification.Status.Closed:
						inviteInformationText.text = "Your invitation is now closed.";
						inviteInformationText.gameObject.SetActive(true);
						break;

					case Notifications.TournamentInviteNotification.Status.Unkown:
						inviteInformationText.text = "Your invitation is in unknown state.";
						inviteInformationText.gameObject.SetActive(true);
						break;

					default:
						inviteInformationText.text = "Your invitation is in unknown state.";
						inviteInformationText.gameObject.SetActive(true);
						break;
				}
			}

			// The container also shows for declined, closed and unknown states, where only the
			// text is visible.
			inviteContainer.SetActive(true);
		}
	}

	/// <summary>
	/// Example: MaxInvites 4 with 6 users gives a top list with places 1 to 4 and a bottom list
	/// with places 5 and 6; with 2 users, places 3 and 4 become TBD placeholders and the bottom
	/// list is empty.
	/// </summary>
	private void LoadInvitedList()
	{
		GUITournamentInvitedUserListItem.InvitedUserListItem[] top = new GUITournamentInvitedUserListItem.InvitedUserListItem[LoggedUser.Current.Tournaments.NextTournament.MaxInvites];
		for (int i = 0; i < top.Length; i++)
		{
			top[i] = new GUITournamentInvitedUserListItem.InvitedUserListItem() { IsEmpty = true, place = i + 1 };
		}

		// Stops at whichever runs out first, users or slots.
		for (int i = 0; i < LoggedUser.Current.Tournaments.NextTournamentUsers.Count && i < top.Length; i++)
		{
			top[i].IsEmpty = false;
			top[i].UserNick = LoggedUser.Current.Tournaments.NextTournamentUsers[i].Value;
		}

		invitedTopList.InitializeList(top);

		// Clamped at zero so fewer users than slots gives an empty overflow array; a negative
		// array size would throw.
		int restCount = LoggedUser.Current.Tournaments.NextTournamentUsers.Count - top.Length;
		if (restCount < 0)
			restCount = 0;

		GUITournamentInvitedUserListItem.InvitedUserListItem[] bot = new GUITournamentInvitedUserListItem.InvitedUserListItem[restCount];

		for (int i = 0; i < bot.Length; i++)
		{
			// Offsetting by top.Length continues both the numbering and the user index where the
			// top list stopped.
			bot[i] = new GUITournamentInvitedUserListItem.InvitedUserListItem() { IsEmpty = false, place = (i + 1) + top.Length, UserNick = LoggedUser.Current.Tournaments.NextTournamentUsers[i + top.Length].Value };
		}
		invitedBottomList.InitializeList(bot);
	}

	/// <summary>
	/// Accepting needs no confirmation; Initialize then redraws the whole screen.
	/// </summary>
	public void AcceptInvite()
	{
		Notifications.TournamentInviteNotification inviteNotification = GetInvite();
		
		if (inviteNotification != null)
		{
			inviteNotification.AcceptInvitation();
			
			Initialize();
		}
	}
	public void DeclineInvite()
	{
		// Declining cannot be undone, so it asks first; only a positive answer looks up and
		// declines the invite, then redraws.
		GuiGameController.ShowInformationDialogQuestion("Decline tournament invite?", "Once your invite is declined you cannot undo this operation. You will not be able to re-accept your invitation. Are you sure you want to decline your invite?",
			(result) => {
				if (result)
				{
					Notifications.TournamentInviteNotification inviteNotification = GetInvite();

					if (inviteNotification != null)
					{
						inviteNotification.DeclineInvitation();

						Initialize();
					}
				}
			});
	}

	/// <summary>
	/// Same lookup as CheckInvite but keyed on the next tournament's id; returns null when nothing
	/// matches and the last match when several do.
	/// </summary>
	private Notifications.TournamentInviteNotification GetInvite()
    {
		Notifications.TournamentInviteNotification inviteNotification = null;
		List<Notifications.Notification> notifications = LoggedUser.Current.Notifications.GetNotificationByType(Notifications.NotificationType.TournamentIvite);
		for (int i = 0; i < notifications.Count; i++)
		{
			if ((notifications[i] as Notifications.TournamentInviteNotification).TournamentId == LoggedUser.Current.Tournaments.NextTournament.Id)
			{
				inviteNotification = notifications[i] as Notifications.TournamentInviteNotification;
			}
		}

		return inviteNotification;
	}

	#endregion
}
