/// <summary>
/// Rooms of the dungeon, in the order of the room buttons (button_room1 is the heart).
/// </summary>
public enum RoomType { INVALID = -1, HEART, TREASURE, LIBRARY, LAIR, TRAINING, COUNT }

public enum SpellType { INVALID = -1, FIREBALL, THUNDERSTORM, BLOODRAGE, LIFELEECH, CURSE, POISONARROW, MANAVORTEX, GOLDVORTEX, SUMMON, LIFESACRIFICE, MAX_SPELL_TYPE, COUNT = MAX_SPELL_TYPE }

public enum CreatureType { INVALID = -1, BELLE_MERE, GOBLIN_WITCH, GORBEL, DARTH_GOBLIN, DRAGON, OGRE, YORKSHIRE, COUNT }

/// <summary>
/// The player's character; WITCH to ARMOR_DEMON match the avatar01 to avatar03 art.
/// </summary>
public enum EAvatar { NONE = -1, INVALID, WITCH, BLADE_DEMON, ARMOR_DEMON, COUNT }

public enum EEnemyChampion { KNIGHT, MAGE, THIEF }

/// <summary>
/// Kinds of board tile, in the order of Battle.Percentages' weights.
/// </summary>
public enum ETileType { GOBLIN, ENEMY, GOLD, MANA, CRISTAL, GOBLIN_CHAMPION, JOKER, ENEMY_CHAMPION, COUNT }
