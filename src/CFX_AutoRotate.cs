using UnityEngine;

public class CFX_AutoRotate : MonoBehaviour
{
	public
	Vector3 rotation;
	public
	Space space = Space.Self;
	
	// Update is called once per frame
	void Update ()
	{
		// Rotation is scaled by deltaTime, giving a frame-rate-independent rate per second.
		transform.Rotate (rotation * Time.deltaTime, space);
	}
}
