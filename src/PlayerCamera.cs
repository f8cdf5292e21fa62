/*
 * Drives one scene camera, reachable through the static Instance. Each frame, Update either
 * follows, runs a navigation, or leaves the camera still. When following, it tracks the local
 * player; with no local player it centres on the first two players and zooms with the distance
 * between them. The navigate methods clear FollowPlayer and ease the position, and optionally the
 * orthographic size, to a target over navigateTime along navigateCurve; Reset returns to
 * following. FixedUpdate watches for sudden jumps to raise onFastMove, and
 * IsTransformInFieldOfView tests horizontal visibility against a cached half-width.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
	/// <summary>
	/// This flag is static and shared, so other code such as the blink ability and the preview
	/// camera can switch following on and off.
	/// </summary>
	public static bool FollowPlayer { get; set; }

	private static PlayerCamera instance;
	public static PlayerCamera Instance { get { return instance; } }
	/// <summary>
	/// Caches the orthographic size for which cameraDistance, the half visible width, was last
	/// computed.
	/// </summary>
	private float ortograpicSize;
	private float cameraDistance;

	[SerializeField]
	private bool animateSize;
	[SerializeField]
	private CameraSet[] cameraSets;

	private Camera camera;
	public Camera CurrentPlayerCamera { get { return camera; } }

	/// <summary>
	/// Stays true while a navigation is being animated in Update.
	/// </summary>
	private bool navigateToSet;

	[SerializeField]
	private float navigateTime;
	/// <summary>
	/// Copy of the inspector navigateTime, restored after each navigation, skip or reset so a
	/// one-off travel time does not persist.
	/// </summary>
	private float initilizedNavigateTime;

	private float navigateTimeCurrent;
	[SerializeField]
	private AnimationCurve navigateCurve;

	private Vector3 navigationStartPoint;
	private Vector3 navigationEndPoint;
	private float navigationStartSize;
	private float navigationEndSize;

	[SerializeField]
	private float zoomingCoeficient;
	[SerializeField]
	private float zoomingSpeed;
	[SerializeField]
	private float spectatorCameraFollowSpeedCoeficient;

	[SerializeField]
	private float fastMoveDistance;
	/// <summary>
	/// Seconds since fastMoveLastPosition was last moved.
	/// </summary>
	private float fastMoveTime;
	private Vector3 fastMoveLastPosition;

	public UnityEngine.Events.UnityEvent onCameraReset;
	public UnityEngine.Events.UnityEvent onFastMove;

	private void Awake()
	{
		instance = this;

		FollowPlayer = true;
		camera = GetComponent<Camera>();
		// Called after FollowPlayer is set, and clears it again, so the camera starts on set 0
		// instead of following.
		NavigateCameraToSet(0);
		initilizedNavigateTime = navigateTime;
	}

	/// <summary>
	/// Moves the camera into desired position
	/// </summary>
	private void Update()
	{
		if (FollowPlayer)
		{
			transform.position = GetTrackingPosition();
		}
		else if (navigateToSet)
		{
			// For example, with navigateTime 2 and 0.5 seconds elapsed, the curve is evaluated at
			// 0.25 to blend from the start to the end point.
			if (navigateTime > navigateTimeCurrent)
			{
				var lerpValue = navigateCurve.Evaluate(navigateTimeCurrent / navigateTime);
				this.transform.position = navigationStartPoint + (navigationEndPoint - navigationStartPoint) * lerpValue;
				
				// Without animateSize, the size snaps to the end size on the first frame.
				if(animateSize)
					this.camera.orthographicSize = navigationStartSize + (navigationEndSize - navigationStartSize) * lerpValue;
				else if(this.camera.orthographicSize != navigationEndSize)
					this.camera.orthographicSize = this.navigationEndSize;

				Canvas.ForceUpdateCanvases();
				navigateTimeCurrent += Time.deltaTime;
			}
			else
			{
				navigateTime = this.initilizedNavigateTime;
				navigateToSet = false;
			}
		}
	}

	private void FixedUpdate()
	{
		// The distance is measured from the last reference point. For example, with
		// fastMoveDistance 10, moving 12 away within 0.5 seconds of the last reset raises
		// onFastMove. Drifting that far over 3 seconds only moves the reference point.
		var distance = (transform.position - fastMoveLastPosition).magnitude;

		fastMoveTime += Time.fixedDeltaTime;
		if (distance > fastMoveDistance)
		{
			if (fastMoveTime < 1.0f)
				onFastMove.Invoke();

			fastMoveTime = 0;
			fastMoveLastPosition = transform.position;
		}
	}

	private Vector3 GetTrackingPosition()
	{
		if (GameManager.MyPlayer != null)
		{
			return new Vector3(GameManager.MyPlayer.transform.position.x, GameManager.MyPlayer.transform.position.y, transform.position.z);
		}
		// This spectator path reads the first two entries of AllPlayers.
		var player1 = GameManager.AllPlayers[0];
		var player2 = GameManager.AllPlayers[1];
		if (player1 != null && player2 != null)
		{
			var offsetPosition = player2.transform.position - player1.transform.position;
			// Eases the size toward cameraSets[0].Size plus separation divided by
			// zoomingCoeficient. For example, with base 5, separation 20 and coefficient 4, the
			// target is 10. From 6, at speed 2 and a 0.1 second frame, the size grows by 0.8.
			camera.orthographicSize += (cameraSets[0].Size +  offsetPosition.magnitude / zoomingCoeficient - camera.orthographicSize) * zoomingSpeed * Time.deltaTime;
			var center = player1.transform.position + (offsetPosition/2.0f);
			var distance = this.transform.position - new Vector3(center.x, center.y, this.transform.position.z);
			// The step is the remaining gap divided by the coefficient, so with 10 the camera
			// covers a tenth of the gap each frame.
			return Vector3.MoveTowards(this.transform.position, new Vector3(center.x, center.y, this.transform.position.z), distance.magnitude / spectatorCameraFollowSpeedCoeficient);
		}
		// If either player is missing, the camera is held at set 0's position.
		return cameraSets[0].Position;
	}

	public static void SetCameraPosition(Vector3 position)
	{
		// Keeps the camera's own z, so only x and y are taken from the argument.
		instance.transform.position = new Vector3(position.x, position.y, instance.transform.position.z);
	}

	/// <summary>
	/// Resets the camera position.
	/// </summary>
	public void Reset()
	{
		Reset(GuiGameController.Instance.spawnPosition);
	}

	public void Reset(Vector2 position)
	{
		// Update checks FollowPlayer first, so a navigation still in progress is ignored from here
		// on, though navigateToSet is left as it is.
		camera.orthographicSize = cameraSets[0].Size;
		this.transform.position = new Vector3(position.x, position.y, this.transform.position.z);
		FollowPlayer = true;
		navigateTime = this.initilizedNavigateTime;
		MapGenerator.Instance.UpdateBackgroundLayers();
		onCameraReset.Invoke();
	}

	/// <summary>
	/// Navigates the camera to desired set.
	/// </summary>
	/// <param name="cameraSet">Camera set.</param>
	public void NavigateCameraToSet(int cameraSet)
	{
		navigateTimeCurrent = 0;
	
		var set = cameraSets[cameraSet];
		navigationStartPoint = this.transform.position;
		navigationEndPoint = set.Position;
		navigationStartSize = camera.orthographicSize;
		navigationEndSize = set.Size;

		// A set that does not animate is applied at once through ReactivateLastCameraSet, which
		// uses the end point and size just stored.
		if (set.Animate)
		{
			navigateToSet = true;
		}
		else
		{
			navigateToSet = false;
			ReactivateLastCameraSet();
		}
		FollowPlayer = false;
	}

	public void NavigateCameraToPosition(Vector3 position)
	{
		navigateTimeCurrent = 0;
	
		navigationStartPoint = this.transform.position;
		navigationEndPoint = new Vector3(position.x, position.y, this.transform.position.z);
		navigationStartSize = camera.orthographicSize;
		// The end size equals the start size, so this navigation never changes the zoom.
		navigationEndSize = this.camera.orthographicSize;

		navigateToSet = true;
		FollowPlayer = false;
	}

	public void NavigateCameraToSpawnPosition(float travelTime)
	{
		// Jumps instantly to 2 units right and up of spawn, then travels to 6 right over
		// travelTime. navigateTime has to be set after the skip because the skip restores the
		// default.
		NavigateCameraToPosition(GameManager.Current.spawnPosition + new Vector3(2, 2, 0));
		SkipCameraNaviateAnimation();

		navigateTime = travelTime;
		NavigateCameraToPosition(GameManager.Current.spawnPosition + new Vector3(6, 2, 0));
	}

	/// <summary>
	/// Skips the camera naviation and sets the camera position to destination.
	/// </summary>
	public void SkipCameraNaviateAnimation()
	{
		// Does nothing unless a navigation is running.
		if (navigateToSet)
		{
			navigateToSet = false;
			navigateTime = this.initilizedNavigateTime;
			SetCameraPosition(navigationEndPoint);
			camera.orthographicSize = navigationEndSize;
		}
	}

	public void ReactivateLastCameraSet()
	{
		FollowPlayer = false;
		// Applies the stored end point and size directly; the stored point's z is ignored.
		SetCameraPosition(navigationEndPoint);
		camera.orthographicSize = navigationEndSize;
	}

	/// <summary>
	/// Determines whether any transform is in the field of view of the current camera.
	/// </summary>
	/// <returns><c>true</c> if this instance is in camera's view the specified transform; otherwise, <c>false</c>.</returns>
	/// <param name="transform">Transform.</param>
	/// <param name="leftRightOffset">Left right offset. Added to both sides of the view field.</param>
	public bool IsTransformInFieldOfView(Transform transform, float leftRightOffset)
	{
		// Recomputes the half-width only when the zoom has changed. It is the camera's x minus the
		// world x of the viewport's left edge, at the transform's depth.
		if (ortograpicSize != Instance.CurrentPlayerCamera.orthographicSize)
		{
			var distance = (transform.position - Instance.transform.position).z;
			cameraDistance = Instance.transform.position.x - Instance.CurrentPlayerCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, distance)).x;
			ortograpicSize = Instance.CurrentPlayerCamera.orthographicSize;
		}

		// For example, with a half-width of 8 and an offset of 1, an object 8.5 right of the
		// camera is inside, but one 9 to the left is not, because the bound is strict.
		var objectOffset = Instance.transform.position.x - transform.position.x;
		return (objectOffset <= 0 && objectOffset > -(cameraDistance + leftRightOffset)) ||
            (objectOffset >= 0 && objectOffset < (cameraDistance + leftRightOffset));
	}
}

/// <summary>
/// Inspector data for one camera preset: a position, an orthographic size, and whether moving to it
/// is animated.
/// </summary>
[System.Serializable]
public class CameraSet
{
	[SerializeField]
	private Vector3 position;
	[SerializeField]
	private float size;
	[SerializeField]
	private bool animate;
	public Vector3 Position { get { return position; } set { position = value; } }
	public float Size { get { return size; } set { size = value; } }
	public bool Animate { get { return animate; } set { animate = value; } }
}
