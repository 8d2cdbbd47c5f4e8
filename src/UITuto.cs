using UnityEngine;
using UnityEngine.UI;

//-----------------------------------------------------------------------------
// UITuto Class:
//-----------------------------------------------------------------------------
public class UITuto: MonoBehaviour 
{
	// ----------------------------------------------------
	// Attributes
	// ----------------------------------------------------
	public int FontSize;
	private float m_Timer;
	private Animator m_Animator;
	private Text m_Dialog;
	private Text m_Objective;
	private string[] m_PagesText = new string[0];
	private string m_ObjectiveText;


	private int m_CurrentPage;

	// Setup
	void Start () 
	{
		// Only the lookups are guarded; the font settings below run on every Start, which means on
		// every Open.
		if (m_Animator == null)
		{
			m_Animator = gameObject.GetComponent<Animator>();
			m_Dialog = UnityTools.FindChildComponentdByName<Text>(gameObject, "tuto_text");
			m_Objective = UnityTools.FindChildComponentdByName<Text>(gameObject, "tuto_objective");
		}

		// A FontSize of 0 or less means best-fit sizing; a positive value fixes both texts to that
		// size.
		if (FontSize > 0)
		{
			m_Dialog.fontSize = FontSize;
			m_Objective.fontSize = FontSize;
			m_Dialog.resizeTextForBestFit = false;
			m_Objective.resizeTextForBestFit = false;
		}
		else
		{
			m_Dialog.resizeTextForBestFit = true;
			m_Objective.resizeTextForBestFit = true;			
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Manage timers
		if (m_Timer > 0)
		{
			m_Timer -= Time.deltaTime;
		}
	}
	
	// ----------------------------------------------------
	// Panel management
	// ----------------------------------------------------
	public void Open(string _Dialog, string _Objective="")
	{
		gameObject.SetActive(true); // In case we ask for close before we had time to display
		Start();

		// Separate pages
		m_PagesText = _Dialog.Split(new string[]{"{p}"}, System.StringSplitOptions.RemoveEmptyEntries);
		m_ObjectiveText = _Objective;

		// Show animation
		m_CurrentPage = 0;
		if (m_Animator != null)
		{
			m_Animator.SetBool("isHidden", false);
			if (!m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_in"))
			{
				m_Animator.Play("panel_in", 0, 0);
			}
		}
		
		// Fill with texts
		m_Dialog.text = m_PagesText[0];
		// The objective shows at once only for a single page; otherwise "..." stays until
		// OnTouchPanel reaches the last page.
		if (m_PagesText.Length < 2)
		{
			m_Objective.text = _Objective;
		}
		else
		{
			m_Objective.text = "...";
		}

		// SFX
		if (SFXBank.Instance != null)
		{
			SFXBank.PlaySFX("SFXValid", 0.1f);
		}
	}
	public void Close()
	{
		// Already closed
		if (!gameObject.activeSelf)
		{
			return;
		}

		// Hide
		if (m_Animator != null)
		{
			m_Animator.SetBool("isHidden", true);
			if (!m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_out"))
			{
				m_Animator.Play("panel_out", 0, 0);
				m_Timer = 0.5f;
			}
		}
		else
		{
			// Without an animator the panel hides immediately.
			gameObject.SetActive(false);
		}
	}
	public bool IsOpened()
	{
		if (!gameObject.activeSelf)
		{
			return false;
		}
		if (m_Animator != null)
		{
			// In Show state
			return m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_in");
		}
		return true;
	}

	// Check current page
	public bool IsLastPage()
	{
		// E.g. with 3 pages this is true from index 2 on; ">=" keeps it true once the index runs
		// past the end, and before any Open (no pages).
		return m_CurrentPage >= m_PagesText.Length-1;
	}

	// Btn Event
	public void OnTouchPanel()
	{
		// Next page?
		m_CurrentPage++;
		// The index is still incremented when the tutorial refuses the touch, so it can grow past
		// the page count.
		if (m_CurrentPage < m_PagesText.Length)
		{
			m_Dialog.text = m_PagesText[m_CurrentPage];
			if (IsLastPage())
			{
				m_Objective.text = m_ObjectiveText;
			}
		}
		else
		{
			// Just close if the tuto allows it
			if (Tutorial.AllowTouch())
			{
				Close();
			}
		}
	}
}
