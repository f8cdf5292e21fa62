/*
 * Fills one daily quest panel from a DailyQuest: title, reward, description, progress, a status
 * overlay and up to two required ability icons.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIDailyQuestPanelController : MonoBehaviour
{
    [SerializeField]
    private Text questTitle;
    [SerializeField]
    private Text rewardBrocoins;
    [SerializeField]
    private Text questDescription;
    [SerializeField]
    private Text questProgress;
    [SerializeField]
    private Image abilityIcon1;
    [SerializeField]
    private Image abilityIcon2;
    [SerializeField]
    private GameObject completeOverlay;
    [SerializeField]
    private GameObject notSyncedOverlay;

    public void BindData(DailyQuest quest)
    {
        questTitle.text = quest.Title;
        rewardBrocoins.text = quest.RewardValue;
        questDescription.text = quest.GetQuestDescription();
        questProgress.text = quest.GetQuestProgress();
        notSyncedOverlay.SetActive(false);
        completeOverlay.SetActive(false);
        // Both overlays are reset first, then at most one is shown: claimed quests, or completed
        // ones during the tutorial, get the complete overlay, and other completed quests get the
        // not-synced one.
        if (quest.IsClaimed || (quest.IsComplete && LoggedUser.Current.UserData.TutorialActive))
        {
            completeOverlay.SetActive(true);
        }
        else if (quest.IsComplete)
        {
            notSyncedOverlay.SetActive(true);
        }
        // A required ability of -1 or below hides its icon; any other value is cast to an ability
        // type and its icon is taken from AbilityLoadoutManager.
        if (quest.RequiredAbility1 > -1)
        {
            abilityIcon1.sprite = AbilityLoadoutManager.Instance[(BaseAbility.AbilityTypes)quest.RequiredAbility1].abilityIcon;
            abilityIcon1.gameObject.SetActive(true);
        }
        else
        {
            abilityIcon1.gameObject.SetActive(false);
        }
        if (quest.RequiredAbility2 > -1)
        {
            abilityIcon2.sprite = AbilityLoadoutManager.Instance[(BaseAbility.AbilityTypes)quest.RequiredAbility2].abilityIcon;
            abilityIcon2.gameObject.SetActive(true);
        }
        else
        {
            abilityIcon2.gameObject.SetActive(false);
        }
    }

}
