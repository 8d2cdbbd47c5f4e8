/*
 * Checks three overlays: the version display draws with a white label skin that differs from the
 * game's skin asset; the async loader loads its scenes in order, skips any whose guard object
 * already exists, calls its named callback once and deactivates itself; the lock screen registers
 * with Main, shows its items while locked and clears everything when destroyed.
 */
using UnityEngine;
using Xunit;

public class OverlayTests : GameTest
{
	// Stands for the script a loader scene names in its callback.
	public class LoadReceiver : MonoBehaviour
	{
		public int Calls;
		void OnLoaded() { Calls++; }
	}

	[Fact]
	public void VersionOverlayDrawsWithItsOwnWhiteSkin()
	{
		Singleton<DisplayVersion>.Instance.Initialize();
		Engine.RunFrame();
		Assert.Equal(Color.white, GUI.skin.label.normal.textColor);
		Assert.NotEqual(Color.white, ((GUISkin)Resources.Load("UISkinGame")).label.normal.textColor);
	}

	[Fact]
	public void LoaderLoadsItsScenesSkipsThoseAlreadyThereCallsBackAndHidesItself()
	{
		new GameObject("UIRooms");
		LoadReceiver receiver = new GameObject("Receiver").AddComponent<LoadReceiver>();
		GameObject go = new GameObject("Loader");
		// The loader stays inactive until its fields are set, so it only starts work when
		// activated below.
		go.SetActive(false);
		AsyncLoader loader = go.AddComponent<AsyncLoader>();
		loader.Scenes = new[] { "battle_board", "battle_fx", "rooms_ui" };
		// Entries pair with Scenes by index. The empty entries guard nothing, while "UIRooms"
		// exists above, so only rooms_ui is skipped.
		loader.DontLoadIfObject = new[] { "", "", "UIRooms" };
		loader.Callback = "Receiver::LoadReceiver::OnLoaded";
		go.SetActive(true);

		// Every scene the loader asks for in one frame loads, in order; the engine logs each.
		string log = Logged(() => Engine.RunFrames(3));
		Assert.Matches("Level loaded: battle_board\\s+Level loaded: battle_fx", log);
		Assert.DoesNotContain("Level loaded: rooms_ui", log);
		Assert.Equal("battle_fx", Application.loadedLevelName);
		Assert.Equal(1, receiver.Calls);
		Assert.False(go.activeSelf);
	}

	[Fact]
	public void LockScreenRegistersWithMainShowsItsItemsAndHidesThemWhenGone()
	{
		StartGame();
		GameObject item = new GameObject("lock");
		item.SetActive(false);
		GameObject go = new GameObject("LockScreen");
		// Kept inactive so m_LockItems is set before the screen registers itself on activation.
		go.SetActive(false);
		UILockScreen screen = go.AddComponent<UILockScreen>();
		screen.m_LockItems = new[] { item };
		go.SetActive(true);
		Assert.Same(screen, Main.LockInterface);

		Main.LockScreen();
		Assert.True(item.activeSelf);
		Assert.True(Main.IsLockedScreen());
		Main.UnlockScreen();
		Assert.False(Main.IsLockedScreen());

		Main.LockScreen();
		// Destroy takes effect at the end of the frame, so one frame must run before checking that
		// Main has let go of the screen.
		Object.Destroy(go);
		Engine.RunFrame();
		Assert.Null(Main.LockInterface);
		Assert.False(item.activeSelf);
		Assert.False(Main.IsLockedScreen());
	}
}
