/*
 * Throws fireballs at randomly chosen enemy tiles. Damage is subtracted at cast time, and a flying
 * effect spawns an impact effect when it lands. Preload builds two hidden templates, launch and
 * impact, each with its own sound. Cast clones the launch template and hooks FireballHitHandler to
 * its MoveDone event, which in turn clones the impact template. Unload destroys both templates.
 */
using UnityEngine;
using System.Collections;

public class SpellFireball : SpellData {

	GameObject m_FX_1;
	GameObject m_FX_2;
	
	public SpellFireball() : base(SpellType.FIREBALL)
	{
		
	}
	
	public override void Preload()
	{
		base.Preload();

		if( m_FX_1 == null)
		{
			m_FX_1 = (GameObject)GameObject.Instantiate( Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Fire/CFXM3_Fireball_A"));
			// Additional sound
			AudioSource NewSrc = m_FX_1.AddComponent<AudioSource>();
			NewSrc.clip = Resources.Load<AudioClip>("SFX/SPELL_LAUNCH");
			// Clones copy this AudioSource. With playOnAwake off, activating a clone stays silent
			// until Cast or the hit handler plays it.
			NewSrc.playOnAwake = false;
			m_FX_1.SetActive(false);
		}
		if( m_FX_2 == null)
		{
			m_FX_2 = (GameObject)GameObject.Instantiate( Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Fire/CFXM3_Hit_Fire_A_Air"));
			// Additional sound
			AudioSource NewSrc = m_FX_2.AddComponent<AudioSource>();
			NewSrc.clip = Resources.Load<AudioClip>("SFX/SPELL_IMPACT_FIREBALL");
			NewSrc.playOnAwake = false;
			m_FX_2.SetActive(false);
		}
		
		// Preload particles and sound.
		GameObject FXPreload = GameObject.Instantiate(m_FX_1);
		FXPreload.SetActive(true);
		FXPreload.transform.position = new Vector3(0,-10,0);
		Object.Destroy(FXPreload, 2);
		
		FXPreload = GameObject.Instantiate(m_FX_2);
		FXPreload.SetActive(true);
		FXPreload.transform.position = new Vector3(0,-10,0);
		Object.Destroy(FXPreload, 2);
	}
	
	public override void Unload()
	{
		base.Unload();
		if( m_FX_1 != null )
		{
			GameObject.Destroy(m_FX_1);
			m_FX_1 = null;
		}
		if( m_FX_2 != null )
		{
			GameObject.Destroy(m_FX_2);
			m_FX_2 = null;
		}
	}
	
	public override bool Cast(bool _Player)
	{
		if( !_Player )
		{
			Debug.LogError("Spell not coded for enemy");
			return false;
		}
		// Parameter 1 is the fireball count and parameter 2 the damage per fireball. A count below
		// 1, such as at level 0, aborts the cast.
		int NbFireball = (int) GetParamValue(1);
		if( NbFireball < 1 )
		{
			Debug.LogError("Invalid fireball parameters or level");
			return false;
		}

		int NbDamage = (int) GetParamValue(2);

		// Send fireballs to randomly chosen enemy targets
		Debug.Log("Casting Fireball level "+ m_Level +" => "+ NbFireball +" fbs of "+ NbDamage +" dmg");

		ArrayList Tiles = new ArrayList( Battle.BoardNbLines*Battle.BoardNbColumns );
		for( int i = 0; i < Battle.BoardNbLines*Battle.BoardNbColumns; i++ )
		{
			GameObject Tile = GameObject.Find("Case"+i);
			Tile TileComp = Tile.GetComponent("Tile") as Tile;
			if( TileComp.GetTileType() == ETileType.ENEMY || TileComp.GetTileType() == ETileType.ENEMY_CHAMPION )
			{
				Tiles.Add(Tile);
			}
		}
		// With no enemy tiles, nothing is thrown and the cast fails.
		if( Tiles.Count == 0 ) 
			return false;
		
		// Shoot Fireballs, each after a random delay (0~0.5s)
		// Send a fireball from the camera view. choose a random target.
		Vector3 Origin = Camera.main.transform.position;
		// The launch point sits 4 units below and 5 units in front of the main camera.
		Origin += Camera.main.transform.up * -4;
		Origin += Camera.main.transform.forward * 5;

		for( int i = 0; i < NbFireball && Tiles.Count > 0; i++ )
		{
			// Targets are drawn with replacement, so a living tile can be hit several times: 3
			// fireballs on 2 enemies may hit one of them twice.
			int ElementId = Random.Range(0,Tiles.Count);
			GameObject Tile = (GameObject) Tiles[ElementId];
			Tile TileComp = Tile.GetComponent("Tile") as Tile;
			
			TileComp.Health -= NbDamage;
			// Damage lands now, not when the effect arrives. A dead tile leaves the pool so later
			// fireballs skip it, and the loop ends early once the pool is empty.
			if( TileComp.Health <= 0 )
			{
				Battle.ClickedTiles.Add( TileComp.TileId );
				Tiles.RemoveAt(ElementId);
			}
			GameObject FX = GameObject.Instantiate(m_FX_1);
			FX.SetActive(true);
			BallisticMove Ballistic = FX.AddComponent<BallisticMove>();

			Ballistic.AutoDestroy = true;
			Ballistic.Speed = 14;
			Ballistic.AmplitudeMin = 0.1f;
			Ballistic.AmplitudeMax = 0.4f;
			Ballistic.MoveDone += FireballHitHandler;
			Ballistic.Delay = Random.Range(0.0f,0.5f);

			Ballistic.Go(Origin,Tile.transform.position + new Vector3(0,TilesFactory.TileSize.y,0) );
			
			if( Main.Instance.Player.EnableSound )
			{
				AudioSource Src = FX.GetComponent<AudioSource>();
				// The sound uses the same random delay given to the move, so it plays when that
				// fireball sets off.
				Src.PlayDelayed(Ballistic.Delay);
			}	
		}

		return true;
	}

	// Occurs not full delay after the FX game object has been destroyed (Component based)
	public void FireballHitHandler(object _Sender, Vector3 _Position)
	{
		// The impact effect appears at the landing position and is removed after 2 seconds.
		GameObject FX = GameObject.Instantiate(m_FX_2);
		FX.transform.position  = _Position;
		FX.SetActive(true);

		if( Main.Instance.Player.EnableSound )
		{
			AudioSource Src = FX.GetComponent<AudioSource>();
			Src.Play();
		}			
		GameObject.Destroy(FX,2);
	}

}
