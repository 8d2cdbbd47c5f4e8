/*
 * Turns single-finger touches on the battle board into tile chains. A touch on an object whose
 * name contains "Case", whose Tile accepts Click, starts a chain. Dragging onto further tiles
 * extends it, and dragging back onto the previous tile drops the last one. Lifting the finger
 * resolves a chain of two or more tiles or cancels it. m_CurrentTileObject marks an active chain
 * and m_Positions holds the world points of the drawn line; TouchTrail follows the finger and
 * LinesTrail joins the chained tiles.
 */
using UnityEngine;
using System.Collections;

using System;
using TouchScript;
using TouchScript.Gestures;
using TouchScript.Hit;
using TouchScript;

using GamesTools;

public class BoardInput : MonoBehaviour
{
    public Trail2D LinesTrail;
    public Trail2D TouchTrail;
    public TutorialShowTrail TutorialTrail; // only used for tutorial battles

    protected Camera m_Camera;

    protected GameObject m_CurrentTileObject;
    protected Tile m_CurrentTile;
    /// <summary>
    /// World positions, stored as boxed Vector3, of the chained tiles, each raised above its tile;
    /// OnGUI draws the attack label only while this holds any.
    /// </summary>
    protected ArrayList m_Positions;
    /// <summary>
    /// Set while the finger is over a tile that refused to join; it tints TouchTrail with
    /// m_WrongWayColor.
    /// </summary>
    protected bool m_WrongWay = false;
    /// <summary>
    /// Last touch in screen coordinates, with the origin at the bottom left.
    /// </summary>
    protected Vector2 m_TouchPosition = new Vector2();
    protected GUISkin        m_Skin;
    protected Color m_DefaultColor;
    protected Color m_WrongWayColor;

    void Start()
    {
        m_Positions = new ArrayList();
        m_Skin = (GUISkin)Instantiate(Resources.Load("UISkinGame"));
        GUITools.PrepareSkin(ref m_Skin);
        m_Skin.label.normal.textColor = new Color(1.0f, 0.3f, 0.3f);
        m_WrongWayColor = new Color(0.5f, 0.2f, 0.6f);
        // The trail's starting colour is kept so it can be restored after a wrong-way tint.
        m_DefaultColor = TouchTrail.ItemColor;
        
        if (LinesTrail == null)
        {
            Debug.LogError("Please specify LinesTrail");
        }

        if (TouchTrail == null)
        {
            Debug.LogError("Please specify TouchTrail");
        }

        if (TutorialTrail == null)
        {
            Debug.LogError("Please specify TutorialTrail");
        }
    }

    void Update()
    {
        // The main camera is looked up every frame; the touch handlers use it to cast rays and
        // convert positions.
        m_Camera = Camera.main;
    }

    void OnGUI()
    {
        if (m_Positions.Count > 0 && Battle.CurrentAttackValue > 0)
        {
            GUI.skin = m_Skin;
            GUI.depth = 0;
            // The label is 6% of the screen wide and 4% high, centred on the touch and lifted by
            // 8% of the height, with y flipped for GUI space. On a 1000×600 screen, a touch at
            // (500, 300) gives a box at x 470, y 600 − 300 − 12 − 48 = 240.
            float w = Screen.width * 0.06f;
            float h = Screen.height * 0.04f;

            const float hdx = 0.0f;
            float hdy = -Screen.height * 0.08f;

            GUI.Box(new Rect(m_TouchPosition.x - w * 0.5f + hdx, Screen.height - m_TouchPosition.y - h * 0.5f + hdy, w, h), string.Empty);
            GUI.Label(new Rect(m_TouchPosition.x - w * 0.5f + hdx, Screen.height - m_TouchPosition.y - h * 0.5f + hdy, w, h), Battle.CurrentAttackValue.ToString());
        }
    }

    void OnEnable()
    {
        // Handlers are attached only when a TouchManager exists; OnDisable detaches the same
        // three.
        if (TouchManager.Instance != null)
        {
            TouchManager.Instance.TouchesBegan += OnTouchBegin;
            TouchManager.Instance.TouchesMoved += OnTouchMove;
            TouchManager.Instance.TouchesEnded += OnTouchEnd;
        }
    }

    void OnDisable()
    {
        if (TouchManager.Instance != null)
        {
            TouchManager.Instance.TouchesBegan -= OnTouchBegin;
            TouchManager.Instance.TouchesEnded -= OnTouchEnd;
            TouchManager.Instance.TouchesMoved -= OnTouchMove;
        }
    }

    void OnTouchBegin(object sender, TouchEventArgs e)
    {
        // Tutorial.AllowOther gates every handler, so touches are ignored while it returns false.
        if (!Tutorial.AllowOther())
        {
            return;
        }

        if (Battle.UIBattle == null || !Battle.UIBattle.Ready || Battle.UIBattle.HelpUI.IsOpened())
        {
            return;
        }
        // Only single-finger touches start a chain, and the state is reset first so a refused
        // start leaves no chain.
        if (e.Touches.Count == 1)
        {
            m_CurrentTileObject = null;
            m_WrongWay = false;
            if (Battle.State == Battle.EState.READY)
            {
                Vector2 pos = e.Touches[0].Position;
                m_TouchPosition = pos;

                var r = m_Camera.ScreenPointToRay(pos);
                RaycastHit hit;
                if (Physics.Raycast(r, out hit))
                {
                    if (hit.transform.name.Contains("Case"))
                    {
                        // The tile is fetched through a scene lookup by the hit object's name.
                        m_CurrentTileObject = GameObject.Find(hit.transform.name);
                        if (m_CurrentTileObject != null)
                        {
                            m_CurrentTile = m_CurrentTileObject.GetComponent<Tile>();
                            if (Tutorial.IsFightTutorial())
                            {
                                // In a fight tutorial, only tiles that the tutorial trail allows
                                // may start a chain.
                                if (!TutorialTrail.AllowTile(m_CurrentTile))
                                {
                                    m_CurrentTile = null;
                                    m_CurrentTileObject = null;
                                }
                            }
                            if (m_CurrentTile != null)
                            {
                                if (m_CurrentTile.Click())
                                {
                                    Vector3 chainPos = m_CurrentTileObject.transform.position;
                                    // Chain points sit 1.1 tile heights above the tile's position.
                                    chainPos.y += TilesFactory.TileSize.y * 1.1f;
                                    m_Positions.Add(chainPos);
                                    TouchTrail.On();
                                    Vector3 chainScreenPos = m_Camera.WorldToScreenPoint(chainPos);

                                    // Screen y is flipped into GUI space. TouchTrail gets −1,
                                    // while LinesTrail gets the point's 1-based index, here 1.
                                    TouchTrail.Move(new Vector2(chainScreenPos.x, Screen.height - chainScreenPos.y), -1);
                                    LinesTrail.On();
                                    LinesTrail.Move(new Vector2(chainScreenPos.x, Screen.height - chainScreenPos.y), 1);
                                }
                                else
                                {
                                    // A refused tile starts no chain, so later moves build none.
                                    m_CurrentTileObject = null;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    void OnTouchEnd(object sender, TouchEventArgs e)
    {
        if (!Tutorial.AllowOther())
        {
            return;
        }

        // Both trails go off and the points are cleared on every release, chain or not.
        TouchTrail.Off(false);
        LinesTrail.Off(false);

        m_Positions.Clear();
        if (m_CurrentTileObject != null)
        {
            // In a fight tutorial, a chain whose length differs from the shown one is cancelled
            // before the check below.
            if (Tutorial.IsFightTutorial() && Battle.ClickedTiles.Count != TutorialTrail.ShownChain.Count)
            {
                Battle.CancelChain();
            }

            // One clicked tile is cancelled; two or more are resolved as a chain.
            if (Battle.ClickedTiles.Count > 1)
            {
                Battle.ResolveChain(true);
            }
            else
            {
                Battle.CancelChain();
            }
        }

        // Clearing this marks that no chain is active until the next touch begins.
        m_CurrentTileObject = null;
    }

    void OnTouchMove(object sender, TouchEventArgs e)
    {
        if (!Tutorial.AllowOther())
        {
            return;
        }

        // Multi-finger moves are ignored and leave the chain as it is.
        if (e.Touches.Count > 1)
        {
            return;
        }

        if (m_CurrentTileObject != null)
        {
            if (Battle.State == Battle.EState.READY)
            {
                Vector2 pos = e.Touches[0].Position;
                m_TouchPosition = pos;

                var r = m_Camera.ScreenPointToRay(pos);
                RaycastHit hit;
                if (Physics.Raycast(r, out hit))
                {
                    // Being back over the tile that ends the chain clears the wrong-way state and
                    // changes nothing else.
                    if (hit.transform.name == m_CurrentTileObject.transform.name)
                    {
                        m_WrongWay = false;
                    }
                    else if (hit.transform.name.Contains("Case"))
                    {
                        GameObject newObj = GameObject.Find(hit.transform.name);
                        if (newObj != null)
                        {
                            Tile newTile = newObj.GetComponent<Tile>();
                            if (newTile != null)
                            {
                                if (!newTile.Clicked)
                                {
                                    // When Click accepts the tile, it becomes the chain end, and
                                    // LinesTrail gets the new point under its 1-based index, for
                                    // example 3 for the third tile.
                                    if (newTile.Click())
                                    {
                                        Vector3 chainPos = newObj.transform.position;
                                        chainPos.y += TilesFactory.TileSize.y * 1.1f;
                                        m_Positions.Add(chainPos);
                                        Vector3 chainScreenPos = m_Camera.WorldToScreenPoint(chainPos);
                                        LinesTrail.Move(new Vector2(chainScreenPos.x, Screen.height - chainScreenPos.y), m_Positions.Count);

                                        m_CurrentTileObject = newObj;
                                        m_WrongWay = false;
                                    }
                                    else
                                    {
                                        // A refused tile leaves the chain unchanged and only tints
                                        // the touch trail.
                                        m_WrongWay = true;
                                    }
                                }
                                else
                                {
                                    if (newTile.Clicked)
                                    {
                                        if (Battle.ClickedTiles.Count >= 2)
                                        {
                                            // if back to previous position, just clear last spell
                                            int prevpos = Battle.ClickedTiles[Battle.ClickedTiles.Count - 2];
                                            // Only the second-to-last clicked tile counts as a
                                            // step back. With clicked ids [4, 5, 6] and the finger
                                            // over 5, tile 6 is unclicked and 5 becomes the chain
                                            // end; other tiles already in the chain are ignored.
                                            if (newTile.TileId == prevpos)
                                            {
                                                Tile curr = Battle.TileGrid[Battle.ClickedTiles[Battle.ClickedTiles.Count - 1]];
                                                if (curr != null)
                                                {
                                                    curr.Unclick();
                                                }
                                                // The first point is never removed, so the line
                                                // keeps its start. Unmove gets the screen position
                                                // of the new last point and the index the removed
                                                // point had.
                                                if (m_Positions.Count > 1)
                                                {
                                                    m_Positions.RemoveAt(m_Positions.Count - 1);
                                                    Vector3 lastPos = (Vector3)m_Positions[m_Positions.Count-1];
                                                    Vector3 lastScreenPos = m_Camera.WorldToScreenPoint(lastPos);
                                                    Vector2 lastGuiPos = new Vector2(lastScreenPos.x, Screen.height - lastScreenPos.y);
                                                    LinesTrail.Unmove(lastGuiPos, m_Positions.Count + 1);
                                                }
                                                m_CurrentTileObject = newObj;
                                                m_WrongWay = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // m_WrongWay stays set, moves over empty space included, until the finger returns
                // to the chain end or adds a tile.
                if (m_WrongWay)
                {
                    TouchTrail.ItemColor = m_WrongWayColor;
                }
                else
                {
                    TouchTrail.ItemColor = m_DefaultColor;
                }

                // TouchTrail follows the finger itself, not the tile points.
                TouchTrail.Move(new Vector2(m_TouchPosition.x, Screen.height - m_TouchPosition.y), -1);


            }
        }
    }
}
