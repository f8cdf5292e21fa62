// Stand-in for the game's web service (the one AzureServiceManager calls): the state it keeps, all in
// memory, first filled from seed.json (catalogue, quests, season, rank path, tournaments, vouchers, news,
// a couple of players). Tests may read and change it between calls; the server locks it while it answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

public class BackendState
{
	public string ClientVersion;
	public int StartMoney;
	public Season Season;
	/// <summary>The catalogue; an entry with SetItems is a set, sold as a whole.</summary>
	public List<StoreEntry> Store = new List<StoreEntry>();
	public List<Quest> Quests = new List<Quest>();
	public List<RankCheckpoint> RankPath = new List<RankCheckpoint>();
	public List<Tournament> PreviousTournaments = new List<Tournament>();
	public Tournament NextTournament;
	public List<Voucher> Vouchers = new List<Voucher>();
	public List<NewsItem> News = new List<NewsItem>();
	public List<Account> Accounts = new List<Account>();

	/// <summary>Account ids that confirmed their invitation to the next tournament, in that order.</summary>
	public List<string> NextTournamentUsers = new List<string>();
	/// <summary>When the tournament data last changed other than by the clock.</summary>
	public DateTime TournamentsChanged;

	public Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
	public Dictionary<string, Run> Runs = new Dictionary<string, Run>();
	public Dictionary<string, ThirdPartyProcess> ThirdPartyProcesses = new Dictionary<string, ThirdPartyProcess>();
	public Dictionary<string, DeviceVerification> DeviceVerifications = new Dictionary<string, DeviceVerification>();
	public List<Feedback> Feedback = new List<Feedback>();

	private DateTime lastStamp;

	/// <summary>A time later than every one given before, so that a change is always newer than the last.</summary>
	public DateTime Stamp()
	{
		DateTime now = DateTime.UtcNow;
		lastStamp = now > lastStamp ? now : lastStamp.AddMilliseconds(1);
		return lastStamp;
	}

	public static string NewId()
	{
		return Guid.NewGuid().ToString("N");
	}

	public Account AccountByToken(string token)
	{
		Session session;
		if (token == null || !Sessions.TryGetValue(token, out session))
			return null;
		return AccountById(session.AccountId);
	}

	public Account AccountById(string id)
	{
		return Accounts.FirstOrDefault(a => a.Id == id);
	}

	public Account AccountByEmail(string email)
	{
		return Accounts.FirstOrDefault(a => a.Email != null && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
	}

	public StoreEntry StoreEntry(string id)
	{
		return Store.FirstOrDefault(s => s.Id == id);
	}

	/// <summary>Starts a session for the account and gives its login token.</summary>
	public string SignIn(Account account)
	{
		string token = NewId();
		Sessions[token] = new Session { AccountId = account.Id };
		return token;
	}

	/// <summary>A new player: start money, the day's quests, the news and the rank path's free checkpoints.</summary>
	public Account CreateAccount(string email, string password)
	{
		DateTime now = Stamp();
		Account account = new Account
		{
			Id = NewId(),
			Email = email,
			Password = password,
			Money = StartMoney,
			Created = now,
			NotificationsChanged = now,
			RankPathChanged = now
		};
		foreach (Quest quest in Quests)
			account.Quests.Add(quest.Assign(now));
		foreach (NewsItem news in News)
			account.Notifications.Add(new Notification { Id = NewId(), Type = Notification.News, Created = now, NewsItem = news });
		Accounts.Add(account);
		ReachCheckpoints(account);
		return account;
	}

	/// <summary>Grants the rewards of the rank path checkpoints the account's rank has newly reached.</summary>
	public void ReachCheckpoints(Account account)
	{
		foreach (RankCheckpoint checkpoint in RankPath)
		{
			if (account.Rank < checkpoint.RequiredRank || account.ReachedCheckpoints.Contains(checkpoint.RequiredRank))
				continue;
			account.ReachedCheckpoints.Add(checkpoint.RequiredRank);
			account.RankPathChanged = Stamp();
			if (checkpoint.Type == RankCheckpoint.Coins)
				account.Money += checkpoint.RewardBrocoins;
			else if (checkpoint.Type == RankCheckpoint.Item || checkpoint.Type == RankCheckpoint.Ability)
				account.GiveItem(checkpoint.RewardItem);
		}
	}

	/// <summary>1 for the highest rank; players of equal rank share a place.</summary>
	public int WorldRank(Account account)
	{
		return 1 + Accounts.Count(a => a.Rank > account.Rank);
	}

	public static BackendState Load(string seedPath)
	{
		JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
		Seed seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), options);
		DateTime now = DateTime.UtcNow;

		BackendState state = new BackendState
		{
			ClientVersion = seed.ClientVersion,
			StartMoney = seed.StartMoney,
			Season = seed.Season,
			Store = seed.Store,
			Quests = seed.Quests,
			RankPath = seed.RankPath,
			PreviousTournaments = seed.PreviousTournaments,
			NextTournament = seed.NextTournament,
			Vouchers = seed.Vouchers,
			News = seed.News
		};
		state.Season.Start = now.AddDays(-state.Season.StartedDaysAgo);
		foreach (StoreEntry entry in state.Store)
			entry.Updated = now;
		foreach (Tournament tournament in state.PreviousTournaments.Concat(new[] { state.NextTournament }))
		{
			if (tournament != null)
				tournament.SetTimes(now);
		}
		state.TournamentsChanged = now;

		foreach (SeedAccount seedAccount in seed.Accounts)
		{
			Account account = state.CreateAccount(seedAccount.Email, seedAccount.Password);
			account.FirstName = seedAccount.FirstName;
			account.LastName = seedAccount.LastName;
			account.Nick = seedAccount.Nick;
			account.NickHash = seedAccount.NickHash;
			account.Money = seedAccount.Money;
			account.Rank = seedAccount.Rank;
			account.EmailVerified = seedAccount.EmailVerified;
			state.ReachCheckpoints(account);
		}
		return state;
	}

	private class Seed
	{
		public string ClientVersion;
		public int StartMoney;
		public Season Season;
		public List<StoreEntry> Store;
		public List<Quest> Quests;
		public List<RankCheckpoint> RankPath;
		public List<Tournament> PreviousTournaments;
		public Tournament NextTournament;
		public List<Voucher> Vouchers;
		public List<NewsItem> News;
		public List<SeedAccount> Accounts;
	}

	private class SeedAccount
	{
		public string Email, Password, FirstName, LastName, Nick;
		public int NickHash, Money, Rank;
		public bool EmailVerified;
	}
}

public class Account
{
	public string Id, Email, Password, FirstName, LastName, Nick, FacebookId;
	public int NickHash, Money, Rank;
	public bool Banned, EmailVerified;
	public float LongestRunDistance;
	public DateTime? LongestRunDate;
	/// <summary>The season of the longest run; a player with a run this season is active in it.</summary>
	public string LongestRunSeason;
	public DateTime Created, LastSeen, NotificationsChanged, RankPathChanged;
	public List<Quest> Quests = new List<Quest>();
	public List<OwnedItem> Items = new List<OwnedItem>();
	public List<string> Friends = new List<string>();
	public List<Notification> Notifications = new List<Notification>();
	public List<int> ReachedCheckpoints = new List<int>();
	public List<string> UsedVouchers = new List<string>();
	public EmailedCode EmailCode, ResetCode;
	/// <summary>The verdict of the last device verification: 0 error, 1 not challenged, 2 challenged.</summary>
	public int DeviceVerdict;

	/// <summary>How other players see the name: the nick with its number, or the full name.</summary>
	public string DisplayName
	{
		get { return string.IsNullOrEmpty(Nick) ? (FirstName + " " + LastName).Trim() : Nick + "#" + NickHash; }
	}

	public OwnedItem GiveItem(string storeId)
	{
		OwnedItem item = new OwnedItem { Id = BackendState.NewId(), StoreId = storeId };
		Items.Add(item);
		return item;
	}

	public bool Owns(string storeId)
	{
		return Items.Any(i => i.StoreId == storeId);
	}
}

public class Session
{
	public string AccountId;
}

public class OwnedItem
{
	/// <summary>Unique per copy owned.</summary>
	public string Id;
	public string StoreId;
}

public class StoreEntry
{
	public string Id;
	public int Price, ActionPrice;
	public bool Available;
	public List<string> SetItems;
	public DateTime Updated;

	/// <summary>What it costs now: the action price when there is one.</summary>
	public int Cost
	{
		get { return ActionPrice > 0 ? ActionPrice : Price; }
	}
}

/// <summary>A quest in the seed, and each player's copy of it with the progress.</summary>
public class Quest
{
	public int QuestId, QuestType, RewardType;
	public string Title, RewardValue;
	public int? RequiredAbility1, RequiredAbility2, RequiredBrocoinCount, RequiredRunCount;
	public float? RequiredRunDistance, RequiredRunTime;
	public int BrocoinCount, RunCount;
	public float RunDistance, RunTime;
	public bool Acquired;
	public DateTime Created;

	public Quest Assign(DateTime created)
	{
		Quest copy = (Quest)MemberwiseClone();
		copy.Created = created;
		return copy;
	}
}

public class RankCheckpoint
{
	public const int None = 0, Coins = 1, Item = 2, Ability = 3;
	public int RequiredRank, Type, RewardBrocoins;
	public string RewardItem;
}

public class Season
{
	public string Id;
	public int Number, Map;
	public double StartedDaysAgo, LengthDays;
	public DateTime Start;
}

public class Tournament
{
	public const int NotStarted = 0, InvitationOpen = 1, InvitationClose = 2, Finished = 3, Canceled = 4;
	public string Id, Winner, Replay, Highlights, Stream;
	public int Status, Season, SeasonPart, MaxInvites, MinRank;
	/// <summary>Seed times, in hours from the moment the seed is loaded.</summary>
	public double TournamentHours, ReplayExpiresHours, InvitationOpensHours, InvitationClosesHours;
	public DateTime Time, ReplayExpires, InvitationOpens, InvitationCloses;

	public void SetTimes(DateTime now)
	{
		Time = now.AddHours(TournamentHours);
		ReplayExpires = now.AddHours(ReplayExpiresHours);
		InvitationOpens = now.AddHours(InvitationOpensHours);
		InvitationCloses = now.AddHours(InvitationClosesHours);
	}

	/// <summary>The status of the next tournament, from the clock.</summary>
	public int StatusAt(DateTime now)
	{
		if (now < InvitationOpens)
			return NotStarted;
		if (now < InvitationCloses)
			return InvitationOpen;
		if (now < Time)
			return InvitationClose;
		return Finished;
	}
}

public class Voucher
{
	public string Code;
	public List<VoucherGood> Goods = new List<VoucherGood>();
}

public class VoucherGood
{
	public const int Item = 1, Coins = 2;
	public int GoodType;
	public string GoodValue;
}

public class NewsItem
{
	public string Title, SubTitle, Text, TitleColor, Image, ButtonText, ButtonUrl;
	public int ButtonType;
}

public class Notification
{
	public const int FriendRequest = 1, News = 2, TournamentInvite = 3;
	public const int Invited = 0, Confirmed = 1, Declined = 2, Closed = 3;
	public string Id;
	public int Type;
	public DateTime Created;
	public bool Dismissed;
	public string FromAccountId;
	public NewsItem NewsItem;
	public string TournamentId;
	public int InviteStatus;
}

/// <summary>A code the service would send by email.</summary>
public class EmailedCode
{
	public string Code;
	public DateTime Expires;
	public int FailedAttempts;
}

public class Run
{
	public string Id, UserId1, UserId2;
	public List<string> Reported = new List<string>();
}

/// <summary>A sign-in through Facebook: started by the client, ended by the page the sign-in redirects to.</summary>
public class ThirdPartyProcess
{
	public string Token;
	/// <summary>The account to link, when the process was started signed in.</summary>
	public string LinkAccountId;
	public int Status;
	public string LoginToken;
}

public class DeviceVerification
{
	public string Id, AccountId;
	public int Nonce;
}

public class Feedback
{
	public string AccountId, Description;
	public int Rating, Type;
}
