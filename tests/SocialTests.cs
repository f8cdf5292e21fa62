/*
 * Drives the social features through the menus the way a signed-in player meets them. Each test
 * starts the game, sets up accounts, friendships, notifications and tournaments directly on the
 * in-process backend under its lock, signs in, and then clicks and steps the engine until the
 * screens show the expected text. The helpers build the other players (Other), make calls as their
 * phones would (Call), link friends on both sides (BeFriends) and turn rank panels into short
 * strings (Rows). Changes made on the backend reach the game only through a sign-in, a friends
 * fetch or a sync, so the tests request these before they check the screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuScreens;

// The leaderboard, friends, news, the rank path and tournaments, as a signed-in player meets them.
public class SocialTests
{
	static MenuNavigationController Nav => MenuNavigationController.Instance;

	/// <summary>An account on the service (not signed in here) with this nick and rank, active this season when it has run.</summary>
	static Account Other(string nick, int rank, float longestRun = 0f)
	{
		string email = nick.ToLowerInvariant() + Guid.NewGuid().ToString("N") + "@example.com";
		Game.CreateAccount(email, "secret1");
		lock (Game.Backend.State)
		{
			Account a = Game.Backend.State.AccountByEmail(email);
			a.Nick = nick;
			a.NickHash = 3000 + Game.Backend.State.Accounts.Count;
			a.Rank = rank;
			if (longestRun > 0f)
			{
				a.LongestRunSeason = Game.Backend.State.Season.Id;
				a.LongestRunDistance = longestRun;
				a.LongestRunDate = DateTime.UtcNow.AddDays(-1);
			}
			return a;
		}
	}

	/// <summary>A call to the web service as the other player's phone makes it, signed in as that player.</summary>
	static void Call(Account player, string endpoint, params (string key, string value)[] values)
	{
		string token;
		lock (Game.Backend.State)
			token = Game.Backend.State.SignIn(player);
		Dictionary<string, string> form = values.ToDictionary(v => v.key, v => v.value);
		form["logintoken"] = token;
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
			http.PostAsync(Game.Backend.BaseAddress + endpoint, new System.Net.Http.FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
	}

	/// <summary>
	/// The friendship is set on both accounts but only on the backend; the game sees it after it
	/// fetches the friends again.
	/// </summary>
	static void BeFriends(Account a, Account b)
	{
		lock (Game.Backend.State)
		{
			a.Friends.Add(b.Id);
			b.Friends.Add(a.Id);
		}
	}

	/// <summary>
	/// Lists only the active panels as "rank nick", with "*" added when the glow is on. The glow
	/// marks the signed-in player, as in "4 Boarder*" below.
	/// </summary>
	static string[] Rows(List<GUIRankPanelController> panels) =>
		panels.Where(p => p.gameObject.activeSelf).Select(p => p.rank.text + " " + p.name.text + (p.glowImage.enabled ? "*" : "")).ToArray();

	[Fact]
	public void The_leaderboard_lists_top_players_with_shared_places_for_ties_and_friends_with_the_player_among_them()
	{
		Game.Start();
		// Lead has 45, the two ties 44 and the player 43, so the ties share places 2 and 3 and the
		// player comes 4th.
		Account lead = Other("Lead", 45), tieA = Other("TieA", 44, 300f), tieB = Other("TieB", 44), low = Other("Low", 12, 800f), idle = Other("Idle", 13);
		Account me = MenuTests.Player("Boarder", 43);
		BeFriends(me, tieA);
		BeFriends(me, low);
		BeFriends(me, idle);
		// The friendships were made on the backend after sign-in, so the friends list is fetched
		// again.
		LoggedUser.Current.Friends.GetUserFriends();
		Assert.True(Game.StepUntil(() => LoggedUser.Current.Friends.FriendsListLoaded && LoggedUser.Current.Friends.HasFriends));

		Game.Click(Game.Screen(MainMenu), "play");
		Game.Click(Game.Screen(PlayMenu), "leaderboard");
		GUILeaderBoardController board = Game.Screen(LeaderBoard).GetComponent<GUILeaderBoardController>();
		List<GUIRankPanelController> panels = GameHost.Get<List<GUIRankPanelController>>(board, "rankPanels");
		// At least four rows, because the board may list more players below the four that are
		// checked.
		Assert.True(Game.StepUntil(() => Rows(panels).Length >= 4));
		Assert.Equal(new[] { "1 Lead", "2-3 TieA", "2-3 TieB", "4 Boarder*" }, Rows(panels).Take(4));
		Assert.Equal("16", panels[0].rankValue.text);
		Assert.Equal(new[] { "4", "Boarder", "15" }, new[] { board.userRankPanel.rank.text, board.userRankPanel.name.text, board.userRankPanel.rankValue.text });

		// The friends tab (the toggles are a group: one goes off as the other comes on).
		board.topPlayersToggle.isOn = false;
		// Top players goes off first, since the toggles form a group.
		board.friendsToggle.isOn = true;
		// Only friends active this season are listed, with the player among them: TieA (44), the
		// player (43) and Low (12), who ran. Idle (13) never ran, so Idle is left out even though
		// Idle ranks above Low.
		Assert.Equal(new[] { "1 TieA", "2 Boarder*", "3 Low" }, Rows(panels));
		board.friendsToggle.isOn = false;
		board.topPlayersToggle.isOn = true;
		Assert.Equal("1 Lead", Rows(panels)[0]);
	}
	[Fact]
	public void Friend_requests_from_other_players_are_accepted_or_dismissed_and_friends_show_online_or_offline()
	{
		Game.Start();
		// This account is made here, not through Other, because it is the one signed in; its nick
		// number starts from 4000.
		string email = "friendly" + Guid.NewGuid().ToString("N") + "@example.com";
		Game.CreateAccount(email, "secret1");
		Account me;
		lock (Game.Backend.State)
		{
			me = Game.Backend.State.AccountByEmail(email);
			me.Nick = "Friendly";
			me.NickHash = 4000 + Game.Backend.State.Accounts.Count;
		}
		Account pal = Other("Pal", 5), rex = Other("Rex", 2), old = Other("Old", 4);
		BeFriends(me, old);
		// Pal gives the nick in lower case and Rex in its own case; both requests arrive below, so
		// the nick matches regardless of case.
		Call(pal, "createfriendrequest", ("nickname", "friendly"), ("nickhashnumber", me.NickHash.ToString()));
		Call(rex, "createfriendrequest", ("nickname", "Friendly"), ("nickhashnumber", me.NickHash.ToString()));
		// A connected Photon client with Pal's id is what makes Pal show as online once Pal is a
		// friend.
		PhotonClient palPhone = new PhotonClient(pal.Id);
		palPhone.Connect();
		Game.SignIn(email);

		Game.Click(Nav.gameObject, "friends");
		GUIFriendDialogController dialog = GuiGameController.Instance.friendsDialog.GetComponent<GUIFriendDialogController>();
		Assert.True(dialog.gameObject.activeSelf);
		GUIFriendRequestNotificationController[] requests = null;
		Assert.True(Game.StepUntil(() => (requests = dialog.GetComponentsInChildren<GUIFriendRequestNotificationController>()).Length == 2));
		Assert.Equal("User <color=#D91E18FF>Pal#" + pal.NickHash + "</color> would like to become your friend!", GameHost.Get<Text>(requests[0], "messageText").text);
		// Before any request is answered, only Old is a friend and Old is offline, so only the
		// offline group shows.
		Assert.True(Game.StepUntil(() => dialog.offlineGroup.gameObject.activeSelf));
		Assert.False(dialog.onlineGroup.gameObject.activeSelf);

		Game.Click(requests[0].gameObject, "accept");
		// The processing view shows as soon as accept is clicked, before the service answers.
		Assert.True(GameHost.Get<GameObject>(requests[0], "processingContainer").activeSelf);
		Game.Click(requests[1].gameObject, "dismiss");
		Assert.True(Game.StepUntil(() => !requests[0].gameObject.activeSelf && !requests[1].gameObject.activeSelf));
		// The answered requests do not come back with the next sync.
		LoggedUser.Current.SyncUserData();
		// The sync has taken in the answers once the game's last notification update equals the
		// backend's change stamp.
		Assert.True(Game.StepUntil(() => { lock (Game.Backend.State) return LoggedUser.Current.Notifications.LastNotificationUpdate == me.NotificationsChanged; }));
		Assert.Empty(dialog.GetComponentsInChildren<GUIFriendRequestNotificationController>());
		// Online as Photon finds the friends (a connected client with the friend's id).
		Text online = Nav.friendsButton.GetComponentInChildren<GUIOnlineFriendsCountController>().GetComponent<Text>();
		// The online count can take a while to arrive, so up to 70 seconds are allowed.
		Assert.True(Game.StepUntil(() => online.text == "1" && LoggedUser.Current.Friends.FriendsStatusLoaded, 70f));
		Assert.Equal(new[] { "Pal" }, dialog.onlineGroup.GetComponentsInChildren<GUIFriendPanelController>().Select(f => f.name.text));
		Assert.Equal(new[] { "Old" }, dialog.offlineGroup.GetComponentsInChildren<GUIFriendPanelController>().Select(f => f.name.text));
		Assert.Equal("2", dialog.onlineGroup.GetComponentsInChildren<GUIFriendPanelController>()[0].rank.text);
		palPhone.Disconnect();
		Assert.True(Game.StepUntil(() => online.text == "0", 30f));
		// Sorting and then reversing gives Pal before Old whatever order the panels are in.
		Assert.Equal(new[] { "Pal", "Old" }, dialog.offlineGroup.GetComponentsInChildren<GUIFriendPanelController>().Select(f => f.name.text).OrderBy(n => n).Reverse());
		lock (Game.Backend.State)
		{
			Assert.Contains(pal.Id, me.Friends);
			Assert.DoesNotContain(rex.Id, me.Friends);
			// Both requests, the accepted one and the dismissed one, end up dismissed on the
			// backend.
			Assert.All(me.Notifications.Where(n => n.Type == Notification.FriendRequest), n => Assert.True(n.Dismissed));
		}
	}
	[Fact]
	public void A_friend_request_is_sent_by_nick_and_number_and_malformed_or_unknown_entries_are_refused()
	{
		Game.Start();
		// Ann's account is looked up by email, so it must already be on the backend; the request
		// to Ann#1001 below reaches it.
		Account me = MenuTests.Player("Asker"), ann;
		lock (Game.Backend.State)
			ann = Game.Backend.State.AccountByEmail("ann@example.com");
		GuiGameController gg = GuiGameController.Instance;
		Game.Click(Nav.gameObject, "friends");
		Game.Click(gg.friendsDialog.gameObject, "add friend");
		GUIAddFriendDialogController add = gg.addFriendDialog.GetComponent<GUIAddFriendDialogController>();
		Assert.True(add.gameObject.activeSelf);
		InputField input = GameHost.Get<InputField>(add, "friendNicknameInput");
		Text validation = GameHost.Get<Text>(add, "validationText");

		input.text = "Ann";
		Game.Click(add.gameObject, "send");
		Assert.Equal("Nickname you have entered is missing hash number!", validation.text);
		// The letter O among the digits makes the number invalid rather than missing.
		input.text = "Ann#10O1";
		Game.Click(add.gameObject, "send");
		Assert.Equal("Nickname you have entered has invalid hash number!", validation.text);

		// A well-formed entry for a player who does not exist gets an error dialog, and the entry
		// stays so it can be corrected.
		input.text = "Nobody#1001";
		Game.Click(add.gameObject, "send");
		Assert.True(Game.StepUntil(() => gg.informationDialogTitle.text == "Error" && gg.informationDialog.gameObject.activeSelf));
		Assert.Equal("Nobody#1001", input.text);
		gg.InformationDialogClose();
		Assert.True(add.gameObject.activeSelf);

		// A sent request clears the field and, after the dialog closes, returns to the friends
		// dialog.
		input.text = "Ann#1001";
		Game.Click(add.gameObject, "send");
		Assert.True(Game.StepUntil(() => gg.informationDialogTitle.text == "Your request has been sent"));
		Assert.Equal("", input.text);
		lock (Game.Backend.State)
			Assert.Contains(ann.Notifications, n => n.Type == Notification.FriendRequest && n.FromAccountId == me.Id && !n.Dismissed);
		gg.InformationDialogClose();
		Assert.True(gg.friendsDialog.gameObject.activeSelf);
	}
	[Fact]
	public void During_a_training_run_friends_best_distances_stand_as_flags_and_the_indicator_names_the_next_friend_to_pass()
	{
		Game.Start();
		// Near ran 20 m and Far 45 m this season; Idle never ran, so only two flags and two board
		// rows are expected.
		Account near = Other("Near", 3, 20f), far = Other("Far", 4, 45f), idle = Other("Idle", 5);
		Account me = MenuTests.Player("Runner");
		BeFriends(me, near);
		BeFriends(me, far);
		BeFriends(me, idle);
		LoggedUser.Current.Friends.GetUserFriends();
		Assert.True(Game.StepUntil(() => LoggedUser.Current.Friends.HasFriends));

		// The training loadout's board: friends who ran this season, farthest first (the player has not run yet).
		Game.Click(Nav.gameObject, "training");
		List<GUIRankPanelController> board = GameHost.Get<List<GUIRankPanelController>>(GameHost.Get<GUILeaderBoardController>(GameHost.Find<GUILoadoutController>(), "friendsLeaderBoard"), "rankPanels");
		Assert.True(Game.StepUntil(() => Rows(board).Length == 2));
		Assert.Equal(new[] { "1 Far", "2 Near" }, Rows(board));
		Assert.Equal("45<color=#D91E18FF>m</color>", board[0].distance.text);
		// The button's handler is invoked directly to start the training run.
		GameHost.Find<GUILoadoutController>().trainingButton.onClick.Invoke();
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.Waiting && GameManager.MyPlayer != null));
		FriendFlagsManager flags = GameHost.Find<FriendFlagsManager>();
		Assert.True(Game.StepUntil(() => flags.GetComponentsInChildren<PooledObject>().Length == 2, 20f), "one flag per friend who ran this season");
		// Each on the ground (y 0) at the friend's longest run, half a unit above it.
		Assert.Equal(new[] { "(20.0, 0.5, 0.0)", "(45.0, 0.5, 0.0)" }, flags.GetComponentsInChildren<PooledObject>().Select(f => f.transform.position).OrderBy(p => p.x).Select(p => p.ToString()));

		GUIFriendsRunIndicator indicator = GameHost.Find<GUIFriendsRunIndicator>();
		Assert.True(indicator.gameObject.activeInHierarchy);
		// The indicator names the next friend ahead: Near until the player passes 20, then Far
		// until 45, then the longest-run message.
		Assert.True(Game.StepUntil(() => indicator.friendNameText.text == "Near"));
		Assert.EndsWith("m", indicator.distanceText.text);
		Assert.True(Game.StepUntil(() => indicator.friendNameText.text == "Far", 20f));
		Assert.True(GameManager.MyPlayer.transform.position.x > 20f);
		Assert.True(Game.StepUntil(() => indicator.friendNameText.text == "This is your longest run so far!", 30f));
		Assert.True(GameManager.MyPlayer.transform.position.x > 45f);
	}
	[Fact]
	public void News_opens_on_the_menus_once_its_image_is_fetched_its_action_follows_the_link_and_next_dismisses_it()
	{
		// The data folder is kept for the restart below.
		string data = Game.Start();
		Account me = MenuTests.Player("Reader");
		GuiGameController gg = GuiGameController.Instance;
		GUINewsDialogController news = gg.newsDialog.GetComponent<GUINewsDialogController>();
		// News counts as ready only once its image is fetched; the dialog still waits until a menu
		// is opened.
		Assert.True(Game.StepUntil(() => LoggedUser.Current.Notifications.GetNotificationByType(Notifications.NotificationType.News).Cast<Notifications.NewsNotification>().Any(n => n.IsReady)));
		Assert.False(gg.newsDialog.gameObject.activeSelf);

		Game.Click(Game.Screen(MainMenu), "play");
		Assert.True(gg.newsDialog.gameObject.activeSelf);
		Assert.Equal("Season 3 is here", GameHost.Get<Text>(news, "title").text);
		Assert.Equal("Read more", GameHost.Get<Text>(news, "actionButtonText").text);
		Assert.Equal("Close", GameHost.Get<Text>(news, "nextButtonText").text);
		Assert.Equal(1, news.CurrentNewsNotification.Image.width); // the service's 1x1 picture
		Game.Click(gg.newsDialog.gameObject, "action");
		// Engine.OpenedUrls records each link the game opens; the action leaves the dialog open.
		Assert.Contains("https://news.example/season3", Engine.OpenedUrls);
		Assert.True(gg.newsDialog.gameObject.activeSelf);

		// The image is kept with the player's data: a new start shows it without fetching it again.
		Game.Start(data);
		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged));
		Assert.True(LoggedUser.Current.Notifications.GetNotificationByType(Notifications.NotificationType.News).Cast<Notifications.NewsNotification>().Single().IsReady);
		// The restart builds a new controller, so the instance is fetched again.
		gg = GuiGameController.Instance;
		Game.Click(Game.Screen(MainMenu), "play");
		Assert.True(gg.newsDialog.gameObject.activeSelf);
		Game.Click(gg.newsDialog.gameObject, "next");
		Assert.False(gg.newsDialog.gameObject.activeSelf);
		// The dismissal reaches the backend only after a service call, so the test steps until the
		// backend shows it.
		Assert.True(Game.StepUntil(() => { lock (Game.Backend.State) return me.Notifications.Single(n => n.Type == Notification.News).Dismissed; }));
		Nav.backButton.onClick.Invoke();
		// Going back does not bring the dismissed news up again.
		Assert.False(gg.newsDialog.gameObject.activeSelf);
	}
	[Theory]
	[InlineData("missing.png")]
	[InlineData("getlatestclientversion")] // an answer that is no picture
	public void News_whose_image_cannot_be_fetched_is_not_shown_nor_saved(string image)
	{
		string data = Game.Start();
		string email = "lost" + Guid.NewGuid().ToString("N") + "@example.com";
		Game.CreateAccount(email, "secret1");
		lock (Game.Backend.State)
			Game.Backend.State.AccountByEmail(email).Notifications.Single(n => n.Type == Notification.News).NewsItem = new NewsItem { Title = "Lost", Image = image };
		Game.SignIn(email);
		List<Notifications.Notification> news = LoggedUser.Current.Notifications.GetNotificationByType(Notifications.NotificationType.News);
		Assert.True(Game.StepUntil(() => news.Count == 1));
		// StepUntil returns false when its three seconds run out, which is the expected outcome
		// here.
		Assert.False(Game.StepUntil(() => ((Notifications.NewsNotification)news[0]).IsReady, 3f));
		Game.Click(Game.Screen(MainMenu), "play");
		Assert.False(GuiGameController.Instance.newsDialog.gameObject.activeSelf);
		// Nothing of the image is written to the player's saved file.
		Assert.DoesNotContain("imagedata", System.IO.File.ReadAllText(System.IO.Path.Combine(data, "pd.fc")));
	}
	[Fact]
	public void The_rank_path_shows_its_checkpoints_and_previews_the_rewards_reached_since_the_last_visit()
	{
		Game.Start();
		string email = "climber" + Guid.NewGuid().ToString("N") + "@example.com";
		Game.CreateAccount(email, "secret1");
		Account me;
		lock (Game.Backend.State)
		{
			me = Game.Backend.State.AccountByEmail(email);
			// Rank 6 reaches the checkpoints at ranks 1, 2, 4 and 6, which is why four rank path
			// items are awaited.
			me.Rank = 6;
			Game.Backend.State.ReachCheckpoints(me);
		}
		Game.SignIn(email);
		Assert.True(Game.StepUntil(() => LoggedUser.Current.RankPath.Items.Count == 4));
		GuiGameController gg = GuiGameController.Instance;
		GUINewItemPreviewDialogController preview = gg.newItemPreviewDialog.GetComponent<GUINewItemPreviewDialogController>();

		Game.Click(Game.Screen(MainMenu), "rank path");
		GUIRankPathCheckpointController[] checkpoints = Game.Screen(RankPathMenu).GetComponentsInChildren<GUIRankPathCheckpointController>();
		Assert.Equal(new[] { "1", "2", "4", "6" }, checkpoints.Select(c => GameHost.Get<Text>(c, "rankText").text));
		// Checkpoints 1 and 4 give coins; 2 and 6 give items, such as the scarf.
		Assert.Equal(new[] { true, false, true, false }, checkpoints.Select(c => GameHost.Get<GameObject>(c, "brocoinsContainer").activeSelf));
		Assert.Equal("Season scarf", GameHost.Get<Text>(checkpoints[1], "itemText").text);
		Assert.Equal("600", GameHost.Get<Text>(checkpoints[2], "brocoinsText").text);

		// The first checkpoint counts as seen; the scarf (the second) is new: its preview, then its animation.
		Assert.True(Game.StepUntil(() => gg.newItemPreviewDialog.gameObject.activeSelf));
		Assert.Equal("Season scarf", GameHost.Get<Text>(preview, "wearableName").text);
		// The first checkpoint's animation runs at once because it counts as seen; the scarf's
		// waits until its preview is closed.
		Assert.True(GameHost.Get<Animator>(checkpoints[0], "checkpointAnimator").enabled);
		Assert.False(GameHost.Get<Animator>(checkpoints[1], "checkpointAnimator").enabled);
		Game.Click(gg.newItemPreviewDialog.gameObject, "close");
		// The wait gives the scarf's animation time to start after the preview closes.
		Game.Wait(1.5f);
		Assert.True(GameHost.Get<Animator>(checkpoints[1], "checkpointAnimator").enabled);
		Assert.False(GameHost.Get<Animator>(checkpoints[2], "checkpointAnimator").enabled);

		// Leaving dismisses what was reached: the next visit previews nothing until a new checkpoint is reached.
		Nav.backButton.onClick.Invoke();
		Assert.Equal(2, LoggedUser.Current.RankPath.LastReachedCheckpointCount);
		Game.Click(Game.Screen(MainMenu), "rank path");
		Game.Wait(1f);
		Assert.False(gg.newItemPreviewDialog.gameObject.activeSelf);
		Nav.backButton.onClick.Invoke();
		lock (Game.Backend.State)
		{
			// With two checkpoints counted as seen, reaching rank 10 and syncing brings up a
			// preview showing 600, the coins listed above for the third checkpoint (rank 4).
			me.Rank = 10;
			Game.Backend.State.ReachCheckpoints(me);
		}
		LoggedUser.Current.SyncUserData();
		Assert.True(Game.StepUntil(() => LoggedUser.Current.RankPath.NewCheckpointsReached));
		Game.Click(Game.Screen(MainMenu), "rank path");
		Assert.True(Game.StepUntil(() => gg.newItemPreviewDialog.gameObject.activeSelf));
		Assert.Equal("600", GameHost.Get<Text>(preview, "brocoinsText").text);
	}
	[Fact]
	public void Tournaments_show_the_last_winner_the_hall_of_fame_links_and_the_invitation_accepted_then_declined()
	{
		Game.Start();
		Account me = MenuTests.Player("Contender");
		GuiGameController gg = GuiGameController.Instance;
		GUITournamentInviteCounterController counter = GameHost.Find<GUITournamentInviteCounterController>();
		// The counter shows once the next tournament is loaded and the invitation has arrived.
		Assert.True(Game.StepUntil(() => LoggedUser.Current.Tournaments.NextTournament != null && counter.gameObject.activeSelf));
		Assert.Equal("1", GameHost.Get<Text>(counter, "counter").text);

		Game.Click(Game.Screen(MainMenu), "tournament");
		GUITournamentMenuController menu = Game.Screen(SeasonTournament).GetComponent<GUITournamentMenuController>();
		Assert.Equal("Ann", GameHost.Get<Text>(menu, "lastWeekWinner").text);
		// A weekday name in bold, then the time as hours and minutes, then CET.
		Assert.Matches(@"^<b>\w+day</b> \d\d:\d\d CET$", GameHost.Get<Text>(menu, "nextTournamentTime").text);
		// The live stream button stays hidden while the tournament is not near.
		Assert.False(GameHost.Get<GameObject>(menu, "watchTournamentButton").activeSelf);

		Game.Click(Game.Screen(SeasonTournament), "hall of fame");
		GUITournamentHallOfFameListItem past = Game.Screen(SeasonTournamentHallOfFame).GetComponentsInChildren<GUITournamentHallOfFameListItem>().Single();
		Assert.Equal("Season <color=\"#D91E18FF\">2</color> - Week <color=\"#D91E18FF\">2</color>", GameHost.Get<Text>(past, "tournamentInfo").text);
		Assert.True(GameHost.Get<GameObject>(past, "watchReplayButton").activeSelf && GameHost.Get<GameObject>(past, "watchHighlightsButton").activeSelf);
		Game.Click(past.gameObject, "watchReplayButton");
		Game.Click(past.gameObject, "watchHighlightsButton");
		// The two links are opened in click order, so they are the last two recorded.
		Assert.Equal(new[] { "https://video.example/replay/tour_2_2", "https://video.example/highlights/tour_2_2" }, Engine.OpenedUrls.TakeLast(2));
		Nav.backButton.onClick.Invoke();
		Assert.True(Nav.IsActive(SeasonTournament));

		// The invitation: accepted, the player joins the list; then declined after the confirmation.
		Game.Click(Game.Screen(SeasonTournament), "next");
		GUITournamentNextMenuController next = Game.Screen(SeasonTournamentNext).GetComponent<GUITournamentNextMenuController>();
		GameObject accept = GameHost.Get<GameObject>(next, "acceptInviteButton"), decline = GameHost.Get<GameObject>(next, "declineInviteButton");
		Text inviteText = GameHost.Get<Text>(next, "inviteInformationText");
		Assert.True(accept.activeSelf && decline.activeSelf);
		// Eight placeholder slots before anyone accepts.
		Assert.Equal(Enumerable.Repeat("<color=\"#111111\">TBD</color>", 8), TopList(next));
		accept.GetComponent<Button>().onClick.Invoke();
		// The text changes and accept hides right away, before the service answers.
		Assert.Equal("Processing your invitation...", inviteText.text);
		Assert.False(accept.activeSelf);
		Assert.True(Game.StepUntil(() => LoggedUser.Current.Tournaments.NextTournamentUsers.Count > 0));
		// Leaving and coming back rebuilds the menu from the loaded list, which now includes the
		// player.
		Nav.backButton.onClick.Invoke();
		Game.Click(Game.Screen(SeasonTournament), "next");
		Assert.StartsWith("You have confirmed your invite", inviteText.text);
		Assert.True(!accept.activeSelf && decline.activeSelf);
		Assert.Contains("Contender#" + me.NickHash, TopList(next));

		decline.GetComponent<Button>().onClick.Invoke();
		Assert.Equal("Decline tournament invite?", gg.informationDialogTitle.text);
		// Closing with true confirms the decline.
		gg.InformationDialogClose(true);
		Assert.True(Game.StepUntil(() => LoggedUser.Current.Tournaments.NextTournamentUsers.Count == 0));
		Nav.backButton.onClick.Invoke();
		Game.Click(Game.Screen(SeasonTournament), "next");
		Assert.Equal("Your invitation has been declined.", inviteText.text);
		Assert.False(accept.activeSelf || decline.activeSelf);
	}

	/// <summary>
	/// The nicks in the invited top list, in panel order.
	/// </summary>
	static IEnumerable<string> TopList(GUITournamentNextMenuController next) =>
		GameHost.Get<GUITournamentInvitedUserList>(next, "invitedTopList").GetComponentsInChildren<GUITournamentInvitedUserListItem>().Select(i => GameHost.Get<Text>(i, "userNick").text);
	[Fact]
	public void The_next_tournament_menu_follows_the_invitation_window_and_the_stream_opens_from_three_hours_before()
	{
		Game.Start();
		Tournament tour;
		// The original times are kept so the finally block can put the shared tournament back for
		// other tests.
		DateTime[] kept;
		lock (Game.Backend.State)
		{
			tour = Game.Backend.State.NextTournament;
			kept = new[] { tour.InvitationOpens, tour.InvitationCloses, tour.Time };
		}
		// Sets the invitation window and start time as hours from now, picks the next tournament
		// (or none), and stamps the change so the next sync takes it in.
		void Window(double opens, double closes, double time, Tournament next)
		{
			lock (Game.Backend.State)
			{
				DateTime now = DateTime.UtcNow;
				(tour.InvitationOpens, tour.InvitationCloses, tour.Time) = (now.AddHours(opens), now.AddHours(closes), now.AddHours(time));
				Game.Backend.State.NextTournament = next;
				Game.Backend.State.TournamentsChanged = Game.Backend.State.Stamp();
			}
		}
		try
		{
			// Before the invitations open: when they will; no invitation is sent yet.
			Window(1, 48, 72, tour);
			// The player signs in only after the window is set, so the first load already sees
			// invitations closed until later.
			MenuTests.Player("Waiter");
			Assert.True(Game.StepUntil(() => LoggedUser.Current.Tournaments.NextTournament != null));
			GUITournamentNextMenuController next = Game.Screen(SeasonTournamentNext).GetComponent<GUITournamentNextMenuController>();
			GUITournamentMenuController menu = Game.Screen(SeasonTournament).GetComponent<GUITournamentMenuController>();
			Text info = GameHost.Get<Text>(next, "informationText");
			GameObject list = GameHost.Get<GameObject>(next, "inviteListContainer"), invite = GameHost.Get<GameObject>(next, "inviteContainer");
			Nav.NavigateToSeasonTournamentNextMenu();
			Assert.StartsWith("Invites will be send out on <b>", info.text);
			Assert.True(info.gameObject.activeSelf && !list.activeSelf && !invite.activeSelf);
			Assert.Empty(LoggedUser.Current.Notifications.GetNotificationByType(Notifications.NotificationType.TournamentIvite));
			Assert.False(GameHost.Find<GUITournamentInviteCounterController>().gameObject.activeSelf);

			// Invitations closed, two hours to go: the list without an invitation; the stream can be watched.
			Window(-2, -1, 2, tour);
			LoggedUser.Current.SyncUserData();
			Assert.True(Game.StepUntil(() => LoggedUser.Current.Tournaments.NextTournament.Status == Tournaments.TournamentStatus.InvitationClose));
			Nav.NavigateToSeasonTournamentNextMenu();
			Assert.True(list.activeSelf && !info.gameObject.activeSelf && !invite.activeSelf);
			Nav.NavigateToSeasonTournamentMenu();
			GameObject watch = GameHost.Get<GameObject>(menu, "watchTournamentButton");
			Assert.True(watch.activeSelf);
			watch.GetComponent<Button>().onClick.Invoke();
			Assert.Equal("https://video.example/live/tour_3_1", Engine.OpenedUrls.Last());

			// Over, then no tournament set.
			Window(-3, -2, -1, tour);
			LoggedUser.Current.SyncUserData();
			Assert.True(Game.StepUntil(() => LoggedUser.Current.Tournaments.NextTournament.Status == Tournaments.TournamentStatus.Finished));
			Nav.NavigateToSeasonTournamentNextMenu();
			Assert.Equal("Tournament has finished. We are processing results...", info.text);
			// With no next tournament set, both menus fall back to their placeholder texts.
			Window(-3, -2, -1, null);
			LoggedUser.Current.SyncUserData();
			Assert.True(Game.StepUntil(() => LoggedUser.Current.Tournaments.NextTournament == null));
			Nav.NavigateToSeasonTournamentNextMenu();
			Assert.Equal("Next tournament date has not been set yet. Come back later.", info.text);
			Nav.NavigateToSeasonTournamentMenu();
			Assert.Equal("Coming soon...", GameHost.Get<Text>(menu, "nextTournamentTime").text);
			Assert.False(GameHost.Get<GameObject>(menu, "watchTournamentButton").activeSelf);
		}
		finally
		{
			// Restores the times and the next tournament even when an assertion fails, and stamps
			// the change so later syncs pick it up.
			lock (Game.Backend.State)
			{
				(tour.InvitationOpens, tour.InvitationCloses, tour.Time) = (kept[0], kept[1], kept[2]);
				Game.Backend.State.NextTournament = tour;
				Game.Backend.State.TournamentsChanged = Game.Backend.State.Stamp();
			}
		}
	}
}
