/*
 * Tags an obstacle as either a killing or a slowing object.
 */
using UnityEngine;

public class ObstacleObject : MonoBehaviour {

	public enum ObstacleType {
		KillerObject,
		SlowObject
	}

	public ObstacleType obstacleType;



}
