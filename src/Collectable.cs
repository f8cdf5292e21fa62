/*
 * Identifies a pickup by id and hides its object when collected.
 */
using UnityEngine;

public class Collectable : MonoBehaviour {

	public int collectableId;

	public void Collected() {
		gameObject.SetActive(false);
	}
}
