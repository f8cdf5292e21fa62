/*
 * Equipable item held in one hand; LoadItemObjects maps its object to LeftHand or RightHand
 * according to the serialized hand.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipableHandItem : EquipableItem
{
	[SerializeField]
	private GameObject handObject;

	[SerializeField]
	private Hand hand;

	protected override Dictionary<ItemPart, GameObject> LoadItemObjects()
	{
		// Any value other than Left (0) maps to RightHand.
		ItemPart key = ((hand != 0) ? ItemPart.RightHand : ItemPart.LeftHand);
		return new Dictionary<ItemPart, GameObject> { { key, handObject } };
	}

	public enum Hand
	{
		Left = 0,
		Right = 1
	}
}
