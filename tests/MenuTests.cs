/*
 * Tests the main menu and the screens around it: the menu buttons and music, the options panel and
 * its saved sound settings, the credits, the bonus gallery, and the rating prompt in the dungeon.
 * Get finds a component under a named object. Panel creates a hidden, animated panel with named
 * Text and Button children. BuildMenu and BuildRooms create the menu and rooms scenes, wire their
 * fields and run a frame. Settings that must last past a start are checked through Restart, which
 * quits and starts again in the same data folder.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{

	static T Get<T>(GameObject _Root, string _Name) where T : Component
	{
		return GamesTools.UnityTools.FindChildComponentdByName<T>(_Root, _Name);
	}

	// A panel the scene holds hidden: an animator and the named widgets.
	static T Panel<T>(string _Texts, string _Buttons) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name, typeof(Animator));
		go.SetActive(false);
		// Child splits the list on spaces, so one call makes one widget per name.
		Child(go, _Texts, typeof(Text));
		if (_Buttons != null) Child(go, _Buttons, typeof(Button));
		return go.AddComponent<T>();
	}

	// The main menu scene: the menu canvas, its options panel, the credits, the music.
	MainMenu BuildMenu()
	{
		GameObject canvas = new GameObject("Canvas", typeof(Animator));
		Child(canvas, "button_play button_profile button_options button_credits button_moregames", typeof(Text));
		Child(canvas, "button_bonus", typeof(Button), typeof(Text));
		UIMainMenu ui = canvas.AddComponent<UIMainMenu>();
		// Options gets four sound buttons. After sound is turned off, the On button must be
		// clickable and the Off button must not.
		ui.PanelOptions = Panel<UIOptions>("sfx_title music_title button_support button_visitus button_back Options_title version_title", "button_MusicOn button_MusicOff button_SfxOff button_SfxOn");
		GameObject credits = new GameObject("Credits");
		credits.SetActive(false);
		MainMenu menu = new GameObject("MainMenu", typeof(AudioSource)).AddComponent<MainMenu>();
		menu.GameCredits = credits.AddComponent<Credits>();
		// The credits are given three default line styles.
		menu.GameCredits.Styles = new[] { new Credits.LineStyle(), new Credits.LineStyle(), new Credits.LineStyle() };
		menu.MenuCanvas = canvas;
		menu.PanelLock = new GameObject("PanelLock");
		menu.PanelInvited = new GameObject("PanelInvited");
		menu.PanelInvited.SetActive(false);
		// One frame lets the menu components start before the tests use them.
		Engine.RunFrame();
		return menu;
	}

	[Fact]
	public void TheMenuShowsItsButtonsStartsTheMusicAndPlayLoadsTheGame()
	{
		StartGame();
		MainMenu menu = BuildMenu();
		Assert.Equal("Play", Get<Text>(menu.MenuCanvas, "button_play").text);
		// No nickname yet: the bonus gallery is locked.
		Assert.False(Get<Button>(menu.MenuCanvas, "button_bonus").interactable);
		// Thirty frames give the menu music time to start playing.
		Engine.RunFrames(30);
		Assert.True(menu.GetComponent<AudioSource>().isPlaying);
		// OnPlay loads Start, which is seen after one more frame.
		menu.MenuCanvas.GetComponent<UIMainMenu>().OnPlay();
		Engine.RunFrame();
		Assert.Equal("Start", Application.loadedLevelName);
	}

	[Fact]
	public void OptionsSoundOffIsSavedAndReadBackAndMusicOffStopsTheMenuMusic()
	{
		StartGame();
		MainMenu menu = BuildMenu();
		UIMainMenu ui = menu.MenuCanvas.GetComponent<UIMainMenu>();
		ui.OnOptions();
		Engine.RunFrames(30);
		UIOptions options = ui.PanelOptions;
		Assert.True(options.gameObject.activeSelf);
		Assert.Equal("Sound", Get<Text>(options.gameObject, "sfx_title").text);
		// Turning sound off swaps which sound button is clickable, and turning music off stops the
		// menu's AudioSource.
		options.OnDisableSound();
		options.OnDisableMusic();
		Engine.RunFrame();
		Assert.True(Get<Button>(options.gameObject, "button_SfxOn").interactable);
		Assert.False(Get<Button>(options.gameObject, "button_SfxOff").interactable);
		Assert.False(menu.GetComponent<AudioSource>().isPlaying);
		options.OnBack();
		// The panel must be inactive within 60 frames of OnBack.
		Engine.RunFrames(60);
		Assert.False(options.gameObject.activeSelf);

		// Restart keeps the data folder, so both settings must come back from the save.
		Main main = Restart();
		Assert.False(main.Player.EnableSound);
		Assert.False(main.Player.EnableMusic);
	}

	[Fact]
	public void CreditsRunOverTheMenuAndAKeyAfterTheirFirstMomentClosesThem()
	{
		StartGame();
		MainMenu menu = BuildMenu();
		menu.MenuCanvas.GetComponent<UIMainMenu>().OnCredits();
		Engine.RunFrame();
		Assert.False(menu.MenuCanvas.activeSelf);
		// While the credits run the screen never sleeps; the system setting comes back once they
		// close.
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		GameObject root = GameObject.Find("CreditsRoot");
		// The lines are GUIText objects under CreditsRoot, read in the order shown.
		GUIText[] lines = root.GetComponentsInChildren<GUIText>();
		Assert.Equal(new[] { "Credits", "Game", "The game team", "Thanks", "Everyone who played" }, lines.Select(l => l.text));
		// The key that opened them is ignored for a moment.
		Input.SetKey(KeyCode.Space, true);
		// A key held for one frame does nothing; held through 15 more frames it closes the credits
		// and brings the menu back.
		Engine.RunFrame();
		Assert.True(menu.GameCredits.gameObject.activeSelf);
		Engine.RunFrames(15);
		Input.SetKey(KeyCode.Space, false);
		Assert.False(menu.GameCredits.gameObject.activeSelf);
		Assert.True(menu.MenuCanvas.activeSelf);
		Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
		// Their lines go with them, come back with them, and go again once they have run through.
		Assert.False(root.activeSelf);
		menu.MenuCanvas.GetComponent<UIMainMenu>().OnCredits();
		Engine.RunFrame();
		Assert.True(root.activeSelf);
		// Left alone, the credits close by themselves within the 60 * 30 frames allowed here.
		Assert.True(Engine.RunUntil(() => !menu.GameCredits.gameObject.activeSelf, 60 * 30));
		Assert.False(root.activeSelf);
	}

	[Fact]
	public void TheBonusGalleryBrowsesByButtonsAndSwipesAndWraps()
	{
		StartGame();
		// The gallery runs in bonus_loader, and OnBtBack later returns to main_menu.
		Application.LoadLevel("bonus_loader");
		Engine.RunFrame();
		GameObject go = new GameObject("Bonus");
		Child(go, "bonus_title", typeof(Text));
		UIBonus bonus = go.AddComponent<UIBonus>();
		bonus.PicturesList = new[] { Child(go, "pic1"), Child(go, "pic2"), Child(go, "pic3") };
		bonus.PicturesName = new[] { "bonus" };
		Engine.RunFrame();
		// Gives the index of the one active picture, or -1 if none is active.
		Func<int> shown = () => Array.FindIndex(bonus.PicturesList, p => p.activeSelf);
		Text title = Get<Text>(go, "bonus_title");
		Assert.Equal(0, shown());
		Assert.Equal("Bonus", title.text);
		// Going left from the first picture wraps to the last, index 2.
		bonus.OnBtLeft();
		Assert.Equal(2, shown());
		Assert.Equal("Dungeon", title.text);
		// A swipe to the left shows the next picture.
		TouchScript.TouchManager.Instance.Feed(new Vector2(600, 600), true);
		TouchScript.TouchManager.Instance.Feed(new Vector2(100, 600), false);
		Assert.Equal(0, shown());
		bonus.OnBtRight();
		Assert.Equal(1, shown());
		bonus.OnBtBack();
		Engine.RunFrame();
		Assert.Equal("main_menu", Application.loadedLevelName);
	}

	// The dungeon screen as the rooms scene holds it, with its rating panel, once loaded.
	static UIRater BuildRooms()
	{
		GameObject go = new GameObject("rooms_ui", typeof(AudioSource));
		Child(go, "room_lvl_01 room_lvl_02 room_lvl_03 room_lvl_04 room_lvl_05");
		GameObject top = Child(go, "bg_top");
		// The upgrade button's Text sits two levels under button_upgrade, inside its Button.
		Child(Child(Child(top, "button_upgrade"), "Button", typeof(Button)), "Text", typeof(Text));
		Child(Child(top, "bg_mini_skillpoints"), "MiniSkillPointsNb", typeof(Text));
		Child(Child(go, "bg_xpboost_nb"), "XpBoostNb", typeof(Text));
		Child(go, "gold_Text button_battle button_shop button_help Text_room_description", typeof(Text));
		Child(go, "button_room1 button_room2 button_room3 button_room4 button_room5", typeof(Button), typeof(Text));
		UIRooms rooms = go.AddComponent<UIRooms>();
		GameObject hidden = new GameObject("hidden");
		hidden.SetActive(false);
		// The tutorial and help panels share one inactive object, so neither is shown.
		rooms.TutoPanel = hidden.AddComponent<UITuto>();
		rooms.HelpPanel = hidden.AddComponent<UIHelpPanel>();
		rooms.Rater = Panel<UIRater>("rater_text rater_yes rater_no rater_later", null);
		Engine.RunFrame();
		// OnEndLoading is called directly, the point after which the test waits for the prompt.
		rooms.OnEndLoading();
		return rooms.Rater;
	}

	[Fact]
	public void TheRatingPromptOpensInTheDungeonAndLaterKeepsItAwayForTheSession()
	{
		Main main = StartGame();
		// With experience for level 15, the prompt opens within 60 frames.
		main.Player.Experience = main.Player.GetXpForLevel(15);
		UIRater rater = BuildRooms();
		Assert.True(Engine.RunUntil(rater.IsOpened, 60));
		Assert.Equal("Enjoying the game? Please rate it.", Get<Text>(rater.gameObject, "rater_text").text);
		rater.OnLater();
		// Later moves the state to WAIT_THIRD, and the prompt stays shut for the next 120 frames.
		Assert.Equal(PlayerStats.ERaterState.WAIT_THIRD, main.Player.Stats.Rater);
		Assert.False(Engine.RunUntil(rater.IsOpened, 120));
	}

	[Theory]
	[InlineData("OnYes", PlayerStats.ERaterState.DONE)]
	[InlineData("OnNo", PlayerStats.ERaterState.CANCELED)]
	public void AFinalAnswerIsSavedAndThePromptNeverReturns(string _Answer, PlayerStats.ERaterState _State)
	{
		Main main = StartGame();
		main.Player.Experience = main.Player.GetXpForLevel(15);
		UIRater rater = BuildRooms();
		Assert.True(Engine.RunUntil(rater.IsOpened, 60));
		// SendMessage calls OnYes or OnNo by name on the prompt.
		rater.SendMessage(_Answer);
		Assert.Equal(_State, main.Player.Stats.Rater);
		main = Restart();
		Assert.Equal(15, main.Player.Level);
		// After the restart the player is still level 15, yet the rebuilt dungeon does not open
		// the prompt within 120 frames.
		Assert.False(Engine.RunUntil(BuildRooms().IsOpened, 120));
	}
}
