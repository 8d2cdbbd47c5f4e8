/*
 * Holds the player's profile (avatar, experience, two currencies, skill points, rooms, spells,
 * creatures, stats, tutorial state and friends) and stores it as a JSON dictionary, written to a
 * file as encoded bytes. Level, max health, max mana and the weak money cap are not stored; they
 * are worked out on each read from experience and room parameters. Setters call Changed(), and
 * HasChanged() also polls every child record, so one check covers the whole profile. The
 * constructor runs Initialize(), which builds every child before Load() or LoadFromString()
 * overwrites their values. Save() and SaveToString() go the other way, with each group of children
 * writing into its own chunk dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using UnityEngine.Analytics;
using Random = UnityEngine.Random;

public class PlayerData : SaveCheck
{
    /// <summary>
    /// These constants feed MaxHealth, MaxMana and the start-up gift that Initialize() and Reset()
    /// give.
    /// </summary>
    protected const int BASE_HEALTH = 135;
    protected const int BASE_MANA = 1;
    protected const int BASE_MAXWEAKMONEY = 0;
    protected const int BASE_WEAKMONEY = 2200;
    protected const int LEVEL_HEALTH = 10;
    protected const float LEVEL_MANA = 0.5F;
    /// <summary>
    /// Sets a quadratic curve: reaching level L needs (L-1)² × 500 experience. Level 2 needs 500,
    /// level 3 needs 2000, and the cap of 30 needs 420500.
    /// </summary>
    private const long XPSCALAR = 500;

    public const int MAX_PLAYER_LEVEL = 30;

    /// <summary>
    /// Top-level keys of the saved JSON under which each group of child records is nested. On load,
    /// "tuto2" and "friends" are optional, and the absence of any of the other four makes
    /// LoadFromString return false.
    /// </summary>
    private const string ROOMS_CHUNK = "rooms";
    private const string SPELLS_CHUNK = "spells";
    private const string CREATURES_CHUNK = "creats";
    private const string STATS_CHUNK = "stats";
    private const string TUTO_CHUNK = "tuto2";
    private const string FRIENDS_CHUNK = "friends";

    /// <summary>
    /// Stays NONE until an avatar is set or loaded. Load() resets it to NONE, so a save without an
    /// "avatar" key leaves it that way.
    /// </summary>
    protected EAvatar m_Avatar = EAvatar.NONE;
    public string Nickname;
    protected bool m_DisableAds = false;
    protected long m_Experience = 0;
    protected long m_WeakMoney = 0;
    protected int m_StrongMoney = 0;
    protected int m_XpBoosts = 0;
    protected bool m_Invited = false;
    protected int m_WinCounter = 0;
    public PlayerStats Stats;
    public TutorialData TutorialDB = null;

    protected int m_UsedSkillPoints = 0;
    /// <summary>
    /// Indexed by each type's enum value. Array lengths come from the enums' COUNT or
    /// MAX_SPELL_TYPE, and the typed getters near the end check bounds against those.
    /// </summary>
    protected RoomData[] m_Rooms;
    protected SpellData[] m_Spells;
    protected CreatureData[] m_Creatures;
	/// <summary>
	/// One entry per spell slot, with SpellType.INVALID marking an empty slot. Slot 0 holds the
	/// avatar's default spell once Avatar is set.
	/// </summary>
	protected SpellType[] m_ActiveSpells;
    protected string m_SavedGamePath;
    protected bool m_EnableMusic = true;
    protected bool m_EnableSound = true;
    public List<FriendData> Friends = new List<FriendData>();
    
    /// <summary>
    /// The same key goes to the encode call in Save() and the decode call in Load(), so the two
    /// must match for an existing save file to be read back.
    /// </summary>
    protected byte[] m_SavedGameCode = new byte [] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B };

    public PlayerData()
    {
        Initialize();
    }

    /// <summary>
    /// Static and writable. Initialize() sizes the slot array from it once, so any change must
    /// happen before a PlayerData is created.
    /// </summary>
    public static int MAX_ACTIVE_SPELLS = 3;

    public EAvatar Avatar
    {
        get { return m_Avatar; }
        // Needs m_ActiveSpells and m_Spells from Initialize(). It always overwrites slot 0. An
        // avatar not handled by GetDefaultSpell, such as NONE, logs an error and gets
        // THUNDERSTORM.
        set
        {
            m_Avatar = value;
            // Put default spell into slot 0
            m_ActiveSpells[0] = GetDefaultSpell(m_Avatar);
            m_Spells[(int)m_ActiveSpells[0]].Level = 1; // Level 1 for default casting spell
            Changed();
        }
    }

    public static SpellType GetDefaultSpell(EAvatar _Avatar)
    {
        // Maps each of the three playable avatars to its starting spell.
        switch(_Avatar)
        {
            case EAvatar.BLADE_DEMON:
                return SpellType.FIREBALL;

            case EAvatar.ARMOR_DEMON:
                return SpellType.THUNDERSTORM;

            case EAvatar.WITCH:
                return SpellType.POISONARROW;

            default:
                Debug.LogError("Unknown avatar type");
                return SpellType.THUNDERSTORM;
        }
    }

    public bool DisableAds
    {
        get { return m_DisableAds; }
        set { m_DisableAds = value; Changed(); }
    }

    public long Experience
    {
        get { return m_Experience; }
        set { m_Experience = value; Changed(); }
    }

    public long WeakMoney
    {
        get { return m_WeakMoney; }
        // The cap comes from the TREASURE room level at the moment of the call. There is no lower
        // bound, so negative values are stored as given.
        set
        {
            m_WeakMoney = value;
            // Bound to max
            if (m_WeakMoney > MaxWeakMoney)
                m_WeakMoney = MaxWeakMoney;

            Changed();
        }
    }

    public int StrongMoney
    {
        get { return m_StrongMoney; }
        set { m_StrongMoney = value; Changed(); }
    }

    public int XpBoosts
    {
        get { return m_XpBoosts; }
        set
        {
            m_XpBoosts = value;
            Changed();
        }
    }

    public long Money
    {
        // The total of both currencies, which UseMoney() uses to decide whether a cost can be paid
        // at all.
        get { return m_WeakMoney + m_StrongMoney; }
    }

    /// <summary>
    /// Spends only strong money when it covers the cost. Otherwise it takes all the strong money
    /// and the rest from weak money: with strong 30, weak 100 and cost 50, it takes 30 and 20,
    /// leaving 0 and 80. Returns false and changes nothing when the total is short.
    /// </summary>
    public bool UseMoney(int _Value)
    {
        if (StrongMoney >= _Value)
        {
            StrongMoney -= _Value;
            return true;
        }

        if (Money >= _Value)
        {
            // Consume strong money first
            if (StrongMoney > 0)
            {
                int strongPart = StrongMoney;
                StrongMoney = 0;
                _Value -= strongPart;
            }

            // Goes through the clamping setter, so a weak balance above the treasure cap is also
            // cut down to MaxWeakMoney here.
            WeakMoney -= _Value;
            return true;
        }

        return false;
    }

    public bool Invited
    {
        get { return m_Invited; }
        set { m_Invited = value; Changed(); }
    }

    /// <summary>
    /// Heart param 1, plus 135 base, plus 10 per level above 1. Heart param 40 at level 5 gives 40 +
    /// 135 + 40 = 215.
    /// </summary>
    public int MaxHealth
    {
        get
        {
            float currentValue = m_Rooms[(int)RoomType.HEART].GetParamValue(1);
            int levelHealth = (Level - 1) * LEVEL_HEALTH;

            return (int)(currentValue + BASE_HEALTH) + levelHealth;
        }
    }

    /// <summary>
    /// Library param 1, plus base 1, plus half a point per level above 1, truncated. At level 4 the
    /// bonus is (int)1.5 = 1.
    /// </summary>
    public int MaxMana
    {
        get
        {
            float currentValue = m_Rooms[(int)RoomType.LIBRARY].GetParamValue(1);
            int levelMana = (int)((Level - 1) * LEVEL_MANA);

            return (int)(currentValue + BASE_MANA) + levelMana;
        }
    }

    /// <summary>
    /// Truncated to int. Without a treasure database the param is 0, so WeakMoney is then clamped to 0.
    /// </summary>
    public int MaxWeakMoney
    {
        get
        {
            float currentValue = m_Rooms[(int)RoomType.TREASURE].GetParamValue(1);

            return (int)currentValue;
        }
    }

    public int Level
    {
        get
        {
            // One plus the integer square root of experience over 500. For example, 2000
            // experience gives 1 + 2 = 3, and 1999 gives 1 + 1 = 2. The result is capped at
            // MAX_PLAYER_LEVEL.
            int lv = 1 + (int)Math.Sqrt(Experience / (double)XPSCALAR);
            if (lv > MAX_PLAYER_LEVEL)
                lv = MAX_PLAYER_LEVEL;

            return lv;
        }
    }

    /// <summary>
    /// The inverse of Level: the minimum experience for a level. It returns 0 for level 1 or below,
    /// and any level above 30 is clamped, giving 420500.
    /// </summary>
    public long GetXpForLevel(int _Level)
    {
        if (_Level > MAX_PLAYER_LEVEL)
            _Level = MAX_PLAYER_LEVEL;
        if (_Level > 1)
            return (_Level - 1)*(_Level - 1)*XPSCALAR;
        return 0;
    }

    /// <summary>
    /// Fraction of the way from the current level's threshold to the next one. At 1250 experience
    /// (level 2, thresholds 500 and 2000) this is 1 − 750/1500 = 0.5. At level 30 both thresholds
    /// clamp to the same value, so the epsilon test returns 0.
    /// </summary>
    public float GetPercentForNextLevel()
    {
        long currentLevelXp = GetXpForLevel(Level);
        long nextLevelXp = GetXpForLevel(Level + 1);

        float levelExp = (nextLevelXp - currentLevelXp);
        if (Mathf.Abs(levelExp) > Mathf.Epsilon)
            return 1.0f - ((nextLevelXp - m_Experience)/levelExp);
        else
            return 0f;
    }

    public int SkillPoints
    {
        get
        {
            // Points earned are one per level after the first plus one per full three levels, so
            // level 6 gives 5 + 2 = 7. The getter returns earned minus spent.
            int totalSP = (Level - 1) + Level / 3; // Level - 1 + 1 every 3 level
            return totalSP - m_UsedSkillPoints;
        }

        // Stores the spent count that makes the getter return the given value, so SkillPoints -= 1
        // records one more spent point at the current level.
        set
        {
            int totalSP = (Level - 1) + Level / 3; // Level - 1 + 1 every 3 level
            m_UsedSkillPoints = totalSP - value;
            Changed();
        }
    }

    /// <summary>
    /// Grows by 500 per level; at level 4 the cost is 2500.
    /// </summary>
    public int GetSpellResetCost()
    {
        return 500 + 500 * Level;
        
    }

    public int WinCounter
    {
        get { return m_WinCounter; }
        set { m_WinCounter = value; Changed(); }
    }

    public bool EnableMusic
    {
        get { return m_EnableMusic; }
        set { m_EnableMusic = value; Changed(); }
    }

    public bool EnableSound
    {
        get { return m_EnableSound; }
        set { m_EnableSound = value; Changed(); }
    }
    
    /// <summary>
    /// There is no bounds check, so _Index must be in 0..MAX_ACTIVE_SPELLS-1 or the array access
    /// throws.
    /// </summary>
    public SpellType GetActiveSpell(int _Index)
    {
        return m_ActiveSpells[_Index];
    }

    /// <summary>
    /// Changed() fires only when the slot really changes, so assigning the same spell again does
    /// not mark the profile for saving.
    /// </summary>
    public void SetActiveSpell(int _Index, SpellType _Type)
    {
        if (m_ActiveSpells[_Index] != _Type)
        {
            m_ActiveSpells[_Index] = _Type;
            Changed();
        }
    }

    /// <summary>
    /// Builds a new list on each call, in CreatureType order.
    /// </summary>
    public List<CreatureData> GetUnlockedCreatures()
    {
        List<CreatureData> retList = new List<CreatureData>();

        foreach(CreatureData cData in m_Creatures)
        {
            if(cData.Unlocked == true)
            {
                retList.Add(cData);
            }
        }

        return retList;
    }

    /// <summary>
    /// A linear scan that returns the first friend with a matching UserId, or null. LoadFromString
    /// uses it to skip friends already in the list.
    /// </summary>
    public FriendData GetFriendById(string _UserId)
    {
        foreach(FriendData f in Friends)
        {
            if(f.UserId == _UserId)
            {
                return f;
            }
        }
        return null;
    }

    /// <summary>
    /// Order matters: rooms must exist and be upgraded before WeakMoney is set, because its setter
    /// clamps to the TREASURE capacity. Heart, treasure and library start one level up, and a later load
    /// overwrites those levels.
    /// </summary>
    protected void Initialize()
    {
        // A fixed file in Unity's per-app persistent storage, shared by Save() and Load().
        m_SavedGamePath = Application.persistentDataPath + "/savegame.dat";

        m_Rooms = new RoomData[(int)RoomType.COUNT];
        for(int i = 0; i<(int)RoomType.COUNT; i++)
        {
            // Each RoomData loads its own table from Resources. If that table is missing, every
            // parameter reads 0 and the room cannot be upgraded.
            m_Rooms[i] = new RoomData((RoomType)i);
        }

        m_Spells = new SpellData[(int)SpellType.MAX_SPELL_TYPE];
        for(int i = 0; i < (int)SpellType.MAX_SPELL_TYPE; i++)
        {
            // Index i holds the record created for SpellType i, which GetSpellData and the Avatar
            // setter rely on.
            m_Spells[i] = SpellFactory.Create((SpellType)i);
        }
        m_Creatures = new CreatureData[(int)CreatureType.COUNT];
        for (int i = 0; i < (int)CreatureType.COUNT; i++)
        {
            m_Creatures[i] = new CreatureData((CreatureType)i);
        }

        // Upgrading the heart, treasure and library once : Only in new player data
        m_Rooms[(int)RoomType.HEART].Upgrade();
        m_Rooms[(int)RoomType.TREASURE].Upgrade();
        m_Rooms[(int)RoomType.LIBRARY].Upgrade();

		// All slots start empty; the Avatar setter later fills slot 0.
		m_ActiveSpells = new SpellType[MAX_ACTIVE_SPELLS];
		for(int i = 0; i < MAX_ACTIVE_SPELLS; i++)
		{
			m_ActiveSpells[i] = SpellType.INVALID;
		}

        m_StrongMoney = 0;
        m_XpBoosts = 0;

        // A new stats object starts with every counter at zero. TutorialDB stays null until a save
        // containing the tutorial chunk is loaded.
        Stats = new PlayerStats();
        TutorialDB = null;

        // Give a start up gift : Delicately done in new profile
        WeakMoney = PlayerData.BASE_WEAKMONEY;
    }

    /// <summary>
    /// Writes the scalar profile fields under short keys that Deserialize reads back. Empty or
    /// out-of-range slots are not written, and Deserialize turns a missing slot key back into
    /// INVALID.
    /// </summary>
    private void Serialize(ref Dictionary<string, object> _Data)
    {
        _Data["avatar"] = (int)m_Avatar;
        _Data["playerxp"] = Experience;
        _Data["weak"] = WeakMoney;
        _Data["strong"] = m_StrongMoney;
        
        _Data["xpbst"] = m_XpBoosts;
        _Data["uskilp"] = m_UsedSkillPoints;

		for(int i = 0; i < MAX_ACTIVE_SPELLS; i++)
		{
			if(m_ActiveSpells[i] != SpellType.INVALID && (int)m_ActiveSpells[i] < (int)SpellType.MAX_SPELL_TYPE)
			{
				_Data["asp_" + i] = (int)m_ActiveSpells[i];
			}
		}
        _Data["name"] = Nickname;

        _Data["wnc"] = m_WinCounter;
        _Data["dads"] = m_DisableAds;
        _Data["music"] = m_EnableMusic;
        _Data["sfx"] = m_EnableSound;

        _Data["invit"] = m_Invited;
    }

    /// <summary>
    /// Assigns fields directly, so no Changed() is raised. If the "avatar" key is missing, it stops
    /// at once and returns false, leaving the other fields as they were. Any other missing key
    /// keeps the field's current value, which after Load()'s Reset() is the default.
    /// </summary>
    private bool Deserialize(ref Dictionary<string, object> _Data)
    {
        object temp;
        if (_Data.TryGetValue("avatar", out temp))
        {
            m_Avatar = (EAvatar)(Convert.ToInt32(temp));
        }
        else
        {
        	return false; // No avatar chosen
        }

        if (_Data.TryGetValue("name", out temp))
        {
            Nickname = (string)temp;
        }

        if (_Data.TryGetValue("playerxp", out temp))
        {
            // Unlike the Convert calls, these casts need the stored value to be a boxed long. A
            // value of any other type throws, and LoadFromString catches it.
            m_Experience = (long)temp;
        }

        if (_Data.TryGetValue("weak", out temp))
        {
            // Set directly, not through the clamping setter: LoadFromString restores the room levels
            // that give the treasure capacity only after this method returns.
            m_WeakMoney = (long)temp;
        }

        if (_Data.TryGetValue("strong", out temp))
        {
            m_StrongMoney = Convert.ToInt32(temp);
        }

        if (_Data.TryGetValue("xpbst", out temp))
        {
            m_XpBoosts = Convert.ToInt32(temp);
        }

        if (_Data.TryGetValue("uskilp", out temp))
        {
            m_UsedSkillPoints = Convert.ToInt32(temp);
        }

        if (_Data.TryGetValue("wnc", out temp))
        {
            m_WinCounter = Convert.ToInt32(temp);
        }

        if (_Data.TryGetValue("dads", out temp))
        {
            m_DisableAds = Convert.ToBoolean(temp);
        }

        if (_Data.TryGetValue("music", out temp))
        {
            m_EnableMusic = Convert.ToBoolean(temp);
        }

        if (_Data.TryGetValue("sfx", out temp))
        {
            m_EnableSound = Convert.ToBoolean(temp);
        }

        if (_Data.TryGetValue("invit", out temp))
        {
            m_Invited = Convert.ToBoolean(temp);
        }

        // Uses the experience just read: 4500 experience is level 1 + 3 = 4, so the flag is forced
        // to true whatever the save held.
        if (Level > 3)
        {
            m_Invited = true; // prevents user from being invited when he already has a level greater than 3
        }

        for (int i = 0; i < MAX_ACTIVE_SPELLS; i++)
        {
            if (_Data.TryGetValue("asp_" + i, out temp))
            {
                m_ActiveSpells[i] = (SpellType)(Convert.ToInt32(temp));
            }
            else
            {
                m_ActiveSpells[i] = SpellType.INVALID; // No spell found for this slot
            }
        }

        // If we reach this, savedgame was loaded
        return true;
    }

    /// <summary>
    /// Builds the JSON text and writes the encoded bytes over any existing file, then clears this
    /// profile's own change flag. Rooms and stats clear their flags inside their own Serialize
    /// calls.
    /// </summary>
    public void Save()
    {
        string savedGameStr = SaveToString();

        // Write file
        File.WriteAllBytes(m_SavedGamePath, Offuscate.EncodeString(savedGameStr, m_SavedGameCode));

        Saved();
    }
    /// <summary>
    /// The top-level dictionary holds the scalar fields plus one nested dictionary per chunk. All
    /// rooms share one chunk dictionary, as do all spells and all creatures, so keys within a chunk
    /// must not collide; rooms prefix theirs with the lower-case room type.
    /// </summary>
    public string SaveToString()
    {
        // Serialize
        Dictionary<string, object> basicData = new Dictionary<string, object>();
        this.Serialize(ref basicData);

        Dictionary<string, object> roomDataArr = new Dictionary<string, object>();
        foreach (RoomData roomData in m_Rooms)
        {
            roomData.Serialize(ref roomDataArr);
        }
        basicData[ROOMS_CHUNK] = roomDataArr;

        Dictionary<string, object> spellDataArr = new Dictionary<string, object>();
        foreach (SpellData spellData in m_Spells)
        {
            spellData.Serialize(ref spellDataArr);
        }
        basicData[SPELLS_CHUNK] = spellDataArr;
        
        Dictionary<string, object> creatDataArr = new Dictionary<string, object>();
        foreach (CreatureData creatData in m_Creatures)
        {
            creatData.Serialize(ref creatDataArr);
        }
        basicData[CREATURES_CHUNK] = creatDataArr;

        Dictionary<string, object> statsDict = new Dictionary<string, object>();
        Stats.Serialize(ref statsDict);
        basicData[STATS_CHUNK] = statsDict;

        // Tutorial data: Only if initialized
		if(TutorialDB != null)
        {
            Dictionary<string, object> tutoDataDict = new Dictionary<string, object>();
            TutorialDB.Serialize(ref tutoDataDict);
            basicData[TUTO_CHUNK] = tutoDataDict;
        }

        //Friends
        if (Friends.Count > 0)
        {
            Dictionary<string, object> friends = new Dictionary<string, object>();

            // Friends are keyed "1", "2" and so on, because i is increased before it is used.
            // LoadFromString reads only the values, so the keys only need to be distinct.
            int i = 0;
            foreach (FriendData f in Friends)
            {
                i++;
                Dictionary<string, object> fData = new Dictionary<string, object>();
                f.Serialize(ref fData);

                friends[i.ToString()] = fData;
            }

            basicData[FRIENDS_CHUNK] = friends;
        }

        return Json.Serialize(basicData);
    }

    /// <summary>
    /// Does nothing when there is no save file, keeping the freshly initialized profile. Reset()
    /// runs before decoding, so a decoded text shorter than two characters leaves the reset values
    /// in place.
    /// </summary>
    public void Load()
    {
        if (File.Exists(m_SavedGamePath))
        {
            // Reset datas, so player isn't saved if we are importing a profile
            // (we need to keep initialization of elements like rooms, spells etc...)
            Reset();

            // Open file for reading
            string source = Offuscate.DecodeString(File.ReadAllBytes(m_SavedGamePath), m_SavedGameCode);

            if (source.Length < 2)
            {
                return;
            }

            LoadFromString(source);
        }
    }

    /// <summary>
    /// Saved() runs first, so the load starts with this profile's flag clear; the stats may still
    /// flag themselves on a new day. The method still loads every chunk present even when one is
    /// missing. Any exception, such as text that is not a JSON object, is logged and gives false,
    /// and whatever was already read stays applied.
    /// </summary>
    public bool LoadFromString(string _SavedGame)
    {
        // Everything is ok, not changed
        Saved();

        try
        {
            bool success = true;
            var source = (Dictionary<string, object>)Json.Deserialize(_SavedGame);
            // The value Deserialize returns for a missing avatar does not affect success; only the
            // four required chunks do.
            Deserialize(ref source);

            object val;
            if (source.TryGetValue(ROOMS_CHUNK, out val))
            {
                var roomData = (Dictionary<string, object>)val;

                foreach (RoomData rData in m_Rooms)
                {
                    // Each room looks up its own prefixed key in the shared chunk. A room with no
                    // key in the save drops to level 0, not the level 1 that Initialize() gave it.
                    rData.Deserialize(ref roomData);
                }
            }
            else
            {
                success = false;
            }

            if (source.TryGetValue(SPELLS_CHUNK, out val))
            {
                var spellData = (Dictionary<string, object>)val;

                foreach (SpellData sData in m_Spells)
                {
                    sData.Deserialize(ref spellData);
                }
            }
            else
            {
                success = false;
            }

            if (source.TryGetValue(CREATURES_CHUNK, out val))
            {
                var creatureData = (Dictionary<string, object>)val;

                foreach (CreatureData cData in m_Creatures)
                {
                    cData.Deserialize(ref creatureData);
                }
            }
            else
            {
                success = false;
            }

            if (source.TryGetValue(STATS_CHUNK, out val))
            {
                var stats = (Dictionary<string, object>)val;

               Stats.Deserialize(ref stats);
            }
            else
            {
                success = false;
            }

            if (source.TryGetValue(TUTO_CHUNK, out val))
            {
                var tutoBDD = (Dictionary<string, object>)val;
                TutorialDB = new TutorialData();
                TutorialDB.Deserialize(ref tutoBDD);
            }
            else
            {
                // If the chunk is absent, the tutorial record is cleared, so SaveToString will
                // also leave it out next time.
                TutorialDB = null;
            }

            if (source.TryGetValue(FRIENDS_CHUNK, out val))
            {
                var allfriends = (Dictionary<string, object>)val;

                foreach (object obj in allfriends.Values)
                {
                    Dictionary<string, object> friend = (Dictionary<string, object>)obj;
                    FriendData f = new FriendData(ref friend);

                    // Add friend only if he isn't existing
                    if (GetFriendById(f.UserId) == null)
                    {
                        Friends.Add(f);
                    }
                }
            }

            return success;
        }
        catch(Exception e)
        {
            Debug.LogError("Saved game not loaded: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Reads the global Main and Tutorial instances, so both must exist when this is called.
    /// </summary>
    public void ActivatePlayer()
    {
        Main.Instance.Text.SetTag("player", Nickname);

        Tutorial.Instance.RestoreTutorial();
    }

    /// <summary>
    /// Returns null for COUNT or any value above it.
    /// </summary>
    public RoomData GetRoomData(RoomType _Type)
    {
        if (_Type < RoomType.COUNT)
            return m_Rooms[(int)_Type];

        return null;
    }

    /// <summary>
    /// Returns null for INVALID, MAX_SPELL_TYPE and any value outside that range.
    /// </summary>
    public SpellData GetSpellData(SpellType _Type)
    {
        if (_Type > SpellType.INVALID && _Type < SpellType.MAX_SPELL_TYPE)
            return m_Spells[(int)_Type];

        return null;
    }

    public CreatureData GetCreatureData(CreatureType _Type)
    {
        if (_Type > CreatureType.INVALID && _Type < CreatureType.COUNT)
            return m_Creatures[(int)_Type];

        return null;
    }

    /// <summary>
    /// Money returns to the start gift by direct assignment, bypassing both the treasure clamp and
    /// Changed(). Strong money, boosts, stats and room, spell and creature objects are not touched
    /// here.
    /// </summary>
    private void Reset()
    {
        m_Avatar = EAvatar.NONE;
        m_Experience = 0;
        m_WeakMoney = PlayerData.BASE_WEAKMONEY;
        m_UsedSkillPoints = 0;
        m_WinCounter = 0;
        for (int i = 0; i < MAX_ACTIVE_SPELLS; i++)
        {
            m_ActiveSpells[i] = SpellType.INVALID;
        }

        // Clearing the list here stops the duplicate check in LoadFromString from merging an
        // imported profile's friends into the previous list.
        Friends.Clear();
    }

    /// <summary>
    /// When no own change is flagged, children are checked in order and the scan stops at the first
    /// changed one. Its change is copied onto this profile via Changed(). Friends are checked last.
    /// </summary>
    public override bool HasChanged()
    {
        // Children are scanned only while this profile's own flag is clear. The friend case has no
        // early return and relies on the final base.HasChanged() call after its Changed().
        if (!base.HasChanged())
        {
            foreach (RoomData rData in m_Rooms)
            {
                if (rData.HasChanged())
                {
                    Debug.Log("AutoSave: Room " + rData.GetType().ToString() + " changed.");
                    Changed();
                    return true;
                }
            }

            foreach (SpellData sData in m_Spells)
            {
                if (sData.HasChanged())
                {
                    Debug.Log("AutoSave: Spell " + sData.GetType().ToString() + " changed.");
                    Changed();
                    return true;
                }
            }
            foreach (CreatureData cData in m_Creatures)
            {
                if (cData.HasChanged())
                {
                    Debug.Log("AutoSave: Creature " + cData.GetType().ToString() + " changed.");
                    Changed();
                    return true;
                }
            }

            if (Stats.HasChanged())
            {
                Debug.Log("AutoSave: Stats has changed.");
                Changed();
                return true;
            }

            if (TutorialDB != null && TutorialDB.HasChanged())
            {
                Debug.Log("AutoSave: Tutorial has changed.");
                Changed();
                return true;
            }

            if (Friends.Exists(f => f.HasChanged()))
            {
                Changed();
            }
        }

        return base.HasChanged();
    }
}
