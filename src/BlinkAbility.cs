/*
 * Hides the caster's character and plays a departure effect. For the local player it also stops
 * the player, detaches the camera and finds a landing point blinkDistance ahead on ground. Until
 * blinkTime reaches blinkDuration, Update holds that player at the landing point and slides the
 * camera there along blinkCameraTransition. After that it restores movement and camera follow,
 * plays the arrival effect, shows the character and clears player, which ends the blink. Reset
 * performs the same restore without effects.
 */
using UnityEngine;

public class BlinkAbility : BaseAbility
{
	public float blinkDuration;
	public float blinkDistance;
	public AnimationCurve blinkCameraTransition;
	public float blinkGroundOffset;

	private Player player;

	private float blinkTime;
	private Vector3 blinkPosition;
	private Vector3 startBlinkPosition;

	void Start ()
	{
		// Starts with blinkTime at its end value so Update sees no blink in progress. Because
		// player is still null, the else branch does nothing.
		blinkTime = blinkDuration;
	}

	void Update ()
	{
		if (blinkTime < blinkDuration)
		{
			blinkTime += Time.deltaTime;
			if (player.isMyPlayer)
			{
				player.transform.position = blinkPosition;
				// For example, with blinkDuration 0.5 and blinkTime 0.25, the curve is evaluated
				// at 0.5 to place the camera between the start and landing points.
				PlayerCamera.SetCameraPosition(Vector3.Lerp(startBlinkPosition, blinkPosition, blinkCameraTransition.Evaluate(blinkTime / blinkDuration)));
			}
		}
		else if (player != null)
		{
			if (player.isMyPlayer)
			{
				player.transform.position = blinkPosition;
				player.isStopped = false;
				PlayerCamera.FollowPlayer = true;

			}
			AudioManager.PlayEffect(EffectClip.SpellEffectBlinkIn, player.transform.position);
			EffectsManager.GetEffect(GameVisualEffect.BlinkInEffect, player.transform).GetComponent<PooledObject>();
			player.Character.SetCharacterActive(true);
			player = null;
		}
	}

	protected override void OnExecute(Player player)
	{
		blinkTime = 0;
		this.player = player;
		AudioManager.PlayEffect(EffectClip.SpellEffectBlinkOut, player.transform.position);
		EffectsManager.GetEffect(GameVisualEffect.BlinkOutEffect, player.transform.position).GetComponent<PooledObject>();
		this.player.Character.SetCharacterActive(false);
		if (player.isMyPlayer)
		{
			this.player.isStopped = true;
			PlayerCamera.FollowPlayer = false;
			startBlinkPosition = this.player.transform.position;
			// The landing point is computed only for the local player, and Update moves only that
			// player to it.
			blinkPosition = CalculateBlinkPosition();
		}
	}

	private Vector3 CalculateBlinkPosition()
	{
		var x = startBlinkPosition.x + blinkDistance;
		// Casts upward on the Ground layer from 200 below the start height, with length 400, to
		// find the first ground surface at the target x.
		var point = Physics2D.Raycast(new Vector2(x, startBlinkPosition.y - 200), Vector2.up,400, LayerMask.GetMask("Ground"));
		// No ground under the target: the player lands at its own height there.
		if (point.collider == null)
			return new Vector3(x, startBlinkPosition.y, player.transform.position.z);
		RaycastHit2D groundPlayerPosition;
		int ct = 0;
		// Keeps climbing while the next surface above is closer than blinkGroundOffset. For
		// example, with an offset of 1 and a hit at y 0, a cast from y 1 that hits y 1.5 has
		// distance 0.5, so the loop continues from there. It stops on no hit, on a gap of at least
		// the offset, or after 100 casts.
		do
		{
			ct++;
			Debug.Log("Hit: " + point.transform.name);
			groundPlayerPosition = point;
			point = Physics2D.Raycast(point.point + new Vector2(0, blinkGroundOffset), Vector2.up, 400, LayerMask.GetMask("Ground"));
		} while (point.collider != null && (point.distance < blinkGroundOffset && ct < 100));
		Debug.Log(groundPlayerPosition.point);
		// Lands blinkGroundOffset above the last accepted surface and keeps the player's z.
		return new Vector3(groundPlayerPosition.point.x, groundPlayerPosition.point.y + blinkGroundOffset, player.transform.position.z);
	}

	public override void Reset()
	{
		base.Reset();
		// Puts blinkTime at its end so Update does not run the arrival step again after this
		// restore.
		blinkTime = blinkDuration;
		if (player != null)
		{
			if (player.isMyPlayer)
			{
				PlayerCamera.FollowPlayer = true;
				player.isStopped = false;
			}
			player.Character.SetCharacterActive(true);
			player = null;
		}
	}
}
