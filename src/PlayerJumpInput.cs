/*
 * Holds the jump button state in a static flag, set by JumpInputPressed and cleared by
 * JumpInputReleased.
 */
using UnityEngine;

public class PlayerJumpInput : MonoBehaviour
{
	private static PlayerJumpInput instance;
	public static bool JumpPressed { get; private set; }
	private void Start()
	{
		instance = this;
	}

	public void JumpInputPressed()
	{
		JumpPressed = true;
	}

	public void JumpInputReleased()
	{
		JumpPressed = false;
	}

}
