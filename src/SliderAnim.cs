/*
 * Moves the Slider on the same object toward a target value at Speed units per second. Go sets the
 * target, and Update steps toward it and stops on arrival.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderAnim : MonoBehaviour
{
    public float Speed = 0.4f;

    protected Slider m_Slider;
    protected float m_End;
    protected bool m_Running;

    public void Go(float _Value)
    {
        // Go does nothing before Start has found the slider, or for targets within 0.001 of the
        // current value.
        if (m_Slider != null)
        {
            float delta = m_Slider.value - _Value;
            if (Mathf.Abs(delta) > 0.001f)
            {
                m_End = _Value;
                m_Running = true;
            }
        }
    }

    void Start()
    {
        m_Slider = gameObject.GetComponent<Slider>();
        if (m_Slider == null)
        {
            Debug.LogError("Could not find slider component");
        }
    }

    void Update()
    {
        if (m_Running)
        {
            // At Speed 0.4, going from 0 to 1 takes 2.5 seconds.
            float deltaValue = Speed * Time.deltaTime;
            if (m_Slider.value < m_End)
            {
                m_Slider.value += deltaValue;
                // Overshooting the target snaps to it and ends the animation.
                if (m_Slider.value > m_End)
                {
                    m_Slider.value = m_End;
                    m_Running = false;
                }
            }
            else
            {
                m_Slider.value -= deltaValue;
                if (m_Slider.value < m_End)
                {
                    m_Slider.value = m_End;
                    m_Running = false;
                }
            }
        }
    }
}
