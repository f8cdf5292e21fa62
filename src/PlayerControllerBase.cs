/*
 * Abstract input source for a Player: subclasses report jumping and may add a speed offset, and
 * Initialize must bind the Player before ControlledPlayer is used.
 */
using UnityEngine;

public abstract class PlayerControllerBase : Photon.MonoBehaviour
{

    public Player ControlledPlayer
    {
        get
        {
            return controlledPlayer;
        }
    }

    
    Player controlledPlayer;

	public abstract bool IsJumping();

    public virtual float SpeedModifier
    {
        get
        {
            return 0;
        }
    }

    public void Initialize(Player player)
    {
        this.controlledPlayer = player;
    }
}
