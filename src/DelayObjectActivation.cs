/*
 * Turns DelayedObject on once, Delay seconds after start, with Delay drawn between RandomMin and
 * RandomMax when RandomDelay is set. Reset hides the object and starts over; Stop hides it for
 * good.
 */
using UnityEngine;

public class DelayObjectActivation : MonoBehaviour 
{
    public GameObject DelayedObject;
    public float Delay = 1.0f;

    public bool RandomDelay = true;
    public float RandomMin = 0.1f;
    public float RandomMax = 1.0f;

    protected float m_Timer;

	// Use this for initialization
	void Start () 
    {
        if (RandomDelay)
        {
            Delay = Random.Range(RandomMin, RandomMax);
        }
        m_Timer = 0.0f;
	}
	
	// Update is called once per frame
	void Update () 
    {
	    if (DelayedObject != null)
        {
            if (m_Timer < Delay)
            {
                m_Timer += Time.deltaTime;
                if (m_Timer >= Delay)
                {
                    DelayedObject.SetActive(true);
                }
            }
        }
	}

    public void Reset()
    {
        if (DelayedObject != null)
        {
            DelayedObject.SetActive(false);
            // Calling Start again draws a new random delay and zeroes the timer.
            Start();
        }
    }

    public void Stop()
    {
        if (DelayedObject != null)
        {
            DelayedObject.SetActive(false);
            // Moving the timer past Delay keeps Update from ever activating the object.
            m_Timer = Delay + 1.0f;
        }
    }

    public bool IsRunning()
    {
        // True while waiting or while the object is active.
        return (DelayedObject != null && ((m_Timer < Delay) || (DelayedObject.activeSelf)));
    }
}
