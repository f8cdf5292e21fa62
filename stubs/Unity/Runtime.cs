// Stand-in for the Unity runtime services the game calls: Application, Resources, Debug, Input, SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isPlaying { get { return true; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Engine.DataPath);
				return Engine.DataPath;
			}
		}

		public static AsyncOperation LoadLevelAsync(int index) { return Engine.RequestScene(index); }

		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL " + url);
			Engine.OpenedUrls.Add(url);
		}

		public static void Quit() { Engine.QuitRequested = true; }
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			Object asset;
			return Engine.resources.TryGetValue(path, out asset) ? asset : null;
		}

		public static T Load<T>(string path) where T : Object
		{
			Object asset = Load(path);
			GameObject prefab = asset as GameObject;
			// A prefab asked for by one of its component types gives that component, as Unity does.
			if (prefab != null && !typeof(GameObject).IsAssignableFrom(typeof(T)))
				return (T)(object)typeof(GameObject).GetMethod("GetComponent", Type.EmptyTypes).MakeGenericMethod(typeof(T)).Invoke(prefab, null);
			return asset as T;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return Engine.IsDebugBuild; } }
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
	}

	public enum KeyCode
	{
		None = 0,
		Space = 32,
		C = 99,
		E = 101,
		L = 108,
		Q = 113,
		R = 114,
		T = 116,
		V = 118,
		Y = 121,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	// The keys that the start or a test presses, as a keyboard would: held from Press to Release,
	// down in the first frame after the press; the arrow keys give the axes. No mouse or touch.
	public static class Input
	{
		internal static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();

		public static void Press(KeyCode key)
		{
			if (!held.ContainsKey(key))
				held[key] = Time.frameCount + 1;
		}

		public static void Release(KeyCode key) { held.Remove(key); }

		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static float GetAxis(string axisName)
		{
			if (axisName == "Horizontal")
				return (GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) ? 1f : 0f);
			if (axisName == "Vertical")
				return (GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) ? 1f : 0f);
			return 0f;
		}

		public static bool GetKey(KeyCode key) { return held.ContainsKey(key); }

		public static bool GetKeyDown(KeyCode key)
		{
			int frame;
			return held.TryGetValue(key, out frame) && frame == Time.frameCount;
		}

		public static bool GetMouseButtonDown(int button) { return false; }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return RuntimeInformation.OSDescription; } }
		public static string deviceName { get { return Environment.MachineName; } }

		// Made once per data folder and kept there, as a phone keeps its id.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "device-id");
				if (!File.Exists(file))
					File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
	}
}
