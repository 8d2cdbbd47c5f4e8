/*
 * Tests the spell library: learning and upgrading spells with skill points, filling the active
 * slots, choosing a spell for a slot, resetting for gold, and reading spell values from the
 * database. BuildLibrary creates the select panel, the upgrade panel and the library with its slot
 * buttons, wires the panels into UILibrary, then activates it and runs a frame. Slot reads back
 * the spell a slot button holds, and Find reads a Text under a named object. Choices made in the
 * upgrade panel stay pending: Close(false) applies them to the player and Close(true) drops them,
 * and a closed panel is hidden within 31 frames.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RoomTests;

public class LibraryTests : GameTest
{
	/// <summary>
	/// A spell button as the scene holds it, its icon and button set in the inspector.
	/// </summary>
	static void SpellButton(GameObject _Parent, string _Name)
	{
		GameObject go = Child(_Parent, _Name);
		// The icon and the Button sit on a spell_button child and are handed to the component
		// directly; the other children are added by name only.
		GameObject bt = Child(go, "spell_button", typeof(Image), typeof(Button));
		UISpellButton button = go.AddComponent<UISpellButton>();
		button.IcoSpell = bt.GetComponent<Image>();
		button.BtSpell = bt.GetComponent<Button>();
		foreach (string name in new[] { "ico_endturn", "spell_glow", "ico_spell_lvl1", "ico_spell_lvl2", "ico_spell_lvl3", "ico_lock" })
			Child(go, name);
	}

	/// <summary>
	/// A panel whose animator starts hidden, as its controller does.
	/// </summary>
	static GameObject Panel(string _Name)
	{
		GameObject go = Child(null, _Name, typeof(Animator));
		// isHidden is set to true before the panel is deactivated, so its first opening starts
		// from the hidden state.
		go.GetComponent<Animator>().SetBool("isHidden", true);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// The library screen: three active spell slots, the select panel and the learn panel.
	/// </summary>
	static UILibrary BuildLibrary()
	{
		GameObject select = Panel("spell_select");
		Child(select, "spell_select_title", typeof(Text));
		// Ten groups are made for the select panel and ten for the upgrade panel. The select test
		// expects group 9 not to be found once the panel opens; GameObject.Find skips inactive
		// objects, so the group is not left active.
		for (int i = 1; i <= 10; i++)
		{
			GameObject group = Child(select, "spellselect_group_" + i);
			SpellButton(group, "spell");
			Child(group, "Spell_name", typeof(Text));
			Child(group, "hlight_spell");
		}
		select.AddComponent<UISelectSpell>();

		GameObject upgrade = Panel("spells_upgrade");
		foreach (string name in new[] { "button_valid", "button_cancel", "button_reset", "Panel_name", "text_skillpoints" })
			Child(upgrade, name, typeof(Text));
		Child(upgrade, "scroll_mask", typeof(ScrollRect));
		for (int i = 1; i <= 10; i++)
		{
			GameObject group = Child(upgrade, "spellunlock_group_" + i);
			SpellButton(group, "spell_element");
			Child(group, "spell_name", typeof(Text));
			Child(group, "upgrade_cost", typeof(Text));
			Child(group, "button_upgrade", typeof(Button));
			Child(group, "ico_upgrade");
			Child(group, "ico_unlock");
		}
		upgrade.AddComponent<UIUpgradeSpell>();

		GameObject root = Child(null, "library");
		root.SetActive(false);
		Child(root, "button_spells_panel", typeof(Text));
		GameObject slots = Child(root, "bg_spells_panel");
		// One slot button per active spell, named from spell_group_01 onward; Slot builds the same
		// name from a zero-based index plus one.
		for (int i = 1; i <= PlayerData.MAX_ACTIVE_SPELLS; i++)
			SpellButton(slots, "spell_group_0" + i);
		UILibrary library = root.AddComponent<UILibrary>();
		library.m_SelectSpellPanel = select;
		library.m_UpgradeSpellPanel = upgrade;
		root.SetActive(true);
		Engine.RunFrame();
		return library;
	}

	static Text Find(string _Parent, string _Name)
	{
		return GamesTools.UnityTools.FindChildComponentdByName<Text>(GameObject.Find(_Parent), _Name);
	}

	static SpellType Slot(UILibrary _Library, int _Index)
	{
		SpellData spell = GamesTools.UnityTools.FindChildComponentdByName<UISpellButton>(_Library.gameObject, "spell_group_0" + (_Index + 1)).Spell;
		// A slot whose button holds no spell reads as INVALID.
		return spell == null ? SpellType.INVALID : spell.Type;
	}

	/// <summary>
	/// A player of level 4 (4 skill points) with the witch's spell in slot 0.
	/// </summary>
	static PlayerData Witch()
	{
		PlayerData player = StartGame().Player;
		player.Experience = 4500;
		player.Avatar = EAvatar.WITCH;
		return player;
	}

	[Fact]
	public void SkillPointsLearnAndUpgradeSpellsThatFillTheActiveSlots()
	{
		PlayerData player = Witch();
		UILibrary library = BuildLibrary();
		Assert.Equal(SpellType.POISONARROW, Slot(library, 0));
		Assert.Equal("Skill points: 4", Find("library", "button_spells_panel").text);

		library.OnUnlockSpell();
		UIUpgradeSpell panel = library.m_UpgradeSpellPanel.GetComponent<UIUpgradeSpell>();
		Assert.True(panel.IsOpened());
		Assert.Equal("Learn: 1", Find("spells_upgrade", "upgrade_cost").text);
		// Learning Fireball costs 1 point and its second level costs 2, so 4 - 1 - 2 leaves 1, and
		// the next level would cost 3.
		panel.OnSpellUpgrade((int)SpellType.FIREBALL);
		panel.OnSpellUpgrade((int)SpellType.FIREBALL);
		Assert.Equal("Skill points: 1", Find("spells_upgrade", "text_skillpoints").text);
		Assert.Equal("Upgrade: 3", Find("spells_upgrade", "upgrade_cost").text);
		// Until the panel closes, the player's spell data is untouched.
		Assert.Equal(0, player.GetSpellData(SpellType.FIREBALL).Level);

		panel.Close(false);
		// Close(false) applies both levels. The newly learned spell takes the first free slot,
		// slot 1, behind Poison Arrow.
		Assert.Equal(2, player.GetSpellData(SpellType.FIREBALL).Level);
		Assert.Equal(1, player.SkillPoints);
		Assert.Equal(SpellType.FIREBALL, Slot(library, 1));
		Assert.Equal("Skill points: 1", Find("library", "button_spells_panel").text);
		Engine.RunFrames(31);
		Assert.False(panel.gameObject.activeSelf);
	}

	[Fact]
	public void UpgradesCostWhatThePointsAllowAndCancelKeepsThePlayer()
	{
		PlayerData player = Witch();
		UILibrary library = BuildLibrary();
		library.OnUnlockSpell();
		UIUpgradeSpell panel = library.m_UpgradeSpellPanel.GetComponent<UIUpgradeSpell>();
		// Curse is pressed four times, but only the first two presses take effect;
		// spellunlock_group_5 is the group the test reads for Curse.
		for (int i = 0; i < 4; i++)
			panel.OnSpellUpgrade((int)SpellType.CURSE);
		// 1 + 2 points spent; the third level's 3 are more than the 1 left.
		Assert.Equal(2, GameObject.Find("spellunlock_group_5").GetComponentInChildren<UISpellButton>().Spell.Level);
		Assert.Equal("Skill points: 1", Find("spells_upgrade", "text_skillpoints").text);
		Assert.False(GamesTools.UnityTools.FindChildComponentdByName<Button>(GameObject.Find("spellunlock_group_5"), "button_upgrade").interactable);

		// Close(true) drops the pending levels, so Curse stays at 0, all 4 points remain, and the
		// panel reopens showing 4.
		panel.Close(true);
		Assert.Equal(0, player.GetSpellData(SpellType.CURSE).Level);
		Assert.Equal(4, player.SkillPoints);
		Engine.RunFrames(31);
		library.OnUnlockSpell();
		Assert.Equal("Skill points: 4", Find("spells_upgrade", "text_skillpoints").text);
	}

	[Fact]
	public void TheSelectPanelPutsALearnedSpellInASlotOrOpensTheLearnPanel()
	{
		PlayerData player = Witch();
		UILibrary library = BuildLibrary();
		library.OnUnlockSpell();
		UIUpgradeSpell upgrade = library.m_UpgradeSpellPanel.GetComponent<UIUpgradeSpell>();
		// Three spells are learned but only two slots are free, so Blood Rage stays out of the
		// slots.
		foreach (SpellType spell in new[] { SpellType.FIREBALL, SpellType.THUNDERSTORM, SpellType.BLOODRAGE })
			upgrade.OnSpellUpgrade((int)spell);
		upgrade.Close(false);
		Engine.RunFrames(31);
		Assert.Equal(new[] { SpellType.POISONARROW, SpellType.FIREBALL, SpellType.THUNDERSTORM }, new[] { Slot(library, 0), Slot(library, 1), Slot(library, 2) });

		// Choosing slot 2 opens the select panel for that slot.
		library.OnChooseSpell(2);
		UISelectSpell select = library.m_SelectSpellPanel.GetComponent<UISelectSpell>();
		Assert.True(select.IsOpened());
		// The slot's spell, then the learned spell no slot holds, then those not learned.
		Assert.Equal("Thunderstorm I", Find("spellselect_group_1", "Spell_name").text);
		Assert.Equal("Blood Rage I", Find("spellselect_group_2", "Spell_name").text);
		Assert.Equal("Life Leech", Find("spellselect_group_3", "Spell_name").text);
		Assert.Null(GameObject.Find("spellselect_group_9"));
		// Entry 1 is Blood Rage. It replaces Thunderstorm in slot 2, and the panel closes.
		select.OnSpellSelected(1);
		Assert.Equal(SpellType.BLOODRAGE, player.GetActiveSpell(2));
		Assert.Equal(SpellType.BLOODRAGE, Slot(library, 2));
		Assert.False(select.IsOpened());

		// For slot 0, entry 0 is Poison Arrow and entry 1 the freed Thunderstorm, so entry 2 is a
		// spell not yet learned. The slot keeps Poison Arrow and the learn panel opens instead.
		library.OnChooseSpell(0);
		select.OnSpellSelected(2);
		Assert.Equal(SpellType.POISONARROW, player.GetActiveSpell(0));
		Assert.True(upgrade.IsOpened());
	}

	[Fact]
	public void ResetGivesThePointsBackForGoldAndEmptiesTheSlots()
	{
		Main main = StartGame();
		PlayerData player = main.Player;
		player.Experience = 4500;
		UILibrary library = BuildLibrary();
		library.OnUnlockSpell();
		UIUpgradeSpell upgrade = library.m_UpgradeSpellPanel.GetComponent<UIUpgradeSpell>();
		// Fireball twice (1 + 2) and Curse once (1) spend all 4 points.
		upgrade.OnSpellUpgrade((int)SpellType.FIREBALL);
		upgrade.OnSpellUpgrade((int)SpellType.FIREBALL);
		upgrade.OnSpellUpgrade((int)SpellType.CURSE);
		upgrade.Close(false);
		Engine.RunFrames(31);
		Assert.Equal(0, player.SkillPoints);
		library.OnUnlockSpell();

		// 2200 gold is short of the 2500 a reset costs at level 4: the dialog only says so.
		upgrade.OnReset();
		Assert.Equal("Reset all spells for 2500 gold?", main.SimpleDialog.Text);
		// GUI.Pressed picks the dialog button that counts as pressed during the next frame.
		GUI.Pressed = "OK";
		Engine.RunFrame();
		// OK only closes the dialog; nothing is reset.
		Assert.False(main.SimpleDialog.IsShown());
		Assert.Equal(2, player.GetSpellData(SpellType.FIREBALL).Level);

		// 2200 plus the 1000 added here makes 3200, enough for the 2500 price, which leaves 700 in
		// Money.
		player.StrongMoney = 1000;
		upgrade.OnReset();
		GUI.Pressed = "YES";
		Engine.RunFrame();
		Assert.Equal(3200 - 2500, player.Money);
		Assert.Equal(4, player.SkillPoints);
		Assert.Equal(0, player.GetSpellData(SpellType.FIREBALL).Level);
		Assert.Equal(0, player.GetSpellData(SpellType.CURSE).Level);
		Assert.Equal(SpellType.INVALID, player.GetActiveSpell(0));
		Assert.Equal(SpellType.INVALID, player.GetActiveSpell(1));
		// The open panel shows the points given back and the spells to learn again.
		Assert.Equal("Skill points: 4", Find("spells_upgrade", "text_skillpoints").text);
		Assert.Equal("Learn: 1", Find("spells_upgrade", "upgrade_cost").text);
	}

	[Fact]
	public void ASpellReadsItsPriceManaAndParametersFromItsDatabase()
	{
		StartGame();
		// Before any level is set, learning Fireball costs 1 point and casting it costs 0 mana.
		SpellData fireball = SpellFactory.Create(SpellType.FIREBALL);
		Assert.Equal(1, fireball.GetUpgradePrice());
		Assert.Equal(0, fireball.GetManaCost());
		fireball.Level = 3;
		Assert.Equal(4, fireball.GetUpgradePrice());
		// At level 3 the mana is 3 + (int)(3 * 0.25 * 2) = 3 + (int)1.5 = 4, and the parameter is
		// 3 + 3 * 0.5 * 2 = 6.
		Assert.Equal(3 + (int)(3 * 0.25f * 2), fireball.GetManaCost());
		Assert.Equal(3 + 3 * 0.5f * 2, fireball.GetParamValue(1));
		Assert.True(fireball.EndTurn);
		// The level is capped: setting 9 stores 5, and at that level CanUpgrade returns false.
		fireball.Level = 9;
		Assert.Equal(5, fireball.Level);
		Assert.False(fireball.CanUpgrade());
	}
}
