/*
 * Runs an in-app purchase screen with a gold panel and a boost panel. Titles, descriptions and
 * prices come from the InApp item list, and each item's UID is stored on its UI entry in a
 * UserParams component so the buy handlers can read it back. UpdateValues moves pending strong
 * money and XP boosts from InApp onto the player. Start is retried from Update until Main is
 * ready. Soomla store events are subscribed in OnEnable and removed in OnDisable; balance changes,
 * refunds and finished restores call UpdateValues, and a market refresh calls UpdatePrices.
 */
using UnityEngine;
using UnityEngine.UI;
using Soomla.Store;
using System.Collections.Generic;

/// <summary>
/// This class handles all display and buying of In-App Items 
/// </summary>
public class UIInApp : MonoBehaviour
{
	/// <summary>
	/// Both panels must be assigned in the editor: Start only logs when one is missing, and Start,
	/// UpdatePrices, UpdateValues and the handlers all use them directly.
	/// </summary>
	public GameObject	PanelBoost;	// Drag the panel onto this and receiver will send message so we don't have to re-code everything in the exe
	public GameObject	PanelGold;	// Drag the panel onto this and receiver will send message so we don't have to re-code everything in the exe

	// UI elements
	private Button 		m_BtSelectGold;
	/// <summary>
	/// A null m_BtSelectGold also marks the screen as not yet set up, and Update checks it for
	/// that.
	/// </summary>
	private Button 		m_BtSelectBoost;
	/// <summary>
	/// Assigned in Start and rewritten by each UpdateValues call with the player's XP boost count.
	/// </summary>
	private Text		m_XpBoostValue;


	// Use this for initialization
	void Start ()
	{
		if (PanelBoost == null || PanelGold == null)
		{
			Debug.LogError("Please add the Gold and Boost panels in the editor");
		}

		// When Main is not ready nothing is assigned, so m_BtSelectGold stays null and Update
		// calls Start again on the next frame.
		if ( Singleton<Main>.Instance.IsReady() )
		{
			LocalisedText	text = Singleton<Main>.Instance.Text;

			// Buttons
			GameObject 	Top = UnityTools.FindChildByName(gameObject, "inapp_top");
			m_BtSelectBoost = UnityTools.FindChildComponentdByName<Button>(Top, "button_boost");
			m_BtSelectGold = UnityTools.FindChildComponentdByName<Button>(Top, "button_gold");
			// The gold panel opens first, so its selector is disabled and the boost selector
			// enabled, the same state OnGoldPanel sets.
			m_BtSelectBoost.interactable = true;
			m_BtSelectGold.interactable = false;
			// Looks up a Text under the same child name as the button to set its label.
			Text BoostBT = UnityTools.FindChildComponentdByName<Text>(Top, "button_boost");
			BoostBT.text = text.Get("inapp_section_boost");
			Text GoldBT = UnityTools.FindChildComponentdByName<Text>(Top, "button_gold");
			GoldBT.text = text.Get("inapp_section_gold");

			// Title
			Text GoldDesc = UnityTools.FindChildComponentdByName<Text>(PanelGold, "gold_info");
			GoldDesc.text = text.Get("inapp_gold_info");

			// XP BOOST
			GameObject xpboost = UnityTools.FindChildByName(PanelBoost, "xp_boost");
			Text Title = UnityTools.FindChildComponentdByName<Text>(xpboost, "Title");
			Title.text = text.Get("xp_pack_title");
			m_XpBoostValue = UnityTools.FindChildComponentdByName<Text>(xpboost, "nb_boost");

			// Scan list
			UpdatePrices();

			// Update Values
			UpdateValues();
			// The panels are switched only after UpdateValues, so the activeSelf check there sees
			// the boost panel's state from the editor.
			PanelGold.SetActive(true);
			PanelBoost.SetActive(false);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// Keeps retrying setup until Start gets past the IsReady check.
		if ( m_BtSelectGold == null )
		{
			Start();
		}
	}

	// Update values shown in the UI
	private void		UpdateValues()
	{
		LocalisedText text = Singleton<Main>.Instance.Text;
		PlayerData		player = Singleton<Main>.Instance.Player;

		// The mega boost buttons are greyed here only while the boost panel is active;
		// UpdatePrices sets the same state when the list is scanned.
		if ( PanelBoost.activeSelf && Singleton<Main>.Instance.InApp.HasMegaBoost() )
		{
			GameObject megaboost = UnityTools.FindChildByName(PanelBoost, "full_boost");
			Button btbuy = UnityTools.FindChildComponentdByName<Button>(megaboost, "button_buy");
			btbuy.interactable = false;
			Button btrestore = UnityTools.FindChildComponentdByName<Button>(megaboost, "button_restore");
			btrestore.interactable = false;
			Text buybt = UnityTools.FindChildComponentdByName<Text>(megaboost, "button_buy");
			buybt.text = text.Get("iap_success_title");
		}

		// Update strong money
		int money = Singleton<Main>.Instance.InApp.GetStrongMoney();
		// Pending amounts are added to the player and then removed from InApp so a later call does
		// not credit them twice. Example: GetStrongMoney returns 50 and the player has 100, so the
		// player ends with 150 and 50 is removed from pending.
		if ( money > 0 )
		{
			player.StrongMoney += money;
			Singleton<Main>.Instance.InApp.RemoveStrongMoney(money);
		}

		// Update boosts
		int	nbBoosts = Singleton<Main>.Instance.InApp.GetXpBoosts();
		if ( nbBoosts > 0 )
		{
			player.XpBoosts += nbBoosts;
			Singleton<Main>.Instance.InApp.RemoveXpBoosts(nbBoosts);
		}

		// Shown even when nothing new arrived, so the label always matches the player's total.
		m_XpBoostValue.text = "" + player.XpBoosts;
	}

	// Update In-App Prices
	private void		UpdatePrices()
	{
		LocalisedText text = Singleton<Main>.Instance.Text;

		// Enable/disable buy
		GameObject xpboost = UnityTools.FindChildByName(PanelBoost, "xp_boost");
		InAppItemRsc[] ItemList = Singleton<Main>.Instance.InApp.InAppItems;
		// Gold and XP counters start at 1 to match the child names gold_inapp_1 and xpboost_buy_1,
		// and each counts only its own kind in list order. Example: list gold, xp, gold fills
		// gold_inapp_1, xpboost_buy_1, gold_inapp_2.
		int index = 1;
		int xpindex = 1;
		foreach ( InAppItemRsc rsc in ItemList )
		{
			if ( rsc.ItemType == InAppItemRsc.EItemType.UNIQUE )
			{
				GameObject megaboost = UnityTools.FindChildByName(PanelBoost, "full_boost");
				Text name = UnityTools.FindChildComponentdByName<Text>(megaboost, "Title");
				name.text = rsc.GetTitle();
				Text desc = UnityTools.FindChildComponentdByName<Text>(megaboost, "Description");
				desc.text = rsc.GetDesc();
				// Once the mega boost is owned, buy and restore are both disabled and labelled
				// with the success text.
				bool	HasMegaBoost = Singleton<Main>.Instance.InApp.HasMegaBoost();
				Button btbuy = UnityTools.FindChildComponentdByName<Button>(megaboost, "button_buy");
				btbuy.interactable = !HasMegaBoost;
				Button btrestore = UnityTools.FindChildComponentdByName<Button>(megaboost, "button_restore");
				btrestore.interactable = !HasMegaBoost;
				Text buybt = UnityTools.FindChildComponentdByName<Text>(megaboost, "button_buy");
				Text restorebt = UnityTools.FindChildComponentdByName<Text>(megaboost, "button_restore");
				if ( !HasMegaBoost )
				{
					string StorePrice = rsc.MarketPrice;
					// The store price is used only when it is longer than one character; otherwise
					// the configured Price is shown. Example: "" or "0" falls back to
					// Price.ToString().
					if ( StorePrice.Length > 1 )	
					{
						buybt.text = StorePrice;
					}
					else
					{
						buybt.text = rsc.Price.ToString();
					}
					restorebt.text = text.Get("iap_restore");
				}
				else
				{
					buybt.text = text.Get("iap_success_title");	
					restorebt.text = text.Get("iap_success_title");	
				}
			}
			else if ( rsc.ItemType == InAppItemRsc.EItemType.CONSUMABLE )
			{
				// Only UIDs containing "gold_pack" or "xp_pack" are placed; other consumables are
				// skipped.
				if ( rsc.UID.Contains("gold_pack") )
				{
					GameObject customgold = UnityTools.FindChildByName(PanelGold, "gold_inapp_" + index);
					if ( customgold != null )
					{
						Text name = UnityTools.FindChildComponentdByName<Text>(customgold, "Title");
						name.text = rsc.GetTitle();
						Text desc = UnityTools.FindChildComponentdByName<Text>(customgold, "Description");
						desc.text = rsc.GetDesc();
						Text btbuy = UnityTools.FindChildComponentdByName<Text>(customgold, "button_buy");
						string StorePrice = rsc.MarketPrice;
						if ( StorePrice.Length > 1 )	
						{
							btbuy.text = StorePrice;
						}
						else
						{
							btbuy.text = rsc.Price.ToString();
						}
						UserParams		usr = customgold.GetComponent<UserParams>();
						if ( usr == null )
						{
							usr = customgold.AddComponent<UserParams>();
						}
						// OnBuyGold reads this key back to learn which item the entry sells.
						usr.Params["inapp"] = rsc.UID;
					}
					else
					{
						Debug.LogError("Can't find a free panel for inapp " + rsc.UID);
					}
					// Incremented even when no panel was found, so later gold packs keep the slot
					// numbers of their list position.
					index++;
				}
				else if ( rsc.UID.Contains("xp_pack") )
				{
					// Only the first XP pack in the list sets the shared description.
					if ( xpindex == 1 )
					{
						// First discover sets description
						Text desc = UnityTools.FindChildComponentdByName<Text>(xpboost, "Description");
						desc.text = rsc.GetDesc();
					}
					GameObject to_update = UnityTools.FindChildByName(PanelBoost, "xpboost_buy_" + xpindex);
					if ( to_update != null )
					{
						Text	price = UnityTools.FindChildComponentdByName<Text>(to_update, "Text");
						string StorePrice = rsc.MarketPrice;
						// Same rule as the gold packs: fewer than two characters falls back to
						// Price.
						if ( StorePrice.Length < 2 )	
						{
							StorePrice = rsc.Price.ToString();
						}
						// Example: Value 5 and price "$0.99" gives "+5" and "$0.99" on two lines.
						price.text = "+" + rsc.Value.ToString() + "\n" + StorePrice;
						UserParams		usr = to_update.GetComponent<UserParams>();
						if ( usr == null )
						{
							usr = to_update.AddComponent<UserParams>();
						}
						usr.Params["inapp"] = rsc.UID;
					}
					else
					{
						Debug.LogError("Can't find a free button for inapp " + rsc.UID);
					}
					xpindex++;
				}
			}
		}
	}

	// Handlers for messages
	public void	OnBuyGold(int _Id)
	{
		// _Id must match the slot number UpdatePrices used. With no UserParams or no "inapp" key
		// nothing is bought, and BuyItem exceptions are logged, not rethrown.
		GameObject to_buy = UnityTools.FindChildByName(PanelGold, "gold_inapp_" + _Id);
		if ( to_buy != null )
		{
			UserParams		usr = to_buy.GetComponent<UserParams>();
			object		value;
			if ( (usr != null) && usr.Params.TryGetValue("inapp", out value ) )
			{
				string		inapp = System.Convert.ToString(value);
				Debug.Log("UIInApp: Trying to buy: " + inapp);
				try
				{
					Singleton<Main>.Instance.InApp.BuyItem(inapp);	
				}
				catch (System.Exception e)
				{
					Debug.LogError("UIInApp: exception " + e.Message);
				}
			}
		}
	}

	// Handlers for messages
	public void	OnBuyXp(int _Id)
	{
		// Same lookup as OnBuyGold, against the XP buttons numbered by xpindex.
		GameObject to_buy = UnityTools.FindChildByName(PanelBoost, "xpboost_buy_" + _Id);
		if ( to_buy != null )
		{
			UserParams		usr = to_buy.GetComponent<UserParams>();
			object		value;
			if ( (usr != null) && usr.Params.TryGetValue("inapp", out value ) )
			{
				string		inapp = System.Convert.ToString(value);
				Debug.Log("UIInApp: Trying to buy: " + inapp);
				try
				{
					Singleton<Main>.Instance.InApp.BuyItem(inapp);	
				}
				catch (System.Exception e)
				{
					Debug.LogError("UIInApp: exception " + e.Message);
				}
			}
		}
	}



	/// <summary>
	/// The selector for the visible panel is disabled, so each button is clickable only when it
	/// switches to the other panel.
	/// </summary>
	public void		OnGoldPanel()
	{
		SFXBank.PlaySFX("SFXSelect");
		m_BtSelectBoost.interactable = true;
		m_BtSelectGold.interactable = false;
		PanelBoost.SetActive(false);
		PanelGold.SetActive(true);
	}

	/// <summary>
	/// Showing the boost panel does not call UpdateValues, so the mega boost buttons keep the state
	/// UpdatePrices last gave them.
	/// </summary>
	public void		OnBoostPanel()
	{
		SFXBank.PlaySFX("SFXSelect");
		m_BtSelectBoost.interactable = false;
		m_BtSelectGold.interactable = true;
		PanelBoost.SetActive(true);
		PanelGold.SetActive(false);
	}

	/// <summary>
	/// Buys by the fixed id "full_boost", the same id onMarketRefund checks.
	/// </summary>
	public void		OnMegaBoost()
	{
		Debug.Log("UIInApp: trying to buy Mega Boost");
		try
		{
			Singleton<Main>.Instance.InApp.BuyItem("full_boost");	
		}
		catch (System.Exception e)
		{
			Debug.LogError("UIInApp: exception " + e.Message);
		}
	}

	public void		OnRestorePurchase()
	{
		SFXBank.PlaySFX("SFXSelect");
		try
		{
			// Results arrive through onRestoreTransactionsFinished, not from this call.
			Singleton<Main>.Instance.InApp.RestorePurchases();	
		}
		catch (System.Exception e)
		{
			Debug.LogError("UIInApp: exception " + e.Message);
		}
	}

	/// <summary>
	///  Register for Soomla events
	/// </summary>
	void 	OnEnable()
	{
		Debug.Log ("UIInApp Enabled: registering Soomla events");
		// Subscribing here and removing the same handlers in OnDisable keeps them from running
		// while the component is disabled and stops a second subscription when it is enabled
		// again.
		StoreEvents.OnMarketPurchase += onMarketPurchase;
		StoreEvents.OnMarketRefund += onMarketRefund;
		StoreEvents.OnItemPurchased += onItemPurchased;
		StoreEvents.OnGoodEquipped += onGoodEquipped;
		StoreEvents.OnGoodUnEquipped += onGoodUnequipped;
		StoreEvents.OnGoodUpgrade += onGoodUpgrade;
		StoreEvents.OnMarketPurchaseStarted += onMarketPurchaseStarted;
		StoreEvents.OnItemPurchaseStarted += onItemPurchaseStarted;
		StoreEvents.OnCurrencyBalanceChanged += onCurrencyBalanceChanged;
		StoreEvents.OnGoodBalanceChanged += onGoodBalanceChanged;
		StoreEvents.OnMarketPurchaseCancelled += onMarketPurchaseCancelled;
		StoreEvents.OnRestoreTransactionsStarted += onRestoreTransactionsStarted;
		StoreEvents.OnRestoreTransactionsFinished += onRestoreTransactionsFinished;
		StoreEvents.OnMarketItemsRefreshFinished += onMarketItemsRefreshFinished;
	}
	
	/// <summary>
	/// Release Soomla events
	/// </summary>
	void 	OnDisable()
	{
		Debug.Log ("UIInApp disabled: releasing Soomla events");
		StoreEvents.OnMarketPurchase -= onMarketPurchase;
		StoreEvents.OnMarketRefund -= onMarketRefund;
		StoreEvents.OnItemPurchased -= onItemPurchased;
		StoreEvents.OnGoodEquipped -= onGoodEquipped;
		StoreEvents.OnGoodUnEquipped -= onGoodUnequipped;
		StoreEvents.OnGoodUpgrade -= onGoodUpgrade;
		StoreEvents.OnMarketPurchaseStarted -= onMarketPurchaseStarted;
		StoreEvents.OnItemPurchaseStarted -= onItemPurchaseStarted;
		StoreEvents.OnCurrencyBalanceChanged -= onCurrencyBalanceChanged;
		StoreEvents.OnGoodBalanceChanged -= onGoodBalanceChanged;
		StoreEvents.OnMarketPurchaseCancelled -= onMarketPurchaseCancelled;
		StoreEvents.OnRestoreTransactionsStarted -= onRestoreTransactionsStarted;
		StoreEvents.OnRestoreTransactionsFinished -= onRestoreTransactionsFinished;
		StoreEvents.OnMarketItemsRefreshFinished -= onMarketItemsRefreshFinished;
	}

	/** Event Handlers **/
	void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
	{
		// Log only; credit comes through the balance change events.
		Debug.Log("UIInApp received onMarketPurchase " + pvi.ItemId + "," + payload);
	}

	void onMarketRefund(PurchasableVirtualItem pvi)
	{
		Debug.Log("UIInApp received onMarketRefund " + pvi.ItemId);
		// When the mega boost is refunded, its whole inventory balance is taken back, then the UI
		// is refreshed.
		if ( pvi.ItemId == "full_boost" )
		{
			int	victims = StoreInventory.GetItemBalance("full_boost");
			if ( victims > 0 )
			{
				StoreInventory.TakeItem("full_boost", victims);
			}
		}
		UpdateValues();
	}

	void onItemPurchased(PurchasableVirtualItem pvi, string payload)
	{
		Debug.Log("UIInApp received onItemPurchased " + pvi.ItemId + "," + payload);
	}

	void onGoodEquipped(EquippableVG good)
	{
		Debug.Log("UIInApp received onGoodEquipped " + good.ItemId);
	}

	void onGoodUnequipped(EquippableVG good)
	{
		Debug.Log("UIInApp received onGoodUnequipped " + good.ItemId);
	}

	void onGoodUpgrade(VirtualGood good, UpgradeVG currentUpgrade)
	{
		Debug.Log("UIInApp received onGoodUpgrade " + good.ItemId);
	}

	void onMarketPurchaseStarted(PurchasableVirtualItem pvi)
	{
		Debug.Log("UIInApp received onMarketPurchaseStarted " + pvi.ItemId);
	}

	void onItemPurchaseStarted(PurchasableVirtualItem pvi)
	{
		Debug.Log("UIInApp received onItemPurchaseStarted " + pvi.ItemId);
	}

	void onMarketPurchaseCancelled(PurchasableVirtualItem pvi)
	{
		Debug.Log("UIInApp received onMarketPurchaseCancelled " + pvi.ItemId);
	}

	void onCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int balance, int amountAdded)
	{
		Debug.Log("UIInApp received onCurrencyBalanceChanged " + virtualCurrency.ItemId + "Bal=" + balance + " Ch=" + amountAdded);
		// Ads are turned off on every currency balance change, whatever the item or the sign of
		// amountAdded.
		Singleton<Main>.Instance.Player.DisableAds = true;
		UpdateValues();
	}

	void onGoodBalanceChanged(VirtualGood good, int balance, int amountAdded)
	{
		Debug.Log("UIInApp received onGoodBalanceChanged " + good.ItemId + "Bal=" + balance + " Ch=" + amountAdded);
		// Same as the currency handler: every good balance change turns ads off.
		Singleton<Main>.Instance.Player.DisableAds = true;
		UpdateValues();
	}

	void onRestoreTransactionsStarted()
	{
		Debug.Log("UIInApp received onRestoreTransactionsStarted");
	}

	void onRestoreTransactionsFinished(bool success)
	{
		Debug.Log("UIInApp received onRestoreTransactionsFinished");
		// Remove ads in case we don't have the event
		if ( !Singleton<Main>.Instance.Player.DisableAds )
		{
			// Ads are turned off only when they are still on and the mega boost is owned after the
			// restore.
			if ( Singleton<Main>.Instance.InApp.HasMegaBoost() )
			{
				Singleton<Main>.Instance.Player.DisableAds = true;
			}
		}
		UpdateValues();
	}

	void onMarketItemsRefreshFinished(List<MarketItem> _Items)
	{
		Debug.Log("UIInApp received onMarketItemsRefreshFinished");
		// Reapplies the titles, descriptions and prices to the panels once the store has refreshed
		// its items.
		UpdatePrices();
	}
}
