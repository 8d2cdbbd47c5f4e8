using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Datas about a room buildable in the player city.
/// </summary>
public class RoomData : SaveCheck
{
    /// <summary>
    /// Type of the room, related to an electronic MACHINE.
    /// </summary>
    protected RoomType m_Type;
    /// <summary>
    /// Level of the room (index 0 is default level, -1 means no level).
    /// </summary>
    public int m_Level;
    /// <summary>
    /// All upgrades to be performed for this room.
    /// </summary>
    protected Dictionary<string, object> m_Database = null;

    /// <summary>
    /// Loads the upgrade table from Resources "Rooms/Rooms_db_" plus the type name. A missing or
    /// malformed asset leaves m_Database null, and then prices, params and upgrades all give 0 or
    /// false.
    /// </summary>
    public RoomData(RoomType _Type)
    {
        m_Type = _Type;
        m_Level = 0;
        TextAsset txta;
        try
        {
            txta = (TextAsset)Resources.Load("Rooms/Rooms_db_" + m_Type.ToString());
            m_Database = (Dictionary<string, object>)Json.Deserialize(txta.text);
        }
        catch (Exception)
        {
            m_Database = null;
        }
    }

    /// <summary>
    /// For serializer only.
    /// </summary>
    protected RoomData()
    {
        m_Type = RoomType.COUNT;
        m_Level = 0;
        m_Database = null;
    }

    /// <summary>
    /// Type of the room, related to an electronic MACHINE.
    /// </summary>
    public RoomType Type
    {
        get { return m_Type; }
    }

    /// <summary>
    /// How many gold is required for next level.
    /// </summary>
    public int GetUpgradePrice()
    {
        // Reads the price of the next level, "price" + (level + 1). A missing key throws.
        if (m_Database != null)
            return Convert.ToInt32(m_Database["price" + (m_Level + 1)]);
        else
            return 0;
    }

    /// <summary>
    /// Current parameter value.
    /// </summary>
    /// <param name="_Id">Parameter id (look up for lifedemon_db_rooms.xlsx)</param>
    public float GetParamValue(int _Id)
    {
        return GetParamValueAtLevel(_Id, m_Level);
    }

    /// <summary>
    /// Calculate parameter value depending on level.
    /// </summary>
    /// <param name="_Id">Parameter id (look up for lifedemon_db_rooms.xlsx)</param>
    public float GetParamValueAtLevel(int _Id, int _Level)
    {
        // Depends on level
        if (m_Database != null)
        {
            float paramVal = 0;
            float scaleVal = 0;

            string paramKey = "param_" + _Id;
            string scaleKey = "scale_" + _Id;

            if (m_Database.ContainsKey(paramKey))
            {
                paramVal = Convert.ToSingle(m_Database[paramKey]);
            }
            if (m_Database.ContainsKey(scaleKey))
            {
                scaleVal = Convert.ToSingle(m_Database[scaleKey]);
            }

            // param * (1 + scale * level). Param 100 with scale 0.1 at level 3 gives 130. Missing
            // keys count as 0.
            return paramVal + (paramVal * scaleVal) * _Level;
        }
        else
            return 0;
    }

    /// <summary>
    /// Can we upgrade this room ? (not already at max level).
    /// </summary>
    public bool CanUpgrade()
    {
        if (m_Database != null)
        {
            int maxLvl = Convert.ToInt32(m_Database["max_level"]);

            // Upgrading stops once the level equals max_level.
            return maxLvl > m_Level;
        }

        return false;
    }

    /// <summary>
    /// Upgrade room to next Level
    /// </summary>
    public void Upgrade()
    {
        if (CanUpgrade())
        {
            m_Level++;

            Changed();
        }
    }

    public void Serialize(ref Dictionary<string, object> _Data)
    {
        // Keys are the lowercased type name plus "_lvl", so renaming a RoomType value loses its
        // saved level.
        string prefix = m_Type.ToString().ToLower() + "_";

        _Data[prefix + "lvl"] = m_Level;

        Saved();
    }

    public void Deserialize(ref Dictionary<string, object> _Data)
    {
        string prefix = m_Type.ToString().ToLower() + "_";

        if (_Data.ContainsKey(prefix + "lvl"))
        {
            m_Level = Convert.ToInt32(_Data[prefix + "lvl"]);
        }
        else
        {
            // A missing key sets the level to 0, replacing the upgrade Initialize gave.
            m_Level = 0;
        }

        Saved(); // Everything is ok, not changed since last save
    }
}
