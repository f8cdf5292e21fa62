// The account jobs on the web service stand-in, from the dialogs and buttons a player taps: create an
// account, sign in and out, reset the password, verify the email, Facebook, the device check, settings,
// feedback, the version check and vouchers.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountTests
{
	static string NewEmail(string what)
	{
		return what + "-" + Guid.NewGuid().ToString("N") + "@example.com";
	}

	/// <summary>
	/// Reads the named GUIDialog member of GuiGameController.Instance and returns its GameObject;
	/// the tests treat that object's activeSelf as "this dialog is open".
	/// </summary>
	static GameObject Dialog(string field)
	{
		return GameHost.Get<GUIDialog>(GuiGameController.Instance, field).gameObject;
	}

	/// <summary>
	/// Looked up again on each read instead of kept in a field, so a test that calls Game.Start a
	/// second time gets the controller of that start.
	/// </summary>
	static GUILoginController Login
	{
		get { return GameHost.Find<GUILoginController>(); }
	}

	static InputField Field(object owner, string name)
	{
		return GameHost.Get<InputField>(owner, name);
	}

	static string Text(object owner, string name)
	{
		return GameHost.Get<Text>(owner, name).text;
	}

	[Fact]
	public void A_new_account_is_created_and_signed_in_at_once()
	{
		Game.Start();
		string email = NewEmail("new");
		Field(Login, "newEmailField").text = email;
		Field(Login, "newPasswordField").text = "abc123";
		// The tap only sends the request. The outcome is awaited below by stepping the game.
		Game.Click(Dialog("signinDialog"), "create account");

		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged && !Dialog("processingDialog").activeSelf));
		Account account;
		lock (Game.Backend.State)
			account = Game.Backend.State.AccountByEmail(email);
		Assert.Equal(account.Id, LoggedUser.Current.UserData.PlayerId);
		Assert.Equal(account.Money, LoggedUser.Current.UserData.Brocoins);
	}

	[Theory]
	[InlineData("", "abc123", "Enter email address. Verification code will be send to this email.")]
	[InlineData("not-an-email", "abc123", "Input email is not in correct format! Verification code will be send to this email.")]
	[InlineData("short@example.com", "abc12", "Password must have at least 6 characters.")]
	[InlineData("ann@example.com", "abc123", "User with this email address already exits!")]
	public void Creating_an_account_is_refused_with_its_message(string email, string password, string message)
	{
		Game.Start();
		Field(Login, "newEmailField").text = email;
		Field(Login, "newPasswordField").text = password;
		Game.Click(Dialog("signinDialog"), "create account");

		// Matches the full text and also waits for the processing dialog to close. The refusal is
		// thus checked after the request, or the local check, has finished.
		Assert.True(Game.StepUntil(() => Text(Login, "newAccountValidation") == message && !Dialog("processingDialog").activeSelf));
		Assert.False(LoggedUser.IsUserLogged);
	}

	/// <summary>A player on the service with a nick, a rank and a verified email.</summary>
	static Account Player(string what, bool verified = true)
	{
		lock (Game.Backend.State)
		{
			Account account = Game.Backend.State.CreateAccount(NewEmail(what), "secret1");
			account.Nick = "Runner";
			account.NickHash = 4321;
			account.Rank = 4;
			account.EmailVerified = verified;
			return account;
		}
	}

	/// <summary>Types the email and password into the sign-in dialog and taps "log in".</summary>
	static void SignIn(string email, string password = "secret1")
	{
		Login.emailField.text = email;
		Login.passwordField.text = password;
		Game.Click(Dialog("signinDialog"), "log in");
	}

	static void SignedIn(Account account)
	{
		// Fails the test unless the player ends up logged in with the processing dialog gone.
		SignIn(account.Email);
		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged && !Dialog("processingDialog").activeSelf));
	}

	static bool Saved(string file)
	{
		// Checks a file under Engine.DataPath by name. The tests use it for pd.fc, the file read
		// back below as the saved UserData, and for sdf.gmb and fbi.gmb.
		return File.Exists(Path.Combine(Engine.DataPath, file));
	}

	[Fact]
	public void Signing_in_loads_and_saves_the_player_plays_the_menu_music_and_connects_to_photon()
	{
		Game.Start();
		Account account = Player("signin");
		SignedIn(account);

		UserData user = LoggedUser.Current.UserData;
		// Compares five fields in one tuple. The nick hash comes back with a "#" in front. The 500
		// coins and 3 daily quests are not set by Player, so they are what the service gives a new
		// account.
		Assert.Equal(("Runner", "#4321", 4, 500, 3), (user.PlayerNick, user.PlayerNickHash, user.PlayerRank, user.Brocoins, user.DailyQuests.Count));
		Assert.True(Saved("pd.fc"));
		// The menu music follows when the sign-in music ends.
		Assert.True(Game.StepUntil(() => GameHost.Get<BackgroundClip>(AudioManager.Instance, "currentPlayingBackgroundClip") == BackgroundClip.Menu1, 20f));
		// Given a limit of 15 instead of the default. Photon's user id must be the account id.
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected && PhotonNetwork.player.userId == account.Id, 15f));
	}

	[Fact]
	public void A_sign_in_whose_player_data_is_then_refused_reopens_the_sign_in_with_a_message()
	{
		Game.Start();
		Account account = Player("nodata");
		SignIn(account.Email);
		// The connection drops once the credentials are on their way.
		AzureServiceManager.Instance.baseAddress = "http://127.0.0.1:1/";

		// Needs both the message and the reopened sign-in dialog. The credentials were sent before
		// the address was changed, so only the later request for the player's data fails.
		Assert.True(Game.StepUntil(() => Login.loginValidation.text == "Unable to get user data. Try again." && Dialog("signinDialog").activeSelf));
		Assert.False(LoggedUser.IsUserLogged);
		Assert.False(Dialog("processingDialog").activeSelf);
	}

	[Fact]
	public void A_wrong_password_is_refused_and_reopens_the_sign_in()
	{
		Game.Start();
		// The password "wrong1" is six characters long, so it passes the length rule and reaches
		// the service.
		SignIn("ann@example.com", "wrong1");

		Assert.True(Game.StepUntil(() => Login.loginValidation.text == "Invalid user email or password." && Dialog("signinDialog").activeSelf));
		Assert.False(LoggedUser.IsUserLogged);
		Assert.False(Dialog("processingDialog").activeSelf);
	}

	[Fact]
	public void The_next_start_restores_the_session_and_syncs_it_and_an_unknown_token_signs_out()
	{
		// The string this first start returns is passed to the later starts, so they begin from
		// what this run left behind.
		string data = Game.Start();
		Account account = Player("restore");
		SignedIn(account);
		// The money is changed on the service only. Seeing 777 after the restart therefore shows
		// that the restored session was synced with the service, and not only read from the saved
		// file.
		lock (Game.Backend.State)
			account.Money = 777;

		Game.Start(data);
		// No tap is made: the restart alone must log the player in again.
		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged));
		Assert.Equal(account.Id, LoggedUser.Current.UserData.PlayerId);
		Assert.True(Game.StepUntil(() => LoggedUser.Current.UserData.Brocoins == 777));
		Assert.False(Dialog("signinDialog").activeSelf);

		// Removes every session of the account, so the token the game saved is now unknown to the
		// service. ToList copies the keys first, so the dictionary is not changed while it is
		// being enumerated.
		lock (Game.Backend.State)
			foreach (string token in Game.Backend.State.Sessions.Where(s => s.Value.AccountId == account.Id).Select(s => s.Key).ToList())
				Game.Backend.State.Sessions.Remove(token);
		Game.Start(data);
		Assert.True(Game.StepUntil(() => !LoggedUser.IsUserLogged && Dialog("signinDialog").activeSelf));
		// Besides signing out, the unknown token must remove the saved player file.
		Assert.False(Saved("pd.fc"));
	}

	[Fact]
	public void Signing_out_deletes_the_saved_player_and_store_and_shows_the_sign_in()
	{
		Game.Start();
		Account account = Player("signout");
		SignedIn(account);
		// Waits until sdf.gmb has been written, so that the sign-out below can be seen deleting
		// both files.
		Assert.True(Game.StepUntil(() => Saved("sdf.gmb")));
		// Lets the sign-in music give way to Menu1 before signing out; the check at the end of
		// this test builds on that.
		Assert.True(Game.StepUntil(() => GameHost.Get<BackgroundClip>(AudioManager.Instance, "currentPlayingBackgroundClip") == BackgroundClip.Menu1, 20f));

		Game.Click(GameHost.Find<GUISettingsController>().gameObject, "log out");

		// Checked without stepping, so signing out happens within the tap itself.
		Assert.False(LoggedUser.IsUserLogged);
		Assert.False(Saved("pd.fc") || Saved("sdf.gmb"));
		Assert.True(Dialog("signinDialog").activeSelf);

		// Signing in again over the menu music plays it on once the current pass ends.
		SignedIn(account);
		// Twelve seconds lets the current pass of the music end; the background source must then
		// be playing again.
		Game.Wait(12f);
		Assert.True(GameHost.Get<AudioSource>(AudioManager.Instance, "currentPlayingBackground").isPlaying);
	}

	/// <summary>The code the service last "emailed" to the address (passwordreset or emailverification).</summary>
	static string EmailedCode(string email, string kind)
	{
		using (HttpClient http = new HttpClient())
			return new JSONObject(http.GetStringAsync(Game.Backend.BaseAddress + "_test/codes?email=" + Uri.EscapeDataString(email)).Result, false)[kind].str;
	}

	[Fact]
	public void A_password_reset_with_the_emailed_code_signs_in_with_the_new_password_only()
	{
		Game.Start();
		Account account = Player("reset");
		Login.emailField.text = account.Email;
		Game.Click(Dialog("signinDialog"), "forgot password");
		// "forgot password" carries the email typed at sign-in over into the reset field.
		Assert.Equal(account.Email, Field(Login, "resetEmailField").text);
		Game.Click(Dialog("signinDialog"), "request code");
		// The information dialog confirms the request. Closing it must lead back to the sign-in
		// dialog.
		Assert.True(Game.StepUntil(() => Dialog("informationDialog").activeSelf));
		GuiGameController.Instance.InformationDialogClose();
		Assert.True(Dialog("signinDialog").activeSelf);

		// A wrong code is tried first, so the refusal message is checked before the real code is
		// used.
		Field(Login, "resetCodeField").text = "000000";
		Field(Login, "resetPasswordField").text = "newpass1";
		Game.Click(Dialog("signinDialog"), "reset password");
		Assert.True(Game.StepUntil(() => Text(Login, "resetPasswordValidation") == "This code is invalid!" && !Dialog("processingDialog").activeSelf));

		Field(Login, "resetCodeField").text = EmailedCode(account.Email, "passwordreset");
		Game.Click(Dialog("signinDialog"), "reset password");
		// The right code both sets the new password and signs the player in.
		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged && LoggedUser.Current.UserData.PlayerId == account.Id));

		Game.Click(GameHost.Find<GUISettingsController>().gameObject, "log out");
		// After signing out, the old password must be refused and only the new one accepted.
		SignIn(account.Email, "secret1");
		Assert.True(Game.StepUntil(() => Login.loginValidation.text == "Invalid user email or password."));
		SignIn(account.Email, "newpass1");
		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged));
	}

	[Fact]
	public void Verifying_the_email_with_the_emailed_code_syncs_the_player_and_lets_photon_connect()
	{
		Game.Start();
		Account account = Player("verify", verified: false);
		SignedIn(account);
		// Four seconds without a Photon connection while the email is unverified.
		Game.Wait(4f);
		Assert.False(NetworkManager.IsConnected);

		GUISettingsController settings = GameHost.Find<GUISettingsController>();
		GameHost.Get<Button>(settings, "verifyEmailButton").onClick.Invoke();
		GUIVerifyEmailDialogController verify = Dialog("verifyEmailDialog").GetComponent<GUIVerifyEmailDialogController>();
		Game.Click(Dialog("verifyEmailDialog"), "verify");
		// Checked without stepping, so the empty code is refused during the tap, before any
		// request is made.
		Assert.Equal("Enter verificaiton code! If you dont have any, click on 'request code'.", Text(verify, "validationText"));

		Game.Click(Dialog("verifyEmailDialog"), "request code");
		Assert.True(Game.StepUntil(() => Dialog("informationDialog").activeSelf));
		GuiGameController.Instance.InformationDialogClose();
		Assert.True(Dialog("verifyEmailDialog").activeSelf);
		Field(verify, "codeField").text = EmailedCode(account.Email, "emailverification");
		Game.Click(Dialog("verifyEmailDialog"), "verify");

		// After the code is accepted, the player's data must show the email as verified and both
		// dialogs must be closed. The main menu is shown and Photon connects, which it did not do
		// before verification.
		Assert.True(Game.StepUntil(() => LoggedUser.Current.UserData.EmailVerified && !Dialog("verifyEmailDialog").activeSelf && !Dialog("processingDialog").activeSelf));
		Assert.True(MenuNavigationController.Instance.IsActive(MenuScreens.MainMenu));
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected, 15f));
	}

	/// <summary>
	/// The browser's part: the game opened Facebook's sign-in page with the process as state; the player
	/// signs in there as the Facebook user facebookId and Facebook redirects to the redirect URI.
	/// </summary>
	static void FacebookSignsIn(string facebookId, string page = null)
	{
		// When no page is given, waits until the game has opened a Facebook OAuth URL and then
		// uses the last one opened. The query's redirect_uri must be the service's fbcallback. The
		// test calls that address itself with the page's state and with facebookId as the code.
		// EnsureSuccessStatusCode fails the test on any non-success reply.
		Assert.True(page != null || Game.StepUntil(() => Engine.OpenedUrls.Any(u => u.StartsWith("https://www.facebook.com/dialog/oauth?"))));
		// ParseQueryString decodes the values, so redirect_uri can be compared as a plain URL.
		var query = System.Web.HttpUtility.ParseQueryString(new Uri(page ?? Engine.OpenedUrls.Last()).Query);
		Assert.Equal(Game.Backend.BaseAddress + "fbcallback", query["redirect_uri"]);
		using (HttpClient http = new HttpClient())
			http.GetAsync(query["redirect_uri"] + "?state=" + query["state"] + "&code=" + facebookId).Result.EnsureSuccessStatusCode();
	}

	[Fact]
	public void Signing_in_with_facebook_signs_in_the_facebook_player()
	{
		Game.Start();
		Game.Click(Dialog("signinDialog"), "facebook");
		FacebookSignsIn("fb-" + Guid.NewGuid().ToString("N"));

		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged && !Dialog("processingDialog").activeSelf));
		// A new Facebook player gets "Facebook" as first name from the service. fbi.gmb is written
		// while a Facebook sign-in is pending and must be gone once it completes.
		Assert.Equal("Facebook", LoggedUser.Current.UserData.PlayerFirstname);
		Assert.False(Saved("fbi.gmb"));
		Assert.True(Saved("pd.fc"));
	}

	[Fact]
	public void A_facebook_sign_in_whose_player_data_is_then_refused_says_so_and_offers_the_sign_in()
	{
		Game.Start();
		Game.Click(Dialog("signinDialog"), "facebook");
		string facebookId = "fb-" + Guid.NewGuid().ToString("N");
		FacebookSignsIn(facebookId);
		// The service ends the new player's session before the game asks for the player's data.
		lock (Game.Backend.State)
		{
			// Single fails the test unless the callback made exactly one account for this Facebook
			// id, and exactly one session for that account.
			string id = Game.Backend.State.Accounts.Single(a => a.FacebookId == facebookId).Id;
			Game.Backend.State.Sessions.Remove(Game.Backend.State.Sessions.Single(s => s.Value.AccountId == id).Key);
		}

		Assert.True(Game.StepUntil(() => Dialog("informationDialog").activeSelf));
		// The refusal must appear in the information dialog, not as a sign-in validation text. Its
		// "ok" leads back to the sign-in dialog.
		Assert.Equal("Login failed.", GameHost.Get<Text>(GuiGameController.Instance, "informationDialogText").text);
		Assert.False(Dialog("processingDialog").activeSelf);
		Game.Click(Dialog("informationDialog"), "ok");
		Assert.True(Dialog("signinDialog").activeSelf);
		Assert.False(LoggedUser.IsUserLogged);
	}

	[Fact]
	public void A_facebook_sign_in_in_progress_resumes_at_the_next_start()
	{
		string data = Game.Start();
		Game.Click(Dialog("signinDialog"), "facebook");
		// Waits for the pending-sign-in file as well as the opened page. The page URL is kept so
		// that the browser's part can be finished after the restart with this sign-in's state.
		Assert.True(Game.StepUntil(() => Saved("fbi.gmb") && Engine.OpenedUrls.Count > 0));
		string page = Engine.OpenedUrls.Last();

		Game.Start(data);
		// Checked right after the restart, before any stepping: the pending sign-in shows the
		// processing dialog at once.
		Assert.True(Dialog("processingDialog").activeSelf);
		FacebookSignsIn("fb-" + Guid.NewGuid().ToString("N"), page);
		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged && LoggedUser.Current.UserData.PlayerFirstname == "Facebook"));
	}

	[Fact]
	public void Linking_facebook_to_the_signed_in_player_and_a_facebook_account_that_another_player_has()
	{
		Game.Start();
		Account account = Player("link");
		SignedIn(account);
		GUISettingsController settings = GameHost.Find<GUISettingsController>();
		string facebookId = "fb-" + Guid.NewGuid().ToString("N");

		settings.facebookConnectButton.onClick.Invoke();
		FacebookSignsIn(facebookId);
		// Connecting while signed in links the Facebook id to the same player; it does not switch
		// to a new one.
		Assert.True(Game.StepUntil(() => LoggedUser.Current.UserData.FacebookId == facebookId && settings.facebookText.text == "Connected"));
		Assert.Equal(account.Id, LoggedUser.Current.UserData.PlayerId);

		Game.Click(GameHost.Find<GUISettingsController>().gameObject, "log out");
		SignedIn(Player("link2"));
		// Cleared so that FacebookSignsIn waits for the new page. Otherwise its Any check would
		// pass at once and Last could still be the first page.
		Engine.OpenedUrls.Clear();
		settings.facebookConnectButton.onClick.Invoke();
		FacebookSignsIn(facebookId);
		Assert.True(Game.StepUntil(() => Dialog("informationDialog").activeSelf));
		Assert.Equal("Facebook account you log in with is already connected to different GMB account.", GameHost.Get<Text>(GuiGameController.Instance, "informationDialogText").text);
		// The second player's link is refused and its FacebookId stays null.
		Assert.Null(LoggedUser.Current.UserData.FacebookId);
	}

	[Fact]
	public void The_refused_licence_leaves_the_device_challenged_and_an_ad_is_shown_before_a_ranked_game()
	{
		Game.Start();
		Account account = Player("device");
		SignedIn(account);

		// initiatedeviceverification, the refused licence, then verifydevice with the verification's id.
		Assert.True(Game.StepUntil(() => LoggedUser.Current.UserData.FRACH && FRACHManager.IsReady()));
		// The licence check flag stays false, while FRACH is set.
		Assert.False(LoggedUser.Current.UserData.FRACHCheck);
		// The service's verification record for this account must be removed.
		Assert.True(Game.StepUntil(() => { lock (Game.Backend.State) return !Game.Backend.State.DeviceVerifications.Values.Any(v => v.AccountId == account.Id); }));
		// FRACH is also stored in the saved player file.
		Assert.True(FileStorage.LoadObjectFromFile<UserData>("pd.fc").FRACH);

		GameHost.Find<GUILoadoutController>().rankedButton.onClick.Invoke();
		// Checked without stepping: the ranked tap itself shows one ad and opens the finding-game
		// dialog.
		Assert.Equal(1, UnityEngine.Advertisements.Advertisement.ShownCount);
		Assert.True(Dialog("findingGameDialog").activeSelf);
	}

	[Fact]
	public void Disconnecting_the_device_takes_the_game_offline()
	{
		Game.Start();
		SignedIn(Player("disconnect"));
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected, 15f));
		GUISettingsController settings = GameHost.Find<GUISettingsController>();
		// The disconnect button appears only after a while, so the test steps until it is shown.
		Assert.True(Game.StepUntil(() => GameHost.Get<Button>(settings, "disconnectDeviceButton").gameObject.activeSelf));

		GameHost.Get<Button>(settings, "disconnectDeviceButton").onClick.Invoke();

		Assert.True(Game.StepUntil(() => PhotonNetwork.offlineMode && !Dialog("processingDialog").activeSelf));
		Assert.False(NetworkManager.IsConnected);
		// Four more seconds without a connection show that the game does not reconnect on its own
		// while offline.
		Game.Wait(4f);
		Assert.False(NetworkManager.IsConnected);
	}

	static float Mixer(string name)
	{
		float value;
		// Fails the test if the mixer has no parameter with that name.
		Assert.True(AudioManager.Instance.masterMixer.audioMixer.GetFloat(name, out value));
		return value;
	}

	[Fact]
	public void A_new_nickname_the_service_does_not_take_is_set_back_and_sent_again_shows_with_its_number()
	{
		Game.Start();
		Account account = Player("nick");
		SignedIn(account);
		Game.Click(Game.Screen(MenuScreens.MainMenu), "settings");
		Game.Click(Game.Screen(MenuScreens.SettingsMenu), "nickname");
		Dialog("changeNicknameDialog").GetComponentInChildren<InputField>().text = "Speedy";

		// The connection drops: the name is set back and the dialog stays for another try.
		string address = AzureServiceManager.Instance.baseAddress;
		AzureServiceManager.Instance.baseAddress = "http://127.0.0.1:1/";
		Game.Click(Dialog("changeNicknameDialog"), "ok");
		// After the failed request, the old nick "Runner" is back both on the settings screen and
		// in the player's data.
		Assert.True(Game.StepUntil(() => GameHost.Find<GUISettingsController>().nicknameText.text == "Runner"));
		Assert.Equal("Runner", LoggedUser.Current.UserData.PlayerNick);
		Assert.True(Dialog("changeNicknameDialog").activeSelf);
		// With the real address restored, the same dialog and name are sent again.
		AzureServiceManager.Instance.baseAddress = address;
		Game.Click(Dialog("changeNicknameDialog"), "ok");

		Assert.True(Game.StepUntil(() => !Dialog("changeNicknameDialog").activeSelf));
		GUIUserNameBinding name = GameHost.Find<GUIUserNameBinding>();
		// The nick and its hash are shown in two separate texts. The hash is "#" plus the
		// account's NickHash, e.g. "#4321", and it is stored the same way in pd.fc.
		Assert.Equal(("Speedy", "#" + account.NickHash), (name.targetText.text, name.hashText.text));
		Assert.Equal("Speedy", GameHost.Find<GUISettingsController>().nicknameText.text);
		Assert.Equal("#" + account.NickHash, FileStorage.LoadObjectFromFile<UserData>("pd.fc").PlayerNickHash);
	}

	[Fact]
	public void Volumes_and_the_fps_counter_are_kept_and_applied_at_the_next_start()
	{
		string data = Game.Start();
		SignedIn(Player("volumes"));
		Game.Click(Game.Screen(MenuScreens.MainMenu), "settings");
		GUISettingsController settings = GameHost.Find<GUISettingsController>();
		// The stub Slider clamps to its range. These values arrive unchanged only if the settings
		// give the sliders a range that reaches down to -80. The mixer must then read the same
		// numbers.
		settings.masterVolumeSlider.value = -30f;
		settings.backgroundVolumeSlider.value = -40f;
		settings.sfxVolumeSlider.value = -80f;
		settings.fpsCounterToggle.isOn = true;
		Assert.Equal((-30f, -40f, -80f), (Mixer("masterVolume"), Mixer("backgroundVolume"), Mixer("sfxVolume")));
		// Checked without stepping, so the toggle shows the fps counter at once.
		Assert.True(settings.fpsCounterObject.gameObject.activeSelf);
		// The settings are left before each restart, here and again below.
		MenuNavigationController.Instance.NavigateBack();

		Game.Start(data);
		Assert.Equal((-30f, -40f, -80f), (Mixer("masterVolume"), Mixer("backgroundVolume"), Mixer("sfxVolume")));
		Assert.True(GameHost.Find<FpsCounter>().gameObject.activeSelf);

		// The sound dialog's default button puts the volumes and the sliders back, kept once the settings are left.
		Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged));
		Game.Click(Game.Screen(MenuScreens.MainMenu), "settings");
		settings = GameHost.Find<GUISettingsController>();
		Assert.Equal(-30f, settings.masterVolumeSlider.value);
		Game.Click(Game.Screen(MenuScreens.SettingsMenu), "sound");
		Game.Click(Dialog("soundSettingsDialog"), "default");
		// The defaults are -12 for master, -20 for background and -5 for sfx. Both master sliders,
		// masterVolumeSlider and masterVolumeSlider2, return to -12.
		Assert.Equal((-12f, -20f, -5f), (Mixer("masterVolume"), Mixer("backgroundVolume"), Mixer("sfxVolume")));
		Assert.Equal((-12f, -12f, -20f, -5f), (settings.masterVolumeSlider.value, settings.masterVolumeSlider2.value, settings.backgroundVolumeSlider.value, settings.sfxVolumeSlider.value));
		Game.Click(Dialog("soundSettingsDialog"), "close");
		MenuNavigationController.Instance.NavigateBack();

		Game.Start(data);
		// The defaults chosen in the dialog must also carry over the next start.
		Assert.Equal((-12f, -20f, -5f), (Mixer("masterVolume"), Mixer("backgroundVolume"), Mixer("sfxVolume")));
	}

	[Fact]
	public void Changing_the_region_saves_it_and_reconnects_there()
	{
		Game.Start();
		SignedIn(Player("region"));
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected, 15f));
		Game.Click(Game.Screen(MenuScreens.MainMenu), "play");
		Game.Click(Game.Screen(MenuScreens.PlayMenu), "ranked");
		Game.Click(Game.Screen(MenuScreens.Loadout), "region");
		GUISelectRegionDialogController region = Dialog("selectRegionDialog").GetComponent<GUISelectRegionDialogController>();
		// Auto is turned off before Europe is chosen.
		region.autoToggle.isOn = false;
		region.euToggle.isOn = true;
		Game.Click(Dialog("selectRegionDialog"), "ok");

		// Read from settings.gmb without stepping, so the tap itself saves the region.
		Assert.Equal(PhotonNetworkServers.Regions.EUROPE, FileStorage.LoadObjectFromFile<SettingsData>("settings.gmb").RegionServer);
		Assert.True(Game.StepUntil(() => NetworkManager.IsConnected && !Dialog("processingDialog").activeSelf, 15f));
		// The new connection must be made to the chosen region, and the dialog must be closed.
		Assert.Equal(PhotonNetworkServers.Regions.EUROPE, NetworkManager.Current.ConnectedToRegion);
		Assert.False(Dialog("selectRegionDialog").activeSelf);
	}

	static bool FeedbackArrived(Account account, int type, int rating, string description)
	{
		// Matches the account, type, rating and text together, under the lock on the service
		// state.
		lock (Game.Backend.State)
			return Game.Backend.State.Feedback.Any(f => f.AccountId == account.Id && f.Type == type && f.Rating == rating && f.Description == description);
	}

	[Fact]
	public void Feedback_is_checked_queued_and_sent_by_the_queue_while_signed_in()
	{
		Game.Start();
		Account account = Player("feedback");
		SignedIn(account);
		Game.Click(Game.Screen(MenuScreens.SettingsMenu), "feedback");
		GUIFeedbackDialogController feedback = Dialog("feedbackDialog").GetComponent<GUIFeedbackDialogController>();
		feedback.rateToggle.isOn = true;
		Game.Click(Dialog("feedbackDialog"), "submit");
		// With rating chosen but no star set, or with bug chosen and no text, the submit is
		// refused locally. The dialog's error text says why.
		Assert.Equal("Provide your rating before submit!", feedback.errorText.text);
		feedback.rateToggle.isOn = false;
		feedback.bugToggle.isOn = true;
		Game.Click(Dialog("feedbackDialog"), "submit");
		Assert.Equal("Provide your bug/problem description before submit!", feedback.errorText.text);

		feedback.bugToggle.isOn = false;
		feedback.rateToggle.isOn = true;
		// The fourth star button, index 3, gives a rating of 4. That is the rating the service
		// must receive, with type 0.
		feedback.starButtons[3].onClick.Invoke();
		feedback.rateTextInput.text = "Fun";
		Game.Click(Dialog("feedbackDialog"), "submit");
		// Submitting only queues the feedback: one item is in the saved queue and the information
		// dialog opens, but nothing has been sent yet.
		Assert.True(Dialog("informationDialog").activeSelf);
		Assert.Single(AzureServiceManagerQueue.LoadQueue().QueueItems);

		// The queue is processed every processingQueuePeriod (30 s) while signed in.
		Engine.Step(30f);
		Assert.True(Game.StepUntil(() => FeedbackArrived(account, 0, 4, "Fun")));
		// Once the feedback has arrived, the queue must empty.
		Assert.True(Game.StepUntil(() => AzureServiceManagerQueue.LoadQueue().QueueItems.Count == 0));
	}

	[Theory]
	[InlineData("2.0.0", "New version is available for you :). However due to big changes you have to update your game prior to playing it.")]
	[InlineData("1.1.0", "New version is available for you :)")]
	[InlineData("1.0.3", "New version is available for you :)")]
	[InlineData("0.9.9", null)]
	public void A_newer_version_on_the_service_opens_the_update_dialog(string latest, string message)
	{
		// The service's client version is replaced for this test only. The finally block puts the
		// earlier value back, so other tests see the original.
		string seed;
		lock (Game.Backend.State)
		{
			seed = Game.Backend.State.ClientVersion;
			Game.Backend.State.ClientVersion = latest;
		}
		try
		{
			Game.Start();
			// Waits until the latest version has been recorded in the settings, then gives the
			// dialog 0.2 more seconds to appear.
			Assert.True(Game.StepUntil(() => Settings.Instance.SettingsData.LatestClientVersion != null));
			Game.Wait(0.2f);
			Text title = GameHost.Get<Text>(GuiGameController.Instance, "informationDialogTitle");
			// A null title counts as empty. With "0.9.9" no update dialog may open.
			Assert.Equal(message == null ? "" : "Update available", title.text ?? "");
			if (message == null)
				return;
			Assert.Equal(message, GameHost.Get<Text>(GuiGameController.Instance, "informationDialogText").text);
			Assert.Equal(latest, FileStorage.LoadObjectFromFile<SettingsData>("settings.gmb").LatestClientVersion.ToString());
			GuiGameController.Instance.InformationDialogClose();
			// Closing the dialog asks the game to quit only for "2.0.0", the row whose message
			// says an update is required.
			Assert.Equal(latest == "2.0.0", Engine.QuitRequested);
		}
		finally
		{
			lock (Game.Backend.State)
				Game.Backend.State.ClientVersion = seed;
		}
	}

	static string Redeem(string code)
	{
		// The validation text is cleared before each try, so a message left from the previous
		// redeem cannot be read as this answer. The text is read once the processing dialog has
		// closed.
		GUIRedeemVoucherDialogController redeem = Dialog("redeemVoucherDialog").GetComponent<GUIRedeemVoucherDialogController>();
		Field(redeem, "codeField").text = code;
		GameHost.Get<Text>(redeem, "validationText").text = "";
		Game.Click(Dialog("redeemVoucherDialog"), "redeem");
		Assert.True(Game.StepUntil(() => !Dialog("processingDialog").activeSelf));
		return Text(redeem, "validationText");
	}

	[Fact]
	public void A_voucher_gives_its_coins_and_items_and_shows_them()
	{
		Game.Start();
		SignedIn(Player("voucher"));
		Game.Click(Game.Screen(MenuScreens.SettingsMenu), "redeem");
		// The empty code is refused without a request, so the processing dialog never opens.
		Assert.Equal("Enter voucher code!", Redeem(""));

		Assert.Equal("", Redeem("COINS500"));
		Assert.True(Dialog("newItemPreviewDialog").activeSelf);
		// The player starts with 500 coins, so the voucher's 500 brings the total to 1000.
		Assert.True(Game.StepUntil(() => LoggedUser.Current.UserData.Brocoins == 1000));

		Assert.Equal("", Redeem("FREEGLASSES"));
		Assert.True(Dialog("newItemPreviewDialog").activeSelf);
		Assert.True(Game.StepUntil(() => Store.OwnItem("glasses_02")));
	}

	[Fact]
	public void A_used_or_unknown_voucher_is_refused()
	{
		Game.Start();
		SignedIn(Player("voucher-used"));
		Game.Click(Game.Screen(MenuScreens.SettingsMenu), "redeem");
		// The first redeem succeeds. Closing the preview and opening the redeem dialog again sets
		// up the second try.
		Redeem("COINS500");
		Game.Click(Dialog("newItemPreviewDialog"), "close");
		Game.Click(Game.Screen(MenuScreens.SettingsMenu), "redeem");

		Assert.Equal("This voucher code was already used!", Redeem("COINS500"));
		Assert.Equal("This code is invalid!", Redeem("NOSUCHCODE"));
		// Both refusals leave the redeem dialog open.
		Assert.True(Dialog("redeemVoucherDialog").activeSelf);
	}
}
