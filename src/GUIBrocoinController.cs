/*
 * Shows a brocoin count in a child Text and plays a child Animation whenever the shown value
 * changes. The value comes from the Brocoins setter, from the local player on each FixedUpdate
 * when auto is set, or from the logged user via UpdateBrocoisFromLoggedUser.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIBrocoinController : MonoBehaviour
{
    private Text brocoinText;
    private Animation animator;

    /// <summary>
    /// Starts at -1 so the first count assigned, even 0, differs from it and gets drawn.
    /// </summary>
    private int brocoinsVal = -1;
    public int Brocoins {
        get
        {
            return brocoinsVal;
        }

        set
        {
            if (brocoinsVal != value)
            {
                brocoinsVal = value;
                // The setter can run before Start finds the child components; the null checks skip
                // drawing then, and Start draws the stored value if it is above zero.
                if (brocoinText != null)
                {
                    brocoinText.text = brocoinsVal.ToString();
                }
                if (animator != null)
                {
                    animator.Play();
                }
            }
        }
    }
    public bool auto = false;


    // Use this for initialization
    private void Start()
    {

        brocoinText = GetComponentInChildren<Text>();
        animator = GetComponentInChildren<Animation>();

        if (brocoinsVal > 0)
        {
            brocoinText.text = brocoinsVal.ToString();
        }
    }

    private void FixedUpdate()
    {
        if (auto && GameManager.MyPlayer != null && GameManager.MyPlayer.Brocoins != brocoinsVal)
        {
            brocoinsVal = GameManager.MyPlayer.Brocoins;
            brocoinText.text = brocoinsVal.ToString();
            animator.Play();
        }
    }

    public void UpdateBrocoisFromLoggedUser()
    {
        if (LoggedUser.Current.UserData.TutorialActive)
        {
            // During the tutorial the shown count subtracts the numeric rewards of incomplete
            // quests, plus 1200 when any such quest remains; e.g. 2000 coins with one open 300
            // reward shows 500.
            int displayBrocoins = LoggedUser.Current.UserData.Brocoins;
            bool allQests = true;
            int reward;
            for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
            {
                if (!LoggedUser.Current.UserData.DailyQuests[i].IsComplete && int.TryParse(LoggedUser.Current.UserData.DailyQuests[i].RewardValue, out reward))
                {
                    displayBrocoins -= reward;
                    allQests = false;
                }
            }
            if (!allQests)
            {
                displayBrocoins -= 1200;
            }
            Brocoins = displayBrocoins;
        }
        else
        {
            Brocoins = LoggedUser.Current.UserData.Brocoins;
        }
    }
}
