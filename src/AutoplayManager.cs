/*
 * Records a player's jumps and ability uses during games, and in autoplay mode keeps bot accounts
 * finding games one after another. AutoplayManager listens to GameManager's start and finish
 * events. In record mode, GameRecorder subscribes to the player's jump and ability events and
 * fills a GameRecord, which SaveLastRecord appends to AutoplayManagerData and writes to file. In
 * autoplay mode, each finished game, or a search that has waited too long, starts a coroutine that
 * logs in another bot and searches again. GameRecord converts to and from XML and replays its two
 * event lists through forward-only cursors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public class AutoplayManager : MonoBehaviour {
	public static AutoplayManager Instance { get; private set; }

	private const string AUTOPLAYMANAGERDATAFILE = "amd.gmb";
	private const string BOTSDATAFILE = "bots.xml";

	/// <summary>
	/// ChangeUser keeps this many bot indexes per selection.
	/// </summary>
	private const int MAXBOTNUMBER = 8;
	/// <summary>
	/// Minutes between reselections of the bot set.
	/// </summary>
	private const int CHANGEBOTSAFTER = 15;

	/// <summary>
	/// Seconds of accumulated fixed time spent finding before the search is restarted.
	/// </summary>
	private const float FINDINGRESTARTAFTER = 600;

	private AutoplayManagerData data;
	private GameRecorder gameRecorder;
	
	private System.Random randomize = new System.Random();

	private bool recording = false;
	private bool replaying = false;

	private Coroutine replayCorutine;

	private GameRecord selectedGameRecord;

	private List<string> botsLoginTokens;
	private DateTime lastBotSelection;
	/// <summary>
	/// Random extra items per login token, kept for the component's lifetime so a bot gets the same
	/// extras each time it is chosen.
	/// </summary>
	private Dictionary<string, string[]> botItems = new Dictionary<string, string[]>();

	/// <summary>
	/// Indexes into botsLoginTokens from the last reselection, from which ChangeUser picks the next
	/// bot.
	/// </summary>
	private List<int> randomizedBots = new List<int>();
	
	private float findRestartTimer;
	
	public bool IsRecording {
		get {
			return recording;
		}
	}

	public bool IsReplaying {
		get {
			return replaying;
		}
	}

	public int ActiveGameRecordsCount {
		get {
			// Re-filters on every access against the current client version and map seed.
			return data.GetActiveGameRecords().Count();
		}
	}

	
	#region MONO

	void Awake() {
		Instance = this;
	}

	// Use this for initialization
	void Start() {
		gameRecorder = new GameRecorder();
		// Subscribing in Start requires GameManager.Current to exist by then.
		GameManager.Current.GameStarted += Current_GameStarted;
		GameManager.Current.GameFinished += Current_GameFinished;

		// Files are read only in debug builds, so elsewhere data and botsLoginTokens stay null.
		if (Debug.isDebugBuild) {
			data = FileStorage.LoadObjectFromFile<AutoplayManagerData>(AUTOPLAYMANAGERDATAFILE);
			if (data == null) {
				data = new AutoplayManagerData();
			} else {
				data.LoadRecords();
			}
			botsLoginTokens = FileStorage.LoadObjectFromFile<List<string>>(BOTSDATAFILE);
		}
	}
	
	void FixedUpdate() {
		// The timer runs only while not in a game and in autoplay mode. For example, 600 seconds
		// of finding without a game start cancels the search and starts a new bot cycle. Game
		// start and finish reset it.
		if (GameManager.GameState == GameManager.PlayerGameState.FindingGame || GameManager.GameState == GameManager.PlayerGameState.NotInGame) {
			if (IsReplaying) {
				findRestartTimer += Time.fixedDeltaTime;
				if (findRestartTimer > FINDINGRESTARTAFTER) {
					findRestartTimer = 0;
					GuiGameController.Instance.CancelFinding();
					replayCorutine = StartCoroutine(FindNextGameRutine());
				}
			}
		}
	}

	#endregion MONO

	#region EVENTS

	private void Current_GameFinished(object sender, EventArgs e) {
		if (IsRecording) {
			gameRecorder.StopRecording();
		}

		if (IsReplaying) {
			// Resetting here gives the coming search a fresh 600 seconds before FixedUpdate would
			// restart it.
			findRestartTimer = 0;
			replayCorutine = StartCoroutine(FindNextGameRutine());
		}
	}

	private IEnumerator FindNextGameRutine() {
		// Waits three seconds, shows the menu and switches bot. It then waits seven seconds so the
		// asynchronous user load and reconnect can finish before searching. If autoplay was turned
		// off in the meantime, no search starts.
		yield return new WaitForSeconds(3f);
		GUIMenuController.Instance.ShowMenu(true);
		ChangeUser();
		yield return new WaitForSeconds(7f);
		replayCorutine = null;

		//wait until changed user
		if (IsReplaying) {
			GuiGameController.Instance.FindGame();
		}
	}

	private void ChangeUser() {
		// Disconnects first. The reconnect happens in the GetUser callback whether or not loading
		// succeeded.
		PhotonNetwork.Disconnect();
		// lastBotSelection starts at DateTime.MinValue, so the first call always reselects. After
		// that, a new set is drawn at most every 15 minutes, and between reselections bots come
		// from the same set.
		if (lastBotSelection.AddMinutes(CHANGEBOTSAFTER) < DateTime.UtcNow) {
			lastBotSelection = DateTime.UtcNow;

			var doneBots = new List<int>(MAXBOTNUMBER);

			// Draws random indexes until eight that were not in the previous set have been
			// collected, so a new set avoids the bots used last.
			while (doneBots.Count < MAXBOTNUMBER) {
				int chosenId = randomize.Next(0, botsLoginTokens.Count);
				
				if (!randomizedBots.Contains(chosenId)) {
					doneBots.Add(chosenId);
				}
			}
			randomizedBots.Clear();
			randomizedBots.AddRange(doneBots);
		}

		// Any bot of the current set may be picked, including the one already logged in.
		int randomIndex = randomize.Next(0, randomizedBots.Count);
		var loginToken = botsLoginTokens[randomizedBots[randomIndex]];

		GuiGameController.ShowProcessingDialog("Getting user data...");
		AzureServiceManager.GetUser(loginToken, (AzureServiceResult result) => {
			if (!result.HasError) {
				LoggedUser.Current.LoadUser(loginToken, result.Result);
				// Equipped items are replaced by the defaults plus this bot's extras before the
				// user is saved.
				LoggedUser.Current.UserData.EquipedItems.Clear();
				LoggedUser.Current.UserData.EquipedItems = GetBotItems(loginToken);
				LoggedUser.Current.SaveUser();
			}
			// On an error the current user stays and goes back online for the next game.
			NetworkManager.Current.ReconnectToPhoton();
			GuiGameController.HideProcessingDialog();
		});
	}

	private List<string> GetBotItems(string loginToken) {
		if (!botItems.ContainsKey(loginToken)) {
			var allItems = ItemDescriptorManager.GetItemDescriptors();
			// The upper bound of Next is exclusive, so each bot gets one to three random item ids,
			// which may repeat.
			int itemNumber = randomize.Next(1, 4);
			var randomItems = new string[itemNumber];

			for (int i = 0; i < itemNumber; i++) {
				randomItems[i] = allItems[randomize.Next(0, allItems.Length)].ItemId;
			}

			botItems.Add(loginToken, randomItems);
		}

		// Union keeps the default items first and drops duplicates. For example, defaults A and B
		// with extras B and C give A, B, C.
		return ItemDescriptorManager.DEFAULTITEMS.Values.ToList().Union(botItems[loginToken]).ToList();
	}

	private void Current_GameStarted(object sender, EventArgs e) {
		if (IsReplaying) {
			findRestartTimer = 0;
		}

		if (IsRecording) {
			// Records against the first of the other players.
			gameRecorder.StartRecording(GameManager.MyPlayer, GameManager.OtherPlayers[0]);
		}
	}
	
	#endregion EVENTS

	#region METHODS

	/// <summary>
	/// Each of the three mode setters leaves at most one of the two flags true.
	/// </summary>
	public void RecordMode() {
		recording = true;
		replaying = false;
	}

	public void AutoplayMode() {
		replaying = true;
		recording = false;
	}

	public void ManualMode() {
		recording = false;
		replaying = false;
	}

	public void SaveLastRecord() {
		// Appends the last recorded game and rewrites the whole data file. Calling it twice
		// without a new recording stores the same record twice.
		data.AddGameRecord(gameRecorder.CurrentGameRecord);
		FileStorage.SaveObjectToFile(AUTOPLAYMANAGERDATAFILE, data);
	}

	public void RandomizeGameRecord() {
		var validRecords = data.GetActiveGameRecords().ToList();
		if (validRecords.Count > 0) {
			// With no matching record, the previous selection is kept.
			selectedGameRecord = validRecords[randomize.Next(0, validRecords.Count)];
		}
	}

	public GameRecord GetSelectedGameRecord() {
		return selectedGameRecord;
	}

	#endregion METHODS
}

/// <summary>
/// GameRecords holds each record as an XML string, the form written to file, while records holds
/// the parsed objects used at run time.
/// </summary>
[System.Serializable]
public class AutoplayManagerData {
	private List<GameRecord> records;

	public AutoplayManagerData() {
		GameRecords = new List<string>();
		records = new List<GameRecord>(1000);
	}

	public List<string> GameRecords { get; set; }

	/// <summary>
	/// Parses every stored string and appends the result, so calling it twice duplicates the
	/// records.
	/// </summary>
	public void LoadRecords() {		
		foreach (var recordString in GameRecords) {
			records.Add(new GameRecord(XElement.Parse(recordString)));
		}
	}

	public IEnumerable<GameRecord> GetActiveGameRecords() {
		// A record is active only if its version compares as no update against the running client
		// and it was recorded on the current map seed. The query is lazy and runs again on each
		// enumeration.
		return records.Where(record => record.RecordingVersion.CompareWithNewVersion(Settings.Instance.ClientVersion) == UpdateInfo.None && record.MapSeed == MapGenerator.Instance.generatorSeed);
	}

	public void AddGameRecord(GameRecord gameRecord) {
		// Keeps both lists in step: the string form for saving and the object for immediate use.
		GameRecords.Add(gameRecord.ExportRecord().ToString());
		records.Add(gameRecord);
	}
}

/// <summary>
/// One recorded game: header values plus two time-ordered event lists, one for the player's own
/// distance and one for the opponent's, each read through its own cursor.
/// </summary>
public class GameRecord {
	private List<RecordEvent> userDistanceEvents;
	private List<RecordEvent> enemyDistanceEvents;

	/// <summary>
	/// Cursors for the Next methods. They start at 0, and Reset sets them to -1 so the first Next
	/// call returns element 0.
	/// </summary>
	private int userDistanceEventsIndex;
	private int enemyDistanceEventsIndex;

	public GameRecord() {
		userDistanceEvents = new List<RecordEvent>(1000);
		enemyDistanceEvents = new List<RecordEvent>(1000);
	}

	/// <summary>
	/// Reads the XML that ExportRecord writes. A missing attribute or element throws
	/// NullReferenceException, and malformed numbers throw FormatException.
	/// </summary>
	public GameRecord(XElement recordData) {
		RecordingVersion = new Version(recordData.Attribute("version").Value);
		MapSeed = int.Parse(recordData.Attribute("map-seed").Value);

		Ability1 = (BaseAbility.AbilityTypes)int.Parse(recordData.Attribute("ability1").Value);

		Ability2 = (BaseAbility.AbilityTypes)int.Parse(recordData.Attribute("ability2").Value);

		userDistanceEvents = recordData.Element("player").Element("user-distance-events").Elements("event").Select(e => ParseRecordEvent(e)).ToList();

		enemyDistanceEvents = recordData.Element("player").Element("enemy-distance-events").Elements("event").Select(e => ParseRecordEvent(e)).ToList();
	}

	public enum RecordAction {
		None,
		Jump,
		Ability1,
		Ability2,
	}

	public struct RecordEvent {
		public float Time {
			get;
			set;
		}

		public float Distance {
			get;
			set;
		}

		public RecordAction Action {
			get;
			set;
		}

		public float JumpLength {
			get;
			set;
		}

		public bool WallJump {
			get;
			set;
		}
	}

	public Version RecordingVersion { get; set; }
	public int MapSeed { get; set; }
	public BaseAbility.AbilityTypes Ability1 { get; set; }
	public BaseAbility.AbilityTypes Ability2 { get; set; }

	public bool HasNextUserDistanceEvent {
		get {
			// True while the cursor is before the last element. For example, with three events the
			// cursor can advance from -1 to 2, after which this is false.
			return userDistanceEvents.Count > 0 && userDistanceEventsIndex < userDistanceEvents.Count - 1;
		}
	}

	public bool HasNextEnemyDistanceEvent {
		get {
			return enemyDistanceEvents.Count > 0 && enemyDistanceEventsIndex < enemyDistanceEvents.Count - 1;
		}
	}

	#region METHODS

	private RecordEvent ParseRecordEvent(XElement data) {
		var recordEvent = new RecordEvent();
		// Parsed with the invariant culture, matching the culture-independent text that XAttribute
		// writes for floats, so files round-trip under any locale.
		recordEvent.Time = float.Parse(data.Attribute("time").Value, CultureInfo.InvariantCulture);
		recordEvent.Distance = float.Parse(data.Attribute("distance").Value, CultureInfo.InvariantCulture);
		recordEvent.Action = (RecordAction)int.Parse(data.Attribute("action").Value);

		// Only jumps carry extra attributes. Ability and None events keep default values for them.
		switch (recordEvent.Action) {
			case RecordAction.None:
				break;
			case RecordAction.Jump:
				recordEvent.JumpLength = float.Parse(data.Attribute("jump-length").Value, CultureInfo.InvariantCulture);
				recordEvent.WallJump = bool.Parse(data.Attribute("wall-jump").Value);
				break;
			case RecordAction.Ability1:
				break;
			case RecordAction.Ability2:
				break;
		}

		return recordEvent;
	}

	public void AddUserDistanceEvent(RecordEvent recordEvent) {
		userDistanceEvents.Add(recordEvent);
	}

	public void AddEnemyDistanceEvent(RecordEvent recordEvent) {
		enemyDistanceEvents.Add(recordEvent);
	}

	public XElement ExportRecord() {
		// Abilities and actions are written as ints, matching the casts on load.
		var recordElement = new XElement("record", new XAttribute("version", RecordingVersion.ToString()), new XAttribute("map-seed", MapSeed), new XAttribute("ability1", (int)Ability1), new XAttribute("ability2", (int)Ability2));
		var playerElement = new XElement("player", new XElement("user-distance-events", userDistanceEvents.Select(e => ExportEvent(e))), new XElement("enemy-distance-events", enemyDistanceEvents.Select(e => ExportEvent(e))));
		recordElement.Add(playerElement);
		return recordElement;
	}

	private XElement ExportEvent(RecordEvent recordEvent) {
		var eventElement = new XElement("event", new XAttribute("time", recordEvent.Time), new XAttribute("distance", recordEvent.Distance), new XAttribute("action", (int)recordEvent.Action));

		switch (recordEvent.Action) {
			case RecordAction.None:
				break;
			case RecordAction.Jump:
				eventElement.Add(new XAttribute("jump-length", recordEvent.JumpLength));
				eventElement.Add(new XAttribute("wall-jump", recordEvent.WallJump));
				break;
			case RecordAction.Ability1:
				break;
			case RecordAction.Ability2:
				break;
		}

		return eventElement;
	}

	/// <summary>
	/// Must run before a replay. Without it the cursors start at 0, and the first Next call skips
	/// element 0.
	/// </summary>
	public void Reset() {
		userDistanceEventsIndex = -1;
		enemyDistanceEventsIndex = -1;
	}

	/// <summary>
	/// Advances only while another event exists, and at the end keeps returning the last one. For
	/// example, three events after Reset give 0, 1, 2, 2, 2. An empty list throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public RecordEvent NextUserDistanceRecordEvent() {
		if (HasNextUserDistanceEvent) {
			userDistanceEventsIndex++;
		}
		return userDistanceEvents[userDistanceEventsIndex];
	}

	public RecordEvent NextEnemyDistanceRecordEvent() {
		if (HasNextEnemyDistanceEvent) {
			enemyDistanceEventsIndex++;
		}
		return enemyDistanceEvents[enemyDistanceEventsIndex];
	}

	#endregion METHODS
}

/// <summary>
/// Collects a GameRecord from a player's events between StartRecording and StopRecording.
/// </summary>
public class GameRecorder {
	private Player myPlayer;
	private Player otherPlayer;

	private GameRecord currentGameRecord;

	public GameRecord CurrentGameRecord {
		get {
			return currentGameRecord;
		}
	}

	#region METHODS

	/// <summary>
	/// Header values come from the running game. StopRecording removes these listeners through the
	/// stored myPlayer, so it needs this call first.
	/// </summary>
	public void StartRecording(Player myPlayer, Player otherPlayer) {
		currentGameRecord = new GameRecord();
		currentGameRecord.RecordingVersion = Settings.Instance.ClientVersion;
		currentGameRecord.MapSeed = MapGenerator.Instance.generatorSeed;
		currentGameRecord.Ability1 = myPlayer.Abilities.selectedAbility1;
		currentGameRecord.Ability2 = myPlayer.Abilities.selectedAbility2;

		this.myPlayer = myPlayer;
		this.otherPlayer = otherPlayer;
		this.myPlayer.onAbilityUsed.AddListener(UsedAbility);
		this.myPlayer.onJump.AddListener(Jumped);
	}

	public void StopRecording() {
		myPlayer.onAbilityUsed.RemoveListener(UsedAbility);
		myPlayer.onJump.RemoveListener(Jumped);
	}

	#endregion METHODS

	#region EVENTS

	public void UsedAbility(UsedAbilityEventArgs args) {
		// AbilityIndex 1 maps to Ability1, and any other index to Ability2.
		GameRecord.RecordAction recordAction = args.AbilityIndex == 1 ? GameRecord.RecordAction.Ability1 : GameRecord.RecordAction.Ability2;
		// Offence1 and Offence3 are logged in the enemy list with the opponent's x position. The
		// other listed types log the player's reported distance, and unlisted types are not
		// recorded.
		switch (args.AbilityType) {
			case BaseAbility.AbilityTypes.Offence2:
			case BaseAbility.AbilityTypes.Defence1:
			case BaseAbility.AbilityTypes.Defence2:
			case BaseAbility.AbilityTypes.Defence3:
			case BaseAbility.AbilityTypes.Speed1:
			case BaseAbility.AbilityTypes.Speed2:
			case BaseAbility.AbilityTypes.Speed3:
				currentGameRecord.AddUserDistanceEvent(new GameRecord.RecordEvent { Action = recordAction, Distance = args.Distance, Time = GameManager.Current.gameTime });
				break;
			case BaseAbility.AbilityTypes.Offence1:
			case BaseAbility.AbilityTypes.Offence3:
				currentGameRecord.AddEnemyDistanceEvent(new GameRecord.RecordEvent { Action = recordAction, Distance = otherPlayer.transform.position.x, Time = GameManager.Current.gameTime });
				break;
		}
	}

	public void Jumped(PlayerJumpEventArgs args) {
		currentGameRecord.AddUserDistanceEvent(new GameRecord.RecordEvent { Action = GameRecord.RecordAction.Jump, Distance = args.Distance, JumpLength = args.JumpLength, WallJump = args.WallJump, Time = GameManager.Current.gameTime});
	}
	#endregion EVENTS
}
