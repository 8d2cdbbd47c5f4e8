/*
 * Enables the portrait or the landscape camera to match the screen orientation, acting only when
 * the orientation changes.
 */
using UnityEngine;

public class CameraSelect : MonoBehaviour 
{
	public Camera Portrait;
	public Camera Landscape;
	protected ScreenOrientation m_CurrentOrientation;
	
	// Use this for initialization
	void Start () 
    {
		// Starting from Unknown makes the immediate Update call apply the current orientation at
		// once.
		m_CurrentOrientation = ScreenOrientation.Unknown;
		Update();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Screen.orientation != m_CurrentOrientation)
		{
			m_CurrentOrientation = Screen.orientation;
			Debug.Log("Current orientation is " + m_CurrentOrientation.ToString());
			// Only Portrait and LandscapeLeft switch cameras; other orientations are recorded and
			// leave both cameras as they are.
			switch (m_CurrentOrientation)
			{
				case ScreenOrientation.Portrait:
					if (Portrait != null)
					{
						Debug.Log("Switching to Portrait Camera");
						Portrait.enabled = true;
						if (Landscape != null)
						{
							Landscape.enabled = false;
						}
					}
					break;
					
				case ScreenOrientation.LandscapeLeft:
					if (Landscape != null)
					{
						Debug.Log("Switching to Landscape Camera");
						Landscape.enabled = true;
						if (Portrait != null)
						{
							Portrait.enabled = false;
						}
					}				
					break;
			}
		}
	}
}
