// Private games beyond the plain race (MatchTests): tournament mode's pick/ban phase, observers,
// the lobby's kick and leave, and who sees a game in the list; the rival is MatchTests' second phone.
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;
using Opponent = MatchTests.Opponent;
using Abilities = BaseAbility.AbilityTypes;

/// <summary>
/// Each test drives the local game through its UI and acts for the other phones with Opponent or
/// PhotonClient objects, which send Photon RPCs and player properties. Waits go through
/// Game.StepUntil, which steps frames until its condition holds and reports whether it did.
/// </summary>
public class PrivateGameTests
{
	static GameObject PickBanMenu { get { return Game.Screen(MenuScreens.PickBanMenu); } }

	/// <summary>A tournament game's first race, won by the player; the rival asks for a rematch and the player accepts: pick/ban starts.</summary>
	static Opponent StartPickBan()
	{
		// Called with true here, unlike the plain private games further down, for the tournament
		// game that leads into pick/ban.
		MatchTests.CreatePrivateGame(true);
		Opponent rival = MatchTests.JoinPrivate();
		MatchTests.StartPrivateRace(rival);
		rival.Send(3f);
		// The rival names the player as winner by opponent's death, which ends the first race and
		// opens the versus end dialog.
		rival.Client.RPC(1, "FinishGame", PhotonTargets.MasterClient, LoggedUser.Current.UserData.PlayerId, (int)GameManager.WinReason.OpponentsDeath);
		GUIVersusEndController end = MatchTests.Dialog("versusEndDialog").GetComponent<GUIVersusEndController>();
		Assert.True(Game.StepUntil(() => end.gameObject.activeSelf, 10f));
		// Clearing the rival's recorded RPCs means later Got checks see only calls made after this
		// point.
		rival.Client.Rpcs.Clear();
		rival.Client.RPC(1, "OnRematchRequest", PhotonTargets.Others);
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.RematchRequest));
		// Accepting the rival's request moves the game to PickBan instead of a new race.
		end.rematchButton.onClick.Invoke();
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.PickBan));
		Assert.True(MenuNavigationController.Instance.IsActive(MenuScreens.PickBanMenu));
		return rival;
	}

	static void Choose(Abilities ability)
	{
		// Finds the ability's button, searching inactive children too, then confirms with the
		// menu's pick/ban button. A choice counts only after both steps.
		PickBanMenu.GetComponentsInChildren<GUISelectAbilityButtonController>(true).First(b => b.abilityTypeButton == ability).abilityButton.onClick.Invoke();
		GameHost.Get<UnityEngine.UI.Button>(PickBanMenu.GetComponent<GUIPickBanMenuController>(), "pickBanButton").onClick.Invoke();
	}

	static void RivalChooses(Opponent rival, Abilities ability)
	{
		// The rival's choice is sent to the master client as its own id plus the ability's int
		// value.
		rival.Client.RPC(2, "SelectValue", PhotonTargets.MasterClient, rival.Id, (int)ability);
	}

	[Fact]
	public void In_a_tournament_rematch_the_loser_bans_twice_then_both_pick_and_the_picks_are_the_abilities()
	{
		Opponent rival = StartPickBan();
		string me = LoggedUser.Current.UserData.PlayerId;
		GameObject button = GameHost.Get<UnityEngine.UI.Button>(PickBanMenu.GetComponent<GUIPickBanMenuController>(), "pickBanButton").gameObject;
		Assert.True(Game.StepUntil(() => rival.Got("OnStartPickBan")));

		// The loser (the rival) bans first, twice; the winner's choice is refused meanwhile.
		Game.Wait(0.2f);
		// The winner's confirm button stays hidden during the bans, and a choice made anyway
		// leaves the winner's ban list empty.
		Assert.False(button.activeSelf);
		Choose(Abilities.Speed1);
		Assert.Empty(PickBanManager.GetPlayerBanValues(me));
		RivalChooses(rival, Abilities.Speed1);
		// Each finished turn raises the index by one. Turns 0 and 1 are the loser's bans, and
		// turns 2 and 3 are the picks, which both players make at once.
		Assert.True(Game.StepUntil(() => PickBanManager.GetCurrentTurnIndex() == 1));
		// The master relays each accepted choice to the other phone as OnSelectValue.
		Assert.True(rival.Got("OnSelectValue"));
		RivalChooses(rival, Abilities.Speed2);
		Assert.True(Game.StepUntil(() => PickBanManager.GetCurrentTurnIndex() == 2));
		Assert.Equal(new[] { (int)Abilities.Speed1, (int)Abilities.Speed2 }, PickBanManager.GetPlayerBanValues(rival.Id));

		// Both pick at once; a banned ability can't be picked.
		Assert.True(Game.StepUntil(() => button.activeSelf));
		// Banned abilities turn non-interactable, and choosing Speed1, which was banned first,
		// leaves the turn still with the player.
		Assert.False(PickBanMenu.GetComponentsInChildren<GUISelectAbilityButtonController>(true).First(b => b.abilityTypeButton == Abilities.Speed2).abilityButton.interactable);
		Choose(Abilities.Speed1);
		Assert.True(PickBanManager.IsPlayerTurn(me));
		// The rival can't choose for the player.
		rival.Client.RPC(2, "SelectValue", PhotonTargets.MasterClient, me, (int)Abilities.Offence1);
		rival.Client.RPC(2, "OnSelectValue", PhotonTargets.Others, me, (int)Abilities.Offence1, 2);
		Game.Wait(0.2f);
		Assert.True(PickBanManager.IsPlayerTurn(me));
		Choose(Abilities.Offence2);
		RivalChooses(rival, Abilities.Defence1);
		// A pick turn ends only once both players have chosen.
		Assert.True(Game.StepUntil(() => PickBanManager.GetCurrentTurnIndex() == 3));
		Choose(Abilities.Speed3);
		RivalChooses(rival, Abilities.Defence2);
		Assert.True(Game.StepUntil(() => PickBanManager.IsFinished()));
		Assert.Equal(new[] { (int)Abilities.Offence2, (int)Abilities.Speed3 }, PickBanManager.GetPlayerPickedValues(me));

		// The game starts with the picks as the player's abilities.
		Assert.True(Game.StepUntil(() => rival.Got("StartLoad"), 10f));
		Assert.Equal(Abilities.Offence2, GUILoadoutController.selectedAbility1);
		Assert.Equal(Abilities.Speed3, GUILoadoutController.selectedAbility2);
	}

	[Fact]
	public void A_turn_that_times_out_chooses_a_random_ability_still_available_for_whoever_did_not_choose()
	{
		Opponent rival = StartPickBan();
		string me = LoggedUser.Current.UserData.PlayerId;
		RivalChooses(rival, Abilities.Speed1);
		Assert.True(Game.StepUntil(() => PickBanManager.GetCurrentTurnIndex() == 1));

		// The rival lets its second ban run out: after the turn's 10 seconds a random ability is banned.
		float start = Time.time;
		Assert.True(Game.StepUntil(() => PickBanManager.GetCurrentTurnIndex() == 2, 30f));
		// Time.time is game time, so the 10-second limit is measured across stepped frames, and
		// the window allows for the frame steps.
		Assert.InRange(Time.time - start, 9.8f, 10.5f);
		int[] bans = PickBanManager.GetPlayerBanValues(rival.Id).ToArray();
		Assert.Equal((int)Abilities.Speed1, bans[0]);
		// The drawn ban is never the rival's first one.
		Assert.NotEqual(bans[0], bans[1]);

		// The rival picks in time, the player never does: only the player's pick is drawn, never a banned one.
		Abilities[] rivalPicks = new[] { Abilities.Defence1, Abilities.Defence2, Abilities.Defence3 }.Where(a => !bans.Contains((int)a)).ToArray();
		RivalChooses(rival, rivalPicks[0]);
		Assert.True(Game.StepUntil(() => PickBanManager.GetCurrentTurnIndex() == 3, 30f));
		// Turn 2 is the first pick turn, and it holds the rival's chosen value under the rival's
		// id.
		Assert.Equal((int)rivalPicks[0], PickBanManager.GetTurns()[2].GetPlayerValue(rival.Id));
		RivalChooses(rival, rivalPicks[1]);
		Assert.True(Game.StepUntil(() => PickBanManager.IsFinished(), 30f));
		int[] picks = PickBanManager.GetPlayerPickedValues(me).ToArray();
		Assert.Equal(2, picks.Length);
		Assert.DoesNotContain(picks[0], bans);
		// The second draw, in turn 3, avoids the bans and both values taken in turn 2.
		Assert.DoesNotContain(picks[1], bans.Concat(new[] { picks[0], (int)rivalPicks[0] }));
		Assert.True(Game.StepUntil(() => rival.Got("StartLoad"), 10f));
		Assert.Equal(picks, new[] { (int)GUILoadoutController.selectedAbility1, (int)GUILoadoutController.selectedAbility2 });
	}

	/// <summary>Another phone joins the open game.</summary>
	static Opponent Join(string name)
	{
		// A unique address per guest, so Ann and Bob can be joined in several tests.
		var guest = new Opponent(name.ToLower() + "-" + System.Guid.NewGuid().ToString("N") + "@example.com");
		guest.Client.Player.SetCustomProperties(new Hashtable { { "name", name } });
		// The player count is read before joining, so the wait can tell when the guest has
		// arrived.
		int players = PhotonNetwork.playerList.Length;
		guest.Client.JoinRoom(PhotonNetwork.room.name);
		Assert.True(Game.StepUntil(() => guest.Client.InRoom && PhotonNetwork.playerList.Length == players + 1));
		return guest;
	}

	[Fact]
	public void An_observer_watches_the_two_players_race_and_sees_the_winner_in_the_observers_end_dialog()
	{
		MatchTests.CreatePrivateGame();
		// The creator takes slot 0 first, then gives it up to watch.
		MatchTests.LobbyClick("setPlayer1");
		Assert.True(Game.StepUntil(() => GameManager.PlayerSlots[0] == LoggedUser.Current.UserData.PlayerId));
		Opponent ann = Join("Ann"), bob = Join("Bob");

		// The creator gives up its slot for the observer side; the two guests take the slots.
		Game.Click(MatchTests.Lobby, "observe");
		Assert.True(Game.StepUntil(() => GameManager.PlayerSlots[0] == ""));
		// Guests ask the master for a slot by index: Ann takes 0 and Bob takes 1.
		ann.Client.RPC(1, "OnSetUserAsPlayer", PhotonTargets.MasterClient, 0);
		Assert.True(Game.StepUntil(() => GameManager.PlayerSlots[0] == ann.Id));
		bob.Client.RPC(1, "OnSetUserAsPlayer", PhotonTargets.MasterClient, 1);
		Assert.True(Game.StepUntil(() => GameManager.PlayerSlots[1] == bob.Id));
		Assert.True(GameManager.IsObserver);

		// Both guests mark themselves ready through a player property. The creator's ready button
		// then starts loading, and each guest's Load answers it.
		ann.Client.Player.SetCustomProperties(new Hashtable { { "isready", true } });
		bob.Client.Player.SetCustomProperties(new Hashtable { { "isready", true } });
		MatchTests.LobbyClick("readyButton");
		ann.Load();
		bob.Load();
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.GameInProggress, 30f));
		// As an observer, the creator has no runner of its own but sees both players' runners.
		Assert.Null(GameManager.MyPlayer);
		Assert.Equal(2, GameManager.AllPlayers.Length);

		// Bob runs ahead, Ann dies: Bob wins.
		Assert.True(Game.StepUntil(() => { ann.Send(3f); bob.Send(10f); return GameManager.GetPlayer(bob.Id).transform.position.x > 9.9f; }));
		ann.Client.RPC(1, "FinishGame", PhotonTargets.MasterClient, bob.Id, (int)GameManager.WinReason.OpponentsDeath);
		GameObject end = MatchTests.Dialog("observerVersusEndDialog").gameObject;
		Assert.True(Game.StepUntil(() => end.activeSelf, 10f));
		// The observer gets its own end dialog, not the players' one.
		Assert.False(MatchTests.Dialog("versusEndDialog").gameObject.activeSelf);
		GUIObserverVersusEndDialogController dialog = end.GetComponent<GUIObserverVersusEndDialogController>();
		Assert.Equal("Bob", GameHost.Get<UnityEngine.UI.Text>(dialog, "winnerName").text);
		Assert.Equal("Ann", GameHost.Get<UnityEngine.UI.Text>(dialog, "looserName").text);
		Assert.StartsWith("10.0", GameHost.Get<UnityEngine.UI.Text>(dialog, "distance").text);
		// The room's wc property, created as "0:0", becomes "0:1", with the win on Bob's side in
		// slot 1.
		Assert.True(Game.StepUntil(() => (string)PhotonNetwork.room.customProperties["wc"] == "0:1"));

		Game.Click(end, "close");
		Assert.False(end.activeSelf);
		Assert.True(Game.StepUntil(() => PhotonNetwork.insideLobby));
	}

	static UnityEngine.UI.Button KickButton(GUIPlayerController panel)
	{
		// Single requires exactly one button named kick in the panel, counting inactive ones.
		return panel.GetComponentsInChildren<UnityEngine.UI.Button>(true).Single(b => b.name == "kick");
	}

	[Fact]
	public void The_creator_kicks_a_player_and_an_observer_from_the_lobby_and_leaves_it()
	{
		MatchTests.CreatePrivateGame();
		GUIPrivateGameLobbyController lobby = MatchTests.Lobby.GetComponent<GUIPrivateGameLobbyController>();
		Opponent ann = Join("Ann"), bob = Join("Bob");
		ann.Client.RPC(1, "OnSetUserAsPlayer", PhotonTargets.MasterClient, 1);
		Assert.True(Game.StepUntil(() => GameManager.PlayerSlots[1] == ann.Id));

		// The player in the second slot: its panel shows the kick button to the creator.
		GUIPlayerController player2 = GameHost.Get<GUIPlayerController>(lobby, "player2");
		// The kick button can appear a few frames after Ann takes the slot.
		Assert.True(Game.StepUntil(() => player2.gameObject.activeSelf && KickButton(player2).gameObject.activeInHierarchy));
		KickButton(player2).onClick.Invoke();
		Assert.True(Game.StepUntil(() => ann.Got("OnKickPlayer")));
		Assert.Equal(new object[] { ann.Id }, ann.Client.Rpcs.Single(r => r.Method == "OnKickPlayer").Args);
		// Ann's phone leaves the room itself, and only then is slot 1 empty.
		ann.Client.LeaveRoom();
		Assert.True(Game.StepUntil(() => GameManager.PlayerSlots[1] == ""));

		// Bob watches: his observer panel kicks him.
		GUIPlayerController observer = lobby.GetComponentsInChildren<GUIPlayerController>().Single(p => p.name.Contains("Clone") && GameHost.Get<UnityEngine.UI.Text>(p, "nameText").text == "Bob");
		// Clearing first lets Single find only the kick sent next.
		bob.Client.Rpcs.Clear();
		KickButton(observer).onClick.Invoke();
		Assert.True(Game.StepUntil(() => bob.Got("OnKickPlayer")));
		Assert.Equal(new object[] { bob.Id }, bob.Client.Rpcs.Single(r => r.Method == "OnKickPlayer").Args);

		// The creator leaves: back in the Photon lobby with the game list; Bob is the room's master now.
		Game.Click(MatchTests.Lobby, "leave");
		Assert.False(MatchTests.Lobby.activeSelf);
		Assert.True(MatchTests.Dialog("privateGameDialog").gameObject.activeSelf);
		Assert.Equal(GameManager.PlayerGameState.NotInGame, GameManager.GameState);
		// With the creator gone, master client passes to the remaining phone.
		Assert.True(Game.StepUntil(() => PhotonNetwork.insideLobby && bob.Client.IsMasterClient));
	}

	/// <summary>Another phone's private game, with the lobby properties GameManager.CreatePrivateGame gives it.</summary>
	static PhotonClient Host(string creator, GameManager.PrivateGameVisibility visibility, string name, params string[] whitelist)
	{
		var phone = new PhotonClient(creator);
		// The client must reach the lobby before it can create a room.
		phone.Connect();
		Assert.True(Game.StepUntil(() => phone.InLobby));
		phone.Player.SetCustomProperties(new Hashtable { { "loaded", false }, { "isready", false }, { "id", creator }, { "name", name }, { "rank", 0 } });
		// Only c, v, f, n and r are exposed to the lobby list, and the allowed ids go into f
		// joined with "|".
		phone.CreateRoom(null, new RoomOptions
		{
			isOpen = true, isVisible = true, maxPlayers = 7,
			customRoomProperties = new Hashtable { { "c", creator }, { "v", (byte)visibility }, { "n", name }, { "r", 0 }, { "p", new[] { "", "" } },
				{ "m", (byte)GameManager.GameMode.Normal }, { "wc", "0:0" }, { "f", string.Join("|", whitelist) } },
			customRoomPropertiesForLobby = new[] { "c", "v", "f", "n", "r" }
		}, null);
		Assert.True(Game.StepUntil(() => phone.InRoom));
		return phone;
	}

	static string[] Listed(GUIGameListGroupController group)
	{
		// An inactive group counts as listing nothing. The names are sorted so tests can compare
		// them regardless of order.
		return group.gameObject.activeSelf ? group.GetComponentsInChildren<GUIGamePanelController>().Select(p => p.name.text).OrderBy(n => n).ToArray() : new string[0];
	}

	/// <summary>A signed-in player with that many friends, loaded at the next start; returns the friends' ids.</summary>
	static string[] SignInWithFriends(int count, out string me)
	{
		// Game.Start returns the data folder, which the second start reuses so the friends are
		// loaded on startup.
		string data = Game.Start();
		me = Game.SignIn("lister-" + System.Guid.NewGuid().ToString("N") + "@example.com");
		string[] friends = new string[count];
		lock (Game.Backend.State)
		{
			var mine = Game.Backend.State.AccountById(me);
			for (int i = 0; i < friends.Length; i++)
			{
				// Each friendship is recorded on both accounts.
				var friend = Game.Backend.State.CreateAccount("pal" + i + "-" + System.Guid.NewGuid().ToString("N") + "@example.com", "secret1");
				friend.Friends.Add(me);
				mine.Friends.Add(friends[i] = friend.Id);
			}
		}
		Game.Start(data);
		// Allows 20 seconds for the connection, the lobby and the friend list.
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected && PhotonNetwork.insideLobby && LoggedUser.Current.Friends.FriendsListLoaded, 20f));
		return friends;
	}

	static void OpenGameList()
	{
		Game.Click(Game.Screen(MenuScreens.MainMenu), "play");
		Game.Click(Game.Screen(MenuScreens.PlayMenu), "private match");
		GameHost.Find<GUILoadoutController>().privateMatchButton.onClick.Invoke();
	}

	[Fact]
	public void The_game_list_shows_open_games_to_all_friends_games_to_friends_and_custom_games_to_the_chosen_friends()
	{
		string me;
		string[] friends = SignInWithFriends(4, out me);
		// Stranger ids are random and not on the player's friend list. The suffixes 1 to 3 tell
		// the three strangers apart.
		string stranger = System.Guid.NewGuid().ToString("N");
		PhotonClient friendsOpenGame = Host(friends[0], GameManager.PrivateGameVisibility.All, "friend all");
		Host(friends[1], GameManager.PrivateGameVisibility.FriendsOnly, "friend friends");
		Host(friends[2], GameManager.PrivateGameVisibility.Custom, "friend custom me", "someone", me);
		Host(friends[3], GameManager.PrivateGameVisibility.Custom, "friend custom other", "someone");
		Host(stranger + "1", GameManager.PrivateGameVisibility.All, "stranger all");
		Host(stranger + "2", GameManager.PrivateGameVisibility.FriendsOnly, "stranger friends");
		Host(stranger + "3", GameManager.PrivateGameVisibility.Custom, "stranger custom me", me);
		// A second of frames lets the lobby's room list reach the client.
		Game.Wait(1f);

		OpenGameList();
		GUIGameListController list = MatchTests.Dialog("privateGameDialog").GetComponent<GUIGameListController>();
		Assert.True(list.gameObject.activeSelf);
		// A friend's game is listed when it is open to all, friends only, or custom with the
		// player named. The custom game that leaves the player out is absent.
		Assert.Equal(new[] { "friend all", "friend custom me", "friend friends" }, Listed(list.friendGameListGroup));
		// A stranger's game is listed only when it is open to all, even the custom one that names
		// the player.
		Assert.Equal(new[] { "stranger all" }, Listed(list.otherGameListGroup));

		// Joining the friend's game from its panel; the friend kicks the player, who is back at the list.
		Game.Click(list.friendGameListGroup.GetComponentsInChildren<GUIGamePanelController>().Single(p => p.name.text == "friend all").gameObject, "join");
		Assert.True(Game.StepUntil(() => MatchTests.Lobby.activeSelf && friendsOpenGame.Players.Count == 2));
		// The host's kick, sent to everyone with the player's id, takes the player out of the room
		// and the game and back to the list.
		friendsOpenGame.RPC(1, "OnKickPlayer", PhotonTargets.All, me);
		Assert.True(Game.StepUntil(() => !PhotonNetwork.inRoom && list.gameObject.activeSelf && !MatchTests.Lobby.activeSelf));
		Assert.Equal(GameManager.PlayerGameState.NotInGame, GameManager.GameState);
	}

	[Fact]
	public void A_custom_game_is_created_for_the_friends_ticked_in_the_create_dialog()
	{
		string me;
		string[] friends = SignInWithFriends(3, out me);
		OpenGameList();
		Game.Click(MatchTests.Dialog("privateGameDialog").gameObject, "create");
		GUIPrivateGameDialogController create = MatchTests.Dialog("createPrivateGameDialog").GetComponent<GUIPrivateGameDialogController>();
		create.publicToggle.isOn = false;
		create.customToggle.isOn = true;
		GUIFriendPanelController[] panels = create.GetComponentsInChildren<GUIFriendPanelController>();
		// The dialog lists one panel per friend, compared in sorted order.
		Assert.Equal(friends.OrderBy(f => f), panels.Select(p => p.UserFriend.ID).OrderBy(f => f));
		// Ticks every friend except friends[1].
		foreach (GUIFriendPanelController panel in panels.Where(p => p.UserFriend.ID != friends[1]))
			panel.GetComponentInChildren<UnityEngine.UI.Toggle>().isOn = true;
		Game.Click(create.gameObject, "create");
		Assert.True(Game.StepUntil(() => MatchTests.Lobby.activeSelf));

		// Single also checks that the server holds no other room.
		ServerRoom room = PhotonServer.Rooms.Single();
		Assert.Equal((byte)GameManager.PrivateGameVisibility.Custom, room.Props["v"]);
		// Only the ticked friends end up in f, read back by splitting on "|".
		Assert.Equal(new[] { friends[0], friends[2] }.OrderBy(f => f), ((string)room.Props["f"]).Split('|').OrderBy(f => f));
		Assert.Equal(me, room.Props["c"]);
	}
}
