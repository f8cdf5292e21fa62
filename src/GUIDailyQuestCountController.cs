/*
 * Keeps a count of incomplete daily quests and the new-quests badge in step with the logged user,
 * recounting from scratch on each update.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIDailyQuestCountController : MonoBehaviour
{
    private Text counterText;
    [SerializeField]
    private GameObject newQuestsBubble;

    // Use this for initialization
    void Start()
    {
        counterText = GetComponent<Text>();
        // Counts refresh on both data updates and saves until this counter is destroyed.
        LoggedUser.Current.onDataUpdate.AddListener(UpdateCounter);
        LoggedUser.Current.onSave.AddListener(UpdateCounter);
    }

    /// <summary>
    /// Removes both listeners so the user object no longer calls into this destroyed counter;
    /// skipped when there is no current user.
    /// </summary>
    void OnDestroy()
    {
        if (LoggedUser.Current != null)
        {
            LoggedUser.Current.onDataUpdate.RemoveListener(UpdateCounter);
            LoggedUser.Current.onSave.RemoveListener(UpdateCounter);
        }
    }

    private void UpdateCounter()
    {
        newQuestsBubble.SetActive(LoggedUser.Current.UserData.NewQuests);
        int activeQuests = 0;
        for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
        {
            if (!LoggedUser.Current.UserData.DailyQuests[i].IsComplete)
            {
                activeQuests++;
            }
        }

        counterText.text = activeQuests.ToString();
    }
}
