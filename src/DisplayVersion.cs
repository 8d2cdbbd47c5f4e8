/*
 * Draws a white label with the application version across the top 32 pixels of the screen on every
 * GUI pass.
 */
using UnityEngine;
using GamesTools;

public class DisplayVersion : Singleton<DisplayVersion>
{
    protected GUISkin m_Skin;

    void Start()
    {
        // The skin is an instantiated copy, so the colour change stays local to it.
        m_Skin = (GUISkin)Instantiate(Resources.Load("UISkinGame"));
        GUITools.PrepareSkin(ref m_Skin);
        m_Skin.label.normal.textColor = new Color(1.0f, 1.0f, 1.0f);
    }

    void Update()
    {
    }

    void OnGUI()
    {
        GUI.skin = m_Skin;

        string txt = "WORK IN PROGRESS - v" + Application.version + " © Zenlara 2014-2015";
        GUI.Label(new Rect(0, 0, Screen.width, 32), txt);
    }

    public void Initialize()
    {
    }    
}
