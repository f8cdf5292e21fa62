/*
 * Serializable record of one player: identity, login token, coins, season stats, quests,
 * notifications, rank path, tournaments, tutorial state, verification flags and chosen abilities.
 * LoggedUser saves it to and loads it from the player file and fills it from server data. The
 * constructor creates every list and sub-object and sets default abilities, so a new instance has
 * no null collections; LoggedUser's accessors still null-check the sub-objects.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class UserData
{
	// ==========================================================================
	// Properties

	public string PlayerFirstname
	{
		get;
		set;
	}

	public string PlayerLastname
	{
		get;
		set;
	}

	public string PlayerNick
	{
		get;
		set;
	}

	/// <summary>
	/// LoggedUser builds this as "#" followed by the server's nickhashnumber.
	/// </summary>
	public string PlayerNickHash
	{
		get;
		set;
	}

	public string PlayerId
	{
		get;
		set;
	}

	public string FacebookId
	{
		get;
		set;
	}

	public string FacebookToken
	{
		get;
		set;
	}

	public string LoginToken
	{
		get;
		set;
	}

	/// <summary>
	/// Brocoins reads and writes this field directly; LoggedUser overwrites it from the server only
	/// when the player has no pending transactions.
	/// </summary>
	private int ip;

	public int Brocoins
	{
		get
		{
			return this.ip;
		}
		set
		{
			this.ip = value;
		}
	}
		
	public int PlayerRank
	{
		get;
		set;
	}

	public string SeasonId
	{
		get;
		set;
	}

	public int Season
	{
		get;
		set;
	}

	public int SeasonDay
	{
		get;
		set;
	}

	public int SeasonMap
	{
		get;
		set;
	}

	public float SeasonProgress
	{
		get;
		set;
	}

	public int WorldRank
	{
		get;
		set;
	}

	public float LongestRunDistance
	{
		get;
		set;
	}

	public DateTime LongestRunDate
	{
		get;
		set;
	}

	public List<string> EquipedItems
	{
		get;
		set;
	}

	public bool EmailVerified
	{
		get;
		set;
	}

	public List<DailyQuest> DailyQuests
	{
		get;
		set;
	}

	public bool NewQuests
	{
		get;
		set;
	}

	public Notifications Notifications
	{
		get;
		set;
	}

	public bool NewNotifications
	{
		get;
		set;
	}

	public RankPath RankPath
	{
		get;
		set;
	}

	/// <summary>
	/// When set, LoggedUser resumes the tutorial on load and keeps local quests instead of loading
	/// them from the server.
	/// </summary>
	public bool TutorialActive
	{
		get;
		set;
	}

	public int TutorialStep
	{
		get;
		set;
	}

	public bool FRACH
	{
		get;
		set;
	}

	/// <summary>
	/// Both flags are written by LoggedUser.VerifyDevice; a false FRACHCheck makes the next file
	/// load run verification again.
	/// </summary>
	public bool FRACHCheck
	{
		get;
		set;
	}

	public Tournaments Tournaments
	{
		get;
		set;
	}

	public BaseAbility.AbilityTypes VsAbility1
	{
		get;
		set;
	}

	public BaseAbility.AbilityTypes VsAbility2
	{
		get;
		set;
	}

	public BaseAbility.AbilityTypes TrainingAbility1
	{
		get;
		set;
	}

	public BaseAbility.AbilityTypes TrainingAbility2
	{
		get;
		set;
	}

	// ==========================================================================
	// Methods - Constructors

	public UserData()
	{
		// Default ability picks, used until the player chooses others.
		this.VsAbility1	= BaseAbility.AbilityTypes.Speed1;
		this.VsAbility2	= BaseAbility.AbilityTypes.Defence1;

		this.TrainingAbility1 = BaseAbility.AbilityTypes.Speed1;
		this.TrainingAbility2 = BaseAbility.AbilityTypes.Defence1;

		this.EquipedItems	= new List<string>();
		this.DailyQuests	= new List<DailyQuest>();
		this.Notifications	= new Notifications();
		this.RankPath		= new RankPath();
		this.Tournaments	= new Tournaments();
	}
}
