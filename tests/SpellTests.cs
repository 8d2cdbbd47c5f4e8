/*
 * Casts spells from the battle UI on a board set up tile by tile. StartWithSpell starts a battle
 * with the given spell, ends loading and sets mana to 10. It then returns the player's data for
 * that spell, so a test can read its cost or change its level. Board turns the grid into one
 * string holding each tile's id, type, strength, health and whether it has an over-time effect, so
 * two snapshots compare as one value. Each test presses the first spell button and checks the
 * state, the mana left and the board.
 */
using System.Text;
using UnityEngine;
using Xunit;

public class SpellTests : BoardTest
{
	/// <summary>A battle where the player has 10 mana and the spell in the first slot.</summary>
	SpellData StartWithSpell(SpellType _Type)
	{
		// The poison's smoke prefab holds a particle system.
		((GameObject)Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Environment/CFXM3_SmokeColumn_Green")).AddComponent<ParticleSystem>();
		StartBattle(true, _Type);
		UI.OnEndLoading();
		// With mana fixed at 10, the expected remainder is 10 minus the cost; a cost of 4 leaves
		// 6.
		Battle.Mana = 10;
		return Singleton<Main>.Instance.Player.GetSpellData(_Type);
	}

	static string Board()
	{
		StringBuilder s = new StringBuilder();
		foreach (Tile t in Battle.TileGrid) {
			// The instance id keeps tiles with equal values apart, and it makes a tile that was
			// replaced by a new object change the string.
			s.Append(t.GetInstanceID()).Append(t.GetTileType()).Append(t.Strength).Append('/').Append(t.Health).Append(t.GetComponent<OverTimeEffect>() != null).Append(' ');
		}
		return s.ToString();
	}

	[Theory]
	[InlineData(SpellType.FIREBALL)]
	[InlineData(SpellType.THUNDERSTORM)]
	[InlineData(SpellType.BLOODRAGE)]
	[InlineData(SpellType.LIFELEECH)]
	[InlineData(SpellType.CURSE)]
	[InlineData(SpellType.POISONARROW)]
	[InlineData(SpellType.MANAVORTEX)]
	[InlineData(SpellType.GOLDVORTEX)]
	[InlineData(SpellType.SUMMON)]
	[InlineData(SpellType.LIFESACRIFICE)]
	public void ASpellSpendsManaAndChangesTheBoard(SpellType _Type)
	{
		SpellData spell = StartWithSpell(_Type);
		SetTile(0, ETileType.ENEMY, 5, 9);
		SetTile(1, ETileType.GOBLIN, 5, 9);
		SetTile(2, ETileType.MANA, 0, 0);
		SetTile(3, ETileType.GOLD, 0, 0);
		string before = Board();

		UI.OnSpellButton(0);

		Assert.Equal(Battle.EState.SPELL, Battle.State);
		Assert.Equal(10 - spell.GetManaCost(), Battle.Mana);
		// The spell plays out over frames, and the battle must return to READY within the limit of
		// 600 before the board is compared.
		Assert.True(Engine.RunUntil(() => Battle.State == Battle.EState.READY, 600));
		Assert.NotEqual(before, Board());
	}

	[Theory]
	[InlineData(SpellType.LIFELEECH)]
	[InlineData(SpellType.LIFESACRIFICE)]
	public void ADrainWithNoTargetCostsNothingAndTheBattleGoesOn(SpellType _Type)
	{
		StartWithSpell(_Type);
		// Gold on every tile leaves the drain spells nothing to hit.
		for (int i = 0; i < Battle.BoardNbLines * Battle.BoardNbColumns; i++) {
			SetTile(i, ETileType.GOLD, 0, 0);
		}

		UI.OnSpellButton(0);

		// Mana still at 10 shows the cost was not taken.
		Assert.Equal(10, Battle.Mana);
		Assert.True(Engine.RunUntil(() => Battle.State == Battle.EState.READY, 600));
	}

	[Fact]
	public void SummonPutsEachCreatureOnATileOfItsOwn()
	{
		SpellData spell = StartWithSpell(SpellType.SUMMON);
		spell.Level = 5; // three creatures
		for (int i = 0; i < Battle.BoardNbLines * Battle.BoardNbColumns; i++) {
			SetTile(i, ETileType.ENEMY_CHAMPION, 1, 1);
		}
		// Seed 6's picks land on tile 30 first and fourth; every other tile holds a champion.
		Transform free = SetTile(30, ETileType.GOBLIN, 1, 1).transform;
		int children = free.childCount;
		UnityEngine.Random.InitState(6);

		UI.OnSpellButton(0);

		Assert.Equal(Battle.EState.SPELL, Battle.State);
		// Exactly one new child means one creature landed on the free tile, even though the seeded
		// picks hit it twice.
		Assert.Equal(children + 1, free.childCount);
	}

	[Fact]
	public void ASpellDearerThanTheManaLeftIsNotCast()
	{
		SpellData spell = StartWithSpell(SpellType.FIREBALL);
		Battle.Mana = spell.GetManaCost() - 1;

		UI.OnSpellButton(0);

		// The state stays READY and the mana stays one below the cost, so nothing was cast.
		Assert.Equal(Battle.EState.READY, Battle.State);
		Assert.Equal(spell.GetManaCost() - 1, Battle.Mana);
	}
}
