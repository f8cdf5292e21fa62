// Stand-in for the Unity player loop: the host side (Engine) that the console start and the tests drive,
// messages sent by name through reflection, Destroy, Instantiate and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>
	/// Drives the imitation from the host side. Each Step is one frame of fixed length that runs,
	/// in this order: Start, any due FixedUpdate passes (which also move bodies by their velocity),
	/// Update, the coroutines, LateUpdate, the pending destroys, a requested scene load and the
	/// quit message. Messages are looked up by name through reflection and cached per type.
	/// </summary>
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static readonly Dictionary<(Type, string), MethodInfo[]> messages = new Dictionary<(Type, string), MethodInfo[]>();
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		static int pendingScene = -1;
		static AsyncOperation pendingLoad;
		static bool quitSent;
		static double fixedTimeDue;

		public static float FrameTime = 0.02f;
		public static bool QuitRequested;
		public static readonly List<string> OpenedUrls = new List<string>();
		public static event Action FrameStarted;
		public static string DataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-data");
		public static bool IsDebugBuild = Environment.GetEnvironmentVariable("GAME_DEBUG_BUILD") == "1";

		public static IEnumerable<MonoBehaviour> Behaviours { get { return LiveBehaviours(); } }

		internal static List<GameObject> SceneObjects() { return objects.ToList(); }

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects)
				foreach (Component c in go.components)
					if (c is MonoBehaviour mb)
						list.Add(mb);
			return list;
		}

		public static void Reset()
		{
			foreach (GameObject go in objects.ToList())
				if (!go.destroyed && go.transform.parent == null)
					DestroyNow(go);
			objects.Clear();
			coroutines.Clear();
			toDestroy.Clear();
			scenes.Clear();
			resources.Clear();
			OpenedUrls.Clear();
			pendingScene = -1;
			pendingLoad = null;
			QuitRequested = false;
			quitSent = false;
			fixedTimeDue = 0;
			Time.Reset();
			Input.held.Clear();
		}

		public static void RegisterScene(int index, Action build) { scenes[index] = build; }

		// A registered GameObject becomes an asset (a prefab): out of the scene, its clones start active.
		public static void RegisterResource(string path, Object asset)
		{
			resources[path] = asset;
			if (asset is GameObject go)
				foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
				{
					t.gameObject.isAsset = true;
					objects.Remove(t.gameObject);
				}
		}

		public static void LoadScene(int index)
		{
			foreach (GameObject go in objects.ToList())
				if (!go.destroyed && go.transform.parent == null)
					DestroyNow(go);
			Action build;
			if (scenes.TryGetValue(index, out build))
				build();
			else
				Debug.LogError("Scene " + index + " couldn't be loaded because it has not been registered");
		}

		internal static AsyncOperation RequestScene(int index)
		{
			pendingScene = index;
			pendingLoad = new AsyncOperation();
			return pendingLoad;
		}

		public static void Step()
		{
			try { FrameStarted?.Invoke(); }
			catch (Exception e) { Debug.LogError(e); }
			Time.BeginFrame(FrameTime);
			foreach (MonoBehaviour mb in LiveBehaviours())
				if (!mb.started && mb.awakened && Alive(mb) && mb.isActiveAndEnabled)
				{
					mb.started = true;
					Send(mb, "Start");
				}
			fixedTimeDue += Time.deltaTime;
			while (Time.fixedDeltaTime > 0f && fixedTimeDue + 1e-6 >= Time.fixedDeltaTime)
			{
				fixedTimeDue -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				Broadcast("FixedUpdate");
				foreach (GameObject go in objects.ToList())
					if (go.activeInHierarchy)
						foreach (Component c in go.components.ToList())
							if (c is Rigidbody2D body)
								body.Simulate(Time.fixedDeltaTime);
				Time.inFixedStep = false;
			}
			Broadcast("Update");
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done || co.lastFrame == Time.frameCount)
					continue;
				if (!Alive(co.owner))
					co.done = true;
				else if (co.Ready)
					co.Advance();
			}
			coroutines.RemoveAll(co => co.done);
			Broadcast("LateUpdate");
			while (toDestroy.Count > 0)
			{
				Object[] batch = toDestroy.ToArray();
				toDestroy.Clear();
				foreach (Object o in batch)
					DestroyNow(o);
			}
			if (pendingScene >= 0)
			{
				int index = pendingScene;
				pendingScene = -1;
				LoadScene(index);
				pendingLoad.isDone = true;
			}
			if (QuitRequested && !quitSent)
			{
				quitSent = true;
				SendMessageToAll("OnApplicationQuit");
			}
		}

		public static void Step(float seconds)
		{
			double end = Time.unscaledTime + seconds;
			while (Time.unscaledTime + 1e-6 < end)
				Step();
		}

		public static void RunRealTime(float seconds)
		{
			Stopwatch clock = Stopwatch.StartNew();
			double next = 0;
			while (!QuitRequested && (seconds <= 0f || clock.Elapsed.TotalSeconds < seconds))
			{
				Step();
				next += FrameTime;
				double wait = next - clock.Elapsed.TotalSeconds;
				if (wait > 0)
					Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
		}

		public static void SendMessageToAll(string method, params object[] args)
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
				if (Alive(mb) && mb.isActiveAndEnabled)
					Send(mb, method, args);
		}

		// Trigger messages reach disabled scripts too, as the physics engine sends them.
		public static void SendTrigger(GameObject target, Collider2D other, bool enter)
		{
			if (Object.IsNull(target) || !target.activeInHierarchy)
				return;
			foreach (Component c in target.components.ToList())
				if (c is MonoBehaviour mb && Alive(mb))
					Send(mb, enter ? "OnTriggerEnter2D" : "OnTriggerExit2D", other);
		}

		static bool Alive(MonoBehaviour mb) { return !mb.destroyed && mb.owner != null && !mb.owner.destroyed; }

		static void Broadcast(string method)
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
				if (mb.started && Alive(mb) && mb.isActiveAndEnabled)
					Send(mb, method);
		}

		// Calls the named method (any visibility, declared on the script's own classes) if it has one.
		internal static void Send(MonoBehaviour mb, string method, params object[] args)
		{
			MethodInfo[] found;
			(Type, string) key = (mb.GetType(), method);
			if (!messages.TryGetValue(key, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == method && !m.IsGenericMethodDefinition && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
							list.Add(m);
				messages[key] = found = list.ToArray();
			}
			MethodInfo target = found.FirstOrDefault(m => m.GetParameters().Length == args.Length)
				?? found.FirstOrDefault(m => m.GetParameters().Length == 0);
			if (target == null)
				return;
			try
			{
				object result = target.Invoke(mb, target.GetParameters().Length == 0 ? null : args);
				if (result is IEnumerator routine)
					mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogError(e);
			}
		}

		// Brings every script under go in line with its state: Awake once active, OnEnable/OnDisable on change.
		internal static void Refresh(GameObject go)
		{
			if (go.isAsset || go.destroyed)
				return;
			foreach (Component c in go.components.ToList())
				if (c is MonoBehaviour mb)
					Refresh(mb);
			if (!go.activeInHierarchy)
				foreach (Coroutine co in coroutines)
					if (co.owner.owner == go)
						co.done = true;
			foreach (Transform child in go.transform.children.ToList())
				Refresh(child.gameObject);
		}

		internal static void Refresh(MonoBehaviour mb)
		{
			GameObject go = mb.owner;
			if (go.isAsset || mb.destroyed)
				return;
			if (!mb.awakened && go.activeInHierarchy)
			{
				mb.awakened = true;
				Send(mb, "Awake");
			}
			bool live = mb.awakened && mb.enabled && go.activeInHierarchy && !mb.destroyed;
			if (live == mb.live)
				return;
			mb.live = live;
			Send(mb, live ? "OnEnable" : "OnDisable");
		}

		internal static void MarkDestroy(Object obj)
		{
			if (!Object.IsNull(obj) && !toDestroy.Contains(obj))
				toDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
				return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToList())
					DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToList())
					if (c is MonoBehaviour mb)
						DestroyBehaviour(mb);
				if (go.transform.parent != null)
					go.transform.parent.children.Remove(go.transform);
				foreach (Component c in go.components)
					c.destroyed = true;
				go.destroyed = true;
				objects.Remove(go);
			}
			else if (obj is Component c && !(obj is Transform))
			{
				if (c is MonoBehaviour mb)
					DestroyBehaviour(mb);
				c.destroyed = true;
				c.owner.components.Remove(c);
			}
		}

		static void DestroyBehaviour(MonoBehaviour mb)
		{
			if (mb.live)
			{
				mb.live = false;
				Send(mb, "OnDisable");
			}
			foreach (Coroutine co in coroutines)
				if (co.owner == mb)
					co.done = true;
			if (mb.awakened)
				Send(mb, "OnDestroy");
			mb.destroyed = true;
		}

		static FieldInfo[] FieldsOf(Type type)
		{
			FieldInfo[] found;
			if (!fields.TryGetValue(type, out found))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				fields[type] = found = list.ToArray();
			}
			return found;
		}

		// Unity creates the serialized events that the scene leaves unset.
		internal static void CreateEvents(Component c)
		{
			foreach (FieldInfo f in FieldsOf(c.GetType()))
				if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(c) == null)
					f.SetValue(c, Activator.CreateInstance(f.FieldType));
		}

		internal static T Clone<T>(T original) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(source, null, map);
			clone.name = source.name + "(Clone)";
			clone.transform.localPosition = source.transform.position;
			clone.transform.localRotation = source.transform.rotation;
			if (source.isAsset)
				clone.activeSelfValue = true;
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component from && !(from is Transform))
				{
					if (from is Behaviour b)
						((Behaviour)pair.Value).enabledValue = b.enabledValue;
					// Every instance field is copied here, private ones without [SerializeField]
					// included, whereas Unity's Instantiate copies only serialized fields and
					// leaves the others at their initial values.
					foreach (FieldInfo f in FieldsOf(from.GetType()))
					{
						object value = f.GetValue(from);
						if (!Unserialized(value))
							f.SetValue(pair.Value, CopyValue(value, map));
					}
				}
			Refresh(clone);
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.activeSelfValue = source.activeSelfValue;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			if (source.transform is RectTransform)
				go.AddComponent(typeof(RectTransform));
			if (parent != null)
				go.transform.SetParent(parent, false);
			go.transform.CopyFrom(source.transform, false);
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
				if (!(c is Transform))
				{
					Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
					go.Attach(copy);
					map[c] = copy;
				}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		static bool IsList(object value)
		{
			return value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>);
		}

		// Collections that Unity does not serialize (dictionaries, sets, queues): the clone keeps its own.
		static bool Unserialized(object value)
		{
			return value is IEnumerable && !(value is string) && !(value is Array) && !IsList(value);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (value is UnityEventBase e)
				return e.Copy(target => CopyValue(target, map));
			if (value is Array array)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(CopyValue(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && IsList(value))
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
					copy.Add(CopyValue(item, map));
				return copy;
			}
			// Any other reference, including an instance of a plain serializable class, is shared
			// with the original here, whereas Unity gives the clone its own copy of a serializable
			// class.
			return value;
		}
	}

	public static class Time
	{
		static float fixedStep = 0.02f;
		internal static bool inFixedStep;
		internal static int frameCount;
		internal static double unscaledTime;
		static float frameDelta;

		internal static double exactTime;

		public static float time { get { return (float)exactTime; } }
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get { return inFixedStep ? fixedStep : frameDelta; } }
		public static float fixedDeltaTime { get { return fixedStep; } set { fixedStep = value; } }

		internal static void BeginFrame(float frameTime)
		{
			frameCount++;
			unscaledTime += frameTime;
			// Every frame lasts exactly frameTime scaled by timeScale, however much real time has
			// passed, whereas Unity measures deltaTime from the real length of the frame.
			frameDelta = frameTime * timeScale;
			exactTime += frameDelta;
		}

		internal static void Reset()
		{
			fixedStep = 0.02f;
			inFixedStep = false;
			frameCount = 0;
			unscaledTime = 0;
			frameDelta = 0f;
			exactTime = 0;
			timeScale = 1f;
		}
	}
}
