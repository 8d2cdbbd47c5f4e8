/*
 * Shows one of two marker objects for a three-state value: VALID shows ShowValid, INVALID shows
 * ShowInvalid, and EMPTY hides both. Every write to State redraws the markers, and Start applies
 * DefaultState the same way.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
// UIValidInvalid Class:
//-----------------------------------------------------------------------------
public class UIValidInvalid : MonoBehaviour 
{
	// ----------------------------------------------------
	// Enumerations
	// ----------------------------------------------------
	public enum EState
	{
		/// <summary>
		/// EMPTY hides both markers.
		/// </summary>
		EMPTY = 0,
		INVALID,
		VALID,
	}
	
	// ----------------------------------------------------
	// Attributes
	// ----------------------------------------------------
	public GameObject		ShowValid;
	public GameObject		ShowInvalid;
	public EState			DefaultState;
	protected EState		m_State;

	// ----------------------------------------------------
	// Properties
	// ----------------------------------------------------
	public EState State
	{
		get { return m_State; }
		set 
		{
			// The state is stored before Refresh, since Refresh reads m_State.
			m_State = value; 
			Refresh();
		}
	}

	// ----------------------------------------------------
	// Unity Functions
	// ----------------------------------------------------
	void Start () 
	{
		if (ShowValid == null)
		{
			// A missing marker is only logged. Refresh skips null markers, so the other one still
			// works.
			Debug.LogError("Please specify ShowValid object");
		}
		if (ShowInvalid == null)
		{
			Debug.LogError("Please specify ShowInvalid object");
		}

		// Assigning through the property, not the field, runs Refresh so the markers match the
		// default from the start.
		State = DefaultState;
	}

	// ----------------------------------------------------
	// Internal Tools
	// ----------------------------------------------------
	private void Refresh()
	{
		if (ShowValid != null)
		{
			ShowValid.SetActive(m_State == EState.VALID);
		}
		if (ShowInvalid != null)
		{
			ShowInvalid.SetActive(m_State == EState.INVALID);
		}
	}
}
