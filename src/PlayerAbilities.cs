/*
 * Clones each prefab in abilities as a child of this object and indexes the clones by abilityType.
 * selectedAbility1 and selectedAbility2 choose which clones the two properties return.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerAbilities : MonoBehaviour
{
	private Dictionary<BaseAbility.AbilityTypes, BaseAbility> availableAbilities;

	public BaseAbility SelectedAbility1
	{
		get
		{
			return availableAbilities[selectedAbility1];
		}
	}
	public BaseAbility.AbilityTypes selectedAbility1;
	
	public BaseAbility SelectedAbility2
	{
		get
		{
			return availableAbilities[selectedAbility2];
		}
	}
	public BaseAbility.AbilityTypes selectedAbility2;
	
	public BaseAbility[] abilities;

	private void Start()
	{
		availableAbilities = new Dictionary<BaseAbility.AbilityTypes, BaseAbility>();
		for (int i = 0; i < abilities.Length; i++)
		{
			var abilityInstance = Instantiate(abilities[i]);
			abilityInstance.transform.parent = this.transform;
			// The key comes from the prefab's type. Two prefabs of the same type make Add throw,
			// and a selected type with no prefab makes its property throw KeyNotFoundException.
			availableAbilities.Add(abilities[i].abilityType, abilityInstance);
		}
	}

	private void FixedUpdate()
	{
	}

	public void ResetAbilities()
	{
		for (int i = 0; i < abilities.Length; i++)
		{
			// Resets the clones, not the prefabs in abilities.
			availableAbilities[abilities[i].abilityType].Reset();
		}
	}
}
