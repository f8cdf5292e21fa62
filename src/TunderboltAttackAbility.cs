/*
 * ExecuteSync shows the strike on the caster's rival. If the rival has spell immunity, the hit
 * only clears that immunity; otherwise it sets isSlowed with a slow effect. OnFixedUpdate clears
 * isSlowed and recycles the effect after slowDuration seconds.
 */
using UnityEngine;

public class TunderboltAttackAbility : BaseAbility
{
	public float slowDuration;

	private Player player;
	private PooledObject fireEffect;

	private float slowTime;

	protected override void OnExecute(Player player)
	{
	}

	protected override void OnExecuteSync(Player player)
	{
		var rival = GameManager.OtherPlayer(player.PlayerId);

		AudioManager.PlayEffect(EffectClip.SpellEffectTunder, rival.transform.position);
		EffectsManager.GetEffect(GameVisualEffect.TunderboltAttackEffect, rival.transform);

		if (!rival.spellImmunity)
		{
			// The timer is reset only when the hit lands, so an absorbed hit leaves a running slow
			// untouched.
			slowTime = 0;

			this.player = rival;
			rival.isSlowed = true;
			this.fireEffect = EffectsManager.GetEffect(GameVisualEffect.TunderboltSlowEffect, rival.transform).GetComponent<PooledObject>();
		}
		else
		{
			rival.spellImmunity = false;
		}
	}

	protected override void OnFixedUpdate()
	{
		if (slowTime < slowDuration)
			slowTime += Time.fixedDeltaTime;
		else
		{
			// fireEffect marks an active slow, so isSlowed is cleared only once per landed hit.
			if (fireEffect != null)
			{
				fireEffect.RecycleObject();
				fireEffect = null;

				player.isSlowed = false;
			}
		}
	}
}
