/*
 * Runs the demo-version notice against three expiry dates: a past one, none, and a future one. A
 * past date shows the notice, turns it red, and requests a quit after at least 15 s. No date or a
 * future one clears the notice and never quits. DemoScene supplies the notice prefab and the
 * canvas it is placed under.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DemoTests : GameTest
{
	// The scene's canvas and the notice prefab (a Text); the demo object itself.
	static Transform DemoScene()
	{
		((GameObject)Resources.Load("DemoVersionText")).AddComponent<Text>();
		GameObject canvas = new GameObject("Canvas");
		new GameObject("Demo").AddComponent<DemoVersion>();
		Engine.RunFrame();
		return canvas.transform;
	}

	[Fact]
	public void APastExpiryDateQuitsTheGame()
	{
		DemoVersion.SetExpirationDate(DateTime.Now.AddDays(-1));
		Text notice = DemoScene().GetChild(0).GetComponent<Text>();
		Assert.StartsWith("Demo version not for distribution.Expire on ", notice.text);

		// Waits up to 16 s for the quit request.
		Assert.True(Engine.RunUntil(() => Engine.QuitRequested, 16 * 60));
		Assert.Equal("Demo expired ! Application will quit in few seconds...", notice.text);
		Assert.Equal(Color.red, notice.color);
		Assert.True(Time.time >= 15f);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(30)]
	public void WithNoDateOrAFutureOneTheNoticeClearsAndTheGameGoesOn(int _DaysLeft)
	{
		if (_DaysLeft > 0) {
			DemoVersion.SetExpirationDate(DateTime.Now.AddDays(_DaysLeft));
		}
		Text notice = DemoScene().GetChild(0).GetComponent<Text>();
		Assert.Equal(_DaysLeft > 0, notice.text.Contains("Expire on"));

		// 25 s pass with no quit request.
		Assert.False(Engine.RunUntil(() => Engine.QuitRequested, 25 * 60));
		Assert.Equal("", notice.text);
	}

	public override void Dispose()
	{
		// Puts back the unset date, which the 0-day case relies on.
		DemoVersion.SetExpirationDate(new DateTime(1, 1, 1));
		base.Dispose();
	}
}
