using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Loads every scene in Scenes additively on the first Update, shows a percentage overlay while
/// loading, then invokes Callback and deactivates its own GameObject.
/// </summary>
public class AsyncLoader : MonoBehaviour 
{
    // Scenes to load
    public string[] Scenes;

    // Don't load the scene if this object can already be found, as an index matching the scenes array
    public string[] DontLoadIfObject;

    public string LoadingTextUID = "loading";

    // Callback to invoke once all scenes are loaded
    // Format needs to be "ReceiverObject::Script::Method"
    public string Callback;

    // Loading data
    private enum ELoadState
    {
        INVALID,
        LOADING,
        DONE
    }

    // Members
    private int m_SceneIndex;
    private float m_Percent;
    private ELoadState m_LoadingState;

    // Our new skin
    GUISkin m_Skin = null;

    // Setup the skin
    void Start() 
    {
        m_Skin = (GUISkin)Instantiate(Resources.Load("UISkinGame"));
        GUITools.PrepareSkin(ref m_Skin);
        m_Skin.label.normal.textColor = new Color(1.0f, 1.0f, 1.0f);
        m_Skin.label.alignment = TextAnchor.MiddleCenter;

        if( Scenes == null || Scenes.Length == 0 )
        {
            Debug.LogError("Please specify a few scenes to load");
        }

        if( Scenes != null && DontLoadIfObject != null && DontLoadIfObject.Length > 0 &&
            DontLoadIfObject.Length != Scenes.Length )
        {
            Debug.LogError("When using DontLoadIfObject, please specify an array as large as the Scenes one");
        }
    }
    
	// Update is called once per frame
	void Update () 
    {
        // INVALID is the enum default, so loading starts on the first frame. The state moves to
        // LOADING before loading starts, so later frames never start it again.
        if( m_LoadingState == ELoadState.INVALID )
        {
            m_LoadingState = ELoadState.LOADING;

            // Start loading, but only in pro
            if (Application.HasProLicense())
            {
                StartCoroutine(Load());
            }
            else
            {
                // LoadSync sets DONE within this same frame, so OnGUI never sees LOADING and the
                // overlay is not drawn on this path.
                LoadSync();
            }
        }

        if( m_LoadingState == ELoadState.DONE )
        {
            // Disable ourselves, all other scenes should be active
            gameObject.SetActive(false);
        }
	}

    void OnGUI()
    {
        if( m_LoadingState == ELoadState.LOADING )
        {
            GUI.skin = m_Skin;
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty, m_Skin.FindStyle("Grey75") );
            GUI.Label(new Rect(0, 0, Screen.width, Screen.height), LocalisedText.Instance.Get(LoadingTextUID) + ((int)(m_Percent * 100)).ToString() + "%");
        }
    }

    // Test if we need to load the specific scene
    // It all depends if a given object can be found in the scene
    private bool NeedLoad( int _Id )
    {
        // If DontLoadIfObject is missing or shorter than Scenes, the scene at that index is always
        // loaded.
        if( DontLoadIfObject != null && DontLoadIfObject.Length > _Id )
        {
            String s = DontLoadIfObject[_Id];
            if( !string.IsNullOrEmpty(s) && (GameObject.Find(s) != null) )
            {
                Debug.Log("No need to reload scene " + Scenes[_Id]);
                return false;
            }
        }

        return true;
    }

    // Do our async loading
    private IEnumerator Load()
    {
        while (Scenes != null && Scenes.Length > 0 && m_SceneIndex < Scenes.Length) 
        {
            if( NeedLoad(m_SceneIndex) == true )
            {
                AsyncOperation op = Application.LoadLevelAdditiveAsync(Scenes[m_SceneIndex]);
                while( op.isDone == false)
                {
                    // Example: with 3 scenes, scene index 1 at progress 0.5 gives (0.5 + 1) / 3 =
                    // 0.5, shown as 50%.
                    m_Percent = (op.progress + m_SceneIndex) / Scenes.Length;
                    yield return op;
                }
            }

            m_SceneIndex++;

            m_Percent = (float)m_SceneIndex / Scenes.Length;
        }

        // DONE is set before the callback runs; the next Update then deactivates this object.
        m_LoadingState = ELoadState.DONE;

        // Do the callback
        ProcessCallback();
    }

    private void LoadSync()
    {
        if (Scenes != null && Scenes.Length > 0)
        {
            for (int i = 0; i < Scenes.Length; i++)
            {
                if (NeedLoad(i) == true)
                {
                    Application.LoadLevelAdditive(Scenes[i]);
                }
            }
        }

        m_LoadingState = ELoadState.DONE;

        // Do the callback
        ProcessCallback();
    }

    // Process our callback
    private void ProcessCallback()
    {
        if( Callback != null && Callback.Length > 0 )
        {
            // RemoveEmptyEntries drops empty pieces, so doubled separators still give three parts.
            // Any parts after the third are ignored.
            string[] s = Callback.Split(new [] { "::" }, StringSplitOptions.RemoveEmptyEntries );

            if( s.Length < 3 )
            {
                Debug.LogError("Please specify full path to method: GameObject::Script::Method" );
                return;
            }

            GameObject go = GameObject.Find(s[0]);
            if( go == null )
            {
                Debug.LogError("Could not find GameObject " + s[0] );
                return;
            }

            MonoBehaviour mono = (MonoBehaviour)go.GetComponent(s[1]);
            if( mono == null )
            {
                Debug.LogError("Could not find Script " + s[1] + " on GameObject " + s[0]);
                return;
            }

            // The method is called by name, so it must exist on that script.
            mono.Invoke(s[2], 0);
        }
    }
}
