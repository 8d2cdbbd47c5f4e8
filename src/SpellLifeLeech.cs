/*
 * Drains health from random enemy tiles when the player casts, then later heals the player's heart
 * by an amount scaled from the total drained. Preload builds three hidden template effects that
 * Cast clones, so Preload must run before Cast and again after any Unload. Cast picks targets,
 * applies damage, spawns hit effects and prepares hidden projectiles that fly toward the camera.
 * Update, called each frame, reads the same timer and flags: it reveals the projectiles after 0.6
 * seconds and pays out the heal after 1.5 seconds.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpellLifeLeech : SpellData
{
  /// <summary>
  /// Seconds since the last successful Cast, reset by Cast and advanced by Update.
  /// </summary>
  protected float               m_Timer = 0f;
  protected bool                m_Running = false;
  /// <summary>
  /// Becomes true once the projectiles have been revealed, so the reveal happens only once per
  /// cast.
  /// </summary>
  protected bool                m_SecondFx = false;
  /// <summary>
  /// Total health removed by the current cast. Update turns it into heart HP and then zeroes it.
  /// </summary>
  protected int                 m_Leeched = 0;
  /// <summary>
  /// Hidden projectile clones waiting for the 0.6 second reveal in Update.
  /// </summary>
  protected ArrayList           m_FXList = null;
  /// <summary>
  /// Inactive templates, cloned for every effect this spell spawns and destroyed by Unload.
  /// </summary>
  private   GameObject          m_PreloadFX_1 = null;
  private   GameObject          m_PreloadFX_2 = null;
  private   GameObject          m_PreloadFX_3 = null;

  public SpellLifeLeech()
    : base(SpellType.LIFELEECH)
  {

  }
  /// <summary>
  /// Templates are created only when missing, so repeated calls reuse them. Each call still spawns
  /// one active copy of every template at y = -10 and destroys it after one second.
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

    if(m_PreloadFX_3 == null)
    {
      m_PreloadFX_3 = (GameObject)GameObject.Instantiate(Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Magic Misc/Color Variants/CFXM3_MagicAura_B_Runic (Blue)"));

      m_PreloadFX_3.SetActive(false);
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

    fx_temp = GameObject.Instantiate(m_PreloadFX_3);
    fx_temp.transform.position = new Vector3(0f, -10f, 0f);
    fx_temp.SetActive(true);
    GameObject.Destroy(fx_temp, 1f);
  }
  /// <summary>
  /// Nulls each template after destroying it, so the next Preload recreates it instead of cloning a
  /// destroyed object.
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

    if(m_PreloadFX_3 != null)
    {
      GameObject.Destroy(m_PreloadFX_3);
      m_PreloadFX_3 = null;
    }
  }
  /// <summary>
  /// Param 1 is the number of leech hits and param 2 the damage per hit, both truncated to int.
  /// Returns false for an enemy caster, fewer than one hit, or a board with no enemy tiles.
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
      Debug.LogError("Invalid lifeleech parameters or level");
      return false;
    }

    int leech_value = (int)GetParamValue(2);

    Debug.Log("Casting Life Leech level " + m_Level + " => " + nb_leech + " leechs of " + leech_value + " dmg");
    m_Timer = 0f;
    m_SecondFx = false;
    m_Leeched = 0;

    // Every board cell is fetched by its object name "Case" plus its index. Only ENEMY and
    // ENEMY_CHAMPION tiles become targets.
    ArrayList free_tiles = new ArrayList(Battle.BoardNbLines * Battle.BoardNbColumns);

    for(int i = 0; i < Battle.BoardNbLines * Battle.BoardNbColumns; i++)
    {
      GameObject case_temp = GameObject.Find("Case" + i);

      Tile tile = case_temp.GetComponent("Tile") as Tile;

      if(tile.GetTileType() == ETileType.ENEMY || tile.GetTileType() == ETileType.ENEMY_CHAMPION)
      {
        // Free tile found
        free_tiles.Add(case_temp);
      }
    }

    // Returns false when the board has no enemy tiles, after the timer and flags above are reset.
    // m_Running is only set once there is a target, so Update never reads a missing m_FXList.
    if(free_tiles.Count == 0)
    {
      // No customers ...
      return false;
    }

    m_Running = true;
    m_FXList = new ArrayList(nb_leech);

    // Each pass picks a random target, and a target that survives stays in the list, so it can be
    // hit again. For example, with 3 hits of 2 damage against a single enemy at 5 health, the
    // passes remove 2, then 2, then the last 1, and m_Leeched ends at 5. A tile already at 0
    // health is dropped but still uses up a pass.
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
        // On a killing hit only the remaining health counts, so m_Leeched never exceeds the health
        // actually removed.
        m_Leeched += tile.Health;
        tile.Health = 0;

        // Kill enemy
        Battle.ClickedTiles.Add(tile.TileId);
        // A killed tile leaves the pool, so later passes cannot pick it again.
        free_tiles.RemoveAt(index);
      }

      // Spawn fx
      GameObject fx_temp = GameObject.Instantiate(m_PreloadFX_3);
      fx_temp.SetActive(true);
      fx_temp.transform.position = case_temp.transform.position + new Vector3(0f, TilesFactory.TileSize.y, 0f);
      GameObject.Destroy(fx_temp, 2f);

      GameObject fx_temp_2 = GameObject.Instantiate(m_PreloadFX_1);
      fx_temp_2.SetActive(true);
      fx_temp_2.transform.position = case_temp.transform.position + new Vector3(0f, TilesFactory.TileSize.y, 0f);
      GameObject.Destroy(fx_temp_2, 2f);

      GameObject fx_shot = GameObject.Instantiate(m_PreloadFX_2);
      // The projectile stays inactive until Update reveals it. Its random launch delay of 0 to 0.3
      // seconds staggers the projectiles.
      fx_shot.SetActive(false);
      fx_shot.transform.position = fx_temp_2.transform.position;

      BallisticMove ball_temp = fx_shot.AddComponent<BallisticMove>();
      ball_temp.AutoDestroy = true;
      ball_temp.Speed = 18f;
      ball_temp.AmplitudeMin = 0.05f;
      ball_temp.AmplitudeMax = 0.15f;
      ball_temp.Delay = UnityEngine.Random.Range(0f, 0.3f);

      // The end point is 75% of the way from the tile to the camera. For example, a start at
      // (0,1,0) and a camera at (0,1,-10) give an end at (0,1,-7.5).
      Vector3 fx_end = (Camera.main.transform.position - fx_shot.transform.position)*0.75f + fx_shot.transform.position;
      ball_temp.Go(fx_shot.transform.position, fx_end);

      m_FXList.Add(fx_shot);
    }

    SFXBank.PlaySFX("SFXLifeLeech");
    return true;
  }
  /// <summary>
  /// Does nothing until a Cast has found at least one target.
  /// </summary>
  public override void Update()
  {
    if(m_Running)
    {
      m_Timer += Time.deltaTime;

      if(m_SecondFx == false)
      {
        if(m_Timer > 0.6f)
        {
          foreach(GameObject fx in m_FXList)
          {
            fx.SetActive(true);
          }

          m_SecondFx = true;
          m_FXList.Clear();
        }
      }

      // The heal is m_Leeched × MaxHealth × 0.025, truncated and capped at MaxHealth. For example,
      // 5 leeched with MaxHealth 100 gives 12.5, which becomes 12. Zeroing m_Leeched afterwards
      // makes the payout happen once per cast.
      if(m_Timer > 1.5f && m_Leeched > 0)
      {
        Battle.HeartHP += (int)(m_Leeched * Main.Instance.Player.MaxHealth * 0.025);

        if(Battle.HeartHP > Main.Instance.Player.MaxHealth)
        {
          Battle.HeartHP = Main.Instance.Player.MaxHealth;
        }

        m_Leeched = 0;
      }
    }
  }
}
