/*
 * Shows one creature slot in the lair as either its picture or an unknown icon, depending on
 * whether the player has unlocked it. Start works out the creature from the GameObject name,
 * fetches its CreatureData from the player and finds the child objects. UpdateUI toggles those
 * children, and OnCreature passes the data to the UILair found two levels up.
 */
using UnityEngine;
using UnityEngine.UI;

// Use this class on each UI creature gameobject 
public class UICreatureButton : MonoBehaviour 
{
	private CreatureType m_CreatureType = CreatureType.INVALID;
	private CreatureData m_CreatureData = null;
	private GameObject m_CreatureBg;
	private GameObject m_CreatureIcon;
	private GameObject m_HiddenIcon;
	private UILair m_Lair;
	private string BaseName = string.Empty;

    //-------------------------------------------------------------------------
	// Start
	//-------------------------------------------------------------------------
	private void Start ()
	{
		// Drops the first three characters of the object name, so "bt_ogre" becomes "ogre". That
		// string then selects the creature type and names the icon child.
		this.BaseName = this.gameObject.name.Remove(0, 3);
		
		if (this.BaseName == "belle_mere")
		{
			this.m_CreatureType = CreatureType.BELLE_MERE;
		}
		if (this.BaseName == "shaman")
		{
			this.m_CreatureType = CreatureType.GOBLIN_WITCH;
		}
		if (this.BaseName == "gorbel")
		{
			this.m_CreatureType = CreatureType.GORBEL;
		}
		if (this.BaseName == "dark_gob")
		{
			this.m_CreatureType = CreatureType.DARTH_GOBLIN;
		}
		if (this.BaseName == "dragon")
		{
			this.m_CreatureType = CreatureType.DRAGON;
		}
		if (this.BaseName == "ogre")
		{
			this.m_CreatureType = CreatureType.OGRE;
		}
		if (this.BaseName == "yorkshire")
		{
			this.m_CreatureType = CreatureType.YORKSHIRE;
		}
		
		// An unrecognised name leaves the type INVALID and m_CreatureData null, and UpdateUI then
		// changes nothing.
		if (this.m_CreatureType == CreatureType.INVALID)
		{
			Debug.LogError("Can't find CreatureType for "+this.BaseName);
		}
		else
		{
			this.m_CreatureData = Main.Instance.Player.GetCreatureData(this.m_CreatureType);
		}
		
		this.m_CreatureBg = UnityTools.FindChildByName(this.gameObject, "bg_creature");
		this.m_CreatureIcon = UnityTools.FindChildByName(this.gameObject, this.BaseName);
		this.m_HiddenIcon = UnityTools.FindChildByName(this.gameObject, "unknown");
		// Expects the UILair component on this button's grandparent.
		this.m_Lair = this.gameObject.transform.parent.parent.gameObject.GetComponent<UILair>();
		
		this.UpdateUI();
	}

	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------
    private void Update()
    {
    }
	
	public void UpdateUI()
	{
		if (this.m_CreatureType != CreatureType.INVALID)
		{
			// An unlocked creature shows the background and its icon; a locked one shows only the
			// unknown icon.
			bool unlocked = this.m_CreatureData.Unlocked;
			this.m_CreatureBg.SetActive(unlocked);
			this.m_CreatureIcon.SetActive(unlocked);
			this.m_HiddenIcon.SetActive(!unlocked);
		}	
	}
	
    public void OnCreature()
    {
		this.m_Lair.OpenCreaturePanel(this.m_CreatureData);
    }
}
