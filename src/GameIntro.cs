/*
 * Starts Main, then sends players who already have an avatar straight to the rooms_loader scene.
 * New players get the tutorial and the character selection screen instead. Update waits until an
 * avatar is chosen, swaps the selection screen for the intro, and loads rooms_loader once UIIntro
 * reports it is done.
 */
using UnityEngine;

public class GameIntro : MonoBehaviour
{
    public GameObject m_UISelectChar;
    public GameObject m_UIIntro;

    private bool m_ShowIntro = false;

    void Start()
    {
        // Main must be started before its Player avatar is read below.
        Singleton<Main>.Instance.Start();

        EAvatar avatar = Singleton<Main>.Instance.Player.Avatar;

        if (m_UISelectChar == null || m_UIIntro == null)
        {
            Debug.LogError("Please specify the required objects GO_xxx");
        }

        if (avatar == EAvatar.NONE)
        {
            m_ShowIntro = true;

            Tutorial.Instance.StartTutorial();

            // Select a character
            m_UISelectChar.SetActive(true);
        }
        else
        {
            m_ShowIntro = false;

            Application.LoadLevel("rooms_loader");
        }
    }

    void Update()
    {
        if (m_ShowIntro && (Singleton<Main>.Instance.Player.Avatar != EAvatar.NONE))
        {
            // The activeSelf check makes the swap happen once, even though the avatar test stays
            // true on every later frame.
            if (!m_UIIntro.activeSelf)
            {
                // start intro
                m_UIIntro.SetActive(true);
                m_UISelectChar.SetActive(false);
            }
        }

        if (m_UIIntro.activeSelf)
        {
            if (m_UIIntro.GetComponent<UIIntro>().IsDone())
            {
                m_UIIntro.SetActive(false);
                Application.LoadLevel("rooms_loader");
            }
        }
    }
}
