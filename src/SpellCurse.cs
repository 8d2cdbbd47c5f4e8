/*
 * Lowers the strength of each enemy and enemy-champion tile that doesn't yet carry the curse aura,
 * then marks it with that aura. Preload builds the hidden aura template that Cast clones, and
 * Unload destroys it.
 */
using UnityEngine;

public class SpellCurse : SpellData {

	GameObject m_FX;
	
	public SpellCurse() : base(SpellType.CURSE)
	{

	}
	
	public override void Preload()
	{
		if( m_FX == null)
		{
			m_FX = (GameObject)GameObject.Instantiate( Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Magic Dark/CFXM3_DarkMagicAura_A"));
			m_FX.SetActive(false);
		}
		// Preload particles and sound.
		GameObject FXPreload = GameObject.Instantiate(m_FX);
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

		// Parameter 1 at the current level, truncated to an int.
		int NewStrengthBonus = (int)GetParamValue(1);

		// Enemy Strength --;
		int Count = 0;
		Debug.Log("Casting spell Curse level "+ Level +" => Str-"+ NewStrengthBonus);
		for( int i = 0; i < Battle.BoardNbLines*Battle.BoardNbColumns; i++ )
		{
			GameObject Tile = GameObject.Find("Case"+i);
			Tile TileComp = Tile.GetComponent("Tile") as Tile;
			string FXName = "FX_"+ Type.ToString();
			// Check if Monster or Minion
			if( TileComp.GetTileType() == ETileType.ENEMY || TileComp.GetTileType() == ETileType.ENEMY_CHAMPION )
			{
				// The FX_CURSE child marks a cursed tile, so repeat casts skip it and the penalty
				// never stacks.
				if( UnityTools.FindChildByName(Tile, FXName) == null)
				{
					TileComp.Strength -= NewStrengthBonus;
					// Strength is floored at 0: a strength of 2 cursed by 3 gives 0.
					if( TileComp.Strength < 0 )
					{
						TileComp.Strength = 0;
					}
					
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
					Debug.Log("Tile "+ Tile.name +" already cursed");
				}
			}
		}
		
		// False when there are no enemies or every enemy already carries the curse.
		if( Count > 0 )
		{
			SFXBank.PlaySFX("SFXCurse");
			return true;
		}
		return false;
	}

}
