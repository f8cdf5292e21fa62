/*
 * Wraps one chat wheel slot: sets its text and drives its Animator, returning to the normal state
 * on new text and using the Select and Unselect triggers for highlighting.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIChatwheelOption : MonoBehaviour
{
    [SerializeField]
    private Text optionText;
	[SerializeField]
	private Animator optionAnimator;

	// Use this for initialization
	private void Start () {
		
	}

    public void SetText(string text)
    {
        optionText.text = text;
		optionAnimator.Play("ChatwheelTextNormal");
    }

	public void Select()
	{
		optionAnimator.SetTrigger("Select");

	}

	public void UnSelect()
	{
		optionAnimator.SetTrigger("Unselect");

	}
}
