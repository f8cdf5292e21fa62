/*
 * Exposes an inspector-set follow distance and its AIPlayerController.FollowDistanceType
 * read-only, so other components can read how an AI follows but not change it.
 */
using UnityEngine;

public class AIFollowControl : MonoBehaviour
{
    [SerializeField]
    private float followDistance;
    [SerializeField]
    private AIPlayerController.FollowDistanceType followDistanceType;

    public AIPlayerController.FollowDistanceType FollowType
    {
        get { return followDistanceType; }
    }

    public float FollowDistance
    {
        get { return followDistance; }
    }
}
