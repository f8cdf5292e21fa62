using UnityEngine;

/// <summary>
/// A trigger on the player that counts what it touches: colliders on the Ground layer, and
/// obstacles of the SlowObject type. The player clears the counts when it resets or teleports.
/// </summary>
public class GroundTouchDetector : MonoBehaviour
{
	public int groundTouches;

	public int slowTouches;

	public bool IsOnGround
	{
		get { return this.groundTouches > 0; }
	}

	public bool IsSlowed
	{
		get { return this.slowTouches > 0; }
	}

	private void OnTriggerEnter2D(Collider2D collider)
	{
		this.CountTouch(collider, 1);
	}

	private void OnTriggerExit2D(Collider2D collider)
	{
		this.CountTouch(collider, -1);
	}

	/// <summary>
	/// Counts never drop below zero: a contact that began before the player cleared them can still
	/// end afterwards.
	/// </summary>
	private void CountTouch(Collider2D collider, int change)
	{
		if (collider.GetComponent<GrassProbe>() != null)
		{
			return;
		}

		if ((LayerMask.GetMask("Ground") & (1 << collider.gameObject.layer)) != 0)
		{
			this.groundTouches = Mathf.Max(0, this.groundTouches + change);
		}

		if (collider.CompareTag("Obstacle"))
		{
			ObstacleObject obstacle = collider.GetComponent<ObstacleObject>();
			if (obstacle != null && obstacle.obstacleType == ObstacleObject.ObstacleType.SlowObject)
			{
				this.slowTouches = Mathf.Max(0, this.slowTouches + change);
			}
		}
	}
}
