/*
 * Binds each of the user's daily quests to a panel, shows the all-complete marker when every quest
 * is claimed, clears the new-quests flag and saves. FixedUpdate then counts down to the finish
 * time set here.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GUIDailyQuestDialogController : MonoBehaviour
{
    [SerializeField]
    private GUIDailyQuestPanelController[] questControllers;
    [SerializeField]
    private GameObject allQuestComplete;
    [SerializeField]
    private Text timeLeft;
    private DateTime finish;

    public void Initialize()
    {
        // Starts true so an empty quest list also counts as all claimed.
        bool allReward = true;
        // questControllers needs at least as many panels as there are quests.
        for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
        {
            // finish is overwritten on each pass, so the last quest's creation time plus one day
            // wins; during the tutorial it is one day from now.
            finish = LoggedUser.Current.UserData.TutorialActive ? DateTime.UtcNow.AddDays(1) : LoggedUser.Current.UserData.DailyQuests[i].Created.AddDays(1);
            questControllers[i].BindData(LoggedUser.Current.UserData.DailyQuests[i]);
            allReward &= LoggedUser.Current.UserData.DailyQuests[i].IsClaimed;
        }
        allQuestComplete.SetActive(allReward);
        LoggedUser.Current.UserData.NewQuests = false;
        LoggedUser.Current.SaveUser();
    }

    private void FixedUpdate()
    {
        if (finish >= DateTime.UtcNow)
        {
            TimeSpan remaining = finish - DateTime.UtcNow;
            timeLeft.text = string.Format("Time left \n {0:00}:{1:00}:{2:00}", remaining.Hours, remaining.Minutes, remaining.Seconds);
        }
        else
        {
            timeLeft.text = "Your quests expired.";
        }
    }

}
