/*
 * Gathers every BaseAbility under this object, inactive ones included, into a lookup keyed by
 * ability type, and publishes itself as a static instance for lookups by type.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityLoadoutManager : MonoBehaviour
{
    private static AbilityLoadoutManager instance;

    private Dictionary<BaseAbility.AbilityTypes, BaseAbility> abilities;

    /// <summary>
    /// Throws KeyNotFoundException for a type no child ability has.
    /// </summary>
    public BaseAbility this[BaseAbility.AbilityTypes type]
    {
        get { return abilities[type]; }
    }

    public static AbilityLoadoutManager Instance
    {
        get { return instance; }
    }

    private void Start()
    {
        instance = this;

        abilities = new Dictionary<BaseAbility.AbilityTypes, BaseAbility>();
        BaseAbility[] abils = GetComponentsInChildren<BaseAbility>(true);

        for (int i = 0; i < abils.Length; i++)
        {
            // Add throws on a second ability with the same type, so each type may appear only once
            // among the children.
            abilities.Add(abils[i].abilityType, abils[i]);
        }
    }

}
