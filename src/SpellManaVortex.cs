/*
 * Clears every mana tile on the board and, after a short delay, adds a level-scaled share of their
 * count to Battle.Mana. Cast puts a vortex effect on each mana tile, queues those tiles in
 * Battle.ClickedTiles, computes the reward and prepares a hidden global effect. Update counts
 * m_Timer down from 0.9: it shows the global effect once the timer drops below 0.5 and pays the
 * mana once it drops below 0. A positive m_NbMana doubles as the flag for a pending payout.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpellManaVortex : SpellData
{
  /// <summary>
  /// Number of mana tiles found, then replaced by the scaled reward that Update pays out.
  /// </summary>
  protected int                 m_NbMana = 0;
  protected float               m_Timer = 0f;
  protected GameObject          m_GlobalFx = null;
  private   GameObject          m_PreloadFX_1 = null;
  private   GameObject          m_PreloadFX_2 = null;

  public SpellManaVortex()
    : base(SpellType.MANAVORTEX)
  {

  }
  /// <summary>
  /// Templates are built only when missing. Every call spawns short-lived active copies at y = -10.
  /// </summary>
  public override void Preload()
  {
    if(m_PreloadFX_1 == null)
    {
      m_PreloadFX_1 = (GameObject)GameObject.Instantiate(Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Magic Misc/CFXM3_Vortex_Air"));

      m_PreloadFX_1.SetActive(false);
    }

    if(m_PreloadFX_2 == null)
    {
      m_PreloadFX_2 = (GameObject)GameObject.Instantiate(Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Magic Misc/Color Variants/CFXM3_MagicAura_A (Pink)"));

      m_PreloadFX_2.SetActive(false);
    }

    GameObject fx_temp;

    fx_temp = GameObject.Instantiate(m_PreloadFX_1);
    fx_temp.transform.position = new Vector3(0f, -10f, 0f);
    fx_temp.SetActive(true);
    GameObject.Destroy(fx_temp, 1f);

    fx_temp = GameObject.Instantiate(m_PreloadFX_2);
    fx_temp.transform.position = new Vector3(0f, -10f, 0f);
    fx_temp.SetActive(true);
    GameObject.Destroy(fx_temp, 1f);
  }
  /// <summary>
  /// Nulls the templates so a later Preload rebuilds them.
  /// </summary>
  public override void Unload()
  {
    // Destroy preloaded fxish
    if(m_PreloadFX_1 != null)
    {
      GameObject.Destroy(m_PreloadFX_1);
      m_PreloadFX_1 = null;
    }

    if(m_PreloadFX_2 != null)
    {
      GameObject.Destroy(m_PreloadFX_2);
      m_PreloadFX_2 = null;
    }
  }
  public override bool Cast(bool _Player)
  {
    // Reset before the caster check, so a failed cast leaves no payout pending.
    m_NbMana = 0;

    if(_Player == false)
    {
      Debug.LogError("Spell not coded for enemy");
      return false;
    }

    // Find the mana and clear
    for(int i = 0; i < Battle.BoardNbLines * Battle.BoardNbColumns; i++)
    {
      GameObject case_temp = GameObject.Find("Case" + i);

      Tile tile = case_temp.GetComponent("Tile") as Tile;
      if(tile.GetTileType() == ETileType.MANA)
      {
        // Spawn fx
        GameObject fx_temp = GameObject.Instantiate(m_PreloadFX_1);
        // The vortex is parented to the tile so it sits one tile-height above it. No timed Destroy
        // is set on it here.
        fx_temp.transform.parent = case_temp.transform;
        fx_temp.transform.localPosition = new Vector3(0f, TilesFactory.TileSize.y, 0f);
        fx_temp.SetActive(true);

        m_NbMana++;

        Battle.ClickedTiles.Add(tile.TileId);
      }
    }

    if(m_NbMana > 0)
    {
      // Multiplier = 0.6 + 0.1 × Level. For example, Level 3 gives 0.9, so 7 mana tiles yield 6
      // after truncation. The floor of 1 means at least one mana is paid whenever any mana tile
      // was found.
      float mana_mul = 0.6f + (0.3f * (float)Level / 3f);
      m_NbMana = (int)((float)m_NbMana * mana_mul);
      if(m_NbMana <= 0)
      {
        m_NbMana = 1;
      }

      m_Timer = 0.9f;
      // Fx
      m_GlobalFx = GameObject.Instantiate(m_PreloadFX_2);
      m_GlobalFx.SetActive(false);
      // The global effect is placed 5 units in front of the camera and kept hidden until Update
      // reaches 0.5.
      m_GlobalFx.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 5f;
      return true;
    }

    return false;
  }
  public override void Update()
  {
    if(m_NbMana > 0)
    {
      m_Timer -= Time.deltaTime;
      // Nulling m_GlobalFx after the reveal keeps the activation and the one-second destroy to a
      // single run.
      if(m_GlobalFx != null && m_Timer < 0.5f)
      {
        m_GlobalFx.SetActive(true);
        GameObject.Destroy(m_GlobalFx, 1f);
        m_GlobalFx = null;
      }

      if(m_Timer < 0f)
      {
        // The reward is capped at the player's MaxMana. Zeroing m_NbMana then stops Update until
        // the next successful cast.
        Battle.Mana += m_NbMana;
        if(Battle.Mana > Main.Instance.Player.MaxMana)
        {
          Battle.Mana = Main.Instance.Player.MaxMana;
        }

        m_NbMana = 0;
      }
    }
  }
}
