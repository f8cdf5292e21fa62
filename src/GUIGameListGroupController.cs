/*
 * Pools game panels cloned from a template. Missing clones are created; one panel per game is
 * filled with rank, name, id and the Connect callback and then shown; leftover panels are hidden
 * for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIGameListGroupController : MonoBehaviour
{
	public
		GUIGamePanelController gamePanelObject;

	private
		List<GUIGamePanelController> gamePanels = new List<GUIGamePanelController> ();

	public void AddGamesToGroup (GUIGameListController.GameInfo[] games)
	{
		if (gamePanels.Count < games.Length) {
			for (int i = gamePanels.Count; i < games.Length; i++) {
				GUIGamePanelController panel = Instantiate<GUIGamePanelController> (gamePanelObject);
				panel.transform.SetParent (gamePanelObject.transform.parent, false);
				gamePanels.Add (panel);
			}
		}

		for (int i = 0; i < games.Length; i++) {
			// Passing the static GUIGameListController.Connect means a panel's Connect action
			// joins that panel's stored game id.
			gamePanels [i].SetValues (games [i].Rank, games [i].Name, games [i].GameId, GUIGameListController.Connect);
			gamePanels [i].gameObject.SetActive (true);
		}

		for (int i = games.Length; i < gamePanels.Count; i++) {
			gamePanels [i].gameObject.SetActive (false);
		}
	}

}
