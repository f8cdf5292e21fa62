/*
 * Runs a networked pick-and-ban draft over Photon. One static PickBanTurnSession holds the turn
 * order, timers and per-player choices, and the PickBanManager component relays it. Only the
 * master client advances timers, and it streams the turn index and remaining time to the other
 * clients through OnPhotonSerializeView. Any selection is routed by RPC to the master, which
 * checks it against the session, applies it, rebroadcasts it through OnSelectValue and raises
 * onPickBanSelected; timed-out players get random values through the same path. CreateSession must
 * run before the static accessors, ResetSession loads the turn timers, and StartSession must run
 * before selections are accepted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System;
using System.Linq;

[Serializable]
public class PickBanSelectionUnityEvent : UnityEngine.Events.UnityEvent<string,int> { }

[RequireComponent(typeof(PhotonView))]
public class PickBanManager : Photon.PunBehaviour
{
    static PickBanTurnSession currentSession;
    static PickBanManager instance;

    [SerializeField]
    PickBanSelectionUnityEvent onPickBanSelected;

    // Use this for initialization
    void Start () {
        // The static methods call through this instance, so they need a scene object whose Start
        // has run.
        instance = this;
	}

    void FixedUpdate()
    {
        // Only the master ticks timers and triggers random auto-selections; the other clients take
        // the remaining time from the stream.
        if (currentSession != null && PhotonNetwork.isMasterClient)
            currentSession.Update(Time.fixedDeltaTime);
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (currentSession != null)
        {
            if (stream.isWriting)
            {
                var currentRemainingTurnTime = currentSession.RemainingTurnTime;
                var currentTurnIndex = currentSession.CurrentTurnIndex;
                // Writer and reader must serialize the remaining time first and the turn index
                // second.
                stream.Serialize(ref currentRemainingTurnTime);
                stream.Serialize(ref currentTurnIndex);
            } else
            {
                var currentRemainingTurnTime = 0f;
                var currentTurnIndex = 0;
                stream.Serialize(ref currentRemainingTurnTime);
                currentSession.RemainingTurnTime = currentRemainingTurnTime;
                stream.Serialize(ref currentTurnIndex);
                currentSession.CurrentTurnIndex = currentTurnIndex;
            }
        }
    }

    
    [PunRPC]
    void SelectValue(string playerId, int data, PhotonMessageInfo info)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Captured before Select, which can advance to the next turn, so listeners receive the
            // turn in which the choice was made.
            var turnIndex = GetCurrentTurnIndex();
            // A null info marks a local call, such as Select or a random auto-selection, and skips
            // the sender check; a remote sender must have an "id" custom property equal to
            // playerId, so it can only select for its own id.
            if ((info == null || (string)info.sender.customProperties["id"] == playerId) && currentSession.Select(playerId, data))
            {
                photonView.RPC("OnSelectValue", PhotonTargets.Others, playerId, data, turnIndex);
                onPickBanSelected.Invoke(playerId, turnIndex);
            }
        }
        else
        {

            // The non-master client leaves its session untouched here; the master's OnSelectValue
            // broadcast later applies the choice on every other client, including this one.
            photonView.RPC("SelectValue", PhotonTargets.MasterClient, playerId, data);
        }


    }

    [PunRPC]
    void OnSelectValue(string playerId, int data, int currentTurnIndex, PhotonMessageInfo info)
    {

        // Replaying the master's accepted selection keeps each client's session in step; the turn
        // index comes from the master because the local Select may already have moved to the next
        // turn.
        if (info.sender.isMasterClient && currentSession.Select(playerId, data))
        {


            onPickBanSelected.Invoke(playerId, currentTurnIndex);
        }


    }


    static PickBanTurnSession CreateNewSession(string[] playerIds)
    {

        // Nine values, 0 through 8, and four 10-second turns: two bans taken by player order index
        // 0 alone, then two picks in which indexes 0 and 1 each choose. DisableMirrorSelection
        // stays false, so both players may pick the same value in a pick turn, and values leave
        // the available set only when a turn completes.
        return new PickBanTurnSession(playerIds, new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, new PickBanTurn[] {
            new PickBanTurn(PickBanTurn.TurnType.Ban, new int[] { 0 }) {
                TurnTime = 10f
            },
            new PickBanTurn(PickBanTurn.TurnType.Ban, new int[] { 0 }) {
                TurnTime = 10f
            },
            new PickBanTurn(PickBanTurn.TurnType.Pick, new int[] { 0,1}) {
                TurnTime = 10f
            },
            new PickBanTurn(PickBanTurn.TurnType.Pick, new int[]{ 0,1 }) {
                TurnTime = 10f
            }} );
    }


    public static List<int> GetPlayerBanValues(string playerId)
    {
        // playerId must belong to the session, because GetPlayerData returns null otherwise. The
        // returned list is the player's shared buffer, refilled by the next ban or pick query for
        // that player.
        var playerData = currentSession.GetPlayerData(playerId);
        return playerData.SelectedPlayerValues(PickBanTurn.TurnType.Ban);
    }
    public static List<int> GetPlayerPickedValues(string playerId)
    {
        var playerData = currentSession.GetPlayerData(playerId);
        return playerData.SelectedPlayerValues(PickBanTurn.TurnType.Pick);
    }
    public static PickBanTurn[] GetTurns()
    {
        return currentSession.Turns;
    }
    public static int GetCurrentTurnIndex()
    {
        return currentSession.CurrentTurnIndex;
    }

    public static void Select(string playerId, int data)
    {
        instance.SelectValue(playerId, data, null);
        
    }
    public static bool IsPlayerTurn(string playerId)
    {
        return currentSession.IsPlayersTurn(playerId);
    }
    public static float TurnRemainigTime()
    {
        return currentSession.RemainingTurnTime;
    }

    public static bool IsStarted()
    {
        return currentSession != null && currentSession.IsStarted;
    }
    public static bool IsFinished()
    {
        return currentSession != null && currentSession.IsFinished;
    }

    public static void CreateSession(string[] playerIds)
    {
        currentSession = CreateNewSession(playerIds);
        // Random selections on timeout re-enter SelectValue as local calls, so the master
        // broadcasts them like any other choice.
        currentSession.RandomSelect += (playerId, data) => instance.SelectValue(playerId, data, null);
    }
    public static void ResetSession(string[] playerIds)
    {
        currentSession.ResetSession(playerIds);
    }
    public static void StartSession()
    {
        currentSession.StartSession();
    }
    public static HashSet<int> AvailableValues()
    {
        return currentSession.AvailableDataValues;
    }


}

public class PickBanTurnSession {

    List<string> playerOrder;
    PickBanPlayerData[] playerData;
    PickBanTurn[] turns;
    int currentTurnIndex;
    bool started;
    bool finished;
    List<int> allowedDataValues;
    HashSet<int> availableDataValues;
    public PickBanTurnSession(string[] playerIds, int[] allowedDataValues, PickBanTurn[] turns)
    {
        randomize = new System.Random();
        this.allowedDataValues = new List<int>(allowedDataValues);
        availableDataValues = new HashSet<int>(allowedDataValues);
        this.playerOrder = new List<string>(playerIds);
        this.playerData = new PickBanPlayerData[playerIds.Length];
        for (int i = 0; i < playerIds.Length; i++)
        {
            playerData[i] = new PickBanPlayerData(playerIds[i], this);
        }

        this.turns = turns;
        for (int i = 0; i < this.turns.Length; i++)
        {
            this.turns[i].SetSession(this,i);
        }
        serializeData = new ExitGames.Client.Photon.Hashtable();


    }

    public PickBanTurn[] Turns
    {
        get
        {
            return turns;
        }
    }

    public int CurrentTurnIndex
    {
        get
        {
            return currentTurnIndex;
        }
        set
        {
            currentTurnIndex = value;
        }
    }
    public float RemainingTurnTime
    {
        get
        {
            return turns[currentTurnIndex].RemainingTurnTime;
        }
        set
        {
            turns[currentTurnIndex].RemainingTurnTime = value;
        }
    }
    public bool IsFinished
    {
        get
        {
            return finished;
        }
    }

    public bool IsStarted
    {
        get
        {
            return started;
        }
    }

    public HashSet<int> AvailableDataValues {
        get {
            return availableDataValues;
        }
    }

    public PickBanPlayerData GetPlayerData(string playerId)
    {
        for (int i = 0; i < playerData.Length; i++)
        {
            if (playerData[i].PlayerId == playerId)
                return playerData[i];

        }
        return null;
    }


    System.Random randomize;
    int GetRandomAvailableDataValue() {

        // Needs at least one available value; with none, Next(0, 0) returns 0 and indexing the
        // empty array throws.
        var keys = availableDataValues.ToArray();

        return keys[randomize.Next(0, keys.Length)];

    }

    public int GetPlayerOrderIndex(string playerId)
    {
        return playerOrder.IndexOf(playerId);
    }


    public void StartSession()
    {
        started = true;
    }

    public void ResetSession(string[] playerIds)
    {
        // Restores the full value set, rebuilds the player data for the new order and copies each
        // turn's TurnTime into RemainingTurnTime. Until this runs, remaining times stay at 0, so
        // Update never counts down or auto-selects.
        playerOrder.Clear();
        availableDataValues.Clear();
        for (int i = 0; i < allowedDataValues.Count; i++)
        {
            availableDataValues.Add(allowedDataValues[i]);
        }
        playerData = new PickBanPlayerData[playerIds.Length];
        for (int i = 0; i < playerIds.Length; i++)
        {
            playerOrder.Add(playerIds[i]);
            playerData[i] = new PickBanPlayerData(playerIds[i], this);
            playerData[i].Reset();
        }

        for (int i = 0; i < turns.Length; i++)
        {
            turns[i].Reset();
        }
        currentTurnIndex = 0;
        started = false;
        finished = false;
    }
    public bool NextTurn()
    {
        if (currentTurnIndex < turns.Length - 1)
        {
            currentTurnIndex++;
            return true;
        }
        return false;
    }

    public void Update(float deltaTime)
    {
        if (started)
        {
            var turn = turns[currentTurnIndex];
            // A turn already at 0 is skipped, so auto-selection happens once per turn. For
            // example, with 10 s and steps of 0.02 s, the countdown crosses 0 after about 500
            // steps.
            if (turn.RemainingTurnTime > 0)
            {
                var nextTime = turn.RemainingTurnTime - deltaTime;

                turn.RemainingTurnTime = nextTime;

                if (turn.RemainingTurnTime <= 0)
                {
                    //Auto-select values when turn is finished
                    for (int i = 0; i < playerOrder.Count; i++)
                    {
                        // Each player index still unselected in this turn gets a random available
                        // value; the captured turn is checked even if one of these selections
                        // advances the session mid-loop.
                        if (turn.BanPickData.ContainsKey(i) && turn.BanPickData[i] == PickBanTurn.PLAYERVALUE_NOTSELECTED)
                        {
                            RandomSelect(playerOrder[i], GetRandomAvailableDataValue());
                        }
                    }

                    turn.RemainingTurnTime = 0;
                }
            }

        }
    }

    private void OnRandomSelect(string playerId, int data)
    {
        if (RandomSelect != null)
            RandomSelect(playerId, data);
    }

    public event Action<string, int> RandomSelect;

    public bool Select(string playerId, int data)
    {

        // The value must still be available, so a value already removed is rejected even if the
        // player has an open slot.
        if (started && availableDataValues.Contains(data))
        {

            var turn = turns[currentTurnIndex];
            // Example: in turn 0, a ban by index 0, choosing 4 stores {0: 4}. The turn then has no
            // open slot, 4 leaves the available set and the session moves to turn 1.
            if (turn.Select(playerOrder.IndexOf(playerId), data))
            {
                if (turn.DisableMirrorSelection)
                {
                    // With mirror selection disabled the value is taken at once, so the other
                    // players in the same turn cannot repeat it.
                    availableDataValues.Remove(data);
                }
                if (turn.IsFinished)
                {
                    if (!turn.DisableMirrorSelection)
                    {
                        foreach (var selectedData in turn.BanPickData.Values)
                        {
                            availableDataValues.Remove(selectedData);
                        }
                    }
                    // NextTurn fails only on the last turn, which marks the session finished and
                    // leaves the index there.
                    if (!finished)
                        finished = !NextTurn();
                }
                return true;
            }
        }
        return false;
    }



    public bool IsPlayersTurn(string playerId)
    {
        var turn = turns[currentTurnIndex];

        var playerIndex = GetPlayerOrderIndex(playerId);

        return turn.BanPickData.ContainsKey(playerIndex) && turn.BanPickData[playerIndex] == PickBanTurn.PLAYERVALUE_NOTSELECTED;
    }

    ExitGames.Client.Photon.Hashtable serializeData;
    public ExitGames.Client.Photon.Hashtable Serialize()
    {
        
        serializeData.Clear();
        serializeData[0] = currentTurnIndex;
        serializeData[1] = turns[currentTurnIndex].RemainingTurnTime;

        return serializeData;
    }

    public void Deserialize(ExitGames.Client.Photon.Hashtable data)
    {
        if (data == null)
            return;

        // The turn index only moves forward, so an older packet cannot rewind the draft; the
        // remaining time is then written to whichever turn is current.
        if (currentTurnIndex < (int)data[0])
            currentTurnIndex = (int)data[0];

        turns[currentTurnIndex].RemainingTurnTime = (float)data[1];

        
    }

}

public class PickBanPlayerData
{
    string playerId;
    List<int> selectedValues;
    PickBanTurnSession session;

    public PickBanPlayerData(string playerId, PickBanTurnSession session)
    {
        this.playerId = playerId;
        this.selectedValues = new List<int>();
        this.session = session;
    }

    public string PlayerId
    {
        get
        {
            return playerId;
        }
    }
    public float GlobalTime { get; set; }
    public float RemainingGlobalTime { get; set; }

    public void Reset()
    {
        RemainingGlobalTime = GlobalTime;
        selectedValues.Clear();
    }

    public List<int> SelectedPlayerValues(PickBanTurn.TurnType type)
    {
        // selectedValues is one buffer per player, cleared on each call, so a list returned
        // earlier changes as well.
        selectedValues.Clear();
        var playerIndex = session.GetPlayerOrderIndex(playerId);
        for (int i = 0; i < session.Turns.Length; i++)
        {
            var turn = session.Turns[i];
            if (turn.Type == type && turn.BanPickData.ContainsKey(playerIndex))
            {
                // Turns whose slot is still open contribute PLAYERVALUE_NOTSELECTED (-1), so the
                // result can contain -1 before the draft ends.
                selectedValues.Add(turn.BanPickData[playerIndex]);
            }
        }
        return selectedValues;
    }
}

public class PickBanTurn
{
    public enum TurnType {
        Pick,
        Ban
    }
    public const int PLAYERVALUE_UNAVAILABLE = -2;
    public const int PLAYERVALUE_NOTSELECTED = -1;

    PickBanTurnSession session;
    int turnIndex;
    
    

    public PickBanTurn(TurnType turnType, int[] playerIndexes)
    {
        this.Type = turnType;
        BanPickData = new Dictionary<int, int>();
        for (int i = 0; i < playerIndexes.Length; i++)
        {
            BanPickData.Add(playerIndexes[i], PLAYERVALUE_NOTSELECTED);
        }
    }
    public float TurnTime { get; set; }
    public float RemainingTurnTime { get; set; }
    public Dictionary<int,int> BanPickData { get; set; }
    public TurnType Type { get; set; }
    public bool IsFinished
    {
        get
        {
            return BanPickData.ContainsValue(PLAYERVALUE_NOTSELECTED) == false;
        }
    }
    public bool IsActive
    {
        get
        {
            return session.CurrentTurnIndex == turnIndex;
        }
    }
    public bool DisableMirrorSelection { get; set; }

    public void SetSession(PickBanTurnSession session, int turnIndex)
    {
        this.session = session;
        this.turnIndex = turnIndex;
    }

    public void Reset()
    {
        RemainingTurnTime = TurnTime;
        // Keys are copied to a list first so that the loop does not enumerate the dictionary it
        // writes to.
        var playerIndexes = BanPickData.Keys.ToList();
        foreach (var id in playerIndexes)
        {
            BanPickData[id] = PLAYERVALUE_NOTSELECTED;
        }
    }

    public bool Select(int playerIndex, int data)
    {

        // Each slot can be filled once: a second choice by the same player, a player outside this
        // turn or negative data returns false, so a stored value can never equal a sentinel.
        if (BanPickData.ContainsKey(playerIndex) && BanPickData[playerIndex] == PLAYERVALUE_NOTSELECTED && data >= 0)
        {
            BanPickData[playerIndex] = data;
            return true;
        }
        return false;
    }

    public int GetPlayerValue(string playerId)
    {
        var playerIndex = session.GetPlayerOrderIndex(playerId);
        // PLAYERVALUE_UNAVAILABLE (-2) means the player has no slot in this turn, as distinct from
        // -1 for a slot still open.
        return BanPickData.ContainsKey(playerIndex) ? BanPickData[playerIndex] : PLAYERVALUE_UNAVAILABLE;
    }


}
