using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Guarantees the component Start fetches exists.
/// </summary>
[RequireComponent(typeof(DelayObjectActivation))]

// This class should be placed on a button object that is to be used to activate another game object via DelayObjectActivation
// ie. A button that opens a popup
public class ButtonAnimHandler : MonoBehaviour 
{
	private DelayObjectActivation DelayScript;

	// Use this for initialization
	void Start () 
	{
		DelayScript = gameObject.GetComponent<DelayObjectActivation>();
	}

	// Update is called once per frame
	void Update () 
	{
		// Does this object have the right setup?
		if(DelayScript.DelayedObject != null)
		{
			// Without a Button on this object the handler does nothing.
			Button button = gameObject.GetComponent<Button>();
			if(button != null)
			{
				// Is the timer in DelayObjectActivation automatically active?
				if(DelayScript.IsRunning())
				{
					// If the button has been clicked, dont let the timer continue to go down
					if(!button.IsInteractable())
					{
						DelayScript.Stop();
					}
				}
				else 
				{
					// If not, should it be? Ie, the animation is to cause activation
					// If so, reset the timer to begin the animation
					if(button.IsInteractable())
					{
						// Restarts the timer once the button becomes clickable again.
						DelayScript.Reset();
					}
				}
			}

		}
	}
}
