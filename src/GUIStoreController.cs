/*
 * Shows a store section by reusing a pool of cloned item widgets: the pool grows from a template
 * widget when more items arrive, and surplus widgets are hidden. A null list hides every widget
 * and shows a message instead. Clicking an item opens the loadout menu for that item's descriptor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUIStoreController : MonoBehaviour
{
	#region Inspector variables

	[SerializeField]
	private GUIShopItem storeItemObject;
	
	[SerializeField]
	private Text storeInformationText;

	#endregion

	/// <summary>
	/// Pool of cloned widgets that only grows; index i holds the widget for the i-th item of the
	/// latest load.
	/// </summary>
	private List<GUIShopItem> storeItemObjects = new List<GUIShopItem>();

	#region Unity methods

	#endregion


	#region Public methods
	
	public void LoadDealItems()
	{
		LoadDealItems(Store.GetStoreDeals());
	}

	public void LoadDealItems(List<StoreItem> storeItems)
	{
		if (storeItems != null)
		{
			storeInformationText.gameObject.SetActive(false);
			storeInformationText.text = string.Empty;

			// Example: 3 pooled widgets and 5 items clone 2 more; 5 pooled and 3 items clone none,
			// and the loop below hides the last 2.
			if (storeItemObjects.Count < storeItems.Count)
			{
				for (int i = storeItemObjects.Count; i < storeItems.Count; i++)
				{
					GUIShopItem itemObject = Instantiate<GUIShopItem>(storeItemObject);
					// Passing false keeps the clone's local layout values, so it sits beside the
					// template under the same parent.
					itemObject.transform.SetParent(storeItemObject.transform.parent, false);

					storeItemObjects.Add(itemObject);

				}
			}

			for (int i = 0; i < storeItems.Count; i++)
			{
				ItemDescriptor itemDesc = ItemDescriptorManager.GetItemDescriptor(storeItems[i].Id);
				StoreItem item = storeItems[i];
				storeItemObjects[i].SetValues(itemDesc, item, false, false, SelectedItem);
				
				storeItemObjects[i].gameObject.SetActive(true);
			}

			for (int i = storeItems.Count; i < storeItemObjects.Count; i++)
			{
				storeItemObjects[i].gameObject.SetActive(false);
			}
		}
		else
		{
			for (int i = 0; i < storeItemObjects.Count; i++)
			{
				storeItemObjects[i].gameObject.SetActive(false);
			}

			storeInformationText.gameObject.SetActive(true);
			storeInformationText.text = "There are no items in this section.";
		}
	}

	public void SelectedItem(string itemId)
	{
		MenuNavigationController.Instance.NavigateToCustomizationItemLoadoutMenu(ItemDescriptorManager.GetItemDescriptor(itemId));
	}

	#endregion
}
