/*
 * Collects every gold tile on the board into the battle's gold, at a rate that rises with spell
 * level, and queues those tiles in Battle.ClickedTiles. Preload and Unload manage a hidden vortex
 * template, which Cast clones onto each gold tile.
 */
using UnityEngine;

public class SpellGoldVortex : SpellData {

	GameObject m_FX;
	protected int m_NbGold;
	
	public SpellGoldVortex() : base(SpellType.GOLDVORTEX)
	{
		
	}
	
	public override void Preload()
	{
		if( m_FX == null)
		{
			m_FX = (GameObject)GameObject.Instantiate( Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Magic Misc/Color Variants/CFXM3_VortexTornado (Orange)"));
			m_FX.SetActive(false);
		}
		GameObject FXPreload = GameObject.Instantiate(m_FX);
		FXPreload.transform.position = new Vector3(0,-10,0);
		FXPreload.SetActive(true);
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
		// Add all treasures in the current tile to the player gold.
		m_NbGold = 0;
		if( !_Player )
		{
			Debug.LogError("Spell not coded for enemy");
			return false;
		}

		for( int i = 0; i < Battle.BoardNbLines*Battle.BoardNbColumns; i++ )
		{
			GameObject Tile = GameObject.Find("Case"+i);
			Tile TileComp = Tile.GetComponent("Tile") as Tile;

			if( TileComp.GetTileType() == ETileType.GOLD )
			{
				// Add FX on tile
				GameObject FX = GameObject.Instantiate(m_FX);
				FX.transform.parent = Tile.transform;
				FX.transform.localPosition = Vector3.zero;
				FX.SetActive(true);
				// Tile value
				m_NbGold += TileComp.GetValue();
				Battle.ClickedTiles.Add(TileComp.TileId);
			}
		}

		// With no gold collected, no gold is added, no sound plays and the cast reports false.
		if( m_NbGold > 0 )
		{
			// Level 1 gives 0.6 + 0.25/3 ≈ 0.683, so 100 gold adds 68 after truncation. Level 3
			// gives 0.85.
			float Factor = 0.6f + 0.25f * Level/3;
			Battle.Gold += (int)(m_NbGold * Factor);
			SFXBank.PlaySFX("SFXGoldVortex");
			return true;
		}
		return false;
	}

}
