/*
 * Keeps the inspector's effects list in step with the GameVisualEffect enum and, in play mode,
 * keeps one ObjectPool for each effect that has an object assigned. Because the component runs in
 * edit mode, the first Update after a load calls SyncEffects, which rebuilds the list in the
 * editor too; pools are only built while playing. The static GetEffect methods hand out pooled
 * objects through the instance set in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class EffectsManager : MonoBehaviour
{
	[Serializable]
	public class EffectList
	{
		public Effect[] effectsArray;
	}

	[Serializable]
	public class Effect
	{
		public int effectId;

		public string effectName;

		public GameObject effectObject;
	}

	private static EffectsManager instance;

	/// <summary>
	/// Not serialized, so it is false again after every load and the next Update resyncs.
	/// </summary>
	[NonSerialized]
	public bool effectsSynced;

	private Dictionary<int, ObjectPool> effectObjectPools;

	public EffectList effects;

	private void Start()
	{
		instance = this;
	}

	private void FixedUpdate()
	{
	}

	private void Update()
	{
		if (!effectsSynced)
		{
			Debug.Log("Syncing effects");
			SyncEffects();
			effectsSynced = true;
		}
	}

	/// <summary>
	/// Requires SyncEffects to have run in play mode with an object assigned to this effect;
	/// otherwise the dictionary lookup throws KeyNotFoundException.
	/// </summary>
	public static GameObject GetEffect(GameVisualEffect effect, Vector3 position)
	{
		GameObject objectFromPool = instance.effectObjectPools[(int)effect].GetObjectFromPool();
		objectFromPool.transform.position = position;
		return objectFromPool;
	}

	public static GameObject GetEffect(GameVisualEffect effect, Transform parent)
	{
		// The object is reparented and moved to the parent's origin before SetActive(true) is
		// called on it.
		GameObject objectFromPool = instance.effectObjectPools[(int)effect].GetObjectFromPool(false);
		objectFromPool.transform.parent = parent;
		objectFromPool.transform.localPosition = Vector3.zero;
		objectFromPool.SetActive(true);
		return objectFromPool;
	}

	/// <summary>
	/// Destroys any existing pools, then builds a new list with one entry per enum value in enum
	/// order. Each entry reuses the first inspector entry whose effectId matches and renames it to
	/// the enum name; values with no match get a blank Effect. Inspector entries whose ids match no
	/// enum value are dropped.
	/// </summary>
	private void SyncEffects()
	{
		if (effectObjectPools != null)
		{
			foreach (KeyValuePair<int, ObjectPool> effectObjectPool in effectObjectPools)
			{
				effectObjectPool.Value.DestroyPool();
			}
		}
		effectObjectPools = null;
		Array values = Enum.GetValues(typeof(GameVisualEffect));
		EffectList effectList = new EffectList();
		effectList.effectsArray = new Effect[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			object value = values.GetValue(i);
			bool effectFound = false;
			for (int j = 0; j < effects.effectsArray.Length; j++)
			{
				if (effects.effectsArray[j].effectId == (int)value)
				{
					effectList.effectsArray[i] = effects.effectsArray[j];
					effectList.effectsArray[i].effectName = value.ToString();
					effectFound = true;
					break;
				}
			}
			if (!effectFound)
			{
				effectList.effectsArray[i] = new Effect();
				effectList.effectsArray[i].effectName = value.ToString();
				effectList.effectsArray[i].effectId = (int)value;
			}
		}
		effects = effectList;
		if (!Application.isPlaying)
		{
			return;
		}
		effectObjectPools = new Dictionary<int, ObjectPool>();
		for (int k = 0; k < instance.effects.effectsArray.Length; k++)
		{
			// Effects without an object get no pool, so GetEffect cannot be used for them.
			if (effects.effectsArray[k].effectObject != null)
			{
				effectObjectPools.Add(effects.effectsArray[k].effectId, new ObjectPool(effects.effectsArray[k].effectObject, 2));
			}
		}
	}
}
