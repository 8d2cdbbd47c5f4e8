/*
 * Runs the billing test screen (Sample) and checks, through captured console output, that the
 * hub's calls reach the device side and that the device's replies reach the screen. Console output
 * is redirected when each test instance is built and put back in Dispose. The hub's receiver
 * object must survive a level load and stay single.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class BillingBridgeTests : GameTest
{
	readonly StringWriter m_Log = new StringWriter();
	/// <summary>
	/// The original writer is kept so that Dispose can put it back.
	/// </summary>
	readonly TextWriter m_Out = Console.Out;

	public BillingBridgeTests() { Console.SetOut(m_Log); }

	[Fact]
	public void TestScreenStartsTheBridgeAndReceivesTheDeviceReplies()
	{
		new GameObject("Sample").AddComponent<Sample>();
		// One frame lets Sample start before the hub is called.
		Engine.RunFrame();

		GARTAROBillingHUB.Init();
		GARTAROBillingHUB.GetItemsDetails(new[] { "crowns_large", "crowns_small" });
		GARTAROBillingHUB.PurchaseItem("crowns_large");
		Assert.Contains("currentActivity.init", m_Log.ToString());
		Assert.Contains("currentActivity.getItemsDetails", m_Log.ToString());
		Assert.Contains("currentActivity.requestPurchase", m_Log.ToString());

		// The device's replies reach the screen by name.
		GameObject hub = GameObject.Find(GARTAROBillingHUB.BILLINGHUB_OBJECT);
		// Replies arrive as JSON strings sent to the hub object by method name, as the device
		// would send them.
		hub.SendMessage("onInitializationFinished", "{\"status\":\"ok\"}");
		hub.SendMessage("onPurchaseStateChanged", "{\"status\":\"cancelled\",\"item\":\"crowns_large\"}");
		hub.SendMessage("onRetrieveItemsDetails", "{\"status\":\"ok\",\"items\":[{\"title\":\"Crowns\",\"type\":\"inapp\",\"productMappedId\":\"crowns_large\",\"price\":\"1\"}]}");
		hub.SendMessage("onRetrieveItemsOwned", "{\"status\":\"ok\",\"items\":[\"crowns_small\"]}");
		string log = m_Log.ToString();
		Assert.Contains("Test OnInitializationFinished status:ok", log);
		Assert.Contains("Test OnPurchaseStateChanged status:cancelled, item:crowns_large", log);
		Assert.Contains("Title: Crowns, Type: inapp, MappedId: crowns_large, Price: 1", log);
		Assert.Contains("Test\tcrowns_small", log);
		Assert.DoesNotContain("Exception", log);

		// The receiver outlives a level load, and a second Init builds no other.
		Application.LoadLevel("main_menu");
		GARTAROBillingHUB.Init();
		Assert.Same(hub, UnityEngine.Object.FindObjectOfType<GARTAROBillingHUB>().gameObject);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<GARTAROBillingHUB>());
	}

	public override void Dispose()
	{
		Console.SetOut(m_Out);
		// The hub's callbacks are static and were set by Sample, so they are cleared to keep this
		// screen's handlers out of other tests.
		GARTAROBillingHUB.OnInitializationFinished = null;
		GARTAROBillingHUB.OnConsume = null;
		GARTAROBillingHUB.OnPurchaseStateChanged = null;
		GARTAROBillingHUB.OnRetrieveItemsDetails = null;
		GARTAROBillingHUB.OnRetrieveOwnedItems = null;
		base.Dispose();
	}
}
