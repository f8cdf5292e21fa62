// Training runs: the loadout's training button starts the offline game; the test plays the
// engine's part (ground, coins, potions, checkpoints and obstacles reach the player as triggers).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class TrainingTests
{
	// Signs in and presses Play > Training (then picks the ability, if given, in the ability loadout) > the
	// loadout's training button; steps until the player runs.
	static Player StartTraining(string email, BaseAbility.AbilityTypes? ability = null)
	{
		Game.Start();
		Game.SignIn(email);
		Game.Click(MenuNavigationController.Instance.gameObject, "training");
		// An ability is picked on the loadout's abilities screen, then NavigateBack returns to the
		// loadout, whose training button follows.
		if (ability != null)
		{
			Game.Click(Game.Screen(MenuScreens.Loadout), "abilities");
			Game.Wait(0.1f);
			LoadoutTests.TapAbility(ability.Value);
			MenuNavigationController.Instance.NavigateBack();
		}
		Game.Wait(0.1f);
		GameHost.Find<GUILoadoutController>().trainingButton.onClick.Invoke();
		// The run is ready once the game state is Waiting and the local player exists; that player
		// is returned.
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.Waiting && GameManager.MyPlayer != null));
		return GameManager.MyPlayer;
	}

	// The first active object of the generated map with a T, ahead of the player, as the engine would reach it.
	static T Ahead<T>(Player player, System.Func<T, bool> which = null) where T : Component
	{
		T found = null;
		// Searched anew on each step, as sections appear while the player advances; the lambda
		// stores the nearest match in found, and the test fails if none turns up within the 30
		// given to StepUntil.
		Assert.True(Game.StepUntil(() => (found = Engine.Behaviours.OfType<MonoBehaviour>().Select(b => b.GetComponent<T>())
			.Where(c => c != null && c.gameObject.activeInHierarchy && c.transform.position.x > player.transform.position.x && (which == null || which(c)))
			.OrderBy(c => c.transform.position.x).FirstOrDefault()) != null, 30f), "nothing of " + typeof(T).Name + " ahead");
		return found;
	}

	static void Touch(Player player, Component thing)
	{
		// Sends the player a trigger enter from the thing's collider, as the physics would on
		// contact.
		Engine.SendTrigger(player.gameObject, thing.GetComponent<Collider2D>(), true);
	}

	[Fact]
	public void A_training_run_from_the_loadout_collects_jumps_uses_abilities_stores_a_checkpoint_dies_and_queues_its_result()
	{
		Player player = StartTraining("train-run@example.com");
		GuiGameController gg = GuiGameController.Instance;
		// The account's coins before the run, for the sum checked once the result is queued.
		int coinsBefore = LoggedUser.Current.UserData.Brocoins;

		// The map generator lays its sections end to end from the start section.
		Game.Wait(1f);
		Transform world = GameHost.Get<GameObject>(MapGenerator.Instance, "worldObjectContainer").transform;
		Assert.True(world.childCount >= 2);
		Assert.StartsWith("start", world.GetChild(0).name);
		// The start section sits at 0 and the next at 30, so the start section spans 30.
		Assert.Equal(0f, world.GetChild(0).position.x);
		Assert.Equal(30f, world.GetChild(1).position.x, 1);
		float x = player.transform.position.x;
		Game.Wait(1f);
		// About 6 per second: one second moves the player between 5 and 7.
		Assert.InRange(player.transform.position.x - x, 5f, 7f);

		// Jump: on the ground, the jump area pressed; released on the ground, the jump ends.
		Ground ground = world.GetChild(0).GetComponentInChildren<Ground>();
		// Puts the player on the ground through its ground detector, so the press below starts a
		// jump.
		Engine.SendTrigger(player.groundTouchDetector.gameObject, ground.GetComponent<Collider2D>(), true);
		EventTrigger jumpArea = GameHost.Find<PlayerJumpInput>().GetComponent<EventTrigger>();
		jumpArea.OnPointerDown(new PointerEventData());
		Game.Wait(0.1f);
		Assert.True(player.inJump);
		Assert.True(player.GetComponent<Rigidbody2D>().velocity.y > 0f);
		jumpArea.OnPointerUp(new PointerEventData());
		Game.Wait(0.05f);
		Assert.False(player.inJump);
		Engine.SendTrigger(player.groundTouchDetector.gameObject, ground.GetComponent<Collider2D>(), false);

		// A coin, a mana potion.
		Touch(player, Ahead<Brocoin>(player));
		// Player.Brocoins counts the run's coins, apart from the account's.
		Assert.Equal(1, player.Brocoins);
		// Mana is set to 10 so the potion's gain shows: 10 becomes 60.
		player.mana = 10f;
		ManaPotion potion = Ahead<ManaPotion>(player);
		Touch(player, potion);
		Assert.Equal(60f, player.mana);
		Assert.False(potion.gameObject.activeSelf);

		// The ability buttons: the first (Speed1, boost) costs its mana, starts its cooldown and speeds the run.
		GUIAbilityController abilities = GameHost.Find<GUIAbilityController>();
		abilities.abilityButton1.onClick.Invoke();
		// The ability takes 30 of the 60 mana and starts a cooldown of 10.
		Assert.Equal(30f, player.mana);
		Assert.Equal(10f, player.Abilities.SelectedAbility1.CooldownValue);
		Game.Wait(0.2f);
		Assert.Equal(9f, player.ActualSpeed);

		// A checkpoint, then an obstacle that kills.
		Checkpoint checkpoint = Ahead<Checkpoint>(player);
		Touch(player, checkpoint);
		Assert.Equal(checkpoint.transform.position.x, player.lastCheckpoint.x);
		// Only an obstacle of type KillerObject is touched, skipping ones of other types.
		Touch(player, Ahead<ObstacleObject>(player, o => o.obstacleType == ObstacleObject.ObstacleType.KillerObject));
		Assert.True(player.IsDead);
		Game.Wait(0.1f);
		// After the death the position stops changing: half a second later it is the same.
		float distance = player.transform.position.x;
		Game.Wait(0.5f);
		Assert.Equal(distance, player.transform.position.x);
		// The distance counter shows the metres run and the seconds of the run.
		string[] counter = GameHost.Find<DistanceCounter>().GetComponent<Text>().text.Split(' ');
		// Split on spaces, token 0 is the distance with one decimal and token 3 the run's seconds,
		// at most 0.3 behind gameTime.
		Assert.Equal(distance.ToString("0.0"), counter[0]);
		Assert.InRange(float.Parse(counter[3]), GameManager.Current.gameTime - 0.3f, GameManager.Current.gameTime);

		// The end dialog; the result is queued, the coins and the longest run change.
		Assert.True(Game.StepUntil(() => GameHost.Get<GUIDialog>(gg, "trainingEndDialog").gameObject.activeSelf));
		AzureServiceManagerQueue queue = GameHost.Get<AzureServiceManagerQueue>(AzureServiceManager.Instance, "queue");
		// The result waits in the queue under the updatesoloresults endpoint instead of being
		// sent, as the run is offline.
		Assert.Contains(queue.QueueItems, i => i.Endpoint == "updatesoloresults");
		// The account gains exactly the run's coins.
		Assert.Equal(coinsBefore + player.Brocoins, LoggedUser.Current.UserData.Brocoins);
		// The longest run becomes the distance, within 0.2 below it.
		Assert.InRange(LoggedUser.Current.UserData.LongestRunDistance, distance - 0.2f, distance);
	}

	[Fact]
	public void A_moving_obstacle_goes_along_its_path_and_kills_as_the_others_do()
	{
		Player player = StartTraining("train-moving@example.com");
		LinearObsticleController moving = Ahead<LinearObsticleController>(player);
		// Each end of the path is reached within 3: first to, then from, compared in local
		// position.
		Assert.True(Game.StepUntil(() => (moving.transform.localPosition - moving.to).magnitude < 0.1f, 3f));
		Assert.True(Game.StepUntil(() => (moving.transform.localPosition - moving.from).magnitude < 0.1f, 3f));
		Touch(player, moving);
		Assert.True(player.IsDead);
	}

	// Dies on the next obstacle that kills and steps until the end dialog shows.
	static GUITrainingEndController Die(Player player)
	{
		Touch(player, Ahead<ObstacleObject>(player, o => o.obstacleType == ObstacleObject.ObstacleType.KillerObject));
		GUIDialog dialog = GameHost.Get<GUIDialog>(GuiGameController.Instance, "trainingEndDialog");
		Assert.True(Game.StepUntil(() => dialog.gameObject.activeSelf));
		return dialog.GetComponent<GUITrainingEndController>();
	}

	[Fact]
	public void The_end_dialog_continues_from_the_checkpoint_for_an_ad_then_for_rising_coins_restarts_leaves_and_pause_stops_the_run()
	{
		Player player = StartTraining("train-end@example.com");

		// Pause stops the run, resume lets it go on.
		Game.Click(GuiGameController.Instance.gameObject, "pause");
		// A short wait lets the pause take hold before the position is read.
		Game.Wait(0.1f);
		float x = player.transform.position.x;
		Game.Wait(0.5f);
		Assert.Equal(x, player.transform.position.x);
		Game.Click(GuiGameController.Instance.gameObject, "resume");
		Game.Wait(0.5f);
		Assert.True(player.transform.position.x > x);

		// Without a checkpoint there is no continue; a restart starts over (the challenged device's ad first).
		GUITrainingEndController end = Die(player);
		// Without a checkpoint, none of the continue, ad or coin buttons shows.
		Assert.False(end.fromCheckpointButton.gameObject.activeSelf || end.watchAdButton.gameObject.activeSelf || end.getBrocoinsButton.gameObject.activeSelf);
		int ads = UnityEngine.Advertisements.Advertisement.ShownCount;
		Game.Click(end.gameObject, "restart");
		// The restart shows one ad: ShownCount grows by 1.
		Assert.Equal(ads + 1, UnityEngine.Advertisements.Advertisement.ShownCount);
		Assert.False(player.IsDead);
		// The run begins again at x 2 with gameTime 0.
		Assert.Equal(2f, player.transform.position.x);
		Assert.Equal(0f, GameManager.Current.gameTime);

		// From the checkpoint for coins, 2 more each time; the third attempt since the ad is an ad's, free.
		Checkpoint checkpoint = Ahead<Checkpoint>(player);
		Touch(player, checkpoint);
		// Each pass dies and continues from the checkpoint: the first continue costs 2 coins, the
		// second 4, and the third shows the ad button instead and costs 0.
		foreach (int cost in new[] { 2, 4, 0 })
		{
			end = Die(player);
			Assert.Equal(cost == 0, end.watchAdButton.gameObject.activeSelf);
			if (cost > 0)
				Assert.Equal(cost + " Continue", end.fromCheckpointButton.GetComponentInChildren<Text>().text);
			(cost == 0 ? end.watchAdButton : end.fromCheckpointButton).onClick.Invoke();
			// The player goes back to the checkpoint's x, to 2 decimals.
			Assert.Equal(checkpoint.transform.position.x + 0f, player.transform.position.x, 2);
			// CurrentGameCost holds the latest continue's price, not a sum: 2, 4, then 0 rather
			// than 2, 6, 6.
			Assert.Equal(cost, GameManager.CurrentGameCost);
		}
		Assert.Equal(ads + 2, UnityEngine.Advertisements.Advertisement.ShownCount);
		int coins = LoggedUser.Current.UserData.Brocoins;
		end = Die(player);
		Assert.Equal(coins + player.Brocoins, LoggedUser.Current.UserData.Brocoins);

		// Leaving ends the game and shows the menu.
		Game.Click(end.gameObject, "menu");
		// Menu ends the game, hides the player and shows the main menu.
		Assert.Equal(GameManager.PlayerGameState.NotInGame, GameManager.GameState);
		Assert.False(player.gameObject.activeSelf);
		Assert.True(GameHost.Get<GameObject>(GUIMenuController.Instance, "mainMenuObject").activeSelf);
	}

	[Fact]
	public void Sections_farther_behind_the_camera_than_the_recycle_threshold_go_back_to_the_pool()
	{
		StartTraining("train-recycle@example.com");
		Transform world = GameHost.Get<GameObject>(MapGenerator.Instance, "worldObjectContainer").transform;
		// Sixteen seconds of running take the camera past 90.
		Game.Wait(16f);
		float camera = PlayerCamera.Instance.transform.position.x;
		Assert.True(camera > 90f);
		for (int i = 0; i < world.childCount; i++)
			Assert.InRange(camera - world.GetChild(i).position.x, -100f, 60.5f);
	}

	[Fact]
	public void The_dash_speeds_the_run_only_once_used()
	{
		Game.Start();
		Game.SignIn("train-dash@example.com");
		// Speed2 is set straight on the user data instead of through the loadout screen.
		LoggedUser.Current.UserData.TrainingAbility1 = BaseAbility.AbilityTypes.Speed2;
		Game.Click(MenuNavigationController.Instance.gameObject, "training");
		Game.Wait(0.1f);
		GameHost.Find<GUILoadoutController>().trainingButton.onClick.Invoke();
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.Waiting && GameManager.MyPlayer != null));
		Player player = GameManager.MyPlayer;
		float x = player.transform.position.x;
		Game.Wait(1f);
		// Unused, the dash leaves the normal speed: 5.8 to 6.2 in one second.
		Assert.InRange(player.transform.position.x - x, 5.8f, 6.2f);

		player.mana = 100f;
		GameHost.Find<GUIAbilityController>().abilityButton1.onClick.Invoke();
		x = player.transform.position.x;
		Game.Wait(1f);
		// Used with 100 mana, it takes the player more than 7 in the next second.
		Assert.True(player.transform.position.x - x > 7f);
	}

	[Fact]
	public void Blink_cast_in_a_jump_lands_the_player_on_the_ground_its_distance_ahead()
	{
		Player player = StartTraining("train-blink@example.com", BaseAbility.AbilityTypes.Speed3);
		// Speed3 is the blink, cast to read its distance, ground offset and duration.
		BlinkAbility blink = (BlinkAbility)player.Abilities.SelectedAbility1;
		// The bottom ground of the first world block serves as the ground the jump starts from.
		Ground floor = GameHost.Get<GameObject>(MapGenerator.Instance, "worldObjectContainer").GetComponentInChildren<WorldBlock>().bottom;
		Engine.SendTrigger(player.groundTouchDetector.gameObject, floor.GetComponent<Collider2D>(), true);
		GameHost.Find<PlayerJumpInput>().GetComponent<EventTrigger>().OnPointerDown(new PointerEventData());
		Game.Wait(0.2f);
		Assert.True(player.transform.position.y > 1f);

		player.mana = 100f;
		Vector3 from = player.transform.position;
		GameHost.Find<GUIAbilityController>().abilityButton1.onClick.Invoke();
		Game.Wait(0.1f);
		Assert.Equal(from.x + blink.blinkDistance, player.transform.position.x, 3);
		// With ground under the target, the blink moves the player exactly blinkDistance ahead and
		// puts it at blinkGroundOffset in height.
		Assert.Equal(blink.blinkGroundOffset, player.transform.position.y, 3);

		// Over a gap, with no ground under the spot, the player lands there at its own height and runs on, seen.
		Assert.True(Game.StepUntil(() => blink.CooldownProgress == 0f, 30f));
		// Disabling every EdgeCollider2D of the world leaves no ground under the target spot.
		foreach (EdgeCollider2D edge in GameHost.Get<GameObject>(MapGenerator.Instance, "worldObjectContainer").GetComponentsInChildren<EdgeCollider2D>())
			edge.enabled = false;
		player.mana = 100f;
		from = player.transform.position;
		GameHost.Find<GUIAbilityController>().abilityButton1.onClick.Invoke();
		Game.Wait(0.05f);
		Assert.Equal(from.x + blink.blinkDistance, player.transform.position.x, 3);
		// Without ground, the height stays the one blinked from.
		Assert.Equal(from.y, player.transform.position.y, 3);
		Game.Wait(blink.blinkDuration);
		// Once blinkDuration has passed, the player runs again and its body shows.
		Assert.False(player.isStopped);
		Assert.True(player.Character.Body.activeSelf);
	}

	[Fact]
	public void Leaving_a_run_for_the_menu_goes_back_online_and_the_queued_result_reaches_the_service()
	{
		Player player = StartTraining("train-online@example.com");
		string me = LoggedUser.Current.UserData.PlayerId;
		Game.Wait(2f);
		GUITrainingEndController end = Die(player);
		float distance = LoggedUser.Current.UserData.LongestRunDistance;
		// The run is played in Photon's offline mode.
		Assert.True(PhotonNetwork.offlineMode);
		// Twelve seconds later the backend still has no longest run: the result stays queued while
		// offline.
		Game.Wait(12f);
		lock (Game.Backend.State)
			Assert.Equal(0f, Game.Backend.State.AccountById(me).LongestRunDistance);

		Game.Click(end.gameObject, "menu");
		// Menu leaves offline mode; the test waits until connected and inside the lobby, up to 20.
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected && PhotonNetwork.insideLobby, 20f));
		// The queued result then reaches the backend, up to 30.
		Assert.True(Game.StepUntil(() => { lock (Game.Backend.State) return Game.Backend.State.AccountById(me).LongestRunDistance > 0f; }, 30f));
		lock (Game.Backend.State)
			Assert.Equal(distance, Game.Backend.State.AccountById(me).LongestRunDistance, 1);
		AzureServiceManagerQueue queue = GameHost.Get<AzureServiceManagerQueue>(AzureServiceManager.Instance, "queue");
		Assert.True(Game.StepUntil(() => !queue.QueueItems.Any(i => i.Endpoint == "updatesoloresults")));
	}

	[Fact]
	public void On_a_device_that_writes_decimals_with_a_comma_the_runs_distance_and_the_sprints_time_reach_the_service()
	{
		string email = "train-comma-" + System.Guid.NewGuid().ToString("N") + "@example.com";
		Game.CreateAccount(email, "secret1");
		Quest sprint;
		lock (Game.Backend.State)
		{
			sprint = Game.Backend.State.AccountByEmail(email).Quests.Single(q => q.QuestType == (int)DailyQuest.QuestType.TimeChallenge);
			// With 10 required, about 2 seconds of running at some 6 per second completes the time
			// challenge, so its run time gets recorded.
			sprint.RequiredRunDistance = 10f;
		}
		CultureInfo culture = CultureInfo.CurrentCulture;
		// de-DE writes decimals with a comma; the finally block puts back the thread's culture so
		// other tests keep theirs.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Player player = StartTraining(email);
			string me = LoggedUser.Current.UserData.PlayerId;
			Game.Wait(2f);
			GUITrainingEndController end = Die(player);
			float distance = LoggedUser.Current.UserData.LongestRunDistance;
			float time = LoggedUser.Current.UserData.DailyQuests.Single(q => q.GetQuestType() == DailyQuest.QuestType.TimeChallenge).RunTime;
			Assert.True(time > 0f);

			Game.Click(end.gameObject, "menu");
			Assert.True(Game.StepUntil(() => { lock (Game.Backend.State) return Game.Backend.State.AccountById(me).LongestRunDistance > 0f; }, 40f));
			lock (Game.Backend.State)
				Assert.Equal((distance, time), (Game.Backend.State.AccountById(me).LongestRunDistance, sprint.RunTime));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}
}
