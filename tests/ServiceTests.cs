// The rules the account jobs rest on: the service queue's passes, FileStorage, and the service's
// errors as AzureServiceManager hands them on.
using System;
using System.IO;
using System.Linq;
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
