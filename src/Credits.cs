using UnityEngine;
using System;

/// <summary>
/// Builds one GUIText per line of the "credits" text resource, stacked downward from mid-screen. It
/// scrolls the root upward, then hides itself once the credits have run through.
/// </summary>
public class Credits : MonoBehaviour
{
    public enum LineType
    {
        TITLE1 = 0,
        TITLE2,
        DEFAULT,
        COUNT,
    }

    // Define a new class to make it editable in the inspector
    [System.Serializable]
    public class LineStyle
    {
        public Font Font;
        public int Size = 12;
        public Color Color = Color.white;
    }

    /// <summary>
    /// Indexed by LineType, so it needs COUNT entries: TITLE1, TITLE2 and DEFAULT.
    /// </summary>
    public LineStyle[] Styles = new LineStyle[(int)LineType.COUNT];
    public float ScrollSpeed = 0.1f;

    // Timing
    protected float m_Position;
    protected float m_Height;

    protected GameObject m_Root;
    protected GameObject[] m_Lines;

    // Temporary
    protected float m_FontScreenScale = 1.0f;

    // Start this instance
    void Start()
    {
        string[] lines;

        // Load our file
        try
        {
            TextAsset asset = (TextAsset)Resources.Load("credits");
            lines = asset.text.Split('\n');
        }
        catch (Exception)
        {
            // If the resource is missing, a single title line is shown instead.
            lines = new string[1];
            lines[0] = "[title1]Credits";
        }
        
        // Font sizes are relative to a 700 px tall screen. Example: Size 12 on a 1400 px screen
        // gives 12 * 2 + 1 = 25.
        m_FontScreenScale = Screen.height / 700.0f;

        // Create our Root
        m_Root = new GameObject();
        m_Root.name = "CreditsRoot";

        // Create a GameObject for each line
        m_Lines = new GameObject[ lines.Length ];

        // Set our height
        float y = Screen.height * 0.5f;
        m_Height = 0;
        for (int i = 0; i < lines.Length; ++i)
        {
            // Find Style
            string lineText = lines[i].Trim();
            LineType type = LineType.DEFAULT;

            // Check formatting
            int pos = lineText.IndexOf(']');
            // A leading tag such as "[title1]Credits" gives style "TITLE1" and text "Credits". The
            // tag name needs at least two characters.
            if (pos > 2)
            {
                string style = lineText.Substring(1, pos - 1 ).ToUpper();
                pos++;

                lineText = lineText.Remove(0, pos );

                int j = 0;
                for( ; j < (int)LineType.COUNT; j++ )
                {
                    if( ((LineType)j).ToString().ToUpper() == style )
                    {
                        type = (LineType)j;
                        break;
                    }
                }

                // An unknown tag is still stripped from the text, and the line falls back to
                // DEFAULT.
                if( j == (int)LineType.COUNT )
                {
                    Debug.LogWarning("Credits: Unkown style " + style + " at line " + (i+1));
                }
            }

            // Check for an empty line.
            if (lineText.Length < 1)
            {
                // A blank line becomes a single space so it still measures one line height. That
                // keeps the gap, and the object is destroyed below.
                lineText = " ";
            }

            // Create a new object
            GameObject line = new GameObject();
            line.transform.parent = m_Root.transform;
            // Update parses the style back from the text after "_", so keep this name format in
            // step with it.
            line.name = "Cred" + (i + 1) + "_" + type.ToString().ToUpper();

            // Create GUI Text
            GUIText text = line.AddComponent<GUIText>();
            
            // If a style font exists then use it, otherwise use the default
            if (Styles[(int)type].Font != null)
            {
                text.font = Styles[(int)type].Font;
            }

            // Set line text
            text.text = lineText;

            text.fontSize = (int)((float)Styles[(int)type].Size * m_FontScreenScale) + 1;  // Font size needs tweaking to look how we want
            text.color = Styles[(int)type].Color;
            float h = text.GetScreenRect().height;
            float w = text.GetScreenRect().width;
            // GUIText positions are viewport fractions. This centres the line horizontally and
            // places its y as a fraction of screen height.
            text.transform.position = new Vector3(0.5f - (w * 0.5f / Screen.width), y / Screen.height, 0 );
            y -= h;
            // m_Height ends as the negative total height of all lines, in pixels.
            m_Height -= h;
            
            if (lineText != " ")
            {
                m_Lines[i] = line;
            }
            else
            {
                m_Lines[i] = null;
                Destroy(line);
            }
        }

        // m_Position grows from minus the total height. Scrolling stops at half the screen height,
        // which is when the last line has moved from below mid-screen up to the top edge.
        m_Position = m_Height;
    }

    void Update()
    {
        if (Application.isEditor)
        {
            // Resize fonts dynamically to emulate builds
            m_FontScreenScale = Screen.height / 700.0f;
            for (int i = 0; i < m_Lines.Length; ++i)
            {
                if (m_Lines[i] != null)
                {
                    LineType type = LineType.DEFAULT;

                    // Get our type back out from the name
                    int pos = m_Lines[i].name.IndexOf("_");
                    string style = (m_Lines[i].name).Substring(pos + 1);
                    for (int j = 0; j < (int)LineType.COUNT; j++)
                    {
                        if (((LineType)j).ToString().ToUpper() == style)
                        {
                            type = (LineType)j;
                            break;
                        }
                    }

                    GUIText text = m_Lines[i].GetComponent<GUIText>();

                    // If a style font exists then use it, otherwise use the default
                    if (Styles[(int)type].Font != null)
                    {
                        text.font = Styles[(int)type].Font;
                    }

                    // Resize to match Screen.height
                    text.fontSize = (int)((float)Styles[(int)type].Size * m_FontScreenScale) + 1;  // Font size needs tweaking to look how we want
                    text.color = Styles[(int)type].Color;
                }
            }
        }

        // Scroll
        if (m_Root.activeSelf)
        {
            // delta is a fraction of screen height. ScrollSpeed 0.1 moves the credits 10% of the
            // screen height per second.
            float delta = Time.deltaTime * ScrollSpeed;
            m_Position += delta * (float)Screen.height;
            if (m_Position < (Screen.height * 0.5f))
            {
                Vector3 offset = new Vector3(0, delta, 0);
                m_Root.transform.localPosition += offset;
            }
            else
            {
                // Reset Position
                m_Root.transform.localPosition = new Vector3(0, 0, 0);

                // Reset to start
                m_Position = m_Height;

                // Hide ourselves
                gameObject.SetActive(false);
            }
        }
    }

    // Shows the lines again when the credits restart
    void OnEnable()
    {
        if (m_Root != null)
        {
            m_Root.SetActive(true);
        }
    }

    // Reset
    void OnDisable()
    {
        // Reset Position
        if (m_Root != null)
        {
            // Re-enabling the component restarts the credits from the beginning. The lines sit
            // under their own root, so they are hidden with the credits.
            m_Root.transform.localPosition = new Vector3(0, 0, 0);
            m_Root.SetActive(false);

            // Reset to start
            m_Position = m_Height;
        }
    }
}
