/*
 * Refreshes the friends dialog. UpdateNotificationList shows pending friend requests, and
 * UpdatedFriendList sorts friends into playing, online and offline groups. Until the friend list
 * loads, only a loading message shows. After that, Photon friend status is used when it is loaded;
 * otherwise each friend's own IsOnline flag decides.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUIFriendDialogController : MonoBehaviour
{

	[SerializeField] private GUINotificationListController
		friendRequestController;

	public GUIFriendGroupController
		playingGroup;

	public GUIFriendGroupController
		onlineGroup;

	public GUIFriendGroupController
		offlineGroup;

	public Text informationText;

	public void UpdateNotificationList ()
	{
		if (friendRequestController != null) {
			// The request list is hidden entirely when there are no FriendRequest notifications.
			List<Notifications.Notification> friendRequests = LoggedUser.Current.UserData.Notifications.GetNotificationByType (Notifications.NotificationType.FriendRequest);
			friendRequestController.InitializeList (friendRequests);
			friendRequestController.gameObject.SetActive (friendRequests.Count > 0);
		}
	}

	public void UpdatedFriendList ()
	{
		// This early return guarantees that the grouping code below only runs once
		// FriendsListLoaded is true.
		if (!LoggedUser.Current.Friends.FriendsListLoaded) {
			informationText.gameObject.SetActive (true);
			playingGroup.gameObject.SetActive (false);
			onlineGroup.gameObject.SetActive (false);
			offlineGroup.gameObject.SetActive (false);
			informationText.text = "Loading friends...";
			return;
		}

		if (LoggedUser.Current.Friends.HasFriends) {
			informationText.gameObject.SetActive (false);

			List<UserFriends.UserFriend> playingFriends = new List<UserFriends.UserFriend> ();
			List<UserFriends.UserFriend> onlineFriends = new List<UserFriends.UserFriend> ();
			List<UserFriends.UserFriend> offlineFriends = new List<UserFriends.UserFriend> ();

			if (LoggedUser.Current.Friends.FriendsStatusLoaded) {
				// Each Photon friend entry is looked up by Name in the logged user's friends. An
				// online friend who is also in a room counts as playing.
				for (int i = 0; i < PhotonNetwork.Friends.Count; i++) {
					UserFriends.UserFriend friend = LoggedUser.Current.Friends [PhotonNetwork.Friends [i].Name];
					if (PhotonNetwork.Friends [i].IsOnline) {
						if (PhotonNetwork.Friends [i].IsInRoom) {
							playingFriends.Add (friend);
						} else {
							onlineFriends.Add (friend);
						}
					} else {
						offlineFriends.Add (friend);
					}
				}
			} else {
				// Without Photon status there is no in-room information, so the playing group
				// stays empty and friends are split only into online and offline.
				string[] ids = LoggedUser.Current.Friends.GetUserFriendsIds ();
				for (int i = 0; i < ids.Length; i++) {
					UserFriends.UserFriend friend = LoggedUser.Current.Friends [ids [i]];
					if (friend.IsOnline) {
						onlineFriends.Add (friend);
					} else {
						offlineFriends.Add (friend);
					}
				}
			}

			// Each group gets its list even when the list is empty, so that its earlier panels are
			// deactivated. The group object itself is then hidden if it has no friends.
			playingGroup.AddFriendsToGroup (playingFriends.ToArray ());
			playingGroup.gameObject.SetActive (playingFriends.Count > 0);

			onlineGroup.AddFriendsToGroup (onlineFriends.ToArray ());
			onlineGroup.gameObject.SetActive (onlineFriends.Count > 0);

			offlineGroup.AddFriendsToGroup (offlineFriends.ToArray ());
			offlineGroup.gameObject.SetActive (offlineFriends.Count > 0);
		} else {
			informationText.gameObject.SetActive (true);
			informationText.text = "You don't have any friends playing GetMeBro yet. No worries, right time to tell somebody!";
		}
	}

}
