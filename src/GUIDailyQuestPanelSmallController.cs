/*
 * Fills one compact daily-quest row from a DailyQuest: it sets the title and progress text, then
 * chooses the icon color and completion marker from IsComplete.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIDailyQuestPanelSmallController : MonoBehaviour
{

	[SerializeField] private Color
		normalColor;

	[SerializeField] private Color
		completeColor;

	[SerializeField] private Text
		questTitle;

	[SerializeField] private Text
		questProgress;

	[SerializeField] private GameObject
		completeIndicator;

	[SerializeField] private Image
		questIcon;

	public void BindData (DailyQuest quest)
	{
		questTitle.text = quest.Title;
		questProgress.text = quest.GetQuestProgress ();
		// The incomplete look is set first, so that calling BindData again on the same row never
		// keeps an earlier quest's completed state.
		completeIndicator.SetActive (false);
		questIcon.color = normalColor;

		if (quest.IsComplete) {
			questIcon.color = completeColor;
			completeIndicator.SetActive (true);
		}
	}

}
