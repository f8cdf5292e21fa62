using UnityEngine;
using UnityEngine.UI;

public class GUIFriendRequestNotificationController : GUIGroupListItemController<Notifications.Notification>
{
	[SerializeField]
	private Text
		messageText;

	[SerializeField]
	private GameObject
		actionContainer;

	[SerializeField]
	private GameObject
		processingContainer;

	// We hold reference to item in a list which should represent this notification item
	// It is used for marking processing state on this object
	private Notifications.Notification notificationItem;

	// User presses ADD NEW FRIEND button
	public void AcceptFriendRequest ()
	{
		// Processing is set on the shared notification item, so a list rebuilt while the request
		// is in flight shows the spinner instead of the buttons.
		notificationItem.Processing = true;
		// this is being locally managed, when call back is executed, this function will no longer work on us, and we could safely delete this notification
		SetActionControls (false);

		// send request to mark this as processed and delete it
		AzureServiceManager.AcceptFriendRequest (notificationItem.Id, delegate(AzureServiceResult notifResult) {
			if (!notifResult.HasError) {
				// The item is hidden only after the server call and the user data sync both
				// succeed; any error brings the buttons back for a retry.
				LoggedUser.Current.SyncUserData (delegate(AzureServiceResult syncResult) {
					if (!syncResult.HasError) {
						// We need to reload friends, in case any new friends was added from this notification
						LoggedUser.Current.Friends.GetUserFriends ();
						gameObject.SetActive (false);
					} else {
						notificationItem.Processing = false;
						SetActionControls (true);
					}
				});
			} else {
				notificationItem.Processing = false;
				SetActionControls (true);
			}

		});
	}

	// User presses DISMISS button
	public void DeclineFriendRequest ()
	{
		// this is being locally managed, when call back is executed, this function will no longer work on us, and we could safely delete this notification

		notificationItem.Processing = true;

		SetActionControls (false);

		AzureServiceManager.DismissNotification (notificationItem.Id, delegate(AzureServiceResult result) {
			if (!result.HasError) {
				LoggedUser.Current.SyncUserData (delegate(AzureServiceResult syncResult) {
					if (!syncResult.HasError) {
						gameObject.SetActive (false);
					} else {
						notificationItem.Processing = false;
						SetActionControls (true);
					}
				});
			} else {
				notificationItem.Processing = false;
				SetActionControls (true);
			}

		});
	}

	private void SetActionControls (bool show)
	{
		actionContainer.SetActive (show);
		processingContainer.SetActive (!show);
	}

	protected override void OnInitializeItem (Notifications.Notification item)
	{
		// The controls reflect the stored Processing flag, so an item still in flight keeps
		// showing processing after a rebind.
		SetActionControls (!item.Processing);
		
		// store item on script level, so we can refer its value later
		notificationItem = item;

		// display who sent this friend request in message body
		messageText.text = string.Format ("User <color=#D91E18FF>{0}</color> would like to become your friend!", item.Message);
	}

	protected override void OnRefreshItem (Notifications.Notification item)
	{
	}

}
