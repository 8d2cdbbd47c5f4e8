using GamesTools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScoreTests : BoardTest
{
	/// <summary>The chain scores (2 + 3 + 4 + 5) × enemy level 1 = 14, with 11 gold picked up. A win pays
	/// (11 × 3 + 14 / 100) × the treasure's 1.25 = 41 gold and √(11 + 14) × 19 at level 1 = 95 xp;
	/// a defeat shows a third of the score and pays 30% of each.</summary>
	[Theory]
	[InlineData(true, "14", 41, 95)]
	[InlineData(false, "4", 12, 29)]
	public void TheBattleEndShowsTheScoreAndPaysGoldAndExperience(bool _Win, string _Score, int _Gold, int _Xp)
	{
		StartBattle(true);
		PlayerData player = Singleton<Main>.Instance.Player;
		long gold = player.WeakMoney, xp = player.Experience;
		SetTile(35, ETileType.ENEMY, 5, 50).Turn = 1;
		Battle.HeartHP = 1;
		Battle.EnemiesGroupSize = _Win ? 2 : 50;
		Battle.Gold = 11;

		ChainTwoEnemies();

		// The last enemies cleared win before they strike; otherwise their strike on the last heart
		// point loses.
		Assert.True(Engine.RunUntil(() => UI.BattleEndUI.IsOpened(), 300));
		Assert.Equal(_Win, Battle.Win);
		Assert.Equal(_Win ? 1 : 0, Battle.HeartHP);
		Assert.Equal(_Win ? 1 : -1, player.WinCounter);
		Assert.Equal(_Win ? 1 : 0, player.Stats.WinCount[0]);
		Assert.Equal(_Win ? 0 : 1, player.Stats.LostCount[0]);
		UI.BattleEndUI.OnTouch();
		Assert.True(Engine.RunUntil(() => UI.ScoreUI.gameObject.activeSelf, 300));
		Assert.Equal(_Score, UnityTools.FindChildComponentdByName<Text>(UI.ScoreUI.gameObject, "ScoreValue").text);
		Assert.Equal(gold + _Gold, player.WeakMoney);
		Engine.RunFrames(120);
		Assert.Equal(xp + _Xp, player.Experience);

		// Fight again: a new board.
		Tile last = Battle.TileGrid[35];
		UI.ScoreUI.OnFight();
		Assert.Equal(Battle.EState.READY, Battle.State);
		Assert.Equal(Singleton<Main>.Instance.Player.MaxHealth, Battle.HeartHP);
		Assert.NotSame(last, Battle.TileGrid[35]);
	}
}
