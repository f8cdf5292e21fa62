/*
 * Each physics step, moves the local position from `from` to `to` over `time` seconds, with
 * `curve` shaping the progress. When `loop` is set, it restarts at `from` after reaching the end.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LinearObsticleController : MonoBehaviour 
{
	// ==========================================================================
	// Methods - Native

	private float currentTime;

	public bool isMoving;

	public Vector3 from;
	public Vector3 to;

	public float time;

	public AnimationCurve curve;

	public bool loop;

	private void FixedUpdate()
	{
		this.Move(Time.fixedDeltaTime);
	}

	private void Move(float deltaTime)
	{
		if (!this.isMoving)
		{
			return;
		}

		// Without loop, the clock stops growing once it passes time, so the object stays at its
		// last sampled position.
		if (this.currentTime > this.time)
		{
			if (this.loop)
			{
				this.currentTime = 0.0f;
			}
		}
		else
		{
			this.currentTime += deltaTime;
		}
		this.transform.localPosition = Vector3.Lerp(this.from, this.to, this.curve.Evaluate(this.currentTime / this.time));
	}

	public void StopMoving()
	{
		this.isMoving = false;

		// Snapping back and clearing the clock makes the next StartMoving begin from `from`.
		this.transform.localPosition = this.from;
		this.currentTime = 0;
	}

	public void StartMoving()
	{
		this.isMoving = true;
	}
}
