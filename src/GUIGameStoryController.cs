using UnityEngine;
using UnityEngine.UI;

public class GUIGameStoryController : MonoBehaviour {

	[SerializeField]
	private Animator textAnimator;

	[SerializeField]
	private Text storyText;

	// Show text with animation
	public void ShowText(string text) {
		// The text is swapped right after the show state starts.
		textAnimator.Play ("show");
		storyText.text = text;
	}

	// Hide text with animation
	public void HideText() {
		textAnimator.Play ("hide");
	}

}
