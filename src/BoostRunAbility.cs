/*
 * For runDuration seconds after Execute, SpeedModifier returns runSpeed while a sound and visual
 * effect follow the player. Both are stopped and recycled in the first physics step after the run
 * ends.
 */
using UnityEngine;

public class BoostRunAbility : BaseAbility
{
	public float runSpeed;
	public float runDuration;

	private float runTime;
	private bool inRun;
	private PooledObject runEffect;
	private AudioSource runEffectAudio;

	void Start ()
	{
		// Starts at the end of a run, so no boost is active before the first cast.
		runTime = runDuration;
	}

	protected override void OnFixedUpdate()
	{
		if (runTime < runDuration)
		{
			runTime += Time.fixedDeltaTime;
			inRun = true;
		}
		else
		{
			inRun = false;
			// runEffect marks a run still to be cleaned up, so the cleanup happens only once per
			// cast.
			if (runEffect != null)
			{
				runEffectAudio.Stop();
				runEffect.RecycleObject();
				runEffect = null;
			}
		}
	}

	protected override void OnExecute(Player player)
	{
		Debug.Log("Run");
		runTime = 0;
		runEffectAudio = AudioManager.PlayEffect(EffectClip.SpellEffectRun, player.transform);
		runEffect = EffectsManager.GetEffect(GameVisualEffect.BoostRunEffect, player.transform).GetComponent<PooledObject>();
	}

	public override float SpeedModifier()
	{
		return inRun ? runSpeed : 0;
	}
}
