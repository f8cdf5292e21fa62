using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class GrassRenderer : MonoBehaviour
{
	/// <summary>
	/// Requested straw count; GenerateGrass raises it to at least 2 before use, so the spacing
	/// divisions never divide by zero.
	/// </summary>
	[SerializeField]
	private int grassStrawCount;

	private int initializedStrawCount;

	[SerializeField]
	private int strawBonesCount;

	private int initializedStrawBonesCount;

	/// <summary>
	/// Set once GenerateGrass has built the bones, which stops a second build and keeps FixedUpdate
	/// from using null buffers.
	/// </summary>
	private bool isGenerated;

	/// <summary>
	/// x is the patch width spread across the straws, y is the straw height spread across the
	/// bones, both in local units.
	/// </summary>
	[SerializeField]
	private Vector2 textureDimensions;

	private Transform[,] points;    // Point refer to GameObject position

	/// <summary>
	/// Scratch array sized to the bone count. CreateGrassStraw and LastStrawBones both overwrite
	/// it, so the array LastStrawBones returns changes on the next call.
	/// </summary>
	private Transform[] strawBuffer;
	private Vector3[] verticesBuffer;

	private MeshFilter meshFilter;

	/// <summary>
	/// Returns the bones of the last straw, root first. Before generation the loop does not run and
	/// the result is null.
	/// </summary>
	public Transform[] LastStrawBones
	{
		get
		{
			for (int i = 0; i < initializedStrawBonesCount; i++)
			{
				strawBuffer[i] = points[initializedStrawCount - 1, i];
			}
			return strawBuffer;
		}
	}

	private void Start()
	{

	}

	/// <summary>
	/// Each physics step, the bones' current positions are copied into the mesh so it bends with
	/// the simulated straws.
	/// </summary>
	private void FixedUpdate()
	{
		if (isGenerated)
		{
			RecalculateMeshVertices();
			meshFilter.mesh.vertices = verticesBuffer;
		}
	}

	/// <summary>
	/// Vertices are assigned before uv and triangles because Unity checks those against the vertex
	/// count.
	/// </summary>
	private void GenerateMesh()
	{
		if (meshFilter != null)
		{
			Mesh grassMesh = new Mesh();
			grassMesh.name = "Grass";
			grassMesh.Clear();

			grassMesh.vertices = verticesBuffer;
			grassMesh.uv = GenerateMeshUVs();
			grassMesh.triangles = GenerateTriangles();
			grassMesh.RecalculateNormals();

			meshFilter.mesh = grassMesh;
		}
	}

	//Triangles for vertices (for clock-wise)
	// (0)------(2)
	//  | _      |
	//  |    * _ |
	//  |        |
	// (1)------(5)
	private int[] GenerateTriangles()
	{
		int count = 0;
		// Each cell between neighbouring straws and bones gives two triangles of three indices.
		// For example, 3 straws and 4 bones give 2*3 cells and 36 indices.
		int trianglesCount = (points.GetLength(0) - 1) * (points.GetLength(1) - 1) * 2 * 3;
		int[] triangles = new int[trianglesCount];

		int height = points.GetLength(0) - 1;
		int width = points.GetLength(1) - 1;

		int heightCountPoints = points.GetLength(0);
		int withCounPoints = points.GetLength(1);

		for (int h = 0; h < height; h++)
		{
			for (int w = 0; w < width; w++)
			{
				// A vertex index is straw*boneCount+bone, the same order RecalculateMeshVertices
				// fills. Both triangles share the diagonal from (h,w) to (h+1,w+1).
				triangles[count] = (h + 0) * withCounPoints + (w + 0); count++;
				triangles[count] = (h + 1) * withCounPoints + (w + 1); count++;
				triangles[count] = (h + 1) * withCounPoints + (w + 0); count++;
				triangles[count] = (h + 0) * withCounPoints + (w + 0); count++;
				triangles[count] = (h + 0) * withCounPoints + (w + 1); count++;
				triangles[count] = (h + 1) * withCounPoints + (w + 1); count++;
			}
		}

		return triangles;
	}

	private Vector2[] GenerateMeshUVs()
	{
		int count = 0;
		Vector2[] uvs = new Vector2[points.GetLength(0) * points.GetLength(1)];
		float heightChunk = points.GetLength(0) - 1;
		float widthChunk = points.GetLength(1) - 1;

		//Points around Mesh
		//(0,0)---(0,1)---(0,2)---(0,3)
		//  |       |       |       |
		//(1,0)---(1,1)---(1,2)---(1,3)
		//  |       |       |       |
		//(2,0)---(2,1)---(2,2)---(2,3)
		//  |       |       |       |
		//(3,0)---(3,1)---(3,2)---(3,3)

		for (int h = 0; h < points.GetLength(0); h++)
		{
			for (int w = 0; w < points.GetLength(1); w++)
			{
				// u follows the straw index and v the bone index. With 3 straws, straw 1 gets u =
				// 1/2 = 0.5.
				uvs[count] = new Vector2(h / heightChunk, w / widthChunk);
				count++;
			}
		}

		return uvs;
	}

	private void RecalculateMeshVertices()
	{
		int count = 0;
		for (int h = 0; h < points.GetLength(0); h++)
		{
			for (int w = 0; w < points.GetLength(1); w++)
			{
				// Bones move in world space under physics, so their positions are converted back
				// into this object's local space for the mesh.
				verticesBuffer[count] = transform.InverseTransformPoint(points[h, w].transform.position);
				count++;
			}
		}
	}

	private void GeneratePoints(Transform[] connectingGrassStraw)
	{
		//We need an points for verices positions and UVs
		points = new Transform[initializedStrawCount, initializedStrawBonesCount];
		// Allocated once here and refilled in place every FixedUpdate.
		verticesBuffer = new Vector3[points.GetLength(0) * points.GetLength(1)];

		float xOffset = textureDimensions.x / 2f;
		// For example, width 4 and 3 straws give a step of 2, so the straws sit at x 0, 2 and 4.
		float xChunk = textureDimensions.x / (initializedStrawCount - 1);

		for (int i = 0; i < initializedStrawCount; i++)
		{
			float xPoint = i * xChunk;

			// The first straw reuses a passed-in bone chain only if its length equals the bone
			// count; otherwise a new straw is built.
			if (i == 0 && connectingGrassStraw != null && connectingGrassStraw.Length == initializedStrawBonesCount)
			{
				for (int b = 0; b < connectingGrassStraw.Length; b++)
				{
					strawBuffer[b] = connectingGrassStraw[b];
				}
			}
			else
			{
				CreateGrassStraw(xPoint);
			}

			// Copied out now because the next straw overwrites strawBuffer.
			for (int b = 0; b < initializedStrawBonesCount; b++)
			{
				points[i, b] = strawBuffer[b];
			}
		}

		RecalculateMeshVertices();
	}

	private void CreateGrassStraw(float xPoint)
	{
		// For example, height 3 and 4 bones give a step of 1, so the bones sit at y 0, 1, 2 and 3.
		float yChunk = textureDimensions.y / (initializedStrawBonesCount - 1);
		Rigidbody2D parentRigidBody = CreateGrassRoot(new Vector2(xPoint, 0));
		strawBuffer[0] = parentRigidBody.transform;

		for (int yPosNum = 1; yPosNum < initializedStrawBonesCount; yPosNum++)
		{
			// Only the top bone, where index + 1 equals the bone count, gets the collider and
			// probe.
			parentRigidBody = CreateStrawBone(parentRigidBody, new Vector2(xPoint, yChunk * yPosNum), yPosNum + 1 == initializedStrawBonesCount);
			strawBuffer[yPosNum] = parentRigidBody.transform;
		}
	}

	private Rigidbody2D CreateGrassRoot(Vector2 position)
	{
		GameObject go = new GameObject("GrassRoot");
		go.layer = gameObject.layer;

		Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
		// A scale of -2 reverses gravity at twice its strength, so free bones are pushed upward.
		// The root is kinematic, so it stays put and anchors the chain.
		rb.gravityScale = -2;
		rb.mass = 0.05f;
		rb.drag = 1f;
		rb.angularDrag = 1f;
		rb.isKinematic = true;

		go.transform.SetParent(transform);
		go.transform.localPosition = position;

		return rb;
	}

	private Rigidbody2D CreateStrawBone(Rigidbody2D parentRigidBody, Vector2 position, bool addColider)
	{
		GameObject go = new GameObject("GrassBone");
		go.layer = gameObject.layer;

		Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
		rb.gravityScale = -2;
		rb.mass = 0.05f;
		rb.drag = 1f;
		rb.angularDrag = 1f;

		DistanceJoint2D joint = go.AddComponent<DistanceJoint2D>();
		joint.connectedBody = parentRigidBody;
		// The joint only limits the maximum distance, so a bone can swing closer to its parent but
		// not stretch away from it.
		joint.maxDistanceOnly = true;
		// Measured in world units, as the joint works, so a scaled patch keeps its spacing.
		joint.distance = Vector2.Distance(parentRigidBody.transform.position, transform.TransformPoint(position));

		go.transform.SetParent(transform);
		go.transform.localPosition = position;

		if (addColider)
		{
			// A small trigger on the straw tip reports overlaps without pushing bodies apart.
			CircleCollider2D collider = go.AddComponent<CircleCollider2D>();
			collider.isTrigger = true;
			collider.radius = .1f;

			go.AddComponent<GrassProbe>();
		}

		return rb;
	}

	public void GenerateGrass(Transform[] connectingGrassStraw)
	{
		if (!isGenerated)
		{
			// The count is read once because each destroy shrinks the child list; index 0 is
			// removed each time. DestroyImmediate also works in edit mode, where this component
			// runs too.
			int childCount = transform.childCount;
			for (int i = 0; i < childCount; i++)
			{
				DestroyImmediate(transform.GetChild(0).gameObject);
			}

			isGenerated = true;
			initializedStrawCount = Mathf.Max(grassStrawCount, 2);
			initializedStrawBonesCount = Mathf.Max(strawBonesCount, 2);
			strawBuffer = new Transform[initializedStrawBonesCount];
			meshFilter = GetComponent<MeshFilter>();
			// Outside play mode the chain is never shared, so every straw is built fresh.
			GeneratePoints(Application.isPlaying ? connectingGrassStraw : null);
			GenerateMesh();
			GetComponent<MeshRenderer>().sortingOrder = 20;
		}
	}
}
