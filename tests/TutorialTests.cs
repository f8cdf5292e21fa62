// The tutorial, from the sign-in dialog's tutorial button: its steps, the tutorial runs with the AI
// guide, its quests, the sign-in, the nickname, the first purchase and its end.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Step = GameTutorialManager.TutorialStepEnum;

public class TutorialTests
{
	// Steps for the given game seconds, playing the engine's part: each trigger of the map (coins,
	// potions, the tutorial's next-block marks, the AI's zones) that a runner passes reaches it.
	internal static void Run(float seconds, params Player[] runners)
	{
		Dictionary<Player, float> last = runners.ToDictionary(p => p, p => p.transform.position.x);
		for (float t = 0; t < seconds; t += Engine.FrameTime)
		{
			Engine.Step();
			System.Threading.Thread.Sleep(1);
			Transform world = GameHost.Get<GameObject>(MapGenerator.Instance, "worldObjectContainer").transform;
			Collider2D[] triggers = world.GetComponentsInChildren<Collider2D>().Where(c => c.isTrigger && c.gameObject.activeInHierarchy).ToArray();
			foreach (Player p in runners)
			{
				float x = p.transform.position.x;
				foreach (Collider2D c in triggers.Where(c => c.transform.position.x > last[p] && c.transform.position.x <= x))
					Engine.SendTrigger(p.gameObject, c, true);
				last[p] = x;
			}
		}
	}

	static TutorialStep CurrentStep()
	{
		TutorialStep[] steps = GameTutorialManager.Instance.GetComponentsInChildren<TutorialStep>(true);
		int i = GameHost.Get<int>(GameTutorialManager.Instance, "currentStepIndex");
		return i >= 0 && i < steps.Length ? steps[i] : null;
	}

	// Runs until the runner has passed the first active T of the map (the engine sends its trigger then).
	static T Pass<T>(Player runner, params Player[] runners) where T : Component
	{
		T zone = null;
		for (int i = 0; i < 1500 && (zone == null || runner.transform.position.x <= zone.transform.position.x); i++)
		{
			Run(Engine.FrameTime, runners);
			zone = zone ?? Engine.Behaviours.OfType<T>().FirstOrDefault(z => z.gameObject.activeInHierarchy);
		}
		Assert.True(zone != null && runner.transform.position.x > zone.transform.position.x, "no " + typeof(T).Name + " passed");
		return zone;
	}

	// Runs the given seconds into the tutorial guide's zone: time slows and the AI's speech bubble shows its
	// action button, whose tap resumes time and brings the jump area back.
	static void Guidance(float seconds, Player me, Player ai)
	{
		Run(seconds, me, ai);
		Assert.True(Game.StepUntil(() => Time.timeScale == 0.3f));
		Assert.False(GuiGameController.Instance.jumpAreaButton.activeSelf);
		Assert.True(GameHost.Get<UnityEngine.UI.Button>(ai.speechController, "actionButton").gameObject.activeInHierarchy);
		Game.Click(ai.speechController.gameObject, "actionButton");
		Assert.True(Game.StepUntil(() => Time.timeScale == 1f));
		Assert.True(GuiGameController.Instance.jumpAreaButton.activeSelf && !ai.speechController.gameObject.activeSelf);
	}

	// A new start; the sign-in dialog's tutorial button starts the tutorial run.
	static void StartTutorial()
	{
		Game.Start();
		Assert.True(Game.StepUntil(() => GuiGameController.Instance.signinDialog.gameObject.activeSelf));
		Game.Click(GuiGameController.Instance.signinDialog.gameObject, "tutorial");
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.Waiting));
	}

	[Fact]
	public void The_AI_guide_jumps_uses_its_ability_and_follows_by_its_zones_and_a_restart_lays_the_map_again()
	{
		StartTutorial();
		Player me = GameManager.MyPlayer, ai = GameManager.Current.TutotrialPlayer;
		Ground ground = GameHost.Get<GameObject>(MapGenerator.Instance, "worldObjectContainer").GetComponentsInChildren<Ground>().First();
		Engine.SendTrigger(ai.groundTouchDetector.gameObject, ground.GetComponent<Collider2D>(), true);

		// The guide's zone slows time for guidance; the action button of the AI's speech bubble resumes it.
		Guidance(6f, me, ai);

		// A jump zone: the AI on the ground jumps.
		Run(2f, me, ai);
		Assert.False(ai.inJump);
		Pass<AIJumpControl>(ai, me, ai);
		Game.Wait(0.05f);
		Assert.True(ai.inJump);

		// An ability zone: the AI uses its first ability.
		Assert.Equal(0f, ai.Abilities.SelectedAbility1.CooldownValue);
		Pass<AIAbilityControl>(ai, me, ai);
		Assert.True(ai.Abilities.SelectedAbility1.CooldownValue > 0f);

		// A follow zone: the AI falls back to 2 m behind the player.
		Assert.True(ai.transform.position.x > me.transform.position.x);
		Pass<AIFollowControl>(ai, me, ai);
		Run(3f, me, ai);
		Assert.Equal(2f, me.transform.position.x - ai.transform.position.x, 0);

		// A restart from the pause dialog lays the tutorial's map again.
		Game.Click(GuiGameController.Instance.gameObject, "pause");
		Game.Click(GameHost.Get<GUIDialog>(GuiGameController.Instance, "pauseDialog").gameObject, "restart");
		Transform world = GameHost.Get<GameObject>(MapGenerator.Instance, "worldObjectContainer").transform;
		Assert.True(Game.StepUntil(() => world.childCount >= 2, 2f));
		Assert.StartsWith("start", world.GetChild(0).name);
		Assert.StartsWith("tutorial0", world.GetChild(1).name);
	}

	[Fact]
	public void A_tutorial_run_that_ends_the_first_quest_with_the_others_done_ends_once()
	{
		StartTutorial();
		// The third quest was done before: the first quest's 100 m with the coins end all three.
		LoggedUser.Current.UserData.DailyQuests[2].IsComplete = true;
		int coins = LoggedUser.Current.UserData.Brocoins;
		Player me = GameManager.MyPlayer, ai = GameManager.Current.TutotrialPlayer;
		Run(5f, me, ai);
		Guidance(1f, me, ai);
		Run(16f, me, ai);
		Assert.True(LoggedUser.Current.UserData.DailyQuests.All(q => q.IsComplete));

		// The run's result is sent once, its coins counted once.
		AzureServiceManagerQueue queue = GameHost.Get<AzureServiceManagerQueue>(AzureServiceManager.Instance, "queue");
		Assert.Single(queue.QueueItems, i => i.Endpoint == "updatesoloresults");
		Assert.Equal(coins + me.Brocoins - GameManager.CurrentGameCost, LoggedUser.Current.UserData.Brocoins);
	}

	[Fact]
	public void The_tutorial_runs_with_the_guide_then_asks_for_sign_in_and_nickname()
	{
		Game.Start();
		Assert.True(Game.StepUntil(() => GuiGameController.Instance.signinDialog.gameObject.activeSelf));
		GUIDialog end = GameHost.Get<GUIDialog>(GuiGameController.Instance, "trainingEndDialog");
		UnityEngine.UI.Text guide = GameHost.Get<UnityEngine.UI.Text>(GuiGameController.Instance, "tutorialGuideText");

		// The tutorial button: the first step starts a tutorial run with the AI guide ahead and the tutorial quests.
		Game.Click(GuiGameController.Instance.signinDialog.gameObject, "tutorial");
		Assert.Equal(Step.SoloRunFirstQuest, CurrentStep().TutorialStepType);
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.Waiting));
		Assert.Equal(3, LoggedUser.Current.UserData.DailyQuests.Count);
		Player me = GameManager.MyPlayer, ai = GameManager.Current.TutotrialPlayer;
		Run(1f, me, ai);
		Assert.Equal("Tap and hold to jump.", guide.text);
		Run(4f, me, ai);
		Assert.Equal(3f, ai.transform.position.x - me.transform.position.x, 0);
		Guidance(1f, me, ai);

		// 100 m end the first quest and the run; coins of the tutorial blocks count.
		Run(16f, me, ai);
		Assert.True(LoggedUser.Current.UserData.DailyQuests[0].IsComplete);
		Assert.True(me.Brocoins >= 5);
		Assert.Equal(Step.SoloRunFinishQuests, CurrentStep().TutorialStepType);

		// A second run of 200 m within the minute ends the quests; the sign-in step shows its button.
		Assert.True(Game.StepUntil(() => end.gameObject.activeSelf));
		Game.Click(end.gameObject, "restart");
		Guidance(6f, me, ai);
		Run(36f, me, ai);
		Assert.True(LoggedUser.Current.UserData.DailyQuests.All(q => q.IsComplete));
		Assert.Equal(Step.SignIn, CurrentStep().TutorialStepType);
		Assert.Equal(2, LoggedUser.Current.UserData.TutorialStep);
		Assert.True(CurrentStep().HiglightObject.activeSelf);
		Assert.True(Game.StepUntil(() => end.gameObject.activeSelf));
		Game.Click(end.gameObject, "menu");

		// Signing in ends that step; the nickname dialog follows.
		Game.SignIn("tutorial@example.com");
		Assert.True(LoggedUser.Current.UserData.TutorialActive);
		Assert.Equal(Step.SetNickName, CurrentStep().TutorialStepType);
		GameObject nickname = GameHost.Get<GUIDialog>(GuiGameController.Instance, "changeNicknameDialog").gameObject;
		Assert.True(nickname.activeSelf);

		// The nickname entered ends that step; the store follows for the first purchase.
		nickname.GetComponentInChildren<UnityEngine.UI.InputField>().text = "Tutee";
		Game.Click(nickname, "ok");
		Assert.True(Game.StepUntil(() => CurrentStep() != null && CurrentStep().TutorialStepType == Step.BuyItemIntroduction));
		Assert.False(nickname.activeSelf);
		Assert.Equal(4, LoggedUser.Current.UserData.TutorialStep);
		Assert.True(MenuNavigationController.Instance.IsActive(MenuScreens.StoreMenu));

		// The first purchase ends the tutorial, and the end is saved.
		StoreTests.OpenItem(ItemDescriptor.ItemType.HatAndHair, "hat_01");
		StoreTests.Tap(StoreTests.ItemMenu, "buyButton");
		Game.Click(StoreTests.Dialog("buyItemDialog"), "buy");
		Assert.True(Game.StepUntil(() => !LoggedUser.Current.UserData.TutorialActive));
		Assert.Null(CurrentStep());
		UserData saved = FileStorage.LoadObjectFromFile<UserData>("pd.fc");
		Assert.False(saved.TutorialActive);
		Assert.Equal("Tutee", saved.PlayerNick);
	}
}
