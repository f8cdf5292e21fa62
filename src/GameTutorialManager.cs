using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the tutorial: its TutorialStep children in child order, starting at UserData.TutorialStep.
/// A step shows its highlights and its help texts one after another through the tutorial guide,
/// and ends when the game reports it done (ProcessTutorialStep with its type); calls naming any
/// other step are ignored. Progress is saved after steps marked SaveProgress, so a restart resumes
/// after the last of them. After the last step the tutorial is over and TutorialActive cleared.
/// </summary>
public class GameTutorialManager : MonoBehaviour
{
	public enum TutorialStepEnum
	{
		/// <summary>
		/// A tutorial run; done when the first tutorial quest is complete (Player.FinishRun).
		/// </summary>
		SoloRunFirstQuest,

		/// <summary>
		/// Done when all three tutorial quests are complete (Player.FinishRun).
		/// </summary>
		SoloRunFinishQuests,

		/// <summary>
		/// Signing in or creating an account; the scene reports it done (TutorialStepProcessCall).
		/// </summary>
		SignIn,

		/// <summary>
		/// Done when the backend takes the new nickname (GUISettingsController), started again when it
		/// refuses.
		/// </summary>
		SetNickName,

		/// <summary>
		/// Done when an item is bought (GUILoadoutCustomizationItemMenu).
		/// </summary>
		BuyItemIntroduction
	}

	private static GameTutorialManager instance;

	[SerializeField]
	private GUITutorialGuideController tutorialGuide;

	/// <summary>
	/// Seconds each help text stays before the next one.
	/// </summary>
	[SerializeField]
	private float helpTextTime;

	/// <summary>
	/// Placed on a step's HiglightClickObject while the step runs; optional.
	/// </summary>
	[SerializeField]
	private GameObject clickHighlighterPrefab;

	private TutorialStep[] tutorialSteps;

	private int currentStepIndex = -1;

	private Coroutine helpTextRutine;

	public static GameTutorialManager Instance
	{
		get { return instance; }
	}

	private TutorialStep CurrentStep
	{
		get
		{
			if (this.currentStepIndex >= 0 && this.currentStepIndex < this.tutorialSteps.Length)
			{
				return this.tutorialSteps[this.currentStepIndex];
			}
			return null;
		}
	}

	private void Awake()
	{
		instance = this;
		this.tutorialSteps = GetComponentsInChildren<TutorialStep>(true);
	}

	/// <summary>
	/// The three quests of the tutorial runs, read by index in Player: 0 ends the first run at its
	/// distance, 1 asks for brocoins and 2 for a distance within a time in a later run.
	/// </summary>
	public static List<DailyQuest> GetTutorialQuests()
	{
		return new List<DailyQuest>()
		{
			CreateTutorialQuest(1, "First steps", DailyQuest.QuestType.RunSingleAny, "100", 0, 100f, 0f),
			CreateTutorialQuest(2, "Coin collector", DailyQuest.QuestType.BrocoinCountAny, "200", 5, 0f, 0f),
			CreateTutorialQuest(3, "Against the clock", DailyQuest.QuestType.TimeChallenge, "300", 0, 200f, 60f)
		};
	}

	private static DailyQuest CreateTutorialQuest(int id, string title, DailyQuest.QuestType type, string reward, int brocoins, float distance, float time)
	{
		return new DailyQuest()
		{
			QuestId = id,
			Title = title,
			Created = DateTime.UtcNow,
			QuestCompletitionType = (int)type,
			QuestRewardType = (int)DailyQuest.RewardType.Brocoins,
			RewardValue = reward,
			RequiredAbility1 = -1,
			RequiredAbility2 = -1,
			RequiredBrocoinCount = brocoins,
			RequiredRunCount = 1,
			RequiredRunDistance = distance,
			RequiredRunTime = time
		};
	}

	/// <summary>
	/// Starts the step saved in UserData, first giving the user the tutorial quests if it has none.
	/// </summary>
	public void InitializeTutorial()
	{
		if (LoggedUser.Current.UserData.DailyQuests.Count == 0)
		{
			LoggedUser.Current.UserData.DailyQuests = GetTutorialQuests();
		}

		for (int i = 0; i < this.tutorialSteps.Length; i++)
		{
			this.HideStep(this.tutorialSteps[i]);
		}

		this.StartStep(LoggedUser.Current.UserData.TutorialStep);
	}

	/// <summary>
	/// Ends the current step if it is of this type and goes on with the next one.
	/// </summary>
	public void ProcessTutorialStep(TutorialStepEnum step)
	{
		this.ProcessStep(step, this.currentStepIndex + 1);
	}

	/// <summary>
	/// Ends the current step if it is of this type and goes on with the first step of type skipTo.
	/// </summary>
	public void ProcessTutorialStep(TutorialStepEnum step, TutorialStepEnum skipTo)
	{
		int skipToIndex = this.tutorialSteps.Length;
		for (int i = this.tutorialSteps.Length - 1; i >= 0; i--)
		{
			if (this.tutorialSteps[i].TutorialStepType == skipTo)
			{
				skipToIndex = i;
			}
		}

		this.ProcessStep(step, skipToIndex);
	}

	/// <summary>
	/// Starts the current step over if it is of this type, e.g. after a refused nickname.
	/// </summary>
	public void ReInitializeTutorialStep(TutorialStepEnum step)
	{
		TutorialStep currentStep = this.CurrentStep;
		if (currentStep != null && currentStep.TutorialStepType == step)
		{
			this.HideStep(currentStep);
			this.StartStep(this.currentStepIndex);
		}
	}

	private void ProcessStep(TutorialStepEnum stepType, int nextStepIndex)
	{
		TutorialStep step = this.CurrentStep;
		if (step == null || step.TutorialStepType != stepType)
		{
			return;
		}

		step.onStepProcess.Invoke();
		this.HideStep(step);
		step.onStepEnd.Invoke();

		if (step.SaveProgress)
		{
			LoggedUser.Current.UserData.TutorialStep = nextStepIndex;
			LoggedUser.Current.SaveUser();
		}

		this.StartStep(nextStepIndex);
	}

	private void StartStep(int stepIndex)
	{
		this.currentStepIndex = stepIndex;

		TutorialStep step = this.CurrentStep;
		if (step == null)
		{
			this.FinishTutorial();
			return;
		}

		if (step.HiglightObject != null)
		{
			step.HiglightObject.SetActive(true);
		}

		if (step.HiglightClickObject != null && this.clickHighlighterPrefab != null)
		{
			step.ClickHighlighterObject = Instantiate<GameObject>(this.clickHighlighterPrefab);
			step.ClickHighlighterObject.transform.SetParent(step.HiglightClickObject.transform, false);
		}

		step.onStepStart.Invoke();

		// onStepStart may already have ended the step.
		if (this.CurrentStep == step)
		{
			this.helpTextRutine = StartCoroutine(this.HelpTextRutine(step));
		}
	}

	private void HideStep(TutorialStep step)
	{
		if (this.helpTextRutine != null && step == this.CurrentStep)
		{
			StopCoroutine(this.helpTextRutine);
			this.helpTextRutine = null;
		}

		if (step.HiglightObject != null)
		{
			step.HiglightObject.SetActive(false);
		}

		if (step.ClickHighlighterObject != null)
		{
			Destroy(step.ClickHighlighterObject);
			step.ClickHighlighterObject = null;
		}
	}

	private IEnumerator HelpTextRutine(TutorialStep step)
	{
		// A frame first, so that a guide the step's start has just shown has started.
		yield return null;

		for (int i = 0; i < step.HelpText.Length; i++)
		{
			this.tutorialGuide.SetGuidenceText(step.HelpText[i]);
			yield return new WaitForSeconds(this.helpTextTime);
		}

		this.helpTextRutine = null;

		if (step.AutoProcessStepAfterHelp)
		{
			this.ProcessTutorialStep(step.TutorialStepType);
		}
	}

	private void FinishTutorial()
	{
		this.currentStepIndex = -1;

		LoggedUser.Current.UserData.TutorialActive = false;
		LoggedUser.Current.UserData.TutorialStep = 0;
		LoggedUser.Current.SaveUser();
	}
}
