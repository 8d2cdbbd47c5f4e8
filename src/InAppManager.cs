/*
 * Loads the purchasable items from the IAP resource folder, turns them into SOOMLA currency packs
 * and lifetime goods, and hands itself to SOOMLA as the store's asset source. The constructor
 * makes sure the StoreEvents and CoreEvents objects exist. Initialize then parses the items,
 * derives the boost parameters and the gold rate, builds the SOOMLA data and starts the store.
 * Event handlers later copy market prices onto matching items and move purchased gold and xp
 * boosts from the SOOMLA inventory into the player's totals. State moves from INVALID to READY, or
 * to ERROR when billing is not supported.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Soomla;
using Soomla.Store;

/*
 * In-app billing. 
 * http://wiki.unity3d.com/index.php/SOOMLA
 */
public class InAppManager : IStoreAssets
{
    //
    // Types
    //
    public enum EState
    {
        INVALID,
        INITIALIZING,
        READY,
        ERROR
    }

    //
    // Inspector
    //
    public EState State;

    private InAppItemRsc[] m_InAppRsc;
    public float MegaBoostParam;
    public float XpBoostParam;
    /// <summary>
    /// Gold received per unit of price for gold_pack_01. It is static so that InAppItemRsc.GetDesc
    /// can read it when building gold pack descriptions.
    /// </summary>
    public static float GoldUnitValue;

    //
    // Members
    //
    public const string GOLD_CURRENCY_ID = "gold";
    public const string XP_CURRENCY_ID = "xp_boost";

    /// <summary>
    /// Returned by GetVersion as the store asset version.
    /// </summary>
    private const int VERSION = 1;

    private static VirtualCurrency CurrencyGold  = new VirtualCurrency("Gold", string.Empty, GOLD_CURRENCY_ID);
    private static VirtualCurrency CurrencyXp = new VirtualCurrency("XpBoost", "200% xp boost", XP_CURRENCY_ID);

    /// <summary>
    /// Built by PrepareSoomlaData and handed to SOOMLA through GetCurrencyPacks and GetGoods.
    /// </summary>
    private VirtualCurrencyPack[] m_CurrencyPacks;
    private VirtualGood[] m_Goods;

    //
    // Properties
    //
    public InAppItemRsc[] InAppItems
    {
        get { return m_InAppRsc; }
    }

    #region Methods

    // Constructor
    public InAppManager()
    {
        Create();
    }

    // Start
    public void Initialize()
    {
        // Only an uninitialized manager goes on, so each instance parses items and binds SOOMLA
        // event handlers at most once.
        if(State != EState.INVALID)
        {
            return;
        }

        State = EState.INITIALIZING;

        // Load data
        TextAsset[] xRscs = Resources.LoadAll<TextAsset>("IAP");
        if (xRscs.Length > 0)
        {
            m_InAppRsc  = new InAppItemRsc[xRscs.Length];
            for(int i=0;i<xRscs.Length;i++)
            {
                m_InAppRsc[i] = new InAppItemRsc(xRscs[i]);
                // The unique full_boost item sets MegaBoostParam, and the first consumable xp_pack
                // sets XpBoostParam. A value of 1 or more stops later xp packs from overwriting
                // it, while a smaller value lets the next xp pack replace it.
                if(m_InAppRsc[i].ItemType == InAppItemRsc.EItemType.UNIQUE
                && m_InAppRsc[i].UID == "full_boost")
                {
                    MegaBoostParam = m_InAppRsc[i].Parameter;
                }
                else if(XpBoostParam < 1.0f
                && m_InAppRsc[i].ItemType == InAppItemRsc.EItemType.CONSUMABLE
                && m_InAppRsc[i].UID.Contains("xp_pack"))
                {
                    XpBoostParam = m_InAppRsc[i].Parameter;
                }
            }
        }

        InAppItemRsc xRsc = GetInAppItemRsc("gold_pack_01");
        if(xRsc != null)
        {
            // Computed before InitSoomlaBilling because the gold pack descriptions built there
            // read it. Example: Value 500 at Price 5 gives 100 gold per unit.
            GoldUnitValue = xRsc.Value / xRsc.Price;
        }

        // Initialize store. Retrieve data from SOOMLA sever. Never blocks.
        InitSoomlaBilling();
        
        State = EState.READY;
    }

    // Release memory
    public void Shut()
    {
    }

    // Get item by uid
    public InAppItemRsc GetInAppItemRsc(string _UID)
    {
        if(!string.IsNullOrEmpty(_UID))
        {
            foreach(InAppItemRsc xItem in m_InAppRsc)
            {
                if(xItem.UID == _UID)
                {
                    return xItem;
                }
            }
        }

        return null;
    }

    // Get item by market uid
    public InAppItemRsc GetInAppItemRscByMarketUID(string _MarketUID)
    {
        if(!string.IsNullOrEmpty(_MarketUID))
        {
            foreach(InAppItemRsc xItem in m_InAppRsc)
            {
                if(xItem.MarketUID == _MarketUID)
                {
                    return xItem;
                }
            }
        }

        return null;
    }

    //
    // Private methods
    //

    // Create store events singletons
    protected void Create()
    {
        // Each object is created only when none with that name exists, so several managers share
        // one StoreEvents and one CoreEvents object.
        if(GameObject.Find ("StoreEvents") == null)
        {
            GameObject	xGo = new GameObject("StoreEvents");
            xGo.AddComponent<StoreEvents>();
            xGo.isStatic = true;
        }
        
        if(GameObject.Find ("CoreEvents") == null)
        {
            GameObject	xGo = new GameObject("CoreEvents");
            xGo.AddComponent<CoreEvents>();
            xGo.isStatic = true;
        }
    }

    // Create IAP manager
    protected void InitSoomlaBilling()
    {
        // First create store data
        PrepareSoomlaData();
        
        // Bind IAP events
        StoreEvents.OnSoomlaStoreInitialized += onSoomlaStoreInitialized;
        StoreEvents.OnBillingSupported       += onBillingSupported;
        StoreEvents.OnBillingNotSupported    += onBillingNotSupported;
        StoreEvents.OnMarketItemsRefreshFinished += onMarketItemsRefreshFinished;
        StoreEvents.OnIabServiceStarted      += onIabServiceStarted;
        StoreEvents.OnIabServiceStopped      += onIabServiceStopped;

        // SoomlaStore.Initialize reads GetGoods and GetCurrencyPacks, so PrepareSoomlaData must
        // already have filled them. The handlers are bound first so they are in place before the
        // store raises its events.
        State = EState.READY;

        // Init Soomla
        SoomlaStore.Initialize(this);

        // Check gplay/appstore service
        SoomlaStore.StartIabServiceInBg();
    }

    // Prepare store data
    private void PrepareSoomlaData()
    {
        // Consumables become currency packs that credit Value units of gold or xp boost, keyed by
        // the item UID and bought through the market id at Price. Unique items become lifetime
        // goods. Offers and invalid items are not registered.
        ArrayList xCurrencyPacks = new ArrayList();
        ArrayList xGoods = new ArrayList();

        // Create offers and items
        foreach(InAppItemRsc xRsc in m_InAppRsc)
        {
            Debug.Log("InAppManager: registering item " + xRsc.UID + " (market UID=" + xRsc.MarketUID + ")");

            if (xRsc.ItemType == InAppItemRsc.EItemType.CONSUMABLE)
            {
                // A consumable that matches neither gold_pack nor xp_pack is still registered,
                // with an empty currency id.
                string xCurrencyId = string.Empty;
                if(xRsc.UID.Contains("gold_pack"))
                {
                    xCurrencyId = GOLD_CURRENCY_ID;
                }
                else if(xRsc.UID.Contains("xp_pack"))
                {
                    xCurrencyId = XP_CURRENCY_ID;
                }
                else
                {
                    Debug.LogWarning("Unknown currency for iap " + xRsc.UID);
                }

                VirtualCurrencyPack xOffer = new VirtualCurrencyPack(
                    xRsc.GetTitle(),
                    xRsc.GetDesc(),
                    xRsc.UID,
                    xRsc.Value,
                    xCurrencyId,
                    new PurchaseWithMarket(xRsc.MarketUID, xRsc.Price)
                );

                xCurrencyPacks.Add(xOffer);
            }
            
            if(xRsc.ItemType == InAppItemRsc.EItemType.UNIQUE)
            {
                VirtualGood xItem = new LifetimeVG(
                    xRsc.GetTitle(),
                    xRsc.GetDesc(),
                    xRsc.UID,
                    new PurchaseWithMarket(xRsc.MarketUID, xRsc.Price)
                );

                xGoods.Add(xItem);
            }
        }

        // ToArray with an element type returns an array of that type, so the cast succeeds.
        m_CurrencyPacks = xCurrencyPacks.ToArray(typeof(VirtualCurrencyPack)) as VirtualCurrencyPack[];
        m_Goods = xGoods.ToArray(typeof(VirtualGood)) as VirtualGood[];
    }

    // IAP events
    private void onSoomlaStoreInitialized()
    {
        Debug.Log("InAppManager: received onSoomlaStoreInitialized");
        State = EState.READY;

        // Get garbage
        int xMt = Singleton<Main>.Instance.InApp.GetStrongMoney();
        if(xMt > 0)
        {
            Singleton<Main>.Instance.Player.StrongMoney += xMt;
            Singleton<Main>.Instance.InApp.RemoveStrongMoney(xMt);
        }
        
        int xXp = Singleton<Main>.Instance.InApp.GetXpBoosts();
        if(xXp > 0)
        {
            Singleton<Main>.Instance.Player.XpBoosts += xXp;
            Singleton<Main>.Instance.InApp.RemoveXpBoosts(xXp);
        }
    }
    
    private void onBillingSupported()
    {
        Debug.Log("InAppManager: received onBillingSupported");
    }
    
    private void onBillingNotSupported()
    {
        Debug.LogWarning("InAppManager: received onBillingNotSupported !!!");
        State = EState.ERROR;
    }

    private void onMarketItemsRefreshFinished(List<MarketItem> _Items)
    {
        // Refreshes that arrive before Initialize are ignored.
        if(State == EState.INVALID)
        {
            Debug.LogError("InAppManager: received onMarketItemsRefreshFinished before initialize");
            return;
        }

        Debug.Log("InAppManager: received onMarketItemsRefreshFinished");

        foreach(MarketItem xItem in _Items)
        {
            Debug.Log("InAppManager: updating item " + xItem.ProductId);
            // Market items are matched on MarketUID, not on the item UID, and unmatched products
            // are only logged.
            InAppItemRsc xRsc = GetInAppItemRscByMarketUID(xItem.ProductId);
            if(xRsc != null)
            {
                xRsc.MarketPrice = xItem.MarketPriceAndCurrency;
                xRsc.Price = xItem.MarketPriceMicros * 0.0001f;
            }
            else
            {
                Debug.Log("InAppManager: can't find item rsc!");
            }
        }

        // The gold rate is recomputed from the refreshed price. Descriptions already registered
        // with SOOMLA are not rebuilt here.
        InAppItemRsc xGold = GetInAppItemRsc("gold_pack_01");
        if(xGold != null)
        {
            GoldUnitValue = xGold.Value / xGold.Price;
        }
    }

    private void onIabServiceStarted()
    {
        Debug.Log("InAppManager: received onIabServiceStarted");
    }

    private void onIabServiceStopped()
    {
        Debug.Log("InAppManager: received onIabServiceStopped");
    }

    //
    // IStoreAssets implementation
    //

    public int GetVersion()
    {
        return VERSION;
    }
    
    public VirtualCurrency[] GetCurrencies()
    {
        return new VirtualCurrency[]{CurrencyGold, CurrencyXp};
    }
    
    public VirtualGood[] GetGoods()
    {
        return m_Goods;
    }
    
    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
        return m_CurrencyPacks;
    }
    
    public VirtualCategory[] GetCategories()
    {
        // No categories are defined.
        return new VirtualCategory[0];
    }

    //
    // Special methods to manage balance
    //

    // Get how many boosts the player got
    public int GetXpBoosts()
    {
        // Balances are read from SOOMLA's inventory by currency id.
        return StoreInventory.GetItemBalance(XP_CURRENCY_ID);
    }
    
    // Remove some boosts from balance
    public void RemoveXpBoosts(int _Value)
    {
        StoreInventory.TakeItem(XP_CURRENCY_ID, _Value);
    }
    
    // Get how much gold the player got
    public int GetStrongMoney()
    {
        return StoreInventory.GetItemBalance(GOLD_CURRENCY_ID);
    }
    
    // Remove some gold from balance
    public void RemoveStrongMoney(int _Value)
    {
        StoreInventory.TakeItem(GOLD_CURRENCY_ID, _Value);
    }
    
    // Check boost state, useful for GUI buttons
    public bool HasMegaBoost()
    {
        // The id matches the unique item UID that sets MegaBoostParam in Initialize, and any
        // positive balance counts as owned.
        int xResult = StoreInventory.GetItemBalance("full_boost");
        return xResult > 0;
    }

    //
    // STAY AWAY FROM THIS CHIT !!!
    //

    // Buy item
    public void BuyItem(string _UID)
    {
        // _UID is the item UID, which PrepareSoomlaData used as the SOOMLA item id.
        StoreInventory.BuyItem(_UID);
    }

    // Restore purchases
    public void RestorePurchases()
    {
        // Asks SOOMLA to restore only when it reports no earlier restore.
        if(!SoomlaStore.TransactionsAlreadyRestored())
        {
            SoomlaStore.RestoreTransactions();
        }
    }
    #endregion
}
