/*
 * Shows a badge with the number of tournament invites still waiting for an answer, and hides the
 * whole object when there are none.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using static Notifications;

public class GUITournamentInviteCounterController : MonoBehaviour
{
	#region Properties
	[SerializeField]
	private Text counter;
	#endregion

	#region Public methods
	public void UpdateInviteCounter()
	{
		// Only invites still waiting for an answer are counted.
		int pendingInvites = LoggedUser.Current.Notifications.GetNotificationByType(NotificationType.TournamentIvite).Count(n => ((TournamentInviteNotification)n).InviteStatus == TournamentInviteNotification.Status.Invited);
		if (pendingInvites > 0)
		{
			counter.text = pendingInvites.ToString();
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	#endregion
}
