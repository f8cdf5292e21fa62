/*
 * Caches the user's rank-path checkpoints and tracks how many are newly reached. LoadRankPath
 * requests the list through GetUserRankPath only when the cache is older than the given update
 * time or the season changed. It then rebuilds Items from the result, counts the reached
 * checkpoints and compares that count with the last acknowledged count, which DismissNewFlag
 * updates. Both methods save the user through LoggedUser.Current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RankPath
{
    public enum RankPathCheckpointRewardType
    {
        None,
        Brocoins,
        Item,
        Ability
    }

    [Serializable]
    public class Checkpoint
    {
        public int Index { get; set; }
        public int RequiredRank { get; set; }
        public bool Reached { get; set; }
        public RankPathCheckpointRewardType RewardType { get; set; }
        public int RewardBrocoins { get; set; }
        public string RewardItem { get; set; }
    }

    public RankPath()
    {
        Items = new List<Checkpoint>();
        // DateTime.MinValue makes the first LoadRankPath call load for any later update time.
        LastUpdate = DateTime.MinValue;
        isLoading = false;
    }

    public List<Checkpoint> Items { get; set; }
    public DateTime LastUpdate { get; set; }
    public bool NewRankPath { get; set; }
    public bool NewCheckpointsReached { get; set; }
    public int LastReachedCheckpointCount { get; set; }
    public int NewReachedCheckpointCount { get; set; }
    public int Season { get; set; }

    public void DismissNewFlag()
    {
        NewRankPath = false;
        NewCheckpointsReached = false;
        // Acknowledging copies the current reached count, so the next load flags only checkpoints
        // beyond it.
        LastReachedCheckpointCount = NewReachedCheckpointCount;
        LoggedUser.Current.SaveUser();
    }

    public bool IsRankCheckpoint(int rank)
    {
        for (int i = 0; i < Items.Count; i++)
        {
            if (Items[i].RequiredRank == rank)
                return true;
        }
        return false;
    }

    bool isLoading;

    //Only update if the rank path has not been checked yet, was checked before the last update or belongs to another season
    public void LoadRankPath(int season, DateTime lastUpdate)
    {

        // isLoading blocks overlapping requests and is cleared in the callback whether or not the
        // result was usable; an error leaves LastUpdate unchanged, so the next call retries.
        if (!isLoading)
        {
            if (LastUpdate < lastUpdate || season != Season)
            {
                isLoading = true;
                // The result must be an array of objects with reached, requiredrank, type,
                // rewardbrocoins and rewarditem fields; numbers are cast to int, and type is cast
                // to the reward enum.
                AzureServiceManager.GetUserRankPath(delegate (AzureServiceResult result) {
                    if (!result.HasError)
                        if (result.Result.IsArray)
                        {
                            bool updateInventory = false;
                            LastUpdate = lastUpdate;
                            if (season != Season)
                            {
                                Season = season;
                                NewRankPath = true;
                                NewCheckpointsReached = true;
                                // A new season marks the whole path as new and resets the
                                // acknowledged count to 1.
                                LastReachedCheckpointCount = 1;
                            }


                            Items.Clear();
                            NewReachedCheckpointCount = 0;
                            for (int i = 0; i < result.Result.list.Count; i++)
                            {
                                var awardItem = result.Result.list[i];
                                Items.Add(new Checkpoint()
                                {
                                    Index = i,
                                    Reached = awardItem["reached"].b,
                                    RequiredRank = (int)awardItem["requiredrank"].n,
                                    RewardType = (RankPathCheckpointRewardType)((int)awardItem["type"].n),
                                    RewardBrocoins = (int)awardItem["rewardbrocoins"].n,
                                    RewardItem = awardItem["rewarditem"].str
                                });
                                if (Items[i].Reached)
                                {
                                    NewReachedCheckpointCount++;
                                    //Force inventory reload if is the first time reaching this checkpoint with item reward
                                    if (LastReachedCheckpointCount < NewReachedCheckpointCount)
                                    {
                                        if (Items[i].RewardType == RankPathCheckpointRewardType.Item || Items[i].RewardType == RankPathCheckpointRewardType.Ability)
                                        {
                                            updateInventory = true;
                                        }
                                    }
                                }
                            }

                            // Any difference, including fewer reached than acknowledged, raises
                            // the flag.
                            if (LastReachedCheckpointCount != NewReachedCheckpointCount)
                            {
                                NewCheckpointsReached = true;
                            }
                            LoggedUser.Current.SaveUser();
                            LoggedUser.Current.onRankPathUpdate.Invoke();
                            if (updateInventory)
                                Store.ReloadUserInventory();
                        }
                    isLoading = false;
                });

            }
        }
    }

}
