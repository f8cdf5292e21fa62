/*
 * Shows a number of wins and tints both the background image and the text with the same given
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;


public class GUIWinCounter : MonoBehaviour
{
	#region Properties

	[SerializeField]
	private Image counterBackground;

	[SerializeField]
	private Text counterText;

	#endregion

	#region Public methods
	public void SetCounterColor(Color color)
	{
		counterBackground.color = color;
		counterText.color = color;
	}

	public void SetCounter(int winCount)
	{
		counterText.text = winCount.ToString();
	}
	#endregion
}
