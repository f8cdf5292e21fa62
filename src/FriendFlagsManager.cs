/*
 * Places pooled flag objects on the generated ground, one at the longest run distance of each
 * friend who is active in the season and has run. ResetFlags must run first: it recycles existing
 * flags, rebuilds the list sorted by ascending distance and rewinds the cursor. NewBlockGenerated
 * then moves that cursor forward, placing a flag for each friend whose distance falls before the
 * next block starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendFlagsManager : MonoBehaviour {

    public static List<UserFriends.UserFriend> SortedFriends
    {
        get
        {
            return instance.sortedFriends;
        }
    }

    private static FriendFlagsManager instance;
    private FriendDistanceComparer friendComparer = new FriendDistanceComparer();
    private List<UserFriends.UserFriend> sortedFriends = new List<UserFriends.UserFriend>();
    /// <summary>
    /// Index of the next friend in sortedFriends that has no flag yet; it only moves forward until
    /// ResetFlags sets it back to 0.
    /// </summary>
    private int processingFlagIndex = 0;
    private ObjectPool friendRunFlagObjectPool;
    public GameObject friendRunFlag;

    void Awake()
    {
        instance = this;
        friendRunFlagObjectPool = new ObjectPool(friendRunFlag,5);
    }

    public void NewBlockGenerated(IWorldBlock block)
    {
        if (sortedFriends.Count > 0)
        {
            // The list is sorted ascending, so the loop stops at the first friend beyond this
            // block; e.g. distances 120 and 300 with the next block at 250 place one flag and
            // leave the cursor at 1.
            while (processingFlagIndex < sortedFriends.Count && sortedFriends[processingFlagIndex].LongestRunDistance < block.NextBlockAt.x)
            {
                Vector3 position = WorldBlock.GetGroundPosition(block, sortedFriends[processingFlagIndex].LongestRunDistance);
                GameObject flagObject = friendRunFlagObjectPool.GetObjectFromPool();
                flagObject.transform.SetParent(transform);
                flagObject.transform.position = position;
                processingFlagIndex++;
            }
        }
    }

    public void ResetFlags()
    {
        // With Friends null nothing is reset, so the old flags, list and cursor stay as they were.
        if (LoggedUser.Current.Friends != null)
        {
            PooledObject[] componentsInChildren = GetComponentsInChildren<PooledObject>();
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                componentsInChildren[i].RecycleObject();
            }
            sortedFriends.Clear();
            string[] userFriendsIds = LoggedUser.Current.Friends.GetUserFriendsIds();
            for (int j = 0; j < userFriendsIds.Length; j++)
            {
                UserFriends.UserFriend userFriend = LoggedUser.Current.Friends[userFriendsIds[j]];
                // Friends with no recorded run (distance 0 or less) get no flag.
                if (userFriend.IsActiveInSeason && userFriend.LongestRunDistance > 0f)
                {
                    sortedFriends.Add(userFriend);
                }
            }
            sortedFriends.Sort(friendComparer);
            processingFlagIndex = 0;
        }
    }

    private class FriendDistanceComparer : Comparer<UserFriends.UserFriend>
    {
        public override int Compare(UserFriends.UserFriend x, UserFriends.UserFriend y)
        {
            return x.LongestRunDistance.CompareTo(y.LongestRunDistance);
        }
    }
}
