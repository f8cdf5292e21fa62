// The rules the account jobs rest on: the service queue's passes, a start on an unreadable saved
// player, and an unreachable service and a failing caller as AzureServiceManager hands them on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServiceTests
{
	/// <summary>
	/// Builds a queued POST call for the given endpoint and user. The pairs alternate key and
	/// value, so ("a", "1", "b", "2") gives two pairs, and an odd last key is dropped by the
	/// integer division.
	/// </summary>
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
		// The backend state is shared with the service that answers the game's calls, so it is
		// changed only under its lock.
		lock (Game.Backend.State)
			account = Game.Backend.State.CreateAccount("queue-" + Guid.NewGuid().ToString("N") + "@example.com", "secret1");
		// The returned data folder is passed to the second start below, so the queue saved here is
		// the one that start loads.
		string data = Game.Start();
		AzureServiceManagerQueue saved = AzureServiceManagerQueue.LoadQueue();
		// Four cases: another player's item, one with no endpoint, one for an endpoint the service
		// lacks, and a valid feedback call for this player.
		saved.AddItem(Item("createfeedback", "another player", "description", "theirs", "logintoken", "x"));
		saved.AddItem(Item(null, account.Id));
		saved.AddItem(Item("nosuchendpoint", account.Id, "logintoken", "old"));
		saved.AddItem(Item("createfeedback", account.Id, "date", "2024-01-01T00:00:00", "rating", "5", "feedbacktype", "0", "description", "mine", "logintoken", "old"));

		Game.Start(data);
		// Twelve seconds go by with nobody signed in, so the count below shows that time alone
		// starts no pass.
		Engine.Step(12f);
		Game.Wait(1f);
		Assert.Equal(4, AzureServiceManagerQueue.LoadQueue().QueueItems.Count); // no pass while nobody is signed in
		GUILoginController login = GameHost.Find<GUILoginController>();
		login.emailField.text = account.Email;
		login.passwordField.text = "secret1";
		Game.Click(GameHost.Get<GUIDialog>(GuiGameController.Instance, "signinDialog").gameObject, "log in");
		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged));
		Engine.Step(10f);

		Assert.True(Game.StepUntil(() => { lock (Game.Backend.State) return Game.Backend.State.Feedback.Any(f => f.AccountId == account.Id && f.Description == "mine"); }));
		// The saved queue is read only once the pass has ended, so no item is still in flight. The
		// other player's item and the failed one stay in their saved order; the one with no
		// endpoint and the sent one are gone.
		Assert.True(Game.StepUntil(() => !AzureServiceManager.IsProcessingQueue));
		Assert.Equal(new[] { "createfeedback another player", "nosuchendpoint " + account.Id },
			AzureServiceManagerQueue.LoadQueue().QueueItems.Select(i => i.Endpoint + " " + i.UserId));
		// The failed call still held for this account counts as pending.
		Assert.True(AzureServiceManager.HasPendingTransactions(account.Id));
	}

	[Fact]
	public void A_start_on_a_corrupt_saved_player_shows_the_sign_in()
	{
		// A fresh folder, so the corrupt player file is the only saved data the start finds.
		string data = Directory.CreateTempSubdirectory("game-test-").FullName;
		File.WriteAllText(Path.Combine(data, "pd.fc"), "not what was saved");
		Game.Start(data);
		Assert.True(Game.StepUntil(() => GuiGameController.Instance.signinDialog.gameObject.activeSelf));
		Assert.False(LoggedUser.IsUserLogged);
	}

	[Fact]
	public void An_unknown_host_reaches_the_caller_as_no_connection()
	{
		Game.Start();
		AzureServiceResult unreachable = null;
		// The .invalid top-level domain is reserved and never resolves, so the call fails before
		// any answer comes.
		AzureServiceManager.Instance.baseAddress = "http://no-such-host.invalid/";
		AzureServiceManager.GetUser("no-such-token", r => unreachable = r);
		Assert.True(Game.StepUntil(() => unreachable != null, 20f));
		Assert.True(unreachable.HasError && unreachable.ConnectionUnavailable);
	}

	[Fact]
	public void A_caller_that_fails_on_its_answer_is_not_called_again_with_an_error()
	{
		Game.Start();
		List<AzureServiceResult> answers = new List<AzureServiceResult>();
		AzureServiceManager.GetLatestVersion(r =>
		{
			answers.Add(r);
			throw new InvalidOperationException("the caller fails on the answer");
		});
		Assert.True(Game.StepUntil(() => answers.Count > 0));
		// Half a second gives a second call with an error time to arrive; Assert.Single then
		// proves there was one answer, and it had no error.
		Game.Wait(0.5f);
		Assert.False(Assert.Single(answers).HasError);
	}
}
