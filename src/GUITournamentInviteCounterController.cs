using UnityEngine;
using UnityEngine.UI;

using static Notifications;

/// <summary>
/// Badge showing the number of pending tournament invites; hides itself when there are none.
/// </summary>
public class GUITournamentInviteCounterController : MonoBehaviour
{
	#region Properties
	[SerializeField]
	private Text counter;
	#endregion

	#region Public methods
	public void UpdateInviteCounter()
	{
		// The count includes invites in every state, not only unanswered ones.
		int notifications = LoggedUser.Current.Notifications.GetNotificationByType(NotificationType.TournamentIvite).Count;
		if (notifications > 0)
		{
			counter.text = notifications.ToString();
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	#endregion
}
