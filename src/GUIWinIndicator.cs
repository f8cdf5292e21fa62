using UnityEngine;

/// <summary>
/// One win step of the rank display (GUIRankController): filled when won, empty when still to win,
/// hidden when the rank has fewer steps.
/// </summary>
public class GUIWinIndicator : MonoBehaviour
{
	public Animation indicatorShowAnimation;

	[SerializeField]
	private GameObject activeIndicator;

	public void Activate()
	{
		gameObject.SetActive(true);
		this.activeIndicator.SetActive(true);
	}

	public void Deactivate()
	{
		gameObject.SetActive(true);
		this.activeIndicator.SetActive(false);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
