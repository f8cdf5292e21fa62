/*
 * Equipable item that maps its single serialized object to the Neck part when CreateItem loads it.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipableNeckItem : EquipableItem
{
	[SerializeField]
	private GameObject neckObject;

	protected override Dictionary<ItemPart, GameObject> LoadItemObjects()
	{
		return new Dictionary<ItemPart, GameObject> { 
		{
			ItemPart.Neck,
			neckObject
		} };
	}
}
