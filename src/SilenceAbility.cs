/*
 * ExecuteSync silences the caster's rival and shows an effect on it. Once silenceDuration seconds
 * of physics steps have passed, OnFixedUpdate calls Unsilence on that rival and forgets it.
 */
using UnityEngine;

public class SilenceAbility : BaseAbility
{
	public float silenceDuration;
	private Player player;
	private float silenceTime;
	void Start()
	{
		// Starts at the end of a silence, so nothing is pending before the first cast.
		silenceTime = silenceDuration;
	}

	protected override void OnExecute(Player player)
	{
	}

	protected override void OnExecuteSync(Player player)
	{
		silenceTime = 0;

		// The rival is found from the caster's PlayerId.
		var rival = GameManager.OtherPlayer(player.PlayerId);

		this.player = rival;
		rival.Silence();

		AudioManager.PlayEffect(EffectClip.SpellEffectSilenc, player.transform.position);
		EffectsManager.GetEffect(GameVisualEffect.SilenceAbilityEffect, rival.transform).GetComponent<PooledObject>();
	}

	protected override void OnFixedUpdate()
	{
		if (silenceTime < silenceDuration)
			silenceTime += Time.fixedDeltaTime;
		else
		{
			if (player != null)
			{
				player.Unsilence();
				player = null;
			}
		}
	}
}
