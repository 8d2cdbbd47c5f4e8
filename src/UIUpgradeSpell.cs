/*
 * Lets the player spend skill points on spell levels in a panel that can be cancelled. Open copies
 * the player's spell levels into m_Spells and resets a pending point delta. Each upgrade raises a
 * copy and lowers the delta, so the player's data is untouched until Close(false) runs
 * ApplySpells; Close(true) drops the edits. Update runs a timer after the open or close animation:
 * closing deactivates the panel, opening scrolls the list to the top. Reset, after a paid
 * confirmation, refunds every learned level, clears the active slots and resyncs the copies.
 */
using UnityEngine;
using UnityEngine.UI;

//-------------------------------------------------------------------------
// UIUpgradeSpell Class:
//-------------------------------------------------------------------------
public class UIUpgradeSpell : MonoBehaviour 
{
    // ----------------------------------------------------
    // Attributes
    // ----------------------------------------------------
    private float m_Timer;
    private Animator m_Animator;
    /// <summary>
    /// One UI group per spell type. UpdateUI fills each slot lazily by child name.
    /// </summary>
    public GameObject[] m_SpellsUI = new GameObject[(int)SpellType.COUNT];
    protected UILibrary m_Library;

	/// <summary>
	/// Working copies of every spell, indexed by SpellType value. Only their Level is synced with
	/// the player.
	/// </summary>
	protected SpellData[] m_Spells;
	/// <summary>
	/// Skill points spent so far in this session, held as a negative number until applied.
	/// ApplySpells and RestoreSpells reset it to zero.
	/// </summary>
	protected int m_SkillPointsDiff;
	
	// ----------------------------------------------------
	// Properties
	// ----------------------------------------------------
	protected int SkillPoints 
	{ 
		// Points left to spend during editing. For example, the player has 10 and 3 are pending,
		// so the delta is -3 and this returns 7.
		get { return m_SkillPointsDiff + Singleton<Main>.Instance.Player.SkillPoints; } 
	}


	// ----------------------------------------------------
	// Internal functions
	// ----------------------------------------------------
	private void RestoreSpells()
	{
		// The copies are created on the first call only. Later calls reuse them and just copy the
		// player's current levels back in.
		if (m_Spells == null)
		{
			m_Spells = new SpellData[(int)SpellType.COUNT];
			for (int i=0; i<m_Spells.Length; i++)
			{
				m_Spells[i] = SpellFactory.Create((SpellType)i);
				m_Spells[i].Level = Singleton<Main>.Instance.Player.GetSpellData((SpellType)i).Level;
			}
		}
		else
		{
			for (int i=0; i<m_Spells.Length; i++)
			{
				m_Spells[i].Level = Singleton<Main>.Instance.Player.GetSpellData((SpellType)i).Level;
			}
		}
		// Clearing the delta here discards any pending spend, which matches the levels just reset.
		m_SkillPointsDiff =  0;
	}
	private void ApplySpells()
	{
		for (int i=0; i<m_Spells.Length; i++)
		{
			// Only spells raised above the player's level are written back. Unchanged spells keep
			// their level and slot.
			if (m_Spells[i].Level > Singleton<Main>.Instance.Player.GetSpellData((SpellType)i).Level)
			{
				// Level Up
				Singleton<Main>.Instance.Player.GetSpellData((SpellType)i).Level = m_Spells[i].Level;

				// Auto active?
				if (m_Spells[i].Level >= 1)
				{
					// Finds the first INVALID active slot. If the spell already sits in any slot,
					// the search is cancelled. For example, slots [A, INVALID, INVALID] give slot
					// 1 for spell B and nothing for spell A.
					int iEmptySlot = -1;
					for (int j=0; j<PlayerData.MAX_ACTIVE_SPELLS; j++)
					{
						if (iEmptySlot < 0 && Singleton<Main>.Instance.Player.GetActiveSpell(j) == SpellType.INVALID)
						{
							iEmptySlot = j;
						}
						if (Singleton<Main>.Instance.Player.GetActiveSpell(j) == m_Spells[i].Type)
						{
							// The spell is already active, do not assign it to an other slot
							iEmptySlot = -1;
							break;
						}
					}
					if (iEmptySlot >= 0)
					{
						// Assing the spell to the slot of unlock
						Singleton<Main>.Instance.Player.SetActiveSpell(iEmptySlot, m_Spells[i].Type);
					}
				}
			}
		}

		// Remaining skill points
		if (m_SkillPointsDiff != 0)
		{
			// The delta is zero or negative, so adding it deducts the points spent in this
			// session.
			Singleton<Main>.Instance.Player.SkillPoints += m_SkillPointsDiff;
			m_SkillPointsDiff =  0;
		}
	}

	// ----------------------------------------------------
	// Startup function
	// ----------------------------------------------------
	void Start () 
	{
		// A null animator marks the first run, so the labels, animator and library are set up only
		// once. Open calls Start itself, which makes sure they exist before it uses them.
		if (m_Animator == null)
		{
			Text pText = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_valid");
			pText.text = Singleton<Main>.Instance.Text.Get("ok");
			pText = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_cancel");
			pText.text = Singleton<Main>.Instance.Text.Get("cancel").ToUpper();
			pText = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_reset");
			pText.text = Singleton<Main>.Instance.Text.Get("unlock_spells_reset").ToUpper();
			pText = UnityTools.FindChildComponentdByName<Text>(gameObject, "Panel_name");
			pText.text = Singleton<Main>.Instance.Text.Get("unlock_spells_title").ToUpper();

			// Animator
			m_Animator = gameObject.GetComponent<Animator>();

			// Custom
			m_Library = FindObjectOfType<UILibrary>();
		}
	}
	
	// ----------------------------------------------------
	// Update function
	// ----------------------------------------------------
	void Update () 
	{
		// Manage timers
		if (m_Timer > 0)
		{
			// The action runs on the frame the countdown drops below zero, then stays idle until
			// Open or Close sets a new delay.
			m_Timer -= Time.deltaTime;
			if (m_Timer < 0)
			{
				// Close Animation
				if (m_Animator.GetBool("isHidden"))
				{
					// The close animation has had its delay, so the whole panel is switched off.
					gameObject.SetActive(false);
				}
				// Open animation: resetup scrollbar
				else
				{
					ScrollRect pScroll = UnityTools.FindChildComponentdByName<ScrollRect>(gameObject, "scroll_mask");
					// In ScrollRect, a vertical position of 1 is the top, so a reopened list
					// starts at its first spell.
					pScroll.verticalNormalizedPosition = 1;
				}
			}
		}
	}
	
	// ----------------------------------------------------
	// Update UI information
	// ----------------------------------------------------
	public void UpdateUI()
	{
		// Points
		Text pText = UnityTools.FindChildComponentdByName<Text>(gameObject, "text_skillpoints");
		// Shows SkillPoints, not the player's raw total, so pending spends are already subtracted.
		pText.text = Singleton<Main>.Instance.Text.GetTagged("skillspoints", "value", SkillPoints.ToString());

		// Active Spells
		LocalisedText pLoc = Singleton<Main>.Instance.Text;
		for (int i=0; i<(int)SpellType.COUNT; i++)
		{
			// Keep the reference would be more efficient but we would have to update them each time we resize the library
			if (m_SpellsUI[i] == null)
			{
				// Group names are numbered from 1, so spell index 0 uses "spellunlock_group_1".
				m_SpellsUI[i] = UnityTools.FindChildByName(gameObject, "spellunlock_group_"+(i+1));
			}
			UISpellButton pButton = UnityTools.FindChildComponentdByName<UISpellButton>(m_SpellsUI[i], "spell_element");
			if (pButton != null)
			{
				// Assigning the working copy redraws the button through UISpellButton's Spell
				// setter.
				pButton.Spell = m_Spells[i];
			}
			Text pSpellName = UnityTools.FindChildComponentdByName<Text>(m_SpellsUI[i], "spell_name");
			pSpellName.text = m_Spells[i].GetTitle();


			// Upgrade
			Text pCost = UnityTools.FindChildComponentdByName<Text>(m_SpellsUI[i], "upgrade_cost");
			if (m_Spells[i].CanUpgrade())
			{
				// Level 0 means the spell is not learned yet, so the "learn" text is used;
				// otherwise the "upgrade" text is used.
				if (m_Spells[i].Level == 0)
				{
					pCost.text = pLoc.GetTagged("unlock_spells_learn", "value", m_Spells[i].GetUpgradePrice().ToString());
				}
				else
				{
					pCost.text = pLoc.GetTagged("unlock_spells_upgrade", "value", m_Spells[i].GetUpgradePrice().ToString());
				}
			}
			else
			{
				pCost.text = pLoc.Get("max_level_reached");
			}
			Button pUpgrade = UnityTools.FindChildComponentdByName<Button>(m_SpellsUI[i], "button_upgrade");
			// The button is clickable only when another level exists and its price fits the points
			// left after pending spends.
			pUpgrade.interactable = m_Spells[i].CanUpgrade() && m_Spells[i].GetUpgradePrice() <= SkillPoints;

			GameObject pIcoUpgrade = UnityTools.FindChildByName(m_SpellsUI[i], "ico_upgrade");
			GameObject pIcoUnlock = UnityTools.FindChildByName(m_SpellsUI[i], "ico_unlock");
			if (!m_Spells[i].CanUpgrade())
			{
				pIcoUpgrade.SetActive(false);
				pIcoUnlock.SetActive(false);
			}
			else
			{
				// Learned spells show the upgrade icon, and unlearned spells show the unlock icon.
				pIcoUpgrade.SetActive(m_Spells[i].Level > 0);
				pIcoUnlock.SetActive(m_Spells[i].Level == 0);
			}
		}
	}
	
	// ----------------------------------------------------
	// Panel management
	// ----------------------------------------------------
	public bool IsOpened()
	{
		// Do not check the timer to allow for multiple open in one frame
		if (gameObject.activeSelf && m_Animator != null && !m_Animator.GetBool("isHidden"))
		{
			// This reads the isHidden flag, not the animation state. The panel counts as open from
			// the moment Open sets the flag and stops counting as soon as Close clears it.
			return true;
		}
		return false;
	}
	public void Open()
	{
		Start();
		
		// Setup runs only when the panel is hidden. A second Open while it is shown keeps the
		// pending edits.
		if (m_Animator.GetBool("isHidden"))
		{
			RestoreSpells();
			m_Animator.SetBool("isHidden", false);
			UpdateUI();
			// Delay before Update resets the scroll position.
			m_Timer = 0.4f;
		}
	}
	public void Close(bool _Cancel)
	{	
		if (m_Animator != null && !m_Animator.GetBool("isHidden"))
		{
			m_Animator.SetBool("isHidden", true);
			// Delay before Update deactivates the panel.
			m_Timer = 0.5f;

			// A cancel skips ApplySpells, so the player keeps the old levels and points. The
			// copies are resynced on the next Open.
			if (!_Cancel)
			{
				ApplySpells();
			}
			// The library is refreshed in both cases, after any levels have been applied.
			m_Library.UpdateUI();
		}
	}

	// ----------------------------------------------------
	// Events
	// ----------------------------------------------------
	public void OnSpellInfo(int _Id)
	{
		if (_Id < m_Spells.Length)
		{
			// Show info dialog
			if (!Singleton<Main>.Instance.SimpleDialog.IsShown())
			{
				Main.LockScreen();
				Singleton<Main>.Instance.SimpleDialog.Text = m_Spells[_Id].GetTitle()+"\n\n"+m_Spells[_Id].GetDesc();
				Singleton<Main>.Instance.SimpleDialog.ButtonType = UISimpleDialog.EButtons.OK;
				// The handler is added when the dialog opens and removed by OnSpellInfoDialog, so
				// each dialog triggers it once.
				Singleton<Main>.Instance.SimpleDialog.Handler += OnSpellInfoDialog;
				Singleton<Main>.Instance.SimpleDialog.Show();
			}
		}
	}
	private void OnSpellInfoDialog(object _Sender, UISimpleDialog.EResult _Result)
	{
		// Remove hooks
		Main.UnlockScreen();
		// Unsubscribing keeps later dialogs from calling this method again.
		Singleton<Main>.Instance.SimpleDialog.Handler -= OnSpellInfoDialog;
	}
	public void OnSpellUpgrade(int _Id)
	{
		if (_Id >= 0 && _Id < m_Spells.Length)
		{
			// A reference to the working copy, so Level++ changes the entry in m_Spells.
			SpellData sData = m_Spells[_Id];
			if (sData.CanUpgrade() && sData.GetUpgradePrice() <= SkillPoints)
			{
				// Update number of points we need to subtract
				m_SkillPointsDiff -= sData.GetUpgradePrice();

				// Level Up
				sData.Level++;

				// Update UI
				UpdateUI();
			}
		}
	}
	public void OnReset()
	{
		// Show info dialog
		if (!Singleton<Main>.Instance.SimpleDialog.IsShown())
		{
			Main.LockScreen();
			Singleton<Main>.Instance.SimpleDialog.Handler += OnResetDialog;
			// The confirmation text includes the reset cost.
			Singleton<Main>.Instance.SimpleDialog.Text = Singleton<Main>.Instance.Text.GetTagged("unlock_spells_reset_confirm", "value", Singleton<Main>.Instance.Player.GetSpellResetCost().ToString());
			// Yes/No is offered only when money covers the cost; an OK-only dialog cannot return
			// YES, so nothing is reset.
			Singleton<Main>.Instance.SimpleDialog.ButtonType = (Singleton<Main>.Instance.Player.Money >= Singleton<Main>.Instance.Player.GetSpellResetCost()) ? UISimpleDialog.EButtons.YES_NO : UISimpleDialog.EButtons.OK;
			Singleton<Main>.Instance.SimpleDialog.Show();
		}
	}
	/// <summary>
	/// Runs when the reset dialog closes. It first unhooks itself and unlocks the screen, then acts
	/// only on YES.
	/// </summary>
	private void OnResetDialog(object _Sender, UISimpleDialog.EResult _Result)
	{
		// Remove hooks
		Main.UnlockScreen();
		Singleton<Main>.Instance.SimpleDialog.Handler -= OnResetDialog;

		// Reset
		if (_Result == UISimpleDialog.EResult.YES && Singleton<Main>.Instance.Player.UseMoney(Singleton<Main>.Instance.Player.GetSpellResetCost()))
		{
			int iGain = 0;
			SpellData[] sDatas = new SpellData[(int)SpellType.COUNT];
			for (int i=0; i<(int)SpellType.COUNT; i++)
			{
				// Reset all levels to 0 and give back skill points
				if (Singleton<Main>.Instance.Player.GetSpellData((SpellType)i).Level > 0)
				{
					sDatas[i] = SpellFactory.Create((SpellType)i);
					// A fresh copy climbs from the factory's starting level up to the player's
					// level and adds each step's price. For example, level 2 refunds the price of
					// the first step plus the price of the second.
					while (sDatas[i].Level < Singleton<Main>.Instance.Player.GetSpellData((SpellType)i).Level)
					{
						// Add up spell cost
						iGain += sDatas[i].GetUpgradePrice();
						sDatas[i].Level++;
					}
					Singleton<Main>.Instance.Player.GetSpellData((SpellType)i).Level = 0;
				}
			}
			Singleton<Main>.Instance.Player.SkillPoints += iGain;

			// Remove all active spells
			for (int i=0; i<PlayerData.MAX_ACTIVE_SPELLS; i++)
			{
				// Every active slot is emptied, since no spell stays learned.
				Singleton<Main>.Instance.Player.SetActiveSpell(i, SpellType.INVALID);
			}

			// Restore editing spells, and show them
			RestoreSpells();
			// RestoreSpells also drops any pending spend made before the reset, so UpdateUI shows
			// the refunded total.
			UpdateUI();
		}
	}
}
