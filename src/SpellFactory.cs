/*
 * Maps each handled SpellType value to a new instance of its own spell class, falling back to a
 * plain SpellData for any other type.
 */
using UnityEngine;

public static class SpellFactory
{
	/// <summary>
	/// Create the corresponding SpellData depending on the
	/// parameter enum type
	/// </summary>
	static public SpellData Create(SpellType _Type)
	{
		switch(_Type)
		{
		case SpellType.FIREBALL:	return new SpellFireball();
		case SpellType.THUNDERSTORM:	return new SpellThunderstorm();
		case SpellType.BLOODRAGE:	return new SpellBloodRage();
		case SpellType.LIFELEECH:	return new SpellLifeLeech();
		case SpellType.CURSE:		return new SpellCurse();
		case SpellType.POISONARROW:	return new SpellPoisonArrow();
		case SpellType.MANAVORTEX:	return new SpellManaVortex();
		case SpellType.GOLDVORTEX:	return new SpellGoldVortex();
		case SpellType.SUMMON:		return new SpellSummon();
		case SpellType.LIFESACRIFICE: return new SpellLifeSacrifice();
		// Types without a case still get a usable object: a base SpellData built with that type,
		// after a warning is logged.
		default: Debug.LogWarning("Spell type not implemented "+_Type.ToString()); return new SpellData(_Type);
		}
	}
}
