/*
 * Bridges to an Android Java plugin that opens an app-rating page. Start gets the current activity
 * through UnityPlayer, fetches the plugin's static Instance and initializes it with that activity;
 * m_Ready makes repeat calls return at once. OpenRater calls Start itself, so it also works before
 * Unity has called Start, and then runs the plugin's OpenRater on the Android UI thread.
 */
using System;
using UnityEngine;

public class OSTools : Singleton<OSTools>
{
    private bool m_Ready;
    private AndroidJavaObject CurrentContext;
    private AndroidJavaObject OSToolsInstance;

    void Start()
    {
        if(m_Ready == true)
        {
            return;
        }

        if(OSToolsInstance == null)
        {
            using (AndroidJavaClass Player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                CurrentContext = Player.GetStatic<AndroidJavaObject>("currentActivity");
            }

            using (AndroidJavaClass OSToolsClass = new AndroidJavaClass("com.zenlara.unityostools.OSTools"))
            {
                if (OSToolsClass != null)
                {
                    OSToolsInstance = OSToolsClass.CallStatic<AndroidJavaObject>("Instance");
                    OSToolsInstance.Call("Initialize", CurrentContext);            
                }
            }
        }

        m_Ready = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (m_Ready == false)
        {
            return;
        }

        m_Ready = false;
    }

    public void OpenRater(string _AppId)
    {
        Start();

        // An ID without a |googleplay or |amazon marker is only logged; the call still goes to the
        // plugin.
        if(_AppId.Contains("|googleplay") == false  && _AppId.Contains("|amazon") == false)
        {
            Debug.LogError("OpenRater: Please specify |googleplay or |amazon");
        }

        CurrentContext.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            OSToolsInstance.Call("OpenRater", _AppId);
        }));
    }
}
