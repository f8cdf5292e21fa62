/*
 * Fills a leaderboard of pooled UI rank panels from two sources. The first is a top-players list
 * fetched through AzureServiceManager.GetLeaderBoard, parsed into User records with a count of
 * users per rank. The second is the logged user's friends, sorted by world rank or by distance,
 * with the logged user's own row merged in. LoadLeaderBoard starts both loads and raises a loading
 * flag for each; each completion callback clears its flag and calls RefreshLeaderBoard, which
 * shows the view whose toggle is on. Every show first hides all panels through CleanLeaderboard,
 * then writes "Loading..." or fills panels from index 0 in list order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUILeaderBoardController : MonoBehaviour
{   
    /// <summary>
    /// Raised when a fetch starts and cleared in its callback; while raised, the matching view
    /// shows "Loading..." instead of rows.
    /// </summary>
    private bool loadingFriends = false;
    private bool loadingTopPlayers = false;

    /// <summary>
    /// Picks both the friends sort and the comparison that decides where the logged user's own row
    /// is inserted among the friends.
    /// </summary>
    [SerializeField]
    private FriendsOrder orderBy = FriendsOrder.ByRank;

    /// <summary>
    /// Caps the friends view at this many rows, the logged user's row included; with 0 no friend or
    /// user row is shown.
    /// </summary>
    [SerializeField]
    private int showMax;

    /// <summary>
    /// When true, friend rows show each person's world rank; when false they show the 1-based row
    /// position.
    /// </summary>
    [SerializeField]
    private bool showWorldRank = false;


    /// <summary>
    /// Top players in server order, at most 50, rebuilt on each successful leaderboard fetch.
    /// </summary>
    private List<User> users = new List<User>();
    /// <summary>
    /// Pool of panel clones shared by both views; the 100 is only the starting capacity.
    /// </summary>
    private List<GUIRankPanelController> rankPanels = new List<GUIRankPanelController>(100);
    /// <summary>
    /// Maps a rank value to how many loaded top players have it, so tied players can be labelled
    /// with a position range.
    /// </summary>
    private Dictionary<int, int> rankCounts = new Dictionary<int, int>();

    /// <summary>
    /// Template that every pooled panel is cloned from; clones go under the same parent.
    /// </summary>
    public GUIRankPanelController rankPanel;
    public GUIRankPanelController userRankPanel;
    public Toggle topPlayersToggle;
    public Toggle friendsToggle;
    public Text statusText;

    /// <summary>
    /// One parsed top-player entry; Rank is the score used both for ordering ties and for the
    /// displayed rank value.
    /// </summary>
    private class User
    {
        public string UserId { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Nick { get; set; }
        public int Rank { get; set; }
    }

    /// <summary>
    /// The top-players tab starts selected, and 100 panels are built up front, which is more than
    /// the 50 top players kept.
    /// </summary>
    void Start()
    {
        if(topPlayersToggle != null)
            topPlayersToggle.isOn = true;

        CreateRankPanels(100);
    }

    /// <summary>
    /// Grows the pool up to count without rebuilding existing panels; a count at or below the pool
    /// size does nothing.
    /// </summary>
    void CreateRankPanels(int count)
    {
        for (int i = rankPanels.Count; i < count; ++i)
        {
            var newRankPanel = Instantiate(rankPanel);
            // SetParent keeps world position by default, which can alter local scale, so the scale
            // is reset to one after reparenting.
            newRankPanel.transform.SetParent(rankPanel.transform.parent);
            newRankPanel.transform.localScale = Vector3.one;
            rankPanels.Add(newRankPanel);
        }
    }

    /// <summary>
    /// Hides every pooled panel and clears its glow so rows from the other view or an earlier fill
    /// do not linger.
    /// </summary>
    private void CleanLeaderboard()
    {
        for(int i = 0; i < rankPanels.Count; ++i)
        {
            rankPanels[i].gameObject.SetActive(false);
            rankPanels[i].ShowGlow(false);
        }
    }

    /// <summary>
    /// Expects users ordered by descending Rank and gives tied players a shared range. For ranks
    /// 900, 800, 800, 700 with counts {900:1, 800:2, 700:1}: 900 starts a group, rank=1,
    /// position=1, label "1"; 800 starts a group, rank=2, position=3, label "2-3" for both 800s;
    /// 700 gives rank=4, position=4, label "4". A Rank not lower than the last group's keeps the
    /// previous label. Panel index i stays inside the pool because users holds at most 50 and Start
    /// builds 100.
    /// </summary>
    private void PopulateTopPlayers()
    {
        int rank = 0;
        int position = 0;
        int lastMaxPosition = int.MaxValue;
        for (int i = 0; i < users.Count; ++i)
        {
            // The logged player's own row is highlighted.
            if (users[i].UserId == LoggedUser.Current.UserData.PlayerId)
                rankPanels[i].ShowGlow(true);

            // A new group begins only when this Rank is strictly lower than the last group's, so
            // equal ranks share one label.
            if (lastMaxPosition > users[i].Rank)
            {
                lastMaxPosition = users[i].Rank;
                rank = position + 1;
                position += rankCounts[lastMaxPosition];
            }

            rankPanels[i].gameObject.SetActive(true);
            rankPanels[i].rank.text = rank == position ? rank.ToString() : string.Format("{0}-{1}", rank, position);
            rankPanels[i].rankValue.text = GUIRankController.CalculateRank(users[i].Rank).ToString();

            // A nickname is preferred; otherwise the row shows "first last".
            var nickname = users[i].Nick;

            if (!string.IsNullOrEmpty(nickname))
            { 
               rankPanels[i].name.text = nickname;
            }
            else
            {
               rankPanels[i].name.text = string.Format("{0} {1}", users[i].Firstname, users[i].Lastname);
            }
        }
    }

    /// <summary>
    /// Merges the logged user into the sorted friends and writes at most showMax rows. By rank, the
    /// user goes before the first friend whose WorldRank is at or above the user's. By distance,
    /// the user goes before the first friend whose distance is at or below the user's, and only
    /// when the user has a distance above 0. After insertion, friend i shifts to slot i+1. Example:
    /// showMax 3, friend world ranks 5, 12, 20, user 10: slot 0 gets 5, slot 1 the user, slot 2
    /// friend 12, and friend 20 is dropped by the index check.
    /// </summary>
    private void PopulateFriends()
    {
       // With no friends, or with friends but none in the sorted list, only a status message is
       // shown.
       if (LoggedUser.Current.Friends.HasFriends)
       {
            List<UserFriends.UserFriend> sortedFriends;
            // Any order other than ByDistance falls back to world-rank order.
            switch (orderBy) 
            {
                case FriendsOrder.ByRank:
                    sortedFriends = LoggedUser.Current.Friends.GetSortedFriendsByWorldRank();
                    break;
                case FriendsOrder.ByDistance:
                    sortedFriends = LoggedUser.Current.Friends.GetSortedFriendsByDistance();
                    break;
                default:
                    sortedFriends = LoggedUser.Current.Friends.GetSortedFriendsByWorldRank();
                    break;
            }
            
           if (sortedFriends.Count > 0)
           {
                // One slot beyond the friend count is needed because the user's row pushes the
                // last friend down by one.
                CreateRankPanels(sortedFriends.Count + 1);

                bool userPanelWasAdded = false;
                
                for (int i = 0; i < sortedFriends.Count && i < showMax; ++i)
                {
                    //
                    //Add Player
                    //
                    if (!userPanelWasAdded)
                    {
                        if ((orderBy == FriendsOrder.ByRank && sortedFriends[i].WorldRank >= LoggedUser.Current.UserData.WorldRank)
                            || (orderBy == FriendsOrder.ByDistance && sortedFriends[i].LongestRunDistance <= LoggedUser.Current.UserData.LongestRunDistance && LoggedUser.Current.UserData.LongestRunDistance > 0))
                        {
                            userPanelWasAdded = true;
                            
                            rankPanels[i].gameObject.SetActive(true);
                            // The user's label is the world rank, or row i+1 when positions are
                            // shown.
                            rankPanels[i].rank.text = showWorldRank ? LoggedUser.Current.UserData.WorldRank.ToString() : (i+1).ToString();
                            rankPanels[i].rankValue.text = GUIRankController.CalculateRank(LoggedUser.Current.UserData.PlayerRank).ToString();
                            rankPanels[i].name.text = LoggedUser.Current.PlayerName;
                            // Distance is printed with no decimals, followed by a rich-text
                            // coloured "m".
                            rankPanels[i].distance.text = string.Format("{0:0}<color=#D91E18FF>m</color>", LoggedUser.Current.UserData.LongestRunDistance);
                            rankPanels[i].ShowGlow(true);
                        }
                    }

                    //
                    // Add Friends
                    //
                    var index = userPanelWasAdded ? i + 1 : i;
                    // Once the user's row is in, a friend near the end can land at showMax and is
                    // skipped, which keeps the row cap.
                    if(index < showMax)
                    { 
                        rankPanels[index].gameObject.SetActive(true);
                        rankPanels[index].rank.text = showWorldRank ? sortedFriends[i].WorldRank.ToString() : (index+1).ToString();
                        rankPanels[index].rankValue.text = GUIRankController.CalculateRank(sortedFriends[i].Rank).ToString();
                        rankPanels[index].name.text = sortedFriends[i].GetFriendName();
                        rankPanels[index].distance.text = string.Format("{0:0}<color=#D91E18FF>m</color>", sortedFriends[i].LongestRunDistance);
                    }
                }

                // If no friend ranked below the user, the user goes after the last friend, but
                // only when there is room under showMax. By distance, a user with 0 distance is
                // not added.
                if (!userPanelWasAdded && sortedFriends.Count < showMax)
                {
                    if (orderBy != FriendsOrder.ByDistance || LoggedUser.Current.UserData.LongestRunDistance > 0)
                    {
                        userPanelWasAdded = true;
                        rankPanels[sortedFriends.Count].gameObject.SetActive(true);
                        rankPanels[sortedFriends.Count].rank.text = showWorldRank ? LoggedUser.Current.UserData.WorldRank.ToString() : (sortedFriends.Count+1).ToString();
                        rankPanels[sortedFriends.Count].rankValue.text = GUIRankController.CalculateRank(LoggedUser.Current.UserData.PlayerRank).ToString();
                        rankPanels[sortedFriends.Count].name.text = LoggedUser.Current.PlayerName;
                        rankPanels[sortedFriends.Count].distance.text = string.Format("{0:0}<color=#D91E18FF>m</color>", LoggedUser.Current.UserData.LongestRunDistance);
                        rankPanels[sortedFriends.Count].ShowGlow(true);
                    }
                }
           }
           else
           {
                statusText.text = "None of your friends have played current map yet.";
           }
       }
       else
       {
           statusText.text = "You don't have any friends playing GetMeBro yet. No worries, right time to tell somebody!";
       }
    }

    /// <summary>
    /// With a fetch still pending, only "Loading..." is shown; otherwise the last parsed users are
    /// written.
    /// </summary>
    private void ShowTopPlayers()
    {
        CleanLeaderboard();

        if (loadingTopPlayers)
        {
            statusText.text = "Loading...";
        }
        else
        {
            statusText.text = string.Empty;
            PopulateTopPlayers();
        }
    }

    private void ShowFriends()
    {
        CleanLeaderboard();

        // Friends also count as loading when there is no friends object yet or its list has not
        // been loaded.
        if (loadingFriends || LoggedUser.Current.Friends == null || !LoggedUser.Current.Friends.FriendsListLoaded)
        {
            statusText.text = "Loading...";
        }
        else
        {
            statusText.text = string.Empty;
            PopulateFriends();
        }
    }

    /// <summary>
    /// Acts only when the toggle turns on, so the toggle turning off in a group does nothing.
    /// </summary>
    public void ToggleTopPlayers(bool value)
    {
        if(value)
            ShowTopPlayers();
    }

    public void ToggleFriends(bool value)
    {
        if (value)
            ShowFriends();       
    }

    /// <summary>
    /// Refreshes the user's own panel at once, then starts each fetch. The top-players fetch runs
    /// only when its toggle is assigned, and the friends fetch only once the friends list is
    /// already loaded. Each callback ends in RefreshLeaderBoard, so whichever finishes last decides
    /// the final display.
    /// </summary>
    public void LoadLeaderBoard()
    {
        RefreshUserRankPanel();

        if (topPlayersToggle != null)
        { 
            loadingTopPlayers = true;
        
            AzureServiceManager.GetLeaderBoard(delegate(AzureServiceResult result)
            {
                // On error the previous users and counts are kept, but the loading flag is still
                // cleared and the board redrawn.
                if (!result.HasError)
                {
                    users.Clear();
                    rankCounts.Clear();

                    List<JSONObject> jList = result.Result.list;
                    // Keeps at most 50 entries, well within the 100-panel pool.
                    for (int i = 0; i < Mathf.Min(50, jList.Count); i++)
                    {
                        var user = this.GetUser(jList[i]);
                        // Counts each rank, so three users at 800 give rankCounts[800] = 3.
                        if (rankCounts.ContainsKey(user.Rank))
                        {
                            rankCounts[user.Rank] = rankCounts[user.Rank] + 1;
                        }
                        else
                        {
                            rankCounts.Add(user.Rank, 1);
                        }
                        users.Add(user); 
                    }
                }
                loadingTopPlayers = false;
                RefreshLeaderBoard();
            });
        }

        if (LoggedUser.Current.Friends != null && LoggedUser.Current.Friends.FriendsListLoaded )
        {
            loadingFriends = true;
            LoggedUser.Current.Friends.GetUserFriends(delegate()
            {
                loadingFriends = false;
                RefreshLeaderBoard();
            });
        }
    }

    public void RefreshUserRankPanel()
    {
        if (userRankPanel != null)
        {
            userRankPanel.name.text = LoggedUser.Current.PlayerName;
            userRankPanel.rankValue.text = GUIRankController.CalculateRank(LoggedUser.Current.UserData.PlayerRank).ToString();
            userRankPanel.rank.text = LoggedUser.Current.UserData.WorldRank.ToString();
            userRankPanel.distance.text = string.Format("{0:0}<color=#D91E18FF>m</color>", LoggedUser.Current.UserData.LongestRunDistance);
        }
    }

    /// <summary>
    /// Friends are shown when no friends toggle is assigned or it is on; top players only when
    /// their toggle is assigned and on. If both are on, the top-players pass runs last and its
    /// CleanLeaderboard hides the friends rows.
    /// </summary>
    public void RefreshLeaderBoard()
    {
        if (friendsToggle == null || friendsToggle != null && friendsToggle.isOn)
        {
            ShowFriends();
        }
     
        if (topPlayersToggle != null && topPlayersToggle.isOn)
        {
            ShowTopPlayers();
        }

        RefreshUserRankPanel();
    }

    /// <summary>
    /// Reads id, names and nick as strings; the numeric rank is cast to int, so 812.7 becomes 812.
    /// </summary>
    private User GetUser(JSONObject jSONObject) 
    {
        User user = new User();
        user.UserId = jSONObject["id"].str;
        user.Firstname = jSONObject["firstname"].str;
        user.Lastname = jSONObject["lastname"].str;
        user.Nick = jSONObject["nick"].str;
        user.Rank = (int) jSONObject["rank"].n;
                
        return user;
    }

    public enum FriendsOrder
    {
        ByRank,
        ByDistance
    }
}
