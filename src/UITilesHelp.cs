using UnityEngine;
using UnityEngine.UI;

//-----------------------------------------------------------------------------
// UITilesHelp Class:
//-----------------------------------------------------------------------------
public class UITilesHelp : MonoBehaviour 
{
	private Animator m_Animator;

	void Start () 
	{
		// m_Animator doubles as the "already set up" flag, so the texts are filled only once even
		// though Open calls Start again.
		if (m_Animator == null)
		{
			m_Animator = gameObject.GetComponent<Animator>();
			// Covers every ETileType value by cast; a missing label is skipped, and the
			// text key is the lower-cased type name.
			for (int i=0; i<(int)ETileType.COUNT; i++)
			{
				ETileType eType = (ETileType)i;
				Text pText = UnityTools.FindChildComponentdByName<Text>(gameObject, "HelpTile_"+eType.ToString());
				if (pText != null)
				{
					pText.fontSize = 32;
					pText.text = Singleton<Main>.Instance.Text.Get("help_tile_"+eType.ToString().ToLower());
				}
			}
			Text pTextNotes = UnityTools.FindChildComponentdByName<Text>(gameObject, "Notes");
			pTextNotes.text = Singleton<Main>.Instance.Text.Get("help_tile_notes");
		}
	}

	// ----------------------------------------------------
	// Panel management
	// ----------------------------------------------------
	public void Open()
	{
		gameObject.SetActive(true); // In case we ask for close before we had time to display
		// Open may run before Unity calls Start on a freshly activated object, so setup is forced
		// here.
		Start();
		
		// Show
		m_Animator.SetBool("isHidden", false);
		// The in-animation restarts from time 0 only when it is not already current, so opening an
		// open panel does not replay it.
		if (!m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_in"))
		{
			m_Animator.Play("panel_in", 0, 0);
		}
	}
	public void Close()
	{
		// Already closed
		if (m_Animator == null || !gameObject.activeSelf)
		{
			return;
		}

		// Hide
		m_Animator.SetBool("isHidden", true);
		if (!m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_out"))
		{
			m_Animator.Play("panel_out", 0, 0);
		}
	}
	public bool IsOpened()
	{
		if (m_Animator == null || !gameObject.activeSelf)
		{
			return false;
		}

		// In Show state
		return m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_in");
	}
}
