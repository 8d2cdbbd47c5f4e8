/*
 * Fills a details panel with a creature's name, description and portrait. Open calls Start itself,
 * so the text lookups exist even before Unity runs Start. Unlocked creatures get their description
 * and portrait; locked ones get the unlock hint and the Unknown portrait.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICreatureDetails : MonoBehaviour
{
	public GameObject Unknown;

	public GameObject[] Creatures = new GameObject[(int)CreatureType.COUNT];
	private Text        m_CreatureName;
	private Text        m_CreatureDesc;

	private void Start()
	{
		// A non-null m_CreatureName marks that setup already ran, so a later call from Open or
		// Unity does nothing.
		if (m_CreatureName != null) // Already initialised
			return;

		// Some constant sanity checks
		for (int i = 0; i < (int)CreatureType.COUNT; i++)
		{
			if (Creatures[i] == null)
				Debug.LogError("Please specify the creature GameObject " + (CreatureType)i);
		}
		if (Unknown == null)
			Debug.LogError("Please specify the unknown portrait GameObject");

		m_CreatureName = UnityTools.FindChildComponentdByName<Text>(gameObject, "bg_name");
		m_CreatureDesc = UnityTools.FindChildComponentdByName<Text>(gameObject, "bg_text_ambiant");
		Text ok        = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_ok");
		ok.text        = Singleton<Main>.Instance.Text.Get("ok");
		ok.fontSize    = UIRooms.BtFontSize;
	}

	private void Update()
	{
	}

	public void Open(CreatureData _Creature)
	{
		Start();

		m_CreatureName.text = _Creature.GetName();

		bool unlocked = _Creature.Unlocked;
		if (unlocked)
			m_CreatureDesc.text = _Creature.GetDesc();
		else
			m_CreatureDesc.text = _Creature.GetUnlockDesc();

		// Gotta activate the right only
		for (int i = 0; i < (int)CreatureType.COUNT; i++)
		{
			// Example: an unlocked creature of type 2 shows only Creatures[2], while a locked one
			// hides every portrait.
			Creatures[i].SetActive(unlocked && i == (int)_Creature.Type);
		}
		Unknown.SetActive(!unlocked);
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
