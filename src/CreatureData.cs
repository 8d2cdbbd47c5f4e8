/*
 * Holds one creature's static data and its unlock state. The constructor parses a JSON resource
 * named after the creature type into m_Database. The spell and the unlock state are derived on
 * demand from its "spell_uid", "spell_level" and "lock" entries. Only the unlock flag is saved,
 * under the lowercased type name followed by "_ul". Changed is called when a lock check flips the
 * flag, and Saved after it is written or read.
 */
using System;
using System.Collections.Generic;
using GamesTools;
using UnityEngine;

/// <summary>
/// Creature save is done on player.
/// You can add champions, spells or even other monsters (mercenaries, bosses...) like this. 
/// </summary>
public class CreatureData : SaveCheck
{
    /// <summary>
    /// The lock kinds name the unlock texts. COUNT also stands for no result, since GetUnlockDesc
    /// passes it in and the error cases of CheckLock leave it unchanged.
    /// </summary>
    public enum LockType
    {
        NONE = 0,
        LAIR,
        DAILY,
        ALL, // all rooms at level 5
        COUNT,
    }

    protected CreatureType m_Type;
    protected bool m_Unlocked;
    protected SpellData m_Spell;
    protected Dictionary<string, object> m_Database;

    //============================================================|
    //public * interface
    //============================================================|
    public CreatureData(CreatureType _Type)
    {
        m_Type = _Type;
        m_Unlocked = false;
        m_Spell = null;

        // A missing resource throws here and ends in the catch, leaving m_Database null; CheckLock
        // and CheckSpell then do nothing.
        try
        {
            TextAsset data = (TextAsset)Resources.Load("Creatures/Creatures_db_" + m_Type.ToString());
            m_Database = MiniJSON.Json.Deserialize(data.text) as Dictionary<string, object>;
        }
        catch (Exception)
        {
            m_Database = null;
            Debug.LogWarning("Database not found for champion " + _Type.ToString());
        }
    }

    /// <summary>
    /// Gives derived types an INVALID creature with no database, so lock and spell checks do
    /// nothing.
    /// </summary>
    protected CreatureData()
    {
        m_Type = CreatureType.INVALID;
        m_Unlocked = false;
        m_Spell = null;
        m_Database = null;
    }

    public CreatureType Type { get { return m_Type; } }

    public bool Unlocked
    {
        get 
        {
            // Reading Unlocked re-evaluates the lock and marks the data changed when that flips
            // the flag.
            bool prev = m_Unlocked;
            LockType ltype = LockType.NONE;
            CheckLock(ref ltype);
            if (prev != m_Unlocked)
            {
                this.Changed();
            }

            return m_Unlocked; 
        }
    }

    public SpellData Spell { get { CheckSpell(); return m_Spell; } }

    protected void CheckSpell()
    {
        // The spell is built once, on first access; later reads return the same object.
        if (m_Spell == null && m_Database != null)
        {
            SpellType sp = SpellType.INVALID;
            int spLevel = 0;
            if (m_Database.ContainsKey("spell_uid"))
            {
                string s = Convert.ToString(m_Database["spell_uid"]);
                // Every SpellType value is matched, case-insensitively. With no
                // match the spell stays INVALID at level 0.
                for (int i = 0; i < (int)SpellType.COUNT; i++)
                {
                    if (s.ToUpper() == ((SpellType)i).ToString().ToUpper())
                    {
                        sp = (SpellType)i;
                        break;
                    }
                }
            }
            if (sp != SpellType.INVALID)
            {
                // The level is read only for a recognised spell, so an unknown name keeps level 0.
                if (m_Database.ContainsKey("spell_level"))
                {
                    spLevel = Convert.ToInt32(m_Database["spell_level"]);
                }
            }

            m_Spell = SpellFactory.Create(sp);
            m_Spell.Level = spLevel;
        }
    }

    protected int CheckLock(ref LockType _Type)
    {
        if (m_Database != null)
        {
            if (m_Database.ContainsKey("lock"))
            {
                // The lock entry is lowercased, so "None", "LAIR3" and "Daily" all match.
                string s = Convert.ToString(m_Database["lock"]).ToLower();
                if (s.CompareTo("none") == 0)
                {
                    m_Unlocked = true;
                    _Type = LockType.NONE;
                    return 0;
                }
                else if (s.Contains("lair"))
                {
                    // The text after the first four characters is the required lair level: "lair3"
                    // needs a lair of level 3 or more and returns 3. This kind is checked on every
                    // call, so the flag can also turn false.
                    int lvl = Convert.ToInt32(s.Substring(4));
                    m_Unlocked = ((Singleton<Main>.Instance.Player.GetRoomData(RoomType.LAIR).m_Level >= lvl));
                    _Type = LockType.LAIR;
                    return lvl;
                }
                else if (s.CompareTo("daily") == 0)
                {
                    _Type = LockType.DAILY;
                    int rem = 0;

                    // Once unlocked, the daily lock is not checked again and 0 is returned.
                    // Otherwise 10 minus the returning days remain, so 7 days leave 3.
                    if (!m_Unlocked)
                    {
                        rem = 10 - Singleton<Main>.Instance.Player.Stats.ReturningDays;
                        if (rem <= 0)
                        {
                            m_Unlocked = true;
                        }
                    }
                    return rem;
                }
                else if (s.CompareTo("all") == 0)
                {
                    // locked until all room are at level 5
                    if (!m_Unlocked)
                    {
                        m_Unlocked = true;
                        // Covers every RoomType value. Any room that can still upgrade
                        // keeps the creature locked; 5 is returned as the level shown in the
                        // unlock text.
                        for (int i = 0; i < (int)RoomType.COUNT; i++)
                        {
                            RoomData r = Singleton<Main>.Instance.Player.GetRoomData((RoomType)i);
                            if (r.CanUpgrade())
                            {
                                m_Unlocked = false;
                                break;
                            }
                        }
                    }
                    _Type = LockType.ALL;
                    return 5;
                }
                else
                {
                    Debug.LogError("Invalid creature lock for " + m_Type.ToString() + ": " + s);
                }
            }
            else
            {
                Debug.LogError("Missing creature lock for " + m_Type.ToString());
            }
        }
        // −1 is returned when there is no database, no lock entry or an unknown lock.
        return -1;
    }

    //============================================================|
    //public : inherited Save interface
    //============================================================|
    
    public virtual void Serialize(ref Dictionary<string, object> _Data)
    {
        string prefix = m_Type.ToString().ToLower() + "_";
        _Data[prefix + "ul"] = m_Unlocked;

        this.Saved();
    }

    public virtual void Deserialize(ref Dictionary<string, object> _Data)
    {
        string prefix = m_Type.ToString().ToLower() + "_";
        object val = null;
        // A save without the key leaves the creature locked.
        if (_Data.TryGetValue(prefix+"ul",out val))
        {
            m_Unlocked = Convert.ToBoolean(val);
        }
        else
        {
            m_Unlocked = false;
        }

        this.Saved();
    }

    //============================================================|
    //public : interface
    //============================================================|

    public virtual string GetName()
    {
       return Singleton<Main>.Instance.Text.Get("CREATURE_TITLE_" + m_Type.ToString());
    }

    public virtual string GetDesc()
    {
        return Singleton<Main>.Instance.Text.Get("CREATURE_DESC_" + m_Type.ToString());
    }

    public virtual string GetUnlockDesc()
    {
        LockType lockType = LockType.COUNT;
        int Value = CheckLock(ref lockType);
        // The lock kind picks the text key, for example "creature_unlock_lair" for a lair lock,
        // and the returned number fills the "value" tag.
        return Singleton<Main>.Instance.Text.GetTagged("creature_unlock_" + lockType.ToString().ToLower(), new string[] { "value", Value.ToString() });
    }
}
