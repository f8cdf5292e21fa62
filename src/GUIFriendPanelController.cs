/*
 * Shows one friend's computed rank and name, keeps the bound UserFriend, and reports selection
 * through an optional child Toggle.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIFriendPanelController : MonoBehaviour
{

	private Toggle
		selectToggle;

	public Text
		rank;

	public Text
		name;

	/// <summary>
	/// Returns false when Awake found no child Toggle.
	/// </summary>
	public bool IsSelected { get { return selectToggle != null ? selectToggle.isOn : false;} }

	public UserFriends.UserFriend UserFriend { get; private set; }

	private void Awake ()
	{
		selectToggle = GetComponentInChildren<Toggle> ();
	}

	public void SetValues (UserFriends.UserFriend friend)
	{
		UserFriend = friend;
		rank.text = GUIRankController.CalculateRank (friend.Rank).ToString ();
		name.text = friend.GetFriendName ();
	}

}
