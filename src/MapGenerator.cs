/*
 * Builds an endless side-scrolling world from pooled prefab sections and keeps parallax background
 * layers in step with it. Awake creates one pool per section prefab. Reset reseeds Unity's Random
 * and clears everything back to the start. FixedUpdate then appends blocks ahead of the camera,
 * each one attached at the previous block's NextBlockAt. The next section group is drawn from a
 * shuffled 100-slot bag whose shares follow a progress curve over generated distance, and each new
 * block also extends the background layers and may move a checkpoint; Update moves the background
 * containers each frame from the camera position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
 
public class MapGenerator : MonoBehaviour {
	private static MapGenerator instance;
	[SerializeField]
	private Camera camera;
	/// <summary>
	/// Random is reseeded from this only in Awake and Reset, so changing it mid-run has no effect
	/// until the next Reset.
	/// </summary>
	public int generatorSeed;
	public bool updateGeneratorSeed = false;
	public float pregenerateDistance;
	/// <summary>
	/// Horizontal distance from the camera centre to the left edge of its view, which is half the
	/// visible width; FixedUpdate refreshes it only when the orthographic size drifts by more than
	/// ortograpicSizeChangeTreshold.
	/// </summary>
	private float cameraDistance;
	private float ortograpicSize;
	public float ortograpicSizeChangeTreshold;
	/// <summary>
	/// X position where the next world block will start; blocks are added until it lies more than
	/// cameraDistance plus pregenerateDistance ahead of the camera.
	/// </summary>
	public float generatedDistance;
	public AnimationCurve wolrdBuildingLvlProgress;
	/// <summary>
	/// Generated distance at which the progress curve is sampled at input 1; only the curve's
	/// output is clamped, not this ratio.
	/// </summary>
	public float maxLvlProgressDistance;
	public SectionGroup[] worldBuildingSectionGroups;
	/// <summary>
	/// Generated distance between rebuilds of the group bag; at 0 the bag is rebuilt before every
	/// block.
	/// </summary>
	public float levelProgressPeriod = 0;
	public GeneratedWorldBlockUnityEvent onBlockGenerated;
	public UnityEvent onTutorialFinished;
	public UnityEvent onGeneratorReset;
	public GameObject[] tutorialBuildingBlocks;
	public bool enableTestGenerator;
	public bool enableTutorialGenerator;
	public GameObject testSectionObject;
	public float minCheckpointDistance;
	public float maxCheckpointDistance;
	public GameObject lastCheckpointObject;
	public GameObject newCheckpointObject;
	public bool enableBackgroundLayers;
	public float minBackgroundGeneratorRatio;
	public BackgorundParalaxLayer[] backgroundLayers;
	private ObjectPool testSectionObjectPool;
	private float levelProgressPeriodCurrent = 0;
	private List<ObjectPool> tutorialWolrdBlockPools;
	private  List<List<ObjectPool>> worldBlockPools;
	private List<List<ObjectPool>> backgroundPools;
	private IWorldBlock lastGeneratedBlock;
	private GameObject worldObjectContainer;
	private int sectionGroupRandomBagCursor;
	/// <summary>
	/// 100 slots, so a group's percentage share becomes that many entries.
	/// </summary>
	private int[] sectionGroupRandomBag = new int[100];
	private float lastCheckpoint;
	private float nextCheckpoint;

	private bool generateStart = true;
	private int lastTutorialStep;
	private int tutorialStep = 0;
	/// <summary>
	/// Blocks requested through GenerateBlock(); these are built even when generation is disabled
	/// or the tutorial is on.
	/// </summary>
	private int generateBlockCount = 0;


	public static MapGenerator Instance {
		get { return instance; }
	}
		
	public static bool DisableBlockRecycling { get; set; }
	public static bool DisableMapGenerator { get; set; }

	public static bool TutorialBlockRepeated { get; private set; }

	/// <summary>
	/// Pool lists are indexed like the inspector arrays: worldBlockPools[i][j] belongs to
	/// worldBuildingSectionGroups[i].wolrdBuildingSections[j], and backgroundPools[i][j] to
	/// backgroundLayers[i].backgroundBuildingSections[j]. Indices chosen later are used on both.
	/// </summary>
	void Awake () {
		worldObjectContainer = new GameObject("world-object-container");
		instance = this;

		Random.seed = generatorSeed;

		worldBlockPools = new List<List<ObjectPool>>();
		tutorialWolrdBlockPools = new List<ObjectPool>();

		for (int i = 0; i < tutorialBuildingBlocks.Length; i++) {
			tutorialWolrdBlockPools.Add(new ObjectPool(tutorialBuildingBlocks[i],1));
		}

		for (int i = 0; i < worldBuildingSectionGroups.Length; i++) {
			worldBlockPools.Add(new List<ObjectPool>());
		
			for (int j = 0; j < worldBuildingSectionGroups[i].wolrdBuildingSections.Length; j++) {
				worldBlockPools[i].Add(new ObjectPool(worldBuildingSectionGroups[i].wolrdBuildingSections[j], 2));
			}
		}

		if (enableTestGenerator) {
			testSectionObjectPool = new ObjectPool(testSectionObject, 5);
		}

		var backgroundContainer = new GameObject("background-object-container");
		backgroundPools = new List<List<ObjectPool>>();

		// Each layer gets its own container under one parent, so moving that container in
		// UpdateBackgroundLayers shifts all of the layer's blocks at once.
		for (var i = 0; i < backgroundLayers.Length; i++) {
			backgroundLayers[i].BackgroundContainer = new GameObject("background-layer-" + i);
			backgroundLayers[i].BackgroundContainer.transform.SetParent(backgroundContainer.transform);
			backgroundPools.Add(new List<ObjectPool>());

			for (int j = 0; j < backgroundLayers[i].backgroundBuildingSections.Length; j++) {
				backgroundPools[i].Add(new ObjectPool(backgroundLayers[i].backgroundBuildingSections[j], 5));
			}
		}
	}

	// Update is called once per frame
	void Update () {
		UpdateBackgroundLayers();
	}

	public void UpdateBackgroundLayers() {
		for (var i = 0; i < backgroundLayers.Length; i++) {
			var layer = backgroundLayers[i];
			// MovingRatio 0 makes the layer follow the camera fully and 1 leaves it fixed in the
			// world. Example: camera x 10 with ratio 0.25 gives 7.5 plus CameraOffset.x.
			var horizontal = ((1f - layer.MovingRatio) * camera.transform.position.x) + layer.CameraOffset.x;

			// Vertical parallax builds up from the camera's change since the last frame, not from
			// its absolute height.
			var delta = camera.transform.position.y - layer.LastVerticalPosition;

			// A limit of 0 means unlimited; MaxVerticalMoveDown works as a lower bound through
			// Mathf.Max.
			if (delta > 0) {
				if (layer.MaxVerticalMoveUp != 0) {
					layer.VerticalMove = Mathf.Min(layer.VerticalMove + (delta * layer.MovingRatio), layer.MaxVerticalMoveUp);
				} else {
					layer.VerticalMove = layer.VerticalMove + (delta * layer.MovingRatio);
				}
			} else if (delta < 0) {
				if (layer.MaxVerticalMoveDown != 0) {
					layer.VerticalMove = Mathf.Max(layer.VerticalMove + (delta * layer.MovingRatio), layer.MaxVerticalMoveDown);
				} else {
					layer.VerticalMove = layer.VerticalMove + (delta * layer.MovingRatio);
				}
			}
				

			// VerticalMove is subtracted, so a layer with MovingRatio 0.5 rises 1 unit when the
			// camera rises 2.
			layer.BackgroundContainer.transform.position = new Vector3(horizontal, camera.transform.position.y + layer.CameraOffset.y - layer.VerticalMove, 0);
			layer.LastVerticalPosition = camera.transform.position.y;
		}
	}

	private void FixedUpdate() {
		// The view's left edge is taken at this object's depth through the viewport, and only
		// after a zoom change larger than the threshold.
		if (Mathf.Abs(ortograpicSize - PlayerCamera.Instance.CurrentPlayerCamera.orthographicSize)> ortograpicSizeChangeTreshold) {
			var camDistance = (transform.position - PlayerCamera.Instance.transform.position).z;
			cameraDistance = PlayerCamera.Instance.transform.position.x - PlayerCamera.Instance.CurrentPlayerCamera.ViewportToWorldPoint(new Vector3(0, 0, camDistance)).x;
			ortograpicSize = PlayerCamera.Instance.CurrentPlayerCamera.orthographicSize;
		}


		// Keeps generating until the world edge is far enough ahead of the camera, plus one pass
		// per queued request; in tutorial mode only queued requests generate blocks.
		while ((!DisableMapGenerator && !enableTutorialGenerator && camera.transform.position.x + (cameraDistance + pregenerateDistance)> generatedDistance) || generateBlockCount>0) {
			if (generateBlockCount>0) {
				generateBlockCount--;
			}
			// Rebuilding only after enough distance makes group shares follow the progress curve
			// in steps.
			if (levelProgressPeriodCurrent >= levelProgressPeriod) {
				levelProgressPeriodCurrent = 0;
				CreateSectionGroupRandomBag(GetSectionGroupRepresentations(GetLvlProgress()));
			}

			var sectionGroup = GetNextSectionGroup() ;
			var sectionIndex = Random.Range(0, worldBuildingSectionGroups[sectionGroup].wolrdBuildingSections.Length);

			// The first block after a reset is always section 0 of group 0; at any other time that
			// pair becomes index 1, so the start section is not reused.
			if (generateStart && lastGeneratedBlock == null) {
				sectionGroup = 0;
				sectionIndex = 0;
			} else if (sectionGroup == 0 && sectionIndex == 0) {
				sectionIndex = 1;
			}

			var generatedBlock = GenerateBlock(sectionGroup, sectionIndex);

			// The check uses the block's start x, so the checkpoint goes on the first block
			// starting past nextCheckpoint. The two checkpoint objects swap roles, leaving the
			// previous one in place, and the new one is shown and collidable only in PhotonNetwork
			// offline mode outside the tutorial.
			if (nextCheckpoint < generatedBlock.transform.position.x) {
				var enable = PhotonNetwork.offlineMode && !Instance.enableTutorialGenerator;
				lastCheckpoint = generatedBlock.transform.position.x;
				var tmp = lastCheckpointObject;
				lastCheckpointObject = newCheckpointObject;
				newCheckpointObject = tmp;
				nextCheckpoint = lastCheckpoint + Random.Range(minCheckpointDistance, maxCheckpointDistance);
				newCheckpointObject.transform.position = generatedBlock.transform.position;
				newCheckpointObject.GetComponent<Collider2D>().enabled = enable;
				newCheckpointObject.SetActive(enable);
			}

			// generatedDistance still holds the block's start here, so this adds the block's
			// width.
			levelProgressPeriodCurrent += generatedBlock.NextBlockAt.x - generatedDistance;

			generatedDistance = generatedBlock.NextBlockAt.x;

			var currentAutoRecycle = generatedBlock.transform.GetComponent<AutoRecycle>();
			if (currentAutoRecycle != null) {
				currentAutoRecycle.CoolObject(false);
			}

			onBlockGenerated.Invoke(generatedBlock);

			//Now generate background blocks 
			for (var i = 0; i < backgroundLayers.Length; i++) {
				var backgroundLayer = backgroundLayers[i];
				float backgroundLayerGeneratedDistance = 0;

				if (enableTutorialGenerator) {
					backgroundLayerGeneratedDistance = generatedDistance;
				} else {
					// The layer target is pulled back by the block width scaled by MovingRatio; in
					// tutorial mode it uses the world edge directly.
					backgroundLayerGeneratedDistance = generatedDistance - (generatedBlock.NextBlockAt.x - generatedBlock.transform.position.x) * backgroundLayer.MovingRatio;
				}

				// Adds background blocks until the layer's GeneratedDistance plus CameraOffset.x
				// catches up; with MovingRatio 1 the first term drops out and the layer fills up
				// to the target.
				while (backgroundLayerGeneratedDistance>((backgroundLayerGeneratedDistance - pregenerateDistance)*(1f-backgroundLayer.MovingRatio))
					+ backgroundLayer.GeneratedDistance + backgroundLayer.CameraOffset.x) {
					var backgroundSectionIndex = Random.Range(0, backgroundLayer.backgroundBuildingSections.Length);
					GetBackgroundBlock(i, backgroundSectionIndex);

				}
			}
		}

		// Runs once after the first generation pass following a reset, so the camera resets
		// against freshly built blocks.
		if (generateStart) {
			generateStart = false;
			PlayerCamera.Instance.onCameraReset.Invoke();
		}
	}

	/// <summary>
	/// Takes a pooled background section, puts it in the layer container and chains it after the
	/// layer's previous block; the layer's GeneratedDistance grows by the block's width.
	/// </summary>
	private void GetBackgroundBlock(int layerIndex, int backgroundSectionIndex) {
		var backgroundLayer = backgroundLayers[layerIndex];
		var backgroundObject = backgroundPools[layerIndex][backgroundSectionIndex].GetObjectFromPool();
		var backgroundBlockGenerated = backgroundObject.GetComponent<IWorldBlock>();
		backgroundBlockGenerated.transform.SetParent(backgroundLayer.BackgroundContainer.transform);
		backgroundBlockGenerated.Recreate();

		var backAutorecycle = backgroundBlockGenerated.transform.GetComponent<AutoRecycle>();
		if (backAutorecycle != null) {
			backAutorecycle.CoolObject(false);
		}

		// The first block after a reset starts at the container's current position.
		if (backgroundLayer.LastGeneratedBackgroundBlock == null) {
			backgroundBlockGenerated.SetBlockStart(new Vector2(backgroundLayer.BackgroundContainer.transform.position.x, backgroundLayer.BackgroundContainer.transform.position.y));
		} else {
			// Only layers with horizontal parallax and no vertical limits are snapped to the
			// ground found from the previous block's end.
			if ( backgroundLayer.MovingRatio>0 && backgroundLayer.MaxVerticalMoveDown == 0 && backgroundLayer.MaxVerticalMoveUp == 0) {
				bool exactHit;
				//in world coordinates, we need to move the ground with the distance in x axis
				var horizontalSpaceTomove = (backgroundLayer.LastGeneratedBackgroundBlock.NextBlockAt.x - camera.transform.position.x)* backgroundLayer.MovingRatio;

				// On a hit the block starts on that ground, raised by CameraOffset.y. Its end,
				// shifted right by the parallax offset, is then checked again, and the block
				// restarts at that ground's height if its end lies above it.
				var ground = WorldBlock.GetGroundPosition(backgroundLayer.LastGeneratedBackgroundBlock.NextBlockAt, out exactHit);
				if (exactHit) {
					backgroundBlockGenerated.SetBlockStart(new Vector2(ground.x, ground.y + backgroundLayer.CameraOffset.y));
					//because we have moved backgroundPool ground to the right, find its new ground
					var checkPoint = new Vector2(backgroundBlockGenerated.NextBlockAt.x + horizontalSpaceTomove, backgroundBlockGenerated.NextBlockAt.y);
					var newGround = WorldBlock.GetGroundPosition(checkPoint, out exactHit);
					if (exactHit & checkPoint.y > newGround.y) {
						backgroundBlockGenerated.SetBlockStart(new Vector2(ground.x, newGround.y + backgroundLayer.CameraOffset.y));
					}
				} else {
					// Without a ground hit the block is attached to the previous block's end
					// unchanged.
					Debug.LogWarning("blind attach, hit was not found");
					backgroundBlockGenerated.SetBlockStart(backgroundLayer.LastGeneratedBackgroundBlock.NextBlockAt);
				}
			} else {
				backgroundBlockGenerated.SetBlockStart(backgroundLayer.LastGeneratedBackgroundBlock.NextBlockAt);
			}
			// Lets the previous block fit its top end to the new block's top.
			backgroundLayer.LastGeneratedBackgroundBlock.SetBlockTopEnd(backgroundBlockGenerated.BlockTopAt);
		}
		// Blocks are still generated and tracked while background layers are disabled; they are
		// only hidden.
		backgroundBlockGenerated.transform.gameObject.SetActive(enableBackgroundLayers);
		backgroundLayer.LastGeneratedBackgroundBlock = backgroundBlockGenerated;

		backgroundLayer.GeneratedDistance +=
			backgroundLayer.LastGeneratedBackgroundBlock.NextBlockAt.x - backgroundLayer.LastGeneratedBackgroundBlock.transform.position.x;
	}

	/// <summary>
	/// Picks the pool by mode: normal mode and the start section use the world pools, tutorial mode
	/// the pool for the current step, test mode the test pool. The block then chains to the
	/// previous block's NextBlockAt, or to the origin when there is none.
	/// </summary>
	IWorldBlock GenerateBlock(int sectionGroup, int index) {
		IWorldBlock createdBlock;

		if ((!enableTestGenerator && !enableTutorialGenerator) ||(sectionGroup == 0 && index == 0)) {
			var generatedObject = worldBlockPools[sectionGroup][index].GetObjectFromPool();
			createdBlock =  generatedObject.GetComponent<IWorldBlock>();
		} else if (enableTutorialGenerator) {
			// True when the tutorial step has not advanced since the previous block.
			TutorialBlockRepeated = tutorialStep == lastTutorialStep;
			var generatedObject = tutorialWolrdBlockPools[tutorialStep].GetObjectFromPool();
			createdBlock = generatedObject.GetComponent<IWorldBlock>();
			lastTutorialStep = tutorialStep;
		} else {
			var generatedObject = testSectionObjectPool.GetObjectFromPool();
			createdBlock = generatedObject.GetComponent<IWorldBlock>();
		}



		createdBlock.Recreate();

		if (lastGeneratedBlock == null) {
			createdBlock.SetBlockStart(Vector3.zero);
		} else {
			createdBlock.SetBlockStart(lastGeneratedBlock.NextBlockAt);

			// Any block after the first, and the block before it, are cast to
			// WorldSectionContainer, so those prefabs must carry that component.
			var createdSection = (WorldSectionContainer)createdBlock;
			// Aligns the first piece's top with the previous section's last top, then calls
			// SetChilds on the section.
			if (createdSection.disableCeiling) {
				var firstBlock = createdSection.fistBlock;
				var lastBlock = ((WorldSectionContainer)lastGeneratedBlock).lastBlock;
				var posTemp = firstBlock.top.transform.position;
				firstBlock.top.transform.position =
					new Vector3(posTemp.x, lastBlock.top.transform.position.y, posTemp.z);
				createdSection.SetChilds();
			}

			lastGeneratedBlock.SetBlockTopEnd(createdBlock.BlockTopAt);
		}

		lastGeneratedBlock = createdBlock;
		// Parenting under the container is what lets Reset find and recycle every world block.
		lastGeneratedBlock.transform.parent = worldObjectContainer.transform;

		return lastGeneratedBlock;
	}

	/// <summary>
	/// The finished event fires only on the exact step equal to the tutorial block count.
	/// </summary>
	public void NextTutorialStep() {
		tutorialStep++;
		if (tutorialStep == tutorialBuildingBlocks.Length) {
			onTutorialFinished.Invoke();
		}
	}

	/// <summary>
	/// Returns world and background blocks to their pools, clears layer state, reseeds Random and
	/// rebuilds the bag for the start, then raises onGeneratorReset. The next FixedUpdate
	/// regenerates from the start section.
	/// </summary>
	public void Reset() {

		var count = worldObjectContainer.transform.childCount;
		for (int i = 0; i < count; i++) {
			// count is read once before the loop, and index 0 is taken on every pass.
			var child = worldObjectContainer.transform.GetChild(0);
			var worldSectionContainer = child.GetComponent<WorldSectionContainer>();
			if (worldSectionContainer != null) {
				worldSectionContainer.UnregisterTriggers();
			} else {
				Debug.Log("WorldSectionContainer not found");
			}
			child.GetComponent<PooledObject>().RecycleObject();
		}

		for (var i = 0; i < backgroundLayers.Length; i++) {
			var backgroundLayer = backgroundLayers[i];
			count = backgroundLayer.BackgroundContainer.transform.childCount;

			for (int j = 0; j < count; j++) {
				var child = backgroundLayer.BackgroundContainer.transform.GetChild(0);
				child.GetComponent<PooledObject>().RecycleObject();
			}
			backgroundLayer.GeneratedDistance = 0;
			backgroundLayer.LastGeneratedBackgroundBlock = null;
			backgroundLayer.VerticalMove = 0;
		}

		Debug.Log("Reseting mapgenerator with seed:" + generatorSeed);
		Random.seed = generatorSeed;
		lastGeneratedBlock = null;
		// The world edge restarts at 2, while the first block is placed at the origin.
		generatedDistance = 2;
		generateStart = true;
		levelProgressPeriodCurrent = 0;
		// -1 keeps the first tutorial block from being reported as repeated.
		this.lastTutorialStep = -1;
		this.tutorialStep = 0;
		this.lastCheckpoint = 0;

		// Drawn right after reseeding, so the first checkpoint distance comes from the seed.
		this.nextCheckpoint = Random.Range(minCheckpointDistance, maxCheckpointDistance);
		this.lastCheckpointObject.SetActive(false);
		newCheckpointObject.SetActive(false);

		CreateSectionGroupRandomBag(GetSectionGroupRepresentations(GetLvlProgress()));
		onGeneratorReset.Invoke();
	}

	/// <summary>
	/// Curve input is generatedDistance / maxLvlProgressDistance, and its output is clamped to
	/// 0..1.
	/// </summary>
	private float GetLvlProgress() {
		return Mathf.Min(1, Mathf.Max(0, wolrdBuildingLvlProgress.Evaluate(generatedDistance / maxLvlProgressDistance)));
	}

	/// <summary>
	/// Returns shares of 100 per group, and groups without sections get 0. Example: curve values 1
	/// and 3 give 25 and 75. If all are zero, each group with sections gets 100 / their count.
	/// </summary>
	private float[] GetSectionGroupRepresentations(float lvlProgress) {
		var total = 0f;
		var groups = 0;
		var representations = new float[worldBuildingSectionGroups.Length];

		for (int i = 0; i < representations.Length; i++) {
			if (worldBuildingSectionGroups[i].wolrdBuildingSections.Length > 0) {
				representations[i] = worldBuildingSectionGroups[i].generatingCurve.Evaluate(lvlProgress);
				total += representations[i];
				groups++;
			} else {
				representations[i] = 0;
			}

		}

		for (int i = 0; i < representations.Length; i++) {
			if (total == 0) {
				representations[i] = worldBuildingSectionGroups[i].wolrdBuildingSections.Length > 0 ? 100f / groups : 0;
			} else {
				representations[i] = (representations[i] / total) * 100f;
			}
		}

		return representations;
	}

	/// <summary>
	/// Fills slots with group indices by rounded share and drops any overflow past 100. Missing
	/// slots go to group 0, then the bag is shuffled. Example: shares 33.4, 33.3 and 33.3 each
	/// round to 33, leaving one slot for group 0.
	/// </summary>
	private void CreateSectionGroupRandomBag(float[] sectionGroupRepresentation) {
		sectionGroupRandomBagCursor = 0;

		for (int i = 0; i < sectionGroupRepresentation.Length; i++) {
			var count = Mathf.RoundToInt(sectionGroupRepresentation[i]);
			for (int j = 0; j < count; j++) {
				if (sectionGroupRandomBagCursor < sectionGroupRandomBag.Length) {
					sectionGroupRandomBag[sectionGroupRandomBagCursor] = i;
					sectionGroupRandomBagCursor++;
				}
			}
		}

		//if bag has not been filled by % values, we fill it with first section group
		for (int i = sectionGroupRandomBagCursor; i < sectionGroupRandomBag.Length; i++) {
			sectionGroupRandomBag[i] = 0;
		}

		ShuffleArray(sectionGroupRandomBag);
		sectionGroupRandomBagCursor = 0;
	}

	/// <summary>
	/// Fisher–Yates shuffle with Unity's seeded Random; the int Random.Range excludes its maximum,
	/// so i + 1 lets an element stay in place.
	/// </summary>
	void ShuffleArray(int[] values) {
		for (int i = values.Length - 1; i > 0; i--) {
			int j = Random.Range(0, i + 1);
			int tmp = values[i];
			values[i] = values[j];
			values[j] = tmp;
		}
	}

	/// <summary>
	/// After 100 draws the same shuffled order is reused until the bag is rebuilt.
	/// </summary>
	private int GetNextSectionGroup() {
		if (sectionGroupRandomBagCursor >= sectionGroupRandomBag.Length) {
			sectionGroupRandomBagCursor = 0;
		}

		var sectionGroup = sectionGroupRandomBag[sectionGroupRandomBagCursor];

		sectionGroupRandomBagCursor++;
		return sectionGroup;
	}

	/// <summary>
	/// Reads the season map value of the logged-in user; it takes effect only at the next Reset,
	/// where Random is reseeded.
	/// </summary>
	public void UpdateGeneratorSeed() {
		generatorSeed = LoggedUser.Current.UserData.SeasonMap;
		Debug.Log("Mapgenerator seed refreshed to:" + generatorSeed);
	}

	/// <summary>
	/// Queues one extra block for the next FixedUpdate.
	/// </summary>
	public void GenerateBlock() {
		generateBlockCount++;
	}



}

/// <summary>
/// The curve is sampled at level progress 0..1 to give this group's relative weight in the bag.
/// </summary>
[System.Serializable]
public class SectionGroup {
	public AnimationCurve generatingCurve;
	public GameObject[] wolrdBuildingSections;
}

[System.Serializable]
public class BackgorundParalaxLayer {
	[SerializeField]
	private float maxVerticalMoveUp;

	public float MaxVerticalMoveUp {
		get {
			return maxVerticalMoveUp;
		}
	}

	[SerializeField]
	private float maxVerticalMoveDown;

	public float MaxVerticalMoveDown {
		get {
			return maxVerticalMoveDown;
		}
	}

	/// <summary>
	/// 0 keeps the layer fixed on screen horizontally and 1 keeps it fixed in the world.
	/// </summary>
	[SerializeField, Range(0, 1)]
	private float movingRatio = 0;

	[SerializeField]
	private Vector2 cameraOffset;
	[SerializeField]
	private int layerOffset;

	/// <summary>
	/// Runtime parallax state, cleared by MapGenerator.Reset.
	/// </summary>
	public float VerticalMove {
		get;
		set;
	}

	public float LastVerticalPosition {
		get;
		set;
	}

	[SerializeField]
	public GameObject[] backgroundBuildingSections;

	public GameObject BackgroundContainer { get; set; }
	public float MovingRatio {
		get {
			return movingRatio;
		}
	}
	public Vector2 CameraOffset {
		get {
			return cameraOffset;
		}
	}

	/// <summary>
	/// Sum of the widths of blocks built on this layer since the last reset.
	/// </summary>
	public float GeneratedDistance { get; set; }
	public IWorldBlock LastGeneratedBackgroundBlock { get; set; }


}

[System.Serializable]
public class GeneratedWorldBlockUnityEvent : UnityEvent<IWorldBlock> { } 
