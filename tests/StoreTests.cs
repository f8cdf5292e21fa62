// The store jobs from the screens and buttons a player taps: the catalogue and the player's items after
// sign-in, the deals, buying an item or a whole set through their dialogs, the new item preview.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests
{
	/// <summary>
	/// Returns the game object of the dialog GuiGameController holds under that field name; tests
	/// read its activeSelf or pass it to Game.Click.
	/// </summary>
	internal static GameObject Dialog(string field)
	{
		return GameHost.Get<GUIDialog>(GuiGameController.Instance, field).gameObject;
	}

	/// <summary>
	/// Found again through GameHost.Find on every read, never kept.
	/// </summary>
	internal static GUILoadoutCustomizationItemMenu ItemMenu
	{
		get { return GameHost.Find<GUILoadoutCustomizationItemMenu>(); }
	}

	/// <summary>A new player with these coins and items, signed in, with the store loaded.</summary>
	internal static string SignIn(int coins, params string[] items)
	{
		// A new random address gives each test its own account in the backend state all tests
		// share.
		string email = "store-" + Guid.NewGuid().ToString("N") + "@example.com";
		Game.CreateAccount(email, "secret1");
		// Coins and items go straight into the backend account before sign-in, so the client
		// receives them when it signs in.
		lock (Game.Backend.State)
		{
			Account account = Game.Backend.State.AccountByEmail(email);
			account.Money = coins;
			foreach (string item in items)
				account.GiveItem(item);
		}
		Game.SignIn(email);
		// Waits until the store has loaded and every given item shows as owned; with no items,
		// only the loading is awaited.
		Assert.True(Game.StepUntil(() => Store.IsInitialized && items.All(Store.OwnItem)));
		return email;
	}

	internal static Account Account(string email)
	{
		lock (Game.Backend.State)
			return Game.Backend.State.AccountByEmail(email);
	}

	/// <summary>The shown tile of that item on a screen.</summary>
	internal static GUIShopItem Tile(MenuScreens screen, string itemId)
	{
		return Game.Screen(screen).GetComponentsInChildren<GUIShopItem>().First(t => t.ItemId == itemId);
	}

	/// <summary>Opens the slot's items from the customization screen and taps the item's tile.</summary>
	internal static void OpenItem(ItemDescriptor.ItemType type, string itemId)
	{
		MenuNavigationController.Instance.NavigateToCustomizationLoadoutMenu();
		// The slot's button is named after the enum value, so ItemType.Glasses clicks "Glasses".
		Game.Click(Game.Screen(MenuScreens.CustomizationLoadout), type.ToString());
		Tile(MenuScreens.CustomizationLoadoutItem, itemId).GetComponent<Button>().onClick.Invoke();
	}

	internal static void Tap(object owner, string button)
	{
		// Invoking onClick calls the listeners directly, without a pointer event.
		GameHost.Get<Button>(owner, button).onClick.Invoke();
	}

	[Fact]
	public void An_item_bought_through_the_buy_dialog_is_owned_equipped_and_paid()
	{
		Game.Start();
		// With 1700 coins and hat_01 at 300, the purchase leaves 1400 on the client and on the
		// backend account.
		string email = SignIn(1700);
		OpenItem(ItemDescriptor.ItemType.HatAndHair, "hat_01");
		Tap(ItemMenu, "buyButton");
		Assert.True(Dialog("buyItemDialog").activeSelf);
		Game.Click(Dialog("buyItemDialog"), "buy");

		Assert.True(Game.StepUntil(() => Store.OwnItem("hat_01")));
		Assert.Equal(1400, LoggedUser.Current.UserData.Brocoins);
		Assert.Equal(1400, Account(email).Money);
		Assert.Contains("hat_01", LoggedUser.Current.UserData.EquipedItems);
		// The hat replaces defaultHair among the equipped items.
		Assert.DoesNotContain("defaultHair", LoggedUser.Current.UserData.EquipedItems);
		Assert.False(Dialog("buyItemDialog").activeSelf);
	}

	[Fact]
	public void A_set_bought_through_the_buy_set_dialog_gives_and_equips_every_item_of_it()
	{
		Game.Start();
		string email = SignIn(1700);
		OpenItem(ItemDescriptor.ItemType.HatAndHair, "ninja_hat");
		Tap(ItemMenu, "setButton");
		Button buySet = GameHost.Get<Button>(ItemMenu, "buySetButton");
		Assert.True(buySet.gameObject.activeSelf);
		Assert.Equal("900", GameHost.Get<Text>(ItemMenu, "buySetButtonPriceText").text);
		buySet.onClick.Invoke();
		Assert.True(Dialog("buySetDialog").activeSelf);
		Game.Click(Dialog("buySetDialog"), "buy");

		string[] set = { "ninja_hat", "ninja_body", "ninja_shoes" };
		Assert.True(Game.StepUntil(() => set.All(Store.OwnItem)));
		// 1700 - 900 leaves 800.
		Assert.Equal(800, LoggedUser.Current.UserData.Brocoins);
		Assert.Equal(800, Account(email).Money);
		// Assert.Subset takes the superset first: every set item must be equipped, in the user's
		// data and, below, on the preview character.
		Assert.Subset(LoggedUser.Current.UserData.EquipedItems.ToHashSet(), set.ToHashSet());
		Assert.DoesNotContain("defaultHair", LoggedUser.Current.UserData.EquipedItems);
		Assert.Subset(GameHost.Get<Character>(ItemMenu, "character").EquipedItems.ToHashSet(), set.ToHashSet());
		Assert.False(Dialog("buySetDialog").activeSelf);
		// Once owned, the set's buy button hides.
		Assert.False(buySet.gameObject.activeSelf);
	}

	[Fact]
	public void The_store_shows_the_deals_with_price_old_price_and_discount_and_a_deal_opens_its_item()
	{
		Game.Start();
		SignIn(500);
		Game.Click(Game.Screen(MenuScreens.MainMenu), "store");

		// The store screen shows exactly one deal, hat_02.
		GUIShopItem deal = Game.Screen(MenuScreens.StoreMenu).GetComponentsInChildren<GUIShopItem>().Single();
		Assert.Equal("hat_02", deal.ItemId);
		// Sale price 350, old price 450 and the badge -23%.
		Assert.Equal(("350", "450", "-23%"), (GameHost.Get<Text>(deal, "itemPriceText").text, GameHost.Get<Text>(deal, "itemOldPriceText").text, GameHost.Get<Text>(deal, "saleBadgeText").text));
		Assert.True(GameHost.Get<Text>(deal, "itemOldPriceText").gameObject.activeSelf);
		// Tapping the deal opens the item screen: its buy button asks the deal price, and the
		// preview character wears the item.
		deal.GetComponent<Button>().onClick.Invoke();

		Assert.True(MenuNavigationController.Instance.IsActive(MenuScreens.CustomizationLoadoutItem));
		Assert.True(GameHost.Get<Button>(ItemMenu, "buyButton").gameObject.activeSelf);
		Assert.Equal("350", GameHost.Get<Text>(ItemMenu, "buyButtonPriceText").text);
		Assert.Contains("hat_02", GameHost.Get<Character>(ItemMenu, "character").EquipedItems);
	}

	[Fact]
	public void A_free_item_shows_its_price_of_zero_among_the_slots_items()
	{
		Game.Start();
		StoreEntry glasses;
		// Set to 0 on the backend before sign-in so the loaded catalogue carries it; finally puts
		// back 200, the price the other tests expect.
		lock (Game.Backend.State)
			(glasses = Game.Backend.State.StoreEntry("glasses_01")).Price = 0;
		try
		{
			SignIn(500);
			MenuNavigationController.Instance.NavigateToCustomizationLoadoutMenu();
			Game.Click(Game.Screen(MenuScreens.CustomizationLoadout), ItemDescriptor.ItemType.Glasses.ToString());
			GUIShopItem tile = Tile(MenuScreens.CustomizationLoadoutItem, "glasses_01");
			// A zero price still shows as "0"; with no deal, the old price stays hidden.
			Assert.Equal("0", GameHost.Get<Text>(tile, "itemPriceText").text);
			Assert.False(GameHost.Get<Text>(tile, "itemOldPriceText").gameObject.activeSelf);
		}
		finally
		{
			lock (Game.Backend.State)
				glasses.Price = 200;
		}
	}

	[Fact]
	public void The_catalogue_and_items_load_at_sign_in_and_a_new_start_takes_the_cache_and_only_what_changed()
	{
		Game.Start();
		// Kept so the second start reuses this data folder and its cache.
		string dataPath = Engine.DataPath;
		SignIn(500, "hat_01");
		Assert.All(new[] { "hat_01", "hat_02", "glasses_01", "scarf_01", "body_01", "arms_01", "legs_01", "shoes_01", "ninja_hat" }, id => Assert.NotNull(Store.GetStoreItem(id)));
		Assert.False(Store.GetStoreItem("shoes_02").Available);
		Assert.Equal(900, Store.GetStoreItem("set_ninja").Price);
		// The cache file appears some steps after sign-in; the backend is changed only once it
		// exists.
		Assert.True(Game.StepUntil(() => System.IO.File.Exists(System.IO.Path.Combine(dataPath, "sdf.gmb"))));

		StoreEntry changed, unchanged;
		// Both prices change, but only glasses_01 gets an Updated stamp past the cache; a start
		// that fetches only entries changed since its cache takes 220 for glasses_01 and keeps
		// arms_01 at the cached 300.
		lock (Game.Backend.State)
		{
			changed = Game.Backend.State.StoreEntry("glasses_01");
			unchanged = Game.Backend.State.StoreEntry("arms_01");
			changed.Price = 220;
			changed.Updated = DateTime.UtcNow.AddSeconds(1);
			unchanged.Price = 330;
		}
		try
		{
			// Same data path: the user is signed in again without Game.SignIn, and the store is
			// loaded at once from the cache.
			Game.Start(dataPath);
			Assert.True(Game.StepUntil(() => LoggedUser.IsUserLogged));
			Assert.True(Store.IsInitialized);
			Assert.True(Store.OwnItem("hat_01"));
			// The changed entry arrives after the cached catalogue, hence the wait.
			Assert.True(Game.StepUntil(() => Store.GetStoreItem("glasses_01").Price == 220));
			Assert.Equal(300, Store.GetStoreItem("arms_01").Price);
		}
		finally
		{
			lock (Game.Backend.State)
			{
				changed.Price = 200;
				unchanged.Price = 300;
			}
		}
	}

	/// <summary>
	/// Cases: 100 coins against hat_01's 300, 500 against the set's 900, shoes_02 not available, a
	/// set the backend already holds, and a cancel (null title) that shows no message.
	/// </summary>
	[Theory]
	[InlineData(100, "hat_01", false, "Insufficient Founds")]
	[InlineData(500, "ninja_hat", true, "Insufficient Founds")]
	[InlineData(1700, "shoes_02", false, "Error")]
	[InlineData(1700, "ninja_hat", true, "Set is owned")]
	[InlineData(1700, "hat_01", false, null)]
	public void A_refused_or_cancelled_purchase_shows_its_message_and_leaves_coins_and_items(int coins, string item, bool set, string title)
	{
		Game.Start();
		string email = SignIn(coins);
		// Given on the backend after the client signed in, so the client still offers the set and
		// the backend refuses it.
		if (title == "Set is owned")
			lock (Game.Backend.State)
				foreach (string id in new[] { "ninja_hat", "ninja_body", "ninja_shoes" })
					Game.Backend.State.AccountByEmail(email).GiveItem(id); // bought on another device
		OpenItem(ItemDescriptorManager.GetItemDescriptor(item).Type, item);
		if (set)
			Tap(ItemMenu, "setButton");
		Tap(ItemMenu, set ? "buySetButton" : "buyButton");
		GameObject dialog = Dialog(set ? "buySetDialog" : "buyItemDialog");
		Game.Click(dialog, title == null ? "cancel" : "buy");

		if (title == null)
			Assert.False(dialog.activeSelf || Dialog("informationDialog").activeSelf);
		else
		{
			Assert.True(Game.StepUntil(() => Dialog("informationDialog").activeSelf));
			Assert.Equal(title, GameHost.Get<Text>(GuiGameController.Instance, "informationDialogTitle").text);
		}
		// Coins and items stay as they were; in the owned-set case the client store still does not
		// report ninja_hat as owned.
		Assert.Equal(coins, LoggedUser.Current.UserData.Brocoins);
		Assert.False(Store.OwnItem(item));
		Assert.DoesNotContain(item, LoggedUser.Current.UserData.EquipedItems);
	}

	[Fact]
	public void The_new_item_preview_pages_through_the_coins_and_items_received_and_closes()
	{
		Game.Start();
		SignIn(500);
		// A unique code, so no voucher left by another test matches.
		string code = "GIFT" + Guid.NewGuid().ToString("N");
		// 200 coins and scarf_02 become two preview pages, coins first.
		lock (Game.Backend.State)
			Game.Backend.State.Vouchers.Add(new Voucher { Code = code, Goods = { new VoucherGood { GoodType = VoucherGood.Coins, GoodValue = "200" }, new VoucherGood { GoodType = VoucherGood.Item, GoodValue = "scarf_02" } } });
		GuiGameController.Instance.ShowRedeemVoucherDialog(true);
		GUIRedeemVoucherDialogController redeem = Dialog("redeemVoucherDialog").GetComponent<GUIRedeemVoucherDialogController>();
		GameHost.Get<InputField>(redeem, "codeField").text = code;
		Game.Click(redeem.gameObject, "redeem");
		GameObject dialog = Dialog("newItemPreviewDialog");
		Assert.True(Game.StepUntil(() => dialog.activeSelf));
		GUINewItemPreviewDialogController preview = dialog.GetComponent<GUINewItemPreviewDialogController>();
		GameObject coins = GameHost.Get<GameObject>(preview, "brocoinsPreviewContainer"), wearable = GameHost.Get<GameObject>(preview, "wearablePreviewContainer");
		Button previous = GameHost.Get<Button>(preview, "previousButton"), next = GameHost.Get<Button>(preview, "nextButton");

		// Page one shows the coins with only the next button; page two shows the scarf's catalogue
		// name with only the previous button.
		Assert.Equal((true, false, "200"), (coins.activeSelf, wearable.activeSelf, GameHost.Get<Text>(preview, "brocoinsText").text));
		Assert.Equal((false, true), (previous.gameObject.activeSelf, next.gameObject.activeSelf));
		next.onClick.Invoke();
		Assert.Equal((false, true, "Season scarf"), (coins.activeSelf, wearable.activeSelf, GameHost.Get<Text>(preview, "wearableName").text));
		Assert.Equal((true, false), (previous.gameObject.activeSelf, next.gameObject.activeSelf));
		// Next on the last page stays there.
		next.onClick.Invoke();
		Assert.Equal("Season scarf", GameHost.Get<Text>(preview, "wearableName").text);
		previous.onClick.Invoke();
		Assert.Equal((true, false), (coins.activeSelf, wearable.activeSelf));
		Game.Click(dialog, "close");
		Assert.False(dialog.activeSelf);
	}
}
