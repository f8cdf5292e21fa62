using UnityEngine;
using UnityEngine.UI;

public class TestGUIItem : MonoBehaviour {

	public string itemId;
	public Button button;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void EquipItem () {
		// Equips the first Character found, whichever that is.
		FindObjectOfType<Character>().EquipItem(itemId);
	}
}
