using UnityEngine;
using UnityEngine.UI;

public class GUIDistanceBarController : MonoBehaviour
{

	private RectTransform rectTransform;

	public float maxWidth;

	// distance in meters required for player to win
	private float winDistance;

	void Start ()
	{
		rectTransform = GetComponent<RectTransform> ();
		// winDistance is read once at Start, so a later change on GameManager does not reach the
		// bar.
		winDistance = GameManager.Current.winDistance;
	}

	void FixedUpdate ()
	{
		// only when game is in a progress and there are two players
		if (GameManager.GameState == GameManager.PlayerGameState.GameInProggress && GameManager.AllPlayers.Length == 2) {
			// my player in case of two player game
			Player my;
			// other multiplayer player, other player in case of two player game
			Player other;
			// Without a local player, for example when only watching, the first two players stand
			// in for the two sides.
			if (GameManager.MyPlayer != null) {
				my = GameManager.MyPlayer;
				other = GameManager.OtherPlayers [0];
			} else {
				my = GameManager.AllPlayers [0];
				other = GameManager.AllPlayers [1];
			}

			// calculate width in positive x axis, ratio is kept between -1 and 1
			// Sign of width tells wheter left player is leading
			float myWidth = maxWidth * Mathf.Max (Mathf.Min ((my.transform.position.x - other.transform.position.x) / winDistance, 1), -1);

			// Left player is leading
			if (myWidth > 0) {
				// set bar width according to amount and keep facing right
				rectTransform.sizeDelta = new Vector2 (myWidth, rectTransform.sizeDelta.y);
				rectTransform.localScale = new Vector3 (1, 1, 1);
			} else {
				rectTransform.sizeDelta = new Vector2 (-myWidth, rectTransform.sizeDelta.y);
				rectTransform.localScale = new Vector3 (-1, 1, 1);
			}
		}
	}

	void Update ()
	{
	
	}
}
