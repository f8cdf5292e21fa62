/*
 * Exercises the signed-in menus end to end. Each test starts the game, creates a player through
 * Player or directly in the backend, and then drives the UI by clicking named buttons or invoking
 * onClick handlers. Backend state is changed only while holding the lock on Game.Backend.State.
 * Changes made before Game.SignIn are loaded by the client with the account, while changes made
 * after it reach the UI only through a sync. Game.Wait and Game.StepUntil advance frames so that
 * transitions, timers and replies can land before the asserts read texts and active flags.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MenuScreens;

// Menus, the top bar, quests and the season bar, as a signed-in player meets them.
public class MenuTests
{
	/// <summary>
	/// Evaluated on every access rather than cached in a field.
	/// </summary>
	static MenuNavigationController Nav => MenuNavigationController.Instance;

	/// <summary>A new player with this nick (and the given rank), signed in through the sign-in dialog.</summary>
	public static Account Player(string nick, int rank = 0)
	{
		// The Guid in "N" form (32 hex digits, no hyphens) makes each address unique, so tests can
		// reuse a nick without their accounts clashing.
		string email = nick.ToLowerInvariant() + Guid.NewGuid().ToString("N") + "@example.com";
		Game.CreateAccount(email, "secret1");
		Account account;
		// The nick, hash and rank are set under the state's lock and before sign-in, so the client
		// loads them with the account.
		lock (Game.Backend.State)
		{
			account = Game.Backend.State.AccountByEmail(email);
			account.Nick = nick;
			// Count already includes the new account. With 4 accounts stored this gives 2004,
			// which the top bar shows as "#2004".
			account.NickHash = 2000 + Game.Backend.State.Accounts.Count;
			account.Rank = rank;
		}
		Game.SignIn(email);
		return account;
	}

	[Fact]
	public void Menu_buttons_move_between_screens_with_the_bars_and_camera_each_screen_asks_for()
	{
		Game.Start();
		Account me = Player("Menus");
		GameObject topBar = GameHost.Get<GameObject>(Nav, "topBar"), quests = GameHost.Get<GameObject>(Nav, "questsButton");
		GUIUserNameBinding name = GameHost.Find<GUIUserNameBinding>();
		Assert.Equal("Menus", name.targetText.text);
		Assert.Equal("#" + me.NickHash, name.hashText.text);
		Assert.Equal("500", topBar.GetComponentInChildren<GUIBrocoinController>().GetComponentInChildren<Text>().text);
		// The four flags are compared as one tuple. On the main menu the top bar and season bar
		// show and the back button is hidden.
		Assert.Equal((true, true, true, false), (Nav.IsActive(MainMenu), topBar.activeSelf, Nav.seasonProgressBar.activeSelf, Nav.backButton.gameObject.activeSelf));

		Game.Click(Game.Screen(MainMenu), "play");
		Assert.True(Nav.IsActive(PlayMenu) && !Game.Screen(MainMenu).activeSelf);
		Assert.True(Nav.backButton.gameObject.activeSelf && Nav.seasonProgressBar.activeSelf && quests.activeSelf);
		Game.Click(Game.Screen(PlayMenu), "training");
		// The loadout hides the season bar. After a second of frames the camera must be within 0.2
		// of the loadout's position.
		Assert.True(Nav.IsActive(Loadout) && !Nav.seasonProgressBar.activeSelf);
		Game.Wait(1f);
		Assert.True((new Vector3(3f, 2f, -10f) - Camera.main.transform.position).magnitude < 0.2f);
		Nav.backButton.onClick.Invoke();
		Assert.True(Nav.IsActive(PlayMenu));
		Game.Click(Game.Screen(PlayMenu), "leaderboard");
		Assert.True(Nav.IsActive(LeaderBoard) && !quests.activeSelf && Nav.friendsButton.activeSelf);
		Game.Wait(1f);
		Assert.True((new Vector3(0f, 3f, -10f) - Camera.main.transform.position).magnitude < 0.01f);
		Nav.backButton.onClick.Invoke();
		// Each press goes back one screen: leaderboard to play menu, then play menu to main menu.
		Nav.backButton.onClick.Invoke();
		Assert.True(Nav.IsActive(MainMenu) && !Nav.backButton.gameObject.activeSelf);
		Game.Click(Game.Screen(MainMenu), "rank path");
		Assert.True(Nav.IsActive(RankPathMenu) && topBar.activeSelf && !Nav.friendsButton.activeSelf && !Nav.seasonProgressBar.activeSelf);
		Nav.backButton.onClick.Invoke();
		Assert.True(Nav.IsActive(MainMenu));

		// The top bar follows the player's data on the next sync.
		lock (Game.Backend.State)
			me.Money = 750;
		// A money change made after sign-in reaches the top bar only through this sync. StepUntil
		// steps frames until the text reads "750" and reports whether it ever did.
		LoggedUser.Current.SyncUserData();
		Assert.True(Game.StepUntil(() => topBar.GetComponentInChildren<GUIBrocoinController>().GetComponentInChildren<Text>().text == "750"));
	}
	static GameObject QuestsButton => GameHost.Get<GameObject>(Nav, "questsButton");

	[Fact]
	public void Daily_quests_show_in_their_dialog_and_a_training_run_counts_toward_them()
	{
		Game.Start();
		Player("Quester");
		Text count = QuestsButton.GetComponentInChildren<GUIDailyQuestCountController>().GetComponent<Text>();
		GameObject bubble = GameHost.Get<GameObject>(QuestsButton.GetComponentInChildren<GUIDailyQuestCountController>(), "newQuestsBubble");
		Assert.Equal("3", count.text);
		Assert.True(bubble.activeSelf);

		QuestsButton.GetComponent<Button>().onClick.Invoke();
		GUIDialog dialog = GuiGameController.Instance.dailyQuestsDialog;
		Assert.True(dialog.gameObject.activeSelf);
		GUIDailyQuestPanelController[] panels = GameHost.Get<GUIDailyQuestPanelController[]>(dialog.GetComponent<GUIDailyQuestDialogController>(), "questControllers");
		// Only the first three panels are checked. A new account's quests give these titles and
		// progress texts, with "-" shown for the sprint.
		Assert.Equal(new[] { "Warm up", "Long run", "Sprint" }, panels.Take(3).Select(p => GameHost.Get<Text>(p, "questTitle").text));
		Assert.Equal(new[] { "0/3", "0/500m", "-" }, panels.Take(3).Select(p => GameHost.Get<Text>(p, "questProgress").text));
		Assert.Equal("Make 3 runs in any play mode.", GameHost.Get<Text>(panels[0], "questDescription").text);
		Assert.All(LoggedUser.Current.UserData.DailyQuests, q => Assert.Equal(DailyQuest.RewardType.Brocoins, q.GetRewardType()));
		// The short wait lets the dialog fill its countdown. Fresh quests have under 24 hours
		// left, so it starts "23:", and opening the dialog has hidden the bubble.
		Game.Wait(0.1f);
		Assert.StartsWith("Time left \n 23:", GameHost.Get<Text>(dialog.GetComponent<GUIDailyQuestDialogController>(), "timeLeft").text);
		Assert.False(bubble.activeSelf);
		Game.Click(dialog.gameObject, "close");

		// A training run that ends counts one run.
		Game.Click(Nav.gameObject, "training");
		GameHost.Find<GUILoadoutController>().trainingButton.onClick.Invoke();
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.Waiting && GameManager.MyPlayer != null));
		Game.Wait(1f);
		ObstacleObject killer = null;
		// Steps for up to 30 seconds until an active killer obstacle lies ahead of the runner,
		// keeping it in killer for the trigger below.
		Assert.True(Game.StepUntil(() => (killer = Engine.Behaviours.OfType<ObstacleObject>().FirstOrDefault(o => o.gameObject.activeInHierarchy
			&& o.obstacleType == ObstacleObject.ObstacleType.KillerObject && o.transform.position.x > GameManager.MyPlayer.transform.position.x)) != null, 30f));
		// A trigger-enter between the runner and the killer's collider ends the run. The first
		// quest counts the run but is not finished, so the count stays "3".
		Engine.SendTrigger(GameManager.MyPlayer.gameObject, killer.GetComponent<Collider2D>(), true);
		Assert.Equal(1, LoggedUser.Current.UserData.DailyQuests[0].RunCount);
		Assert.Equal("3", count.text);
	}
	[Fact]
	public void A_finished_quest_leaves_the_count_and_shows_done_and_quests_a_day_old_show_as_expired()
	{
		Game.Start();
		// The account is created directly instead of through Player, so its quests can be aged
		// before the client loads them at sign-in.
		string email = "old-quests" + Guid.NewGuid().ToString("N") + "@example.com";
		Game.CreateAccount(email, "secret1");
		lock (Game.Backend.State)
		{
			Account a = Game.Backend.State.AccountByEmail(email);
			a.Quests.ForEach(q => q.Created = DateTime.UtcNow.AddHours(-25));
			// With the quests created 25 hours ago the dialog reports them expired. Marking the
			// second one acquired drops the count from 3 to 2 and shows only that panel's overlay,
			// and with one of three done the all-complete banner stays off.
			a.Quests[1].Acquired = true;
		}
		Game.SignIn(email);
		Assert.Equal("2", QuestsButton.GetComponentInChildren<GUIDailyQuestCountController>().GetComponent<Text>().text);

		QuestsButton.GetComponent<Button>().onClick.Invoke();
		GUIDailyQuestDialogController dialog = GuiGameController.Instance.dailyQuestsDialog.GetComponent<GUIDailyQuestDialogController>();
		GUIDailyQuestPanelController[] panels = GameHost.Get<GUIDailyQuestPanelController[]>(dialog, "questControllers");
		Assert.Equal(new[] { false, true, false }, panels.Take(3).Select(p => GameHost.Get<GameObject>(p, "completeOverlay").activeSelf));
		Assert.False(GameHost.Get<GameObject>(dialog, "allQuestComplete").activeSelf);
		Game.Wait(0.1f);
		Assert.Equal("Your quests expired.", GameHost.Get<Text>(dialog, "timeLeft").text);
	}
	[Fact]
	public void The_season_bar_shows_the_season_its_day_and_progress_and_a_marker_for_each_of_this_seasons_tournaments()
	{
		Game.Start();
		// A finished tournament of this season beside the seed's next one, for this test only.
		Tournament finished = new Tournament { Id = "tour_3_0", Status = Tournament.Finished, Season = 3, Winner = "Ben", Time = DateTime.UtcNow.AddDays(-2) };
		lock (Game.Backend.State)
			Game.Backend.State.PreviousTournaments.Add(finished);
		GUISeasonProgressController bar = Nav.seasonProgressBar.GetComponent<GUISeasonProgressController>();
		// The finally block takes the tournament out of the shared backend even if the wait fails.
		// The bar has already been filled by then.
		try
		{
			Player("Seasoned");
			Assert.True(Game.StepUntil(() => bar.tournamentInfo[1].gameObject.activeSelf));
		}
		finally
		{
			lock (Game.Backend.State)
				Game.Backend.State.PreviousTournaments.Remove(finished);
		}
		Assert.Equal("3", bar.seasonText.text);
		Assert.Equal("11th", bar.seasonDayText.text);
		// Day 11 of a 28-day season means 10 days have passed, so the fill is 10/28, about 0.357,
		// checked to 2 decimals.
		Assert.Equal(10f / 28f, bar.seasonProgressImage.fillAmount, 2);

		// The finished one first, then the next one in the colour that tells it apart (the season 2 one has no marker).
		Assert.Equal(new[] { true, true, false, false }, bar.tournamentInfo.Select(t => t.gameObject.activeSelf));
		Assert.Equal(new[] { "I.", "Tournament" }, new[] { GameHost.Get<Text>(bar.tournamentInfo[1], "trophyText").text, GameHost.Get<Text>(bar.tournamentInfo[1], "titleText").text });
		Assert.Equal(bar.nonActiveTournamentInfo, GameHost.Get<Text>(bar.tournamentInfo[0], "titleText").color);
		Assert.Equal(bar.activeTournamentInfo, GameHost.Get<Text>(bar.tournamentInfo[1], "titleText").color);
		Assert.NotEqual(bar.activeTournamentInfo, bar.nonActiveTournamentInfo);
		DateTime time = LoggedUser.Current.Tournaments.NextTournament.Time;
		// The marker's left filler is the tournament's days since the first of its month, divided
		// by 28. A tournament on the 15th at noon gives 14.5 / 28, about 0.518.
		Assert.Equal((float)((time - new DateTime(time.Year, time.Month, 1)).TotalDays / 28), GameHost.Get<LayoutElement>(bar.tournamentInfo[1], "leftFiller").flexibleWidth, 3);
	}
}
