/*
 * Base for wearable items. CreateItem looks up the item's descriptor, loads and instantiates its
 * prefab from Resources, and asks the subclass through LoadItemObjects which object goes on which
 * body part. SetItemScale then matches the instance to a character's scale, including its particle
 * systems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class EquipableItem : MonoBehaviour
{
	public enum ItemPart
	{
		HatAndHair = 0,
		Glasses = 1,
		Scarf = 2,
		Neck = 3,
		Body = 4,
		LeftArm = 5,
		LeftForearm = 6,
		LeftHand = 7,
		LeftThigh = 8,
		LeftCalf = 9,
		LeftShoe = 10,
		RightArm = 11,
		RightForearm = 12,
		RightHand = 13,
		RightThigh = 14,
		RightCalf = 15,
		RightShoe = 16
	}

	private ParticleSystem[] particleSystems;

	private Dictionary<ItemPart, GameObject> itemObjects;

	[SerializeField]
	private bool hideDefaultObject;

	public bool HideDefaultObject
	{
		get
		{
			return hideDefaultObject;
		}
	}

	public Dictionary<ItemPart, GameObject> ItemObjects
	{
		get
		{
			return itemObjects;
		}
	}

	public ItemDescriptor ItemDescriptor { get; private set; }

	/// <summary>
	/// itemId must match a descriptor known to ItemDescriptorManager. The method returns null when
	/// no EquipableItem prefab exists at the descriptor's path.
	/// </summary>
	public static EquipableItem CreateItem(string itemId)
	{
		ItemDescriptor itemDescriptor = ItemDescriptorManager.GetItemDescriptor(itemId);
		Debug.Log("Loading equipable item path: " + itemDescriptor.ItemPrefabPath);
		EquipableItem prefab = Resources.Load<EquipableItem>(itemDescriptor.ItemPrefabPath);
		if (prefab == null)
		{
			Debug.LogError("Could not load equipable prefab path: " + itemDescriptor.ItemPrefabPath);
			return null;
		}
		EquipableItem item = UnityEngine.Object.Instantiate(prefab);
		item.ItemDescriptor = itemDescriptor;
		item.itemObjects = item.LoadItemObjects();
		// Passing true includes inactive children, so particle systems under hidden objects are
		// scaled too.
		item.particleSystems = item.GetComponentsInChildren<ParticleSystem>(true);
		return item;
	}

	/// <summary>
	/// Call only on an item made by CreateItem, which fills particleSystems. The particle
	/// multipliers compound: calling twice with a lossy x scale of 0.5 leaves sizes and speeds at
	/// 0.25 of the prefab's values.
	/// </summary>
	public void SetItemScale(Character character)
	{
		base.transform.localScale = character.transform.localScale;
		float x = character.transform.lossyScale.x;
		for (int i = 0; i < particleSystems.Length; i++)
		{
			ParticleSystem particleSystem = particleSystems[i];
			particleSystem.startSize *= x;
			particleSystem.startSpeed *= x;
			// Particles that are already alive get their velocity scaled as well, and are written
			// back with the same count.
			ParticleSystem.Particle[] particleBuffer = new ParticleSystem.Particle[particleSystem.maxParticles];
			int particleCount = particleSystem.GetParticles(particleBuffer);
			for (int j = 0; j < particleCount; j++)
			{
				particleBuffer[j].velocity *= x;
			}
			particleSystem.SetParticles(particleBuffer, particleCount);
		}
	}

	protected abstract Dictionary<ItemPart, GameObject> LoadItemObjects();
}
