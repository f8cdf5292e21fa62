// The loadout jobs from the screens and buttons a player taps: the training and versus ability pairs,
// and customizing the character's items slot by slot.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BaseAbility.AbilityTypes;

/// <summary>
/// Every test opens the game afresh with Game.Start and checks both the on-screen state and what
/// was written to disk.
/// </summary>
public class LoadoutTests
{
	/// <summary>
	/// Invokes onClick on the button GameHost.Get finds under that name on owner, with no pointer
	/// event involved.
	/// </summary>
	static void Tap(object owner, string button)
	{
		GameHost.Get<Button>(owner, button).onClick.Invoke();
	}

	internal static void TapAbility(BaseAbility.AbilityTypes type)
	{
		// GetComponentsInChildren without true skips inactive buttons. First throws if no active
		// button has that ability type.
		Game.Screen(MenuScreens.AbilityLoadout).GetComponentsInChildren<GUISelectAbilityButtonController>().First(b => b.abilityTypeButton == type).abilityButton.onClick.Invoke();
	}

	static UserData Saved()
	{
		// Reads back the saved file, so assertions can compare it with the in-memory UserData.
		return FileStorage.LoadObjectFromFile<UserData>("pd.fc");
	}

	[Fact]
	public void The_training_pair_chosen_in_the_loadout_is_saved_and_carried_by_the_next_training_player()
	{
		Game.Start();
		// A new Guid in the address gives each run its own account, because the web service lives
		// for the whole test run.
		Game.SignIn("loadout-" + Guid.NewGuid().ToString("N") + "@example.com");
		MenuNavigationController nav = MenuNavigationController.Instance;
		nav.NavigateToPlayMenu();
		Game.Click(Game.Screen(MenuScreens.PlayMenu), "training");
		Game.Click(Game.Screen(MenuScreens.Loadout), "abilities");
		Assert.True(nav.IsActive(MenuScreens.AbilityLoadout));
		Game.Wait(0.1f);
		// The preview shows the first ability until one is tapped; its select button puts it in the first slot.
		Game.Click(Game.Screen(MenuScreens.AbilityLoadout), "select");
		// After select the pair reads (Defence1, Speed1). Because that is asserted before any
		// ability is tapped, the preview's default ability is Defence1.
		Assert.Equal((Defence1, Speed1), (GUILoadoutAbilityController.selectedAbility1, GUILoadoutAbilityController.selectedAbility2));
		TapAbility(Offence1);
		// The taps trace as (Defence1, Speed1), then (Offence1, Defence1) after Offence1, then
		// (Speed2, Offence1) after Speed2. Each newly tapped ability goes first and the older
		// first ability moves second.
		TapAbility(Speed2);
		nav.NavigateBack();

		UserData user = LoggedUser.Current.UserData;
		Assert.Equal((Speed2, Offence1), (user.TrainingAbility1, user.TrainingAbility2));
		// Choosing from the training entry leaves the versus pair as it was.
		Assert.Equal((Speed1, Defence1), (user.VsAbility1, user.VsAbility2));
		Assert.Equal((Speed2, Offence1), (Saved().TrainingAbility1, Saved().TrainingAbility2));
		Game.Wait(0.1f);
		Tap(Game.Screen(MenuScreens.Loadout).GetComponent<GUILoadoutController>(), "trainingButton");
		// Training needs no second player. The wait only lasts until the state is Waiting and
		// MyPlayer exists.
		Assert.True(Game.StepUntil(() => GameManager.GameState == GameManager.PlayerGameState.Waiting && GameManager.MyPlayer != null));
		Assert.Equal((Speed2, Offence1), (GameManager.MyPlayer.Abilities.selectedAbility1, GameManager.MyPlayer.Abilities.selectedAbility2));
	}

	static GUILoadoutCustomizationItemMenu ItemMenu
	{
		// Reuses the StoreTests accessor, so both test classes read the same menu object.
		get { return StoreTests.ItemMenu; }
	}

	static Character Character
	{
		// Fetched again on each access, so it always reflects the character the menu holds at that
		// moment.
		get { return GameHost.Get<Character>(ItemMenu, "character"); }
	}

	static bool Shown(object owner, string field)
	{
		// activeSelf reads the object's own flag, so a button counts as shown even when a parent
		// is hidden.
		return GameHost.Get<Component>(owner, field).gameObject.activeSelf;
	}

	[Fact]
	public void A_slot_item_is_previewed_equipped_and_unequipped_to_the_default_and_leaving_puts_back_the_equipped_one()
	{
		Game.Start();
		StoreTests.SignIn(500, "hat_01");
		StoreTests.OpenItem(ItemDescriptor.ItemType.HatAndHair, "hat_01");
		Assert.Contains("hat_01", Character.EquipedItems);
		// hat_01 and defaultHair share a slot, so previewing the hat takes the default hair off
		// the character.
		Assert.DoesNotContain("defaultHair", Character.EquipedItems);
		Tap(ItemMenu, "equipButton");
		Assert.Contains("hat_01", Saved().EquipedItems);
		Assert.DoesNotContain("defaultHair", Saved().EquipedItems);

		Tap(ItemMenu, "unequipButton");
		// Unequipping falls back to the slot's default item, both in the save and on the
		// character, and the unequip button is hidden after.
		Assert.Contains("defaultHair", Saved().EquipedItems);
		Assert.DoesNotContain("hat_01", Saved().EquipedItems);
		Assert.Contains("defaultHair", Character.EquipedItems);
		Assert.False(Shown(ItemMenu, "unequipButton"));

		StoreTests.Tile(MenuScreens.CustomizationLoadoutItem, "hat_02").Select();
		Assert.Contains("hat_02", Character.EquipedItems);
		// hat_02 was only previewed by selecting its tile. Leaving the screen restores the
		// equipped default hair.
		MenuNavigationController.Instance.NavigateBack();
		Assert.Contains("defaultHair", Character.EquipedItems);
		Assert.DoesNotContain("hat_02", Character.EquipedItems);
		// Sorted so the check does not depend on the order the list is kept in.
		Assert.Equal(new[] { "defaultHair", "defaultScarf" }, LoggedUser.Current.UserData.EquipedItems.OrderBy(i => i));
	}

	[Fact]
	public void The_slot_lists_its_items_with_owned_equipped_default_sale_and_unavailable_ones_marked()
	{
		Game.Start();
		StoreTests.SignIn(500, "hat_01");
		MenuNavigationController.Instance.NavigateToCustomizationLoadoutMenu();
		// The slot's icon shows the sprite of the equipped item, here the default.
		Assert.Equal("defaultHair", GameHost.Get<Image>(Game.Screen(MenuScreens.CustomizationLoadout).GetComponent<GUILoadoutCustomizationMenu>(), "hatAndHairIconImage").sprite.name);
		Game.Click(Game.Screen(MenuScreens.CustomizationLoadout), "HatAndHair");
		(bool price, bool oldPrice, string info, Color background) Marks(string id)
		{
			GUIShopItem tile = StoreTests.Tile(MenuScreens.CustomizationLoadoutItem, id);
			Text infoText = GameHost.Get<Text>(tile, "itemInfoText");
			// The info text counts only while its object is active. Otherwise it comes back as
			// null.
			return (Shown(tile, "itemPriceText"), Shown(tile, "itemOldPriceText"), infoText.gameObject.activeSelf ? infoText.text : null, GameHost.Get<Image>(tile, "backgroundImage").color);
		}

		// Only the equipped item gets the yellow background. An owned or default item shows no
		// price.
		Assert.Equal((false, false, null, Color.yellow), Marks("defaultHair"));
		Assert.Equal((false, false, null, Color.white), Marks("hat_01"));
		// A price together with an old price marks an item on sale. A price alone, as for
		// ninja_hat, marks one that is for sale at full price.
		Assert.Equal((true, true, null, Color.white), Marks("hat_02"));
		Assert.Equal((true, false, null, Color.white), Marks("ninja_hat"));
		Assert.Equal((false, false, "Not available", Color.white), Marks("14E48248-036A-4DD7-A2CE-D8278B91766D"));
		Assert.False(Shown(ItemMenu, "unequipButton"));

		MenuNavigationController.Instance.NavigateBack();
		Game.Click(Game.Screen(MenuScreens.CustomizationLoadout), "Shoes");
		Assert.Equal((false, false, "Not available", Color.white), Marks("shoes_02"));
		Assert.Equal((true, false, null, Color.white), Marks("shoes_01"));
		Game.Click(Game.Screen(MenuScreens.CustomizationLoadout), "Arms");
		Assert.Equal(new[] { "arms_01" }, Game.Screen(MenuScreens.CustomizationLoadoutItem).GetComponentsInChildren<GUIShopItem>().Select(t => t.ItemId));
		Game.Click(Game.Screen(MenuScreens.CustomizationLoadout), "LeftHand");
		// An empty slot lists no tiles, and the menu shows its information text instead.
		Assert.Empty(Game.Screen(MenuScreens.CustomizationLoadoutItem).GetComponentsInChildren<GUIShopItem>());
		Assert.Equal("There are no items in this section.", GameHost.Get<Text>(ItemMenu, "storeInformationText").text);
	}

	[Fact]
	public void A_set_is_previewed_whole_and_leaving_it_puts_back_the_equipped_items()
	{
		Game.Start();
		StoreTests.SignIn(500);
		StoreTests.OpenItem(ItemDescriptor.ItemType.Body, "ninja_body");
		Tap(ItemMenu, "setButton");
		// The set button dresses the character in all three set items and lists only those items
		// as tiles.
		Assert.Equal(new[] { "ninja_body", "ninja_hat", "ninja_shoes" }, Character.EquipedItems.OrderBy(i => i));
		Assert.Equal(new[] { "ninja_body", "ninja_hat", "ninja_shoes" }, Game.Screen(MenuScreens.CustomizationLoadoutItem).GetComponentsInChildren<GUIShopItem>().Select(t => t.ItemId).OrderBy(i => i));
		Assert.Equal((true, false, false), (Shown(ItemMenu, "backFromSetButton"), Shown(ItemMenu, "equipButton"), Shown(ItemMenu, "buyButton")));

		Tap(ItemMenu, "backFromSetButton");
		// Going back keeps ninja_body, the item whose menu is open, and restores the equipped
		// defaults in the other slots. UserData stays unchanged.
		Assert.Equal(new[] { "defaultHair", "defaultScarf", "ninja_body" }, Character.EquipedItems.OrderBy(i => i));
		Assert.Equal((false, true), (Shown(ItemMenu, "backFromSetButton"), Shown(ItemMenu, "buyButton")));
		Assert.Equal(new[] { "defaultHair", "defaultScarf" }, LoggedUser.Current.UserData.EquipedItems.OrderBy(i => i));
	}
}
