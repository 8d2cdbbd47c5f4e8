/*
 * Drives the first-run flow against the engine: after StartGame, BuildIntroScene creates the
 * character screen and the intro as hidden objects and hands both to a GameIntro, then frames are
 * run so that component can show one or the other. One test plays a new player through choosing a
 * character, the name check, the intro dialog and the load of rooms_loader. The other gives the
 * player an avatar first and expects both screens to be skipped. The scene is always built after
 * StartGame has loaded main_menu and run its frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class IntroTests : GameTest
{
	/// <summary>
	/// These are fields so each test can reach the screens BuildIntroScene creates; xUnit makes a
	/// new instance per test, so no test sees another's objects.
	/// </summary>
	GameObject m_SelectChar, m_Intro, m_Dialog;

	/// <summary>The intro scene: GameIntro with its character screen and its intro, both hidden.</summary>
	void BuildIntroScene()
	{
		m_SelectChar = new GameObject("UISelectChar");
		foreach (string name in new[] { "panel_top_title", "AvatarDescription", "EmptyName" }) {
			Child(m_SelectChar, name, typeof(Text));
		}
		Child(m_SelectChar, "ico_spell", typeof(Image));
		Child(m_SelectChar, "InputField", typeof(InputField));
		// i runs from 1 to 3, creating avatar01 to avatar03; after two presses to the left the
		// test expects avatar01 to be the one shown.
		for (int i = 1; i < 4; i++) {
			Child(m_SelectChar, "avatar0" + i);
		}
		m_SelectChar.AddComponent<UISelectChar>();
		m_SelectChar.SetActive(false);

		m_Intro = new GameObject("UIIntro");
		Child(m_Intro, "Subtitle", typeof(Text), typeof(Animator));
		Child(m_Intro, "bg_sub");
		GameObject illus = Child(m_Intro, "IntroPanel");
		Child(illus, "intro_illus", typeof(Animator));
		m_Dialog = Child(m_Intro, "DialogPanel");
		foreach (string name in new[] { "tuto_text", "tuto_objective", "Now" }) {
			Child(m_Dialog, name, typeof(Text));
		}
		UIIntro intro = m_Intro.AddComponent<UIIntro>();
		intro.IntroPanel = illus;
		// The UITuto added here is the one the test later drives with OnTouchPanel.
		intro.DialogPanel = m_Dialog.AddComponent<UITuto>();
		m_Dialog.SetActive(false);
		m_Intro.SetActive(false);

		// GameIntro is created last, after both screens exist and are hidden, and is given them
		// through its fields.
		GameIntro game = new GameObject("GameIntro").AddComponent<GameIntro>();
		game.m_UISelectChar = m_SelectChar;
		game.m_UIIntro = m_Intro;
	}

	[Fact]
	public void ANewPlayerChoosesACharacterWatchesTheIntroAndGoesToTheDungeon()
	{
		Main main = StartGame();
		BuildIntroScene();
		// After these two frames the character screen is active and the tutorial is in INTRO. The
		// returning-player test needs only one frame to reach rooms_loader.
		Engine.RunFrames(2);
		Assert.True(m_SelectChar.activeSelf);
		Assert.Equal(TutorialData.ETutorialState.INTRO, Tutorial.Instance.State);

		UISelectChar select = m_SelectChar.GetComponent<UISelectChar>();
		// Two presses to the left from the starting avatar land on the witch, whose description
		// and picture are checked next.
		select.OnNGUILeft();
		select.OnNGUILeft();
		Text desc = m_SelectChar.transform.Find("AvatarDescription").GetComponent<Text>();
		Assert.Equal("The witch. Starts with Poison Arrow.", desc.text);
		Assert.True(m_SelectChar.transform.Find("avatar01").gameObject.activeSelf);
		InputField name = m_SelectChar.GetComponentInChildren<InputField>();
		// A one-letter name is refused, so the avatar stays NONE; the three-letter "Ann" is then
		// accepted.
		name.text = "A";
		select.OnNGUIOk();
		Assert.Equal(EAvatar.NONE, main.Player.Avatar);
		name.text = "Ann";
		select.OnNGUIOk();
		Assert.Equal(EAvatar.WITCH, main.Player.Avatar);
		Assert.Equal(SpellType.POISONARROW, main.Player.GetActiveSpell(0));
		// The tagged tutorial text now carries the chosen name.
		Assert.Equal("Welcome, Ann. This is the heart of your dungeon.{p}If it falls, you lose the fight.", main.Text.GetTagged("tuto_heart"));

		Engine.RunFrame();
		Assert.True(m_Intro.activeSelf);
		Assert.False(m_SelectChar.activeSelf);
		// The second argument bounds the wait; RunUntil returns false if the dialog has not shown
		// by then.
		Assert.True(Engine.RunUntil(() => m_Dialog.activeSelf, 3000));
		Assert.Equal("Your dungeon lies in ruins.", m_Dialog.transform.Find("tuto_text").GetComponent<Text>().text);
		UITuto dialog = m_Dialog.GetComponent<UITuto>();
		// Two touches end the dialog, and rooms_loader must be loaded within the next 5 frames.
		dialog.OnTouchPanel();
		dialog.OnTouchPanel();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "rooms_loader", 5));
	}

	[Fact]
	public void APlayerWithACharacterGoesStraightToTheDungeon()
	{
		// The avatar is set before the scene exists, so after one frame the game is already in
		// rooms_loader and the tutorial is DONE.
		StartGame().Player.Avatar = EAvatar.ARMOR_DEMON;
		BuildIntroScene();
		Engine.RunFrame();
		Assert.Equal("rooms_loader", Application.loadedLevelName);
		Assert.False(m_SelectChar.activeSelf);
		Assert.Equal(TutorialData.ETutorialState.DONE, Tutorial.Instance.State);
	}
}
