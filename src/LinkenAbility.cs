/*
 * ExecuteSync sets spellImmunity on the player and starts a looping sound and an effect for
 * immunityDuration seconds. OnFixedUpdate ends these when time runs out, clearing the flag itself.
 * It also ends them early if something else has already cleared spellImmunity, as the stun and
 * thunderbolt abilities do when immunity absorbs their hit.
 */
using UnityEngine;

public class LinkenAbility : BaseAbility
{
	public float immunityDuration;
	private float immunityTime;
	private Player player;
	private PooledObject immunityEffect;
	private AudioSource immunityEffectAudio;

	void Start ()
	{
		immunityTime = immunityDuration;
	}

	/// <summary>
	/// Left empty; all the work is in OnExecuteSync.
	/// </summary>
	protected override void OnExecute(Player player)
	{
	}

	protected override void OnExecuteSync(Player player)
	{
		this.player = player;
		this.player.spellImmunity = true;
		immunityTime = 0;
		immunityEffectAudio = AudioManager.PlayEffect(EffectClip.SpellEffectLinken, player.transform);
		immunityEffectAudio.loop = true;
		immunityEffect = EffectsManager.GetEffect(GameVisualEffect.SpellImmunityEffect, player.transform).GetComponent<PooledObject>();
	}

	protected override void OnFixedUpdate()
	{
		if (immunityTime < immunityDuration)
		{
			immunityTime += Time.fixedDeltaTime;
			// On an early end, immunityTime jumps to the full duration and immunityEffect becomes
			// null, so the else branch does nothing more.
			if (!player.spellImmunity)
			{
				immunityEffect.RecycleObject();
				immunityEffect = null;
				immunityTime = immunityDuration;
				immunityEffectAudio.Stop();
				AudioManager.PlayEffect(EffectClip.SpellEffectLinkenEnd, player.transform.position);
			}
		}
		else
		{
			if (immunityEffect != null)
			{
				player.spellImmunity = false;
				immunityEffect.RecycleObject();
				immunityEffect = null;
				immunityEffectAudio.Stop();
				AudioManager.PlayEffect(EffectClip.SpellEffectLinkenEnd, player.transform.position);
			}
		}
	}
}
