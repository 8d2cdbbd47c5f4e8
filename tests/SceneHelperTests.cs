/*
 * Exercises scene helper components on objects built in code: the goblin loader, 2D trails driven
 * by touches, a sine fx and a tutorial path, slide gestures, slider and slideshow animations,
 * camera choice by orientation, a delayed popup, valid marks and the rater call. Trail items are
 * counted as children of the main camera. Frame counts assume 60 frames per second of game time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TouchScript;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SceneHelperTests : GameTest
{
	// The scene's main camera: trail items are laid under it.
	static Transform MainCamera()
	{
		// Tagged MainCamera so it is the camera the trails lay their items under.
		GameObject go = new GameObject("Camera");
		go.tag = "MainCamera";
		go.AddComponent<Camera>();
		return go.transform;
	}

	/// <summary>
	/// Adds a Trail2D whose item template is an inactive dot sprite. With ItemDuration 0, items
	/// stay while the stroke is held, as the touch test shows; ItemFade is how long they fade after
	/// release.
	/// </summary>
	internal static Trail2D Trail(GameObject _Go, float _Duration, float _Fade)
	{
		GameObject dot = new GameObject("dot");
		dot.AddComponent<SpriteRenderer>();
		dot.SetActive(false);
		Trail2D trail = _Go.AddComponent<Trail2D>();
		trail.ItemSprite = dot;
		trail.ItemDuration = _Duration;
		trail.ItemFade = _Fade;
		return trail;
	}

	[Fact]
	public void GoblinGetsAFigureWhoseShadowFollowsAndItAttacksTheDummy()
	{
		// The imported figures the settings name: an animator in its default state, biped, weapon.
		for (int h = 1; h < 3; h++) {
			for (int r = 1; r < 3; r++) {
				// Four prefabs, goblins0101 to goblins0202, since D2 pads each index to two
				// digits.
				GameObject prefab = (GameObject)Resources.Load("AutoImport/goblins" + h.ToString("D2") + r.ToString("D2"));
				prefab.AddComponent<Animator>().Play("idle");
				// The shadow ends up at the goblin's (0, 5, 0) plus this offset, which is (1, 5,
				// 2).
				Child(prefab, "Bip001").transform.localPosition = new Vector3(1, 0, 2);
				Child(prefab, "weapon");
			}
		}
		Animator dummy = new GameObject("dummy").AddComponent<Animator>();
		dummy.enabled = false;
		GameObject go = new GameObject("goblin");
		go.transform.position = new Vector3(0, 5, 0);
		GameObject shadow = Child(go, "shadow");
		go.AddComponent<GoblinLoader>().TrainingDummy = dummy;
		Engine.RunFrame();

		// Child 0 is the shadow, so the loaded figure is child 1.
		GameObject figure = go.transform.GetChild(1).gameObject;
		Animator anim = figure.GetComponent<Animator>();
		Assert.Equal(new Vector3(1, 5, 2), shadow.transform.position);
		// The attack state must come within 240 frames, which is four seconds.
		Assert.True(Engine.RunUntil(() => anim.GetCurrentAnimatorStateInfo(0).IsName("attack"), 4 * 60));
		Assert.True(anim.GetBool("attack"));

		figure.SendMessage("EventAttack"); // the attack clip's event
		Assert.True(dummy.enabled);
		Assert.True(dummy.GetCurrentAnimatorStateInfo(0).IsName("mannequin_anim"));
	}

	[Fact]
	public void ATouchDrawsATrailThatFadesAwayOnRelease()
	{
		Main main = StartGame();
		Transform cam = MainCamera();
		GameObject go = new GameObject("trail");
		Trail2D trail = Trail(go, 0, 0.2f);
		go.AddComponent<Trail2DInput>().Trail = trail;
		Engine.RunFrame();

		TouchManager touch = main.GetComponent<TouchManager>();
		touch.Feed(new Vector2(100, 600), true);
		touch.Feed(new Vector2(200, 600), true);
		// The first point, then one every 2% of the screen (about 20 px here).
		Assert.Equal(5, cam.childCount);
		Engine.RunFrames(30);
		// With duration 0 the items stay for as long as the finger is held.
		Assert.Equal(5, cam.childCount);

		touch.Feed(new Vector2(200, 600), false);
		// A new stroke while the last one fades out draws its own trail, kept while it is held.
		touch.Feed(new Vector2(100, 600), true);
		touch.Feed(new Vector2(200, 600), true);
		Engine.RunFrames(20);
		// 20 frames are about 0.33 s, past the first stroke's 0.2 s fade, so the 5 items left
		// belong to the new stroke.
		Assert.Equal(5, cam.childCount);
		touch.Feed(new Vector2(200, 600), false);
		Assert.True(Engine.RunUntil(() => cam.childCount == 0, 20));

		// Items that live half a second go while the finger rests; its next move draws again.
		trail.ItemDuration = 0.5f;
		touch.Feed(new Vector2(100, 600), true);
		Engine.RunFrames(60);
		// Resting for 60 frames is one second, past the 0.5 s lifetime, so even the first point is
		// gone.
		Assert.Equal(0, cam.childCount);
		touch.Feed(new Vector2(200, 600), true);
		Assert.Equal(4, cam.childCount);
	}

	[Fact]
	public void SinTrailRunsToItsDestinationThenRemovesItself()
	{
		Transform cam = MainCamera();
		GameObject go = new GameObject("fx");
		FxSinTrail fx = go.AddComponent<FxSinTrail>();
		// Amplitude 0 keeps the path a straight 300 px line.
		fx.m_AmplitudeMax = 0;
		Trail2D trail = Trail(go, 1, 0);
		// Started as a spawner starts it: right after it is added, before its Start has run.
		fx.Go(new Vector2(0, 0), new Vector2(300, 0));
		Assert.DoesNotContain("Exception", Logged(() => Engine.RunFrame()));
		Assert.True(Engine.RunUntil(() => fx == null, 20));
		// 12 to 14 items are laid over the 300 px run.
		Assert.InRange(cam.childCount, 12, 14);
		// Its items go after a second; the trail is still on, as nothing told it to finish.
		Assert.True(Engine.RunUntil(() => cam.childCount == 0, 70));
		Assert.True(trail.IsAlive());
	}

	[Fact]
	public void TutorialTrailWalksTheShownTilesOnceAndOnlyThoseTilesAreAllowed()
	{
		Transform cam = MainCamera();
		Tile[] tiles = new Tile[3];
		for (int i = 0; i < 3; i++) {
			GameObject t = new GameObject("tile");
			t.SetActive(false);
			t.transform.position = new Vector3(100, 100 + 300 * i, 0);
			tiles[i] = t.AddComponent<Tile>();
			tiles[i].TileId = i;
		}
		GameObject go = new GameObject("tuto");
		Trail2D trail = Trail(go, 0, 0.1f);
		TutorialShowTrail show = go.AddComponent<TutorialShowTrail>();
		// Tiles 0 and 1 are 300 px apart; with m_Loop off, the walk runs only once and then the
		// trail ends.
		show.m_Speed = 600;
		show.m_Loop = false;
		Engine.RunFrame();

		show.AddTile(tiles[0]);
		show.AddTile(tiles[1]);
		Assert.True(show.AllowTile(tiles[1]));
		// Only tiles passed to AddTile are allowed, and tile 2 never was.
		Assert.False(show.AllowTile(tiles[2]));
		show.Play();
		int most = 0;
		// most keeps the peak item count until the trail dies, which must happen within 90 frames.
		Assert.True(Engine.RunUntil(() => { most = Math.Max(most, cam.childCount); return !trail.IsAlive(); }, 90));
		Assert.InRange(most, 14, 16);
	}

	[Fact]
	public void SlideReportsItsDirectionDistanceAndFrames()
	{
		Main main = StartGame();
		TouchManager touch = main.GetComponent<TouchManager>();
		List<string> seen = new List<string>();
		Vector2 done = Vector2.zero, moved = Vector2.zero;
		main.Slide.Left += (s, e) => seen.Add("left");
		main.Slide.Right += (s, e) => seen.Add("right");
		main.Slide.Up += (s, e) => seen.Add("up");
		main.Slide.Down += (s, e) => seen.Add("down");
		main.Slide.SlideDone += (s, v) => done = v;
		main.Slide.SlideFrame += (s, v) => moved += v;

		touch.Feed(new Vector2(100, 600), true);
		touch.Feed(new Vector2(400, 600), true);
		touch.Feed(new Vector2(460, 600), false);
		Assert.Equal(new[] { "right" }, seen);
		// The slide spans 460 − 100 = 360 px, reported as a fraction of the 720 px screen width:
		// 0.5.
		Assert.Equal(0.5f, done.x, 4);
		// Only the held move is reported per frame, 300 / 720; the 60 px of the release are not
		// added.
		Assert.Equal(300f / 720, moved.x, 4);

		// Too short to count; then a long one down the screen.
		touch.Feed(new Vector2(100, 600), true);
		// 100 px down is too short to raise a direction.
		touch.Feed(new Vector2(100, 500), false);
		touch.Feed(new Vector2(100, 900), true);
		touch.Feed(new Vector2(100, 100), false);
		Assert.Equal(new[] { "right", "down" }, seen);
		// 900 − 100 = 800 px of a 1280 px screen height gives 0.625.
		Assert.Equal(0.625f, done.y, 4);
	}

	[Fact]
	public void SliderAndSlideShowMoveOnWithTime()
	{
		Slider slider = new GameObject("slider").AddComponent<Slider>();
		SliderAnim anim = slider.gameObject.AddComponent<SliderAnim>();
		GameObject[] shots = { new GameObject("shot1"), new GameObject("shot2") };
		ActivateSlideShow show = new GameObject("show").AddComponent<ActivateSlideShow>();
		show.Objects = shots;
		show.DurationPerObject = 0.5f;
		Engine.RunFrame();
		Assert.False(shots[1].activeSelf);

		anim.Go(0.5f);
		Engine.RunFrames(30);
		// Go moves the value toward its target over time rather than at once.
		Assert.Equal(0.2f, slider.value, 2);
		Engine.RunFrames(60);
		Assert.Equal(0.5f, slider.value);
		anim.Go(0.3f);
		Engine.RunFrames(60);
		// Going to a lower target moves the value back down.
		Assert.Equal(0.3f, slider.value);

		Assert.True(Engine.RunUntil(() => shots[0].activeSelf, 40));
		// With Loop off, the show hides the last shot after its time and does not return to the
		// first.
		show.Loop = false;
		Assert.True(Engine.RunUntil(() => shots[1].activeSelf, 40));
		Assert.True(Engine.RunUntil(() => !shots[1].activeSelf, 40));
		Assert.False(shots[0].activeSelf);
	}

	[Fact]
	public void CameraDelayedPopupAndValidMarkFollowTheirState()
	{
		Camera portrait = new GameObject("portrait").AddComponent<Camera>();
		Camera landscape = new GameObject("landscape").AddComponent<Camera>();
		CameraSelect select = new GameObject("cameras").AddComponent<CameraSelect>();
		select.Portrait = portrait;
		select.Landscape = landscape;

		GameObject popup = new GameObject("popup");
		popup.SetActive(false);
		GameObject buttonGo = new GameObject("button");
		Button button = buttonGo.AddComponent<Button>();
		DelayObjectActivation delay = buttonGo.AddComponent<DelayObjectActivation>();
		delay.DelayedObject = popup;
		delay.RandomDelay = false;
		delay.Delay = 0.5f;
		buttonGo.AddComponent<ButtonAnimHandler>();

		GameObject valid = new GameObject("valid"), invalid = new GameObject("invalid");
		UIValidInvalid mark = new GameObject("mark").AddComponent<UIValidInvalid>();
		mark.ShowValid = valid;
		mark.ShowInvalid = invalid;
		Engine.RunFrame();

		Assert.True(portrait.enabled && !landscape.enabled);
		Screen.orientation = ScreenOrientation.LandscapeLeft;
		Engine.RunFrame();
		Assert.True(landscape.enabled && !portrait.enabled);
		Screen.orientation = ScreenOrientation.PortraitUpsideDown;
		Engine.RunFrame();
		// Upside-down portrait leaves the landscape camera on.
		Assert.True(landscape.enabled && !portrait.enabled);

		Assert.True(Engine.RunUntil(() => popup.activeSelf, 40));
		button.interactable = false; // pressed: the popup goes and stays away
		Engine.RunFrames(40);
		Assert.False(popup.activeSelf);
		button.interactable = true;
		Engine.RunFrames(20);
		// Once re-enabled, the popup waits out its 0.5 s delay again: still hidden after 20
		// frames, shown within 20 more.
		Assert.False(popup.activeSelf);
		Assert.True(Engine.RunUntil(() => popup.activeSelf, 20));

		Assert.False(valid.activeSelf || invalid.activeSelf);
		mark.State = UIValidInvalid.EState.VALID;
		// Setting State switches the marks at once, with no frame run.
		Assert.True(valid.activeSelf && !invalid.activeSelf);
		mark.State = UIValidInvalid.EState.INVALID;
		Assert.True(invalid.activeSelf && !valid.activeSelf);
	}

	[Fact]
	public void RaterOpensThroughTheDeviceToolsOnItsUiThread()
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			Singleton<OSTools>.Instance.OpenRater("app|googleplay");
		} finally {
			// Restored in finally so that a throwing call does not leave later output going to
			// this writer.
			Console.SetOut(console);
		}
		// The device calls are checked as text written to the console.
		Assert.Contains(".OSTools.Instance.Initialize", log.ToString());
		Assert.Contains("currentActivity.runOnUiThread", log.ToString());
		Assert.Contains(".OSTools.Instance.OpenRater", log.ToString());
	}

	public override void Dispose()
	{
		// Screen.orientation outlives each test and the camera test changes it, so portrait is put
		// back.
		Screen.orientation = ScreenOrientation.Portrait;
		base.Dispose();
	}
}
