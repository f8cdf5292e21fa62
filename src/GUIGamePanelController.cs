using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GUIGamePanelController : MonoBehaviour
{
	public Text rank;

	public Text name;

	// Callback type used for connect button
	private UnityEngine.Events.UnityAction<string> connectCallback;
	// Id of game which player will be connected to
	private string gameId;

	public void SetValues (int rank, string name, string gameId, UnityAction<string> action)
	{
		this.rank.text = GUIRankController.CalculateRank (rank).ToString ();
		this.name.text = name;
		// The callback and id are replaced on each bind, so a reused panel joins the game it was
		// last bound to.
		connectCallback = action;
		this.gameId = gameId;
	}

	// Added as method to invoke it from UI > Button OnClickEvent
	public void Connect ()
	{
		if (connectCallback != null) {
			connectCallback (gameId);	
		}
	}
}
