// Online matches over the Photon stand-in: the game's client against a second phone that the test
// plays (a PhotonClient of the same in-process cloud), from the buttons a player taps.
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Each test plays the second phone itself, by sending RPCs, custom properties and serialized
/// packets from an Opponent and then stepping the game until it reacts.
/// </summary>
public class MatchTests
{
	/// <summary>The other phone: an account on the web service and its Photon client, with the player properties the game sets.</summary>
	internal class Opponent
	{
		/// <summary>
		/// Connected in the constructor and used for every RPC and packet the rival sends.
		/// </summary>
		public readonly PhotonClient Client;
		public readonly string Id;
		/// <summary>
		/// Set only by Load. Send uses it as the view to write to, so Load must run before Send.
		/// </summary>
		public int PlayerView;

		public Opponent(string email)
		{
			// The lock is taken because the web service serves HTTP on other threads and shares
			// this state with them.
			lock (Game.Backend.State)
				Id = Game.Backend.State.CreateAccount(email, "secret1").Id;
			Client = new PhotonClient(Id);
			Client.Connect();
			// The client makes progress only while the game steps, so the wait goes through
			// Game.StepUntil.
			Assert.True(Game.StepUntil(() => Client.InLobby));
			// loaded and isready start as false, and Load later sets them to true.
			Client.Player.SetCustomProperties(new Hashtable { { "loaded", false }, { "isready", false }, { "id", Id }, { "name", "Rival" }, { "rank", 3 },
				{ "ability1", (int)BaseAbility.AbilityTypes.Speed1 }, { "ability2", (int)BaseAbility.AbilityTypes.Offence1 }, { "items", new string[0] } });
		}

		/// <summary>
		/// Searches every RPC recorded since the client started, or since Rpcs was last cleared.
		/// </summary>
		public bool Got(string rpc) { return Client.Rpcs.Any(r => r.Method == rpc); }

		/// <summary>What the game does on StartLoad: its player object, then "loaded".</summary>
		public void Load()
		{
			Assert.True(Game.StepUntil(() => Got("StartLoad")));
			// The spawn data carries the same ability pair as the player properties.
			PlayerView = Client.Instantiate("Player", new Vector3(2f, 0.5f, 0f), Quaternion.identity,
				new object[] { (int)BaseAbility.AbilityTypes.Speed1, (int)BaseAbility.AbilityTypes.Offence1 });
			Client.Player.SetCustomProperties(new Hashtable { { "loaded", true }, { "isready", true } });
		}

		/// <summary>Its player's events and state as PlayerEventHandler and Player.OnPhotonSerializeView write them.</summary>
		public void Send(float x, bool active = true, Hashtable events = null)
		{
			// Only x, active and events vary across the tests. The remaining values are passed
			// fixed.
			Client.SendSerialized(PlayerView, events, new Vector2(x, 0.5f), active, false, true, false, 0f, 0f, false);
		}
	}

	/// <summary>Signs in and taps Play, Ranked and the loadout's ranked button: the game looks for a room, then opens one.</summary>
	static void FindRankedGame()
	{
		Game.Start();
		Game.SignIn("ranked-" + System.Guid.NewGuid().ToString("N") + "@example.com");
		Game.Click(Game.Screen(MenuScreens.MainMenu), "play");
		Game.Click(Game.Screen(MenuScreens.PlayMenu), "ranked");
		// The ranked button is invoked directly through the loadout controller's field.
		GameHost.Find<GUILoadoutController>().rankedButton.onClick.Invoke();
		// The finding dialog shows at once, before any room exists.
		Assert.True(GuiGameController.Instance.findingGameDialog.gameObject.activeSelf);
		Assert.True(Game.StepUntil(() => PhotonNetwork.inRoom));
	}

	internal static Opponent JoinRanked()
	{
		var rival = new Opponent("rival-" + System.Guid.NewGuid().ToString("N") + "@example.com");
		// The SQL lobby filter matches only a room whose C0 property equals the game's map
		// generator seed. The limit of two players makes the rival fill the room the game opened.
		rival.Client.JoinRandomRoom(null, 2, MatchmakingMode.FillRoom, new TypedLobby("default", LobbyType.SqlLobby), "C0 = " + MapGenerator.Instance.generatorSeed);
		Assert.True(Game.StepUntil(() => rival.Client.InRoom));
		rival.Load();
		return rival;
	}

	[Fact]
	public void A_ranked_match_is_won_by_outrunning_and_the_result_raises_the_rank()
	{
		FindRankedGame();
		// Two wins of rank 1's three: this win takes the player into rank 2.
		lock (Game.Backend.State)
			Game.Backend.State.AccountById(LoggedUser.Current.UserData.PlayerId).Rank = 2;
		// The rank was changed on the server, so it must be synced and seen locally before the
		// match begins.
		LoggedUser.Current.SyncUserData();
		Assert.True(Game.StepUntil(() => LoggedUser.Current.UserData.PlayerRank == 2));
		Opponent rival = JoinRanked();

		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.Loaded, 20f));
		Assert.True(GuiGameController.Instance.pregameCountdownDialog.gameObject.activeSelf);
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.GameInProggress, 20f));
		Assert.True(rival.Got("OnStartGame"));

		// The rival stands still; the player runs more than winDistance ahead.
		Assert.True(Game.StepUntil(() => { rival.Send(2f); return GameManager.GameState == GameManager.PlayerGameState.Finished; }, 30f));
		Assert.True(Game.StepUntil(() => GuiGameController.Instance.versusEndDialog.gameObject.activeSelf, 10f));
		// Args[1] of OnFinishGame holds the win reason as an int.
		Assert.Equal(GameManager.WinReason.Outrun, (GameManager.WinReason)(int)rival.Client.Rpcs.Last(r => r.Method == "OnFinishGame").Args[1]);
		// The new account's rank moves from 2 to 3 once the result is reported.
		Assert.True(Game.StepUntil(() => LoggedUser.Current.UserData.PlayerRank == 3, 10f));
		// The end dialog fills rank 1's last win, then shows rank 2 with none of its wins yet.
		GUIRankController rank = GuiGameController.Instance.versusEndDialog.GetComponent<GUIVersusEndController>().rankController;
		Game.Wait(2.5f);
		Assert.Equal("2", rank.rankText.text);
		Assert.All(rank.GetComponentsInChildren<GUIWinIndicator>(true), w => Assert.False(GameHost.Get<GameObject>(w, "activeIndicator").activeSelf));
	}
	/// <summary>Through the countdown into the race.</summary>
	static Opponent StartRankedRace()
	{
		FindRankedGame();
		Opponent rival = JoinRanked();
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.GameInProggress, 30f));
		return rival;
	}

	/// <summary>
	/// The three ways the theory below ends a race.
	/// </summary>
	public enum End { RivalDies, PlayerDies, RivalLeaves }

	[Theory]
	[InlineData(End.RivalDies, GameManager.WinReason.OpponentsDeath, true)]
	[InlineData(End.PlayerDies, GameManager.WinReason.OpponentsDeath, false)]
	[InlineData(End.RivalLeaves, GameManager.WinReason.OpponentDisconnected, true)]
	public void A_ranked_race_ends_by_a_death_or_a_disconnect_and_only_the_winner_gains_rank(End end, GameManager.WinReason reason, bool won)
	{
		Opponent rival = StartRankedRace();
		string me = LoggedUser.Current.UserData.PlayerId;
		Game.Wait(0.5f);
		// The rival sends one packet first, so the game has its state before the race ends.
		rival.Send(3f);
		if (end == End.RivalDies)
			rival.Client.RPC(1, "FinishGame", PhotonTargets.MasterClient, me, (int)GameManager.WinReason.OpponentsDeath);
		else if (end == End.RivalLeaves)
			rival.Client.Disconnect();
		else
		{
			// First throws if the track has no killer obstacle.
			ObstacleObject killer = Engine.Behaviours.OfType<ObstacleObject>().First(o => o.obstacleType == ObstacleObject.ObstacleType.KillerObject);
			Engine.SendTrigger(GameManager.MyPlayer.gameObject, killer.GetComponent<Collider2D>(), true);
			Assert.True(GameManager.MyPlayer.IsDead);
		}

		Assert.True(Game.StepUntil(() => GuiGameController.Instance.versusEndDialog.gameObject.activeSelf, 10f));
		Assert.Equal(won ? "Victory!" : "Defeat", GuiGameController.Instance.versusEndDialog.GetComponent<GUIVersusEndController>().title.text);
		// A disconnected rival receives no OnFinishGame, so the reason is checked only in the
		// other two cases.
		if (end != End.RivalLeaves)
			Assert.Equal(reason, (GameManager.WinReason)(int)rival.Client.Rpcs.Last(r => r.Method == "OnFinishGame").Args[1]);
		// Waits until the web service has stored a run that lists this player as reported, reading
		// under the lock.
		Assert.True(Game.StepUntil(() => { lock (Game.Backend.State) return Game.Backend.State.Runs.Values.Any(r => r.Reported.Contains(me)); }, 10f));
		Game.Wait(1f);
		// The new account ends at rank 1 after a win and rank 0 after a loss.
		Assert.True(Game.StepUntil(() => LoggedUser.Current.UserData.PlayerRank == (won ? 1 : 0)));
		// The room is left once the match is over.
		Assert.False(PhotonNetwork.inRoom);
	}
	[Fact]
	public void Abilities_used_in_a_ranked_race_reach_the_other_runner_in_the_stream()
	{
		Opponent rival = StartRankedRace();
		Player me = GameManager.MyPlayer;
		// The rival's second ability (Stun) as its event recorder writes it: event 3 at the start of the packet's interval.
		var stun = new Hashtable { { 0f, new Hashtable { { 0, new Hashtable { { 0, 3 }, { 1, null } } } } } };
		rival.Send(3f, true, stun);
		// Plain packets keep the rival in the stream until its client records the
		// ExecuteAbilitySync2 RPC.
		Assert.True(Game.StepUntil(() => { rival.Send(3f); return rival.Got("ExecuteAbilitySync2"); }));
		Assert.True(Game.StepUntil(() => me.IsStunned));

		// Packets keep flowing while the stun wears off.
		Assert.True(Game.StepUntil(() => { rival.Send(3f); return !me.IsStunned; }));
		// Mana is filled before the button is tapped.
		me.mana = 100f;
		GameHost.Find<GUIAbilityController>().abilityButton1.onClick.Invoke();
		// The check walks each serialized packet's events table: time buckets, then events,
		// looking for one whose key 0 is 2.
		Assert.True(Game.StepUntil(() => rival.Client.Serialized.Any(s => s.Values[0] is Hashtable events
			&& events.Values.Cast<Hashtable>().SelectMany(bucket => bucket.Values.Cast<Hashtable>()).Any(e => (int)e[0] == 2))));
	}

	static bool Shown(string text)
	{
		// activeInHierarchy counts a text only when it and all its parents are active.
		return Engine.Behaviours.OfType<UnityEngine.UI.Text>().Any(t => t.text == text && t.gameObject.activeInHierarchy);
	}

	[Fact]
	public void Chat_phrases_reach_the_other_phone_and_find_new_match_looks_again()
	{
		Opponent rival = StartRankedRace();
		Game.Wait(0.5f);
		rival.Send(3f);
		// The chat button pressed, dragged down (the third of the four options) and released.
		EventTrigger chat = GuiGameController.Instance.GetComponentsInChildren<EventTrigger>(true).First(t => t.name == "chat");
		chat.OnPointerDown(new PointerEventData());
		Game.Wait(0.1f);
		chat.OnDrag(new PointerEventData { position = new Vector2(5f, -100f) });
		chat.OnPointerUp(new PointerEventData());
		Assert.False(GameHost.Find<GUIChatwheelButton>().gameObject.activeSelf);
		Assert.True(Game.StepUntil(() => rival.Got("ShowChatPhrase")));
		// Index 2 is the third of the four options reached by dragging down.
		Assert.Equal(new object[] { LoggedUser.Current.UserData.PlayerId, 2 }, rival.Client.Rpcs.Last(r => r.Method == "ShowChatPhrase").Args);
		rival.Client.RPC(1, "ShowChatPhrase", PhotonTargets.All, rival.Id, 1);
		Assert.True(Game.StepUntil(() => Shown(GameManager.ChatPhrases.GetPhrase(1))));
		// A rival out of sight speaks through the game UI's speech character, hidden before and after.
		GameObject speaker = GuiGameController.Instance.speechCharacterContainer;
		// The speech character stays hidden while the rival is in sight.
		Assert.False(speaker.activeInHierarchy);
		// The rival keeps sending x = 80 until its object passes 70, which takes it out of sight.
		Assert.True(Game.StepUntil(() => { rival.Send(80f); return GameManager.GetPlayer(rival.Id).transform.position.x > 70f; }));
		rival.Client.RPC(1, "ShowChatPhrase", PhotonTargets.All, rival.Id, 0);
		Assert.True(Game.StepUntil(() => Shown(GameManager.ChatPhrases.GetPhrase(0)) && speaker.activeInHierarchy));
		// A phrase said a second later stays its own two seconds.
		Game.Wait(1f);
		rival.Client.RPC(1, "ShowChatPhrase", PhotonTargets.All, rival.Id, 3);
		Assert.True(Game.StepUntil(() => Shown(GameManager.ChatPhrases.GetPhrase(3))));
		Game.Wait(1.5f);
		// Phrase 0 appeared just over 2.5 s earlier and phrase 3 just over 1.5 s earlier. Both
		// phrase 3 and the speaker still showing proves that phrase 3 has its own two-second
		// timer.
		Assert.True(Shown(GameManager.ChatPhrases.GetPhrase(3)) && speaker.activeSelf);
		Assert.True(Game.StepUntil(() => !speaker.activeSelf));

		rival.Client.Disconnect();
		GUIVersusEndController end = GuiGameController.Instance.versusEndDialog.GetComponent<GUIVersusEndController>();
		// After the rival leaves, the end dialog appears and the find match button becomes
		// interactable.
		Assert.True(Game.StepUntil(() => end.gameObject.activeSelf && end.findMatchButton.interactable, 15f));
		end.findMatchButton.onClick.Invoke();
		// Tapping find match hides the end dialog at once and shows the finding dialog again.
		Assert.False(end.gameObject.activeSelf);
		Assert.True(GuiGameController.Instance.findingGameDialog.gameObject.activeSelf);
		Assert.True(Game.StepUntil(() => PhotonNetwork.inRoom && GameManager.GameState == GameManager.PlayerGameState.FindingGame));
	}

	[Fact]
	public void Cancelling_the_search_leaves_the_room_and_hides_the_finding_dialog()
	{
		FindRankedGame();
		Game.Click(GuiGameController.Instance.findingGameDialog.gameObject, "stop");
		Assert.False(GuiGameController.Instance.findingGameDialog.gameObject.activeSelf);
		Assert.Equal(GameManager.PlayerGameState.NotInGame, GameManager.GameState);
		Assert.True(Game.StepUntil(() => PhotonNetwork.insideLobby));
		// The player was alone in the room, so leaving it leaves no rooms on the server.
		Assert.Empty(PhotonServer.Rooms);
	}
	/// <summary>
	/// Fetches a GUIDialog field of GuiGameController by its name.
	/// </summary>
	internal static GUIDialog Dialog(string field) { return GameHost.Get<GUIDialog>(GuiGameController.Instance, field); }

	/// <summary>Signs in, taps Play, Private match, the loadout's button, Create (or Create tournament) and the create dialog's Create.</summary>
	internal static void CreatePrivateGame(bool tournament = false)
	{
		Game.Start();
		Game.SignIn("host-" + System.Guid.NewGuid().ToString("N") + "@example.com");
		Game.Click(Game.Screen(MenuScreens.MainMenu), "play");
		Game.Click(Game.Screen(MenuScreens.PlayMenu), "private match");
		GameHost.Find<GUILoadoutController>().privateMatchButton.onClick.Invoke();
		Game.Click(Dialog("privateGameDialog").gameObject, tournament ? "create tournament" : "create");
		Game.Click(Dialog("createPrivateGameDialog").gameObject, "create");
		// Creating the game is finished when the private lobby dialog opens.
		Assert.True(Game.StepUntil(() => Dialog("privateGameLobbyDialog").gameObject.activeSelf));
	}

	/// <summary>The rival sees the game in its lobby's list and joins it.</summary>
	internal static Opponent JoinPrivate()
	{
		var rival = new Opponent("guest-" + System.Guid.NewGuid().ToString("N") + "@example.com");
		// Single throws unless the rival's lobby lists exactly one room.
		RoomInfo listed = rival.Client.RoomList.Single();
		// The room's c property carries the creator's player id, and its v property carries the
		// visibility.
		Assert.Equal(LoggedUser.Current.UserData.PlayerId, listed.customProperties["c"]);
		Assert.Equal((byte)GameManager.PrivateGameVisibility.All, listed.customProperties["v"]);
		rival.Client.JoinRoom(listed.name);
		// Waits until the game's own player list also shows the second player.
		Assert.True(Game.StepUntil(() => rival.Client.InRoom && PhotonNetwork.playerList.Length == 2));
		return rival;
	}

	internal static GameObject Lobby { get { return Dialog("privateGameLobbyDialog").gameObject; } }

	internal static void LobbyClick(string field) { GameHost.Get<UnityEngine.UI.Button>(Lobby.GetComponent<GUIPrivateGameLobbyController>(), field).onClick.Invoke(); }

	/// <summary>Both take a slot and are ready: the game loads and the race starts.</summary>
	internal static void StartPrivateRace(Opponent rival)
	{
		// setPlayer1 puts the host in the first slot, and the rival's RPC asks for slot 1, the
		// second.
		LobbyClick("setPlayer1");
		rival.Client.RPC(1, "OnSetUserAsPlayer", PhotonTargets.MasterClient, 1);
		Assert.True(Game.StepUntil(() => GameManager.PlayerSlots[1] == rival.Id));
		// The rival marks itself ready before the host taps ready.
		rival.Client.Player.SetCustomProperties(new Hashtable { { "isready", true } });
		LobbyClick("readyButton");
		rival.Load();
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.GameInProggress, 30f));
	}

	[Fact]
	public void A_private_game_is_listed_joined_raced_counted_and_rematched()
	{
		CreatePrivateGame();
		Opponent rival = JoinPrivate();
		StartPrivateRace(rival);
		Assert.Equal(new[] { LoggedUser.Current.UserData.PlayerId, rival.Id }, GameManager.PlayerSlots);
		// The room is hidden from the list once the race begins.
		Assert.False(PhotonNetwork.room.visible);

		rival.Send(3f);
		rival.Client.RPC(1, "FinishGame", PhotonTargets.MasterClient, LoggedUser.Current.UserData.PlayerId, (int)GameManager.WinReason.OpponentsDeath);
		GUIVersusEndController end = Dialog("versusEndDialog").GetComponent<GUIVersusEndController>();
		Assert.True(Game.StepUntil(() => end.gameObject.activeSelf, 10f));
		Assert.True(end.rematchButton.gameObject.activeSelf);
		// The room's wc property reads 1:0 after the host's first win.
		Assert.True(Game.StepUntil(() => (string)PhotonNetwork.room.customProperties["wc"] == "1:0"));
		Assert.Equal(1, GameManager.GetPlayerWinCount(LoggedUser.Current.UserData.PlayerId));

		// Rematch: the rival asks, the player accepts; the master starts loading again.
		rival.Client.Rpcs.Clear();
		rival.Client.RPC(1, "OnRematchRequest", PhotonTargets.Others);
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.RematchRequest));
		end.rematchButton.onClick.Invoke();
		Assert.True(Game.StepUntil(() => rival.Got("StartLoad")));
		// The game is in the Loading state right after the rival receives StartLoad.
		Assert.Equal(GameManager.PlayerGameState.Loading, GameManager.GameState);
	}
	[Fact]
	public void Losing_the_connection_in_a_race_ends_it_with_a_dialog_and_returns_to_the_main_menu()
	{
		StartRankedRace();
		// Drops the game's own client connection, not the rival's.
		PhotonServer.GameClient.Drop();
		GameObject info = Dialog("informationDialog").gameObject;
		Assert.True(Game.StepUntil(() => info.activeSelf));
		Assert.Equal("Disconnected", GameHost.Get<UnityEngine.UI.Text>(GuiGameController.Instance, "informationDialogTitle").text);
		Game.Click(info, "ok");
		// Tapping ok leaves the game state at once.
		Assert.Equal(GameManager.PlayerGameState.NotInGame, GameManager.GameState);
		Assert.True(Game.StepUntil(() => MenuNavigationController.Instance.IsActive(MenuScreens.MainMenu) && GameHost.Find<GUIMenuController>().mainMenuObject.activeSelf));
		// The game connects again by itself within ten seconds.
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected, 10f));
	}

	[Fact]
	public void Signing_in_on_another_device_stops_reconnecting()
	{
		Game.Start();
		string me = Game.SignIn("twice-" + System.Guid.NewGuid().ToString("N") + "@example.com");
		// The game's connection is dropped first, and then a second client connects under the same
		// player id.
		PhotonServer.GameClient.Drop();
		var otherDevice = new PhotonClient(me);
		otherDevice.Connect();
		Assert.True(Game.StepUntil(() => NetworkManager.Current.IsConnectedOnOtherDevice));
		otherDevice.Disconnect();
		// Eight seconds after the other device leaves, the game has still not reconnected.
		Game.Wait(8f);
		Assert.False(NetworkManager.IsConnected);
	}

	static string[] Group(GUIFriendGroupController group)
	{
		// A hidden group counts as empty.
		return group.gameObject.activeSelf ? group.GetComponentsInChildren<GUIFriendPanelController>().Select(p => p.UserFriend.ID).ToArray() : new string[0];
	}

	[Fact]
	public void Friends_are_counted_online_and_grouped_as_playing_online_and_offline()
	{
		// The data path is kept so the second start runs on the same device folder.
		string data = Game.Start();
		string me = Game.SignIn("social-" + System.Guid.NewGuid().ToString("N") + "@example.com");
		string[] friends = new string[3];
		lock (Game.Backend.State)
		{
			var mine = Game.Backend.State.AccountById(me);
			for (int i = 0; i < 3; i++)
			{
				var friend = Game.Backend.State.CreateAccount("friend" + i + "-" + System.Guid.NewGuid().ToString("N") + "@example.com", "secret1");
				// The friendship is added on both accounts.
				friend.Friends.Add(me);
				mine.Friends.Add(friends[i] = friend.Id);
			}
		}
		// The next start loads the friends; two of them are on the cloud, one of those in a game.
		Game.Start(data);
		var playing = new PhotonClient(friends[0]);
		var online = new PhotonClient(friends[1]);
		playing.Connect();
		online.Connect();
		Assert.True(Game.StepUntil(() => playing.InLobby && online.InLobby && NetworkManager.IsConnected && PhotonNetwork.insideLobby, 20f));
		playing.CreateRoom("friend's game", new RoomOptions { maxPlayers = 2 }, null);
		Assert.True(Game.StepUntil(() => playing.InRoom));
		Game.Wait(6f);

		Game.Click(GameHost.Find<MenuNavigationController>().gameObject, "friends");
		GUIFriendDialogController dialog = Dialog("friendsDialog").GetComponent<GUIFriendDialogController>();
		Assert.True(Game.StepUntil(() => Group(dialog.playingGroup).Length > 0));
		// OnlineCount includes both friends on the cloud, including the one in a game.
		Assert.Equal(2, LoggedUser.Current.Friends.OnlineCount);
		Assert.Equal(new[] { friends[0] }, Group(dialog.playingGroup));
		Assert.Equal(new[] { friends[1] }, Group(dialog.onlineGroup));
		Assert.Equal(new[] { friends[2] }, Group(dialog.offlineGroup));
	}
	[Fact]
	public void After_a_dropped_connection_ReconnectToGame_brings_the_player_back_into_the_race()
	{
		Opponent rival = StartRankedRace();
		// The room name is kept before the drop, so ReconnectToGame can be given it afterwards.
		string room = PhotonNetwork.room.name;
		PhotonServer.GameClient.Drop();
		Assert.True(Game.StepUntil(() => rival.Client.Callbacks.Any(c => c.Name == "OnPhotonPlayerDisconnected")));
		// The game returns to the lobby by itself, and ReconnectToGame is called only after that.
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected && PhotonNetwork.insideLobby, 10f));

		GameManager.ReconnectToGame(room);
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.GameInProggress, 10f));
		Assert.Equal(2, rival.Client.Instantiations.Count);
		Assert.Equal(2, GameManager.AllPlayers.Length);
		float x = GameManager.MyPlayer.transform.position.x;
		Game.Wait(1f);
		// The player keeps running after rejoining.
		Assert.True(GameManager.MyPlayer.transform.position.x > x);
		// The rival is the master now: it announces the end.
		rival.Client.RPC(1, "OnFinishGame", PhotonTargets.All, LoggedUser.Current.UserData.PlayerId, (int)GameManager.WinReason.OpponentsDeath);
		Assert.True(Game.StepUntil(() => GuiGameController.Instance.versusEndDialog.gameObject.activeSelf, 10f));
	}
}
