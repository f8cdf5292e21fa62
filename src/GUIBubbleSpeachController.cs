using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GUIBubbleSpeachController : MonoBehaviour
{
    [SerializeField]
    private Text bubbleText;
    [SerializeField]
    private Button actionButton;
    private System.Action actionCallback;
    private System.Action timeoutCallback;
    private Coroutine autohideRutine;

    private IEnumerator AutohideRutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        HideText();
        // The timeout callback runs after hiding. Showing text again stops this coroutine, so it
        // never hides a newer bubble.
        TimeoutCallback();
    }

    public void ShowText(string text)
    {
        ShowText(text, null);
    }

    public void ShowText(string text, float showTime, System.Action timeoutCallback)
    {
        ShowText(text, null);
        this.timeoutCallback = timeoutCallback;
        autohideRutine = StartCoroutine(AutohideRutine(showTime));
    }

    public void ShowText(string text, float showTime)
    {
        ShowText(text, showTime, null);
    }

    /// <summary>
    /// Showing text always replaces any previous button callback and stops a pending auto-hide; a null
    /// callback hides the button.
    /// </summary>
    public void ShowText(string text, System.Action buttonCallback)
    {
        if (autohideRutine != null)
        {
            StopCoroutine(autohideRutine);
        }
        gameObject.SetActive(true);
        bubbleText.text = text;
        actionCallback = buttonCallback;
        actionButton.gameObject.SetActive(actionCallback != null);
    }

    public void ShowAction(System.Action buttonCallback)
    {
        actionCallback = buttonCallback;
        actionButton.gameObject.SetActive(actionCallback != null);
    }

    public void HideText()
    {
        // Hiding clears only the button callback; the timeout callback stays set.
        actionCallback = null;
        gameObject.SetActive(false);
    }

    public void ActionCallback()
    {
        if (actionCallback != null)
        {
            actionCallback();
        }
    }

    public void TimeoutCallback()
    {
        if (timeoutCallback != null)
        {
            timeoutCallback();
        }
    }
}
