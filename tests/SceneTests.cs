/*
 * Checks scene tracking and back-key handling, play-time counting and deep-link invites on a
 * started game. PressBack waits between presses so that each one counts. In the dungeon, back
 * returns to main_menu; in the menu it opens a quit dialog, which a second back closes and a YES
 * answer turns into a quit.
 */
using System.Collections.Generic;
using System.Reflection;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class SceneTests : GameTest
{
	/// <summary>Holds the back key for one frame, a fifth of a second after the last press.</summary>
	static void PressBack()
	{
		// 13 frames at 60 a second are about 0.22 s, just over a fifth of a second.
		Engine.RunFrames(13);
		Input.SetKey(KeyCode.Escape, true);
		Engine.RunFrame();
		Input.SetKey(KeyCode.Escape, false);
	}

	[Fact]
	public void ScenesAreTrackedAndBackLeavesTheDungeonForTheMenu()
	{
		StartGame();
		Engine.RunFrame();
		Assert.Equal(Main.EScene.MAIN_MENU, Main.CurrentScene);
		// rooms_loader is tracked as the dungeon scene.
		Application.LoadLevel("rooms_loader");
		Engine.RunFrame();
		Assert.Equal(Main.EScene.DUNGEON, Main.CurrentScene);
		PressBack();
		Assert.Equal("main_menu", Application.loadedLevelName);
	}

	[Fact]
	public void BackInTheMenuAsksToQuitAgainCancelsAndYesQuits()
	{
		Main main = StartGame();
		PressBack();
		Assert.True(main.SimpleDialog.IsShown());
		Assert.Equal("Quit the game?", main.SimpleDialog.Text);
		PressBack();
		Assert.False(main.SimpleDialog.IsShown());
		Assert.False(Engine.QuitRequested);
		PressBack();
		// Makes the dialog's YES button read as pressed on the next frame.
		GUI.Pressed = "YES";
		Engine.RunFrame();
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void PlayTimeCountsWholeSecondsInKnownScenesOnly()
	{
		Main main = StartGame();
		main.Player.Changed();
		Engine.Pause(true);
		long start = main.Player.Stats.TotalPlayTime;
		// 10.5 s in the menu: 10 whole seconds, and each save adds 1.
		Engine.RunFrames(630);
		main.Player.Changed();
		Engine.Pause(true);
		long menu = main.Player.Stats.TotalPlayTime;
		// unknown_level is not a tracked scene, so its 10 seconds add nothing and only the save's
		// 1 counts.
		Application.LoadLevel("unknown_level");
		Engine.RunFrames(600);
		main.Player.Changed();
		Engine.Pause(true);
		Assert.Equal(11, menu - start);
		Assert.Equal(1, main.Player.Stats.TotalPlayTime - menu);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void DeepLinkExtrasNamingTheAppCountAsAnInvite(bool _AsDictionary)
	{
		Main main = StartGame();
		object extras = _AsDictionary ? new Dictionary<string, object> { { "fb_app_id", "1" } } : (object)"{fb_app_id: 1}";
		Result link = new Result { ResultDictionary = new Dictionary<string, object> { { "extras", extras } } };
		// The handler FB.GetAppLink calls back; the stand-in itself answers with no link.
		typeof(Main).GetMethod("OnFacebookAppLink", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { link });
		Assert.Equal("invite", main.Account.FacebookInviteId);
	}
}
