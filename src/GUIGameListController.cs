using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Photon;

public class GUIGameListController : PunBehaviour
{

	[SerializeField]
	private Text
		infoText;

	public GUIGameListGroupController
		friendGameListGroup;

	public GUIGameListGroupController
		otherGameListGroup;

	// this class is used for better code readability, it holds data about particular game in game list
	public struct GameInfo
	{
		public string GameId { get; set; }

		public string Name { get; set; }

		public int Rank { get; set; }

		public bool IsFriendsGame { get; set; }

		public GameManager.PrivateGameVisibility PrivateGameVisibility { get; set; }
	}

	// Updates list of all available games, which are not started yet
	public override void OnReceivedRoomListUpdate ()
	{
		RoomInfo[] rooms = PhotonNetwork.GetRoomList ();

		// store data for all games in a list
		List<GameInfo> friendGames = new List<GameInfo> (rooms.Length);
		List<GameInfo> otherGames = new List<GameInfo> (rooms.Length);

		for (int i = 0; i < rooms.Length; i++) {
			// some weird logic for sorting friends games and display only joinable games

			RoomInfo info = rooms [i];
			Debug.Log (info.ToStringFull ());
			// use only visible games, with all needed custom properties
			if (!info.removedFromList &&
			    info.customProperties.ContainsKey ("c") &&
			    info.customProperties.ContainsKey ("v") &&
			    info.customProperties.ContainsKey ("n") &&
			    info.customProperties.ContainsKey ("r")) {
				// "v" is cast through byte because the stored property is boxed as a byte, so a
				// direct enum unbox would throw.
				GameManager.PrivateGameVisibility visibility = (GameManager.PrivateGameVisibility)(byte)info.customProperties ["v"];
				// whitelist is used in case of CUSTOM FRIENDS game visibility
				string[] creatorFriendsWhitelist = null;
				// is created by one of our friends
				bool creatorFriend = LoggedUser.Current.Friends.IsUserFriend ((string)info.customProperties ["c"]);
				// can we join this game
				bool allowedToJoin = false;

				// can everybody join this game
				if (visibility == GameManager.PrivateGameVisibility.All) {
					// we can join :)
					allowedToJoin = true;
					// can only friends join this game (and we are one of these friends)
				} else if (visibility == GameManager.PrivateGameVisibility.FriendsOnly && creatorFriend) {
					// we can join :)	
					allowedToJoin = true;
					// is custom game visibility (and we are on the frieds whitelist)
				} else if (visibility == GameManager.PrivateGameVisibility.Custom && creatorFriend && info.customProperties.ContainsKey ("f")) {
					string friendList = (string)info.customProperties ["f"];
					// custom game visibility stores all friends data as: playerId1|playerId2|playerId3|
					creatorFriendsWhitelist = friendList.Split ('|');

					// check if one of the friends in whitelist is ours
					for (int j = 0; j < creatorFriendsWhitelist.Length; j++) {
						if (creatorFriendsWhitelist [j] == LoggedUser.Current.UserData.PlayerId) {
							// we can join :)
							allowedToJoin = true;
						}
					}
				}

				if (allowedToJoin) {
					// store desired data as game info (for better readability)
					GameInfo currentGame = new GameInfo {
						GameId = info.name,
						IsFriendsGame = creatorFriend,
						Name = (string)info.customProperties ["n"],
						Rank = (int)info.customProperties ["r"],
						PrivateGameVisibility = visibility,
					};
				
					// A joinable game from a friend's room goes in the friends group even when its
					// visibility is Everybody.
					if (currentGame.IsFriendsGame) {
						friendGames.Add (currentGame);
					} else {
						otherGames.Add (currentGame);
					}
				}
			}
		}
		friendGameListGroup.AddGamesToGroup (friendGames.ToArray ());
		friendGameListGroup.gameObject.SetActive (friendGames.Count > 0);

		otherGameListGroup.AddGamesToGroup (otherGames.ToArray ());
		otherGameListGroup.gameObject.SetActive (otherGames.Count > 0);

		// The info text shows only when both groups are empty.
		infoText.gameObject.SetActive (!friendGameListGroup.gameObject.activeSelf && !otherGameListGroup.gameObject.activeSelf);
	}

	// Game panel connect action
	public static void Connect (string gameId)
	{
		GameManager.Current.JoinPrivateGame (gameId);
	}

	// Training button action
	public void CreateTrainingGame ()
	{
		GuiGameController.Instance.ShowCreatePrivateGameDialog (true, GameManager.GameMode.Normal);
	}

	// Tournament button action
	public void CreateTournamentGame ()
	{
		GuiGameController.Instance.ShowCreatePrivateGameDialog (true, GameManager.GameMode.Tournament);
	}
}
