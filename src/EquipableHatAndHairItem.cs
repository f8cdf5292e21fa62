/*
 * Equipable item that maps its single serialized object to the HatAndHair part when CreateItem
 * loads it.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipableHatAndHairItem : EquipableItem
{
	[SerializeField]
	private GameObject hatAndHairObject;

	protected override Dictionary<ItemPart, GameObject> LoadItemObjects()
	{
		return new Dictionary<ItemPart, GameObject> { 
		{
			ItemPart.HatAndHair,
			hatAndHairObject
		} };
	}
}
