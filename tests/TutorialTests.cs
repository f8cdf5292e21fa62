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
	public static void Run(float seconds, params Player[] runners)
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

		// 100 m end the first quest and the run; coins of the tutorial blocks count.
		Run(16f, me, ai);
		Assert.True(LoggedUser.Current.UserData.DailyQuests[0].IsComplete);
		Assert.True(me.Brocoins >= 5);
		Assert.Equal(Step.SoloRunFinishQuests, CurrentStep().TutorialStepType);

		// A second run of 200 m within the minute ends the quests; the sign-in step shows its button.
		Assert.True(Game.StepUntil(() => end.gameObject.activeSelf));
		Game.Click(end.gameObject, "restart");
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
		Assert.True(GameHost.Get<GUIDialog>(GuiGameController.Instance, "changeNicknameDialog").gameObject.activeSelf);
	}
}
