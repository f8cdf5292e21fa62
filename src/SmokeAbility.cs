/*
 * Places a smoke effect at the caster's position and registers it with GameManager to be recycled
 * when the game finishes.
 */
using UnityEngine;

public class SmokeAbility : BaseAbility
{
	private PooledObject smokeEffect;

	protected override void OnExecute(Player player)
	{
		// Recycles any previous smoke first, so this instance keeps at most one smoke alive.
		if (smokeEffect != null)
		{
			smokeEffect.RecycleObject();
			smokeEffect = null;
		}
		AudioManager.PlayEffect(EffectClip.SpellEffectSmoke, player.transform.position);
		smokeEffect = EffectsManager.GetEffect(GameVisualEffect.SmokeEffect, player.transform.position).GetComponent<PooledObject>();
		GameManager.RegisterObjectToBeRecycledOnFinish(smokeEffect);
	}

	public override void Reset()
	{
		if (smokeEffect != null)
		{
			smokeEffect.RecycleObject();
			smokeEffect = null;
		}
		base.Reset();
	}
}
