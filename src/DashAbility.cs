/*
 * Execute calls the player's Leap. For the next dashDuration seconds, SpeedModifier returns
 * dashSpeed scaled by dashForceCurve over the dash's progress.
 */
using UnityEngine;

public class DashAbility : BaseAbility
{
	public float dashSpeed;
	public float dashDuration;
	public AnimationCurve dashForceCurve;

	/// <summary>
	/// Starts past any duration so there is no dash before the first cast.
	/// </summary>
	private float dashTime = float.MaxValue;
	private bool inDash;

	protected override void OnFixedUpdate()
	{
		if (dashTime < dashDuration)
		{
			dashTime += Time.fixedDeltaTime;
			inDash = true;
		}
		else
		{
			inDash = false;
		}
	}

	protected override void OnExecute(Player player)
	{
		Debug.Log("Dash");
		dashTime = 0;
		AudioManager.PlayEffect(EffectClip.SpellEffectDash, player.transform.position);
		player.Leap();
	}

	public override float SpeedModifier()
	{
		// For example, with a duration of 0.4 at dashTime 0.2, the curve is evaluated at 0.5. The
		// Min caps the input at 1 because the last step can push dashTime past the duration while
		// inDash is still true.
		return inDash ? dashForceCurve.Evaluate(Mathf.Min(dashTime/dashDuration, 1)) * dashSpeed : 0;
	}
}
