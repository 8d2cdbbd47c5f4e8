/*
 * Singleton that loads the UISkinDebug GUI skin at start and prepares a clone of it with GUITools;
 * Update and Initialize do nothing.
 */
using UnityEngine;
using TouchScript.Gestures;

public class GameDebug : Singleton<GameDebug>
{
    protected bool m_Display = false;
    protected GUISkin m_Skin = null;
    protected bool m_Confirm = false;
    public string Log = string.Empty;

    void Start()
    {
        m_Skin = (GUISkin)Instantiate(Resources.Load("UISkinDebug"));
        GUITools.PrepareSkin(ref m_Skin);
    }

    void Update()
    {
    }

    public void Initialize()
    {
    }

}
