/*
 * Checks the ad banner slot and the score panel's rewarded video when no ad is ready. With ads
 * off, the banner's slot cycles stat tips. A banner created before Main must still show tips, and
 * a skipped video pays nothing while a finished one doubles the gold. Frame counts are seconds
 * times 60.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class AdsTests : GameTest
{

	public override void Dispose()
	{
		// The score test sets these static battle totals, so they are cleared before the next
		// test.
		Battle.Gold = 0;
		Battle.Score = 0;
		base.Dispose();
	}

	[Fact]
	public void NoBannerAdIsReadySoTheSlotStaysBlankUntilAdsAreOffThenStatTipsShow()
	{
		Main main = StartGame();
		// A fixed seed makes the choice of tips repeatable.
		UnityEngine.Random.InitState(1);
		GameObject banner = new GameObject("banner");
		Text tip = Child(banner, "nopub_info", typeof(Text)).GetComponent<Text>();
		banner.AddComponent<UIAdBanner>();
		Engine.RunFrames(60 * 25);
		Assert.Equal("", tip.text);
		// A purchase turns ads off: the banner goes and a stat tip shows in its place every 20 s.
		main.Player.DisableAds = true;
		Assert.True(Engine.RunUntil(() => tip.text != "", 60 * 45));
		Assert.Matches(" [0-9]+$", tip.text);
		// A best score shows among the tips, though the player has never won.
		main.Player.Stats.BestScore = 420;
		// The limit allows up to twenty 20 s tip periods for the best score to come up.
		Assert.True(Engine.RunUntil(() => tip.text == "Best score: 420", 60 * 20 * 20));
		Assert.Equal(0, main.Player.Stats.BestWinStreak);
	}

	[Fact]
	public void ABannerThatStartsBeforeMainShowsItsTipsOnceMainIsReady()
	{
		StartGame().Player.DisableAds = true;
		// The first start only saves DisableAds. Reset and clearing the quitting flag let a fresh
		// Main be created from the scene.
		Engine.Quit();
		Engine.Reset();
		Singleton<Main>.applicationIsQuitting = false;
		// A scene holding the banner beside the start object, whose Start comes later.
		Application.LoadLevel("main_menu");
		Engine.RunFrame();
		GameObject banner = new GameObject("banner");
		Text tip = Child(banner, "nopub_info", typeof(Text)).GetComponent<Text>();
		banner.AddComponent<UIAdBanner>();
		// Init is added after the banner, so the banner starts before Main is ready.
		new GameObject("Init").AddComponent<Init>();
		UnityEngine.Random.InitState(1);
		Assert.True(Engine.RunUntil(() => tip.text != "", 60 * 15));
	}

	[Fact]
	public void NoRewardedVideoIsReadySoDoubleGoldStaysHiddenAndOnlyAFinishedVideoPays()
	{
		Main main = StartGame();
		GameObject go = new GameObject("score");
		Child(go, "Result ScoreValue GoldBaseValue GoldScaleTitle GoldBonusValue GoldTotalValue XpBaseValue XpBoostValue XpBoostNb XpBonusValue bg_XpTotal_title exp_text player_level ScoreTitle button_menu button_fight", typeof(Text));
		Child(go, "bg_gauge", typeof(Slider));
		Child(go, "animation_lvlup mini_avatar_lose mini_avatar_red mini_avatar_01_bg mini_avatar_02_bg mini_avatar_03_bg");
		Child(Child(go, "BtVideoGold", typeof(Button)), "Text", typeof(Text));
		UIScore score = go.AddComponent<UIScore>();
		Battle.Gold = 50;
		Battle.Score = 1000;
		long before = main.Player.Money;
		score.Open(true);
		long gold = main.Player.Money;
		Assert.True(gold > before);
		Engine.RunFrames(180);
		GameObject video = GamesTools.UnityTools.FindChildByName(go, "BtVideoGold");
		Assert.False(video.activeSelf);
		score.OnGoldVideo();
		score.OnGoldVideoResult(ShowResult.Skipped);
		Assert.Equal(gold, main.Player.Money);
		score.OnGoldVideoResult(ShowResult.Finished);
		// With before = 100 and gold = 160 after opening, the finished video adds the same 60
		// again, giving 220, which is 2 × 160 − 100.
		Assert.Equal(2 * gold - before, main.Player.Money);
		Assert.False(video.GetComponent<Button>().interactable);
	}
}
