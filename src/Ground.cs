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
	/// The edge is only its two ends here: there is no mesh or collider to rebuild, since nothing
	/// is drawn and nothing collides in this build.
	/// </summary>
	public void Recreate()
	{
	}
}
