/*
 * Trigger handler: plays the coin sound and effect at the executor, then adds one to the
 * executor's Brocoins.
 */
using UnityEngine;

public class Brocoin : MonoBehaviour
{
    public void UseBrocoin(ManagedTriggerEventArgs eventArg)
    {
        AudioManager.PlayEffect(EffectClip.BrocoinGain, eventArg.Executor.transform.position);
        EffectsManager.GetEffect(GameVisualEffect.BrocoinGainEffect, eventArg.Executor.transform);
        eventArg.Executor.Brocoins++;
    }
}
