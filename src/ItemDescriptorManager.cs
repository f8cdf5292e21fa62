/*
 * Holds every item descriptor set in the inspector and, on Awake, indexes them by item type and by
 * set id for static lookup. Every static method goes through the single instance, so that
 * instance's Awake must run before any of them is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDescriptorManager : MonoBehaviour
{
	private static ItemDescriptorManager instance;

	/// <summary>
	/// Item id for each of the two item types listed here; every other type has no entry.
	/// </summary>
	public static Dictionary<ItemDescriptor.ItemType, string> DEFAULTITEMS = new Dictionary<ItemDescriptor.ItemType, string>
	{
		{
			ItemDescriptor.ItemType.HatAndHair,
			"defaultHair"
		},
		{
			ItemDescriptor.ItemType.Neck,
			"defaultScarf"
		}
	};

	[SerializeField]
	private ItemDescriptor[] itemDescriptors;

	private Dictionary<ItemDescriptor.ItemType, List<ItemDescriptor>> itemTypeDescriptors;

	private Dictionary<string, List<ItemDescriptor>> itemSetDescriptors;

	private void Awake()
	{
		// A second manager's Awake throws, so only the first instance builds the indexes.
		if (instance == null)
		{
			instance = this;
			itemSetDescriptors = new Dictionary<string, List<ItemDescriptor>>(30);
			itemTypeDescriptors = new Dictionary<ItemDescriptor.ItemType, List<ItemDescriptor>>(10);
			for (int i = 0; i < itemDescriptors.Length; i++)
			{
				ItemDescriptor.ItemType type = itemDescriptors[i].Type;
				if (!itemTypeDescriptors.ContainsKey(type))
				{
					itemTypeDescriptors.Add(type, new List<ItemDescriptor>(30));
				}
				itemTypeDescriptors[type].Add(itemDescriptors[i]);
				string setId = itemDescriptors[i].SetId;
				// Items with a null or empty set id are left out of the set index.
				if (!string.IsNullOrEmpty(setId))
				{
					if (!itemSetDescriptors.ContainsKey(setId))
					{
						itemSetDescriptors.Add(setId, new List<ItemDescriptor>(30));
					}
					itemSetDescriptors[setId].Add(itemDescriptors[i]);
				}
			}
		}
		else
		{
			throw new Exception("Item descriptor manager was already initialized.");
		}
	}

	public static ItemDescriptor[] GetItemDescriptors()
	{
		return instance.itemDescriptors;
	}

	/// <summary>
	/// Returns null for a type with no items. Otherwise it returns the index's own list, so changes
	/// made to that list show up in later results.
	/// </summary>
	public static List<ItemDescriptor> GetItemDescriptors(ItemDescriptor.ItemType type)
	{
		if (!instance.itemTypeDescriptors.ContainsKey(type))
		{
			return null;
		}
		return instance.itemTypeDescriptors[type];
	}

	public static List<ItemDescriptor> GetItemDescriptors(string setId)
	{
		if (!instance.itemSetDescriptors.ContainsKey(setId))
		{
			return null;
		}
		return instance.itemSetDescriptors[setId];
	}

	/// <summary>
	/// Linear scan that returns the first descriptor with this id, or null when none matches.
	/// </summary>
	public static ItemDescriptor GetItemDescriptor(string itemId)
	{
		for (int i = 0; i < instance.itemDescriptors.Length; i++)
		{
			if (instance.itemDescriptors[i].ItemId == itemId)
			{
				return instance.itemDescriptors[i];
			}
		}
		return null;
	}
}
