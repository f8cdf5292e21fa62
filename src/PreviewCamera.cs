/*
 * Keyboard preview controls. Start applies the block recycling and menu switches and remembers the
 * main camera's size. Each frame, Q and E zoom Camera.main, R restores the remembered size, T
 * recentres this object and resets the map, Y only resets the map, L toggles
 * PlayerCamera.FollowPlayer, and the axes pan this object.
 */
using UnityEngine;

public class PreviewCamera : MonoBehaviour
{
	public GameObject mainUIContainer;

	private Camera camera;

	public float cameraSpeed;
	public float zoomSpeed;

	public bool disableBlockRecycling;
	public bool disableMenu;

	private float resetZoom;

	private void Start()
	{
		MapGenerator.DisableBlockRecycling = disableBlockRecycling;
		mainUIContainer.gameObject.SetActive(!disableMenu);
		resetZoom = Camera.main.orthographicSize;
	}

	// Update is called once per frame
	private void Update()
	{
		if (Input.GetKey(KeyCode.Q))
		{
			// Zoom changes by zoomSpeed once per frame while the key is held, without scaling by
			// frame time.
			Camera.main.orthographicSize += zoomSpeed;
		}
		if (Input.GetKey(KeyCode.E))
		{
			Camera.main.orthographicSize -= zoomSpeed;
		}
		if (Input.GetKey(KeyCode.R))
		{
			Camera.main.orthographicSize = resetZoom;
		}

		if (Input.GetKeyDown(KeyCode.T))
		{
			this.gameObject.transform.position = new Vector3(0.0f, 0.0f, gameObject.transform.position.z);
			MapGenerator.Instance.Reset();
		}
		if (Input.GetKeyDown(KeyCode.Y))
		{
			MapGenerator.Instance.Reset();
		}

		if (Input.GetKeyDown(KeyCode.L))
		{
			// While FollowPlayer is true, PlayerCamera.Update rewrites its camera's position every
			// frame.
			PlayerCamera.FollowPlayer = !PlayerCamera.FollowPlayer;
		}

		var x = Input.GetAxis("Horizontal");
		var y = Input.GetAxis("Vertical");

		// Moves by axis value times cameraSpeed each frame, without scaling by frame time.
		gameObject.transform.position += new Vector3(x * cameraSpeed, y * cameraSpeed, 0.0f);
	}

	private void FixedUpdate()
	{

	}

}
