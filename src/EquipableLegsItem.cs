/*
 * Equipable item for the legs that maps four serialized objects to the left and right thigh and
 * calf parts; shoes are handled by EquipableShoesItem.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipableLegsItem : EquipableItem
{
	[SerializeField]
	private GameObject leftThighObject;

	[SerializeField]
	private GameObject leftCalfObject;

	[SerializeField]
	private GameObject rightThighObject;

	[SerializeField]
	private GameObject rightCalfObject;

	protected override Dictionary<ItemPart, GameObject> LoadItemObjects()
	{
		return new Dictionary<ItemPart, GameObject>
		{
			{
				ItemPart.LeftThigh,
				leftThighObject
			},
			{
				ItemPart.LeftCalf,
				leftCalfObject
			},
			{
				ItemPart.RightThigh,
				rightThighObject
			},
			{
				ItemPart.RightCalf,
				rightCalfObject
			}
		};
	}
}
