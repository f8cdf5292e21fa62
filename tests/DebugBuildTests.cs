// The debug build's tools, from the keys and buttons a developer presses: the debug camera on the
// main camera, and the panel of every item that equips the tapped one.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test and disposes it after, so every test here ends with
/// Engine.IsDebugBuild put back to what it found.
/// </summary>
public class DebugBuildTests : IDisposable
{
	/// <summary>
	/// Captured when the instance is built, before the test body changes the flag.
	/// </summary>
	readonly bool debugBuild = Engine.IsDebugBuild;

	/// <summary>
	/// Without this, the flag a test sets would carry into the tests that run after it.
	/// </summary>
	public void Dispose() { Engine.IsDebugBuild = debugBuild; }

	// Holds the key for the given frames, as a finger on the keyboard would.
	static void Hold(KeyCode key, int frames = 1)
	{
		// The key stays down through every stepped frame and is released only after the last one,
		// so a hold of five frames counts as five frames of input.
		Input.Press(key);
		for (int i = 0; i < frames; i++)
			Engine.Step();
		Input.Release(key);
	}

	[Fact]
	public void The_debug_camera_zooms_resets_moves_recentres_with_a_rebuilt_map_and_toggles_following()
	{
		Engine.IsDebugBuild = false;
		Game.Start();
		Assert.Null(GameHost.Find<PreviewCamera>());
		Assert.Null(GameHost.Find<TestGUIItemPanel>());

		Engine.IsDebugBuild = true;
		Game.Start();
		Camera camera = Camera.main;
		Assert.NotNull(camera.GetComponent<PreviewCamera>());
		Assert.True(Game.StepUntil(() => !GameHost.Get<bool>(PlayerCamera.Instance, "navigateToSet")));
		float size = camera.orthographicSize, built = MapGenerator.Instance.generatedDistance;
		Hold(KeyCode.Q, 5);
		// A five-frame hold adding 0.5 means 0.1 of size a frame. The comparison is to three
		// decimal places.
		Assert.Equal(size + 0.5f, camera.orthographicSize, 3);
		Hold(KeyCode.R);
		Assert.Equal(size, camera.orthographicSize);

		Vector3 start = camera.transform.position;
		Hold(KeyCode.RightArrow, 100);
		// A hundred frames adding 20 units means 0.2 a frame.
		Assert.Equal(start.x + 20f, camera.transform.position.x, 3);
		Game.Wait(0.1f);
		Assert.True(MapGenerator.Instance.generatedDistance > built + 20f);
		Hold(KeyCode.T);
		Game.Wait(0.1f);
		Assert.Equal(new Vector3(0f, 0f, start.z), camera.transform.position);
		// Recentring puts x and y back at zero. It also returns generatedDistance to the value
		// recorded before the move, which the wait above had pushed past it.
		Assert.Equal(built, MapGenerator.Instance.generatedDistance);

		Hold(KeyCode.L, 5);
		Assert.True(PlayerCamera.FollowPlayer);
		Hold(KeyCode.L);
		Assert.False(PlayerCamera.FollowPlayer);
	}

	[Fact]
	public void Tapping_an_item_of_the_debug_item_panel_equips_it_on_the_shown_character()
	{
		Engine.IsDebugBuild = true;
		Game.Start();
		StoreTests.SignIn(0);
		MenuNavigationController.Instance.NavigateToCustomizationLoadoutMenu();
		Game.Click(Game.Screen(MenuScreens.CustomizationLoadout), "HatAndHair");
		Character character = GameHost.Get<Character>(StoreTests.ItemMenu, "character");
		Assert.DoesNotContain("hat_02", character.EquipedItems);
		// Single throws unless exactly one panel entry has that itemId.
		GameHost.Find<TestGUIItemPanel>().GetComponentsInChildren<TestGUIItem>().Single(i => i.itemId == "hat_02").button.onClick.Invoke();
		Assert.Contains("hat_02", character.EquipedItems);
	}
}
