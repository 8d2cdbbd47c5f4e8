using System;
using System.Reflection;
using GamesTools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The battle scene's objects the board's code looks up (the tile models TilesFactory clones, the
/// tile and counter prefabs, BoardMain, the camera, the Battle object) and, when asked, the battle
/// UI with its end and score panels.
/// </summary>
public abstract class BoardTest : GameTest
{
	protected UIBattle UI;
	/// <summary>The material of the enemies' attack effect.</summary>
	protected readonly Material AttackFX = new Material();

	/// <summary>Starts the game, unless _Main is the one already started, then the battle.</summary>
	protected void StartBattle(bool _WithUI = false, SpellType _Spell = SpellType.INVALID, Main _Main = null)
	{
		PlayerData player = (_Main ?? StartGame()).Player;
		if (_Spell != SpellType.INVALID) {
			// Learnt, in the first slot.
			player.SetActiveSpell(0, _Spell);
			player.GetSpellData(_Spell).Level = 1;
		}
		foreach (string n in "joker crystal mana gold01 gold02 knight_norm knight_champion mage_norm mage_champion thief_norm thief_champion ico_death BoardMain".Split(' '))
			new GameObject(n);
		for (int i = 1; i <= 7; i++) {
			new GameObject("gob_norm_0" + i);
			new GameObject("gob_champion_0" + i);
		}
		foreach (string n in "knight_norm mage_norm thief_norm".Split(' '))
			Child(GameObject.Find(n), "fx_attack", typeof(MeshRenderer), typeof(UVScroll)).GetComponent<MeshRenderer>().materials = new[] { AttackFX };
		GameObject.Find("gob_champion_01").AddComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds { size = Vector3.one } };
		((GameObject)Resources.Load("Stat")).AddComponent<TextMesh>();
		((GameObject)Resources.Load("PrefabTile")).AddComponent<Tile>();
		new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
		if (_WithUI) {
			const string avatars = " mini_avatar_01_bg mini_avatar_02_bg mini_avatar_03_bg mini_avatar_lose mini_avatar_red";
			UI = Build("Canvas_battle_screen", "bg_down bg_down/player_level:Text Slider_mana:Slider mana_text:Text Slider_life:Slider" +
				" life_text:Text Slider_ennemies:Slider EnemyLevel:Text EnemyLife:Text EnemyName:Text champion_lose" +
				" friend_avatar_lose bg_champions_mini bg_champions_mini/knight bg_champions_mini/mage bg_champions_mini/thief" +
				" bg_champions_mini/friend_avatar_01_bg bg_champions_mini/friend_avatar_02_bg bg_champions_mini/friend_avatar_03_bg" +
				" spell01_panel spell01_panel/spell_button:Image,Button spell01_panel/spell_glow spell01_panel/ico_endturn" +
				" spell01_panel/ico_spell_lvl1 spell01_panel/ico_spell_lvl2 spell01_panel/ico_spell_lvl3 spell01_panel/cost_Text:Text" +
				avatars.Replace(" mini", " bg_down/mini"), typeof(UIBattle)).GetComponent<UIBattle>();
			UI.BattleEndUI = Build("BattleEnd", "endgame_text:Text player_level:Text bg_endgame_win:Image bg_endgame_lose:Image" + avatars, typeof(Animator), typeof(UIBattleEnd)).GetComponent<UIBattleEnd>();
			UI.ScoreUI = Build("Score", "Result:Text ScoreValue:Text GoldBaseValue:Text GoldScaleTitle:Text GoldBonusValue:Text" +
				" GoldTotalValue:Text XpBaseValue:Text XpBoostValue:Text XpBoostNb:Text XpBonusValue:Text bg_XpTotal_title:Text" +
				" bg_gauge:Slider exp_text:Text player_level:Text animation_lvlup ScoreTitle:Text button_menu:Text button_fight:Text" +
				" BtVideoGold:Button BtVideoGold/Text:Text" + avatars, typeof(UIScore)).GetComponent<UIScore>();
			UI.ScoreUI.gameObject.SetActive(false);
			UI.TutoUI = TutoPanel(UI.gameObject);
			UI.EnemyArrows = UI.PlayerArrows = new GameObject[0];
			UI.HelpSpells = Child(UI.gameObject, "HelpSpells");
		}
		new GameObject("Battle", typeof(AudioSource), typeof(Battle));
		// The battle starts, then the tiles it made start.
		Engine.RunFrames(2);
	}

	/// <summary>An object with the components and the children "name:Type,Type" or "parent/name:Type".</summary>
	static GameObject Build(string _Name, string _Children, params Type[] _Components)
	{
		GameObject root = new GameObject(_Name, _Components);
		foreach (string item in _Children.Split(' ')) {
			string[] part = item.Split(':');
			string[] path = part[0].Split('/');
			GameObject child = new GameObject(path[path.Length - 1]);
			child.transform.SetParent(path.Length > 1 ? UnityTools.FindChildByName(root, path[0]).transform : root.transform);
			if (part.Length > 1) {
				foreach (string t in part[1].Split(','))
					child.AddComponent(typeof(Text).Assembly.GetType("UnityEngine.UI." + t));
			}
		}
		return root;
	}

	protected static Tile SetTile(int _Id, ETileType _Type, int _Strength, int _Health)
	{
		Tile tile = Battle.TileGrid[_Id];
		tile.SetType(_Type);
		tile.SetLevel(1);
		tile.InitMesh();
		tile.Strength = _Strength;
		tile.Health = _Health;
		return tile;
	}

	/// <summary>Column 0 from the top: two enemies under tile 0, and below them the goblin champion
	/// the player drags from; released as BoardInput does.</summary>
	protected static Tile[] ChainTwoEnemies()
	{
		Tile[] enemies = { SetTile(6, ETileType.ENEMY, 2, 3), SetTile(12, ETileType.ENEMY, 4, 5) };
		Assert.True(SetTile(18, ETileType.GOBLIN_CHAMPION, 8, 9).Click() && enemies[1].Click() && enemies[0].Click());
		Battle.ResolveChain(true);
		return enemies;
	}

	protected static int Strikes()
	{
		int strikes = 0;
		foreach (Tile t in Battle.TileGrid) {
			if ((t.GetTileType() == ETileType.ENEMY || t.GetTileType() == ETileType.ENEMY_CHAMPION) && t.Turn > 0)
				strikes += t.Strength;
		}
		return strikes;
	}
}

public class BattleTests : BoardTest
{
	[Fact]
	public void AChainOfEnemiesClearsThemScoresRefillsTheColumnAndTheOthersStrikeBack()
	{
		StartBattle();
		Assert.Equal(Battle.EState.READY, Battle.State);
		Tile top = Battle.TileGrid[0];
		SetTile(35, ETileType.ENEMY, 5, 50).Turn = 1;
		int enemies = Battle.EnemiesGroupSize;

		Tile[] chain = ChainTwoEnemies();
		int strikes = Strikes();

		Assert.True(Engine.RunUntil(() => Battle.State == Battle.EState.READY, 300));
		Assert.True(chain[0] == null && chain[1] == null);
		Assert.Equal((2 + 3 + 4 + 5) * Battle.EnemyLevel, Battle.Score);
		Assert.Equal(enemies - 2, Battle.EnemiesGroupSize);
		// The tile above fell two lines, and two new ones came down into lines 0 and 1.
		Assert.Same(top, Battle.TileGrid[12]);
		for (int i = 0; i < Battle.BoardNbLines * Battle.BoardNbColumns; i++) {
			Assert.Equal("Case" + i, Battle.TileGrid[i].name);
		}
		Assert.Equal(8, Battle.TileGrid[18].Health);
		Assert.Equal(Singleton<Main>.Instance.Player.MaxHealth - strikes, Battle.HeartHP);
		// The strikers' attack effect scrolls.
		Engine.RunFrame();
		Assert.True(AttackFX.mainTextureOffset != Vector2.zero);
	}

	[Fact]
	public void ABattleSceneStartedBeforeMainIsReadyWaitsForItWithoutAnError()
	{
		// As at launch: no battle has run yet.
		typeof(Battle).GetField("m_State", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Battle.EState.INVALID);
		string log = Logged(() => {
			new GameObject("Battle", typeof(AudioSource), typeof(Battle));
			Engine.RunFrame();
		});
		Assert.Equal(Battle.EState.INVALID, Battle.State);
		Assert.DoesNotContain("Exception", log);
	}

	/// <summary>Tile 0's neighbours are 1, 6 and 7. A joker joins anything; goblins, enemies, gold
	/// and champions chain together; only goblins add to the attack.</summary>
	[Theory]
	[InlineData(ETileType.GOBLIN, ETileType.GOBLIN, 7, true, 7)]
	[InlineData(ETileType.GOBLIN, ETileType.GOBLIN, 2, false, 3)]
	[InlineData(ETileType.GOBLIN, ETileType.ENEMY, 6, true, 3)]
	[InlineData(ETileType.MANA, ETileType.GOBLIN, 6, false, 0)]
	[InlineData(ETileType.JOKER, ETileType.ENEMY, 6, true, 0)]
	[InlineData(ETileType.GOLD, ETileType.ENEMY, 1, true, 0)]
	public void AChainTakesOnlyANeighbourOfAKindThatMatches(ETileType _First, ETileType _Next, int _NextId, bool _Joins, int _Attack)
	{
		StartBattle();
		Assert.True(SetTile(0, _First, 3, 3).Click());
		Assert.Equal(_Joins, SetTile(_NextId, _Next, 4, 4).Click());
		Assert.Equal(_Attack, Battle.CurrentAttackValue);

		Battle.CancelChain();
		Assert.Empty(Battle.ClickedTiles);
		Assert.False(Battle.TileGrid[0].Clicked);
	}
}
