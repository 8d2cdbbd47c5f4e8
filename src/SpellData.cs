/*
 * Holds a spell's level and the tuning values read from its JSON resource, and gives derived
 * spells hooks to preload effects, cast and unload. The constructor loads the table once. Params,
 * mana cost and upgrade price are then computed from base-plus-scale entries in it. Serialize and
 * Deserialize store only the level, under a key built from the type name, and call Saved(), while
 * the Level setter calls Changed().
 */
using UnityEngine;
using System.Collections.Generic;

public class SpellData : SaveCheck {
	
	protected SpellType m_Type;
	protected int m_Level;
	protected int m_MaxLevel;
	protected bool m_Available;
	protected bool m_EndTurn;
	protected Dictionary<string, object> m_Database = null; 
	
	// Cstr 
	public SpellData(SpellType _Type)
	{
		m_Type = _Type;
		m_Level = 0;
		m_MaxLevel = 1;
		m_Available = false;
		m_EndTurn = false;
		
		// Read database
		try
		{
			// A missing resource or JSON that isn't an object makes an access below throw. The
			// catch leaves m_Database null, so every lookup returns 0 and the max level stays 1.
			TextAsset File = (TextAsset)Resources.Load( "Spells/Spells_db_"+ m_Type.ToString() );
			m_Database = MiniJSON.Json.Deserialize(File.text) as Dictionary<string, object>;
			
			if( m_Database.ContainsKey("max_level"))
			{
				m_MaxLevel = System.Convert.ToInt32(m_Database["max_level"]);
			}
			if( m_Database.ContainsKey("available"))
			{
				m_Available = System.Convert.ToInt32(m_Database["available"])>0;
			}
			if( m_Database.ContainsKey("endturn"))
			{
				m_EndTurn = System.Convert.ToInt32(m_Database["endturn"])>0;
			}
		}
		catch(System.Exception )
		{
			m_Database = null;
			Debug.LogWarning("Database not found for spell "+ _Type.ToString());
		}
	}
	// for derived classes
	protected SpellData() 
	{
		// m_MaxLevel keeps its default of 0 here, so the Level setter caps any level at 0.
		m_Type = SpellType.INVALID;	
		m_Level = 0;
		m_Database = null;
		m_Available = false;
		m_EndTurn = false;
	}
	
	public int Level
	{
		get { return m_Level; }
		set 
		{
			m_Level = value;
			// Only the upper bound is enforced; negative values pass through unchanged.
			if( m_Level > m_MaxLevel )
				m_Level = m_MaxLevel;
			Changed();
		}
	}
	
	public SpellType Type
	{
		get { return m_Type; }
	}
	public bool Available
	{
		get { return m_Available; }
	}
	public bool EndTurn
	{
		get { return m_EndTurn; }
	}
	
	public virtual void Serialize(ref Dictionary<string,object> _Data )
	{
		// For example, type FIREBALL gives the key "fireball_lvl".
		string Tag=m_Type.ToString().ToLower()+"_";
		_Data[Tag+"lvl"] = m_Level;
		Saved();
	}
	public virtual void Deserialize(ref Dictionary<string,object> _Data)
	{
		string Tag=m_Type.ToString().ToLower()+"_";
		object Value;
		if( _Data.TryGetValue(Tag+"lvl", out Value ) )
		{
			// This writes the field directly, so there is no max-level cap and no Changed call. A
			// missing key resets the level to 0.
			m_Level =  System.Convert.ToInt32(Value);
		}
		else
		{
			m_Level = 0;
		}
		Saved();
	}
	
	public virtual void Preload()
	{
	}
	public virtual void Unload()
	{
	}
	
	public virtual bool Cast(bool _Player)
	{
		Debug.LogWarning("SpellData::Cast: TODO for type "+ m_Type.ToString());
		return false;
	}
	
	public virtual void Update()
	{
	}
	
	public virtual string GetTitle()
	{
		// Default
		string Title = Main.Instance.Text.Get("SPELL_TITLE_"+ m_Type.ToString());
		if( m_Level > 0 )
		{
			// Levels above 5 get no numeral suffix.
			switch( m_Level )
			{
			case 1: Title+= " I"; break;
			case 2: Title+= " II"; break;
			case 3: Title+= " III"; break;
			case 4: Title+= " IV"; break;
			case 5: Title+= " V"; break;
			}
		}
		return Title;
	}
	public virtual string GetDesc()
	{
		// Default
		return Main.Instance.Text.Get("SPELL_DESC_"+ m_Type.ToString());
	}
	public virtual float GetParamValue( int _Id )
	{
		return GetParamValueAtLevel(_Id, m_Level);
	}
	public virtual float GetParamValueAtLevel( int _Id, int _Level )
	{
		if( m_Database != null && _Level > 0)
		{
			float Default = 0;
			float Scale = 0;
			string ParamTag = "param_"+ _Id;
			string ScaleTag = "scale_"+ _Id;
			if( m_Database.ContainsKey(ParamTag) )
			{
				Default = System.Convert.ToSingle(m_Database[ParamTag]);
			}
			if( m_Database.ContainsKey(ScaleTag) )
			{
				Scale = System.Convert.ToSingle(m_Database[ScaleTag]);
			}
			// Growth is linear from the base value: param 2 with scale 0.5 gives 2, 3 and 4 at
			// levels 1, 2 and 3. Level 0 or a missing param gives 0.
			return Default + Default*Scale*(_Level-1);
		}
		return 0;
	}
	
	public virtual bool CanUpgrade()
	{
		return m_MaxLevel > m_Level;
	}
	public virtual int GetUpgradePrice()
	{
		if( m_Database != null)
		{
			// Requires the "price" and "price_scale" keys. The price scales by the current level,
			// not level-1: base 100 with scale 0.5 costs 100 at level 0 and 150 at level 1.
			float Default = System.Convert.ToSingle(m_Database["price"]);
			float Scale = System.Convert.ToSingle(m_Database["price_scale"]);
			return (int)(Default+Default*Scale*m_Level);
		}
		return 0;
	}
	public virtual int GetManaCost()
	{
		// Mana cost per level. only apply to cast level.
		if( m_Database != null && m_Level > 0)
		{
			float Default = System.Convert.ToSingle(m_Database["mana"]);
			float Scale = System.Convert.ToSingle(m_Database["mana_scale"]);
			// Base 10 with scale 0.2 at level 3 gives 10 + 10*0.2*2 = 14.
			return (int)(Default+Default*Scale*(m_Level-1));
		}
		return 0;
	}
}
