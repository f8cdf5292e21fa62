/*
 * Lets each player fire a scene trigger once until it is reset. Trigger checks the player's id
 * against the ids that already fired it, then raises both triggered events with one shared
 * argument object that listeners may veto. The id is recorded only if the trigger was not vetoed.
 * ResetTrigger empties the set and raises both reset events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class PlayerUnityEvent : UnityEvent<ManagedTriggerEventArgs>
{

}

public class ManagedTriggerEventArgs
{
	public ManagedTriggerEventArgs(ManagedTrigger trigger, Player executor)
	{
		Executor = executor;
		Trigger = trigger;
	}

	public ManagedTrigger Trigger { get; private set; }
	public Player Executor { get; private set; }
	public bool IsTriggered { get; set; }
}


public class ManagedTrigger : MonoBehaviour
{
	public int triggerId;
	public PlayerUnityEvent onTiggered;
	public UnityEvent onResetTrigger;
	public PlayerUnityEvent onTiggeredPrefab;
	public UnityEvent onResetTriggerPrefab;

	public bool allowMultitrigger;
	private HashSet<string> triggerdBy = new HashSet<string>();

	public int TriggeredCount { get { return triggerdBy.Count; } }

	public void ResetTrigger()
	{
		triggerdBy.Clear();

		onResetTrigger.Invoke();
		onResetTriggerPrefab.Invoke();
	}

	public bool CanTrigger(Player player)
	{
		return !triggerdBy.Contains(player.PlayerId);
	}

	public bool Trigger(Player player)
	{
		if (CanTrigger(player))
		{
			var eventArgs = new ManagedTriggerEventArgs(this, player);
			eventArgs.IsTriggered = true;
			onTiggered.Invoke(eventArgs);
			onTiggeredPrefab.Invoke(eventArgs);

			// If a listener set IsTriggered to false, the player is not recorded and can try
			// again.
			if (eventArgs.IsTriggered)
			{
				triggerdBy.Add(player.PlayerId);
			}

			return eventArgs.IsTriggered;
		}

		return false;
	}

}
