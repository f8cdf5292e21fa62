/*
 * Holds one match's data: each player's id, name, rank, wins and two abilities, plus run time,
 * distance and coins.
 */
using System;
using UnityEngine;

public class MatchInfo
{
    // Local player
    public String PlayerId { get; set; }
    public String PlayerName { get; set; }
    public int PlayerRank { get; set; }
    public int PlayerWins { get; set; }
    public BaseAbility.AbilityTypes UsedAbility1 {get; set;}
    public BaseAbility.AbilityTypes UsedAbility2 { get; set; }

    // Remote player
    public String Player2Id { get; set; }
    public String Player2Name { get; set; }
    public int Player2Rank { get; set; }
    public int Player2Wins { get; set; }
    public BaseAbility.AbilityTypes Player2UsedAbility1 { get; set; }
    public BaseAbility.AbilityTypes Player2UsedAbility2 { get; set; }

    // Match results
    public float RunTime { get; set; }
    public float Distance { get; set; }
    public int Brocoins { get; set; }

    /// <summary>
    /// Looks up a name by matching either player slot, checking the local player first, and returns
    /// an empty string for an unknown id.
    /// </summary>
    public string GetPlayerName(string playerId)
    {
        if (PlayerId == playerId)
        {
            return PlayerName;
        }
        else if (Player2Id == playerId)
        {
            return Player2Name;
        }

        return String.Empty;
    }
}
