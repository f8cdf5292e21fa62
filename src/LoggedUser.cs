/*
 * Holds the signed-in player as a static instance and runs login, server sync, local saving and
 * device verification. Until a login has been attempted, FixedUpdate starts one load: from the
 * saved player file, or a tutorial-only load while FacebookIntegration reports a login in
 * progress. A saved login token counts as logged in. SyncUserData then fetches the server record,
 * LoadUser(JSONObject) copies it into UserData and refreshes friends, notifications, rank path,
 * tournaments and the store, and SaveUser writes the file. SignOut undoes all of this and shows
 * the sign-in dialog.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System;
using System.Collections.Generic;

public class LoggedUser : Photon.PunBehaviour
{
	// ==========================================================================
	// Constants

	private const string PLAYERFILE = "pd.fc";

	// ==========================================================================
	// Properties

	public static LoggedUser Current
	{
		get;
		private set;
	}

	public bool IsLogged
	{
		get;
		private set;
	}

	public UserData UserData
	{
		get
		{
			return this.userData;
		}
	}

	public string PlayerName
	{
		get
		{
			// Falls back to the first name when the nick is null or empty.
			return string.IsNullOrEmpty(this.userData.PlayerNick) ? this.userData.PlayerFirstname : this.userData.PlayerNick;
		}
	}

	public string PlayerNickHash
	{
		get
		{
			return this.userData.PlayerNickHash;
		}
	}

	public bool TokenIsValid
	{
		get;
		private set;
	}

	public UserFriends Friends
	{
		get;
		set;
	}

	public Notifications Notifications
	{
		get
		{
			// Re-creates the sub-object if the loaded data has none, so callers never receive
			// null; the same holds for RankPath and Tournaments below.
			if (this.userData.Notifications == null)
			{
				this.userData.Notifications = new Notifications();
			}

			return this.userData.Notifications;
		}
	}

	public RankPath RankPath
	{
		get
		{
			if (this.userData.RankPath == null)
			{
				this.userData.RankPath = new RankPath();
			}

			return this.userData.RankPath;
		}
	}

	public Tournaments Tournaments
	{
		get
		{
			if (this.userData.Tournaments == null)
			{
				this.userData.Tournaments = new Tournaments();
			}

			return this.userData.Tournaments;
		}
	}

	public static bool IsUserLogged
	{
		get
		{
			// Current stays null until Start runs, so the null check comes first.
			return LoggedUser.Current != null && LoggedUser.Current.IsLogged;
		}
	}

	// ==========================================================================
	// Events

	public UnityEvent onLogInUser;
	public UnityEvent onDataUpdate;
	public UnityEvent onFriendsUpdate;
	public UnityEvent onNotificationsUpdate;
	public UnityEvent onRankPathUpdate;
	public UnityEvent onTournamentsUpdate;
	public UnityEvent onSave;

	public event EventHandler PlayerDataChanged;

	// ==========================================================================
	// Methods - Native

	private Coroutine updateFriendsRutine;

	private UserData userData;

	/// <summary>
	/// Set in FixedUpdate and cleared nowhere in this class, so the automatic load starts at most
	/// once per instance.
	/// </summary>
	private bool isLogging;

	private DateTime lastUserSync;

	private LVLVerifier lvlVerifier;

	private void Start()
	{
		LoggedUser.Current	= this;

		this.lvlVerifier	= this.GetComponent<LVLVerifier>();

		Application.runInBackground = false;
	}

	private void FixedUpdate()
	{
		if (!this.IsLogged && !this.isLogging)
		{
			this.isLogging = true;

			if (!FacebookIntegration.IsInLoginProcess)
			{
				this.StartCoroutine(this.LoadUserRoutine());
			}
			else
			{
				AudioManager.PlayBackground(BackgroundClip.Login);

				// If the saved file has the tutorial active, the tutorial resumes; otherwise any
				// loaded data is replaced with a fresh UserData.
				this.LoadTutorialUser();

				if(this.userData != null && this.userData.TutorialActive)
					GameTutorialManager.Instance.InitializeTutorial();
				else
					this.userData = new UserData();
			}
		}
	}

	private IEnumerator LoadUserRoutine()
	{
		// Waits one frame before showing the processing dialog and doing the synchronous file
		// load.
		yield return null;

		GuiGameController.ShowProcessingDialog("Loading user data...");

		this.LoadUser();

		if (this.IsLogged)
		{
			AudioManager.PlayBackground(BackgroundClip.Menu1);

			GuiGameController.HideProcessingDialog();

			// The server response decides what happens next: an error whose message contains "403"
			// signs the user out, while success writes the refreshed data back to the file.
			this.SyncUserData(delegate (AzureServiceResult result)
				{
					if (result.HasError)
					{
						if (result.ErrorMessage.Contains("403"))
							this.SignOut();
					}
					else
						this.SaveUser();
				});
		}
		else
		{
			//Make sure the user is really not gone
			if (!this.userData.TutorialActive)
			{
				AudioManager.PlayBackground(BackgroundClip.Login);

				GuiGameController.ShowSignInDialog(true);
			}
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// We should sync user only if it is opening and its 1 hour after last sync.
		// Resuming and pausing the app can sometimes be caused by ads.
		if (!pauseStatus && this.lastUserSync.AddHours(1) < DateTime.UtcNow)
		{
			this.SyncUserData();
		}
	}

	// ==========================================================================
	// Methods - Public

	public void LoadTutorialUser()
	{
		if (FileStorage.Exists(LoggedUser.PLAYERFILE))
		{
			try
			{
				this.userData = FileStorage.LoadObjectFromFile<UserData>(LoggedUser.PLAYERFILE);
			}
			finally
			{
			}
		}
	}

	public void LoadUser()
	{
		Debug.Log("Loading player");

		// The finally block runs even when loading throws. With nothing loaded, it deletes the
		// file and uses empty data, but the exception still reaches the caller.
		if (FileStorage.Exists(LoggedUser.PLAYERFILE))
		{
			try
			{
				Debug.Log("Loading from file");

				this.userData = FileStorage.LoadObjectFromFile<UserData>(LoggedUser.PLAYERFILE);
			}
			finally
			{
				if (this.userData == null)
				{
					Debug.Log("No user loaded");

					FileStorage.Delete(LoggedUser.PLAYERFILE);

					this.userData = new UserData();
				}
				else
				{
					// A non-empty saved token is enough to mark the user as logged in; no server
					// check happens here, and TokenIsValid stays false until a sync succeeds.
					if (!string.IsNullOrEmpty(this.userData.LoginToken))
					{
						Debug.Log("User is logged in");

						this.IsLogged = true;

						this.onLogInUser.Invoke();
						this.onDataUpdate.Invoke();
						this.onNotificationsUpdate.Invoke();

						Store.Initialize(this.userData.LoginToken);

						// A flag from an earlier verification, or a debug build, starts
						// FRACHManager; an unfinished check reruns VerifyDevice.
						if (this.userData.FRACH || Debug.isDebugBuild)
							FRACHManager.Initialize();

						if (!this.userData.FRACHCheck)
							this.VerifyDevice();
					}

					if (this.userData.TutorialActive)
						GameTutorialManager.Instance.InitializeTutorial();
				}
			}
		}
		else
			this.userData = new UserData();
	}

	public void LoadUser(JSONObject data)
	{
		// The dialog's callback signs out and quits, but the rest of this method still loads the
		// data in the meantime.
		if (data["ban"].b)
		{
			GuiGameController.ShowInformationDialog("Account BAN!", "Sorry but your account has been banned.", delegate ()
				{
					this.SignOut();
					Application.Quit();
				});
		}
		else
		{
		}

		DateTime longestRunDate;
		// A failed parse leaves DateTime.MinValue, and that value is passed on to the loaders
		// below.
		DateTime.TryParse(data["longestseasonrundate"].str, out longestRunDate);

		DateTime notificationItemLastUpdate;
		DateTime.TryParse(data["ntfupdatedat"].str, out notificationItemLastUpdate);

		DateTime rankPathLastUpdate;
		DateTime.TryParse(data["urpupdatedat"].str, out rankPathLastUpdate);

		DateTime tourLastUpdate;
		DateTime.TryParse(data["stupdatedat"].str, out tourLastUpdate);

		this.userData.PlayerFirstname = data["firstname"].str;
		this.userData.PlayerLastname = data["lastname"].str;
		this.userData.PlayerNick = data["nick"].str;
		// Example: a nickhashnumber of 1234 gives "#1234".
		this.userData.PlayerNickHash = "#" + data["nickhashnumber"].n;
		this.userData.PlayerId = data["id"].str;
		this.userData.FacebookId = data["fbid"].str;
		
		// Money and quests come from the server only when this player has no queued transactions,
		// so changes made locally but not yet sent are kept.
		if (!AzureServiceManager.HasPendingTransactions(this.userData.PlayerId))
			this.userData.Brocoins = (int)data["money"].n;
		
		this.userData.PlayerRank = (int)data["rank"].n;
		this.userData.SeasonId = data["seasonid"].str;
		this.userData.Season = (int)data["season"].n;
		this.userData.SeasonDay = (int)data["seasonday"].n;
		this.userData.SeasonMap = (int)data["seasonmap"].n;
		this.userData.SeasonProgress = data["seasonprogress"].n;
		this.userData.WorldRank = (int)data["worldrank"].n;
		this.userData.LongestRunDistance = data["longestseasonrundistance"].n;
		this.userData.LongestRunDate = longestRunDate.ToUniversalTime();
		this.userData.EmailVerified = data["emailverified"].b;

		var questList = data["quests"].list;
		if (!AzureServiceManager.HasPendingTransactions(this.userData.PlayerId))
		{
			// Remembers when the first current quest was created. If the reloaded first quest is
			// newer, NewQuests is set; with no earlier quests the value is MinValue, so any loaded
			// quest sets it.
			DateTime currentCreated = DateTime.MinValue;

			if (this.userData.DailyQuests.Count > 0)
				currentCreated = this.userData.DailyQuests[0].Created;

			// Tutorial users keep their local quests and receive tutorial quests only when they
			// have none and the server list is not empty.
			if (this.userData.TutorialActive)	//No server comunication for non-logged users
			{
				if (this.userData.DailyQuests.Count == 0)
				{
					for (int i = 0; i < questList.Count; i++)
						this.userData.DailyQuests = GameTutorialManager.GetTutorialQuests();
				}
			}
			else 
			{
				this.userData.DailyQuests.Clear();

				for (int i = 0; i < questList.Count; i++)
				{
					DailyQuest quest = new DailyQuest();
					quest.LoadQuest(questList[i]);

					this.userData.DailyQuests.Add(quest);
				}
			}

			if (this.userData.DailyQuests.Count > 0 && currentCreated < this.userData.DailyQuests[0].Created)
				this.userData.NewQuests = true;
		}

		this.IsLogged	= true;
		this.onDataUpdate.Invoke();

		// Friends are created once per login; SignOut clears them, so the next login creates them
		// again and restarts the update coroutine.
		if (this.Friends == null)
		{
			this.Friends	= new UserFriends(this.userData.LoginToken);
			this.Friends.GetUserFriends();
			this.updateFriendsRutine	= this.StartCoroutine(this.Friends.UpdateFriendsRutine());
		}

		// Update notifications, rank path and tournaments
		this.Notifications.LoadNotifications(notificationItemLastUpdate.ToUniversalTime());
		this.RankPath.LoadRankPath(this.userData.Season, rankPathLastUpdate.ToUniversalTime());
		this.Tournaments.LoadTournaments(tourLastUpdate.ToUniversalTime());

		Store.Initialize(this.userData.LoginToken);

		// Last sync
		this.lastUserSync = DateTime.UtcNow;

		Debug.Log(data.ToString());
	}

	public void LoadUser(string loginToken, JSONObject data)
	{
		// The token is stored before loading, so Friends and Store receive the new token.
		this.userData.LoginToken = loginToken;

		this.LoadUser(data);

		this.onLogInUser.Invoke();

		// Update login token if there are any pending azure transactions
		AzureServiceManager.UpdateQueueUserLoginToken(this.userData.PlayerId, loginToken);

		// Every fresh login runs device verification, whatever earlier checks decided.
		this.VerifyDevice();
		Debug.Log(data.ToString());
	}

	/// <summary>
	/// FRACHCheck is cleared first, so an interrupted check is retried by a later LoadUser. The
	/// server returns a verification id and a nonce, LVLVerifier checks the license with that
	/// nonce, and any receipt and signature are sent back. Code 1 clears the flag, code 2 sets it,
	/// and any other code or failure sets it and leaves the check to retry; each of these outcomes
	/// saves the file. If starting the check fails, nothing is saved.
	/// </summary>
	private void VerifyDevice()
	{
		userData.FRACHCheck = false;

		AzureServiceManager.InitiateDeviceVerification(userData.LoginToken, delegate (AzureServiceResult result) 
			{
				if (result != null && !result.HasError)
				{
					string verificationid = result.Result["id"].str;
					int nonce = int.Parse(result.Result["nonce"].str);

					lvlVerifier.Verify(nonce, delegate
						{
							if (lvlVerifier.LicenseReceived)
							{
								AzureServiceManager.VerifyDevice(userData.LoginToken, new []
									{
										new KeyValuePair<string, string>("verificationid", verificationid),
										new KeyValuePair<string, string>("receipt", lvlVerifier.Message ?? "-"),
										new KeyValuePair<string, string>("signature", lvlVerifier.Signature ?? "-")
									}, delegate (AzureServiceResult verifyResult) 
									{
										if (verifyResult != null && !verifyResult.HasError)
										{
											int code = (int)verifyResult.Result["code"].n;

											if (code == 1)		// Not chalenged
											{
												userData.FRACH = false;
												userData.FRACHCheck = true;
												FRACHManager.Deinitialize();
											}
											else if (code == 2)	// Chalenged
											{
												userData.FRACH = true;
												userData.FRACHCheck = true;
												FRACHManager.Initialize();
											}
											else				// == 0 Error
											{
												userData.FRACH = true;
												userData.FRACHCheck = false;	// Will try again
												FRACHManager.Initialize();
											}

											this.SaveUser();
										}
										else
										{
											userData.FRACH = true;
											userData.FRACHCheck = false;	// Will try again
											FRACHManager.Initialize();

											this.SaveUser();
										}
									});
							}
							else
							{
								// With no license received, only the id is reported and the
								// response is ignored.
								AzureServiceManager.VerifyDevice(userData.LoginToken, new []
									{
										new KeyValuePair<string, string>("verificationid", verificationid)
									}, null);

								userData.FRACH = true;
								userData.FRACHCheck = false;	// Will try again
								FRACHManager.Initialize();

								this.SaveUser();
							}
						});	
				}
			});
	}

	public void SignOut()
	{
		this.IsLogged = false;
		this.TokenIsValid = false;

		if (this.updateFriendsRutine != null)
		{
			// The friends coroutine is stopped before Friends is cleared; OnDisconnectedFromPhoton
			// checks Friends for null for the same reason.
			this.StopCoroutine(this.updateFriendsRutine);
		}
		this.Friends = null;

		PhotonNetwork.Disconnect();

		// Clearing the data and deleting the file keeps the next launch from logging in
		// automatically.
		this.userData = new UserData();

		if (FileStorage.Exists(LoggedUser.PLAYERFILE))
			FileStorage.Delete(LoggedUser.PLAYERFILE);

		Store.ResetStore();

		GuiGameController.ShowSignInDialog(true);
	}

	public void SaveUser()
	{
		FileStorage.SaveObjectToFile<UserData>(LoggedUser.PLAYERFILE, this.userData);
		this.onSave.Invoke();
	}

	public void SyncUserData(AzureServiceCallback callback)
	{
		if (this.IsLogged)
		{
			// TokenIsValid is set only on success; errors leave the current data untouched and go
			// to the callback.
			AzureServiceManager.GetUser(this.userData.LoginToken, 
				delegate (AzureServiceResult result)
				{
					if (!result.HasError)
					{
						this.TokenIsValid	= true;

						this.LoadUser(result.Result);
					}

					if (callback != null)
						callback(result);
				});
		}
		else
		{
			// Callers receive null instead of a result when nobody is logged in, so callbacks must
			// allow for that.
			if (callback != null)
				callback(null);
		}
	}

	public void SyncUserData()
	{
		this.SyncUserData(null);
	}

	// ==========================================================================
	// Methods - Virtual

	protected virtual void OnPlayerDataChanged()
	{
		if (this.PlayerDataChanged != null)
			this.PlayerDataChanged(this, EventArgs.Empty);
	}

	// ==========================================================================
	// Methods - Implementation of Photon.PunBehaviour

	public override void OnUpdatedFriendList()
	{
		Debug.Log("Friends updated.");

		// The count is reset before counting Photon's friend list, so repeated updates do not add
		// up.
		this.Friends.OnlineCount = 0;
		this.Friends.FriendsStatusLoaded = true;

		for (int i = 0; i < PhotonNetwork.Friends.Count; i++)
		{
			if (PhotonNetwork.Friends[i].IsOnline)
			{
				this.Friends.OnlineCount++;
			}
		}

		this.onFriendsUpdate.Invoke();
	}

	public override void OnDisconnectedFromPhoton()
	{
		// Resets and notifies only when a status had been loaded, so repeated disconnects raise no
		// duplicate updates.
		if (this.Friends != null && this.Friends.FriendsStatusLoaded)
		{
			this.Friends.OnlineCount = 0;
			this.Friends.FriendsStatusLoaded = false;
			this.onFriendsUpdate.Invoke();
		}
	}

	public override void OnJoinedLobby()
	{
		if (this.Friends != null)
		{
			this.Friends.RefreshFriends();
		}
	}
}
