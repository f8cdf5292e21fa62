using UnityEngine;

/// <summary>
/// A floor or ceiling edge of a WorldBlock. It runs from this transform to an endpoint given
/// relative to it with y pointing down: endpoint (8, 2) from (2, 5) ends at (10, 3).
/// </summary>
public class Ground : MonoBehaviour
{
	private Vector2 endpoint;

	/// <summary>
	/// World position of the end of the edge.
	/// </summary>
	public Vector2 NextBlockAt
	{
		get { return new Vector2(transform.position.x + this.endpoint.x, transform.position.y - this.endpoint.y); }
	}

	public void SetEndpoint(Vector2 endpoint)
	{
		this.endpoint = endpoint;
	}

	/// <summary>
	/// Rebuilds the edge collider from this transform to NextBlockAt.
	/// </summary>
	public void Recreate()
	{
		GetComponent<EdgeCollider2D>().points = new Vector2[] { Vector2.zero, transform.InverseTransformPoint(NextBlockAt) };
	}
}
