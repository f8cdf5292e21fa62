using UnityEngine;

public class ManaPotion : MonoBehaviour
{
	public float addedMana;
	
	public UnityEngine.Events.UnityEvent onPotionUsed;

	public void UsePotion(ManagedTriggerEventArgs eventArg)
	{
		var player = eventArg.Executor;
		// At full mana the potion is not used and the trigger is marked as not fired.
		if (player.mana < player.maxMana)
		{
			onPotionUsed.Invoke();
			AudioManager.PlayEffect(EffectClip.ManaGain, player.transform.position);
			EffectsManager.GetEffect(GameVisualEffect.ManaGainEffect, player.transform);
			
			// The pickup hides at once, or, when each player may take it, once its trigger has fired before.
			if (!eventArg.Trigger.allowMultitrigger || eventArg.Trigger.TriggeredCount > 0)
			{
				gameObject.SetActive(false);
			}
			player.mana += addedMana;
			// Mana is capped at maxMana.
			if(player.mana > player.maxMana)
				player.mana = player.maxMana;
		}
		else 
			eventArg.IsTriggered = false;
	}
}
