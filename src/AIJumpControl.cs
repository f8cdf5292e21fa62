/*
 * Exposes an inspector-set jump time and a flag that disables jumping, both read-only for other
 * components.
 */
using UnityEngine;

public class AIJumpControl : MonoBehaviour
{
    [SerializeField]
    private float jumpTime;
    [SerializeField]
    private bool disableJump;


    public float JumpTime
    {
        get { return jumpTime; }
    }

    public bool DisableJump
    {
        get { return disableJump; }
    }
}
