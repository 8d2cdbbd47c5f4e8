using UnityEngine;
using TouchScript;

/// <summary>
/// Turns a single-finger touch into a slide measured in screen fractions, then reports it as a
/// whole, by direction, and frame by frame.
/// </summary>
public class SlideEvent : MonoBehaviour {

	/// <summary>
	/// Delegate for a slide done event.
	/// </summary>
	public delegate void SlideEventHandler(object _Sender, Vector2 _Slide);
	public event SlideEventHandler SlideDone;
	public event SlideEventHandler SlideFrame; // Notification each frame

	// Specialized events
	public event System.EventHandler Left;
	public event System.EventHandler Right;
	public event System.EventHandler Up;
	public event System.EventHandler Down;

	/// <summary>
	/// Minimal distance to fire slide done events
	/// </summary>
	public float MinDist = 0.2f;

	/// <summary>
	/// Start position of the slide
	/// </summary>
	protected Vector2 m_TouchStart = new Vector2(-1,-1);

	/// <summary>
	/// Is the slide happening now
	/// </summary>
	protected bool m_Touching = false;

	/// <summary>
	/// squared move value that should be exceeded for registering as movement.
	/// </summary>
	protected float m_MinMoveSq = 0.0001f;

	/// <summary>
	/// Slides are measured in screen fractions, so MinDist is kept within 0 to 1 every frame.
	/// </summary>
	void Update () {

		// Check bounds
		if( MinDist < 0 )
		{
			MinDist = 0;
		}
		if( MinDist > 1.0f )
		{
			MinDist = 1.0f;
		}
	}

	/// <summary>
	/// Enable touch behaviors
	/// </summary>
	void OnEnable()
	{
		if( TouchManager.Instance != null )
		{
			TouchManager.Instance.TouchesBegan += new System.EventHandler<TouchScript.TouchEventArgs>(OnTouchBegin);
			TouchManager.Instance.TouchesMoved += new System.EventHandler<TouchScript.TouchEventArgs>(OnTouchMove);
			TouchManager.Instance.TouchesEnded += new System.EventHandler<TouchScript.TouchEventArgs>(OnTouchEnd);
		}
	}
	
	/// <summary>
	/// Disable touch behaviors
	/// </summary>
	void OnDisable()
	{
		if( TouchManager.Instance != null )
		{
			TouchManager.Instance.TouchesBegan -= OnTouchBegin;
			TouchManager.Instance.TouchesEnded -= OnTouchEnd;
			TouchManager.Instance.TouchesMoved -= OnTouchMove;
		}
	}
	
	/// <summary>
	/// When a touch is detected on the screen
	/// </summary>
	private void OnTouchBegin(object _Send, TouchEventArgs _Args)
	{
		// A touch that begins with more than one finger cancels the slide in progress.
		if( _Args.Touches.Count == 1 ) // Only one touch at a time, ignore multi touch
		{
			// Mark slide start and reverse y axis to make it left bottom in rect
			m_TouchStart = _Args.Touches[0].Position;
			m_TouchStart.y = Screen.height-m_TouchStart.y;
			m_Touching = true;
		}
		else // Invalidate slide
		{
			m_Touching = false;
		}
	}
	
	/// <summary>
	/// When a touch is released from the screen
	/// </summary>
	private void OnTouchEnd(object _Send, TouchEventArgs _Args)
	{
		if( m_Touching )
		{
			m_Touching = false;
				// The horizontal and vertical tests below are independent, so a diagonal slide can
				// fire both a Left/Right and an Up/Down event.
				Vector2 TouchEnd = _Args.Touches[0].Position;
				TouchEnd.y = Screen.height-TouchEnd.y;
				Vector2 Slide = TouchEnd-m_TouchStart;
				// Scale slide from [0,screenWidth]x[0,screenHeight] to [0,1]x[0,1]
				Slide.x /= Screen.width;
				Slide.y /= Screen.height;
				if( SlideDone != null && Slide.magnitude > MinDist )
				{
					if(SlideDone != null)
						SlideDone(this,Slide);
				}
				if( Right != null && Slide.x > MinDist )
				{
					Right(this, null);
				}
				else if( Left != null && Slide.x < -MinDist )
				{
					Left(this, null);
				}
				// After the y flip, a positive y is reported as Down.
				if( Down != null && Slide.y > MinDist )
				{
					Down(this, null);
				}
				else if( Up != null && Slide.y < -MinDist )
				{
					Up(this, null);
				}
		}
	}
	
	
	/// <summary>
	/// When a touch is move on the screen
	/// </summary>
	private void OnTouchMove(object _Send, TouchEventArgs _Args )
	{
		// Notify anyone interested of the moving slide
		if( SlideFrame != null && _Args.Touches.Count == 1 && m_Touching )
		{
			Vector2 TouchPos = _Args.Touches[0].Position;
			TouchPos.y = Screen.height-TouchPos.y;
			// The per-frame move is measured from the previous position, not from the slide start.
			Vector2 PrevTouchPos = _Args.Touches[0].PreviousPosition;
			PrevTouchPos.y = Screen.height-PrevTouchPos.y;
			Vector2 TouchMove = TouchPos-PrevTouchPos;
			// Scale move
			TouchMove.x /= Screen.width;
			TouchMove.y /= Screen.height;
			SlideFrame(this, TouchMove);
		}
	}
}
