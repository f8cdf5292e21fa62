/*
 * Background piece in the chain of world blocks that handles position only. SetBlockStart moves
 * its own transform, and NextBlockAt reports where the following block begins, read from the
 * nextBlockAt marker. The top end, triggers, recreation and extra connections do nothing.
 */
using UnityEngine;

public class BackgroundBlock : MonoBehaviour, IWorldBlock
{
    [SerializeField]
    private Transform nextBlockAt;
    public Vector2 NextBlockAt
    {
        get
        {
            return nextBlockAt.transform.position;
        }
    }

    public Vector2 BlockTopAt
    {
        get
        {
            // Background blocks report the origin as their top, whatever their position.
            return Vector2.zero;
        }
    }

    public void SetBlockStart(Vector2 position)
    {
        transform.position = position;
    }

    public void SetBlockTopEnd(Vector2 position)
    {
    }

    public void Recreate()
    { 
    }

    public void RecalculateParent()
    {
    }

    #region IWorldBlock implementation
    Transform IWorldBlock.transform
    {
        get
        {
            return transform;
        }
    }
    public ManagedTrigger[] Triggers
    {
        get
        {
            return new ManagedTrigger[0];
        }
    }

    public void ProcessAdditionalBlockConnections(IWorldBlock previousBlock)
    {
    }
    #endregion
}
