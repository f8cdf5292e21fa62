// What every test shares: the web service stand-in on a free loopback port, a fresh data folder
// and fresh static state for each test (as a new start of the program would have), the start's
// registrations, and stepping the frame loop until something holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
	static BackendServer backend;

	/// <summary>The web service stand-in, started once for the test run.</summary>
	public static BackendServer Backend
	{
		get
		{
			if (backend == null)
			{
				backend = BackendServer.Start(0);
				Environment.SetEnvironmentVariable("GAME_BACKEND_URL", backend.BaseAddress);
			}
			return backend;
		}
	}

	/// <summary>
	/// A new start of the program: fresh statics, a new data folder (or the given one, to start again
	/// on the same device), the start's registrations and scene 0; steps until the main scene is up.
	/// </summary>
	public static string Start(string dataPath = null)
	{
		BackendServer server = Backend;
		ResetStatics();
		Engine.DataPath = dataPath ?? Directory.CreateTempSubdirectory("game-test-").FullName;
		GameHost.Register();
		Engine.LoadScene(0);
		Assert.True(StepUntil(() => GuiGameController.Instance != null && LoggedUser.Current != null), "the main scene did not load");
		return Engine.DataPath;
	}

	/// <summary>
	/// Steps frames until the condition holds, for the given seconds of game time and of real time
	/// both (the web service answers over HTTP).
	/// </summary>
	public static bool StepUntil(Func<bool> condition, float seconds = 10f)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		float stepped = 0;
		while (!condition())
		{
			if (DateTime.UtcNow > end && stepped > seconds)
				return false;
			stepped += Engine.FrameTime;
			Engine.Step();
			Thread.Sleep(1);
		}
		return true;
	}

	/// <summary>Steps the given seconds of game time, giving the web service time to answer.</summary>
	public static void Wait(float seconds)
	{
		for (float t = 0; t < seconds; t += Engine.FrameTime)
		{
			Engine.Step();
			Thread.Sleep(1);
		}
	}

	/// <summary>The main scene's menu screen, active or not.</summary>
	public static GameObject Screen(MenuScreens screen)
	{
		return GameHost.Find<MenuNavigationController>().GetComponentsInChildren<MenuScreenController>(true).First(s => s.screen == screen).gameObject;
	}

	/// <summary>An account on the web service, made through its own endpoint.</summary>
	public static void CreateAccount(string email, string password)
	{
		using (HttpClient http = new HttpClient())
		{
			http.PostAsync(Backend.BaseAddress + "createuser", new FormUrlEncodedContent(new Dictionary<string, string> { { "email", email }, { "password", password } })).Result.EnsureSuccessStatusCode();
		}
	}

	/// <summary>
	/// A new account with a verified email (verification gates Photon), signed in through the sign-in
	/// dialog's "log in" button; steps until the game is connected to Photon. Returns the player id.
	/// </summary>
	public static string SignIn(string email, string password = "secret1")
	{
		CreateAccount(email, password);
		lock (Backend.State)
			Backend.State.AccountByEmail(email).EmailVerified = true;
		GUILoginController login = GameHost.Find<GUILoginController>();
		login.emailField.text = email;
		login.passwordField.text = password;
		Click(login.gameObject, "log in");
		Assert.True(StepUntil(() => NetworkManager.IsConnected && PhotonNetwork.insideLobby, 20f), "not signed in and connected");
		return LoggedUser.Current.UserData.PlayerId;
	}

	/// <summary>Clicks the button of that name under root, as a player's tap would.</summary>
	public static void Click(GameObject root, string name)
	{
		root.GetComponentsInChildren<UnityEngine.UI.Button>(true).First(b => b.name == name).onClick.Invoke();
	}

	// The game keeps its state in statics (instances, the game state, caches): a new process starts
	// with them at their initial values, so each test starts so too.
	static void ResetStatics()
	{
		foreach (Type type in typeof(GameManager).Assembly.GetTypes().Concat(typeof(Engine).Assembly.GetTypes().Where(t => t.Namespace == "UnityEngine.Advertisements")))
		{
			if (type.IsGenericTypeDefinition)
				continue;
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!field.IsLiteral && !field.IsInitOnly)
					field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
			}
			if (type.TypeInitializer != null)
			{
				unsafe
				{
					// Runs the static initializers again (reflection only runs a type initializer once).
					((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
				}
			}
		}
	}
}
