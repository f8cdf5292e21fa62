/*
 * Reports jumping while the on-screen jump input or the space key is held.
 */
using UnityEngine;

public class UserPlayerController : PlayerControllerBase
{
    public override bool IsJumping()
    {
        return PlayerJumpInput.JumpPressed || Input.GetKey(KeyCode.Space) || Input.GetKeyDown(KeyCode.Space);

    }
}
