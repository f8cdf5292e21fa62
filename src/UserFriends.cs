/*
 * Holds the signed-in user's friend list. GetUserFriends fetches the list from the service with
 * the login token, rebuilds a dictionary keyed by friend id, then calls RefreshFriends.
 * RefreshFriends asks Photon for online status when the client is in a lobby and not playing.
 * UpdateFriendsRutine repeats that refresh every 60 seconds for as long as the caller keeps it
 * running, and the sorted views filter and order the cached friends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using ExitGames.Client.Photon;
using System.Collections;
using System;

public class UserFriends
{
	private string loginToken;
	private Dictionary<string, UserFriend> friends;

	public UserFriends(string loginToken)
	{
		this.loginToken = loginToken;
		friends = new Dictionary<string, UserFriend>();
	}

	public int OnlineCount { get; set; }
	public bool FriendsListLoaded { get; set; }
	public bool FriendsStatusLoaded { get; set; }
	public bool HasFriends { get; set; }

	public UserFriend this[string id]
	{
		get
		{
			// Throws KeyNotFoundException for an id that is not a friend, so check IsUserFriend
			// first.
			return friends[id];
		}
	}

	public void GetUserFriends()
	{
		GetUserFriends(null);
	}

	public void GetUserFriends(UnityAction callback)
	{

		AzureServiceManager.GetUserFriends(loginToken, new AzureServiceCallback(result => 
		{
			if(!result.HasError)
			{
				// A fresh list means Photon status must be fetched again, so FriendsStatusLoaded
				// goes back to false.
				friends.Clear();
				HasFriends = result.Result.list.Count > 0;
				FriendsListLoaded = true;
				FriendsStatusLoaded = false;

				for(int i = 0; i < result.Result.list.Count; i++)
				{
					DateTime longestSeasonRunDate;
					DateTime.TryParse(result.Result.list[i]["longestseasonrundate"].str, out longestSeasonRunDate);
					// Add throws if the response repeats an id.
					friends.Add(result.Result.list[i]["id"].str, new UserFriend
					{
						ID = result.Result.list[i]["id"].str,
						FirstName = result.Result.list[i]["firstname"].str,
						LastName = result.Result.list[i]["lastname"].str,
						NickName = result.Result.list[i]["nick"].str,
						Rank = (int)result.Result.list[i]["rank"].n,
						WorldRank = (int)result.Result.list[i]["worldrank"].n,
						LongestRunDistance = result.Result.list[i]["longestseasonrundistance"].n,
						LongestRunDate = longestSeasonRunDate.ToUniversalTime(),
						IsActiveInSeason = result.Result.list[i]["activeinseason"].n == 1,
						IsOnline = result.Result.list[i]["isonline"].n == 1,
					});
				}

				//notifycation
				if(HasFriends)
				{
					LoggedUser.Current.onFriendsUpdate.Invoke();
				}
				
				RefreshFriends();
			}

			// The callback runs after errors too, so it does not by itself signal success.
			if(callback != null)
				callback();
		}));
	}

	public bool IsUserFriend(string userId)
	{
		return friends.ContainsKey(userId);
	}

	public string[] GetUserFriendsIds()
	{
		if(friends.Count > 0)
		{
			var friendsArray = new string[friends.Count];
			friends.Keys.CopyTo(friendsArray, 0);
			return friendsArray;
		}
		else
		{
			return new string[] {};
		}
	}
		
	public List<UserFriend> GetSortedFriendsByWorldRank()
	{
		// Only friends active in the season are included, lowest WorldRank first.
		return friends.Values.Where(user => user.IsActiveInSeason).OrderBy(user => user.WorldRank).ToList();
	}

	public List<UserFriend> GetSortedFriendsByDistance()
	{
		// Only active friends with a positive distance are included, longest first, so a friend
		// with distance 0 is left out.
		return friends.Values.Where(user => user.IsActiveInSeason && user.LongestRunDistance > 0).OrderByDescending(user => user.LongestRunDistance).ToList();
	}

	public void RefreshFriends()
	{
		if(NetworkManager.IsConnected && FriendsListLoaded && HasFriends && GameManager.GameState != GameManager.PlayerGameState.GameInProggress && PhotonNetwork.insideLobby)
		{
			// Photon is queried when status was never loaded or its friend list is older than 5000
			// milliseconds.
			if(!FriendsStatusLoaded || PhotonNetwork.FriendsListAge > 5000)
			{
				PhotonNetwork.FindFriends(GetUserFriendsIds());
			}
		}
		else if (FriendsListLoaded && !HasFriends)
		{
			FriendsStatusLoaded = true;
			LoggedUser.Current.onFriendsUpdate.Invoke();
		}
	}

	public IEnumerator UpdateFriendsRutine()
	{
		while(true)
		{
			RefreshFriends();
			yield return new WaitForSeconds(60);
		}
	}

	//Nested classes -------------------------------------------------------------------------

	public class UserFriend
	{
		public string ID { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string NickName { get; set; }
		public int Rank { get; set; }
		public int WorldRank { get; set; }
		public float LongestRunDistance { get; set; }
		public DateTime LongestRunDate { get; set; }
		public bool IsActiveInSeason { get; set; }
		public bool IsOnline { get; set; }

		public string GetFriendName()
		{
			// Falls back to the first and last name when there is no nickname; for example, an
			// empty NickName with Ann and Lee gives "Ann Lee".
			return string.IsNullOrEmpty(NickName) ? string.Format("{0} {1}", FirstName, LastName) : NickName;
		}
	}

}
