/*
 * Tests the in-app shop panel and how store balances reach the player. BuildShop builds the
 * panel's tree of named objects: the top buttons, a gold panel with three packs and a boost panel
 * with its items. It then adds UIInApp, hands it both panels and runs one frame. Item gives each
 * item its title, description and buy button. Find follows a slash-separated path of child names
 * from a component and returns the component on the last object. Each test starts the game and
 * runs a frame so the in-app manager is ready before the panel is built.
 */
using System;
using System.Collections.Generic;
using GamesTools;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests : GameTest
{

	static GameObject Item(GameObject _Go)
	{
		Child(_Go, "Title", typeof(Text));
		Child(_Go, "Description", typeof(Text));
		Child(_Go, "button_buy", typeof(Button), typeof(Text));
		return _Go;
	}

	// The shop panel as the rooms scene holds it.
	static UIInApp BuildShop()
	{
		GameObject shop = new GameObject("inapp");
		GameObject top = Child(shop, "inapp_top");
		Child(top, "button_boost", typeof(Button), typeof(Text));
		Child(top, "button_gold", typeof(Button), typeof(Text));
		GameObject gold = Child(shop, "panel_gold");
		Child(gold, "gold_info", typeof(Text));
		for (int i = 1; i <= 3; i++) Item(Child(gold, "gold_inapp_" + i));
		GameObject boost = Child(shop, "panel_boost");
		// Only the XP boost holds the boost count, and only the full boost holds the restore
		// button.
		Child(Item(Child(boost, "xp_boost")), "nb_boost", typeof(Text));
		Child(Item(Child(boost, "full_boost")), "button_restore", typeof(Button), typeof(Text));
		for (int i = 1; i <= 2; i++) Child(Child(boost, "xpboost_buy_" + i), "Text", typeof(Text));
		UIInApp ui = shop.AddComponent<UIInApp>();
		ui.PanelGold = gold;
		ui.PanelBoost = boost;
		Engine.RunFrame();
		return ui;
	}

	static T Find<T>(Component _Root, string _Path) where T : Component
	{
		GameObject go = _Root.gameObject;
		// Each name is searched under the object found before it, so "gold_inapp_2/Title" is the
		// Title under gold_inapp_2.
		foreach (string name in _Path.Split('/')) go = UnityTools.FindChildByName(go, name);
		return go.GetComponent<T>();
	}

	[Fact]
	public void TheShopShowsTheItemsAndEveryPurchaseAnswersUnpaid()
	{
		Main main = StartGame();
		Engine.RunFrame();
		// The manager must be READY before the panel is built, because the panel reads prices and
		// names from it.
		Assert.Equal(InAppManager.EState.READY, main.InApp.State);
		UIInApp shop = BuildShop();
		Assert.Equal("4.99", Find<Text>(shop, "gold_inapp_2/button_buy").text);
		Assert.Equal(main.Text.Get("gold_pack_02_title"), Find<Text>(shop, "gold_inapp_2/Title").text);
		Assert.Equal("+5\n0.99", Find<Text>(shop, "xpboost_buy_1/Text").text);
		Assert.Equal("x2 gold and experience after every battle, forever.", Find<Text>(shop, "full_boost/Description").text);

		List<string> cancelled = new List<string>();
		// Every purchase in the test market is cancelled, so this handler collects the id of each
		// item that was asked for.
		Action<PurchasableVirtualItem> onCancel = pvi => cancelled.Add(pvi.ItemId);
		StoreEvents.OnMarketPurchaseCancelled += onCancel;
		shop.OnBuyGold(2);
		shop.OnBoostPanel();
		shop.OnBuyXp(1);
		shop.OnMegaBoost();
		shop.OnRestorePurchase();
		// The event is static, so the handler is removed to keep it from firing into later tests.
		StoreEvents.OnMarketPurchaseCancelled -= onCancel;

		// The panel switch and the restore add no ids, which leaves the three purchases in call
		// order.
		Assert.Equal(new[] { "gold_pack_02", "xp_pack_01", "full_boost" }, cancelled);
		// Nothing was paid, so no balance moved, ads stay on and the full boost can still be
		// bought.
		Assert.Equal(0, main.Player.StrongMoney);
		Assert.Equal(0, main.Player.XpBoosts);
		Assert.False(main.InApp.HasMegaBoost());
		Assert.False(main.Player.DisableAds);
		Assert.True(Find<Button>(shop, "full_boost/button_buy").interactable);
	}

	[Fact]
	public void BalancesTheStoreDeliversGoToThePlayerAndTurnAdsOff()
	{
		// Left by a purchase of an earlier run: collected when the store starts.
		StoreInventory.GiveItem(InAppManager.GOLD_CURRENCY_ID, 500);
		Main main = StartGame();
		Engine.RunFrame();
		Assert.Equal(500, main.Player.StrongMoney);
		// The store balance is emptied into the player's money, so it reads 0 once moved.
		Assert.Equal(0, main.InApp.GetStrongMoney());
		Assert.False(main.Player.DisableAds);

		UIInApp shop = BuildShop();
		// A balance given while the game runs goes to the player straight away, and the panel's
		// boost count shows it.
		StoreInventory.GiveItem(InAppManager.XP_CURRENCY_ID, 5);
		Assert.Equal(5, main.Player.XpBoosts);
		Assert.Equal(0, main.InApp.GetXpBoosts());
		Assert.Equal("5", Find<Text>(shop, "nb_boost").text);
		// A delivered purchase also turns ads off.
		Assert.True(main.Player.DisableAds);
	}

	[Fact]
	public void AnOwnedMegaBoostLocksItsButtonsTurnsAdsOffOnRestoreAndARefundTakesItBack()
	{
		Main main = StartGame();
		Engine.RunFrame();
		// The mega boost is kept in the store inventory, not in the player data, so the finally
		// block takes back the whole balance and later tests start without it.
		StoreInventory.GiveItem("full_boost", 1);
		try
		{
			UIInApp shop = BuildShop();
			Assert.True(main.InApp.HasMegaBoost());
			Assert.False(Find<Button>(shop, "full_boost/button_buy").interactable);
			Assert.False(Find<Button>(shop, "full_boost/button_restore").interactable);
			Assert.False(main.Player.DisableAds);
			shop.OnRestorePurchase();
			Assert.True(main.Player.DisableAds);
			// A refund of the first of the manager's goods must clear the mega boost.
			StoreEvents.OnMarketRefund(main.InApp.GetGoods()[0]);
			Assert.False(main.InApp.HasMegaBoost());
		}
		finally
		{
			StoreInventory.TakeItem("full_boost", StoreInventory.GetItemBalance("full_boost"));
		}
	}

	[Fact]
	public void StorePricesReplaceTheItemPricesOnceTheListIsRefreshed()
	{
		Main main = StartGame();
		Engine.RunFrame();
		UIInApp shop = BuildShop();
		// The refreshed list holds localised prices for gold_pack_02 only, and its buy button must
		// then show the market string in place of the 4.99 it showed before.
		StoreEvents.OnMarketItemsRefreshFinished(new List<MarketItem> { new MarketItem { ProductId = "gold_pack_02", MarketPriceAndCurrency = "5,49 EUR", MarketPriceMicros = 5490000 } });
		Assert.Equal("5,49 EUR", Find<Text>(shop, "gold_inapp_2/button_buy").text);
	}
}
