/*
 * Fills the library screen with the player's active spell slots and skill-point count, and sends
 * slot and unlock presses to the select and upgrade panels. Start returns early until Main reports
 * ready. m_Spells then stays null, so Update and OnEnable call Start again until it builds the
 * array. UpdateUI reads each slot's spell type from PlayerData and gives that slot's button the
 * matching SpellData, or null for an empty slot. Both input handlers do nothing while the library
 * level is 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILibrary : MonoBehaviour 
{
	public GameObject	m_SelectSpellPanel;
	public GameObject	m_UpgradeSpellPanel;

	private GameObject[] m_Spells;

	#region MonoBehavior
	void Start()
	{
		if(!Singleton<Main>.Instance.IsReady())
			return;
		
		if(m_SelectSpellPanel != null){
			Text title = UnityTools.FindChildComponentdByName<Text>(m_SelectSpellPanel, "spell_select_title");
			title.text = Singleton<Main>.Instance.Text.Get("select_spells_title").ToUpper();
		}else{
			Debug.LogError("Please indicates the Select Spell panel (should be spell_select)");
		}
		if(m_UpgradeSpellPanel != null){
		}else{
			Debug.LogError("Please indicates the Upgrade Spell panel (should be spells_upgrade)");
		}

		// spells
		GameObject spellsPanel = UnityTools.FindChildByName(gameObject,"bg_spells_panel");
		if(spellsPanel != null){	
			// Slot objects are looked up by name anywhere under this object, not only under
			// bg_spells_panel. Slot 0 maps to "spell_group_01" and slot 1 to "spell_group_02".
			m_Spells = new GameObject[PlayerData.MAX_ACTIVE_SPELLS];
			for(int i=0;i<PlayerData.MAX_ACTIVE_SPELLS;++i){
				m_Spells[i] = UnityTools.FindChildByName(gameObject,"spell_group_0"+(i+1));
			}
		}else{
			Debug.LogError("Could not find active spells Panel in Library UI");
		}
	
		UpdateUI();
	}

	void Update()
	{
		if(m_Spells == null)
			Start();
	}
	#endregion

	#region update
	/// <summary>
	/// Update UI.
	/// </summary>
	public void UpdateUI()
	{	
		// There is nothing to fill until Start has built the slot array.
		if(m_Spells == null)
			return;

		LocalisedText text = Singleton<Main>.Instance.Text;
		PlayerData player = Singleton<Main>.Instance.Player;

		//spells
		for(int i=0;i<PlayerData.MAX_ACTIVE_SPELLS;++i){
			UISpellButton button = m_Spells[i].GetComponent<UISpellButton>();
			if(button != null){
				SpellData data = null;
				SpellType type = player.GetActiveSpell(i);
				if(type!=SpellType.INVALID)
					data = player.GetSpellData(type);
				button.Spell = data;
			}
		}

		//button
		Text button_page = UnityTools.FindChildComponentdByName<Text>(gameObject,"button_spells_panel");
		if(button_page != null){
			// The "value" tag is set only for this one tagged lookup and is cleared right after
			// it.
			text.SetTag("value", player.SkillPoints.ToString());
			button_page.text = text.GetTagged("skillspoints");
			text.ClearTag("value");
		}	
	}
	#endregion

	#region Inputs
	/// <summary>
	/// invoked by the spells button
	/// </summary>
	public void OnChooseSpell(int _Index)
	{
		if(Singleton<Main>.Instance.Player.GetRoomData(RoomType.LIBRARY).m_Level == 0)
			return;
		
		m_SelectSpellPanel.SetActive(true);
		UISelectSpell panel = m_SelectSpellPanel.GetComponent<UISelectSpell>();
		// Pressing the slot that is already open closes the panel. Pressing a different slot
		// retargets the open panel without reopening it.
		if(panel.IsOpened()){
			if(panel.CurrentSpellSlot == _Index)
				panel.Close();
			else
				panel.CurrentSpellSlot = _Index;
		}else{
			panel.CurrentSpellSlot = _Index;
			panel.Open();
		}
	}
	
	/// <summary>
	/// Called when the player wants to unlock a spell
	/// </summary>
	public void OnUnlockSpell()
	{
		if(Singleton<Main>.Instance.Player.GetRoomData(RoomType.LIBRARY).m_Level == 0)
			return;
		
		m_UpgradeSpellPanel.SetActive(true);
		UIUpgradeSpell panel = m_UpgradeSpellPanel.GetComponent<UIUpgradeSpell>();
		panel.Open();
	}
	#endregion

	#region Unity events
	private void OnEnable()
	{	
		if(m_Spells == null)
			Start();
		UpdateUI();
	}
	#endregion

}
