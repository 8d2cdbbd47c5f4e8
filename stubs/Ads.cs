// Stand-in for the ad SDKs (UnityEngine.Advertisements, GoogleMobileAds.Api, ChartboostSDK): no ad
// is ever ready, loaded or shown; calls are logged.
using System;
using UnityEngine;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public bool pause;
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public enum DebugLevel { None, Error, Warning, Info, Debug }
		public static DebugLevel debugLevel;

		public static void Initialize(string appId, bool testMode) { Debug.Log("Advertisement: Initialize " + appId + " (no ads here)"); }
		/// <summary>
		/// Always false, unlike Unity Ads, which answers true once the zone's ad is ready.
		/// </summary>
		public static bool isReady(string zoneId) { return false; }
		/// <summary>
		/// Never calls resultCallback, unlike Unity Ads.
		/// </summary>
		public static void Show(string zoneId, ShowOptions options) { Debug.Log("Advertisement: Show " + zoneId + " (none shown)"); }
	}
}

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Top, Bottom }

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public class AdRequest
	{
		public const string TestDeviceSimulator = "SIMULATOR";

		public class Builder
		{
			public Builder AddTestDevice(string deviceId) { return this; }
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class BannerView
	{
		public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }
		public void LoadAd(AdRequest request) { Debug.Log("BannerView: LoadAd (never loads)"); }
		public void Hide() { }
		public void Destroy() { }
	}
}

namespace ChartboostSDK
{
	public static class Chartboost
	{
		public static void setAutoCacheAds(bool autoCacheAds) { }
		public static void Create() { Debug.Log("Chartboost: Create (no ads here)"); }
	}
}
