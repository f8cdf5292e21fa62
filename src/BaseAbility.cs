/*
 * Base class for abilities. Execute takes manaCost from the player's mana, starts the cooldown at
 * its full length and then calls the subclass's OnExecute. ExecuteSync only calls OnExecuteSync.
 * Each physics step, FixedUpdate counts the cooldown down before calling OnFixedUpdate, which is
 * where subclasses time their own effects.
 */
using UnityEngine;

public abstract class BaseAbility : MonoBehaviour
{
	public enum AbilityTypes
	{
		Defence1 = 0,
		Defence2 = 1,
		Defence3 = 2,
		Offence1 = 3,
		Offence2 = 4,
		Offence3 = 5,
		Speed1 = 6,
		Speed2 = 7,
		Speed3 = 8,
	}

	public Sprite abilityIcon;
	public AbilityTypes abilityType;
	public float manaCost;

	private float cooldownCurrent;
	public float cooldown;

	public string abilityTitle;
	public string abilityDescription;

	public int brocoinCost;
	public int rankReuired;

	/// <summary>
	/// Gives the fraction of the cooldown still left: 1 right after Execute, falling to 0. For
	/// example, a cooldown of 4 with 1 second left gives 0.25. A cooldown of zero or less returns 0
	/// rather than dividing.
	/// </summary>
	public float CooldownProgress { get { if(cooldown <= 0) return 0; return cooldownCurrent / cooldown; } }
	public float CooldownValue { get { return cooldownCurrent; } }

	public void FixedUpdate()
	{
		if (cooldownCurrent > 0)
		{
			cooldownCurrent -= Time.fixedDeltaTime;
			// Clamps at zero so the remaining time and CooldownProgress never go negative.
			if (cooldownCurrent < 0)
				cooldownCurrent = 0;
		}
		OnFixedUpdate();
	}

	public void Execute(Player player)
	{
		Debug.Log("Executing ability id:" + GetInstanceID());
		player.mana -= this.manaCost;
		this.cooldownCurrent = this.cooldown;
		OnExecute(player);
	}

	public void ExecuteSync(Player player)
	{
		OnExecuteSync(player);
	}

	protected abstract void OnExecute(Player player);

	protected virtual void OnExecuteSync(Player player)
	{
	}

	protected virtual void OnFixedUpdate()
	{
	}

	public virtual void Reset()
	{
		cooldownCurrent = 0;
	}

	/// <summary>
	/// Extra speed this ability adds. It is 0 here, and the run and dash abilities override it
	/// while they are active.
	/// </summary>
	public virtual float SpeedModifier()
	{
		return 0;
	}
}
