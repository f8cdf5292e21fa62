/*
 * Equipable item that maps its single serialized object to the Scarf part when CreateItem loads
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipableScarfItem : EquipableItem
{
	[SerializeField]
	private GameObject scarfObject;

	protected override Dictionary<ItemPart, GameObject> LoadItemObjects()
	{
		return new Dictionary<ItemPart, GameObject> { 
		{
			ItemPart.Scarf,
			scarfObject
		} };
	}
}
