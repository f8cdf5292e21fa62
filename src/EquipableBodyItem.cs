/*
 * Maps the single Body part to the body object set in the Inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipableBodyItem : EquipableItem {

	[SerializeField]
	private GameObject bodyObject;

	protected override Dictionary<ItemPart, GameObject> LoadItemObjects() {
		return new Dictionary<ItemPart, GameObject> {
			{ ItemPart.Body, bodyObject },
		};
	}
}
