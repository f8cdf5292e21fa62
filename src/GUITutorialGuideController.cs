/*
 * Controls the tutorial guide. New guidance text plays the attached animation and is echoed to the
 * tutorial player's speech controller. Guidance moments slow time until the player acts.
 * SlowTimeForGuidance hides the jump-area button and registers ResumeTime as the speech action,
 * which restores time, hides the text and shows the button again.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUITutorialGuideController : MonoBehaviour
{
    [SerializeField]
    private float guidenceSlowTimeValue;

    [SerializeField]
    private Text guidenceText;

    [SerializeField]
    private GameObject resumeButton;

    private Animation animator;

    private void Start()
    {
        animator = GetComponent<Animation>();
    }

    public void SetGuidenceText(string text)
    {
        // Repeated text is ignored, and nothing happens until Start has found an Animation
        // component.
        if (text != guidenceText.text && animator != null)
        {
            animator.Play();
            guidenceText.text = text;
            if (GameManager.Current.TutotrialPlayer != null)
            {
                GameManager.Current.TutotrialPlayer.speechController.ShowText(text);
            }
        }
    }

    public void SlowTimeForGuidance()
    {
        SlowMotion.SlowTimeTo(guidenceSlowTimeValue);
        
        GameManager.Current.TutotrialPlayer.speechController.ShowAction(() => ResumeTime());
        GuiGameController.Instance.jumpAreaButton.SetActive(false);
    }

    public void ResumeTime()
    {
        SlowMotion.ResumeTime();
        
        if (GameManager.Current.TutotrialPlayer != null)
        {
            GameManager.Current.TutotrialPlayer.speechController.HideText();
        }
        GuiGameController.Instance.jumpAreaButton.SetActive(true);
    }
}
