/*
 * ExecuteSync plays stun effects on the caster's rival. It then stuns the rival, or, if the rival
 * has spell immunity, clears that immunity instead. After stunDuration seconds, OnFixedUpdate
 * calls Unstun on the stored rival and recycles the effect.
 */
using UnityEngine;

public class StunAbility : BaseAbility
{
	public float stunDuration;
	private Player player;
	private PooledObject stunEffect;
	private float stunTime;
	void Start()
	{
		stunTime = stunDuration;
	}

	protected override void OnExecute(Player player)
	{
	}

	protected override void OnExecuteSync(Player player)
	{
		var rival = GameManager.OtherPlayer(player.PlayerId);

		AudioManager.PlayEffect(EffectClip.SpellEffectStun, rival.transform.position);
		stunEffect = EffectsManager.GetEffect(GameVisualEffect.StunAbilityEffect, rival.transform).GetComponent<PooledObject>();
		stunTime = 0;

		// The rival is stored in both branches, so Unstun is called later in either case.
		this.player = rival;
		if (!rival.spellImmunity)
		{
			rival.Stun();
		}
		else
		{
			rival.spellImmunity = false;
		}
	}

	protected override void OnFixedUpdate()
	{
		if (stunTime < stunDuration)
			stunTime += Time.fixedDeltaTime;
		else
		{
			if (player != null)
			{
				player.Unstun();
				player = null;
				stunEffect.RecycleObject();
			}
		}
	}
}
