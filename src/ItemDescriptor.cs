/*
 * Serializable record for one equipable item, set in the inspector, that exposes its name, id,
 * type, prefab name, icon and set membership read-only.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemDescriptor
{
	public enum ItemType
	{
		HatAndHair = 0,
		Glasses = 1,
		Scarf = 2,
		Neck = 3,
		Body = 4,
		Arms = 5,
		LeftHand = 6,
		RightHand = 7,
		Legs = 8,
		Shoes = 9
	}

	private const string EQUIPABLE_ITEMS_PREFABPATH = "EquipableItemPrefabs";

	[SerializeField]
	private string itemName;

	[SerializeField]
	private string itemId;

	[SerializeField]
	private ItemType itemType;

	[SerializeField]
	private string itemPrefabName;

	[SerializeField]
	private Sprite icon;

	[SerializeField]
	private string setId;

	[SerializeField]
	private string setName;

	public ItemType Type
	{
		get
		{
			return itemType;
		}
	}

	public string ItemId
	{
		get
		{
			return itemId;
		}
	}

	/// <summary>
	/// Builds the Resources path from the type's enum name. Example: type Glasses and prefab name
	/// RoundGlasses give "EquipableItemPrefabs/Glasses/RoundGlasses".
	/// </summary>
	public string ItemPrefabPath
	{
		get
		{
			return string.Format("{0}/{1}/{2}", EQUIPABLE_ITEMS_PREFABPATH, itemType, itemPrefabName);
		}
	}

	public Sprite Icon
	{
		get
		{
			return icon;
		}
	}

	public string ItemName
	{
		get
		{
			return itemName;
		}
	}

	public string SetId
	{
		get
		{
			return setId;
		}
	}

	public string SetName
	{
		get
		{
			return setName;
		}
	}
}
