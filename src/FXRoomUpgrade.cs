/*
 * Shows a room's level through child objects and plays a short upgrade effect. StartUpgrade stores
 * the intensity of every light in the scene. Update raises the intensities for half of the 0.75
 * seconds, then switches the room to the new level, calls Handler and lowers them. StopUpgrade
 * ends the effect by restoring the stored intensities, and applies the level and calls Handler
 * itself when it runs before the midpoint.
 */
using UnityEngine;
using GamesTools;

public class FXRoomUpgrade : MonoBehaviour
{
    public delegate void UpgradeHandler(object _Sender);
    public UpgradeHandler Handler;

    private const float Duration = 0.75f;
    public GameObject[] LevelsAdditive = new GameObject[6];   // 0 is for base level which is 1, 5 defines level 5 or higher
    public GameObject[] LevelsExclusive = new GameObject[6];   // 0 is for base level which is 1, 5 defines level 5 or higher
    private int m_NextLevel = -1;

    private Light[] m_Lights;
    private float[] m_DefaultIntensity;

    private float m_Timer;
    private float m_IntensitySpeed;
    private bool m_Running = false;

    public void SetLevel(int _Level)
    {
        // Additive objects build up and exclusive ones replace each other: level 2 shows additive
        // 0 to 2 and only exclusive 2. Level −1 hides all, and levels above 5 show every additive
        // object and no exclusive one.
        for (int i = 0; i < 6; ++i)
        {
            if (LevelsAdditive[i] != null)
            {
                LevelsAdditive[i].SetActive(i <= _Level);
            }
            if (LevelsExclusive[i] != null)
            {
                LevelsExclusive[i].SetActive(i == _Level);
            }
        }
    }

    public void StartUpgrade(int _NextLevel)
    {
        // A second start while running is logged, and Debug.Break pauses the player in the editor.
        if (m_Running)
        {
            Debug.LogError("FX Upgrade Room already running! Please call StopUpgrade first to be sure callbacks are done.");
            Debug.Break();
        }
        
        m_Lights = FindObjectsOfType<Light>();
        if (m_Lights != null && m_Lights.Length > 0)
        {
            m_DefaultIntensity = new float[m_Lights.Length];
            for (int i = 0; i < m_Lights.Length; ++i)
            {
                m_DefaultIntensity[i] = m_Lights[i].intensity;
            }
        }
        else
        {
            m_Lights = null;
            m_DefaultIntensity = null;
        }
        m_NextLevel = _NextLevel;

        m_Timer = 0.0f;
        // At 16 per second the lights gain about 6 by the midpoint (16 × 0.375) and lose it again
        // by the end.
        m_IntensitySpeed = 16.0f;
        m_Running = true;
    }

    public void StopUpgrade()
    {
        if (m_Running)
        {
            if (m_NextLevel > 0)
            {
                SetLevel(m_NextLevel);
                if (Handler != null)
                {
                    Handler(this);
                }
            }
            
            if (m_Lights != null)
            {
                for (int i = 0; i < m_Lights.Length; ++i)
                {
                    m_Lights[i].intensity = m_DefaultIntensity[i];
                }
            }

            m_Running = false;
            m_Timer = 0;
        }
    }

    void Start()
    {
        // Outside the editor, or in the dungeon scene, every level object starts hidden.
        if (!Application.isEditor || Main.CurrentScene == Main.EScene.DUNGEON)
        {
            SetLevel(-1);
        }
    }

    void Update()
    {
        if (m_Running)
        {
            m_Timer += Time.deltaTime;
            if (m_Timer > Duration)
            {
                StopUpgrade();
                return;
            }
            else if (m_Timer > Duration * 0.5f)
            {
                if (m_NextLevel > 0)
                {
                    // The switch happens once because m_NextLevel is then set to −1; with a level
                    // of 0 or less there is no switch and the lights keep rising until the stop.
                    m_IntensitySpeed = -m_IntensitySpeed;

                    SetLevel(m_NextLevel);
                    m_NextLevel = -1;
                    if (Handler != null)
                    {
                        Handler(this);
                    }
                }
            }
            if (m_Lights != null)
            {
                for (int i = 0; i < m_Lights.Length; ++i)
                {
                    m_Lights[i].intensity += Time.deltaTime * m_IntensitySpeed;
                }
            }
        }
    }
}
