/*
 * Shows the objects in Objects one at a time. It moves to the next each time more than
 * DurationPerObject seconds pass, and returns to the first when Loop is set.
 */
using UnityEngine;

public class ActivateSlideShow : MonoBehaviour
{
    public GameObject[] Objects;
    public float DurationPerObject = 1.0f;
    public bool Loop = true;
    private float m_Timer;
    private int m_CurrentObject;

	// Use this for initialization
	void Start () 
    {
        m_Timer = 0.0f;
        m_CurrentObject = 0;
        if (Objects.Length > 0)
        {
            // Only the first object starts visible; every later one is hidden.
            bool displayIt = true;
            foreach (GameObject go in Objects)
            {
                go.SetActive(displayIt);
                displayIt = false;
            }
        }

	}
	
	// Update is called once per frame
	void Update () 
    {
        if (Objects.Length <= m_CurrentObject)
        {
            return;
        }
        m_Timer += Time.deltaTime;
        if (m_Timer > DurationPerObject)
        {
            m_Timer = 0.0f;
            m_CurrentObject++;
            // With Loop off, the index reaches Objects.Length and the loop below hides every
            // object. The check at the top of Update then stops all further work.
            if (m_CurrentObject >= Objects.Length && Loop)
            {
                m_CurrentObject = 0;
            }

            for (int i = 0; i < Objects.Length; i++ )
            {
                Objects[i].SetActive(m_CurrentObject == i);
            }
        }
	}
}
