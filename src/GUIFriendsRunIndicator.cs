/*
 * Shows how far the local player is from the longest run of the friend at passedFriendIndex in
 * FriendFlagsManager.SortedFriends. Once no friends remain, it shows the distance to the player's
 * own record instead. Each time a friend is overtaken, the index advances and the Animation plays.
 * ResetPassedFriends starts again from the first friend.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIFriendsRunIndicator : MonoBehaviour
{

	public Text
		friendNameText;

	public Text
		distanceText;

	private Animation
		animator;

	private int
		passedFriendIndex;

	// to proper optimize logic in FixedUpdate, there is max pass number which determines how often we want check for passed friend
	private int
		currentPass;

	private int
		maxPasses = 10;

	void Start ()
	{
		animator = GetComponent<Animation> ();
	}

	void FixedUpdate ()
	{
		// With maxPasses at 10, currentPass counts from 0 up to 10 and returns on each of those
		// steps, so the check below runs on every eleventh FixedUpdate.
		if (maxPasses > currentPass) {
			currentPass++;
			return;
		} else {
			currentPass = 0;
		}

		if (GameManager.MyPlayer != null) {

			if (FriendFlagsManager.SortedFriends.Count > 0 && passedFriendIndex < FriendFlagsManager.SortedFriends.Count) {
			
				// At most one friend is passed per check, so overtaking several friends at once
				// takes several checks.
				if (FriendFlagsManager.SortedFriends [passedFriendIndex].LongestRunDistance > GameManager.MyPlayer.transform.position.x) {
					friendNameText.text = FriendFlagsManager.SortedFriends [passedFriendIndex].GetFriendName ();
					distanceText.text = string.Format ("{0}m", (FriendFlagsManager.SortedFriends [passedFriendIndex].LongestRunDistance - GameManager.MyPlayer.transform.position.x).ToString ("0.0"));
				} else {
					passedFriendIndex++;
					animator.Play ();
				}
			} else {
				if (GameManager.MyPlayer.transform.position.x < LoggedUser.Current.UserData.LongestRunDistance) {
					friendNameText.text = "Your personal record";
					distanceText.text = string.Format ("{0}m", (LoggedUser.Current.UserData.LongestRunDistance - GameManager.MyPlayer.transform.position.x).ToString ("0.0"));
				} else {
					friendNameText.text = "This is your longest run so far!";
					distanceText.text = string.Empty;
				}
			}
		}
	}

	public void ResetPassedFriends ()
	{
		passedFriendIndex = 0;
	}

}
