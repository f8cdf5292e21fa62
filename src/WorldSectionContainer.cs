using UnityEngine;

/// <summary>
/// A map section: WorldBlocks among its children, laid end to end and generated as one block.
/// Each Recreate registers its ManagedTriggers with the GameManager, in generation order, so both
/// players' maps number them alike; UnregisterTriggers takes them back before the section returns
/// to its pool.
/// </summary>
public class WorldSectionContainer : MonoBehaviour, IWorldBlock
{
	/// <summary>
	/// The first block's ceiling is lowered or raised to continue the previous section's ceiling.
	/// </summary>
	public bool disableCeiling;

	public WorldBlock fistBlock;

	public WorldBlock lastBlock;

	public Vector2 NextBlockAt
	{
		get { return this.lastBlock.NextBlockAt; }
	}

	public Vector2 BlockTopAt
	{
		get { return this.fistBlock.BlockTopAt; }
	}

	/// <summary>
	/// The section's origin is where its first block starts.
	/// </summary>
	public void SetBlockStart(Vector2 position)
	{
		transform.position = position;
	}

	public void SetBlockTopEnd(Vector2 position)
	{
		this.lastBlock.SetBlockTopEnd(position);
	}

	public void Recreate()
	{
		WorldBlock[] blocks = GetComponentsInChildren<WorldBlock>(true);
		for (int i = 0; i < blocks.Length; i++)
		{
			blocks[i].Recreate();
		}

		this.SetChilds();

		ManagedTrigger[] triggers = GetComponentsInChildren<ManagedTrigger>(true);
		for (int i = 0; i < triggers.Length; i++)
		{
			// A pooled section comes back with the triggers of its last use.
			triggers[i].ResetTrigger();
			GameManager.Current.RegisterTrigger(triggers[i]);
		}
	}

	/// <summary>
	/// Lays the blocks end to end in child order and joins each ceiling to the next one's.
	/// </summary>
	public void SetChilds()
	{
		WorldBlock[] blocks = GetComponentsInChildren<WorldBlock>(true);
		this.fistBlock = blocks[0];
		this.lastBlock = blocks[blocks.Length - 1];

		for (int i = 1; i < blocks.Length; i++)
		{
			blocks[i].SetBlockStart(blocks[i - 1].NextBlockAt);
			blocks[i - 1].SetBlockTopEnd(blocks[i].BlockTopAt);
		}
	}

	public void UnregisterTriggers()
	{
		ManagedTrigger[] triggers = GetComponentsInChildren<ManagedTrigger>(true);
		for (int i = 0; i < triggers.Length; i++)
		{
			GameManager.Current.UnregisterTrigger(triggers[i]);
		}
	}

	public void RecalculateParent()
	{
		this.SetChilds();
	}

	/// <summary>
	/// The first block continues from the previous section's last block, the others from the block
	/// before them.
	/// </summary>
	public void ProcessAdditionalBlockConnections(IWorldBlock previousBlock)
	{
		IWorldBlock previous = previousBlock is WorldSectionContainer ? ((WorldSectionContainer)previousBlock).lastBlock : previousBlock;

		WorldBlock[] blocks = GetComponentsInChildren<WorldBlock>(true);
		for (int i = 0; i < blocks.Length; i++)
		{
			blocks[i].ProcessAdditionalBlockConnections(previous);
			previous = blocks[i];
		}
	}

	Transform IWorldBlock.transform
	{
		get { return transform; }
	}
}
