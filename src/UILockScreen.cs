/*
 * Shows or hides a set of blocking objects and makes itself the lock screen that
 * Main.LockInterface points to. Registration runs in Awake and again every frame, so if the static
 * reference is cleared or points elsewhere, this instance takes it back. On destroy it hides its
 * items and clears the reference only if it still holds it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lock screen that shows or hides a set of blocking items.
/// </summary>
public class UILockScreen : MonoBehaviour 
{
	public GameObject[] m_LockItems;

	/// <summary>
	/// Records the last On or Off call; it does not read the items' active state.
	/// </summary>
	private bool m_On;

	#region Handle register
	void Register()
	{
		// Automatically register itself
		if(Main.LockInterface != this)
		{
			Main.LockInterface = this;

			Debug.Log("LockInterface registered");

			if(m_LockItems == null || m_LockItems.Length <= 0)
				Debug.LogError("LockScreen items not specified");		
		}
	}
	
	void UnRegister()
	{
		Off();

		// Automatically unregister itself
		if(Main.LockInterface == this)
		{
			Debug.Log("LockInterface unregistered");
			Main.LockInterface = null;
		}
	}

	#region MonoBehaviour methods
	void Awake()
	{
		Register();
	}
	
	void Update()
	{
		Register();
	}
	#endregion
	#endregion

	#region LockScreen API
	public void On()
	{
		if(m_LockItems != null){
			foreach(GameObject item in m_LockItems)
				item.SetActive(true);
		}
		m_On = true;
	}

	public void Off()
	{		
		if(m_LockItems != null){
			foreach(GameObject item in m_LockItems)
				item.SetActive(false);
		}
		m_On = false;
	}

	public bool IsOn()
	{
		return m_On;
	}
	#endregion

	#region Unity Events
	void OnDestroy()
	{
		UnRegister();
	}
	#endregion
}
