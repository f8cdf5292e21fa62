/*
 * Equipable item that maps its single serialized object to the Glasses part when CreateItem loads
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipableGlassesItem : EquipableItem
{
	[SerializeField]
	private GameObject glassesObject;

	protected override Dictionary<ItemPart, GameObject> LoadItemObjects()
	{
		return new Dictionary<ItemPart, GameObject> { 
		{
			ItemPart.Glasses,
			glassesObject
		} };
	}
}
