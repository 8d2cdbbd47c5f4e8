/*
 * Drains health from random goblin tiles when the player casts and later heals the player's heart
 * by a scaled amount. It works the same way as the life leech spell, with two effect templates
 * instead of three. Update reveals the projectiles after 0.3 seconds and heals after 1 second at
 * double the rate per point drained. Preload must run before Cast, because Cast clones the
 * templates.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpellLifeSacrifice : SpellData
{
  /// <summary>
  /// State shared between Cast and Update: the elapsed time, the reveal flag, the drained total and
  /// the hidden projectiles.
  /// </summary>
  protected float               m_Timer = 0f;
  protected bool                m_Running = false;
  protected bool                m_SecondFx = false;
  protected int                 m_Leeched = 0;
  protected ArrayList           m_FXList = null;
  /// <summary>
  /// Inactive templates that Cast clones and Unload destroys.
  /// </summary>
  private   GameObject          m_PreloadFX_1 = null;
  private   GameObject          m_PreloadFX_2 = null;

  public SpellLifeSacrifice()
    : base(SpellType.LIFESACRIFICE)
  {

  }
  /// <summary>
  /// Templates are built only once, but every call spawns short-lived active copies at y = -10 that
  /// are destroyed after one second.
  /// </summary>
  public override void Preload()
  {
    if(m_PreloadFX_1 == null)
    {
      m_PreloadFX_1 = (GameObject)GameObject.Instantiate(Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Light/Color Variants/CFXM3_Hit_Light_A_Air (Red)"));

      m_PreloadFX_1.SetActive(false);
    }

    if(m_PreloadFX_2 == null)
    {
      m_PreloadFX_2 = (GameObject)GameObject.Instantiate(Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Light/Color Variants/CFXM3_LightBall_A (Red)"));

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
  /// <summary>
  /// Param 1 is the hit count and param 2 the damage per hit. Returns false for an enemy caster,
  /// fewer than one hit, or no goblin tiles on the board.
  /// </summary>
  public override bool Cast(bool _Player)
  {
    if(_Player == false)
    {
      Debug.LogError("Spell not coded for enemy");
      return false;
    }

    int nb_leech = (int)GetParamValue(1);
    if(nb_leech < 1)
    {
      Debug.LogError("Invalid lifesacrifice parameters or level");
      return false;
    }

    int leech_value = (int)GetParamValue(2);

    Debug.Log("Casting Life Sacrifice level " + m_Level + " => " + nb_leech + " leechs of " + leech_value + " dmg");
    m_Timer = 0f;
    m_SecondFx = false;
    m_Leeched = 0;

    ArrayList free_tiles = new ArrayList(Battle.BoardNbLines * Battle.BoardNbColumns);

    for(int i = 0; i < Battle.BoardNbLines * Battle.BoardNbColumns; i++)
    {
      GameObject case_temp = GameObject.Find("Case" + i);

      Tile tile = case_temp.GetComponent("Tile") as Tile;

      // Only GOBLIN and GOBLIN_CHAMPION tiles are targets for this spell.
      if(tile.GetTileType() == ETileType.GOBLIN || tile.GetTileType() == ETileType.GOBLIN_CHAMPION)
      {
        // Free tile found
        free_tiles.Add(case_temp);
      }
    }

    // Returns false when no goblin tiles exist, after the timer and flags are already reset.
    // m_Running is only set once there is a target, so Update never reads a missing m_FXList.
    if(free_tiles.Count == 0)
    {
      // No customers ...
      return false;
    }

    m_Running = true;
    m_FXList = new ArrayList(nb_leech);

    // Targets are picked at random and can be hit more than once until they die. For example, 2
    // hits of 3 damage on a single goblin at 4 health drain 3 and then 1, so m_Leeched is 4. Tiles
    // at 0 health are dropped and still use up a pass.
    for(int k = 0;k < nb_leech && free_tiles.Count > 0;k++)
    {
      int index = UnityEngine.Random.Range(0, free_tiles.Count);
      GameObject case_temp = (GameObject)free_tiles[index];
      Tile tile = case_temp.GetComponent("Tile") as Tile;
      if(tile.Health <= 0)
      {
        free_tiles.RemoveAt(index);

        continue;
      }

      if(tile.Health > leech_value)
      {
        tile.Health -= leech_value;
        m_Leeched += leech_value;
      }
      else
      {
        // A killing hit adds only the health that was left, then queues the tile id and removes
        // the tile from the pool.
        m_Leeched += tile.Health;
        tile.Health = 0;

        // Kill enemy
        Battle.ClickedTiles.Add(tile.TileId);
        free_tiles.RemoveAt(index);
      }

      // Spawn fx
      GameObject fx_temp = GameObject.Instantiate(m_PreloadFX_1);
      fx_temp.SetActive(true);
      fx_temp.transform.position = case_temp.transform.position + new Vector3(0f, TilesFactory.TileSize.y, 0f);
      GameObject.Destroy(fx_temp, 2f);

      // The projectile starts at the hit effect, stays hidden until Update reveals it, and flies
      // 75% of the way toward the camera after a random delay of up to 0.3 seconds.
      GameObject fx_shot = GameObject.Instantiate(m_PreloadFX_2);
      fx_shot.SetActive(false);
      fx_shot.transform.position = fx_temp.transform.position;

      BallisticMove ball_temp = fx_shot.AddComponent<BallisticMove>();
      ball_temp.AutoDestroy = true;
      ball_temp.Speed = 18f;
      ball_temp.AmplitudeMin = 0.05f;
      ball_temp.AmplitudeMax = 0.15f;
      ball_temp.Delay = UnityEngine.Random.Range(0f, 0.3f);

      Vector3 fx_end = (Camera.main.transform.position - fx_shot.transform.position)*0.75f + fx_shot.transform.position;
      ball_temp.Go(fx_shot.transform.position, fx_end);

      m_FXList.Add(fx_shot);
    }

    SFXBank.PlaySFX("SFXLifeSacrifice");
    return true;
  }
  public override void Update()
  {
    if(m_Running)
    {
      m_Timer += Time.deltaTime;

      if(m_SecondFx == false)
      {
        // Reveals every projectile once, at 0.3 seconds.
        if(m_Timer > 0.3f)
        {
          foreach(GameObject fx in m_FXList)
          {
            fx.SetActive(true);
          }

          m_SecondFx = true;
          m_FXList.Clear();
        }
      }

      // Heals m_Leeched × MaxHealth × 0.05, truncated and capped at MaxHealth. For example, 4
      // drained with MaxHealth 100 gives 20. The zeroing keeps the payout to once per cast.
      if(m_Timer > 1f && m_Leeched > 0)
      {
        Battle.HeartHP += (int)(m_Leeched * Main.Instance.Player.MaxHealth * 0.05);

        if(Battle.HeartHP > Main.Instance.Player.MaxHealth)
        {
          Battle.HeartHP = Main.Instance.Player.MaxHealth;
        }

        m_Leeched = 0;
      }
    }
  }
}
