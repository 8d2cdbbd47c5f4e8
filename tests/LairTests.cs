/*
 * Tests the lair screen and the creature unlock rules. BuildLair creates the lair, one button per
 * creature under a creatures group, and a details panel with a portrait per creature, then
 * activates the lair and runs a frame. The local Child overload finds a named object on one
 * creature's button. The tests raise the lair level, load stats through Deserialize, or upgrade
 * every room, and then check which creatures are unlocked, the texts shown, and the daily reward
 * panel from the BuildRooms that RoomTests provides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RoomTests;

public class LairTests : GameTest
{
	/// <summary>
	/// The names are in creature order. Entry i must match CreatureType i, because buttons and
	/// portraits are stored at index i and the tests index them by (int)CreatureType.
	/// </summary>
	static readonly string[] Names = { "belle_mere", "shaman", "gorbel", "dark_gob", "dragon", "ogre", "yorkshire" };

	/// <summary>
	/// The lair screen as the scene holds it: a button per creature (two levels under the lair,
	/// named "bt_" plus its key) and the details panel with a portrait per creature.
	/// </summary>
	static UILair BuildLair()
	{
		GameObject root = Child(null, "lair");
		root.SetActive(false);
		UILair lair = root.AddComponent<UILair>();
		GameObject group = Child(root, "creatures");
		GameObject panel = Child(null, "creature_panel");
		panel.SetActive(false);
		UICreatureDetails details = panel.AddComponent<UICreatureDetails>();
		foreach (string name in new[] { "bg_name", "bg_text_ambiant", "button_ok" })
			Child(panel, name, typeof(Text));
		details.Unknown = Child(panel, "unknown");
		// There are seven creatures, one per entry in Names. Each button gets a background, its
		// creature's picture and an unknown marker, and the panel gets that creature's portrait.
		for (int i = 0; i < 7; i++)
		{
			GameObject bt = Child(group, "bt_" + Names[i]);
			foreach (string name in new[] { "bg_creature", Names[i], "unknown" })
				Child(bt, name);
			lair.CreatureButtons[i] = bt.AddComponent<UICreatureButton>();
			details.Creatures[i] = Child(panel, "portrait_" + Names[i]);
		}
		lair.CreaturePanel = panel;
		// The lair is activated only after CreatureButtons and CreaturePanel are filled, then one
		// frame is run, so the component starts with all its parts in place.
		root.SetActive(true);
		Engine.RunFrame();
		return lair;
	}

	/// <summary>
	/// This overload takes a lair and a creature index and looks on that creature's button for the
	/// object named _Name.
	/// </summary>
	static GameObject Child(UILair _Lair, int _Creature, string _Name)
	{
		return GamesTools.UnityTools.FindChildByName(_Lair.CreatureButtons[_Creature].gameObject, _Name);
	}

	[Fact]
	public void TheLairShowsItsCreaturesAsItsLevelUnlocksThem()
	{
		PlayerData player = StartGame().Player;
		UILair lair = BuildLair();
		// Before any upgrade, no creature button is active.
		Assert.All(lair.CreatureButtons, b => Assert.False(b.gameObject.activeSelf));

		// One lair upgrade makes every button active; two frames let the screen catch up.
		player.GetRoomData(RoomType.LAIR).Upgrade();
		Engine.RunFrames(2);
		Assert.All(lair.CreatureButtons, b => Assert.True(b.gameObject.activeSelf));
		int witch = (int)CreatureType.GOBLIN_WITCH, dark = (int)CreatureType.DARTH_GOBLIN;
		// The witch is shown with its own picture, while the dark goblin shows only its unknown
		// marker.
		Assert.True(Child(lair, witch, "shaman").activeSelf);
		Assert.False(Child(lair, witch, "unknown").activeSelf);
		Assert.False(Child(lair, dark, "dark_gob").activeSelf);
		Assert.True(Child(lair, dark, "unknown").activeSelf);

		UICreatureDetails details = lair.CreaturePanel.GetComponent<UICreatureDetails>();
		Text desc = GamesTools.UnityTools.FindChildComponentdByName<Text>(lair.CreaturePanel, "bg_text_ambiant");
		// A locked creature opens the panel with its unlock text and the unknown portrait.
		lair.CreatureButtons[dark].OnCreature();
		Assert.True(lair.CreaturePanel.activeSelf);
		Assert.Equal("Unlocks at lair level 3.", desc.text);
		Assert.True(details.Unknown.activeSelf);

		lair.CreatureButtons[witch].OnCreature();
		Assert.Equal("A champion of your lair: the goblin witch.", desc.text);
		Assert.False(details.Unknown.activeSelf);
		Assert.True(details.Creatures[witch].activeSelf);
		Assert.False(details.Creatures[dark].activeSelf);
	}

	[Fact]
	public void EachLockRuleFromTheDatabaseUnlocksItsCreature()
	{
		PlayerData player = StartGame().Player;
		CreatureData mother = player.GetCreatureData(CreatureType.BELLE_MERE);
		CreatureData gorbel = player.GetCreatureData(CreatureType.GORBEL);
		CreatureData dragon = player.GetCreatureData(CreatureType.DRAGON);
		CreatureData dog = player.GetCreatureData(CreatureType.YORKSHIRE);
		// A new player has only the mother unlocked.
		Assert.Equal(new[] { mother }, player.GetUnlockedCreatures());
		Assert.Equal(SpellType.FIREBALL, dragon.Spell.Type);
		Assert.Equal(1, dragon.Spell.Level);

		// lair2
		Assert.Equal("Unlocks at lair level 2.", gorbel.GetUnlockDesc());
		// From the starting level it takes two upgrades to reach lair level 2; after the first one
		// gorbel is still locked.
		player.GetRoomData(RoomType.LAIR).Upgrade();
		Assert.False(gorbel.Unlocked);
		player.GetRoomData(RoomType.LAIR).Upgrade();
		Assert.True(gorbel.Unlocked);

		// daily: ten returning days, and it stays unlocked
		Assert.Equal("Come back 10 more days to unlock.", dog.GetUnlockDesc());
		// Ten returning days meet the daily rule at once. Setting rdays back to 0 afterwards
		// leaves the creature unlocked.
		Dictionary<string, object> stats = new Dictionary<string, object> { { "rdays", 10 }, { "lastrun", System.DateTime.Now } };
		player.Stats.Deserialize(ref stats);
		Assert.True(dog.Unlocked);
		stats["rdays"] = 0;
		player.Stats.Deserialize(ref stats);
		Assert.True(dog.Unlocked);

		// all: every room at level 5
		Assert.Equal("Unlocks when every room reaches level 5.", dragon.GetUnlockDesc());
		// Upgrades each room five times, checking before every upgrade that the dragon is still
		// locked. Only the final upgrade, which brings the last room to level 5, unlocks it, and
		// at that point every creature is unlocked.
		for (int r = 0; r < (int)RoomType.COUNT; r++)
			for (int i = 0; i < 5; i++)
			{
				Assert.False(dragon.Unlocked);
				player.GetRoomData((RoomType)r).Upgrade();
			}
		Assert.True(dragon.Unlocked);
		Assert.Equal((int)CreatureType.COUNT, player.GetUnlockedCreatures().Count);
	}

	/// <summary>
	/// With 0 days, the day's return earns an XP boost and the text counts down 9 more days. With 9
	/// days, this return is the tenth, so Yorkshire unlocks and the objective points to the lair.
	/// </summary>
	[Theory]
	[InlineData(0, "Daily reward: one XP boost. Come back every day to unlock Yorkshire. Come back 9 more days to unlock.", "")]
	[InlineData(9, "Your reward:\n\nYorkshire", "Select the lair")]
	public void TheDailyRewardCountsTheDaysToItsCreature(int _Days, string _Text, string _Objective)
	{
		PlayerData player = StartGame().Player;
		// lastrun is one day ago, so this start counts as a returning day.
		Dictionary<string, object> stats = new Dictionary<string, object> { { "rdays", _Days }, { "lastrun", System.DateTime.Now.AddDays(-1) } };
		player.Stats.Deserialize(ref stats);
		UIRooms rooms = BuildRooms();
		// 31 frames give the rooms screen time to open the tutorial panel with the reward.
		Engine.RunFrames(31);
		Assert.Equal(1, player.XpBoosts);
		Assert.Equal(_Days == 9, player.GetCreatureData(CreatureType.YORKSHIRE).Unlocked);
		Assert.True(rooms.TutoPanel.IsOpened());
		Assert.Equal(_Text, GamesTools.UnityTools.FindChildComponentdByName<Text>(rooms.TutoPanel.gameObject, "tuto_text").text);
		Assert.Equal(_Objective, GamesTools.UnityTools.FindChildComponentdByName<Text>(rooms.TutoPanel.gameObject, "tuto_objective").text);
	}
}
