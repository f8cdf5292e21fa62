/*
 * Holds one daily quest's targets and stored progress, and updates that progress from the local
 * player's run. LoadQuest fills the fields from a JSON object. During a run, ProcessQuestOnRun
 * catches the moment a timed distance is passed, and ProcessQuestAfterRun then adds the run's
 * result to the stored counters and may set IsComplete. ResetQuest clears the per-run private
 * state between runs, and GetQuestXmlRunData reports that state as an XML fragment.
 * GetQuestDescription and GetQuestProgress turn the same fields into display text, both choosing
 * by the quest type stored as a plain int.
 */
using System;
using System.Globalization;
using UnityEngine;

[Serializable]
public class DailyQuest
{
	/// <summary>
	/// Values match the int kept in QuestCompletitionType, which GetQuestType casts to this enum; a
	/// number outside 1–20 matches no case in the switches below.
	/// </summary>
	public enum QuestType
	{
		TimeChallenge = 1,
		RunCountAny = 2,
		RunCountRanked = 3,
		RunTotalAny = 4,
		RunTotalRanked = 5,
		RunTotalRankedWin = 6,
		RunSingleAny = 7,
		RunSingleRanked = 8,
		RunSingleRankedWin = 9,
		RunCountRankedWin = 10,
		RunCountRankedWinSpecific = 11,
		RunCountRankedWinStreak = 12,
		RunCountRankedWinStreakSpecific = 13,
		RunCountDistanceAny = 14,
		RunCountDistanceRanked = 15,
		RunCountDistanceRankedWin = 16,
		RankedDistanceWin = 17,
		BrocoinCountAny = 18,
		BrocoinCountRanked = 19,
		BrocoinCountRankedWin = 20
	}

	/// <summary>
	/// Values match the int kept in QuestRewardType, which GetRewardType casts to this enum.
	/// </summary>
	public enum RewardType
	{
		Brocoins = 1,
		StoreItem = 2
	}

	/// <summary>
	/// Loaded from "questacquired" and set by ProcessQuestAfterRun when the target is met; once
	/// true, ProcessQuestAfterRun no longer changes any progress.
	/// </summary>
	public bool IsComplete { get; set; }

	public DateTime Created { get; set; }

	public int QuestRewardType { get; set; }

	public string RewardValue { get; set; }

	public string Title { get; set; }

	/// <summary>
	/// LoadQuest copies IsComplete here, so a loaded quest counts as claimed exactly when it was
	/// loaded as complete.
	/// </summary>
	public bool IsClaimed { get; set; }

	public int QuestId { get; set; }

	public int QuestCompletitionType { get; set; }

	/// <summary>
	/// -1 when the loaded data holds null for the ability.
	/// </summary>
	public int RequiredAbility1 { get; set; }

	public int RequiredAbility2 { get; set; }

	/// <summary>
	/// Targets: LoadQuest only overwrites these when the data has a value, so a null field keeps
	/// whatever the object held before, which is 0 on a new object.
	/// </summary>
	public int RequiredBrocoinCount { get; set; }

	public int RequiredRunCount { get; set; }

	public float RequiredRunDistance { get; set; }

	public float RequiredRunTime { get; set; }

	/// <summary>
	/// Progress kept across runs, loaded from the data and advanced by ProcessQuestAfterRun;
	/// RunTime holds the best captured time, with 0 meaning none yet.
	/// </summary>
	public int BrocoinCount { get; set; }

	public int RunCount { get; set; }

	public float RunDistance { get; set; }

	public float RunTime { get; set; }

	/// <summary>
	/// Per-run values: runTime is the game time at which the player passed RequiredRunDistance,
	/// valid only while runTimeCaptured is true; runDistance is the distance read at the end of the
	/// last run.
	/// </summary>
	private float runTime { get; set; }

	private bool runTimeCaptured { get; set; }

	private float runDistance { get; set; }

	/// <summary>
	/// The player's Brocoins value read at the end of the last BrocoinCountAny run.
	/// </summary>
	private int brocoinCount { get; set; }

	public RewardType GetRewardType()
	{
		return (RewardType)QuestRewardType;
	}

	public QuestType GetQuestType()
	{
		return (QuestType)QuestCompletitionType;
	}

	/// <summary>
	/// Call before each run. Clearing runTimeCaptured lets ProcessQuestOnRun capture a new time,
	/// and zeroing runDistance keeps the previous run's distance out of GetQuestXmlRunData. runTime
	/// and brocoinCount are left alone because each is set again before it is read.
	/// </summary>
	public void ResetQuest()
	{
		runTimeCaptured = false;
		runDistance = 0f;
	}

	/// <summary>
	/// Only TimeChallenge has work to do while the run is in progress.
	/// </summary>
	public void ProcessQuestOnRun()
	{
		switch (GetQuestType())
		{
		case QuestType.TimeChallenge:
			// Latches on the first call in which the player's x position is past
			// RequiredRunDistance; later calls in the same run keep that first time. Example: with
			// RequiredRunDistance 500, the call where x first reads 500.3 stores the current
			// gameTime.
			if (!runTimeCaptured && GameManager.MyPlayer.transform.position.x > RequiredRunDistance)
			{
				Debug.LogError("Time captured distance set to:" + RequiredRunDistance);
				runTimeCaptured = true;
				runTime = GameManager.Current.gameTime;
			}
			break;
		case QuestType.RunCountAny:
		case QuestType.RunCountRanked:
		case QuestType.RunTotalAny:
		case QuestType.RunTotalRanked:
		case QuestType.RunTotalRankedWin:
		case QuestType.RunSingleAny:
		case QuestType.RunSingleRanked:
		case QuestType.RunSingleRankedWin:
		case QuestType.RunCountRankedWin:
		case QuestType.RunCountRankedWinSpecific:
		case QuestType.RunCountRankedWinStreak:
		case QuestType.RunCountRankedWinStreakSpecific:
		case QuestType.RunCountDistanceAny:
		case QuestType.RunCountDistanceRanked:
		case QuestType.RunCountDistanceRankedWin:
		case QuestType.RankedDistanceWin:
		case QuestType.BrocoinCountAny:
		case QuestType.BrocoinCountRanked:
		case QuestType.BrocoinCountRankedWin:
			break;
		}
	}

	/// <summary>
	/// Adds the finished run to the stored progress and does nothing once IsComplete is set. For
	/// RunCountAny and RunTotalAny, each call counts as one run, so calling it twice for the same
	/// run counts that run twice.
	/// </summary>
	public void ProcessQuestAfterRun()
	{
		if (!IsComplete)
		{
			switch (GetQuestType())
			{
			case QuestType.TimeChallenge:
				// Keeps the fastest time: a captured time replaces RunTime when it is lower, or
				// when RunTime is still 0. Example: RunTime 31.2, a new 28.4 and RequiredRunTime
				// 30 give RunTime 28.4 and complete the quest; a later 29.0 would not replace it.
				if (runTimeCaptured && (runTime < RunTime || RunTime == 0f))
				{
					RunTime = runTime;
					if (RunTime <= RequiredRunTime)
					{
						IsComplete = true;
					}
				}
				break;
			// Every finished run counts, whatever its distance.
			case QuestType.RunCountAny:
				RunCount++;
				if (RunCount >= RequiredRunCount)
				{
					IsComplete = true;
				}
				break;
			case QuestType.RunCountRanked:
				break;
			case QuestType.RunTotalAny:
			case QuestType.RunTotalRanked:
			case QuestType.RunTotalRankedWin:
				// All three total types record the run total in runDistance for
				// GetQuestXmlRunData, but only RunTotalAny adds it to RunDistance here. Example:
				// RunDistance 1800, run total 350 and target 2000 give 2150, which completes the
				// quest.
				runDistance = GameManager.MyPlayer.RunTotal;
				if (GetQuestType() == QuestType.RunTotalAny)
				{
					RunDistance += runDistance;
					if (RunDistance >= RequiredRunDistance)
					{
						IsComplete = true;
					}
				}
				break;
			case QuestType.RunSingleAny:
				// Uses the player's x position at the end of the run; RunDistance is written only
				// when the target is reached, so shorter runs leave it unchanged.
				runDistance = GameManager.MyPlayer.transform.position.x;
				if (runDistance >= RequiredRunDistance)
				{
					RunDistance = runDistance;
					IsComplete = true;
				}
				break;
			case QuestType.RunSingleRanked:
				break;
			case QuestType.RunSingleRankedWin:
				break;
			case QuestType.RunCountRankedWin:
				break;
			case QuestType.RunCountRankedWinSpecific:
				break;
			case QuestType.RunCountRankedWinStreak:
				break;
			case QuestType.RunCountRankedWinStreakSpecific:
				break;
			case QuestType.RunCountDistanceAny:
				// Counts only runs that end at or past RequiredRunDistance. Example: with target
				// 1000, three runs required and RunCount starting at 0, runs ending at 1200, 800
				// and 1050 leave RunCount at 2.
				runDistance = GameManager.MyPlayer.transform.position.x;
				if (runDistance >= RequiredRunDistance)
				{
					RunCount++;
					if (RunCount >= RequiredRunCount)
					{
						IsComplete = true;
					}
				}
				break;
			case QuestType.RunCountDistanceRanked:
				break;
			case QuestType.RunCountDistanceRankedWin:
				break;
			case QuestType.RankedDistanceWin:
				break;
			case QuestType.BrocoinCountAny:
				// A run counts when the player's Brocoins value at the end is at least
				// RequiredBrocoinCount. Progress is kept in RunCount rather than BrocoinCount, so
				// RequiredRunCount qualifying runs are needed; with RequiredRunCount 0 or 1, the
				// first qualifying run completes the quest.
				brocoinCount = GameManager.MyPlayer.Brocoins;
				if (brocoinCount >= RequiredBrocoinCount)
				{
					RunCount++;
					if (RunCount >= RequiredRunCount)
					{
						IsComplete = true;
					}
				}
				break;
			case QuestType.BrocoinCountRanked:
				break;
			case QuestType.BrocoinCountRankedWin:
				break;
			}
		}
	}

	/// <summary>
	/// Reads one quest from parsed JSON. If "created" does not parse, TryParse leaves result at
	/// DateTime.MinValue before the UTC conversion.
	/// </summary>
	public void LoadQuest(JSONObject data)
	{
		DateTime result;
		DateTime.TryParse(data["created"].str, out result);
		IsComplete = data["questacquired"].b;
		Created = result.ToUniversalTime();
		QuestRewardType = (int)data["rewardtype"].n;
		RewardValue = data["rewardvalue"].str;
		Title = data["title"].str;
		IsClaimed = IsComplete;
		QuestId = (int)data["questid"].f;
		QuestCompletitionType = (int)data["questtype"].f;
		// A null ability becomes -1 rather than 0.
		if (!data["requiredability1"].IsNull)
		{
			RequiredAbility1 = (int)data["requiredability1"].f;
		}
		else
		{
			RequiredAbility1 = -1;
		}
		if (!data["requiredability2"].IsNull)
		{
			RequiredAbility2 = (int)data["requiredability2"].f;
		}
		else
		{
			RequiredAbility2 = -1;
		}
		if (!data["requiredbrocoincount"].IsNull)
		{
			RequiredBrocoinCount = (int)data["requiredbrocoincount"].f;
		}
		if (!data["requiredruncount"].IsNull)
		{
			RequiredRunCount = (int)data["requiredruncount"].f;
		}
		if (!data["requiredrundistance"].IsNull)
		{
			RequiredRunDistance = data["requiredrundistance"].f;
		}
		if (!data["requiredruntime"].IsNull)
		{
			RequiredRunTime = data["requiredruntime"].f;
		}
		// Progress fields are read whether or not they are null, unlike the targets above.
		BrocoinCount = (int)data["brocoincount"].f;
		RunCount = (int)data["runcount"].f;
		RunDistance = data["rundistance"].f;
		RunTime = data["runtime"].f;
	}

	/// <summary>
	/// Returns an empty string unless there is run data to report. A TimeChallenge reports its time
	/// only if the time was captured this run. The three total types report runDistance as set by
	/// ProcessQuestAfterRun, which is 0 after ResetQuest. Example: QuestId 7 and runDistance 350.5
	/// give &lt;quest id="7" distance="350.5" /&gt;.
	/// </summary>
	public string GetQuestXmlRunData()
	{
		string result = string.Empty;
		if (GetQuestType() == QuestType.TimeChallenge && runTimeCaptured)
		{
			// Values are formatted with the invariant culture, so the decimal separator is a point.
			result = string.Format(CultureInfo.InvariantCulture, "<quest id=\"{0}\" time=\"{1}\" />", QuestId, runTime);
		}
		else if (GetQuestType() == QuestType.RunTotalAny || GetQuestType() == QuestType.RunTotalRanked || GetQuestType() == QuestType.RunTotalRankedWin)
		{
			result = string.Format(CultureInfo.InvariantCulture, "<quest id=\"{0}\" distance=\"{1}\" />", QuestId, runDistance);
		}
		return result;
	}

	/// <summary>
	/// The numbers come from the Required* fields and are formatted with the current culture; a
	/// type outside 1–20 returns "Not implemented".
	/// </summary>
	public string GetQuestDescription()
	{
		switch (GetQuestType())
		{
		case QuestType.TimeChallenge:
			return string.Format("Run {0}m under {1}s in any play mode.", RequiredRunDistance, RequiredRunTime);
		case QuestType.RunCountAny:
			return string.Format("Make {0} runs in any play mode.", RequiredRunCount);
		case QuestType.RunCountRanked:
			return string.Format("Play {0} Ranked matches.", RequiredRunCount);
		case QuestType.RunTotalAny:
			return string.Format("Run {0}m in total in any play mode.", RequiredRunDistance);
		case QuestType.RunTotalRanked:
			return string.Format("Run {0}m in total in Ranked matches.", RequiredRunDistance);
		case QuestType.RunTotalRankedWin:
			return string.Format("Run {0}m in total in Ranked matches. Only wins count!", RequiredRunDistance);
		case QuestType.RunSingleAny:
			return string.Format("Reach {0}m in single run in any play mode.", RequiredRunDistance);
		case QuestType.RunSingleRanked:
			return string.Format("Reach {0}m in Ranked match.", RequiredRunDistance);
		case QuestType.RunSingleRankedWin:
			return string.Format("Reach {0}m in Ranked match and win!", RequiredRunDistance);
		case QuestType.RunCountRankedWin:
			return string.Format("Win {0} Ranked matches.", RequiredRunCount);
		case QuestType.RunCountRankedWinSpecific:
			return string.Format("Win {0} Ranked matches with shown abilities.", RequiredRunCount);
		case QuestType.RunCountRankedWinStreak:
			return string.Format("Win {0} Ranked matches in row.", RequiredRunCount);
		case QuestType.RunCountRankedWinStreakSpecific:
			return string.Format("Win {0} Ranked matches in row with shown abilities.", RequiredRunCount);
		case QuestType.RunCountDistanceAny:
			return string.Format("Run {0} times in any mode with distance over {1}m.", RequiredRunCount, RequiredRunDistance);
		case QuestType.RunCountDistanceRanked:
			return string.Format("Play {0} Ranked matches with distance over {1}m.", RequiredRunCount, RequiredRunDistance);
		case QuestType.RunCountDistanceRankedWin:
			return string.Format("Win {0} Ranked matches with distance over {1}m.", RequiredRunCount, RequiredRunDistance);
		case QuestType.RankedDistanceWin:
			return string.Format("Win {0} Ranked matches under {1}m.", RequiredRunCount, RequiredRunDistance);
		case QuestType.BrocoinCountAny:
			return string.Format("Collect {0} brocoins in any mode.", RequiredBrocoinCount);
		case QuestType.BrocoinCountRanked:
			return string.Format("Collect {0} brocoins in Ranked match.", RequiredBrocoinCount);
		case QuestType.BrocoinCountRankedWin:
			return string.Format("Collect {0} brocoins in Ranked match and win.", RequiredBrocoinCount);
		default:
			return "Not implemented";
		}
	}

	/// <summary>
	/// Timed quests show "Best 28.4s", or "-" while RunTime is 0. Run-count types show
	/// "count/target". Distance types round RunDistance with {0:0}, so 1234.6 against 2000 gives
	/// "1235/2000m". Coin types return an empty string and unknown types return "-".
	/// </summary>
	public string GetQuestProgress()
	{
		switch (GetQuestType())
		{
		case QuestType.TimeChallenge:
			if (RunTime != 0f)
			{
				return string.Format("Best {0:0.0}s", RunTime);
			}
			return "-";
		case QuestType.RunCountAny:
		case QuestType.RunCountRanked:
		case QuestType.RunCountRankedWin:
		case QuestType.RunCountRankedWinSpecific:
		case QuestType.RunCountRankedWinStreak:
		case QuestType.RunCountRankedWinStreakSpecific:
		case QuestType.RunCountDistanceAny:
		case QuestType.RunCountDistanceRanked:
		case QuestType.RunCountDistanceRankedWin:
		case QuestType.RankedDistanceWin:
			return string.Format("{0}/{1}", RunCount, RequiredRunCount);
		case QuestType.RunTotalAny:
		case QuestType.RunTotalRanked:
		case QuestType.RunTotalRankedWin:
		case QuestType.RunSingleAny:
		case QuestType.RunSingleRanked:
		case QuestType.RunSingleRankedWin:
			return string.Format("{0:0}/{1}m", RunDistance, RequiredRunDistance);
		case QuestType.BrocoinCountAny:
		case QuestType.BrocoinCountRanked:
		case QuestType.BrocoinCountRankedWin:
			return string.Empty;
		default:
			return "-";
		}
	}
}
