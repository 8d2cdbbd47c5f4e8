/*
 * A player-only spell that damages every enemy and enemy-champion tile and plays a lightning
 * effect above each one. Preload keeps one inactive effect template in a field and Cast clones it,
 * so Preload must run before Cast, and Unload destroys the template. Tiles whose health drops to
 * zero or below are added to Battle.ClickedTiles.
 */
using UnityEngine;

public class SpellThunderstorm : SpellData
{
    GameObject m_PreloadFX_1;

    public SpellThunderstorm() : base(SpellType.THUNDERSTORM) { }
    public override void Preload()
    {
        if (m_PreloadFX_1 == null)
        {
            m_PreloadFX_1 = (GameObject)Object.Instantiate(Resources.Load("MagicEffectsLightningVol01/FX_Prefabs/fx_magic_lightning_falling/fx_magic_lightning_falling_blue"));
            m_PreloadFX_1.SetActive(false);
        }
        // A copy is shown out of view at y = -30 for one second to warm up the effect.
        GameObject Effect = Object.Instantiate(m_PreloadFX_1);
        Effect.transform.position = new Vector3(0, -30, 0);
        Effect.SetActive(true);
        Object.Destroy(Effect, 1.0f);
    }
    public override void Unload()
    {
        if (m_PreloadFX_1 != null)
        {
            Object.Destroy(m_PreloadFX_1);
            m_PreloadFX_1 = null;
        }
    }
    public override bool Cast(bool _Player)
    {
        if (!_Player)
        {
            Debug.LogError("Spell not coded for enemy");
            return false;
        }
        int Dmg = (int)GetParamValue(1);
        Debug.Log("Casting Thunderstorm level " + this.m_Level + " => " + Dmg + " dmg");
        int FXdone = 0;
        // Tiles are found by the name "Case" plus their flat index, so a board of 5 lines by 6
        // columns checks Case0 to Case29.
        for (int i = 0; i < Battle.BoardNbLines * Battle.BoardNbColumns; ++i)
        {
            GameObject GameObjectTile = GameObject.Find("Case" + i);
            var Tile = GameObjectTile.GetComponent("Tile") as Tile;
            if (Tile.GetTileType() == ETileType.ENEMY || Tile.GetTileType() == ETileType.ENEMY_CHAMPION)
            {
                Tile.Health -= Dmg;
                if (Tile.Health <= 0)
                {
                    Battle.ClickedTiles.Add(i);
                }
                GameObject Effect = Object.Instantiate(m_PreloadFX_1);
                Effect.SetActive(true);
                Effect.transform.position = GameObjectTile.transform.position + new Vector3(0, TilesFactory.TileSize.y, 0);
                Object.Destroy(Effect, 3.0f);
                ++FXdone;
            }
        }
        // The sound plays and true is returned only if at least one enemy tile was hit.
        if (FXdone > 0)
        {
            SFXBank.PlaySFX("SFXThunderStorm", 0f);
            return true;
        }
        else
            return false;
    }

}
