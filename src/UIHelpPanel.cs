/*
 * Shows a titled help panel through Animator states "panel_in" and "panel_out", driven by the
 * "isHidden" flag. Close starts a half-second timer, and Update deactivates the object when it
 * ends, unless Open has been called in between.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIHelpPanel : MonoBehaviour
{
    private float m_Timer;
    private Animator m_Animator;
    private Text m_Title;
    private Text m_Desc;

    void Start()
    {
        // The components are cached lazily, so Open can call this before Unity runs Start.
        if (m_Animator == null)
        {
            m_Animator = gameObject.GetComponent<Animator>();
            m_Title = UnityTools.FindChildComponentdByName<Text>(gameObject, "Panel_name");
            m_Desc = UnityTools.FindChildComponentdByName<Text>(gameObject, "Panel_text");
        }
    }

    void Update()
    {
        if (m_Timer > 0.0f)
        {
            m_Timer -= Time.deltaTime;
            // Once the close animation has played, the panel is put away, unless it was opened
            // again.
            if (m_Timer <= 0.0f && m_Animator.GetBool("isHidden"))
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void Open(string _Title, string _Text)
    {
        gameObject.SetActive(true);
        Start();

        m_Animator.SetBool("isHidden", false);
        // The intro is restarted from the beginning unless it is already playing.
        if (!m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_in"))
        {
            m_Animator.Play("panel_in", 0, 0.0f);
        }

        m_Title.text = _Title;
        m_Desc.text = _Text;
    }

    public void Close()
    {
        if (m_Animator == null || !gameObject.activeSelf)
        {
            return;
        }
        m_Animator.SetBool("isHidden", true);
        if (!m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_out"))
        {
            m_Animator.Play("panel_out", 0, 0.0f);
            // The timer is armed only when the outro actually starts, which gives it 0.5 s to
            // play.
            m_Timer = 0.5f;
        }
    }

    public bool IsOpened()
    {
        if (m_Animator == null || !gameObject.activeSelf)
        {
            return false;
        }
        // An active panel counts as opened only while the animator is in the "panel_in" state.
        return m_Animator.GetCurrentAnimatorStateInfo(0).IsName("panel_in");
    }
}
