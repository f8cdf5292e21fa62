/*
 * Sets a body's gravity scale from its horizontal speed, so faster motion means less gravity. Each
 * physics step, speed comes from the change in x since the last step, is divided by
 * liftSpeedRange, and is passed through liftCurve; the curve's result scales gravity down from
 * gravityScaleRange.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class LiftGenerator2D : MonoBehaviour 
{
	// ==========================================================================
	// Fields

	private Rigidbody2D rigidBody;

	[SerializeField]
	private float gravityScaleRange;
	[SerializeField]
	private float liftSpeedRange;
	[SerializeField]
	private AnimationCurve liftCurve;

	private float lastPosition;

	// ==========================================================================
	// Methods - Native

	private void Awake()
	{
		this.rigidBody	= this.GetComponent<Rigidbody2D>();
	}

	private void Start()
	{
		// Seeding with the starting x keeps the first step from seeing a jump from zero as a huge
		// speed.
		this.lastPosition = this.transform.position.x;
	}

	private void FixedUpdate()
	{
		float currentSpeed	= (this.transform.position.x - this.lastPosition) / Time.fixedDeltaTime;
		this.lastPosition = this.transform.position.x;

		// Speed keeps its sign, so leftward motion gives a negative ratio. Example: range 10 and
		// speed 5 evaluate the curve at 0.5; a result of 0.25 with gravityScaleRange 2 gives a
		// gravity scale of 1.5.
		float heightPercent = this.liftCurve.Evaluate(currentSpeed / this.liftSpeedRange);
		this.rigidBody.gravityScale = this.gravityScaleRange * (1.0f - heightPercent);
	}
}
