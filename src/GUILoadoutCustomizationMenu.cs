/*
 * Shows the icons of the logged user's equipped items, with one image slot for each item type.
 * Awake builds a map from each item type to its serialized slot image. ReloadIconImages first
 * hides every slot. Then, for each equipped item id, it looks up the descriptor and shows that
 * item's icon in the slot for its type, so slots with nothing equipped stay hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class GUILoadoutCustomizationMenu : MonoBehaviour 
{
	
	[SerializeField] private Image hatAndHairIconImage = null;
	[SerializeField] private Image glassesIconImage = null;
	[SerializeField] private Image scarfIconImage = null;
	[SerializeField] private Image neckIconImage = null;
	[SerializeField] private Image bodyIconImage = null;
	[SerializeField] private Image armsIconImage = null;
	[SerializeField] private Image leftHandIconImage = null;
	[SerializeField] private Image rightHandIconImage = null;
	[SerializeField] private Image legsIconImage = null;
	[SerializeField] private Image shoesIconImage = null;
	
	/// <summary>
	/// Filled in Awake, so ReloadIconImages can run only after Awake.
	/// </summary>
	private Dictionary<ItemDescriptor.ItemType, Image> images;

	private void Awake()
	{
		this.images = new Dictionary<ItemDescriptor.ItemType, Image>
		{
			{ ItemDescriptor.ItemType.HatAndHair, hatAndHairIconImage },
			{ ItemDescriptor.ItemType.Glasses, glassesIconImage },
			{ ItemDescriptor.ItemType.Scarf, scarfIconImage },
			{ ItemDescriptor.ItemType.Neck, neckIconImage },
			{ ItemDescriptor.ItemType.Body, bodyIconImage },
			{ ItemDescriptor.ItemType.Arms, armsIconImage },
			{ ItemDescriptor.ItemType.LeftHand, leftHandIconImage },
			{ ItemDescriptor.ItemType.RightHand, rightHandIconImage },
			{ ItemDescriptor.ItemType.Legs, legsIconImage },
			{ ItemDescriptor.ItemType.Shoes, shoesIconImage }
		};
	}

	public void ReloadIconImages()
	{
		foreach(var pair in images)
		{
			pair.Value.enabled = false;
		}

		foreach(var itemId in LoggedUser.Current.UserData.EquipedItems)
		{
			var item = ItemDescriptorManager.GetItemDescriptor(itemId);

			// If an item's type has no entry in the map, this lookup throws. If two equipped items
			// share a type, the later one's icon is left showing.
			var image = images[item.Type];
			image.sprite = item.Icon;
			image.enabled = true;
		}
	}
}
