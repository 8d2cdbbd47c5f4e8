/*
 * Shows a message box with Unity's immediate-mode GUI, but only while its state is WAITING. Start
 * fills in a skin, styles and upper-case localized button labels where none were assigned. Show
 * switches the state to WAITING, and OnGUI then draws a scaled box, the text and one or two
 * buttons every frame. A button press or Cancel sets the result to YES or NO and raises Handler
 * with it. Cancel also drops all subscribers.
 */
using UnityEngine;

public class UISimpleDialog : MonoBehaviour
{
	public enum EButtons
	{
		OK = 0,
		CANCEL,		
		OK_CANCEL,
		YES_NO
	};	
	
	public enum EResult
	{
		INVALID = 0,
		WAITING,
		YES,
		NO
	};
	
	public const string		m_Name = "UISimpleDialog";
	public int 				m_X;
	public int 				m_Y;
	/// <summary>
	/// Starts as INVALID, the enum's zero value, so nothing is drawn until Show is called.
	/// </summary>
	protected EResult 		m_State;
	public string 			Text = null;
	public int 				Depth;
	public GUISkin			m_Skin = null;
	public GUIStyle			m_ButtonStyle = null;
	public GUIStyle			m_BoxStyle = null;
	public Texture2D		m_BgButton;
	
	private Vector2			m_LayoutScale = new Vector2(0,0);
	public EButtons			ButtonType = EButtons.YES_NO;
	protected string 		m_LbYes = string.Empty;
	protected string 		m_LbOk = string.Empty;
	protected string 		m_LbNo = string.Empty;
	protected string 		m_LbCancel = string.Empty;
	
	// Event //
	public delegate void 	EventHandler(object _Sender, EResult _Result);
	public event 			EventHandler Handler;
	
	public EResult Result
	{
		get { return m_State; }
	}
	// Use this for initialization
	void Start ()
	{	
		// The button style, box style and background texture are replaced only in this branch. An
		// inspector-assigned skin keeps its styles and falls back to the skin defaults below.
		if (m_Skin == null)
		{			
			m_Skin = (GUISkin)Instantiate(Resources.Load("UISkinGame"));		
			
			GUITools.PrepareSkin(ref m_Skin);
			
			m_ButtonStyle = m_Skin.FindStyle("ButtonRoom");
			m_BoxStyle = m_Skin.box;
			
			m_Skin.label.normal.textColor = new Color(1,1,1);
			m_BgButton = Resources.Load("UICommon/bg_button") as Texture2D;
		}
		
		if(m_ButtonStyle == null) {
			m_ButtonStyle = m_Skin.button;
		}
		if(m_BoxStyle == null) {
			m_BoxStyle = m_Skin.box;
		}
				
		// Localization runs only when the OK label is empty, so labels filled in beforehand are
		// kept as they are.
		if(m_LbOk.Length < 1)
		{
			m_LbYes = Main.Instance.Text.Get("yes").ToUpper();
			m_LbOk = Main.Instance.Text.Get("ok").ToUpper();
			m_LbNo = Main.Instance.Text.Get("no").ToUpper();
			m_LbCancel = Main.Instance.Text.Get("cancel").ToUpper();
		}
	}
	
	void OnGUI()
	{
		if(m_State == EResult.WAITING)
		{
			GUI.skin = m_Skin;		
			GUI.depth = Depth;
			
			// The layout is authored for a 540x960 screen and scaled to the real one. On a
			// 1080x1920 screen both factors are 2, so the box at x 14 lands at 28.
			m_LayoutScale.x = Screen.width / 540.0f;
			m_LayoutScale.y = Screen.height / 960.0f;			
			
			// Start //
			GUI.BeginGroup(new Rect(m_X, m_Y, Screen.width, Screen.height));
			
			// Background Message //
			GUI.Box(new Rect(14.0f*m_LayoutScale.x, 276.0f*m_LayoutScale.y, 510.0f*m_LayoutScale.x, 370.0f*m_LayoutScale.y), string.Empty, m_BoxStyle);
			
			// Write Message //
			GUI.Label(new Rect(30.0f*m_LayoutScale.x, 296.0f*m_LayoutScale.y, 478.0f*m_LayoutScale.x, 252.0f*m_LayoutScale.y), Text);
			
			// Button Back Image //
			if(m_BgButton != null)
			{
				// OK and CANCEL get one centred background. Every other value, including an
				// unknown one, gets two.
				switch(ButtonType)
				{
					case EButtons.OK:
					case EButtons.CANCEL:
						GUI.DrawTexture( new Rect(201.0f*m_LayoutScale.x, 551.0f*m_LayoutScale.y, 130.0f*m_LayoutScale.x, 76.0f*m_LayoutScale.y), m_BgButton);						
						break;
						
					default:
						GUI.DrawTexture( new Rect(110.0f*m_LayoutScale.x, 551.0f*m_LayoutScale.y, 130.0f*m_LayoutScale.x, 76.0f*m_LayoutScale.y), m_BgButton);
						GUI.DrawTexture( new Rect(295.0f*m_LayoutScale.x, 551.0f*m_LayoutScale.y, 130.0f*m_LayoutScale.x, 76.0f*m_LayoutScale.y), m_BgButton);
						break;
				}
				
			}
			
			string lbLeft = string.Empty;
		    string lbCenter = string.Empty;
			string lbRight = string.Empty;
			// An unknown type leaves all labels empty, so no button is drawn and the dialog stays
			// WAITING until Cancel is called.
			switch(ButtonType)
			{
				case EButtons.YES_NO:
					lbLeft = m_LbYes;
					lbRight = m_LbNo;
					break;
				case EButtons.OK_CANCEL:
					lbLeft = m_LbOk;
					lbRight = m_LbCancel;
					break;
				case EButtons.OK:
					lbCenter = m_LbOk;
					break;
				case EButtons.CANCEL:
					lbCenter = m_LbCancel;
					break;
				default:
                    Debug.LogError("Unknown buttons type");
					break;
			}			
			
			// Left Button //
			if (  !string.IsNullOrEmpty(lbLeft) && 
                GUI.Button(new Rect(122.0f*m_LayoutScale.x, 559.0f*m_LayoutScale.y, 105.0f*m_LayoutScale.x, 58.0f*m_LayoutScale.y), lbLeft,  m_ButtonStyle) == true)
			{
				// The left button (YES or OK) reports YES. Because the state leaves WAITING,
				// nothing is drawn from the next OnGUI call on.
				m_State = EResult.YES;
				if(Handler != null)
				{
					Handler(this, m_State);
				}
			}
			
			// Center Button //
			if(  !string.IsNullOrEmpty(lbCenter) && 
				GUI.Button(new Rect(214.0f*m_LayoutScale.x, 559.0f*m_LayoutScale.y, 105.0f*m_LayoutScale.x, 58.0f*m_LayoutScale.y), lbCenter,  m_ButtonStyle) == true)
			{
				// The lone button reports YES whether it reads OK or CANCEL, which matches what
				// Cancel returns for these types.
				m_State = EResult.YES;
				if(Handler != null)
				{
					Handler(this, m_State);
				}
			}
			
			// Right Button //
			if(  !string.IsNullOrEmpty(lbRight) && 
				GUI.Button(new Rect(308.0f*m_LayoutScale.x, 559.0f*m_LayoutScale.y, 105.0f*m_LayoutScale.x, 58.0f*m_LayoutScale.y), lbRight,  m_ButtonStyle) == true)
			{
				m_State = EResult.NO;
				if(Handler != null)
				{
					Handler(this, m_State);
				}
			}
				
			// End //
			GUI.EndGroup();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
	
	public void Show()
	{
		// Only the state changes here. Text and Handler stay as they are, so the same dialog can
		// be shown again after a result.
		if(m_State != EResult.WAITING)
		{
			m_State = EResult.WAITING;			
		}
	}
	
	public void Cancel()
	{
		if(m_State == EResult.WAITING)
		{
			// Dismissing a single-button dialog counts as pressing its button (YES). Dismissing a
			// two-button dialog counts as the negative choice (NO).
			if(ButtonType == EButtons.OK || ButtonType == EButtons.CANCEL)
			{				
				m_State = EResult.YES;
			}
			else
			{
				m_State = EResult.NO;
			}
			
			if(Handler != null)
			{
				Handler(this, m_State);
			}
		}
		
		// Subscribers are cleared even when the dialog was not waiting, so callers must subscribe
		// again before the next Show.
		Handler = null;
	}
	
	public bool IsShown()
	{
		if(m_State == EResult.WAITING)
		{
			return true;
		}
		
		return false;
	}
}
