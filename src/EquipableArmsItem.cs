/*
 * Supplies EquipableItem with a table of four parts, the left and right arm and forearm, each
 * mapped to the object assigned in the Inspector. Unassigned fields map to null.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipableArmsItem : EquipableItem {

	[SerializeField]
	private GameObject leftArmObject;
	[SerializeField]
	private GameObject leftForearmObject;
	[SerializeField]
	private GameObject rightArmObject;
	[SerializeField]
	private GameObject rightForearmObject;

	protected override Dictionary<ItemPart, GameObject> LoadItemObjects() {
		return new Dictionary<ItemPart, GameObject> {
			{ ItemPart.LeftArm, leftArmObject },
			{ ItemPart.LeftForearm, leftForearmObject },
			{ ItemPart.RightArm, rightArmObject },
			{ ItemPart.RightForearm, rightForearmObject },
		};
	}
}
