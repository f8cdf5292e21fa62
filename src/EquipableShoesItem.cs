/*
 * Equipable item that maps its two serialized objects to the LeftShoe and RightShoe parts, one
 * entry each, for CreateItem.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipableShoesItem : EquipableItem
{
	[SerializeField]
	private GameObject leftShoeObject;

	[SerializeField]
	private GameObject rightShoeObject;

	protected override Dictionary<ItemPart, GameObject> LoadItemObjects()
	{
		return new Dictionary<ItemPart, GameObject>
		{
			{
				ItemPart.LeftShoe,
				leftShoeObject
			},
			{
				ItemPart.RightShoe,
				rightShoeObject
			}
		};
	}
}
