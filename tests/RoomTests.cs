/*
 * Drives the rooms screen that BuildRooms makes against a started game: selecting rooms, reading
 * the upgrade button and help texts, upgrading, and checking the player stat each room raises.
 * Each room's data gives its prices and parameters. An upgrade spends money at once, but the level
 * rises only when the upgrade fx reaches its midpoint, so tests run frames before they read levels
 * or stats.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoomTests : GameTest
{

	/// <summary>
	/// The rooms screen as the scene holds it: the children UIRooms looks up, its panels, and the
	/// treasure's room object with its upgrade fx; then the loader's callback.
	/// </summary>
	internal static UIRooms BuildRooms()
	{
		GameObject ui = Child(null, "rooms_ui", typeof(AudioSource));
		Child(ui, "Text_room_description", typeof(Text));
		for (int i = 1; i <= 5; i++)
		{
			Child(ui, "room_lvl_0" + i);
			Child(ui, "button_room" + i, typeof(Button), typeof(Text));
		}
		GameObject top = Child(ui, "bg_top");
		Child(Child(Child(top, "button_upgrade"), "Button", typeof(Button)), "Text", typeof(Text));
		Child(Child(top, "bg_mini_skillpoints"), "MiniSkillPointsNb", typeof(Text));
		Child(Child(ui, "bg_xpboost_nb"), "XpBoostNb", typeof(Text));
		foreach (string name in new[] { "gold_Text", "button_battle", "button_shop", "button_help" })
			Child(ui, name, typeof(Text));
		GameObject help = Child(ui, "help_panel", typeof(Animator), typeof(UIHelpPanel));
		Child(help, "Panel_name", typeof(Text));
		Child(help, "Panel_text", typeof(Text));
		// Hidden like the other panels the screen opens on demand; the help test checks that
		// OnHelp opens it.
		help.SetActive(false);
		UIRooms rooms = ui.AddComponent<UIRooms>();
		rooms.HelpPanel = help.GetComponent<UIHelpPanel>();
		GameObject tuto = Child(ui, "tuto", typeof(Animator), typeof(UITuto));
		Child(tuto, "tuto_text", typeof(Text));
		Child(tuto, "tuto_objective", typeof(Text));
		rooms.TutoPanel = tuto.GetComponent<UITuto>();
		rooms.Rater = Child(ui, "rater", typeof(UIRater)).GetComponent<UIRater>();
		rooms.TutoPanel.gameObject.SetActive(false);
		rooms.Rater.gameObject.SetActive(false);
		Child(null, "room_treasure", typeof(FXRoomUpgrade));
		// One frame lets the new components start before OnEndLoading, the call the loader's
		// callback makes.
		Engine.RunFrame();
		rooms.OnEndLoading();
		return rooms;
	}

	static string Label(string _Name)
	{
		// The upgrade button's label is the child named "Text" nested under button_upgrade.
		return GamesTools.UnityTools.FindChildComponentdByName<Text>(GameObject.Find("rooms_ui"), _Name).text;
	}

	[Fact]
	public void UpgradingTheTreasureSpendsItsPriceAndRaisesTheGoldCapacity()
	{
		PlayerData player = StartGame().Player;
		UIRooms rooms = BuildRooms();

		rooms.OnSelectRoom((int)RoomType.TREASURE);
		Assert.Equal("Treasure", Label("Text_room_description"));
		// Treasure at level 1: upgrade price 600 and capacity 1500 + 1500 × 1 = 3000.
		Assert.Equal("Upgrade\n600", Label("Text"));
		Assert.Equal(3000, player.MaxWeakMoney);

		rooms.OnUpgradeRoom();
		// 2200 is a new player's gold, as the save tests also assert.
		Assert.Equal(2200 - 600, player.Money);
		// The fx raises the level at its midpoint.
		Assert.Equal(1, rooms.CurrentRoom.m_Level);
		Engine.RunFrames(30);
		Assert.Equal(2, rooms.CurrentRoom.m_Level);
		// At level 2 the capacity is 1500 + 1500 × 2 = 4500, and the next price is 1500.
		Assert.Equal(4500, player.MaxWeakMoney);
		Assert.Equal("Upgrade\n1500", Label("Text"));
	}

	[Theory]
	[InlineData(RoomType.HEART, "+20 health")]
	[InlineData(RoomType.TREASURE, "+1500 gold capacity, +0.25 gold multiplier")]
	[InlineData(RoomType.LIBRARY, "+1 mana")]
	public void HelpTellsWhatTheNextLevelGivesAndTheUpgradeGivesIt(RoomType _Room, string _Gain)
	{
		PlayerData player = StartGame().Player;
		UIRooms rooms = BuildRooms();
		Func<int> stat = () => _Room == RoomType.HEART ? player.MaxHealth : _Room == RoomType.TREASURE ? player.MaxWeakMoney : player.MaxMana;
		int before = stat();

		rooms.OnSelectRoom((int)_Room);
		rooms.OnHelp();
		Assert.True(rooms.HelpPanel.IsOpened());
		Assert.EndsWith("Next level:\n" + _Gain, Label("Panel_text"));

		rooms.OnUpgradeRoom();
		Engine.RunFrames(30);
		// The first word parses with its sign, so "+1500" gives 1500, which is how much the stat
		// must have grown.
		Assert.Equal(int.Parse(_Gain.Split(' ')[0]), stat() - before);
	}

	[Fact]
	public void NoUpgradeWithoutTheGoldNorPastTheLastLevel()
	{
		PlayerData player = StartGame().Player;
		UIRooms rooms = BuildRooms();
		rooms.OnSelectRoom((int)RoomType.LAIR);
		Assert.Equal("Build\n500", Label("Text"));

		// 2200 − 1800 leaves 400, below the 500 build price, so the upgrade is refused and nothing
		// is spent.
		player.UseMoney(1800);
		rooms.OnUpgradeRoom();
		Assert.Equal(0, rooms.CurrentRoom.m_Level);
		Assert.Equal(400, player.Money);

		player.StrongMoney = 100000;
		// Money counts both kinds of gold here: 100000 strong plus the 400 left. Of six calls,
		// five build and upgrade the room to level 5 for 12000 in all; the sixth is refused at the
		// last level.
		for (int i = 0; i < 6; i++)
			rooms.OnUpgradeRoom();
		Assert.Equal(5, rooms.CurrentRoom.m_Level);
		Assert.Equal(100000 + 400 - (500 + 1000 + 2000 + 3500 + 5000), player.Money);
		Assert.Equal("Max", Label("Text"));
		rooms.OnHelp();
		Assert.EndsWith("Maximum level reached.", Label("Panel_text"));
	}

	[Fact]
	public void TheHeaderShowsTheHealthAndManaTheRoomsGive()
	{
		PlayerData player = StartGame().Player;
		player.Avatar = EAvatar.BLADE_DEMON;
		// Raises the heart from level 1 to 2, the level the comment below uses.
		player.GetRoomData(RoomType.HEART).Upgrade();
		GameObject header = Child(null, "header");
		for (int i = 1; i <= 3; i++)
			Child(header, "mini_avatar_0" + i + "_bg");
		foreach (string name in new[] { "avatar_lvl", "life_amount", "mana_amount" })
			Child(header, name, typeof(Text));
		header.AddComponent<UIHeart>();
		Engine.RunFrame();
		Func<string, GameObject> child = _Name => GamesTools.UnityTools.FindChildByName(header, _Name);
		Assert.Equal("1", child("avatar_lvl").GetComponent<Text>().text);
		// Heart level 2: 20 + 20 * 2, plus 135; library level 1: 2 + 2 * 0.5, plus 1.
		Assert.Equal("195", child("life_amount").GetComponent<Text>().text);
		Assert.Equal("4", child("mana_amount").GetComponent<Text>().text);
		// For this avatar only the second mini avatar background shows.
		Assert.True(child("mini_avatar_02_bg").activeSelf);
		Assert.False(child("mini_avatar_01_bg").activeSelf);
	}

	[Fact]
	public void ARoomReadsItsPricesAndParametersFromItsDatabase()
	{
		StartGame();
		RoomData treasure = new RoomData(RoomType.TREASURE);
		Assert.Equal(200, treasure.GetUpgradePrice());
		// Parameter 1 at level L is 1500 + 1500 × L, here 6000. Parameter 2 at level 3 is 1 + 0.25
		// × 3 = 1.75.
		Assert.Equal(1500 + 1500 * 3, treasure.GetParamValueAtLevel(1, 3));
		Assert.Equal(1.75f, treasure.GetParamValueAtLevel(2, 3));
		for (int i = 0; i < 6; i++)
			treasure.Upgrade();
		Assert.False(treasure.CanUpgrade());
		Assert.Equal(5, treasure.m_Level);
	}
}
