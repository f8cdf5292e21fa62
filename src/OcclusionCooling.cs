/*
 * Shows or hides a set of objects depending on this object's horizontal distance from the player
 * camera. A coroutine checks every second, or every 0.2 seconds once the game has finished, and
 * the camera's reset and fast-move events force an immediate check. Objects are toggled only when
 * the state changes, with isCooled remembering the last state.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class OcclusionCooling : MonoBehaviour {


	[SerializeField]
	private float cameraDistanceOffsetRight;
	[SerializeField]
	private float cameraDistanceOffsetLeft;


	[SerializeField]
	private GameObject[] cooledObjects;

	bool isCooled;
	private float cameraDistance;
	private float ortograpicSize;
	private int currentPass = 0;
	private Coroutine coolingRutine;
	int maxPasses = 20;
	WaitForSeconds rutineWaitObject = new WaitForSeconds(1.0f);

	// Use this for initialization
	void Start() {
		// OnEnable has already started the routine; it is started here only when it did not run.
		if (coolingRutine == null) {
			coolingRutine = StartCoroutine(CoolingRutine());
		}
		PlayerCamera.Instance.onCameraReset.AddListener(CoolObjects);
		PlayerCamera.Instance.onFastMove.AddListener(CoolObjects);

	}

	private void OnDestroy() {
		if (PlayerCamera.Instance != null) {
			PlayerCamera.Instance.onCameraReset.RemoveListener(CoolObjects);
			PlayerCamera.Instance.onFastMove.RemoveListener(CoolObjects);
		}
	}


	/// <summary>
	/// Clearing the handle lets OnEnable start a fresh routine when the object is enabled again.
	/// </summary>
	private void OnDisable() {
		if (coolingRutine != null) {
			StopCoroutine(coolingRutine);
			coolingRutine = null;
		}
	}

	private void OnEnable() {
		if (coolingRutine == null) {
			coolingRutine = StartCoroutine(CoolingRutine());
		}
	}

	IEnumerator CoolingRutine() {
		yield return rutineWaitObject;
		while (true) {
			CoolObjects();
			if (GameManager.GameState != GameManager.PlayerGameState.Finished) {
				yield return rutineWaitObject;
			} else {
				yield return new WaitForSeconds(0.2f);
			}
		}
	}


	private void CoolObjects() {
		if (PlayerCamera.Instance != null) {

			// Half the view width is recomputed only when the zoom changes.
			if (ortograpicSize != PlayerCamera.Instance.CurrentPlayerCamera.orthographicSize) {
				var camDistance = (transform.position - PlayerCamera.Instance.transform.position).z;
				cameraDistance = PlayerCamera.Instance.transform.position.x - PlayerCamera.Instance.CurrentPlayerCamera.ViewportToWorldPoint(new Vector3(0, 0, camDistance)).x;
				ortograpicSize = PlayerCamera.Instance.CurrentPlayerCamera.orthographicSize;
			}

			// Positive when the object is left of the camera.
			float horizontalDistance = PlayerCamera.Instance.transform.position.x - transform.position.x;
			// Objects stay active up to cameraDistance plus the right offset ahead of the camera,
			// and plus the left offset behind it. Example: half width 8 and right offset 2 keep
			// objects up to 10 units ahead active.
			if ((horizontalDistance <= 0 && horizontalDistance > -(cameraDistance + cameraDistanceOffsetRight)) || (horizontalDistance >= 0 && horizontalDistance < cameraDistance + cameraDistanceOffsetLeft)) {
				if (isCooled) {
					for (int i = 0; i < cooledObjects.Length; i++) {
						cooledObjects[i].SetActive(true);
					}
					isCooled = false;
				}
			} else {
				if (isCooled == false) {
					for (int i = 0; i < cooledObjects.Length; i++) {
						cooledObjects[i].SetActive(false);
					}
					isCooled = true;
				}
			}
		}
	}
}
