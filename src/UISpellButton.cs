/*
 * Shows one spell in a button: its icon, its pressed, highlighted and disabled sprites, glow,
 * end-turn marker, level pips and lock icon. Start fills any child reference left empty in the
 * inspector by looking up children by name. Assigning the Spell property redraws everything
 * through SetSpell. A null spell gives an empty-slot look.
 */
using UnityEngine;
using UnityEngine.UI;

//-----------------------------------------------------------------------------
// UISpellButton Class:
//-----------------------------------------------------------------------------
public class UISpellButton: MonoBehaviour 
{
	// ----------------------------------------------------
	// Attributes
	// ----------------------------------------------------
	public Image					IcoSpell;
	public Button					BtSpell;
	/// <summary>
	/// Level pips, one per level from 1 to 3. Start and SetSpell both assume exactly three entries.
	/// </summary>
	public GameObject[]				IcoLevel	= new GameObject[3];
	public GameObject				IcoEndTurn;
	public GameObject				GlowSpell;
	public GameObject              	IcoLocked;
	protected SpellData				m_Spell;

	// ----------------------------------------------------
	// Properties
	// ----------------------------------------------------
	public SpellData Spell
	{
		get { return m_Spell; }
		// SetSpell works from the incoming value, so the old m_Spell is still in place while the
		// visuals are redrawn.
		set 
		{ 
			SetSpell(value); 
			m_Spell = value;
		}
	}

	// ----------------------------------------------------
	// Startup function
	// ----------------------------------------------------
	void Start () 
	{
		// Each lookup runs only when the inspector left the field empty, so references set by hand
		// take precedence.
		if (IcoSpell == null)
		{
			// The icon Image and the Button are both taken from the same "spell_button" child.
			GameObject go = UnityTools.FindChildByName(gameObject, "spell_button");
			if (go != null)
			{
				IcoSpell = go.GetComponent<Image>();
			}
		}
		if (BtSpell == null)
		{
			GameObject go = UnityTools.FindChildByName(gameObject, "spell_button");
			if (go != null)
			{
				BtSpell = go.GetComponent<Button>();
			}
		}
		if (IcoEndTurn == null)
		{
			IcoEndTurn = UnityTools.FindChildByName(gameObject, "ico_endturn");
		}
		if (GlowSpell == null)
		{
			GlowSpell = UnityTools.FindChildByName(gameObject, "spell_glow");
		}
		for (int i=0; i<3; i++)
		{
			if (IcoLevel[i] == null)
			{
				// Names are numbered from 1, so index 0 finds "ico_spell_lvl1".
				IcoLevel[i] = UnityTools.FindChildByName(gameObject, "ico_spell_lvl"+(i+1));
			}
		}
		if (IcoLocked == null)
		{
			IcoLocked = UnityTools.FindChildByName(gameObject, "ico_lock");
		}
	}
	
	// ----------------------------------------------------
	// Update function
	// ----------------------------------------------------
	void Update () 
	{
	}

	// ----------------------------------------------------
	// Internal functions
	// ----------------------------------------------------
	private void SetSpell(SpellData _Spell)
	{
		if (_Spell != null)
		{
			// The lower-cased enum name picks the sprite set. Each set uses "_normal" for the
			// resting icon, "_p" for pressed and highlighted, and "_dis" for disabled.
			string str = _Spell.Type.ToString().ToLower();
			IcoSpell.sprite = Resources.Load<Sprite>("Spells/ico_"+str+"_normal");
			IcoSpell.gameObject.SetActive(true);
			IcoSpell.color = Color.white;
			if (GlowSpell != null)
			{
				GlowSpell.SetActive(true);
			}
			if (BtSpell != null)
			{
				BtSpell.gameObject.SetActive(true);
				// SpriteSwap makes the button show the sprites in the SpriteState below. The null
				// branch sets the transition to None, so an empty slot shows no state sprites.
				BtSpell.transition = Selectable.Transition.SpriteSwap;
				SpriteState sp = new SpriteState();
				sp.pressedSprite = Resources.Load<Sprite>("Spells/ico_"+str+"_p");
				sp.highlightedSprite = Resources.Load<Sprite>("Spells/ico_"+str+"_p");
				sp.disabledSprite = Resources.Load<Sprite>("Spells/ico_"+str+"_dis");
				BtSpell.spriteState = sp;
			}
			if (IcoEndTurn != null)
			{
				IcoEndTurn.SetActive(_Spell.EndTurn);
			}
			for (int i=0; i<3; i++)
			{
				if (IcoLevel[i] != null)
				{
					// Pip i is shown while Level is greater than i. For example, Level 2 shows
					// pips 0 and 1 and hides pip 2.
					IcoLevel[i].SetActive(_Spell.Level > i);
				}
			}
			if (IcoLocked != null)
			{
				// The lock is shown only at level 0, which means the spell is not learned yet.
				IcoLocked.SetActive(_Spell.Level == 0);
			}
		}
		else
		{
			// The icon is hidden first. When a button exists it is shown again, tinted black, as
			// the empty-slot look.
			IcoSpell.gameObject.SetActive(false);
			if (GlowSpell != null)
			{
				GlowSpell.SetActive(false);
			}
			if (BtSpell != null)
			{
				IcoSpell.gameObject.SetActive(true);
				IcoSpell.color = Color.black;
				BtSpell.gameObject.SetActive(true);
				BtSpell.transition = Selectable.Transition.None;
			}
			if (IcoEndTurn != null)
			{
				IcoEndTurn.SetActive(false);
			}
			for (int i=0; i<3; i++)
			{
				if (IcoLevel[i] != null)
				{
					IcoLevel[i].SetActive(false);
				}
			}
			if (IcoLocked != null)
			{
				IcoLocked.SetActive(false);
			}				
		}
	}
}
