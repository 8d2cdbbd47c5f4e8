// Stand-in for the Soomla store SDK (Soomla, Soomla.Store): a billing stand-in. Initialize raises
// store-initialised; every purchase answers unpaid (started, then cancelled); balances stay 0
// unless a test grants with StoreInventory.GiveItem; a restore finds nothing to restore.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla
{
	public class CoreEvents : MonoBehaviour { }
}

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
	}

	public abstract class VirtualItem
	{
		public string Name, Description, ItemId;
		protected VirtualItem(string name, string description, string itemId) { Name = name; Description = description; ItemId = itemId; }
	}

	public class VirtualCurrency : VirtualItem
	{
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) { }
	}

	public class PurchaseWithMarket
	{
		public MarketItem MarketItem;
		public PurchaseWithMarket(string productId, double price) { MarketItem = new MarketItem { ProductId = productId, Price = price }; }
	}

	public abstract class PurchasableVirtualItem : VirtualItem
	{
		public PurchaseWithMarket PurchaseType;
		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseWithMarket purchaseType) : base(name, description, itemId) { PurchaseType = purchaseType; }
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem
	{
		public int CurrencyAmount;
		public string CurrencyItemId;
		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseWithMarket purchaseType)
			: base(name, description, itemId, purchaseType) { CurrencyAmount = currencyAmount; CurrencyItemId = currencyItemId; }
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseWithMarket purchaseType) : base(name, description, itemId, purchaseType) { }
	}

	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseWithMarket purchaseType) : base(name, description, itemId, purchaseType) { }
	}

	public class EquippableVG : LifetimeVG
	{
		public EquippableVG(string name, string description, string itemId, PurchaseWithMarket purchaseType) : base(name, description, itemId, purchaseType) { }
	}

	public class UpgradeVG : VirtualGood
	{
		public UpgradeVG(string name, string description, string itemId, PurchaseWithMarket purchaseType) : base(name, description, itemId, purchaseType) { }
	}

	public class VirtualCategory { }

	public class MarketItem
	{
		public string ProductId;
		public double Price;
		public string MarketPriceAndCurrency;
		public long MarketPriceMicros;
	}

	/// <summary>The store's events; the component only marks the object the game creates.</summary>
	public class StoreEvents : MonoBehaviour
	{
		public static Action OnSoomlaStoreInitialized = delegate { };
		public static Action OnBillingSupported = delegate { };
		public static Action OnBillingNotSupported = delegate { };
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished = delegate { };
		public static Action OnIabServiceStarted = delegate { };
		public static Action OnIabServiceStopped = delegate { };
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketRefund = delegate { };
		public static Action<PurchasableVirtualItem, string> OnItemPurchased = delegate { };
		public static Action<EquippableVG> OnGoodEquipped = delegate { };
		public static Action<EquippableVG> OnGoodUnEquipped = delegate { };
		public static Action<VirtualGood, UpgradeVG> OnGoodUpgrade = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted = delegate { };
		public static Action<PurchasableVirtualItem> OnItemPurchaseStarted = delegate { };
		public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged = delegate { };
		public static Action<VirtualGood, int, int> OnGoodBalanceChanged = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
		public static Action OnRestoreTransactionsStarted = delegate { };
		public static Action<bool> OnRestoreTransactionsFinished = delegate { };
	}

	public static class SoomlaStore
	{
		internal static readonly Dictionary<string, VirtualItem> Items = new Dictionary<string, VirtualItem>();

		public static void Initialize(IStoreAssets assets)
		{
			Items.Clear();
			foreach (VirtualItem[] list in new VirtualItem[][] { assets.GetCurrencies(), assets.GetGoods(), assets.GetCurrencyPacks() })
				foreach (VirtualItem i in list) Items[i.ItemId] = i;
			Debug.Log("SoomlaStore: initialised with " + Items.Count + " items (no billing here)");
			StoreEvents.OnSoomlaStoreInitialized();
		}

		public static void StartIabServiceInBg() { Debug.Log("SoomlaStore: StartIabServiceInBg (no billing service)"); }

		/// <summary>
		/// Always false in this stub, even after RestoreTransactions has run; the real SDK reports
		/// whether transactions were already restored on this device.
		/// </summary>
		public static bool TransactionsAlreadyRestored() { return false; }

		public static void RestoreTransactions()
		{
			StoreEvents.OnRestoreTransactionsStarted();
			StoreEvents.OnRestoreTransactionsFinished(true);
		}
	}

	public static class StoreInventory
	{
		static readonly Dictionary<string, int> s_Balances = new Dictionary<string, int>();

		public static int GetItemBalance(string itemId)
		{
			int b;
			// An id the store does not know gives 0 in this stub, unlike the real SDK, which
			// throws VirtualItemNotFoundException.
			return s_Balances.TryGetValue(itemId, out b) ? b : 0;
		}

		/// <summary>Never paid: the purchase starts and is cancelled.</summary>
		public static void BuyItem(string itemId)
		{
			VirtualItem item;
			PurchasableVirtualItem pvi = SoomlaStore.Items.TryGetValue(itemId, out item) ? item as PurchasableVirtualItem : null;
			if (pvi == null) { Debug.LogError("SoomlaStore: no purchasable item " + itemId); return; }
			StoreEvents.OnMarketPurchaseStarted(pvi);
			StoreEvents.OnMarketPurchaseCancelled(pvi);
		}

		/// <summary>Only a test's own call grants.</summary>
		public static void GiveItem(string itemId, int amount) { Change(itemId, amount); }

		public static void TakeItem(string itemId, int amount) { Change(itemId, -amount); }

		static void Change(string itemId, int amount)
		{
			int balance = GetItemBalance(itemId) + amount;
			// Balances live only in this dictionary for the process, so they reset on restart; an
			// unknown id is stored too, and TakeItem can drive a balance below 0.
			s_Balances[itemId] = balance;
			VirtualItem item;
			SoomlaStore.Items.TryGetValue(itemId, out item);
			if (item is VirtualCurrency) StoreEvents.OnCurrencyBalanceChanged((VirtualCurrency)item, balance, amount);
			else if (item is VirtualGood) StoreEvents.OnGoodBalanceChanged((VirtualGood)item, balance, amount);
		}
	}
}
