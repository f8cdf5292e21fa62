// Recording and replaying ranked runs in a debug build: the loadout's replay toggles, AutoplayManager
// recording the player's jumps and abilities against the second phone, the record saved to amd.gmb,
// and a later start replaying it with RecordPlayerController, then going on as one of the bots.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ReplayTests : IDisposable
{
	readonly bool debugBuild = Engine.IsDebugBuild;

	public ReplayTests() { Engine.IsDebugBuild = true; }

	public void Dispose() { Engine.IsDebugBuild = debugBuild; }

	// Play > Ranked: the ranked loadout with its replay container.
	static GUILoadoutController RankedLoadout()
	{
		Game.Click(Game.Screen(MenuScreens.MainMenu), "play");
		Game.Click(Game.Screen(MenuScreens.PlayMenu), "ranked");
		return GameHost.Find<GUILoadoutController>();
	}

	static Toggle ReplayToggle(GUILoadoutController loadout, string name)
	{
		return GameHost.Get<GameObject>(loadout, "replayContainer").GetComponentsInChildren<Toggle>(true).First(t => t.name == name);
	}

	// The loadout's ranked button, the rival joins, through the countdown into the race.
	static MatchTests.Opponent Race(GUILoadoutController loadout)
	{
		loadout.rankedButton.onClick.Invoke();
		Assert.True(Game.StepUntil(() => PhotonNetwork.inRoom));
		MatchTests.Opponent rival = MatchTests.JoinRanked();
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.GameInProggress, 30f));
		rival.Send(2f);
		return rival;
	}

	static void OnGround(Player player)
	{
		Ground ground = GameHost.Get<GameObject>(MapGenerator.Instance, "worldObjectContainer").GetComponentsInChildren<Ground>().First();
		Engine.SendTrigger(player.groundTouchDetector.gameObject, ground.GetComponent<Collider2D>(), true);
	}

	static void RivalDies(MatchTests.Opponent rival)
	{
		rival.Client.RPC(1, "FinishGame", PhotonTargets.MasterClient, LoggedUser.Current.UserData.PlayerId, (int)GameManager.WinReason.OpponentsDeath);
		Assert.True(Game.StepUntil(() => GuiGameController.Instance.versusEndDialog.gameObject.activeSelf, 10f));
	}

	[Fact]
	public void A_recorded_ranked_run_is_saved_replayed_in_a_later_game_and_autoplay_goes_on_as_a_bot()
	{
		string data = Game.Start();
		Game.SignIn("recorder@example.com");
		GUILoadoutController loadout = RankedLoadout();
		Assert.True(GameHost.Get<GameObject>(loadout, "replayContainer").activeSelf);
		Assert.Equal("Autoplay (0 available)", GameHost.Get<Text>(loadout, "replayText").text);
		Assert.False(GameHost.Get<Toggle>(loadout, "autoreplayToggle").interactable);

		// Recording: a jump and the first ability in the race, then the rival dies.
		ReplayToggle(loadout, "record").isOn = true;
		Assert.True(AutoplayManager.Instance.IsRecording);
		MatchTests.Opponent rival = Race(loadout);
		Player player = GameManager.MyPlayer;
		Game.Wait(0.5f);
		OnGround(player);
		float jumpAt = player.transform.position.x;
		GameHost.Find<PlayerJumpInput>().JumpInputPressed();
		Game.Wait(0.1f);
		GameHost.Find<PlayerJumpInput>().JumpInputReleased();
		Game.Wait(0.3f);
		player.mana = 100f;
		float abilityAt = player.transform.position.x;
		GameHost.Find<GUIAbilityController>().abilityButton1.onClick.Invoke();
		RivalDies(rival);

		// Saving the record from the end dialog writes it to amd.gmb.
		GUIVersusEndController end = GuiGameController.Instance.versusEndDialog.GetComponent<GUIVersusEndController>();
		Button save = GameHost.Get<Button>(end, "saveLastRecord");
		Assert.True(save.gameObject.activeSelf);
		save.onClick.Invoke();
		Assert.True(File.Exists(Path.Combine(data, "amd.gmb")));

		// The bots the autoplay signs in as, listed in the data folder.
		string botId, botToken;
		lock (Game.Backend.State)
		{
			var bot = Game.Backend.State.CreateAccount("bot@example.com", "secret1");
			bot.EmailVerified = true;
			botId = bot.Id;
			botToken = Game.Backend.State.SignIn(bot);
		}
		File.WriteAllText(Path.Combine(data, "bots.xml"), "<ArrayOfString><string>" + botToken + "</string></ArrayOfString>");

		// A later start, on a device that writes decimals with a comma: the record is offered for
		// autoplay and replayed as it was written in the next ranked game.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Game.Start(data);
			Assert.True(Game.StepUntil(() => NetworkManager.IsConnected && PhotonNetwork.insideLobby, 20f));
			loadout = RankedLoadout();
			Assert.Equal("Autoplay (1 available)", GameHost.Get<Text>(loadout, "replayText").text);
			Toggle autoplay = GameHost.Get<Toggle>(loadout, "autoreplayToggle");
			Assert.True(autoplay.interactable);
			autoplay.isOn = true;
			Assert.True(AutoplayManager.Instance.IsReplaying);
			rival = Race(loadout);
			player = GameManager.MyPlayer;
			Assert.IsType<RecordPlayerController>(player.PlayerController);
			OnGround(player);
			// The jump area pressed meanwhile does not make the replayed runner jump.
			GameHost.Find<PlayerJumpInput>().JumpInputPressed();
			Game.Wait(0.1f);
			Assert.False(player.inJump);
			GameHost.Find<PlayerJumpInput>().JumpInputReleased();
			Assert.True(Game.StepUntil(() => player.inJump));
			Assert.InRange(player.transform.position.x, jumpAt, jumpAt + 0.3f);
			player.mana = 100f;
			Assert.True(Game.StepUntil(() => player.mana < 100f));
			Assert.InRange(player.transform.position.x, abilityAt, abilityAt + 0.3f);
			Assert.Equal(70f, player.mana, 0);

			// After the game the autoplay signs in as a bot and looks for the next game.
			RivalDies(rival);
			Assert.True(Game.StepUntil(() => LoggedUser.Current.UserData.PlayerId == botId, 20f));
			Assert.True(Game.StepUntil(() => GuiGameController.Instance.findingGameDialog.gameObject.activeSelf, 20f));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}
	// Steps the given seconds of game time with the rival standing at x.
	static void Hold(MatchTests.Opponent rival, float x, float seconds)
	{
		for (float t = 0; t < seconds; t += Engine.FrameTime)
		{
			rival.Send(x);
			Game.Wait(Engine.FrameTime);
		}
	}

	[Fact]
	public void Two_enemy_distance_abilities_recorded_at_the_same_rival_distance_are_replayed_the_recorded_time_apart()
	{
		string data = Game.Start();
		Game.SignIn("enemy-recorder@example.com");
		// The versus pair: Thunderbolt and Stun, both recorded at the rival's distance.
		Game.Click(Game.Screen(MenuScreens.MainMenu), "play");
		Game.Click(Game.Screen(MenuScreens.PlayMenu), "ranked");
		Game.Click(Game.Screen(MenuScreens.Loadout), "abilities");
		Game.Wait(0.1f);
		foreach (var type in new[] { BaseAbility.AbilityTypes.Offence1, BaseAbility.AbilityTypes.Offence3 })
			Game.Screen(MenuScreens.AbilityLoadout).GetComponentsInChildren<GUISelectAbilityButtonController>().First(b => b.abilityTypeButton == type).abilityButton.onClick.Invoke();
		MenuNavigationController.Instance.NavigateBack();
		GUILoadoutController loadout = GameHost.Find<GUILoadoutController>();

		// Recording: the rival stands at 40, ahead; the first ability, then the second 2 seconds later.
		ReplayToggle(loadout, "record").isOn = true;
		MatchTests.Opponent rival = Race(loadout);
		Player player = GameManager.MyPlayer;
		Assert.Equal(BaseAbility.AbilityTypes.Offence3, player.Abilities.selectedAbility1);
		Assert.Equal(BaseAbility.AbilityTypes.Offence1, player.Abilities.selectedAbility2);
		Hold(rival, 40f, 0.5f);
		player.mana = 100f;
		GameHost.Find<GUIAbilityController>().abilityButton1.onClick.Invoke();
		Hold(rival, 40f, 2f);
		player.mana = 100f;
		GameHost.Find<GUIAbilityController>().abilityButton2.onClick.Invoke();
		Assert.Equal(GameManager.PlayerGameState.GameInProggress, GameManager.GameState);
		RivalDies(rival);
		GUIVersusEndController end = GuiGameController.Instance.versusEndDialog.GetComponent<GUIVersusEndController>();
		GameHost.Get<Button>(end, "saveLastRecord").onClick.Invoke();
		var events = System.Xml.Linq.XElement.Parse(FileStorage.LoadObjectFromFile<AutoplayManagerData>("amd.gmb").GameRecords.Last()).Descendants("event").Where(e => e.Parent.Name == "enemy-distance-events").ToList();
		Assert.Equal(2, events.Count);
		Assert.Equal(events[0].Attribute("distance").Value, events[1].Attribute("distance").Value);

		// Replaying: both events are at the same distance; the second waits the recorded 2 seconds after the first.
		Game.Start(data);
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected && PhotonNetwork.insideLobby, 20f));
		loadout = RankedLoadout();
		GameHost.Get<Toggle>(loadout, "autoreplayToggle").isOn = true;
		rival = Race(loadout);
		player = GameManager.MyPlayer;
		Assert.IsType<RecordPlayerController>(player.PlayerController);
		player.mana = 100f;
		Assert.True(Game.StepUntil(() => { rival.Send(player.transform.position.x + 5f); return player.Abilities.SelectedAbility1.CooldownProgress > 0; }));
		float first = Time.time;
		player.mana = 100f;
		Assert.True(Game.StepUntil(() => { rival.Send(player.transform.position.x + 5f); return player.Abilities.SelectedAbility2.CooldownProgress > 0; }));
		Assert.InRange(Time.time - first, 1.5f, 2.5f);
	}
}
