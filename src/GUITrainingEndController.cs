/*
 * Sets up the training end screen: distance, time, earned brocoins, daily quest panels and at most
 * one continue option. When continuing is allowed, a user who cannot afford the restart cost gets
 * the get-brocoins button. Otherwise a ready ad for the checkpoint reward takes priority over
 * paying to continue.
 */
using UnityEngine;
using UnityEngine.UI;


public class GUITrainingEndController : MonoBehaviour
{
	public GUIBrocoinController brocoins;
	public Text distance;
	public Text time;

	public Button fromCheckpointButton;

	public Button getBrocoinsButton;

    public Button watchAdButton;

    [SerializeField]
    private GUIDailyQuestPanelSmallController[] questControllers;

    public void SetValues(bool canContinue, int restartCost, int brocoins, float distance, float time)
	{
        // All three buttons start hidden so only the one chosen below can show.
        getBrocoinsButton.gameObject.SetActive(false);
        fromCheckpointButton.gameObject.SetActive(false);
        watchAdButton.gameObject.SetActive(false);

        if (canContinue)
        {
            
            if (restartCost > LoggedUser.Current.UserData.Brocoins)
            {
                getBrocoinsButton.gameObject.SetActive(true);
            }
            else
            {
                if (FRACHManager.IsReady("checkPointReward"))
                {
                    watchAdButton.gameObject.SetActive(true);
                } else {
                    fromCheckpointButton.gameObject.SetActive(true);
                    // Writes the cost into the button's first Text child, inactive ones included;
                    // a cost of 50 gives "50 Continue".
                    fromCheckpointButton.GetComponentsInChildren<Text>(true)[0].text = restartCost + " Continue";
                }
            }
        }

		this.brocoins.Brocoins = brocoins;

		this.distance.text = distance.ToString("0.0") + "m";
		this.time.text = time.ToString("0") + "s";

        // Requires questControllers to hold at least as many panels as the user has daily quests.
        for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
        {
            questControllers[i].BindData(LoggedUser.Current.UserData.DailyQuests[i]);
        }
    }
}
