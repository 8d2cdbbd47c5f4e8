/*
 * Buffs each goblin and goblin-champion tile once for the rest of the battle, adding strength and
 * one health point. Preload builds a hidden aura template, Cast clones it onto each newly buffed
 * tile, and Unload destroys it, so Preload must run before Cast.
 */
using UnityEngine;

public class SpellBloodRage : SpellData {

	GameObject m_FX;
	
	public SpellBloodRage() : base(SpellType.BLOODRAGE)
	{

	}
	
	public override void Preload()
	{
		base.Preload();
		
		if( m_FX == null)
		{
			// The template stays inactive, so clones of it start inactive and are switched on one
			// by one.
			m_FX = (GameObject)GameObject.Instantiate( Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Magic Dark/Color Variants/CFXM3_DarkMagicAura_A (Red)"));
			m_FX.SetActive(false);
		}
		// Preload particles and sound.
		GameObject FXPreload = GameObject.Instantiate(m_FX);
		// A short-lived active copy, placed below the board at y -10, warms up the particles and
		// is destroyed after one second.
		FXPreload.SetActive(true);
		FXPreload.transform.position = new Vector3(0,-10,0);
		Object.Destroy(FXPreload, 1);
	}
	
	public override void Unload()
	{
		if( m_FX != null )
		{
			GameObject.Destroy(m_FX);
			m_FX = null;
		}
	}
	
	public override bool Cast(bool _Player)
	{
		if( !_Player )
		{
			Debug.LogError("Spell not coded for enemy");
			return false;
		}

		int StrengthBonus = (int)GetParamValue(1);

		// Blood rage each tile by X. This spell lasts till the end of the battle.
		int Count = 0;
		Debug.Log("Casting spell Blood Rage level "+ Level +" => Str+"+ StrengthBonus);
		for( int i = 0; i < Battle.BoardNbLines*Battle.BoardNbColumns; i++ )
		{
			// Tiles are expected to be named Case0 up to Case(lines*columns-1).
			GameObject Tile = GameObject.Find("Case"+i);
			Tile TileComp = Tile.GetComponent("Tile") as Tile;
			string FXName = "FX_"+ Type.ToString();
			// Check if Monster or Minion
			if( TileComp.GetTileType() == ETileType.GOBLIN 
			   || TileComp.GetTileType() == ETileType.GOBLIN_CHAMPION )
			{
				// The aura child named FX_BLOODRAGE doubles as the "already buffed" marker, so a
				// repeat cast skips that tile and grants no second bonus.
				if( UnityTools.FindChildByName(Tile, FXName) == null)
				{
					// Strength
					TileComp.Strength += StrengthBonus;
					// Health
					TileComp.Health += 1;
					
					// Add FX on tile
					GameObject FX = GameObject.Instantiate(m_FX);
					FX.name = FXName;
					FX.SetActive(true);
					FX.transform.parent = Tile.transform;
					FX.transform.localPosition = new Vector3(0,TilesFactory.TileSize.y*0.25f,0);
					Count++;
				}
				else
				{
					Debug.Log("Tile "+ Tile.name +" already has blood rage");
				}
			}
		}
		
		// The result is true, and the sound plays, only when at least one tile was newly buffed.
		if( Count > 0 )
		{
			SFXBank.PlaySFX("SFXBloodRage");
			return true;
		}
		return false;
	}

}
