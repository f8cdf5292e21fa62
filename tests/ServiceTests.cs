// The rules the account jobs rest on: the service queue's passes, FileStorage, JSONObject as the callers
// read it, and the web service stand-in's answers as AzureServiceManager hands them on.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using Xunit;

public class ServiceTests
{
	static AzureServiceManagerQueue.QueueItem Item(string endpoint, string userId, params string[] pairs)
	{
		StringKeyValuePair[] data = new StringKeyValuePair[pairs.Length / 2];
		for (int i = 0; i < data.Length; i++)
			data[i] = new StringKeyValuePair(pairs[2 * i], pairs[2 * i + 1]);
		return new AzureServiceManagerQueue.QueueItem { Endpoint = endpoint, HttpType = AzureServiceManager.HttpType.Post, UserId = userId, Data = data };
	}

	[Fact]
	public void A_queue_pass_sends_the_players_items_keeps_failed_and_other_players_items_and_drops_invalid_ones()
	{
		Account account;
		lock (Game.Backend.State)
			account = Game.Backend.State.CreateAccount("queue-" + Guid.NewGuid().ToString("N") + "@example.com", "secret1");
		string data = Game.Start();
		AzureServiceManagerQueue saved = AzureServiceManagerQueue.LoadQueue();
		saved.AddItem(Item("createfeedback", "another player", "description", "theirs", "logintoken", "x"));
		saved.AddItem(Item(null, account.Id));
		saved.AddItem(Item("nosuchendpoint", account.Id, "logintoken", "old"));
		saved.AddItem(Item("createfeedback", account.Id, "date", "2024-01-01T00:00:00", "rating", "5", "feedbacktype", "0", "description", "mine", "logintoken", "old"));

		Game.Start(data);
		GUILoginController login = GameHost.Find<GUILoginController>();
		login.emailField.text = account.Email;
		login.passwordField.text = "secret1";
		Game.Click(GameHost.Get<GUIDialog>(GuiGameController.Instance, "signinDialog").gameObject, "log in");
		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged));
		Engine.Step(10f);

		Assert.True(Game.StepUntil(() => { lock (Game.Backend.State) return Game.Backend.State.Feedback.Any(f => f.AccountId == account.Id && f.Description == "mine"); }));
		Assert.True(Game.StepUntil(() => !AzureServiceManager.IsProcessingQueue));
		Assert.Equal(new[] { "createfeedback another player", "nosuchendpoint " + account.Id },
			AzureServiceManagerQueue.LoadQueue().QueueItems.Select(i => i.Endpoint + " " + i.UserId));
		Assert.True(AzureServiceManager.HasPendingTransactions(account.Id));
	}

	[Fact]
	public void FileStorage_gives_null_for_a_missing_or_unreadable_file_and_keeps_what_the_callers_store()
	{
		Game.Start();
		Assert.Null(FileStorage.LoadObjectFromFile<UserData>("pd.fc"));
		File.WriteAllText(Path.Combine(Engine.DataPath, "pd.fc"), "not what was saved");
		Assert.Null(FileStorage.LoadObjectFromFile<UserData>("pd.fc"));
		FileStorage.Delete("pd.fc");
		FileStorage.Delete("pd.fc");
		Assert.False(FileStorage.Exists("pd.fc"));

		StoreData store = new StoreData { LastUpdate = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc) };
		store.AddStoreItem(new StoreItem { Id = "hat_01", Price = 300, Available = true });
		store.AddInventoryItem(new InventoryItem { Id = "hat_01", UniqueItemId = "u1" });
		store.OnBeforeSerialize();
		FileStorage.SaveObjectToFile("sdf.gmb", store);
		StoreData loaded = FileStorage.LoadObjectFromFile<StoreData>("sdf.gmb");
		loaded.OnAfterDeserialize();
		Assert.Equal(300, loaded.StoreItems()["hat_01"].Price);
		Assert.True(loaded.OwnItem("hat_01"));
		Assert.Equal(store.LastUpdate, loaded.LastUpdate);

		Settings.Instance.SettingsData.LatestClientVersion = new Version("1.4.2");
		Settings.Instance.SettingsData.RegionServer = PhotonNetworkServers.Regions.JAPAN;
		Settings.Instance.SaveSettings();
		SettingsData settings = FileStorage.LoadObjectFromFile<SettingsData>("settings.gmb");
		Assert.Equal(("1.4.2", PhotonNetworkServers.Regions.JAPAN), (settings.LatestClientVersion.ToString(), settings.RegionServer));
	}

	[Fact]
	public void JSONObject_reads_the_answers_as_the_callers_do()
	{
		JSONObject json = new JSONObject("{\"logintoken\":null,\"status\":3,\"nonce\":\"123456\",\"ban\":false,\"emailverified\":true,\"seasonprogress\":0.25,"
			+ "\"quests\":[{\"questid\":1,\"requiredruntime\":null}],\"empty\":[]}", false);

		Assert.Null(json["logintoken"].str);
		Assert.True(json.HasField("logintoken"));
		Assert.False(json.HasField("ERRORCODE"));
		Assert.Equal(3, (int)json["status"].n);
		Assert.Equal(123456, int.Parse(json["nonce"].str));
		Assert.False(json["ban"].b);
		Assert.True(json["emailverified"].b);
		Assert.Equal(0.25f, json["seasonprogress"].f);
		Assert.Equal(1, json["quests"].Count);
		Assert.Equal(1, json["quests"].list[0]["questid"].n);
		Assert.True(json["quests"][0]["requiredruntime"].IsNull);
		Assert.Empty(json["empty"].list);
		Assert.Equal(json.ToString(), new JSONObject(json.ToString(), false).ToString());
		Assert.True(new JSONObject("", false).IsNull);
	}

	[Fact]
	public void The_service_answers_every_key_the_client_reads_of_a_player()
	{
		JSONObject user;
		using (HttpClient http = new HttpClient())
			user = new JSONObject(http.PostAsync(Game.Backend.BaseAddress + "getUser", new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("logintoken", "seed-token-ben") })).Result.Content.ReadAsStringAsync().Result, false);

		foreach (string key in "ban firstname lastname nick id fbid seasonid nickhashnumber money rank season seasonday seasonmap worldrank seasonprogress longestseasonrundistance longestseasonrundate ntfupdatedat urpupdatedat stupdatedat emailverified quests".Split(' '))
			Assert.True(user.HasField(key), key);
		foreach (string key in "created questacquired rewardvalue title questid questtype requiredability1 requiredability2 requiredbrocoincount requiredruncount requiredrundistance requiredruntime brocoincount runcount rundistance runtime".Split(' '))
			Assert.True(user["quests"][0].HasField(key), key);
		DateTime updated;
		Assert.True(DateTime.TryParse(user["ntfupdatedat"].str, out updated));
	}

	[Fact]
	public void An_unknown_token_reaches_the_caller_as_403_and_an_unknown_host_as_no_connection()
	{
		Game.Start();
		AzureServiceResult refused = null, unreachable = null;
		AzureServiceManager.GetUser("no-such-token", r => refused = r);
		Assert.True(Game.StepUntil(() => refused != null));
		Assert.True(refused.HasError && refused.ErrorMessage.Contains("403") && !refused.ConnectionUnavailable);

		AzureServiceManager.Instance.baseAddress = "http://no-such-host.invalid/";
		AzureServiceManager.GetUser("no-such-token", r => unreachable = r);
		Assert.True(Game.StepUntil(() => unreachable != null, 20f));
		Assert.True(unreachable.HasError && unreachable.ConnectionUnavailable);
	}
}
