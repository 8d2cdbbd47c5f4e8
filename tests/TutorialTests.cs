/*
 * Drives the tutorial through the rooms screen and the first battle on scenes built by hand.
 * NewPlayer starts the game and sets up the player as the character screen would. LoadRooms loads
 * the rooms loader level and builds the canvas tree that UIRooms looks up by name. It wires in the
 * help, tutorial and rater panels and the arrows, then runs a frame, ends loading and runs
 * another. Tests move the tutorial along by picking rooms, pressing battle or upgrade, touching
 * the panel and running frames, then read its state, arrows and texts. Restart starts a new
 * session from the saved data, which lets a test check how a saved step resumes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests : BoardTest
{
	public override void Dispose()
	{
		// This clears any enemy-turn pause left by a battle before the base cleanup runs, so it
		// does not carry into the next test.
		Battle.PauseEnemyTurn = false;
		base.Dispose();
	}

	/// <summary>A new player as the character screen leaves them: tutorial started, avatar and name.</summary>
	static Main NewPlayer()
	{
		Main main = StartGame();
		Tutorial.Instance.StartTutorial();
		main.Player.Avatar = EAvatar.WITCH;
		main.Player.Nickname = "Ann";
		// The tag is set by hand so that texts with the player tag show the name, as the welcome
		// text does.
		main.Text.SetTag("player", "Ann");
		return main;
	}

	/// <summary>The rooms scene's canvas with the children UIRooms looks up, ready as its loader leaves it.</summary>
	static UIRooms LoadRooms()
	{
		Application.LoadLevel("rooms_loader");
		GameObject canvas = new GameObject("Canvas_rooms_ui", typeof(AudioSource));
		foreach (string name in new[] { "Text_room_description", "gold_Text", "button_battle", "button_shop", "button_help" }) {
			Child(canvas, name, typeof(Text));
		}
		for (int i = 1; i <= 5; i++) {
			Child(canvas, "room_lvl_0" + i);
			Child(canvas, "button_room" + i, typeof(Button), typeof(Text));
		}
		GameObject top = Child(canvas, "bg_top");
		Child(Child(top, "button_upgrade"), "Button", typeof(Button), typeof(Text));
		Child(Child(top, "bg_mini_skillpoints"), "MiniSkillPointsNb", typeof(Text));
		Child(Child(canvas, "bg_xpboost_nb"), "XpBoostNb", typeof(Text));

		UIRooms rooms = canvas.AddComponent<UIRooms>();
		GameObject help = Child(canvas, "HelpPanel", typeof(Animator));
		Child(help, "Panel_name", typeof(Text));
		Child(help, "Panel_text", typeof(Text));
		rooms.HelpPanel = help.AddComponent<UIHelpPanel>();
		rooms.TutoPanel = TutoPanel(canvas);
		GameObject rater = Child(canvas, "Rater", typeof(Animator));
		foreach (string name in new[] { "rater_text", "rater_yes", "rater_no", "rater_later" }) {
			Child(rater, name, typeof(Text));
		}
		rooms.Rater = rater.AddComponent<UIRater>();
		for (int i = 0; i < 5; i++) {
			// The arrows are indexed by room type, which is how the tests read the treasure arrow.
			rooms.RoomArrows[i] = Child(canvas, "arrow_room" + i);
		}
		rooms.FightArrow = Child(canvas, "arrow_fight");
		rooms.UpgradeArrow = Child(canvas, "arrow_upgrade");
		Engine.RunFrame();
		// The frames on both sides of OnEndLoading give the new components a frame before and
		// after the screen counts as loaded.
		rooms.OnEndLoading();
		Engine.RunFrame();
		return rooms;
	}

	static string TutoText(UIRooms _Rooms)
	{
		return _Rooms.TutoPanel.transform.Find("tuto_text").GetComponent<Text>().text;
	}

	[Fact]
	public void TheTutorialLeadsANewPlayerThroughTheRoomsToTheFirstFight()
	{
		Main main = NewPlayer();
		UIRooms rooms = LoadRooms();
		Tutorial tutorial = Tutorial.Instance;
		Assert.Equal(TutorialData.ETutorialState.HEART, tutorial.State);
		Assert.Equal("Welcome, Ann. This is the heart of your dungeon.", TutoText(rooms));

		// During the HEART step no other room can be picked: the current room stays HEART.
		rooms.OnSelectRoom((int)RoomType.LIBRARY);
		Assert.Equal(RoomType.HEART, rooms.CurrentRoom.Type);
		// The treasure arrow stays hidden through 400 frames until the panel is touched, and it
		// must show within the 400 frames after that.
		Engine.RunFrames(400);
		Assert.False(rooms.RoomArrows[(int)RoomType.TREASURE].activeSelf);
		rooms.TutoPanel.OnTouchPanel();
		Engine.RunFrames(400);
		Assert.True(rooms.RoomArrows[(int)RoomType.TREASURE].activeSelf);

		// Rooms picked in this order each move the tutorial to the state of the same name.
		foreach (RoomType room in new[] { RoomType.TREASURE, RoomType.LIBRARY, RoomType.LAIR }) {
			rooms.OnSelectRoom((int)room);
			Engine.RunFrame();
			Assert.Equal(room.ToString(), tutorial.State.ToString());
		}
		// The first press of battle leaves the level unchanged. Two panel touches then reach
		// START_FIGHT, and only after that does battle load the battle loader.
		rooms.OnBattle();
		Engine.RunFrame();
		Assert.Equal("rooms_loader", Application.loadedLevelName);
		rooms.TutoPanel.OnTouchPanel();
		rooms.TutoPanel.OnTouchPanel();
		Engine.RunFrame();
		Assert.Equal(TutorialData.ETutorialState.START_FIGHT, tutorial.State);
		rooms.OnBattle();
		Engine.RunFrame();
		Assert.Equal("battle_loader", Application.loadedLevelName);
	}

	[Fact]
	public void AfterTheFirstFightThePanelAsksToBuildTheLairThenWaitsForTheLastMessage()
	{
		Main main = NewPlayer();
		// A save made just after the first fight opens the rooms screen at the lair building step.
		main.Player.TutorialDB.State = TutorialData.ETutorialState.DONE_FIRST_FIGHT;
		UIRooms rooms = LoadRooms();
		Assert.Equal(TutorialData.ETutorialState.BUILD_LAIR, Tutorial.Instance.State);
		Assert.Equal("You won your first fight!", TutoText(rooms));
		Engine.RunFrames(400);
		Assert.False(rooms.UpgradeArrow.activeSelf);
		rooms.TutoPanel.OnTouchPanel();
		Engine.RunFrames(400);
		Assert.True(rooms.UpgradeArrow.activeSelf);
		Assert.Equal("Build the lair", rooms.TutoPanel.transform.Find("tuto_objective").GetComponent<Text>().text);

		// Building the lair takes it to level 1, and the cost is paid from weak money, which must
		// then read 1700.
		rooms.OnUpgradeRoom();
		Engine.RunFrames(2);
		Assert.Equal(1, main.Player.GetRoomData(RoomType.LAIR).m_Level);
		Assert.Equal(1700, main.Player.WeakMoney);
		// The last room step waits for its message to be read.
		Assert.Equal(TutorialData.ETutorialState.FINISH_ROOMS_INTRO, Tutorial.Instance.State);
		Assert.Equal("Your dungeon is ready.", TutoText(rooms));
		// Two touches pass the last message, and that leads to SECOND_FIGHT.
		rooms.TutoPanel.OnTouchPanel();
		rooms.TutoPanel.OnTouchPanel();
		Engine.RunFrame();
		Assert.Equal(TutorialData.ETutorialState.SECOND_FIGHT, Tutorial.Instance.State);
	}

	[Theory]
	[InlineData(TutorialData.ETutorialState.SHOW_GOLD, TutorialData.ETutorialState.START_FIGHT, TutorialData.EObjective.SELECT_FIGHT, RoomType.TRAINING)]
	[InlineData(TutorialData.ETutorialState.SHOW_SPELLS, TutorialData.ETutorialState.SHOW_SPELLS, TutorialData.EObjective.NONE, RoomType.HEART)]
	[InlineData(TutorialData.ETutorialState.SHOW_FIGHT_HELP, TutorialData.ETutorialState.THIRD_FIGHT, TutorialData.EObjective.NONE, RoomType.HEART)]
	public void ASaveMadeInAFightResumesAtAStepThatCanBeReplayed(TutorialData.ETutorialState _Saved, TutorialData.ETutorialState _State, TutorialData.EObjective _Objective, RoomType _Room)
	{
		// Each row gives the saved step and the state, objective and room it must resume with. For
		// example, SHOW_GOLD comes back as START_FIGHT with SELECT_FIGHT in the training room,
		// while SHOW_SPELLS stays as it is with no objective.
		Main main = NewPlayer();
		main.Player.TutorialDB.State = _Saved;
		// The objective is set to TOUCH before the restart, so the test sees what the resumed step
		// replaces it with.
		main.Player.TutorialDB.Objective = TutorialData.EObjective.TOUCH;
		main = Restart();
		UIRooms rooms = LoadRooms();
		Assert.Equal(_State, Tutorial.Instance.State);
		Assert.Equal(_Objective, main.Player.TutorialDB.Objective);
		Assert.Equal(_Room, rooms.CurrentRoom.Type);
	}

	[Fact]
	public void TheFirstFightShowsAChainOfGoblinsAndEnemiesThatThePlayerCopiesAndTheTutorialGoesOn()
	{
		Main main = NewPlayer();
		main.Player.TutorialDB.State = TutorialData.ETutorialState.START_FIGHT;
		main = Restart();
		Application.LoadLevel("battle_loader");
		GameObject go = new GameObject("TutorialTrail");
		SceneHelperTests.Trail(go, 0, 0.1f);
		TutorialShowTrail trail = go.AddComponent<TutorialShowTrail>();
		StartBattle(true, _Main: main);
		Tutorial tutorial = Tutorial.Instance;

		// The enemy, then the chain, each until the player touches the panel.
		for (int i = 0; i < 2; i++) {
			Assert.True(UI.TutoUI.IsOpened());
			UI.TutoUI.OnTouchPanel();
			Engine.RunFrame();
		}
		// After the two touches the tutorial waits for the player to copy the chain.
		Assert.Equal(TutorialData.ETutorialState.CHAIN_ATTACK_1, tutorial.State);
		// These are the ids of the shown chain in order.
		Assert.Equal(new[] { 7, 13, 20, 21, 22, 23, 29 }, trail.ShownChain.Select(t => t.TileId));
		foreach (Tile tile in trail.ShownChain) {
			// Each click must be accepted for the chain to count as copied.
			Assert.True(tile.Click());
		}
		// Released as BoardInput does: a chain as long as the shown one is resolved.
		Assert.Equal(trail.ShownChain.Count, Battle.ClickedTiles.Count);
		Battle.ResolveChain(true);
		// Once the chain resolves, the tutorial must reach SHOW_ENEMY_TURN within the limit of 120
		// given to RunUntil.
		Assert.True(Engine.RunUntil(() => tutorial.State == TutorialData.ETutorialState.SHOW_ENEMY_TURN, 120));
	}
}
