// Stand-in for the game's web service: what each endpoint does with the state and answers, with the
// names, values and answer fields that AzureServiceManager and its callers use. Codes the service would
// send by email are printed and kept; GET _test/codes?email=... (a part of this stand-in only, for tests)
// reads them back. GET fbcallback?state=...&code=... is the page Facebook's sign-in redirects to.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

public class BackendService
{
	public class Answer
	{
		public int Status = 200;
		public string ContentType = "application/json";
		public byte[] Body;
	}

	private class Refusal : Exception
	{
		public readonly int Status;

		public Refusal(int status, string message) : base(message)
		{
			Status = status;
		}
	}

	// A blank 1x1 picture, for the news image.
	private static readonly byte[] Picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

	private readonly BackendState state;
	private readonly Dictionary<string, Func<NameValueCollection, JsonNode>> endpoints;
	private readonly Random random = new Random();

	/// <summary>The server's own address, for the news images it serves.</summary>
	public string BaseAddress;

	public BackendService(BackendState state)
	{
		this.state = state;
		endpoints = new Dictionary<string, Func<NameValueCollection, JsonNode>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "createuser", CreateUser },
			{ "loginUser", LoginUser },
			{ "getUser", GetUser },
			{ "resetpasswordrequest", ResetPasswordRequest },
			{ "resetuserpassword", ResetUserPassword },
			{ "resendverificationemail", ResendVerificationEmail },
			{ "verifyuseremail", VerifyUserEmail },
			{ "changeusernickname", ChangeUserNickname },
			{ "disconnectdevice", DisconnectDevice },
			{ "initiatethirdparty", InitiateThirdParty },
			{ "checkthirdparty", CheckThirdParty },
			{ "initiatedeviceverification", InitiateDeviceVerification },
			{ "verifydevice", VerifyDevice },
			{ "getlatestclientversion", p => new JsonObject { ["version"] = state.ClientVersion } },
			{ "leaderboard", Leaderboard },
			{ "getUserFriends", GetUserFriends },
			{ "createfriendrequest", CreateFriendRequest },
			{ "acceptfriendrequest", AcceptFriendRequest },
			{ "dismissnotification", DismissNotification },
			{ "getnotifications", GetNotifications },
			{ "getstoreitems", GetStoreItems },
			{ "getuseritems", GetUserItems },
			{ "buystoreitem", BuyStoreItem },
			{ "buystoreset", BuyStoreSet },
			{ "redeemVoucher", RedeemVoucher },
			{ "createrun", CreateRun },
			{ "updateresults", UpdateResults },
			{ "updatesoloresults", UpdateSoloResults },
			{ "createfeedback", CreateFeedback },
			{ "getuserrankpath", GetUserRankPath },
			{ "gettournamentseasondata", GetTournamentSeasonData },
			{ "tournamentprocessinvite", TournamentProcessInvite },
			{ "_test/codes", TestCodes }
		};
	}

	public Answer Handle(string endpoint, NameValueCollection p)
	{
		try
		{
			if (endpoint.Equals("fbcallback", StringComparison.OrdinalIgnoreCase))
				return new Answer { ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(FacebookCallback(p)) };
			if (endpoint.StartsWith("img/", StringComparison.OrdinalIgnoreCase))
				return new Answer { ContentType = "image/png", Body = Picture };
			Func<NameValueCollection, JsonNode> handler;
			if (!endpoints.TryGetValue(endpoint, out handler))
				throw new Refusal(404, "No endpoint " + endpoint);
			return Json(200, handler(p));
		}
		catch (Refusal refusal)
		{
			return Json(refusal.Status, new JsonObject { ["error"] = refusal.Message });
		}
		catch (Exception e)
		{
			Console.Error.WriteLine(e);
			return Json(500, new JsonObject { ["error"] = e.Message });
		}
	}

	private static Answer Json(int status, JsonNode body)
	{
		return new Answer { Status = status, Body = Encoding.UTF8.GetBytes(body.ToJsonString()) };
	}

	// ---- reading what the client sent

	private static string Required(NameValueCollection p, string key)
	{
		string value = p[key];
		if (string.IsNullOrEmpty(value))
			throw new Refusal(400, "Missing " + key);
		return value;
	}

	private static float Number(string text)
	{
		float value;
		if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			return value;
		return 0f;
	}

	/// <summary>The player of the login token; an unknown token is refused with 403.</summary>
	private Account Player(NameValueCollection p)
	{
		Account account = state.AccountByToken(p["logintoken"]);
		if (account == null)
			throw new Refusal(403, "Unknown login token");
		account.LastSeen = DateTime.UtcNow;
		return account;
	}

	private static string Date(DateTime? date)
	{
		return date.HasValue ? date.Value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture) : null;
	}

	// ---- accounts

	private JsonNode CreateUser(NameValueCollection p)
	{
		string email = p["email"];
		string password = p["password"];
		if (string.IsNullOrEmpty(email) || !email.Contains("@") || string.IsNullOrEmpty(password))
			return new JsonObject { ["ERRORCODE"] = "2" };
		if (state.AccountByEmail(email) != null)
			return new JsonObject { ["ERRORCODE"] = "1" };
		Account account = state.CreateAccount(email, password);
		account.EmailCode = SendCode(account, "email verification", TimeSpan.FromHours(24));
		return new JsonObject();
	}

	private JsonNode LoginUser(NameValueCollection p)
	{
		Account account = state.AccountByEmail(p["email"] ?? "");
		if (account == null || account.Password == null || account.Password != p["password"])
			return new JsonObject { ["logintoken"] = null };
		return new JsonObject { ["logintoken"] = state.SignIn(account) };
	}

	private JsonNode GetUser(NameValueCollection p)
	{
		Account a = Player(p);
		InviteToTournament(a);
		DateTime now = DateTime.UtcNow;
		Season season = state.Season;
		bool thisSeason = a.LongestRunSeason == season.Id;
		JsonArray quests = new JsonArray();
		foreach (Quest q in a.Quests)
		{
			quests.Add(new JsonObject
			{
				["created"] = Date(q.Created),
				["questacquired"] = q.Acquired,
				["rewardtype"] = q.RewardType,
				["rewardvalue"] = q.RewardValue,
				["title"] = q.Title,
				["questid"] = q.QuestId,
				["questtype"] = q.QuestType,
				["requiredability1"] = q.RequiredAbility1,
				["requiredability2"] = q.RequiredAbility2,
				["requiredbrocoincount"] = q.RequiredBrocoinCount,
				["requiredruncount"] = q.RequiredRunCount,
				["requiredrundistance"] = q.RequiredRunDistance,
				["requiredruntime"] = q.RequiredRunTime,
				["brocoincount"] = q.BrocoinCount,
				["runcount"] = q.RunCount,
				["rundistance"] = q.RunDistance,
				["runtime"] = q.RunTime
			});
		}
		return new JsonObject
		{
			["ban"] = a.Banned,
			["firstname"] = a.FirstName,
			["lastname"] = a.LastName,
			["nick"] = a.Nick,
			["id"] = a.Id,
			["fbid"] = a.FacebookId,
			["seasonid"] = season.Id,
			["nickhashnumber"] = a.NickHash,
			["money"] = a.Money,
			["rank"] = a.Rank,
			["season"] = season.Number,
			["seasonday"] = (int)(now - season.Start).TotalDays + 1,
			["seasonmap"] = season.Map,
			["worldrank"] = state.WorldRank(a),
			["seasonprogress"] = (float)Math.Min(1.0, (now - season.Start).TotalDays / season.LengthDays),
			["longestseasonrundistance"] = thisSeason ? a.LongestRunDistance : 0f,
			["longestseasonrundate"] = thisSeason ? Date(a.LongestRunDate) : null,
			["ntfupdatedat"] = Date(a.NotificationsChanged),
			["urpupdatedat"] = Date(a.RankPathChanged),
			["stupdatedat"] = Date(TournamentsUpdated(now)),
			["emailverified"] = a.EmailVerified,
			["quests"] = quests
		};
	}

	private EmailedCode SendCode(Account account, string purpose, TimeSpan validFor)
	{
		EmailedCode code = new EmailedCode { Code = random.Next(100000, 1000000).ToString(), Expires = DateTime.UtcNow + validFor };
		Console.WriteLine("Backend stand-in: email to " + account.Email + ": your " + purpose + " code is " + code.Code);
		return code;
	}

	/// <summary>1 right, 2 no code, 3 wrong, 4 expired, 5 too many wrong tries.</summary>
	private static int CheckCode(EmailedCode code, string entered)
	{
		if (code == null)
			return 2;
		if (code.FailedAttempts >= 5)
			return 5;
		if (DateTime.UtcNow > code.Expires)
			return 4;
		if (code.Code != entered)
		{
			code.FailedAttempts++;
			return 3;
		}
		return 1;
	}

	private JsonNode ResetPasswordRequest(NameValueCollection p)
	{
		Account account = state.AccountByEmail(Required(p, "email"));
		if (account == null)
			throw new Refusal(404, "No player with this email");
		account.ResetCode = SendCode(account, "password reset", TimeSpan.FromHours(1));
		return new JsonObject();
	}

	private JsonNode ResetUserPassword(NameValueCollection p)
	{
		Account account = state.AccountByEmail(Required(p, "email"));
		int status = account == null ? 2 : CheckCode(account.ResetCode, p["code"]);
		if (status == 1)
		{
			account.Password = Required(p, "password");
			account.ResetCode = null;
		}
		return new JsonObject { ["status"] = status };
	}

	private JsonNode ResendVerificationEmail(NameValueCollection p)
	{
		Account account = Player(p);
		if (account.Email == null)
			throw new Refusal(409, "The player has no email");
		account.EmailCode = SendCode(account, "email verification", TimeSpan.FromHours(24));
		return new JsonObject();
	}

	private JsonNode VerifyUserEmail(NameValueCollection p)
	{
		Account account = Player(p);
		int status = CheckCode(account.EmailCode, p["code"]);
		if (status == 1)
		{
			account.EmailVerified = true;
			account.EmailCode = null;
		}
		return new JsonObject { ["status"] = status };
	}

	private JsonNode ChangeUserNickname(NameValueCollection p)
	{
		Account account = Player(p);
		string nick = Required(p, "nickname");
		if (!string.Equals(nick, account.Nick, StringComparison.OrdinalIgnoreCase))
		{
			// The number tells apart players of the same nick.
			HashSet<int> taken = new HashSet<int>(state.Accounts.Where(a => string.Equals(a.Nick, nick, StringComparison.OrdinalIgnoreCase)).Select(a => a.NickHash));
			int hash;
			do
				hash = random.Next(1000, 10000);
			while (taken.Contains(hash));
			account.NickHash = hash;
		}
		account.Nick = nick;
		return new JsonObject { ["nicknamehash"] = account.NickHash };
	}

	private JsonNode DisconnectDevice(NameValueCollection p)
	{
		// The device stays signed in and plays offline; the service has nothing to keep for it.
		Player(p);
		return new JsonObject();
	}

	/// <summary>Test-only part of the stand-in: the codes last "emailed" to an address.</summary>
	private JsonNode TestCodes(NameValueCollection p)
	{
		Account account = state.AccountByEmail(Required(p, "email"));
		if (account == null)
			throw new Refusal(404, "No player with this email");
		return new JsonObject
		{
			["emailverification"] = account.EmailCode == null ? null : account.EmailCode.Code,
			["passwordreset"] = account.ResetCode == null ? null : account.ResetCode.Code
		};
	}

	// ---- Facebook sign-in and device verification

	private JsonNode InitiateThirdParty(NameValueCollection p)
	{
		ThirdPartyProcess process = new ThirdPartyProcess { Token = BackendState.NewId() };
		if (!string.IsNullOrEmpty(p["logintoken"]))
			process.LinkAccountId = Player(p).Id;
		state.ThirdPartyProcesses[process.Token] = process;
		return new JsonObject { ["processtoken"] = process.Token };
	}

	private JsonNode CheckThirdParty(NameValueCollection p)
	{
		ThirdPartyProcess process;
		if (!state.ThirdPartyProcesses.TryGetValue(Required(p, "processtoken"), out process))
			throw new Refusal(404, "Unknown process");
		return new JsonObject { ["status"] = process.Status, ["token"] = process.LoginToken };
	}

	/// <summary>
	/// The page the sign-in redirects to, with the process token as state and Facebook's code, which
	/// here stands for the Facebook user: the same code is the same Facebook account.
	/// </summary>
	private string FacebookCallback(NameValueCollection p)
	{
		ThirdPartyProcess process;
		if (!state.ThirdPartyProcesses.TryGetValue(Required(p, "state"), out process) || process.Status != 0)
			throw new Refusal(404, "Unknown or finished sign-in");
		// Nothing is sent to Facebook here. Facebook Login gives a one-time code that the server
		// must exchange with Facebook for an access token. This stub uses the code itself as the
		// account's Facebook id instead. As a result, any non-empty code is accepted: it links
		// that code to the account, or signs in the account that already holds it. When there is
		// no link request and no account holds the code, a new account is created.
		string facebookId = p["code"];
		Account owner = facebookId == null ? null : state.Accounts.FirstOrDefault(a => a.FacebookId == facebookId);
		if (string.IsNullOrEmpty(facebookId))
		{
			process.Status = 2;
		}
		else if (process.LinkAccountId != null)
		{
			Account account = state.AccountById(process.LinkAccountId);
			if (account.FacebookId != null)
				process.Status = 6;
			else if (owner != null)
				process.Status = 5;
			else
			{
				account.FacebookId = facebookId;
				process.Status = 1;
			}
		}
		else
		{
			if (owner == null)
			{
				owner = state.CreateAccount(null, null);
				owner.FacebookId = facebookId;
				owner.FirstName = "Facebook";
				owner.LastName = "User";
				owner.EmailVerified = true;
			}
			process.LoginToken = state.SignIn(owner);
			process.Status = 1;
		}
		return process.Status == 1
			? "<html><body>Signed in. You can return to the game.</body></html>"
			: "<html><body>Sign-in failed (" + process.Status + "). You can return to the game.</body></html>";
	}

	private JsonNode InitiateDeviceVerification(NameValueCollection p)
	{
		DeviceVerification verification = new DeviceVerification { Id = BackendState.NewId(), AccountId = Player(p).Id, Nonce = random.Next(1, int.MaxValue) };
		state.DeviceVerifications[verification.Id] = verification;
		return new JsonObject { ["id"] = verification.Id, ["nonce"] = verification.Nonce.ToString(CultureInfo.InvariantCulture) };
	}

	private JsonNode VerifyDevice(NameValueCollection p)
	{
		Account account = Player(p);
		DeviceVerification verification;
		if (!state.DeviceVerifications.TryGetValue(Required(p, "verificationid"), out verification) || verification.AccountId != account.Id)
			throw new Refusal(404, "Unknown verification");
		state.DeviceVerifications.Remove(verification.Id);
		// Without a licence response the device cannot be verified (0). A response cannot be checked
		// against the store's key here, so the device counts as challenged (2); it is never cleared (1).
		string receipt = p["receipt"];
		account.DeviceVerdict = string.IsNullOrEmpty(receipt) || receipt == "-" ? 0 : 2;
		return new JsonObject { ["code"] = account.DeviceVerdict };
	}

	// ---- players, friends and notifications

	private JsonNode Leaderboard(NameValueCollection p)
	{
		JsonArray list = new JsonArray();
		foreach (Account a in state.Accounts.Where(a => !a.Banned).OrderByDescending(a => a.Rank).ThenBy(a => a.Created).Take(50))
			list.Add(new JsonObject { ["id"] = a.Id, ["firstname"] = a.FirstName, ["lastname"] = a.LastName, ["nick"] = a.Nick, ["rank"] = a.Rank });
		return list;
	}

	private JsonNode GetUserFriends(NameValueCollection p)
	{
		JsonArray list = new JsonArray();
		foreach (Account f in Player(p).Friends.Select(state.AccountById))
		{
			bool thisSeason = f.LongestRunSeason == state.Season.Id;
			list.Add(new JsonObject
			{
				["id"] = f.Id,
				["firstname"] = f.FirstName,
				["lastname"] = f.LastName,
				["nick"] = f.Nick,
				["rank"] = f.Rank,
				["worldrank"] = state.WorldRank(f),
				["longestseasonrundistance"] = thisSeason ? f.LongestRunDistance : 0f,
				["longestseasonrundate"] = thisSeason ? Date(f.LongestRunDate) : null,
				["activeinseason"] = thisSeason ? 1 : 0,
				["isonline"] = DateTime.UtcNow - f.LastSeen < TimeSpan.FromMinutes(5) ? 1 : 0
			});
		}
		return list;
	}

	private JsonNode CreateFriendRequest(NameValueCollection p)
	{
		Account player = Player(p);
		string nick = Required(p, "nickname");
		int hash;
		if (!int.TryParse(p["nickhashnumber"], out hash))
			throw new Refusal(400, "Bad nickhashnumber");
		Account target = state.Accounts.FirstOrDefault(a => a.NickHash == hash && string.Equals(a.Nick, nick, StringComparison.OrdinalIgnoreCase));
		if (target == null)
			throw new Refusal(404, "No player " + nick + "#" + hash);
		if (target == player || player.Friends.Contains(target.Id))
			throw new Refusal(409, "Already friends");
		if (!target.Notifications.Any(n => n.Type == Notification.FriendRequest && n.FromAccountId == player.Id && !n.Dismissed))
		{
			target.Notifications.Add(new Notification { Id = BackendState.NewId(), Type = Notification.FriendRequest, Created = DateTime.UtcNow, FromAccountId = player.Id });
			target.NotificationsChanged = state.Stamp();
		}
		return new JsonObject();
	}

	private Notification PlayerNotification(Account player, string id, int type)
	{
		Notification notification = player.Notifications.FirstOrDefault(n => n.Id == id && (type == 0 || n.Type == type));
		if (notification == null)
			throw new Refusal(404, "Unknown notification");
		return notification;
	}

	private JsonNode AcceptFriendRequest(NameValueCollection p)
	{
		Account player = Player(p);
		Notification request = PlayerNotification(player, p["notificationid"], Notification.FriendRequest);
		Account from = state.AccountById(request.FromAccountId);
		if (!player.Friends.Contains(from.Id))
			player.Friends.Add(from.Id);
		if (!from.Friends.Contains(player.Id))
			from.Friends.Add(player.Id);
		request.Dismissed = true;
		player.NotificationsChanged = state.Stamp();
		return new JsonObject();
	}

	private JsonNode DismissNotification(NameValueCollection p)
	{
		Account player = Player(p);
		PlayerNotification(player, p["notificationid"], 0).Dismissed = true;
		player.NotificationsChanged = state.Stamp();
		return new JsonObject();
	}

	private JsonNode GetNotifications(NameValueCollection p)
	{
		JsonArray list = new JsonArray();
		foreach (Notification n in Player(p).Notifications.Where(n => !n.Dismissed))
		{
			list.Add(new JsonObject
			{
				["id"] = n.Id,
				["type"] = n.Type,
				["message"] = Message(n),
				["isdismissed"] = n.Dismissed ? 1 : 0,
				["created"] = Date(n.Created)
			});
		}
		return list;
	}

	/// <summary>A friend request says who asks; news and invitations are JSON text.</summary>
	private string Message(Notification n)
	{
		switch (n.Type)
		{
			case Notification.FriendRequest:
				return state.AccountById(n.FromAccountId).DisplayName;
			case Notification.News:
				NewsItem news = n.NewsItem;
				return new JsonObject
				{
					["titlecolor"] = news.TitleColor,
					["title"] = news.Title,
					["subtitle"] = news.SubTitle,
					["text"] = news.Text,
					["image"] = news.Image == null || news.Image.Contains("://") ? news.Image : BaseAddress + news.Image,
					["buttontype"] = news.ButtonType,
					["buttontext"] = news.ButtonText,
					["buttonurl"] = news.ButtonUrl
				}.ToJsonString();
			default:
				Tournament next = state.NextTournament;
				bool open = next != null && next.Id == n.TournamentId && next.StatusAt(DateTime.UtcNow) == Tournament.InvitationOpen;
				int status = n.InviteStatus == Notification.Invited && !open ? Notification.Closed : n.InviteStatus;
				return new JsonObject { ["tournamentid"] = n.TournamentId, ["inviteid"] = n.Id, ["status"] = status }.ToJsonString();
		}
	}

	// ---- store

	private JsonNode GetStoreItems(NameValueCollection p)
	{
		Player(p);
		DateTime since = DateTime.MinValue;
		if (p["getwholestore"] != "1")
		{
			// The client sends back, in its local time, the update time it was given.
			DateTime sent;
			if (DateTime.TryParse(p["sincedate"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out sent))
				since = sent;
		}
		JsonArray data = new JsonArray();
		foreach (StoreEntry entry in state.Store.Where(s => s.Updated > since))
			data.Add(new JsonObject { ["id"] = entry.Id, ["price"] = entry.Price, ["actionprice"] = entry.ActionPrice, ["available"] = entry.Available });
		return new JsonObject { ["updatetime"] = Date(DateTime.UtcNow), ["data"] = data };
	}

	private JsonNode GetUserItems(NameValueCollection p)
	{
		JsonArray list = new JsonArray();
		foreach (OwnedItem item in Player(p).Items)
			list.Add(new JsonObject { ["id"] = item.Id, ["storeid"] = item.StoreId });
		return list;
	}

	private JsonNode BuyStoreItem(NameValueCollection p)
	{
		Account player = Player(p);
		StoreEntry entry = state.StoreEntry(Required(p, "itemid"));
		if (entry == null || entry.SetItems != null)
			throw new Refusal(404, "No such item in the store");
		// Status: 0 bought, 1 not enough coins, 2 not for sale.
		if (!entry.Available)
			return new JsonObject { ["status"] = 2, ["itemid"] = null };
		if (player.Money < entry.Cost)
			return new JsonObject { ["status"] = 1, ["itemid"] = null };
		player.Money -= entry.Cost;
		return new JsonObject { ["status"] = 0, ["itemid"] = player.GiveItem(entry.Id).Id };
	}

	private JsonNode BuyStoreSet(NameValueCollection p)
	{
		Account player = Player(p);
		StoreEntry set = state.StoreEntry(Required(p, "setid"));
		if (set == null || set.SetItems == null)
			throw new Refusal(404, "No such set in the store");
		// Status: 0 bought, 1 not enough coins, 2 not for sale, 4 every item already owned.
		int status = 0;
		if (set.SetItems.All(player.Owns))
			status = 4;
		else if (!set.Available)
			status = 2;
		else if (player.Money < set.Cost)
			status = 1;
		JsonArray data = new JsonArray();
		if (status == 0)
		{
			player.Money -= set.Cost;
			foreach (string storeId in set.SetItems.Where(id => !player.Owns(id)).ToList())
				data.Add(new JsonObject { ["itemid"] = player.GiveItem(storeId).Id, ["storeid"] = storeId });
		}
		return new JsonObject { ["status"] = status, ["data"] = data };
	}

	private JsonNode RedeemVoucher(NameValueCollection p)
	{
		Account player = Player(p);
		string code = Required(p, "code");
		Voucher voucher = state.Vouchers.FirstOrDefault(v => string.Equals(v.Code, code, StringComparison.OrdinalIgnoreCase));
		// Status: 1 redeemed, 2 no such code, 3 already used by this player.
		int status = voucher == null ? 2 : player.UsedVouchers.Contains(voucher.Code) ? 3 : 1;
		JsonArray data = new JsonArray();
		if (status == 1)
		{
			player.UsedVouchers.Add(voucher.Code);
			foreach (VoucherGood good in voucher.Goods)
			{
				if (good.GoodType == VoucherGood.Coins)
					player.Money += int.Parse(good.GoodValue, CultureInfo.InvariantCulture);
				else
					player.GiveItem(good.GoodValue);
				data.Add(new JsonObject { ["goodType"] = good.GoodType, ["goodValue"] = good.GoodValue });
			}
		}
		return new JsonObject { ["status"] = status, ["data"] = data };
	}

	// ---- runs and quests

	private JsonNode CreateRun(NameValueCollection p)
	{
		Run run = new Run { Id = BackendState.NewId(), UserId1 = Required(p, "userId1"), UserId2 = Required(p, "userId2") };
		if (state.AccountById(run.UserId1) == null || state.AccountById(run.UserId2) == null)
			throw new Refusal(404, "Unknown player");
		state.Runs[run.Id] = run;
		return new JsonObject { ["id"] = run.Id };
	}

	/// <summary>Each player of a versus run reports once: the coins collected are theirs, and a ranked win raises the rank by one.</summary>
	private JsonNode UpdateResults(NameValueCollection p)
	{
		Account player = Player(p);
		Run run;
		if (!state.Runs.TryGetValue(Required(p, "runId"), out run))
			throw new Refusal(404, "Unknown run");
		if (player.Id != run.UserId1 && player.Id != run.UserId2)
			throw new Refusal(409, "The player is not in this run");
		if (run.Reported.Contains(player.Id))
			throw new Refusal(409, "The player has reported this run");
		run.Reported.Add(player.Id);

		bool ranked = p["isPrivate"] != "1";
		bool won = p["winnerId"] == player.Id;
		float distance = Number(p["runDistance"]);
		int coins = (int)Number(p["bcCollected"]);
		player.Money += coins;
		if (ranked && won)
		{
			player.Rank++;
			state.ReachCheckpoints(player);
		}
		LongestRun(player, state.Season.Id, distance, DateTime.UtcNow);
		ProgressQuests(player, distance, coins, ranked, won, p["runData"]);
		return new JsonObject();
	}

	private JsonNode UpdateSoloResults(NameValueCollection p)
	{
		Account player = Player(p);
		float distance = Number(p["runDistance"]);
		int coins = (int)Number(p["bcCollected"]);
		player.Money += coins - (int)Number(p["runCost"]);
		DateTime runDate;
		if (!DateTime.TryParse(p["runDate"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out runDate))
			runDate = DateTime.UtcNow;
		LongestRun(player, p["seasonId"], distance, runDate);
		ProgressQuests(player, distance, coins, false, false, p["runData"]);
		return new JsonObject();
	}

	private void LongestRun(Account player, string seasonId, float distance, DateTime date)
	{
		if (seasonId != state.Season.Id)
			return;
		if (player.LongestRunSeason != seasonId)
		{
			player.LongestRunSeason = seasonId;
			player.LongestRunDistance = 0f;
			player.LongestRunDate = date;
		}
		if (distance > player.LongestRunDistance)
		{
			player.LongestRunDistance = distance;
			player.LongestRunDate = date;
		}
	}

	// Quest type: what it counts, and which runs count (0 any, 1 ranked, 2 ranked and won). Types not
	// listed (win streaks, specific abilities, ranked distance wins) make no progress here.
	private static readonly Dictionary<int, Tuple<string, int>> QuestRules = new Dictionary<int, Tuple<string, int>>
	{
		{ 1, Tuple.Create("time", 0) },
		{ 2, Tuple.Create("count", 0) }, { 3, Tuple.Create("count", 1) }, { 10, Tuple.Create("count", 2) },
		{ 4, Tuple.Create("total", 0) }, { 5, Tuple.Create("total", 1) }, { 6, Tuple.Create("total", 2) },
		{ 7, Tuple.Create("single", 0) }, { 8, Tuple.Create("single", 1) }, { 9, Tuple.Create("single", 2) },
		{ 14, Tuple.Create("countdistance", 0) }, { 15, Tuple.Create("countdistance", 1) }, { 16, Tuple.Create("countdistance", 2) },
		{ 18, Tuple.Create("coins", 0) }, { 19, Tuple.Create("coins", 1) }, { 20, Tuple.Create("coins", 2) }
	};

	/// <summary>Adds a run to the player's quests; a quest completed gives its reward of coins.</summary>
	private void ProgressQuests(Account player, float distance, int coins, bool ranked, bool won, string runData)
	{
		// runData: <run-data>...<quest id="1" time="42.5" /><quest id="4" distance="812" /></run-data>
		Dictionary<int, XElement> questData = new Dictionary<int, XElement>();
		try
		{
			foreach (XElement element in XElement.Parse(runData).Descendants("quest"))
				questData[(int)Number((string)element.Attribute("id"))] = element;
		}
		catch (Exception)
		{
		}

		foreach (Quest q in player.Quests.Where(q => !q.Acquired))
		{
			Tuple<string, int> rule;
			if (!QuestRules.TryGetValue(q.QuestType, out rule) || (rule.Item2 >= 1 && !ranked) || (rule.Item2 == 2 && !won))
				continue;
			XElement data;
			questData.TryGetValue(q.QuestId, out data);
			switch (rule.Item1)
			{
				case "time":
					if (data != null && data.Attribute("time") != null)
					{
						float time = Number((string)data.Attribute("time"));
						if (q.RunTime == 0f || time < q.RunTime)
							q.RunTime = time;
						q.Acquired = q.RunTime <= (q.RequiredRunTime ?? 0f);
					}
					break;
				case "count":
					q.RunCount++;
					q.Acquired = q.RunCount >= (q.RequiredRunCount ?? 0);
					break;
				case "total":
					q.RunDistance += data != null && data.Attribute("distance") != null ? Number((string)data.Attribute("distance")) : distance;
					q.Acquired = q.RunDistance >= (q.RequiredRunDistance ?? 0f);
					break;
				case "single":
					if (distance >= (q.RequiredRunDistance ?? 0f))
					{
						q.RunDistance = distance;
						q.Acquired = true;
					}
					break;
				case "countdistance":
					if (distance >= (q.RequiredRunDistance ?? 0f))
						q.RunCount++;
					q.Acquired = q.RunCount >= (q.RequiredRunCount ?? 0);
					break;
				case "coins":
					q.BrocoinCount = Math.Max(q.BrocoinCount, coins);
					if (coins >= (q.RequiredBrocoinCount ?? 0))
						q.RunCount++;
					q.Acquired = q.RunCount >= (q.RequiredRunCount ?? 0);
					break;
			}
			int reward;
			if (q.Acquired && int.TryParse(q.RewardValue, out reward))
				player.Money += reward;
		}
	}

	private JsonNode CreateFeedback(NameValueCollection p)
	{
		state.Feedback.Add(new Feedback
		{
			AccountId = Player(p).Id,
			Rating = (int)Number(p["rating"]),
			Type = (int)Number(p["feedbacktype"]),
			Description = p["description"]
		});
		return new JsonObject();
	}

	// ---- rank path and tournaments

	private JsonNode GetUserRankPath(NameValueCollection p)
	{
		Account player = Player(p);
		JsonArray list = new JsonArray();
		foreach (RankCheckpoint c in state.RankPath.OrderBy(c => c.RequiredRank))
		{
			list.Add(new JsonObject
			{
				["reached"] = player.ReachedCheckpoints.Contains(c.RequiredRank),
				["requiredrank"] = c.RequiredRank,
				["type"] = c.Type,
				["rewardbrocoins"] = c.RewardBrocoins,
				["rewarditem"] = c.RewardItem
			});
		}
		return list;
	}

	/// <summary>The last time the tournament data changed, the clock's passing of the next tournament's times included.</summary>
	private DateTime TournamentsUpdated(DateTime now)
	{
		DateTime updated = state.TournamentsChanged;
		Tournament next = state.NextTournament;
		if (next != null)
		{
			foreach (DateTime time in new[] { next.InvitationOpens, next.InvitationCloses, next.Time })
			{
				if (time <= now && time > updated)
					updated = time;
			}
		}
		return updated;
	}

	/// <summary>While the invitations are open, a player of the tournament's rank is invited once.</summary>
	private void InviteToTournament(Account player)
	{
		Tournament next = state.NextTournament;
		if (next == null || next.StatusAt(DateTime.UtcNow) != Tournament.InvitationOpen || player.Rank < next.MinRank)
			return;
		if (player.Notifications.Any(n => n.Type == Notification.TournamentInvite && n.TournamentId == next.Id))
			return;
		player.Notifications.Add(new Notification { Id = BackendState.NewId(), Type = Notification.TournamentInvite, Created = DateTime.UtcNow, TournamentId = next.Id, InviteStatus = Notification.Invited });
		player.NotificationsChanged = state.Stamp();
	}

	private JsonNode GetTournamentSeasonData(NameValueCollection p)
	{
		Player(p);
		JsonArray previous = new JsonArray();
		foreach (Tournament t in state.PreviousTournaments)
		{
			previous.Add(new JsonObject
			{
				["id"] = t.Id,
				["winner"] = t.Winner,
				["tournamenttime"] = Date(t.Time),
				["replay"] = t.Replay,
				["replayexpires"] = Date(t.ReplayExpires),
				["highlights"] = t.Highlights,
				["status"] = t.Status,
				["season"] = t.Season,
				["seasonpart"] = t.SeasonPart
			});
		}
		JsonObject nextJson = new JsonObject();
		Tournament next = state.NextTournament;
		if (next != null)
		{
			nextJson = new JsonObject
			{
				["id"] = next.Id,
				["status"] = next.StatusAt(DateTime.UtcNow),
				["season"] = next.Season,
				["seasonpart"] = next.SeasonPart,
				["maxinvites"] = next.MaxInvites,
				["tournamenttime"] = Date(next.Time),
				["invitationopens"] = Date(next.InvitationOpens),
				["invitationcloses"] = Date(next.InvitationCloses),
				["stream"] = next.Stream
			};
		}
		JsonArray users = new JsonArray();
		foreach (Account a in state.NextTournamentUsers.Select(state.AccountById))
			users.Add(new JsonObject { ["id"] = a.Id, ["nick"] = a.DisplayName });
		return new JsonObject { ["previousTournaments"] = previous, ["nextTournament"] = nextJson, ["nextTournamentUsers"] = users };
	}

	private JsonNode TournamentProcessInvite(NameValueCollection p)
	{
		Account player = Player(p);
		Notification invite = PlayerNotification(player, p["inviteId"], Notification.TournamentInvite);
		Tournament next = state.NextTournament;
		if (next == null || next.Id != invite.TournamentId || next.StatusAt(DateTime.UtcNow) != Tournament.InvitationOpen)
			throw new Refusal(409, "The invitations are closed");
		string action = p["action"];
		if (action == "1")
		{
			invite.InviteStatus = Notification.Confirmed;
			if (!state.NextTournamentUsers.Contains(player.Id))
				state.NextTournamentUsers.Add(player.Id);
		}
		else if (action == "2")
		{
			invite.InviteStatus = Notification.Declined;
			state.NextTournamentUsers.Remove(player.Id);
		}
		else
			throw new Refusal(400, "Bad action");
		player.NotificationsChanged = state.Stamp();
		state.TournamentsChanged = state.Stamp();
		return new JsonObject();
	}
}
