/*
 * Runs a networked two-player match over Photon PUN, from matchmaking through loading, the start
 * countdown, play, the result and a rematch. Static accessors read a single current instance that
 * Awake sets, and player lookups are cached in static fields that StartLoad clears for every new
 * match. The gameState field drives progress. FindGame or the private-room calls move to
 * FindingGame, StartLoad spawns the local player and sets Loading, and Update polls player and
 * room properties until the master broadcasts OnLoadedGame. The master's countdown coroutine then
 * ends in OnStartGame, and FinishGame goes through the master to OnFinishGame on every client.
 * Player and room custom properties carry readiness, load state, slot lists, win counters and the
 * run id between clients.
 */
using UnityEngine;
using System.Collections;

using ExitGames.Client.Photon;

using System.Collections.Generic;
using System.Linq;
using System;
using System.Xml.Linq;

using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Every RPC below is sent through ManagerPhotonView, so a PhotonView has to sit on the same
/// GameObject.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class GameManager : Photon.PunBehaviour
{
    #region class defines
    public enum GameType
    {
        Ranked,
        Solo,
        Private,
    }

    public enum GameMode
    {
        Normal,
        Tournament
    }

    /// <summary>
    /// Travels through RPCs as an int and is cast back in OnFinishGame. Outrun stops both players
    /// there, while OpponentsDeath and OpponentDisconnected stop only the winner.
    /// </summary>
    public enum WinReason
    {
        Outrun,
        OpponentsDeath,
        OpponentDisconnected,
    }

    /// <summary>
    /// Fixed phrase table. SendChatPhrase sends only an index, so every client must hold the same
    /// phrases in the same order.
    /// </summary>
    public class ChatPhrases
    {
        static string[] phrases = new string[]
        {
            "Well played!",
            "Really?!",
            "WOW!",
            "You missed.",
            "Heh, easy.",
            "Good luck!"
        };

        /// <summary>
        /// There is no range check: an index outside 0 to 5 throws IndexOutOfRangeException on
        /// every client that receives it.
        /// </summary>
        public static string GetPhrase(int index)
        {
            return phrases[index];
        }
    }

    /// <summary>
    /// State of this client alone. Update, the Photon callbacks and the RPC handlers branch on it;
    /// for example, StartLoad only proceeds from FindingGame, RematchRequest, PickBan or
    /// Reconnecting.
    /// </summary>
    public enum PlayerGameState
    {
        NotInGame,
        FindingGame,
        Reconnect,
	    Reconnecting,
        GameInProggress,
        Loading,
        Loaded,
        LoadFailed,
        Finished,
        RematchRequest,
        Waiting,
        PickBan
    }

    /// <summary>
    /// Input to CreatePrivateGame. The defaults give a room with 2 player slots and 2 observer
    /// places, visible to all, in Normal mode.
    /// </summary>
    public class GameSettings
    {
        PrivateGameVisibility visibility;
        /// <summary>
        /// Read only when Visibility is Custom. CreatePrivateGame then joins these ids with '|'
        /// into the FRIEND_IDS room property.
        /// </summary>
        string[] firendsIds;

        public GameSettings()
        {
            visibility = PrivateGameVisibility.All;
            MaxNumberOfPlayers = 2;
            MaxNumberOfObservers = 2;
            Mode = GameMode.Normal;
        }
      
        public PrivateGameVisibility Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        public string[] FriendsIds
        {
            get { return firendsIds; }
            set { firendsIds = value; }
        }

        public int MaxNumberOfObservers
        {
            get;
            set;
        }

        public int MaxNumberOfPlayers
        {
            get;
            set;
        }

        public GameMode Mode
        {
            get;
            set;
        }
    }

    public enum PrivateGameVisibility
    {
        All,
        FriendsOnly,
        Custom
    }

    /// <summary>
    /// Short keys for private-room custom properties. CreatePrivateGame lists the first five for
    /// the lobby, while PLAYERS, GAMEMODE and WIN_COUNTERS stay visible only inside the room.
    /// </summary>
    public class PrivateRoomLobbyProperties
    {
        public const string CREATED_BY = "c";
        public const string VISIBILITY = "v";
        public const string FRIEND_IDS = "f";
        public const string NAME = "n";
        public const string RANK = "r";
        /// <summary>
        /// The value is a string[] with one player id per slot and String.Empty for an open slot;
        /// only the master rewrites it after creation.
        /// </summary>
        public const string PLAYERS = "p";
        public const string GAMEMODE = "m";
        /// <summary>
        /// The value is a colon-separated string of per-slot win counts, for example "2:1" for slot
        /// 0 with two wins and slot 1 with one.
        /// </summary>
        public const string WIN_COUNTERS = "wc";
    }

    #endregion
    #region public events

    public event EventHandler GameStarted;
    public event EventHandler GameReconnected;
    public event EventHandler GameAbandoned;
    public event EventHandler GameFinished;
    public event EventHandler SelectedPlayerChanged;

    #endregion



    #region private data

    /// <summary>
    /// Last id handed out by RegisterTrigger. It is reset to 0 at single-player start, StartLoad
    /// and OnLoadedGame, so clients that register triggers in the same order give them the same
    /// ids.
    /// </summary>
    int nextTriggerId;
    Dictionary<int, ManagedTrigger> registeredTriggers;
    /// <summary>
    /// Holds ids that fired here, plus ids another client reported through OnExecuteTrigger, which
    /// may not be registered here yet.
    /// </summary>
    HashSet<int> trigeredTriggers;

    /// <summary>
    /// Seconds left, as last broadcast by the master through OnStartGameCountdown.
    /// </summary>
    int currentStartCountdown;

    /// <summary>
    /// Set by ReconnectToGame. It lets the Loading branch of Update accept a room without a gameid
    /// and go straight to GameInProggress.
    /// </summary>
    bool isReconnecting;
    /// <summary>
    /// Keeps StartGameDelayed and the pick-ban check in Update from starting twice. FindGame,
    /// CreatePrivateGame and OnFinishGame clear it.
    /// </summary>
    bool isStarting;

    /// <summary>
    /// Pooled objects that FinalizeGameRutine recycles after a match; the list is then emptied.
    /// </summary>
    List<PooledObject> recycleOnFinish = new List<PooledObject>();

    /// <summary>
    /// Set by FinalizeGameRutine after the end delay and cleared by StartLoad. StartPickBan reads
    /// it to decide who picks first in the next round.
    /// </summary>
    string winnerId = null;

    #endregion

    #region Tutorial data

    Player tutorialPlayer;

    #endregion

    #region public properties


    public string WinnerId
    {
        get { return winnerId; }
    }

    public static bool IsTutorial { get; set; }

    /// <summary>
    /// Used only offline: AllPlayers and Update expect one local player plus this many AI players.
    /// </summary>
    public int AIPlayers = 3;

    public float winDistance = 10f;
    public bool isRated = false;
    /// <summary>
    /// Seconds the master counts down in StartGameCountdownRutine before it broadcasts OnStartGame.
    /// </summary>
    public int startCountdown = 10;

    /// <summary>
    /// When set, OnJoinedRoom in offline mode does not call StartGame.
    /// </summary>
    public bool preventGameStart = false;

    /// <summary>
    /// StartLoad spawns the local player here over the network.
    /// </summary>
    public Vector3 spawnPosition = new Vector3(0f, 100f, 0f);

    /// <summary>
    /// GetPlayerColor reads only indexes 0 and 1, so at least two colours are needed.
    /// </summary>
    public Color[] playerColors;

    private PhotonView _photonView;

    /// <summary>
    /// Fetched on first use and then cached. Every RPC in this class goes through it.
    /// </summary>
    public PhotonView ManagerPhotonView
    {
        get
        {
            if (_photonView == null)
            {
                _photonView = PhotonView.Get(this);
            }
            return _photonView;
        }
    }

    /// <summary>
    /// Run id from AzureServiceManager.CreateRun in online games, "localGame" offline, and null
    /// after leaving an offline game. UpdateResults sends it with the result.
    /// </summary>
    public static string GameId { get; private set; }

    public GameObject playersContainer;

    public PlayerGameState gameState = PlayerGameState.NotInGame;

    /// <summary>
    /// Static view of the current instance's field, so it needs Awake to have set Current first.
    /// </summary>
    public static PlayerGameState GameState
    {
        get 
        {
             return Current.gameState;
        }
        private set
        {
            Current.gameState = value;
        }
    }


    private static GameManager _current;

    /// <summary>
    /// The last GameManager whose Awake ran. Static members use it without null checks.
    /// </summary>
    public static GameManager Current
    {
        get { return _current; }
    }

    /// <summary>
    /// Only the offline clock in Update checks it.
    /// </summary>
    public static bool GamePaused { get; set; }

    #endregion

    #region private vars used for backing properties

    /// <summary>
    /// Match clock in seconds, reset by StartLoad. It is copied into LastMatchInfo.RunTime and sent
    /// with the result upload.
    /// </summary>
    public float gameTime;
    public static string myPlayerId;
    private static Player myPlayer;
    private static Player[] otherPlayers;
    /// <summary>
    /// Id-to-player cache. GetPlayer rebuilds it on any miss, and it is set to null whenever the
    /// set of players changes.
    /// </summary>
    public static Dictionary<string, Player> playersById;
    private static Player[] allPlayers;
    private static Player selectedPlayer;

    /// <summary>
    /// Raw WIN_COUNTERS string and its parsed form. The getter parses again only when the room
    /// string differs from this cached copy.
    /// </summary>
    private static string winCountersString;
    private static int[] winCounters;

    #endregion

    #region Properties

    public static Player MyPlayer
    {
        get { return myPlayer; }
    }

    public Player TutotrialPlayer
    {
        get { return tutorialPlayer; }
    }

    /// <summary>
    /// Reads the "id" property that SetUserData publishes; it is null until that has happened.
    /// </summary>
    public static string MyPhotonId
    {
        get { return PhotonNetwork.player.customProperties["id"] as string; }
    }

    /// <summary>
    /// In private games this is the PLAYERS room property. In ranked games it holds the ids of the
    /// two Player objects, once both exist. In every other case it is a fresh array of two null
    /// entries, so callers must expect null or empty slots.
    /// </summary>
    public static string[] PlayerSlots
    {
        get 
        {
            if (CurrentGameType == GameType.Private)
            {
                if ((PhotonNetwork.inRoom))
                {
                  
                    if (PhotonNetwork.room.customProperties["p"] != null)
                    {
                        return (string[])PhotonNetwork.room.customProperties["p"];
                    }
                }
            }
            else if (CurrentGameType == GameType.Ranked)
            {
                if (PhotonNetwork.inRoom && allPlayers != null && allPlayers.Length == 2)
                {
                    return new string[]{allPlayers[0].PlayerId,allPlayers[1].PlayerId};
                }
            }

            return new string[2];
        }
    }

    /// <summary>
    /// Built once from AllPlayers by leaving out the local player, then cached until StartLoad
    /// clears it. The array has AllPlayers.Length - 1 entries, which assumes the local player
    /// appears exactly once.
    /// </summary>
    public static Player[] OtherPlayers
    {
        get
        {
            if (otherPlayers == null)
            {
                var allp = AllPlayers;
                otherPlayers = new Player[allp.Length - 1];

                int index = 0;
                for (int i = 0; i < allp.Length; i++)
                {
                    if (allp[i].PlayerId != MyPlayer.PlayerId)
                    {
                        otherPlayers[index] = allp[i];
                        index++;
                    }
                }
            }

            return otherPlayers; 
        }
    }

    /// <summary>
    /// On a miss, the whole cache is rebuilt from AllPlayers, so a player spawned after the last
    /// build is still found; an id that is still absent returns null. A null id makes ContainsKey
    /// throw, and two Player objects with the same id make Add throw.
    /// </summary>
    public static Player GetPlayer(string id)
    {
        if (playersById == null || !playersById.ContainsKey(id))
        {
            playersById = new Dictionary<string, Player>();
            var allp = AllPlayers;
            for (int i = 0; i < allp.Length; i++)
            {
                playersById.Add(allp[i].PlayerId, allp[i]);
            }
        }

        if (!playersById.ContainsKey(id))
        {
            return null;
        }

        return playersById[id];
    }

    /// <summary>
    /// Linear search of the room's Photon players by the "id" property each one published; returns
    /// null when none matches.
    /// </summary>
    public static PhotonPlayer GetPhotonPlayer(string id)
    {
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if ((string)PhotonNetwork.playerList[i].customProperties["id"] == id)
            {
                return PhotonNetwork.playerList[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first player whose id differs from the given one, which is the opponent in a
    /// two-player match.
    /// </summary>
    public static Player OtherPlayer(string id)
    {
        var allp = AllPlayers;

        for (int i = 0; i < allp.Length; i++)
        {
            if (allp[i].PlayerId != id)
            {
                return allp[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Attaches a controller only if the player has none. Live play gets a UserPlayerController;
    /// while replaying with a selected record, a RecordPlayerController gets that record loaded.
    /// </summary>
    public static void SetMyPlayer(Player myplayer)
    {
        myPlayer = myplayer;
       
        var myPlayerController = myPlayer.PlayerController;
        
        if (myPlayerController == null)
        {
            if (!AutoplayManager.Instance.IsReplaying || AutoplayManager.Instance.GetSelectedGameRecord() == null)
            {
                myPlayer.PlayerController = myPlayer.gameObject.AddComponent<UserPlayerController>();
                myPlayer.PlayerController.Initialize(myPlayer);
            }
            else
            {
                myPlayer.PlayerController = myPlayer.gameObject.AddComponent<RecordPlayerController>();
                myPlayer.PlayerController.Initialize(myPlayer);

                RecordPlayerController recordController = (RecordPlayerController)myPlayer.PlayerController;
                recordController.LoadRecord(AutoplayManager.Instance.GetSelectedGameRecord());
            }
        }
    }

    /// <summary>
    /// Rescans the container, inactive children included, when the cache is null, when its size
    /// differs from the slot count, or offline when it is not 1 + AIPlayers. Example: in a ranked
    /// game where only the local player has spawned, the length is 1 against 2 slots, so every read
    /// rescans until the remote player appears.
    /// </summary>
    public static Player[] AllPlayers
    {
        get
        {
            if (allPlayers == null || allPlayers.Length != PlayerSlots.Length || (PhotonNetwork.offlineMode && allPlayers.Length != 1 + Current.AIPlayers))
            {
                allPlayers = Current.playersContainer.GetComponentsInChildren<Player>(true);
                Debug.Log("Finding players: " + allPlayers.Length);
            }
            return allPlayers;
        }
    }

    /// <summary>
    /// Raises SelectedPlayerChanged only when the value really changes. The setter uses _current,
    /// so a GameManager must exist.
    /// </summary>
    public static Player SelectedPlayer
    {
        get { return selectedPlayer; }
        set 
        {
            if (value != selectedPlayer)
            {
                selectedPlayer = value;
                if (_current.SelectedPlayerChanged != null)
                {
                    _current.SelectedPlayerChanged(_current, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Returns an empty array when no Photon player has the id. If the player has no string[] under
    /// "items", the as cast gives null instead.
    /// </summary>
    public static string[] GetPlayerItems(string playerId)
    {
        var photonPlayer =  GetPhotonPlayer(playerId);

        if (photonPlayer != null)
        {
            return photonPlayer.customProperties["items"] as string[];
        }

        return new string[0];
    }

    /// <summary>
    /// Private games colour by slot: the slot 0 id gets colour 0 and any other id gets colour 1, so
    /// observers see the same colours as players. Other games give the local player colour 0 and
    /// everyone else colour 1.
    /// </summary>
    public static Color GetPlayerColor(string playerId)
    {
        if (CurrentGameType == GameType.Private)
        {
            return playerId == PlayerSlots[0] ? Current.playerColors[0] : Current.playerColors[1];
        }

        return playerId == MyPhotonId ? Current.playerColors[0] : Current.playerColors[1];

    }

    /// <summary>
    /// OnLoadedGame fills this and OnFinishGame completes it. The first player's fields hold the
    /// local player, or slot 0 when this client is an observer.
    /// </summary>
    public MatchInfo LastMatchInfo { get; set; }

    public static int CurrentCountdown
    {
        get
        {
            return Current.currentStartCountdown;
        }
    }

    public static int CurrentGameCost { get; set; }
    public static GameType CurrentGameType { get; set; }

    /// <summary>
    /// Latch that keeps OnPhotonPlayerPropertiesChanged from starting a session more than once per
    /// lobby. FindGame and CreatePrivateGame reset it.
    /// </summary>
    public static bool AllPlayersReady { get; private set; }

    /// <summary>
    /// True only when slots 0 and 1 are both filled and no slot holds the local id. While a slot is
    /// open, nobody counts as an observer.
    /// </summary>
    public static bool IsObserver
    {
        get
        {
            return !String.IsNullOrEmpty(PlayerSlots[0]) && !String.IsNullOrEmpty(PlayerSlots[1]) && !PlayerSlots.Contains(MyPhotonId);
        }
    }

    /// <summary>
    /// Reads the GAMEMODE room property, which CreatePrivateGame stores as a byte, and falls back
    /// to Normal. A room must be joined.
    /// </summary>
    public static GameMode PrivateGameMode
    {
        get
        {
            byte mode = PhotonNetwork.room.customProperties.ContainsKey(PrivateRoomLobbyProperties.GAMEMODE) ? (byte)PhotonNetwork.room.customProperties[PrivateRoomLobbyProperties.GAMEMODE] : (byte)GameMode.Normal;
            return (GameMode)mode;
        }
    }

    /// <summary>
    /// Example: "2:1" parses to {2, 1}. The array is reused when the count matches, and the getter
    /// returns the cached array itself, so changes made by callers also change the cache.
    /// </summary>
    public static int[] WinCounters
    {
        get
        {
            if (!PhotonNetwork.room.customProperties.ContainsKey(PrivateRoomLobbyProperties.WIN_COUNTERS))
            {
                return new int[0];
            }

            string countersString = (string)PhotonNetwork.room.customProperties[PrivateRoomLobbyProperties.WIN_COUNTERS];

            if (winCounters == null || winCountersString != countersString)
            {
                var counters = countersString.Split(':');
                if (winCounters == null || winCounters.Length != counters.Length)
                {
                    winCounters = new int[counters.Length];
                }

                for (int i = 0; i < counters.Length; i++)
                {
                    winCounters[i] = int.Parse(counters[i]);
                }
            }
            winCountersString = countersString;

            return winCounters;
        }
        // Joins the values with ':' (so {3, 0} becomes "3:0"), updates both caches, and publishes
        // the string as a room property so other clients parse it again.
        set
        {
            string counters;

            if (value.Length > 0)
            {
                counters = value[0].ToString();
                for (int i = 1; i < value.Length;i++)
                {
                    counters += ":" + value[i].ToString();
                }
            }
            else
            {
                counters = String.Empty;
            }

            winCounters = value;
            winCountersString = counters;

            Hashtable props = new Hashtable();
            props.Add(PrivateRoomLobbyProperties.WIN_COUNTERS, (counters));
            PhotonNetwork.room.SetCustomProperties(props);

        }
    }

    /// <summary>
    /// Finds the slot index that holds the player and returns the counter at that index. It returns
    /// 0 when the property is missing, when the player has no slot, or when there are fewer
    /// counters than slots.
    /// </summary>
    public static int GetPlayerWinCount(string playerId)
    {
        if (PhotonNetwork.room.customProperties.ContainsKey(PrivateRoomLobbyProperties.WIN_COUNTERS))
        {
            for (int i = 0; i < PlayerSlots.Length; i++)
            {
                if (PlayerSlots[i] == playerId)
                {
                    if (WinCounters.Length > i)
                    {
                        return WinCounters[i];
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        return 0;
    }

    #endregion

    #region Monovehaviours
        
    /// <summary>
    /// Registers this instance as Current; it has to come first, because the GameState setter below
    /// goes through Current.
    /// </summary>
    void Awake()
    {
        _current = this;
        GameState = PlayerGameState.NotInGame;
    }

    // Use this for initialization
    void Start()
    {
        // Every Player is parented under this container, so AllPlayers can find them with
        // GetComponentsInChildren.
        playersContainer = new GameObject("players container");
        Application.targetFrameRate = 60;

        trigeredTriggers = new HashSet<int>();
        registeredTriggers = new Dictionary<int, ManagedTrigger>();

        recycleOnFinish = new List<PooledObject>();
    }

    /// <summary>
    /// Set by SyncGameData on a client that joined late. Update clears it once every Player found
    /// is loaded and there is one per Photon player.
    /// </summary>
    private bool isDataForSync;
    private ExitGames.Client.Photon.Hashtable dataToSync;

    // Update is called once per frame
    void Update()
    {
        // Offline games advance the clock here unless paused. Online games advance it only in
        // GameInProggress, below.
        if (PhotonNetwork.offlineMode && !GamePaused)
        {
            gameTime += Time.deltaTime;
        }

        // Pending sync data stays marked until every Player object reports loaded and their count
        // matches the room's Photon players.
        if (isDataForSync)
        {
            bool allLoaded = true;
            var allP = AllPlayers;

            for (int i = 0; i < allP.Length; i++)
            {
                allLoaded &= allP[i].IsLoaded;
            }

            if (allLoaded && allP.Length == PhotonNetwork.playerList.Length)
            {
                isDataForSync = false;
            }
        }

        if (GameState == PlayerGameState.GameInProggress)
        {
            gameTime += Time.deltaTime;
        }

        // Only the master starts the game after pick-ban. isStarting keeps the 2-second delayed
        // start from being queued again every frame.
        if (GameState == PlayerGameState.PickBan && PhotonNetwork.isMasterClient)
        {
            if (PickBanManager.IsFinished() && !isStarting)
            {
                StartCoroutine(StartGameDelayed(2f));
            }
        }

        // Polled every frame while loading. The master waits for every client's "loaded" flag and
        // a non-empty "gameid". Each client marks itself loaded once its own view of the Player
        // objects is complete.
        if (GameState == PlayerGameState.Loading)
        {
            if (PhotonNetwork.isMasterClient)
            {
                bool allLoaded = true;
                var photonPlayers = PhotonNetwork.playerList;
                for (int i = 0; i < photonPlayers.Length; i++)
                {
                    Debug.Log("player id" + i + " " + (bool)photonPlayers[i].customProperties["loaded"]);
                    // The cast expects every Photon player to carry the "loaded" flag that
                    // SetUserData publishes.
                    allLoaded &= (bool)photonPlayers[i].customProperties["loaded"];
                }
                
                if (allLoaded && PhotonNetwork.room.customProperties.ContainsKey("gameid") && !string.IsNullOrEmpty(PhotonNetwork.room.customProperties["gameid"] as string))
                {
                    // Set on the master first, so the next frame does not broadcast again before
                    // the RPC arrives.
                    GameState = PlayerGameState.Loaded;
                    ManagerPhotonView.RPC("OnLoadedGame", PhotonTargets.All);

                }
            }

            // This part stops once this client has published loaded = true through
            // SetUserData(true).
            if (!(bool)PhotonNetwork.player.customProperties["loaded"])
            {
                bool allLoaded = true;
                var allP = AllPlayers;

                for (int i = 0; i < allP.Length; i++)
                {
                    Debug.Log("Checking player "+i+" "+allP[i].IsLoaded);
                    allLoaded &= allP[i].IsLoaded;
                }

                // Expected counts: offline, 1 + AIPlayers (4 with the default of 3); online, one
                // per slot.
                if (PhotonNetwork.offlineMode)
                {
                    allLoaded &= allP.Length == 1 + AIPlayers;
                }
                else
                {
                    allLoaded &= allP.Length == PlayerSlots.Length;
                }

                // A reconnecting player keeps its GameId: the master cleared "gameid" when the game loaded.
                if (allLoaded && (isReconnecting || PhotonNetwork.room.customProperties.ContainsKey("gameid") && !string.IsNullOrEmpty(PhotonNetwork.room.customProperties["gameid"] as string)))
                {
                    if (!isReconnecting)
                        GameId = PhotonNetwork.room.customProperties["gameid"] as string;
                    
                    Debug.Log("All players are loaded");
                    // Publishing loaded and isready as true is what the master's check above is
                    // waiting for.
                    SetUserData(true);

                    // A reconnecting client skips the countdown and goes straight back into play.
                    if (isReconnecting)
                    {
                        isReconnecting = false;
                        GameState = PlayerGameState.GameInProggress;
                    }
                }
            }
        }

        PlayeSelection();
    }


    /// <summary>
    /// Switches Photon to offline mode, where JoinRandomRoom joins a local room and OnJoinedRoom
    /// starts the game. It then resets trigger numbering and the id cache so the new run starts
    /// clean.
    /// </summary>
    public void StartSinglePlayerGame()
    {
        PhotonNetwork.Disconnect();
        PhotonNetwork.offlineMode = true;
        FindGame();
        
        // Only the first call spawns the local player from the Player resource; later calls reuse
        // it.
        if (MyPlayer == null)
        {
            SetMyPlayer(GameObject.Instantiate(Resources.Load<GameObject>("Player")).GetComponent<Player>());
            MyPlayer.isMyPlayer = true;
            MyPlayer.transform.parent = _current.playersContainer.transform;
        }

        trigeredTriggers.Clear();
        registeredTriggers.Clear();
        nextTriggerId = 0;
        playersById = null;


        GuiGameController.RestartGame(false);
        GuiGameController.Instance.ShowRangeBar(false);
        GuiGameController.Instance.ShowPauseButton(true);
    }

    /// <summary>
    /// Builds an AI opponent for the tutorial under the players container, so AllPlayers finds it.
    /// Both maxMana and mana are set to int.MaxValue.
    /// </summary>
    public void CreateTutorialPlayer()
    {
        var player = GameObject.Instantiate(Resources.Load<GameObject>("Player")).GetComponent<Player>();
        player.isMyPlayer = false;
        player.transform.parent = _current.playersContainer.transform;

        var pc = player.gameObject.AddComponent<AIPlayerController>();

        player.PlayerController = pc;
        player.PlayerController.Initialize(player);
        player.IsAI = true;

       
        player.maxMana = int.MaxValue;
        player.mana = int.MaxValue;

        this.tutorialPlayer = player;
    }

     /// <summary>
     /// On a left click, casts a ray from the main camera against the Players layer only and
     /// selects the Player it hits. A click that hits nothing keeps the current selection.
     /// </summary>
     void PlayeSelection()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, float.MaxValue, LayerMask.GetMask("Players")))
            {
                var player = hit.transform.GetComponent<Player>();
                if (player != null)
                {
                    SelectedPlayer = player;
                }
            }
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }

    #endregion

    #region game Lobby condition

    /// <summary>
    /// Runs on the master. Each step broadcasts the remaining seconds, waits one second and starts
    /// a new coroutine with one less. Example: delay 3 sends 3, 2 and 1 about a second apart, then
    /// OnStartGame; AllViaServer gives every client the same order.
    /// </summary>
    IEnumerator StartGameCountdownRutine(int delay)
    {
        if (delay > 0)
        {
            ManagerPhotonView.RPC("OnStartGameCountdown", PhotonTargets.AllViaServer, delay);
            yield return new WaitForSeconds(1f);
            this.StartCoroutine(StartGameCountdownRutine(delay - 1));
        }
        else
        {
            ManagerPhotonView.RPC("OnStartGame", PhotonTargets.AllViaServer);
        }
    }

    /// <summary>
    /// Publishes loaded and isready as false before joining. Online, it asks for a random 2-player
    /// room in the SQL lobby whose C0 equals this client's map seed, so only clients with the same
    /// seed meet. A miss ends in OnPhotonRandomJoinFailed, which creates such a room.
    /// </summary>
    public static void FindGame()
    {
        Current.isStarting = false;
        AllPlayersReady = false;
        SetUserData(false);
        if (PhotonNetwork.offlineMode)
        {
            PhotonNetwork.JoinRandomRoom();
        }
        else
        {
             PhotonNetwork.JoinRandomRoom((Hashtable)null, 2, MatchmakingMode.FillRoom, new TypedLobby("default",LobbyType.SqlLobby), "C0 = "+MapGenerator.Instance.generatorSeed);

             GameState = PlayerGameState.FindingGame;
        }
    }

    /// <summary>
    /// Builds the room with every slot empty and one zero counter per slot; for example, 2 players
    /// give slots {"", ""} and counters "0:0". Capacity is players plus observers, which is 4 with
    /// the defaults.
    /// </summary>
    public void CreatePrivateGame(GameSettings settings)
    {
        isStarting = false;
        AllPlayersReady = false;
        string[] slots = new string[settings.MaxNumberOfPlayers];
        string counters = "0";
        for (int i = 0; i < slots.Length;i++ )
        {
            slots[i] = String.Empty;
            if (i != 0)
            {
                counters += ":0";
            }
        }
        SetUserData(false);


        RoomOptions options = new RoomOptions()
        {
            isOpen = true,
            isVisible = true,
            maxPlayers = (byte)(settings.MaxNumberOfObservers + settings.MaxNumberOfPlayers)
        };

        Hashtable props = new Hashtable();

        props.Add(PrivateRoomLobbyProperties.CREATED_BY, LoggedUser.Current.UserData.PlayerId);
        props.Add(PrivateRoomLobbyProperties.VISIBILITY, (byte)settings.Visibility);
        props.Add(PrivateRoomLobbyProperties.NAME, LoggedUser.Current.PlayerName);
        props.Add(PrivateRoomLobbyProperties.RANK, LoggedUser.Current.UserData.PlayerRank);
        props.Add(PrivateRoomLobbyProperties.PLAYERS, slots);
        props.Add(PrivateRoomLobbyProperties.GAMEMODE, (byte)settings.Mode);
        props.Add(PrivateRoomLobbyProperties.WIN_COUNTERS, counters);

        // Custom visibility stores the allowed friend ids joined by '|', so ids A and B become
        // "A|B". Any other visibility stores an empty string.
        string friends = string.Empty;
        if (settings.Visibility == PrivateGameVisibility.Custom)
        {
            for (int i = 0; i < settings.FriendsIds.Length; i++)
            {
                if (i == 0)
                {
                    friends = settings.FriendsIds[i]; 
                }
                else
                {
                    friends += "|" + settings.FriendsIds[i];
                }
            }
        }

        props.Add(PrivateRoomLobbyProperties.FRIEND_IDS, friends);
        options.customRoomProperties = props;
        options.customRoomPropertiesForLobby = new string[] { 
            PrivateRoomLobbyProperties.CREATED_BY,
            PrivateRoomLobbyProperties.VISIBILITY,
            PrivateRoomLobbyProperties.FRIEND_IDS,
            PrivateRoomLobbyProperties.NAME,
            PrivateRoomLobbyProperties.RANK
        };

        // CreateRoom only reports whether the request could be sent. The outcome arrives later, in
        // OnJoinedRoom or OnPhotonCreateRoomFailed.
        var created = PhotonNetwork.CreateRoom(null, options, null);

        if (!created)
        {
            GuiGameController.ShowInformationDialog("Error", "Game could not be created.", delegate
            {
                GuiGameController.Instance.ShowCreatePrivateGameDialog(true);
            });
        }
        else
        {
            GameState = PlayerGameState.FindingGame;
            // The dialog's cancel callback reopens the creation dialog and leaves the room.
            GuiGameController.ShowProcessingDialog("Connecting to lobby...",delegate
            {
                GuiGameController.Instance.ShowCreatePrivateGameDialog(true);
                GameManager.LeaveGame();
            });
        }
    }

    /// <summary>
    /// Publishes fresh user data, then joins the room by name. If the join cannot be sent, an error
    /// dialog leads back to the private game dialog.
    /// </summary>
    public void JoinPrivateGame(string gameId)
    {
        SetUserData(false);
        var joined = PhotonNetwork.JoinRoom(gameId);

        if (!joined)
        {
            GuiGameController.ShowInformationDialog("Error", "Could not join to game lobby.", delegate
            {
                GuiGameController.Instance.ShowPrivateGameDialog(true);
            });
        }
        else
        {
            GameState = PlayerGameState.FindingGame;
            // Cancelling while connecting reopens the private game dialog and leaves the room.
            GuiGameController.ShowProcessingDialog("Connecting to lobby...", delegate
            {
                GuiGameController.Instance.ShowPrivateGameDialog(true);
                GameManager.LeaveGame();
            });
        }
    }

    /// <summary>
    /// Every player property change checks readiness again. Each Photon player must have isready
    /// true, with a missing flag counting as not ready, and every slot must be filled. The first
    /// time that holds, this client creates the pick-ban session for the slots and calls StartGame,
    /// whose network steps run only on the master or offline.
    /// </summary>
    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        {
            bool allIsReady = true;
            for (int i = 0; i < PhotonNetwork.playerList.Length;i++ )
            {
                var val = PhotonNetwork.playerList[i].customProperties["isready"];
                allIsReady &= val != null ? (bool)val : false;
            }

            for (int i = 0; i < PlayerSlots.Length; i++)
            {
                allIsReady &= !string.IsNullOrEmpty(PlayerSlots[i]);
            }

            if (allIsReady && !AllPlayersReady )
            {
                AllPlayersReady = true;
                PickBanManager.CreateSession(PlayerSlots);
                StartGame();
            }
        }
    }

    /// <summary>
    /// Publishes the local player's whole profile. loaded and isready share one value, so joining
    /// resets both to false and finishing a load sets both to true.
    /// </summary>
    private static void SetUserData(bool loaded)
    {
        var localPlayer = PhotonNetwork.player;

        Hashtable props = new Hashtable();
        props.Add("loaded", (loaded));
        props.Add("isready", (loaded));
        props.Add("id", LoggedUser.Current.UserData.PlayerId);
        props.Add("name", (LoggedUser.Current.PlayerName));
        props.Add("rank", (GUIRankController.lastCalculatedRank));
        props.Add("ability1", (int)GUILoadoutController.selectedAbility1);
        props.Add("ability2", (int)GUILoadoutController.selectedAbility2);
        props.Add("items", LoggedUser.Current.UserData.EquipedItems.ToArray());

        localPlayer.SetCustomProperties(props);
    }

    /// <summary>
    /// Changes only isready, which triggers the readiness check in OnPhotonPlayerPropertiesChanged
    /// on every client.
    /// </summary>
    public static void SetUserReady(bool isReady)
    {
        var localPlayer = PhotonNetwork.player;

        Hashtable props = new Hashtable();
        props.Add("isready", (isReady));

        localPlayer.SetCustomProperties(props);
    }

    /// <summary>
    /// Checked here first, then checked again on the master, because the master is the only client
    /// that rewrites the slot list.
    /// </summary>
    public static void SetUserAsPlayer(int index)
    {
        if (String.IsNullOrEmpty(PlayerSlots[index]))
        {
            Current.ManagerPhotonView.RPC("OnSetUserAsPlayer", PhotonTargets.MasterClient, index);
        }
    }

    /// <summary>
    /// Clears any slot the sender already held, then puts the sender in the requested one. Example:
    /// slots {"A", ""} with A asking for index 1 become {"", "A"}.
    /// </summary>
    [PunRPC]
    private void OnSetUserAsPlayer(int index, PhotonMessageInfo info)
    {
        if (String.IsNullOrEmpty(PlayerSlots[index]))
        {
            string playerId = (string)info.sender.customProperties["id"];
            string[] slots = new string[PlayerSlots.Length];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = String.Empty;
                if (PlayerSlots[i] != playerId)
                {
                    slots[i] = PlayerSlots[i];
                }
            }

            if (String.IsNullOrEmpty(slots[index]))
            {
                slots[index] = playerId;
            }

            Hashtable props = new Hashtable();
            props.Add(PrivateRoomLobbyProperties.PLAYERS, slots);

            PhotonNetwork.room.SetCustomProperties(props);
        }
    }

    /// <summary>
    /// The master clears the sender's slots in OnSetUserAsObserver.
    /// </summary>
    public static void SetUserAsObserver()
    {
        Current.ManagerPhotonView.RPC("OnSetUserAsObserver", PhotonTargets.MasterClient);
    }

    /// <summary>
    /// Broadcast to everyone; only the client whose id matches goes back to the private game dialog
    /// and leaves.
    /// </summary>
    public static void KickPlayer(string playerId)
    {
        Current.ManagerPhotonView.RPC("OnKickPlayer", PhotonTargets.All, playerId);
    }

    [PunRPC]
    private void OnKickPlayer(string playerId)
    {
        if (MyPhotonId == playerId)
        {
            GuiGameController.Instance.ShowPrivateGameDialog(true);
            LeaveGame();
        }
    }

    /// <summary>
    /// Runs on the master: clears every slot that holds the sender's id and republishes the list.
    /// </summary>
    [PunRPC]
    private void OnSetUserAsObserver(PhotonMessageInfo info)
    {
        string playerId = (string)info.sender.customProperties["id"];
        string[] slots = new string[PlayerSlots.Length];
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i] = String.Empty;
            if (PlayerSlots[i] != playerId)
            {
                slots[i] = PlayerSlots[i];
            }
        }

        Hashtable props = new Hashtable();
        props.Add(PrivateRoomLobbyProperties.PLAYERS, slots);

        PhotonNetwork.room.SetCustomProperties(props);
    }

    /// <summary>
    /// Acts only while connected. OnJoinedRoom sees Reconnecting and calls StartLoad, and
    /// isReconnecting lets Update finish loading without a fresh gameid.
    /// </summary>
    public static void ReconnectToGame(string gameId)
    {
		if (NetworkManager.IsConnected) 
        {
			Current.isReconnecting = true;
			GameState = PlayerGameState.Reconnecting;
			PhotonNetwork.JoinRoom(gameId);
        }
    }

    /// <summary>
    /// Without a room, it only resets the state. Otherwise it publishes loaded = false and leaves.
    /// Offline, it then destroys every Player at once; online, it raises GameAbandoned when the
    /// leave request was sent from any state other than Finished or RematchRequest.
    /// </summary>
    public static void LeaveGame()
    {
        if (PhotonNetwork.room == null)
        {
            GameState = PlayerGameState.NotInGame;

            return;
        }

        var localPlayer = PhotonNetwork.player;

        Hashtable props = new Hashtable();
        props.Add("loaded", (false));
        localPlayer.SetCustomProperties(props);

        var resolut = PhotonNetwork.LeaveRoom();
        
        if (PhotonNetwork.offlineMode)
        {
            GameId = null;
            var allP = AllPlayers;
            for (int i = 0; i < allP.Length; i++)
            {
                DestroyImmediate(allP[i].gameObject);
            }
        }
        else if (resolut && GameState != PlayerGameState.Finished && GameState != PlayerGameState.RematchRequest)
        {
            Current.OnGameAbandoned();
        }

        Debug.Log("Game leaved");
        GameState = PlayerGameState.NotInGame;
    }

    #endregion
   

    #region Reponse handles

    /// <summary>
    /// Only the master reacts. Private rooms wait for the readiness check instead. Otherwise a room
    /// that just became full and is not in play is hidden, started, and gets a run id requested for
    /// the two players. A player joining in any other case gets SyncGameData.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        Debug.Log("Player joined: " + newPlayer.name);

        if (PhotonNetwork.isMasterClient)
        {
            if (CurrentGameType == GameType.Private)
            {
            }
            else if (PhotonNetwork.room.playerCount == PhotonNetwork.room.maxPlayers && GameState != PlayerGameState.GameInProggress)
            {
                PhotonNetwork.room.visible = false;
                StartGame();

                var playerIdA = PhotonNetwork.player.customProperties["id"] as string;
                var playerIdB = newPlayer.customProperties["id"] as string;

                // The run id reaches the other clients as the "gameid" room property, which the
                // Loading checks in Update wait for. An empty id fails the load on every client.
                AzureServiceManager.CreateRun(playerIdA, playerIdB, (string runId) =>
                {
                    if (!String.IsNullOrEmpty(runId))
                    {
                        GameId = runId;

                        var props = new Hashtable();
                        props.Add("gameid", runId);

                        PhotonNetwork.room.SetCustomProperties(props);
                    }
                    else
                    {
                        Debug.LogError("Faild creating run id");
                        ManagerPhotonView.RPC("OnLoadingFailed", PhotonTargets.All);
                    }
                });
            }
            else
            {
                ManagerPhotonView.RPC("SyncGameData", newPlayer, GetSyncData());
            }
        }
    }


    /// <summary>
    /// Sent by the master when no run id could be created. It leaves the room and points the user
    /// back to the loadout.
    /// </summary>
    [PunRPC]
    private void OnLoadingFailed()
    {
        GameState = PlayerGameState.LoadFailed;
        LeaveGame();
        
        GuiGameController.ShowInformationDialog("Loading failed!", "Sorry but game failed to load :(", 
            delegate{
            MenuNavigationController.Instance.NavigateToLoadout();
            GUIMenuController.Instance.ShowMenu(true);
        });
    }

    /// <summary>
    /// Offline, this is where the local game starts. Online, private rooms show their lobby, and a
    /// reconnect goes straight into loading.
    /// </summary>
    public override void OnJoinedRoom()
    {
        Debug.Log("Joined room: " + PhotonNetwork.room.ToStringFull());

        if (PhotonNetwork.offlineMode)
        {
            if (!preventGameStart)
            {
                StartGame();
            }
        }
        else
        {
            if (CurrentGameType == GameType.Private)
            {
                GuiGameController.HideProcessingDialog(false);
                GuiGameController.Instance.ShowPrivateGameLobbyDialog(true);
            }

            if (GameState == PlayerGameState.Reconnecting)
            {
                OnGameReconnected();
                StartLoad();
            }

        }
    }

    /// <summary>
    /// Logs the Photon error code and message and returns to NotInGame.
    /// </summary>
    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        Debug.LogError("Error code: " + codeAndMsg[0].ToString() + "Message: " + codeAndMsg[1].ToString());
        GameState = PlayerGameState.NotInGame;
    }

    /// <summary>
    /// Shows a failure dialog that leads back to the menu, and resets the state.
    /// </summary>
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Debug.LogError("Error code: " + codeAndMsg[0].ToString() + "Message: " + codeAndMsg[1].ToString());
        GuiGameController.ShowInformationDialog("Fail", "Connecting to a game failed", delegate {
            GUIMenuController.Instance.ShowMenu(true);
        });
        GameState = PlayerGameState.NotInGame;
    }

    /// <summary>
    /// No room matched, so this creates a 2-player room that advertises the map seed as C0 in the
    /// same SQL lobby FindGame searches.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        Debug.Log("Creating new room, map:"+MapGenerator.Instance.generatorSeed);

        var options = new RoomOptions() { isOpen = true, isVisible = true, maxPlayers = 2, 
            customRoomPropertiesForLobby = new string[]{"C0","C1"}, 
            customRoomProperties = new ExitGames.Client.Photon.Hashtable()
            {
                {"C0",MapGenerator.Instance.generatorSeed}
            }
        };
        PhotonNetwork.CreateRoom(null, options, new TypedLobby("default",LobbyType.SqlLobby));
    }

    /// <summary>
    /// A logged-in user in a game sees a dialog whose button leaves the game and opens the main
    /// menu; outside a game, the menu opens right away. The state ends as NotInGame either way.
    /// </summary>
    public override void OnConnectionFail(DisconnectCause cause)
    {
        if ( LoggedUser.Current.IsLogged)
        {
            if (GameState != PlayerGameState.NotInGame)
            {
                GuiGameController.ShowInformationDialog("Disconnected", "Connection to server failed." +
                    (Debug.isDebugBuild ? "Disconnected,cause: " + cause.ToString() : String.Empty), delegate
                    {
                        LeaveGame();
                        GUIMenuController.Instance.ShowMenu(true);
                        MenuNavigationController.Instance.NavigateToMainMenu();
                    });
            }
            else
            {
                GUIMenuController.Instance.ShowMenu(true);
                MenuNavigationController.Instance.NavigateToMainMenu();
            }
        }        

        Debug.LogError("Disconnected,cause: " + cause.ToString());
        GameState = PlayerGameState.NotInGame;
    }

    /// <summary>
    /// Handled by state. In a private lobby, the leaver's slot is freed. While loading, the load
    /// fails. During play, the remaining side wins: ranked games credit the local player, private
    /// games the other slot. During a rematch request or pick-ban, a slotted leaver sends every
    /// non-observer back to the loadout.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (CurrentGameType == GameType.Private)
        {
            if (GameState == PlayerGameState.FindingGame)
            {
                string playerId = (string)otherPlayer.customProperties["id"];
                if (PlayerSlots.Contains(playerId))
                {
                    string[] slots = new string[PlayerSlots.Length];
                    for (int i = 0; i < slots.Length; i++)
                    {
                        slots[i] = String.Empty;
                        if (PlayerSlots[i] != playerId)
                        {
                            slots[i] = PlayerSlots[i];
                        }
                    }

                    Hashtable props = new Hashtable();
                    props.Add(PrivateRoomLobbyProperties.PLAYERS, slots);

                    PhotonNetwork.room.SetCustomProperties(props);
                }
            }
        }


        if (GameState == PlayerGameState.Loading)
        {
            GameState = PlayerGameState.LoadFailed;
            LeaveGame();

            GuiGameController.ShowInformationDialog("Loading failed!", "Other player failed to load :(",
                delegate
                {
                    MenuNavigationController.Instance.NavigateToLoadout();
                    GUIMenuController.Instance.ShowMenu(true);
                });
        }

        if (GameState == PlayerGameState.GameInProggress)
        {
            if (CurrentGameType == GameType.Ranked)
            {
                // FinishGame goes through the master, so the win is decided once even if both ends
                // report it.
                FinishGame(MyPlayer.PlayerId, (int)WinReason.OpponentDisconnected);
            }
            else if (CurrentGameType == GameType.Private)
            {
                string playerId = (string)otherPlayer.customProperties["id"];
                if (PlayerSlots.Contains(playerId))
                {
                    // Example: slots {"A", "B"} with A leaving gives the win to "B".
                    string winner = PlayerSlots[0] == playerId ? PlayerSlots[1] : PlayerSlots[0];
                    FinishGame(winner, (int)WinReason.OpponentDisconnected);
                }
            }
        }

        if (GameState == PlayerGameState.RematchRequest)
        {
            string playerId = (string)otherPlayer.customProperties["id"];
            if (PlayerSlots.Contains(playerId) && !IsObserver)
            {
                GuiGameController.ShowInformationDialog("No rematch this time", 
                     String.Format("{0} declined rematch request.", otherPlayer.customProperties["name"])
                    ,
                    delegate
                    {
                        LeaveGame();
                        MenuNavigationController.Instance.NavigateToLoadout();
                        GUIMenuController.Instance.ShowMenu(true);
                    });
            }
        }

        if (GameState == PlayerGameState.PickBan)
        {
            string playerId = (string)otherPlayer.customProperties["id"];
            if (PlayerSlots.Contains(playerId) && !IsObserver)
            {
                GuiGameController.ShowInformationDialog("No rematch this time",
                     String.Format("{0} disconnected from the game.", otherPlayer.customProperties["name"])
                    ,
                    delegate
                    {
                        LeaveGame();
                        MenuNavigationController.Instance.NavigateToLoadout();
                        GUIMenuController.Instance.ShowMenu(true);
                    });
            }
        }
    }
      
     #endregion

     #region Event invokers

    /// <summary>
    /// Resets the state before raising the event, so handlers already see NotInGame.
    /// </summary>
    protected virtual void OnGameAbandoned()
    {
        GameState = PlayerGameState.NotInGame;

        if(GameAbandoned != null)
        {
            GameAbandoned(this, EventArgs.Empty);
        }
    }

    #endregion

    #region game start functions

    /// <summary>
    /// isStarting is set before the wait, so repeated calls during the delay do nothing.
    /// </summary>
    public IEnumerator StartGameDelayed(float delay)
    {
        if (!isStarting)
        {
            isStarting = true;

            yield return new WaitForSeconds(delay);
            StartGame();
        }
    }

    /// <summary>
    /// Resets daily quests for the new run. Offline, the game starts at once. On the master, a
    /// private game hides the room, tells everyone to StartLoad and requests a run id for slots 0
    /// and 1; other games just tell everyone to StartLoad. Other online clients wait for that RPC.
    /// </summary>
    public void StartGame()
    {
        isStarting = true;
        for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
        {
            LoggedUser.Current.UserData.DailyQuests[i].ResetQuest();
        }

        if (PhotonNetwork.offlineMode)
        {
            OnStartGame();
        }
        else
        if (PhotonNetwork.isMasterClient)
        {
            if (CurrentGameType == GameType.Private)
            {
                // The master resets its own loaded flag, so the Loading check in Update waits for
                // it again.
                SetUserData(false);
                PhotonNetwork.room.visible = false;
                ManagerPhotonView.RPC("StartLoad", PhotonTargets.AllViaServer);

                string playerIdA = PlayerSlots[0];
                string playerIdB = PlayerSlots[1];

                AzureServiceManager.CreateRun(playerIdA, playerIdB, (string runId) =>
                {
                    if (!String.IsNullOrEmpty(runId))
                    {
                        GameId = runId;

                        var props = new Hashtable();
                        props.Add("gameid", runId);

                        PhotonNetwork.room.SetCustomProperties(props);
                    }
                    else
                    {
                        Debug.LogError("Faild creating run id");
                        ManagerPhotonView.RPC("OnLoadingFailed", PhotonTargets.All);
                    }

                });
               
            }
            else
            {
                InitializePlayers();
                ManagerPhotonView.RPC("StartLoad", PhotonTargets.AllViaServer);
            }
        }
       



    }

    [PunRPC]
    public void StartLoad()
    {
        // Ignored unless it comes from a lobby, rematch, pick-ban or reconnect state, so a
        // duplicate RPC during loading does nothing.
        if (GameState != PlayerGameState.FindingGame && GameState != PlayerGameState.RematchRequest && GameState != PlayerGameState.PickBan && GameState != PlayerGameState.Reconnecting)
        {
            return;
        }

        // After pick-ban, the loadout comes from this player's picks in the session rather than
        // from the menu selection.
        if (GameState == PlayerGameState.PickBan && !IsObserver)
        {
            var selectedAbilities = PickBanManager.GetPlayerPickedValues(MyPhotonId);
            GUILoadoutController.selectedAbility1 = (BaseAbility.AbilityTypes)selectedAbilities[0];
            GUILoadoutController.selectedAbility2 = (BaseAbility.AbilityTypes)selectedAbilities[1];
        }

        Debug.Log("Start load");
        GuiGameController.ShowProcessingDialog("Loading game...");

        // The previous match's local player is destroyed before a new one is spawned.
        if (MyPlayer != null)
        {
            DestroyImmediate(MyPlayer.gameObject);
        }

        // While replaying, a random record is chosen and its abilities replace the loadout.
        if (AutoplayManager.Instance.IsReplaying)
        {
            AutoplayManager.Instance.RandomizeGameRecord();
            if (AutoplayManager.Instance.GetSelectedGameRecord() != null)
            {
                GUILoadoutController.selectedAbility1 = AutoplayManager.Instance.GetSelectedGameRecord().Ability1;
                GUILoadoutController.selectedAbility2 = AutoplayManager.Instance.GetSelectedGameRecord().Ability2;
           }
        }


        GameState = PlayerGameState.Loading;

        // Every cached player lookup is cleared, so each one is rebuilt from the new spawns.
        otherPlayers = null;

        myPlayer = null;
        playersById = null;
        selectedPlayer = null;
        allPlayers = null;

        Current.isRated = false;
        trigeredTriggers.Clear();
        registeredTriggers.Clear();
        nextTriggerId = 0;

        gameTime = 0f;

        this.winnerId = null;

        // In private games, only slot holders spawn a player. Observers keep MyPlayer null, and
        // OnLoadedGame and FinalizeGameRutine use that to tell them apart.
        if (CurrentGameType == GameType.Private)
        {
            if (PlayerSlots.Contains((PhotonNetwork.player.customProperties["id"] as string)))
            {
                // The abilities travel as instantiation data, so every client builds this player
                // with the same loadout.
                var player = PhotonNetwork.Instantiate(GetPrefabPathForSkinId(0), spawnPosition, Quaternion.identity, 0, new object[] { (int)GUILoadoutController.selectedAbility1, (int)GUILoadoutController.selectedAbility2 }).GetComponent<Player>();
                player.isMyPlayer = true;
                player.name = "my-player";

                SetMyPlayer(player);
               
                player.transform.parent = playersContainer.transform;
                  
            }
        }
        else
        {
            var player = PhotonNetwork.Instantiate(GetPrefabPathForSkinId(0), spawnPosition, Quaternion.identity, 0, new object[] { (int)GUILoadoutController.selectedAbility1, (int)GUILoadoutController.selectedAbility2 }).GetComponent<Player>();
            player.isMyPlayer = true;
            player.name = "my-player";

            SetMyPlayer(player);
            player.transform.parent = playersContainer.transform;
        }

        PlayerCamera.FollowPlayer = false;
    }

    /// <summary>
    /// Runs on every client once the master sees everyone loaded. It records both players in
    /// LastMatchInfo, from the local view or from slots 0 and 1 for an observer. The master then
    /// clears gameid, so the next load waits for a new run id, and starts the countdown.
    /// </summary>
    [PunRPC]
    private void OnLoadedGame()
    {
        SetUserData(false);
        GameState = PlayerGameState.Loaded;

        if (MyPlayer != null)
        {
            var main = MyPlayer;
            // OtherPlayers[0] is the opponent in a two-player match.
            var other = OtherPlayers[0];

            LastMatchInfo = new MatchInfo()
            {
                PlayerId = main.PlayerId,
                PlayerName = main.PlayerName,
                PlayerRank = main.PlayerRank,
                PlayerWins = GetPlayerWinCount(main.PlayerId),
                UsedAbility1 = main.Abilities.selectedAbility1,
                UsedAbility2 = main.Abilities.selectedAbility2,

                Player2Id = other.PlayerId,
                Player2Name = other.PlayerName,
                Player2Rank = other.PlayerRank,
                Player2Wins = GetPlayerWinCount(other.PlayerId),
                Player2UsedAbility1 = other.Abilities.selectedAbility1,
                Player2UsedAbility2 = other.Abilities.selectedAbility2,
            };

            // One fixed pair of player ids, in either order, gets an extra visual effect on both
            // players.
            if ((MyPlayer.PlayerId == "00000000-0000-4000-8000-000000000001" && other.PlayerId ==  "00000000-0000-4000-8000-000000000002") ||
            (other.PlayerId == "00000000-0000-4000-8000-000000000001" && MyPlayer.PlayerId == "00000000-0000-4000-8000-000000000002"))
            {
               EffectsManager.GetEffect(GameVisualEffect.LoveHartsEffect, MyPlayer.transform);
               EffectsManager.GetEffect(GameVisualEffect.LoveHartsEffect, other.transform);
            }
        }
        else
        {
            var pA = GetPlayer(PlayerSlots[0]);
            var pB = GetPlayer(PlayerSlots[1]);
            
            LastMatchInfo = new MatchInfo()
            {
                PlayerId = pA.PlayerId,
                PlayerName = pA.PlayerName,
                PlayerRank = pA.PlayerRank,
                PlayerWins = GetPlayerWinCount(pA.PlayerId),
                UsedAbility1 = pA.Abilities.selectedAbility1,
                UsedAbility2 = pA.Abilities.selectedAbility2,

                Player2Id = pB.PlayerId,
                Player2Name = pB.PlayerName,
                Player2Rank = pB.PlayerRank,
                Player2Wins = GetPlayerWinCount(pB.PlayerId),
                Player2UsedAbility1 = pB.Abilities.selectedAbility1,
                Player2UsedAbility2 = pB.Abilities.selectedAbility2,
            };

            if ((pA.PlayerId == "00000000-0000-4000-8000-000000000001" && pB.PlayerId ==  "00000000-0000-4000-8000-000000000002") ||
                (pB.PlayerId == "00000000-0000-4000-8000-000000000001" && pA.PlayerId == "00000000-0000-4000-8000-000000000002"))
            {
               EffectsManager.GetEffect(GameVisualEffect.LoveHartsEffect, pA.transform);
               EffectsManager.GetEffect(GameVisualEffect.LoveHartsEffect, pB.transform);
            }

        }

        if(PhotonNetwork.isMasterClient)
        {
            var props = new Hashtable();
            props.Add("gameid", string.Empty);
            PhotonNetwork.room.SetCustomProperties(props);

            this.StartCoroutine(StartGameCountdownRutine(startCountdown));
        }

        // Trigger numbering starts again here, so triggers created for the match get matching ids
        // on every client.
        trigeredTriggers.Clear();
        registeredTriggers.Clear();
        nextTriggerId = 0;

        GuiGameController.ShowPregameCountdownDialog(true);
        GuiGameController.RestartGame(false);
        GUIMenuController.Instance.ShowMenu(false, MyPlayer == null);
        GuiGameController.Instance.ShowRangeBar(true);
        GuiGameController.Instance.ShowPauseButton(false);
        PlayerCamera.FollowPlayer = false;
    }

    [PunRPC]
    private void OnStartGameCountdown(int countdonwn)
    {
        // Only stores the value; the countdown dialog shown in OnLoadedGame can read it through
        // CurrentCountdown.
        currentStartCountdown = countdonwn;
    }

    [PunRPC]
    private void OnStartGame()
    {
        Debug.Log("Start game");
        // Offline play enters Waiting instead of GameInProggress, so the in-progress clock in
        // Update does not also run offline.
        GameState = PhotonNetwork.offlineMode ? PlayerGameState.Waiting : PlayerGameState.GameInProggress;
        PlayerCamera.FollowPlayer = true;
        if (PhotonNetwork.offlineMode)
        {
            GameId = "localGame";
        }
        else
        {
            GuiGameController.ShowPregameCountdownDialog(false);
        }

        if (GameStarted != null)
        {
            GameStarted(this, EventArgs.Empty);
        }
    }

    protected virtual void OnGameReconnected()
    {
        if (GameReconnected != null)
        {
            GameReconnected(this, EventArgs.Empty);
        }
    }

    #endregion

    #region player slot setting

    private void InitializePlayers()
    {
    }

    /// <summary>
    /// The switch has only a default branch, so every skin id maps to the Player resource.
    /// </summary>
    private string GetPrefabPathForSkinId(int skinId)
    {
        switch (skinId)
        {
            default:
                return "Player";
        }
    }

    #endregion

    #region game finish

    /// <summary>
    /// Any client may call this. Non-masters forward the call to the master, which broadcasts
    /// OnFinishGame, so the result comes from one place.
    /// </summary>
    [PunRPC]
    public void FinishGame(string winnerId, int winReason)
    {
        if (PhotonNetwork.isMasterClient)
        {
            ManagerPhotonView.RPC("OnFinishGame", PhotonTargets.All, winnerId, winReason);
        }
        else
        {
            ManagerPhotonView.RPC("FinishGame", PhotonTargets.MasterClient, winnerId, winReason);
        }
    }

    /// <summary>
    /// Removes the tutorial opponent, hides the local player and returns to NotInGame.
    /// </summary>
    public void EndTrainingGame()
    {
        if (tutorialPlayer != null)
        {
            Destroy(tutorialPlayer.gameObject);
            tutorialPlayer = null;
        }

        MyPlayer.gameObject.SetActive(false);
        GameState = PlayerGameState.NotInGame;
    }

    public IEnumerable UploadStats()
    {
        var allPlayers = AllPlayers;
        var playerIds = new string[allPlayers.Length];

        string winnerId = this.winnerId;

        for (int pi = 0; pi < allPlayers.Length; pi++)
        {
            playerIds[pi] = allPlayers[pi].PlayerId;
        }

        return null;
    }
    #endregion

    #region Game recycling

    /// <summary>
    /// Uses Current, so it needs a GameManager to exist.
    /// </summary>
    public static void RegisterObjectToBeRecycledOnFinish(PooledObject pooledObject)
    {
        Current.recycleOnFinish.Add(pooledObject);
    }

    #endregion

    #region Game result

    [PunRPC]
    private void OnFinishGame(string winnerId, int winReason)
    {
        isStarting = false;

        // A second report of the same finish is ignored, but isStarting is still cleared above.
        if (GameState == PlayerGameState.Finished)
        {
            return;
        }

        GameState = PlayerGameState.Finished;
        PlayerCamera.FollowPlayer = false;

        switch ((WinReason)winReason)
        {
            case WinReason.Outrun:
            case WinReason.OpponentsDeath:
                
                var winner = GetPlayer(winnerId);
                // The loser is whichever LastMatchInfo player is not the winner. Example: PlayerId
                // "A", Player2Id "B" and winner "B" make "A" the loser.
                var looser = GetPlayer(LastMatchInfo.PlayerId != winnerId ? LastMatchInfo.PlayerId : LastMatchInfo.Player2Id);
                PlayerCamera.Instance.NavigateCameraToPosition(looser.transform.position);

                winner.isStopped = true;
                if (winReason == (int)WinReason.Outrun)
                {
                    looser.isStopped = true;
                    
                    if (looser.isMyPlayer)
                    {
                        AudioManager.PlayEffect(EffectClip.Lose1, PlayerCamera.Instance.transform);
                    }
                }

                if (IsObserver || winner.isMyPlayer)
                {
                    AudioManager.PlayEffect(EffectClip.Win1, PlayerCamera.Instance.transform);
                }
                // Distance is the larger x position of the two players.
                LastMatchInfo.Distance = Mathf.Max(winner.transform.position.x, looser.transform.position.x);
                LastMatchInfo.Brocoins = winner.Brocoins;

                break;
            case WinReason.OpponentDisconnected:
                winner = GetPlayer(winnerId);

                winner.isStopped = true;

                LastMatchInfo.Distance = winner.transform.position.x;
                LastMatchInfo.Brocoins = winner.Brocoins;

                break;
            default:
                break;
        }

        LastMatchInfo.RunTime = gameTime;


        // Local win totals: a winner id equal to PlayerId adds to PlayerWins, and any other id
        // adds to Player2Wins.
        if (LastMatchInfo.PlayerId == winnerId)
        {
            LastMatchInfo.PlayerWins++;
        }
        else
        {
            LastMatchInfo.Player2Wins++;
        }

        AudioManager.Instance.FadeOutCurrentBackground(1f);

        StartCoroutine(FinalizeGameRutine(winnerId));

    }

    /// <summary>
    /// Waits 2.5 seconds, then resets every player's abilities and recycles the registered pooled
    /// objects that are still active.
    /// </summary>
    private IEnumerator FinalizeGameRutine(string winnerId)
    {
        yield return new WaitForSeconds(2.5f);

        var allP = AllPlayers;
        for (int i = 0; i < allP.Length; i++)
        {
            allP[i].ResetAbilities();
        }

        for (int i = 0; i < recycleOnFinish.Count; i++)
        {
            if (recycleOnFinish[i].gameObject.activeSelf)
            {
                recycleOnFinish[i].RecycleObject();
            }
        }

        recycleOnFinish.Clear();

        if (PhotonNetwork.offlineMode)
        {
            this.winnerId = winnerId;
        }
        else
        {
            this.winnerId = winnerId;

            // only show winner loser animation on player clients
            if (CurrentGameType != GameType.Private || PlayerSlots.Contains(MyPhotonId))
            {
                MyPlayer.gameObject.SetActive(false);

                GuiGameController.ShowVersusEndDialog(CurrentGameType, MyPlayer.PlayerId == winnerId, LastMatchInfo.Player2Name, LastMatchInfo.Player2Rank, LastMatchInfo.Distance, gameTime);

                string questsXml = string.Empty;

                for (int i = 0; i < LoggedUser.Current.UserData.DailyQuests.Count; i++)
                {
                    LoggedUser.Current.UserData.DailyQuests[i].ProcessQuestAfterRun();
                    questsXml += LoggedUser.Current.UserData.DailyQuests[i].GetQuestXmlRunData();
                }

                // The upload body wraps both players' run data and each daily quest's data in one
                // run-data element.
                string runXmlData = string.Format("<run-data>{0}</run-data>", GetPlayer(LastMatchInfo.PlayerId).GetPlayerXmlRunData() + GetPlayer(LastMatchInfo.Player2Id).GetPlayerXmlRunData() + questsXml);

                Debug.Log(runXmlData);

                // The callback syncs user data again, whatever the result.
                AzureServiceManager.UpdateResults(CurrentGameType == GameType.Private, LastMatchInfo.Brocoins, GameId, winnerId, LastMatchInfo.Distance, gameTime, runXmlData, delegate(AzureServiceResult result)
                {
                    LoggedUser.Current.SyncUserData();
                });
            }
            else
            {
                // Observers hide every player and get the winner and loser, with their colours and
                // counts, from LastMatchInfo.
                for (int i = 0; i < AllPlayers.Length; i++)
                {
                    AllPlayers[i].gameObject.SetActive(false);
                }

                bool firstPlayerWins = LastMatchInfo.PlayerId == winnerId;
                string winnerName = firstPlayerWins ? LastMatchInfo.PlayerName : LastMatchInfo.Player2Name;
                string looserName = firstPlayerWins ? LastMatchInfo.Player2Name : LastMatchInfo.PlayerName;
                string loserId = firstPlayerWins ? LastMatchInfo.Player2Id : LastMatchInfo.PlayerId;

                Color winnerColor = GetPlayerColor(winnerId);
                Color looserColor = GetPlayerColor(loserId);

                int winnerWinCount = firstPlayerWins ? LastMatchInfo.PlayerWins : LastMatchInfo.Player2Wins;
                int looserWinCount = firstPlayerWins ? LastMatchInfo.Player2Wins : LastMatchInfo.PlayerWins;

                GuiGameController.ShowObserverVersusEndDialog(winnerName, winnerColor, winnerWinCount, 
                    looserName, looserColor, looserWinCount, gameTime, LastMatchInfo.Distance);
            }

          

            // Only the master adds the win to the winner's slot counter and republishes it; other
            // clients receive it through the room property. Example: counters "1:0" with slot 1
            // winning become "1:1".
            if (PhotonNetwork.isMasterClient)
            {
                if (CurrentGameType == GameType.Private)
                {

                    var counters = WinCounters;
                    for (int i = 0; i < counters.Length;i++ )
                    {
                        if (PlayerSlots[i] == winnerId)
                        {
                            counters[i] += 1;
                        }
                    }

                    WinCounters = counters;
                }
            }

            // Ranked games leave the room straight after finishing, while private rooms stay open
            // for a rematch.
            if (CurrentGameType == GameType.Ranked)
            {
                LeaveGame();
            }
        }

        if (GameFinished != null)
        {
            GameFinished(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The first press asks the others and waits. A press while already in RematchRequest, because
    /// the other side asked first, accepts by asking the master to start.
    /// </summary>
    public void RematchRequest()
    {
        if (GameState != PlayerGameState.RematchRequest)
        {
            GameState = PlayerGameState.RematchRequest;

            GuiGameController.ShowProcessingDialog("Waiting for other player to accept rematch...",
                delegate
                {
                    LeaveGame();
                    MenuNavigationController.Instance.NavigateToLoadout();
                    GUIMenuController.Instance.ShowMenu(true);
                });

            ManagerPhotonView.RPC("OnRematchRequest", PhotonTargets.Others);
        }
        else
        {
            GuiGameController.ShowProcessingDialog("Accepting rematch...",
                delegate
                {
                    LeaveGame();
                    MenuNavigationController.Instance.NavigateToLoadout();
                    GUIMenuController.Instance.ShowMenu(true);
                });

            ManagerPhotonView.RPC("OnRematch", PhotonTargets.MasterClient);
        }
    }

    /// <summary>
    /// If this client already asked, the request is mutual and the master starts the rematch.
    /// Otherwise the state records a pending request, so this side's button will accept it.
    /// </summary>
    [PunRPC]
    private void OnRematchRequest()
    {
        if (GameState == PlayerGameState.RematchRequest)
        {
            if (PhotonNetwork.isMasterClient)
            {
                OnRematch();
            }
        }
        else
        {
            GameState = PlayerGameState.RematchRequest;
        }
        
    }

    /// <summary>
    /// Destroys every networked object first. Normal mode then goes straight to StartGame, and
    /// Tournament goes to pick-ban first.
    /// </summary>
    [PunRPC]
    private void OnRematch()
    {
        PhotonNetwork.DestroyAll();

        switch (PrivateGameMode)
        {
            case GameMode.Normal:
                StartGame();
                break;
            case GameMode.Tournament:

                StartPickBan();
                break;
            default:
                StartGame();
                break;
        }
    }

    /// <summary>
    /// Sends the loser's id first. The string[] is cast to object so it travels as a single RPC
    /// argument instead of being spread out as the params array.
    /// </summary>
    private void StartPickBan()
    {
        bool firstPlayerWins = LastMatchInfo.PlayerId == winnerId;
        string winnerPlayerId = firstPlayerWins ? LastMatchInfo.PlayerId : LastMatchInfo.Player2Id;
        string loserPlayerId =  firstPlayerWins ? LastMatchInfo.Player2Id : LastMatchInfo.PlayerId;

        ManagerPhotonView.RPC("OnStartPickBan", PhotonTargets.All, (object)new string[] { loserPlayerId, winnerPlayerId });
    }

    /// <summary>
    /// Every client resets and starts the pick-ban session with the same id order. Players see the
    /// pick-ban menu, and observers see the countdown dialog.
    /// </summary>
    [PunRPC]
    private void OnStartPickBan(string[] playerIds)
    {
        GameState = PlayerGameState.PickBan;
        PickBanManager.ResetSession(playerIds);
        PickBanManager.StartSession();
        
        if (!IsObserver)
        {
            MenuNavigationController.Instance.NavigateToPickBanMenu();
            GUIMenuController.Instance.ShowMenu(true);
            GuiGameController.Instance.HideAllDialogs();
        }
        else
        {
            GuiGameController.ShowPregameCountdownDialog(true);
        }
    }


    #endregion

    #region trigger handling

    /// <summary>
    /// Ids are given out in registration order, and any entry under the trigger's old id is
    /// removed. If another client has already reported the new id as fired, the trigger fires here
    /// at once against the opponent.
    /// </summary>
    public void RegisterTrigger(ManagedTrigger trigger)
    {
        nextTriggerId++;
        int triggerRegId = nextTriggerId;
        // An id at or above the new one belongs to an earlier numbering. Setting it to 0 stops the
        // removals below from deleting an entry recorded under the current numbering, such as a
        // fire reported by another client.
        if (trigger.triggerId >= triggerRegId)
        {
            trigger.triggerId = 0;
        }

        if (registeredTriggers.ContainsKey(trigger.triggerId))
        {
            registeredTriggers.Remove(trigger.triggerId);
        }

        if (trigeredTriggers.Contains(trigger.triggerId))
        {
            trigeredTriggers.Remove(trigger.triggerId);
        }

        trigger.triggerId = triggerRegId;

        registeredTriggers.Add(triggerRegId, trigger);

        if (trigeredTriggers.Contains(triggerRegId))
        {
            if (MyPlayer != null)
            {
                if (!trigger.Trigger(OtherPlayers[0]))
                {
                    Debug.LogError("Trigger was triggered on other client but this one has canceled trigger event. Inconsistency! Trigger id: " + triggerRegId);
                }
            }
            else
            {
                Debug.LogError("Trigger was triggered on other client but this one cannot determine which client it was(observer). This should not happen. Inconsistency! Trigger id: " + triggerRegId);
            }
        }
    }

    /// <summary>
    /// Removes both entries for the trigger's id and sets it back to 0, so a later RegisterTrigger
    /// starts clean.
    /// </summary>
    public void UnregisterTrigger(ManagedTrigger trigger)
    {
        if (registeredTriggers.ContainsKey(trigger.triggerId))
        {
            registeredTriggers.Remove(trigger.triggerId);
        }
        if (trigeredTriggers.Contains(trigger.triggerId))
        {
            trigeredTriggers.Remove(trigger.triggerId);
        }

        trigger.triggerId = 0;
    }

    /// <summary>
    /// Fires locally first; only a trigger that accepts is recorded and reported to the others with
    /// the executor's id. A trigger without allowMultitrigger fires at most once per id.
    /// </summary>
    public void ExecuteTrigger(ManagedTrigger trigger, Player executor)
    {
        if (trigger.allowMultitrigger || !trigeredTriggers.Contains(trigger.triggerId))
        {
            if (trigger.Trigger(executor))
            {
                trigeredTriggers.Add(trigger.triggerId);
                ManagerPhotonView.RPC("OnExecuteTrigger", PhotonTargets.Others, trigger.triggerId, executor.PlayerId);
            }
        }
    }

    /// <summary>
    /// A registered id fires for the same player. An unknown id at or beyond the last one issued is
    /// kept, so RegisterTrigger fires it when it arrives. Example: with nextTriggerId 5, a report
    /// of 7 waits for the seventh registration. Lower unknown ids are dropped.
    /// </summary>
    [PunRPC]
    public void OnExecuteTrigger(int triggerId, string playerId)
    {
        var player = GetPlayer(playerId);
        if (registeredTriggers.ContainsKey(triggerId))
        {
            bool executed = registeredTriggers[triggerId].Trigger(player);
            trigeredTriggers.Add(triggerId);
            if (!executed)
            {
                Debug.LogError("Trigger was triggered on other client but this one has canceled trigger event. Inconsistency! Trigger id: " + triggerId);
            }
        }
        else
        {
            if (nextTriggerId <= triggerId)
            {
                trigeredTriggers.Add(triggerId);
            }
        }
    }

    #endregion

    #region chat

    /// <summary>
    /// Only the index is sent; each client looks up the phrase in its own table.
    /// </summary>
    public void SendChatPhrase(int index)
    {
        ManagerPhotonView.RPC("ShowChatPhrase", PhotonTargets.All, MyPhotonId, index);
    }

    [PunRPC]
    public void ShowChatPhrase(string playerId, int index)
    {
        // Shows a speech bubble over the player when the camera can see them, with a margin of -2
        // passed to the view check; otherwise it shows a dialog with the character's items.
        var player = GetPlayer(playerId);
        if (player != null)
        {
            if(PlayerCamera.Instance.IsTransformInFieldOfView(player.transform,-2f))
            {
                player.speechController.ShowText(GameManager.ChatPhrases.GetPhrase(index), 2f);
            }
            else
            {
                GuiGameController.ShowSpeechCharacterDialogText(GameManager.ChatPhrases.GetPhrase(index), 2f, player.Character.EquipedItems.ToArray());
            }
        }
    }

    #endregion

    #region Pause

    /// <summary>
    /// Slows time to 30% instead of stopping it, and shrinks the physics step by the same factor;
    /// for example, 0.02 s becomes 0.006 s. ResumeGame restores the step saved here, so PauseGame
    /// has to run first.
    /// </summary>
    public void PauseGame()
    {
        Time.timeScale = 0.3f;
        fixedDeltaTime = Time.fixedDeltaTime;
        Time.fixedDeltaTime *= 0.3f;
    }

    public void ResumeGame()
    {
        // Puts the time scale back to 1 and restores the physics step saved by PauseGame.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = fixedDeltaTime;
    }

    private float fixedDeltaTime;

    #endregion

    #region sync

    /// <summary>
    /// Stores the data and sets the flag that Update clears once every player has loaded.
    /// </summary>
    [PunRPC]
    public void SyncGameData(Hashtable syncData)
    {
        dataToSync = syncData;
       
        isDataForSync = true;
    }

    private Hashtable GetSyncData()
    {
        var sendData = new Hashtable();
        
        Dictionary<string, Hashtable> playerSendData = new Dictionary<string, Hashtable>();
        
        var allPlayers = AllPlayers;
        
        sendData.Add("psd", playerSendData);
        
        return sendData;
    }

    #endregion
}
