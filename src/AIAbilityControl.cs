/*
 * Holds two ability flags set in the inspector and exposes them read-only; nothing in this class
 * changes them at runtime.
 */
using UnityEngine;

public class AIAbilityControl : MonoBehaviour
{
    [SerializeField]
    private bool use1Ability;
    [SerializeField]
    private bool use2Ability;

    public bool Use1Ability
    {
        get { return use1Ability; }
    }

    public bool Use2Ability
    {
        get { return use2Ability; }
    }
}
