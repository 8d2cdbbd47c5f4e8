/*
 * Bridges Unity code to billing logic on the current Android activity. Static methods forward each
 * request by calling a named Java method on UnityPlayer.currentActivity. Results come back as JSON
 * strings to the instance callback methods on a persistent GameObject, which parse them with
 * MiniJSON and raise the matching static delegate. Init must run before the other calls, because
 * it calls Create to make sure the receiving object exists under its fixed name. Subscribers
 * attach to static delegates, so they stay attached when the receiving instance is destroyed and
 * recreated.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class GARTAROBillingHUB : MonoBehaviour
{
    // Native object name
    public const string BILLINGHUB_OBJECT = "GARTAROBillingHUB";
    private const string _TAG = "[GARTAROBillingHub] ";

    // Delegates and Events
    public delegate void OnInitializationFinishedDelegate(string status);
    public static OnInitializationFinishedDelegate OnInitializationFinished = null;
    public delegate void OnConsumeDelegate(string status, string itemSku);
    public static OnConsumeDelegate OnConsume = null;
    public delegate void OnPurchaseStateChangedDelegate(string status, string itemSku);
    public static OnPurchaseStateChangedDelegate OnPurchaseStateChanged = null;
    public delegate void OnRetrieveItemsDetailsDelegate(string status,List<object> itemSku);
    public static OnRetrieveItemsDetailsDelegate OnRetrieveItemsDetails = null;
    public delegate void OnRetrieveOwnedItemsDelegate(string status, List<object> itemSku);
    public static OnRetrieveOwnedItemsDelegate OnRetrieveOwnedItems = null;
    private bool testing = false;
    private static GARTAROBillingHUB m_Instance = null;

    public static void  Create()
	{
		// Once m_Instance is set, later calls do nothing. If a GameObject with the name already
		// exists, it is reused, and the component is added only when it is missing.
		if( m_Instance == null )
		{
            GameObject go = GameObject.Find( BILLINGHUB_OBJECT );

			if (go == null)
			{
				Debug.Log(_TAG + "Creating GARTAROBillingHUB GameObject");

                go = new GameObject( BILLINGHUB_OBJECT );
                go.isStatic = true;
			}

            m_Instance = go.GetComponent<GARTAROBillingHUB>();
			if ( m_Instance == null )
			{
                m_Instance = go.AddComponent<GARTAROBillingHUB>();
			}
		
			Debug.Log(_TAG + "Making GARTAROBillingHUB static");
            // Keeping the receiver across scene loads lets results that arrive after a scene
            // change still reach an instance.
            DontDestroyOnLoad( m_Instance.gameObject );
		}
	}

    void OnDestroy()
    {
        Debug.Log(_TAG + "Removing instance");
        // Clearing the reference lets a later Create or Init build a fresh receiver instead of
        // keeping a destroyed one.
        m_Instance = null;
    }


    //=== Public methods begin ===//

    public static void GetAllItemsDetails()
    {
        // Each request looks up the current activity again. None of these request methods calls
        // Create, so their results need a receiver already set up by Init.
        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("getAllItemsDetails");
    }

    public static void GetItemsDetails(string[] items )
    {
        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        // Because the string array is cast to object[], it binds as Call's params array itself, so
        // each SKU is passed as a separate Java argument. For example, {"a","b"} becomes two
        // arguments.
        jo.Call("getItemsDetails", (object[])items);
    }
    
    public static void GetOwnedItems()
    {
        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("getOwnedItems");
    }

    public static void PurchaseItem(string itemSku)
    {
        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("requestPurchase", itemSku);
    }

    public static void ConsumeItem(string itemSku)
    {
        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("consumeItem", itemSku);
    }

    public static void Init()
    {
        Create();

        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("init");
    }

    public static void Dispose()
    {
        AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jclass.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("dispose");
    }

    //--- Public methods end ---//

    //=== Callback functions begin ===//

    void onInitializationFinished(string msg)
    {
        Debug.Log(_TAG + "onInitializationFinished: " + msg);
        // The callbacks expect a JSON object with a "status" key, for example {"status":"..."}.
        // The cast gives null when the message is not a JSON object.
        var payload = Json.Deserialize(msg) as Dictionary<string, object>;

        if(OnInitializationFinished != null)
        {
            OnInitializationFinished(payload["status"] as string);
        }
    }

    void onConsumedFinished(string msg)
    {
        Debug.Log(_TAG + "onConsumedFinished: " + msg);
        var payload = Json.Deserialize(msg) as Dictionary<string, object>;

        if(OnConsume != null)
        {
            // Consume and purchase messages also carry the SKU under the "item" key.
            OnConsume(payload["status"] as string, payload["item"] as string);
        }
    }

    void onPurchaseStateChanged(string msg)
    {
        Debug.Log(_TAG + "onPurchaseStateChanged: " + msg);
        var payload = Json.Deserialize(msg) as Dictionary<string, object>;

        if(OnPurchaseStateChanged != null)
        {
            OnPurchaseStateChanged(payload["status"] as string, payload["item"] as string);
        }
    }

    void onRetrieveItemsDetails(string msg)
    {
        Debug.Log(_TAG + "onRetrieveItemsDetails: " + msg);
        var payload = Json.Deserialize(msg) as Dictionary<string, object>; 

        if(OnRetrieveItemsDetails != null)
        {
            // "items" reaches listeners as a List<object> only when it is a JSON array. Any other
            // value arrives as null.
            OnRetrieveItemsDetails(payload["status"] as string, payload["items"] as List<object>);
        }
    }

    void onRetrieveItemsOwned(string msg)
    {
        Debug.Log(_TAG + "onRetrieveItemsOwned: " + msg);
        var payload = Json.Deserialize(msg) as Dictionary<string, object>; 
        
        if(OnRetrieveOwnedItems != null)
        {
            // Owned items use the same payload shape as item details: "status" plus an "items"
            // array.
            OnRetrieveOwnedItems(payload["status"] as string, payload["items"] as List<object>);
        }
    }
    //--- Callback functions end ---//
}
