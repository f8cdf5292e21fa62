/*
 * Fills a panel with one button per item descriptor by cloning the template into its parent,
 * reusing the clones across calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class TestGUIItemPanel : MonoBehaviour {

	public TestGUIItem itemObject;
	private List<TestGUIItem> items = new List<TestGUIItem>();

	/// <summary>
	/// Clones are only added, never destroyed. Extras beyond the descriptor count are hidden, and
	/// each active clone takes the matching descriptor's id and icon.
	/// </summary>
	public void LoadItems () {
		if (items.Count < ItemDescriptorManager.GetItemDescriptors().Length) {
			for (int i = items.Count; i < ItemDescriptorManager.GetItemDescriptors().Length; i++) {
				var newButton = Instantiate(itemObject);
				// Passing false keeps the clone's local layout values instead of its world
				// position.
				newButton.transform.SetParent(itemObject.transform.parent, false);
				items.Add(newButton);
			}
		}
		
		for (int i = 0; i < ItemDescriptorManager.GetItemDescriptors().Length; i++) {
			items[i].itemId = ItemDescriptorManager.GetItemDescriptors()[i].ItemId;
			items[i].button.image.sprite = ItemDescriptorManager.GetItemDescriptors()[i].Icon;
			items[i].gameObject.SetActive(true);
		}

		for (int i = ItemDescriptorManager.GetItemDescriptors().Length; i < items.Count; i++) {
			items[i].gameObject.SetActive(false);
		}
	}

	// Use this for initialization
	void Start () {
		LoadItems();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
