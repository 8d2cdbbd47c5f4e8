/*
 * Shows the lair's creature buttons and opens a detail panel for a chosen creature. Update polls
 * the player's lair level each frame, and OnEnable refreshes the buttons as well. The buttons are
 * visible only while the lair level is above zero.
 */
using UnityEngine;

public class UILair : MonoBehaviour
{

	public GameObject	CreaturePanel;
	/// <summary>
	/// Holds one button per CreatureType value, indexed by the enum's integer value.
	/// </summary>
	public UICreatureButton[] CreatureButtons = new UICreatureButton[(int)CreatureType.COUNT];

	private int m_Level;

	private void Start()
	{
		if(CreaturePanel == null) Debug.LogError("Please specify the fullscreen creature panel");
		for(int i=0;i<(int)CreatureType.COUNT;++i){
			if(CreatureButtons[i] == null) Debug.LogError("Please specify the creature button group of "+(CreatureType)i);
		}		
		m_Level = Singleton<Main>.Instance.Player.GetRoomData(RoomType.LAIR).m_Level;
	}

	private void Update()
	{
		int level = Singleton<Main>.Instance.Player.GetRoomData(RoomType.LAIR).m_Level;
		// UpdateUI runs only on a frame where the level differs from the cached value. For
		// example, going from level 0 to 1 makes the buttons appear.
		if(m_Level != level){
			m_Level = level;
			UpdateUI();
		}
	}

	public void UpdateUI()
	{
		bool unlocked = Singleton<Main>.Instance.Player.GetRoomData(RoomType.LAIR).m_Level > 0;
		foreach(UICreatureButton button in CreatureButtons){
			button.gameObject.SetActive(unlocked);
			button.UpdateUI();
		}
	}

	#region Inputs
	public void OpenCreaturePanel(CreatureData _Creature)
	{
		CreaturePanel.SetActive(true);
		CreaturePanel.GetComponent<UICreatureDetails>().Open(_Creature);
		if(_Creature.Unlocked)
			SFXBank.PlaySFX("SFX_"+_Creature.Type,0.0f);
	}
	#endregion

	#region Unity events
	private void OnEnable()
	{
		UpdateUI();
	}
	#endregion
}
