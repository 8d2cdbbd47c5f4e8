/*
 * Slide-in list of spells for one active spell slot. Setting CurrentSpellSlot rebuilds the list
 * into up to ten button groups: the slot's current spell first, then learned spells that are not
 * equipped in any slot, then spells still at level 0. Open and Close switch the Animator's
 * isHidden flag, and Update deactivates the panel 0.5 s after a close. OnSpellSelected equips the
 * chosen spell or asks the library to unlock it, then closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UISelectSpell : MonoBehaviour
{
	protected int 						m_CurrentSpellSlot;
	public int CurrentSpellSlot
	{
		get { return m_CurrentSpellSlot; }
		// A value at or above MAX_ACTIVE_SPELLS keeps the previous slot, but the list is rebuilt
		// either way.
		set { if (value < PlayerData.MAX_ACTIVE_SPELLS)
			  {
			  	m_CurrentSpellSlot = value;
			  }
			  SortSpells();
		}
	}

	private List<SpellType>				m_SortedSpells;
	private float 						m_Timer;
	private Animator                    m_Animator;
	private UILibrary					m_Library;

	void SortSpells()
	{
		if (m_SortedSpells == null)
		{
			m_SortedSpells = new List<SpellType>();
		}

		m_SortedSpells.Clear();
		PlayerData player = Singleton<Main>.Instance.Player;

		// The equipped spell leads the list and gets the highlight below.
		if (player.GetActiveSpell(CurrentSpellSlot) != SpellType.INVALID)
		{
			m_SortedSpells.Add(player.GetActiveSpell(CurrentSpellSlot));
		}

		for (int i=0; i<(int)SpellType.COUNT; i++)
		{
			SpellType spell = (SpellType)i;

			int j;
			// The inner loop ends with j equal to MAX_ACTIVE_SPELLS only when no slot holds this
			// spell. Example: if slot 0 holds A, slot 1 holds B, A, B and C are learned and D is
			// locked, editing slot 0 lists A, C, D.
			for (j=0; j<PlayerData.MAX_ACTIVE_SPELLS; j++)
			{
				if (player.GetActiveSpell(j) == spell)
				{
					break;
				}
			}
			if (j == PlayerData.MAX_ACTIVE_SPELLS)
			{
				SpellData sd = player.GetSpellData(spell);
				if (sd != null)
				{
					if (sd.Level > 0)
					{
						m_SortedSpells.Add(spell);
					}
				}
			}
		}

		for (int i=0; i<(int)SpellType.COUNT; i++)
		{
			SpellType spell = (SpellType)i;

			SpellData sd = player.GetSpellData(spell);
			if (sd != null)
			{
				if (sd.Level == 0)
				{
					m_SortedSpells.Add(spell);
				}
			}
		}

		int idx = 1;
		foreach(SpellType spell in m_SortedSpells)
		{
			SpellData data = Singleton<Main>.Instance.Player.GetSpellData(spell);
			
			GameObject parent = UnityTools.FindChildByName(gameObject, "spellselect_group_" + idx);
			parent.SetActive(true);

			UISpellButton bt = parent.GetComponentInChildren<UISpellButton>();
			bt.Spell = data;

			Text txtName = UnityTools.FindChildComponentdByName<Text>(parent, "Spell_name");
			txtName.text = data.GetTitle();

			GameObject hlight = UnityTools.FindChildByName(parent, "hlight_spell");
			if (hlight != null)
			{
				hlight.SetActive(idx == 1 && player.GetActiveSpell(CurrentSpellSlot) != SpellType.INVALID);
			}
			
			idx++;
		}

		// Hides the unused groups up to the fixed count of ten.
		for (; idx <= 10; idx++)
		{
			GameObject parent = UnityTools.FindChildByName(gameObject, "spellselect_group_" + idx);
			parent.SetActive(false);
		}
	}

	void Start ()
	{
		if (m_Animator == null)
		{
			m_Animator = gameObject.GetComponent<Animator>();
			m_Library  = FindObjectOfType<UILibrary>();
		}
	}

	void Update()
	{
		// The timer is set only by Close. If Open clears isHidden within the 0.5 s, the panel
		// stays active.
		if (m_Timer > 0)
		{
			m_Timer -= Time.deltaTime;
			if (m_Timer < 0)
			{
				if (m_Animator.GetBool("isHidden"))
				{
					gameObject.SetActive(false);
				}
			}
		}
	}

	public void Open()
	{
		// Start is guarded, so this only fills the Animator and library references if they are
		// missing.
		Start ();

		if (m_Animator.GetBool("isHidden"))
		{
			m_Animator.SetBool("isHidden", false);
		}
	}
	
	public void Close()
	{
		if (m_Animator != null && !m_Animator.GetBool("isHidden"))
		{
			m_Animator.SetBool("isHidden", true);
			m_Timer = 0.5f;
		}
	}

	public bool IsOpened()
	{
		return m_Animator != null && !m_Animator.GetBool("isHidden");
	}

	public void OnSpellSelected(int _Id)
	{
		if (_Id < 0 || _Id > 10)
		{
			Debug.LogError("Invalid spell Id");
			return;
		}

		// _Id is zero-based while the group names start at 1.
		GameObject parent = UnityTools.FindChildByName(gameObject, "spellselect_group_" + (_Id+1));
		GameObject hlight = UnityTools.FindChildByName(parent, "hlight_spell");
		if (hlight != null)
		{
			hlight.SetActive(true);
		}

		PlayerData player = Singleton<Main>.Instance.Player;

		// Ids beyond the listed spells only highlight and close. Picking the spell already in the
		// slot changes nothing.
		if (_Id < m_SortedSpells.Count)
		{
			SpellType spell = m_SortedSpells[_Id];
			if (spell != player.GetActiveSpell(m_CurrentSpellSlot))
			{
				SpellData data = player.GetSpellData(spell);
				// Locked spells are sent to the library's unlock flow instead of being equipped.
				if (data.Level > 0)
				{
					player.SetActiveSpell(m_CurrentSpellSlot, spell);
				}
				else
				{
					m_Library.OnUnlockSpell();
				}
			}
		}
		m_Library.UpdateUI();

		Close();
	}
}
