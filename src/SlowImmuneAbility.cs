/*
 * OnExecute gives the caster slowImmunity, with a looping shield sound and an effect. After
 * immunityDuration seconds, OnFixedUpdate stops the sound, clears the flag and recycles the
 * effect. OnExecuteSync only logs.
 */
using UnityEngine;

public class SlowImmuneAbility : BaseAbility
{
    public float immunityDuration;

    private PooledObject immunityEffect;
    private AudioSource immunityEffectAudio;

    private Player player;

    /// <summary>
    /// Starts at 0 with no Start method. The else branch stays idle until a cast because it first
    /// checks immunityEffect.
    /// </summary>
    private float immunityTime;

    protected override void OnExecute(Player player)
    {
        Debug.Log("Slow inmmunity executed");

        this.player = player;
        this.player.slowImmunity = true;
        immunityTime = 0;
        immunityEffectAudio = AudioManager.PlayEffect(EffectClip.SpellEffectShield, player.transform);
        immunityEffectAudio.loop = true;
        immunityEffect = EffectsManager.GetEffect(GameVisualEffect.SlowImmunityEffect, player.transform).GetComponent<PooledObject>();
    }

    protected override void OnExecuteSync(Player player)
    {
        Debug.Log("Slow inmmunity executed sync");
    }

    protected override void OnFixedUpdate()
    {
        if (immunityTime < immunityDuration)
            immunityTime += Time.fixedDeltaTime;
        else
        {
            // immunityEffect marks an active immunity, so the cleanup runs only once per cast.
            if (immunityEffect != null)
            {
                immunityEffectAudio.Stop();
                player.slowImmunity = false;
                immunityEffect.RecycleObject();
                immunityEffect = null;
            }
        }
    }
}
