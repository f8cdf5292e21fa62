using UnityEngine;

/// <summary>
/// A piece of the generated map, placed end to end by MapGenerator: each starts at the previous
/// one's NextBlockAt, and the previous one's ceiling is joined to its BlockTopAt.
/// </summary>
public interface IWorldBlock
{
	Transform transform { get; }

	/// <summary>
	/// World position where the following block starts.
	/// </summary>
	Vector2 NextBlockAt { get; }

	/// <summary>
	/// World position where this block's ceiling begins.
	/// </summary>
	Vector2 BlockTopAt { get; }

	void SetBlockStart(Vector2 position);

	/// <summary>
	/// Runs this block's ceiling to the given world position, the next block's BlockTopAt.
	/// </summary>
	void SetBlockTopEnd(Vector2 position);

	/// <summary>
	/// Rebuilds the block when it is taken from its pool, before it is placed.
	/// </summary>
	void Recreate();

	/// <summary>
	/// Lets the enclosing block lay out its children again after this one changed.
	/// </summary>
	void RecalculateParent();

	/// <summary>
	/// Joins what continues across blocks (grass) to the block before, or starts it afresh for null.
	/// </summary>
	void ProcessAdditionalBlockConnections(IWorldBlock previousBlock);
}
