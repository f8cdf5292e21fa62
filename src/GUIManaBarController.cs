/*
 * On each physics step, sets the bar fill to the local player's mana over max mana, writing it
 * only when it has changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIManaBarController : MonoBehaviour {

	public Image barFill;

	private void FixedUpdate () 
	{
		if(GameManager.MyPlayer != null && barFill.fillAmount != GameManager.MyPlayer.mana/GameManager.MyPlayer.maxMana)
			barFill.fillAmount = GameManager.MyPlayer.mana/GameManager.MyPlayer.maxMana;
	}
}
