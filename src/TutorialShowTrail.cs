/*
 * Animates a Trail2D along a chain of tiles to show the player which tiles to link. AddTile or
 * AddTiles records each tile with its screen-space point, Play starts the trail at the first
 * point, and Update moves it at constant speed from point to point, with ComputeNextStep setting
 * up each segment. At the last point it either waits m_LoopDelay and restarts, or turns the trail
 * off. AllowTile lets callers accept only tiles that were added to the shown chain.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialShowTrail : MonoBehaviour {

	protected List<Vector2> m_Positions = new List<Vector2>();
	public List<Tile> ShownChain = new List<Tile>();

	public Trail2D Trail;
	public float m_Speed = 40.0f;
	public float m_LoopDelay = 1f;
	public bool m_Loop = true;

	protected bool m_Running;
	protected float m_Timer;
	protected int m_PosIndex;
	protected Vector2 m_CurrentPosition;
	protected Vector2 m_CurrentDirection;
	protected float m_CurrentDuration;

	// Use this for initialization
	void Start () {
		if (Trail == null) {
			Trail = gameObject.GetComponent<Trail2D>();
			if (Trail == null) {
				Debug.LogError("Please secify the object containing the Trail2D");
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (m_Running) {
			m_Timer += Time.deltaTime;
			if (m_PosIndex < m_Positions.Count - 1) {
				if (m_Timer < m_CurrentDuration) {
					m_CurrentPosition += m_CurrentDirection * Time.deltaTime;
				} else {
					// Time left over in the timer is dropped: the position snaps to the next
					// point, and ComputeNextStep resets the timer.
					m_PosIndex ++;
					ComputeNextStep();
				}
				Trail.Move(m_CurrentPosition);
			} else if (m_Loop) {
				if (m_Timer >= m_LoopDelay) {
					Trail.Off(true);
					Trail.On();
					Trail.Move(m_Positions[0]);
					m_PosIndex = 0;
					ComputeNextStep();
				}
			} else {
				Trail.Off(false);
				m_Running = false;
			}
		}
	}

	private void ComputeNextStep() {
		m_CurrentPosition = m_Positions[m_PosIndex];
		if (m_PosIndex < m_Positions.Count - 1) {
			m_CurrentDirection = m_Positions[m_PosIndex + 1] - m_Positions[m_PosIndex];
			float lDist = m_CurrentDirection.magnitude;
			if (lDist > Mathf.Epsilon && m_Speed > Mathf.Epsilon) {
				// E.g. two points 80 units apart at speed 40 give a 2 s segment, and the direction
				// becomes a vector of length 40, so Update only has to scale it by deltaTime.
				m_CurrentDuration = lDist / m_Speed;
				m_CurrentDirection.Normalize();
				m_CurrentDirection *= m_Speed;
			} else {
				// Zero speed or 0-length
				m_CurrentDuration = 0f;
			}
		} else {
			// end
			m_CurrentDirection = Vector2.zero;
			m_CurrentDuration = 0;
		}
		m_Timer = 0;
	}

	public void Play() {
		if (!m_Running && m_Positions.Count > 1) {
			m_Timer = 0;
			Trail.Off(true);
			Trail.On();
			Trail.Move(m_Positions[0]);
			m_PosIndex = 0;
			ComputeNextStep();
			m_Running = true;
		}
	}

	public void Stop() {
		m_Running = false;
		Trail.Off(true);
	}

	public void Clear() {
		m_Running = false;
		Trail.Off(true);
		m_Positions.Clear();
		ShownChain.Clear();
	}

	public void AddTile(Tile _Tile) {
		ShownChain.Add(_Tile);
		Vector3 lPos3d = _Tile.transform.position;
		// The point sits 1.1 tile heights above the tile and is converted to screen space with y
		// flipped, so its origin is the top-left corner.
		lPos3d.y += TilesFactory.TileSize.y * 1.1f;
		lPos3d = Camera.main.WorldToScreenPoint(lPos3d);
		m_Positions.Add(new Vector2(lPos3d.x, Screen.height - lPos3d.y));
	}

	public void AddTiles(params int[] _TilesId) {
		foreach (int lTileId in _TilesId) {
			AddTile(Battle.TileGrid[lTileId]);
		}
	}

	public bool AllowTile(Tile _Tile) {
		foreach (Tile lTile in ShownChain) {
			if (lTile.TileId == _Tile.TileId) {
				return true;
			}
		}
		return false;
	}
}
