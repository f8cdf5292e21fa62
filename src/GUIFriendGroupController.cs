/*
 * Keeps a growing pool of friend panels cloned from a template panel. AddFriendsToGroup creates
 * only the clones that are missing, binds and shows one per friend, and hides surplus panels
 * instead of destroying them.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIFriendGroupController : MonoBehaviour
{

	public
		GUIFriendPanelController friendPanelObject;

	private
		List<GUIFriendPanelController> friendsPanels = new List<GUIFriendPanelController> ();

	public void AddFriendsToGroup (UserFriends.UserFriend[] friends)
	{
		if (friendsPanels.Count < friends.Length) {
			for (int i = friendsPanels.Count; i < friends.Length; i++) {
				GUIFriendPanelController panel = Instantiate<GUIFriendPanelController> (friendPanelObject);
				// Clones go under the template's own parent. Passing false keeps their local
				// layout values rather than their world position.
				panel.transform.SetParent (friendPanelObject.transform.parent, false);
				friendsPanels.Add (panel);
			}
		}

		for (int i = 0; i < friends.Length; i++) {
			friendsPanels [i].SetValues (friends [i]);
			friendsPanels [i].gameObject.SetActive (true);
		}

		for (int i = friends.Length; i < friendsPanels.Count; i++) {
			friendsPanels [i].gameObject.SetActive (false);
		}
	}

}
