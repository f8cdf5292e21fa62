// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform and the yield instructions. Messages and the frame loop live in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model in memory: each GameObject joins Engine's scene list when
	/// constructed, and its first component is its Transform (swapped in place when a RectTransform
	/// is added). Activating, enabling, re-parenting and adding scripts call Engine.Refresh, which
	/// sends Awake, OnEnable and OnDisable. A coroutine runs to its first yield when started, and
	/// Engine.Step then resumes it once the thing it yielded is ready.
	/// </summary>
	public class Object
	{
		static int nextId;
		readonly int instanceId = ++nextId;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public int GetInstanceID() { return instanceId; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Destroyed at the end of the frame; until then the object still works.
		public static void Destroy(Object obj) { Engine.MarkDestroy(obj); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		public static T Instantiate<T>(T original) where T : Object { return Engine.Clone(original); }

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in Engine.SceneObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is T t)
							return t;
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool isAsset;
		public int layer;
		/// <summary>
		/// Any string can be assigned here, whereas Unity throws when a tag that is not defined in
		/// the project is set.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			Attach(new Transform());
			Engine.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy
		{
			get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (value == activeSelfValue)
				return;
			activeSelfValue = value;
			Engine.Refresh(this);
		}

		internal void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
			Engine.CreateEvents(c);
		}

		public T AddComponent<T>() where T : Component, new() { return (T)AddComponent(typeof(T)); }

		// Components named by [RequireComponent] come first, as Unity adds them.
		internal Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) && !(transform is RectTransform))
			{
				RectTransform rt = new RectTransform();
				rt.owner = this;
				rt.CopyFrom(transform, true);
				components[0] = rt;
				return rt;
			}
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (required.m_Type0 != null && !components.Exists(c => required.m_Type0.IsInstanceOfType(c)))
					AddComponent(required.m_Type0);
			Component added = (Component)Activator.CreateInstance(type);
			Attach(added);
			if (added is MonoBehaviour mb)
				Engine.Refresh(mb);
			return added;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
				if (c is T t)
					return t;
			return default(T);
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy)
				return;
			foreach (Component c in go.components)
				if (c is T t)
					list.Add(t);
			foreach (Transform child in go.transform.children)
				Collect(child.gameObject, includeInactive, list);
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		public bool CompareTag(string tag) { return owner.tag == tag; }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		internal bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (value == enabledValue)
					return;
				enabledValue = value;
				if (this is MonoBehaviour mb)
					Engine.Refresh(mb);
			}
		}

		public bool isActiveAndEnabled { get { return enabledValue && owner != null && owner.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awakened, started, live;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(this, routine);
			Engine.coroutines.Add(co);
			co.Advance();
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.done = true;
		}
	}

	public class Transform : Component
	{
		Vector3 localPositionValue = Vector3.zero;
		Quaternion localRotationValue = Quaternion.identity;
		Vector3 localScaleValue = Vector3.one;
		Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
		public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
		public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

		public Vector3 position
		{
			get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
			set { localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
			set { localRotationValue = parentValue == null ? value : Inverse(parentValue.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return parentValue == null ? localScaleValue : Scale(parentValue.lossyScale, localScaleValue); }
		}

		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation, lossyScale); } }

		public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (parentValue != null)
				parentValue.children.Remove(this);
			parentValue = parent;
			if (parent != null)
				parent.children.Add(this);
			if (worldPositionStays)
			{
				Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
				position = pos;
				rotation = rot;
				localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.Refresh(gameObject);
		}

		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPositionValue + localRotationValue * Scale(localScaleValue, point);
			return parentValue == null ? p : parentValue.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentValue == null ? point : parentValue.InverseTransformPoint(point);
			p = Inverse(localRotationValue) * (p - localPositionValue);
			return new Vector3(Div(p.x, localScaleValue.x), Div(p.y, localScaleValue.y), Div(p.z, localScaleValue.z));
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.Self)
				localRotationValue = localRotationValue * Quaternion.Euler(eulers);
			else
				rotation = Quaternion.Euler(eulers) * rotation;
		}

		// Points the forward (z) axis at the target, keeping world up as near as it can.
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 f = (worldPosition - position).normalized;
			if (f == Vector3.zero)
				return;
			Vector3 r = Cross(Vector3.up, f);
			if (r.magnitude < 1e-6f)
				r = new Vector3(1f, 0f, 0f);
			r = r.normalized;
			Vector3 u = Cross(f, r);
			rotation = FromAxes(r, u, f);
		}

		// Takes over place and children of the transform it replaces (a RectTransform added to an object).
		internal virtual void CopyFrom(Transform t, bool relink)
		{
			localPositionValue = t.localPositionValue;
			localRotationValue = t.localRotationValue;
			localScaleValue = t.localScaleValue;
			if (!relink)
				return;
			parentValue = t.parentValue;
			if (parentValue != null)
				parentValue.children[parentValue.children.IndexOf(t)] = this;
			children.AddRange(t.children);
			foreach (Transform child in children)
				child.parentValue = this;
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
		static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			return n == 0f ? Quaternion.identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		// The rotation whose x, y, z axes are r, u, f (an orthonormal basis).
		static Quaternion FromAxes(Vector3 r, Vector3 u, Vector3 f)
		{
			float trace = r.x + u.y + f.z;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
			}
			if (r.x > u.y && r.x > f.z)
			{
				float s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
				return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			if (u.y > f.z)
			{
				float s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
				return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			float t = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
			return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, 0.25f * t, (r.y - u.x) / t);
		}
	}

	public class RectTransform : Transform
	{
		Vector2 sizeDeltaValue;

		// Anchors and pivot are not modelled: the anchored position is the local position.
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector2 sizeDelta { get { return sizeDeltaValue; } set { sizeDeltaValue = value; } }

		internal override void CopyFrom(Transform t, bool relink)
		{
			base.CopyFrom(t, relink);
			if (t is RectTransform rt)
				sizeDeltaValue = rt.sizeDeltaValue;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		readonly IEnumerator routine;
		internal bool done;
		internal int lastFrame;
		object waitingOn;
		double resumeAt;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal bool Ready
		{
			get
			{
				if (waitingOn is WaitForSeconds)
					return Time.exactTime + 1e-6 >= resumeAt;
				if (waitingOn is Coroutine co)
					return co.done;
				if (waitingOn is WWW www)
					return www.isDone;
				if (waitingOn is AsyncOperation op)
					return op.isDone;
				return true;
			}
		}

		// Runs the routine to its next yield and notes what it waits on.
		internal void Advance()
		{
			lastFrame = Time.frameCount;
			try
			{
				if (!routine.MoveNext())
				{
					done = true;
					return;
				}
			}
			catch (Exception e)
			{
				done = true;
				Debug.LogError(e);
				return;
			}
			waitingOn = routine.Current;
			if (waitingOn is WaitForSeconds w)
				resumeAt = Time.exactTime + w.seconds;
			else if (waitingOn is IEnumerator nested)
				waitingOn = owner.StartCoroutine(nested);
		}
	}
}
