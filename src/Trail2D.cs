/*
 * Draws a pointer trail by spawning a chain of small items along the screen positions passed to
 * Move, each either a sprite clone parented to the main camera or a GUITexture placed in viewport
 * coordinates. On puts the trail in a waiting state, the first Move spawns one item and switches
 * to running, and later Moves fill the gap since the last spawn with evenly spaced items. Update
 * scales, ages, fades and destroys items each frame. Off either clears everything at once or lets
 * the remaining items expire, after which the trail stops itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class Trail2D : MonoBehaviour
{
	public Texture ItemTexture;
	public GameObject ItemSprite;
	public Color ItemColor = new Color(1,1,1,1);
	/// <summary>
	/// For sprites this is multiplied by the orthographic size, or by 0.25 under a perspective
	/// camera; for GUITextures it is a fraction of the screen size.
	/// </summary>
	public Vector2 ItemSize = new Vector2(0.05f,0.05f);
	/// <summary>
	/// When zero, items do not age while running; their timers only advance once the trail is
	/// finishing.
	/// </summary>
	public float ItemDuration;
	public float ItemFade;
	public bool RandomRotation;
	
	/// <summary>
	/// Spacing between items as a fraction of the screen: on 1000x500 with aspect 2, 0.02 gives a
	/// limit of (20,20), about 28.3 pixels.
	/// </summary>
	public float SpawnDist = 0.02f;
	
	/// <summary>
	/// Added per second to each item's Scale multiplier, which is clamped to ScaleMin..ScaleMax;
	/// zero skips scaling.
	/// </summary>
	public float ScaleSpeed;
	public float ScaleMin = 0.1f;
	public float ScaleMax = 1.0f;
	
	protected enum EState
	{
		WAITING,
		RUNNING,
		FINISHING,
		STOPPED,
	}
	
	protected class TrailData
	{
		public float Timer;
		public GameObject Item;
		public int MoveId;
		public Vector2 Position = new Vector2(0,0);
		/// <summary>
		/// Scale captured after placement in Spawn, so Update multiplies the placed size rather
		/// than compounding.
		/// </summary>
		public Vector3 BaseScale = new Vector3(1,1,1);
		public float Scale = 1.0f;
	}
	
	// Made here too, so On and Off work before Start, as a trail started right after it is added.
	protected List<TrailData> m_Data = new List<TrailData>();
	/// <summary>
	/// Screen position of the newest item; Move measures the distance from here.
	/// </summary>
	protected Vector2 m_LastSpawn;
	protected EState m_State = EState.STOPPED;
	protected GameObject m_Current;
	protected Camera m_Camera;
	
	void Start()
	{
		m_Data = new List<TrailData>();
		m_State = EState.STOPPED;
		m_LastSpawn = new Vector2(-1,-1);
		On();
	}
	
	void Update()
	{
		if (m_State != EState.STOPPED)
		{
			if (ScaleSpeed != 0)
			{
				float scaleChange = ScaleSpeed * Time.deltaTime;
				for (int i = 0; i < m_Data.Count; i++)
				{
					m_Data[i].Scale += scaleChange;
					if (m_Data[i].Scale < ScaleMin)
						m_Data[i].Scale = ScaleMin;
					if (m_Data[i].Scale > ScaleMax)
						m_Data[i].Scale = ScaleMax;
					// GUITexture items have a base scale of (0,0,1), so this leaves their pixel
					// size unchanged.
					m_Data[i].Item.transform.localScale = m_Data[i].BaseScale * m_Data[i].Scale;
				}
			}
			
			float duration = ItemDuration + ItemFade;
			if (ItemDuration > 0 || m_State == EState.FINISHING)
			{
				int countAlive = 0;
				List<int> killItems = new List<int>();
				for (int i = 0; i < m_Data.Count; i++)
				{
					m_Data[i].Timer += Time.deltaTime;
					
					if (m_Data[i].Timer > duration)
					{
						killItems.Add(i);
						Destroy(m_Data[i].Item);
					}
					else
						countAlive++;
				}
				// Indices were collected in ascending order, so removing from the end keeps the
				// earlier ones valid.
				for (int i = killItems.Count-1; i >= 0; i--)
				{
					m_Data.RemoveAt(killItems[i]);
				}
				// Once every item of a finishing trail has expired, the trail stops itself, which
				// IsAlive reports as false. A running trail stays on while its finger rests.
				if (countAlive == 0 && m_State == EState.FINISHING)
					Off(true);
			}
			if (ItemFade > 0)
			{
				if (ItemDuration != 0 || m_State == EState.FINISHING)
				{
					for (int i = 0; i < m_Data.Count; i++)
					{
						if (m_Data[i].Timer > ItemDuration)
						{
							// With ItemDuration 1, ItemFade 0.5 and Timer 1.2, duration is 1.5 and
							// alpha is (1.5-1.2)/0.5 = 0.6.
							float alpha = ((duration - m_Data[i].Timer) / ItemFade);
							if (alpha < 0) alpha = 0;
							if (alpha > 1) alpha = 1;
							// Spawn makes sprite items first, so a sprite is faded as one.
							if(ItemTexture != null && ItemSprite == null)
							{
								m_Data[i].Item.GetComponent<GUITexture>().color = new Color(ItemColor.r, ItemColor.g, ItemColor.b, ItemColor.a * alpha);
							}
							else if(ItemSprite!=null)
							{
								m_Data[i].Item.GetComponent<SpriteRenderer>().color = new Color(
									ItemColor.r,
									ItemColor.g,
									ItemColor.b,
									ItemColor.a * alpha);
							}	
						}
					}
				}
			}
		}
	}
	
	public void On()
	{
		// Clears any previous trail first, so On also restarts a running one.
		Off(true);
		m_State = EState.WAITING;
		m_Camera = Camera.main;
	}
	
	public void Off(bool _Immediate)
	{
		if (m_State != EState.STOPPED)
		{
			// Immediate destroys every item now; otherwise FINISHING lets Update age items out.
			if (_Immediate)
			{
				for (int i = 0; i < m_Data.Count; i++)
				{
					Destroy(m_Data[i].Item);
				}
				m_Data.Clear();
				m_State = EState.STOPPED;
			}
			else
			{
				m_State = EState.FINISHING;
			}
		}
	}
	
	public bool IsAlive()
	{
		return(m_State != EState.STOPPED);
	}

	public bool IsFinishing()
	{
		return(m_State == EState.FINISHING);
	}
	
	public void Move(Vector2 _Position, int _MoveId = -1)
	{
		if (m_State == EState.RUNNING)
		{
			Vector2 limit = new Vector2(SpawnDist*Screen.width, SpawnDist*Screen.height*m_Camera.aspect);
			float limitMag = limit.magnitude;
			Vector2 diff = _Position - m_LastSpawn;
			Vector2 dir = diff;
			dir.Normalize();
			
			// The remainder shorter than one step is kept, because m_LastSpawn stays at the last
			// placed item rather than at _Position.
			while (diff.magnitude > limitMag)
			{
				Vector2 newPos = m_LastSpawn + dir * limitMag;
				Spawn(newPos, _MoveId);
				
				m_LastSpawn = newPos;
				diff = _Position - m_LastSpawn;
			}
		}
		else if (m_State == EState.WAITING)
		{
			// The first point after On spawns an item directly, with no spacing check.
			Spawn(_Position, _MoveId);
			m_LastSpawn = _Position;
			m_State = EState.RUNNING;
		}
	}
	
	public void Unmove(Vector2 _NewSpawn, int _MoveId)
	{
		int dataIndex = 0;
		// A negative id removes nothing but still moves the spawn origin.
		if (_MoveId >= 0)
		{
			while (dataIndex < m_Data.Count)
			{
				TrailData data = m_Data[dataIndex];
				if (data.MoveId == _MoveId)
				{
					Destroy(data.Item);
					// The index is not advanced after a removal, because the next item shifts into
					// this slot.
					m_Data.Remove(data);
				}
				else
					dataIndex++;
			}
		}
		
		m_LastSpawn = _NewSpawn;
	}
	
	protected void Spawn(Vector2 _Position, int _Id)
	{
		m_Camera = Camera.main;
		
		TrailData trailData = new TrailData();
		trailData.Position = _Position;
		trailData.Timer = 0;
		trailData.MoveId = _Id;
		
		if(ItemSprite != null)
		{
				trailData.Item=Instantiate(ItemSprite);
				SpriteRenderer pSpriteRenderer=trailData.Item.GetComponent<SpriteRenderer>();
				pSpriteRenderer.color=ItemColor;
				
				// Rotates the item so its z axis points back at the camera, turning by the angle
				// between them around their cross product.
				if (m_Camera.orthographic)
				{
					Vector3 fromVector1 = new Vector3(0,0,1.0f);
					Vector3 toVector1 = m_Camera.transform.forward * -1;
					Vector3 axis1 = Vector3.Cross(fromVector1,toVector1);
					float angle1 = Mathf.Acos(Vector3.Dot(fromVector1,toVector1));
					trailData.Item.transform.RotateAround(trailData.Item.transform.position,axis1, Mathf.Rad2Deg*angle1);
					
					if (RandomRotation)
					{
						float angle = Random.Range(0, Mathf.PI*2);
						trailData.Item.transform.Rotate(new Vector3(0,0,Mathf.Rad2Deg*angle)); 
					}
					
					// Centred coordinates with y measured from the top: (750,125) on 1000x500
					// gives (0.25, 0.25), which is scaled by the orthographic half-extents times
					// two.
					Vector3 scrCen = new Vector3(trailData.Position.x/Screen.width - 0.5f,0.5f-trailData.Position.y/Screen.height,0);
					float orthoSize = m_Camera.orthographicSize;
					float orthoWidth = m_Camera.aspect * orthoSize;
					Vector3 worldCen = m_Camera.transform.right * (scrCen.x * orthoWidth * 2);
					worldCen += m_Camera.transform.up * (scrCen.y * orthoSize * 2);
					worldCen += m_Camera.transform.forward * m_Camera.nearClipPlane * 5;
					
					trailData.Item.transform.position = worldCen + m_Camera.transform.position;
					// Multiplying by the orthographic size keeps the on-screen size constant when
					// the camera zooms.
					trailData.Item.transform.localScale = new Vector3(ItemSize.x*orthoSize, ItemSize.y*orthoSize, 1);
					// Parenting to the camera makes items keep their screen position as the camera
					// moves.
					trailData.Item.transform.parent = m_Camera.transform;
				}
				else
				{
					Vector3 fromVector1 = new Vector3(0,0,1.0f);
					Vector3 toVector1 = m_Camera.transform.forward * -1;
					Vector3 axis1 = Vector3.Cross(fromVector1,toVector1);
					float angle1 = Mathf.Acos(Vector3.Dot(fromVector1,toVector1));
					trailData.Item.transform.RotateAround(trailData.Item.transform.position,axis1, Mathf.Rad2Deg*angle1);
					
					if (RandomRotation)
					{
						float angle = Random.Range(0, Mathf.PI*2);
						trailData.Item.transform.Rotate(new Vector3(0,0,Mathf.Rad2Deg*angle)); 
					}
					
					Vector3 scrPos = new Vector3(trailData.Position.x/Screen.width,1-trailData.Position.y/Screen.height,0);
					// Placed just past the near clip plane so the sprite is in front of the scene.
					scrPos.z = m_Camera.nearClipPlane * 1.1f;
					Vector3 wPos = m_Camera.ViewportToWorldPoint(scrPos);
					trailData.Item.transform.position = wPos;
					trailData.Item.transform.localScale = new Vector3(ItemSize.x*0.25f, ItemSize.y*0.25f, 1);
					trailData.Item.transform.parent = m_Camera.transform;
				}
		}
		else if (ItemTexture != null)
		{
			trailData.Item = new GameObject();
			trailData.Item.layer = gameObject.layer;
			// Height is multiplied by the aspect so equal ItemSize values give a square: 0.05 on
			// 1000x500 with aspect 2 gives 50x50 pixels.
			Vector2 size = new Vector2(Screen.width*ItemSize.x, Screen.height*ItemSize.y*m_Camera.aspect);
			GUITexture guiTexture = trailData.Item.AddComponent<GUITexture>();
			guiTexture.color = ItemColor;
			guiTexture.texture = ItemTexture;
			guiTexture.pixelInset = new Rect(-size.x*0.5f,-size.y*0.5f,size.x,size.y);
			
			trailData.Item.transform.position = new Vector3(trailData.Position.x/Screen.width,1-trailData.Position.y/Screen.height,0);
			// A zero scale lets the pixel inset alone set the GUITexture size.
			trailData.Item.transform.localScale = new Vector3(0,0,1);
		}
		
		trailData.BaseScale = trailData.Item.transform.localScale;
		m_Data.Add(trailData);
	}
}
