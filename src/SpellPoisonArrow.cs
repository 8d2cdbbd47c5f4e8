/*
 * Launches projectiles from below the camera at random enemy tiles. Each landing attaches a poison
 * cloud and an OverTimeEffect that deals damage over several turns. Preload builds three
 * templates, two of them carrying an AudioSource. Cast clones the first template and subscribes
 * HitHandler to each projectile's MoveDone, and HitHandler clones the other two at the moment of
 * impact. The class keeps no per-cast state, so each projectile carries its target through its
 * parent transform.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpellPoisonArrow : SpellData
{
  private GameObject          m_PreloadFX_1 = null;
  private GameObject          m_PreloadFX_2 = null;
  private GameObject          m_PreloadFX_3 = null;

  public SpellPoisonArrow()
    : base(SpellType.POISONARROW)
  {

  }
  public override void Preload()
  {
    if(m_PreloadFX_1 == null)
    {
      m_PreloadFX_1 = (GameObject)GameObject.Instantiate(Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Fire/Color Variants/CFXM3_Fireball_A (Green)"));
      m_PreloadFX_1.SetActive(false);

      // The AudioSource is added to the template so every clone inherits it. playOnAwake is off,
      // so sound plays only through the explicit calls made when sound is enabled.
      AudioSource audio_temp = m_PreloadFX_1.AddComponent<AudioSource>();
      audio_temp.clip = Resources.Load<AudioClip>("SFX/SPELL_LAUNCH");
      audio_temp.playOnAwake = false;
    }

    if(m_PreloadFX_2 == null)
    {
      m_PreloadFX_2 = (GameObject)GameObject.Instantiate(Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Environment/CFXM3_SmokeColumn_Green"));
      m_PreloadFX_2.SetActive(false);

      AudioSource audio_temp = m_PreloadFX_2.AddComponent<AudioSource>();
      audio_temp.clip = Resources.Load<AudioClip>("SFX/SPELL_IMPACT_POISONARROW");
      audio_temp.playOnAwake = false;
    }

    if(m_PreloadFX_3 == null)
    {
      m_PreloadFX_3 = (GameObject)GameObject.Instantiate(Resources.Load("JMO Assets/Cartoon FX/CFX3 Prefabs (Mobile)/Misc/Color Variants/CFXM3_Hit_Misc_A (Green)"));

      m_PreloadFX_3.SetActive(false);
    }

    // Each call spawns short-lived active copies of all three templates at y = -10, even when the
    // templates already exist.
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

    if(m_PreloadFX_3 != null)
    {
      GameObject.Destroy(m_PreloadFX_3);
      m_PreloadFX_3 = null;
    }
  }
  public override bool Cast(bool _Player)
  {
    if(_Player == false)
    {
      Debug.LogError("Spell not coded for enemy");
      return false;
    }

    // Param 1 is the projectile count, param 2 the damage per turn and param 3 the number of
    // turns. Params 2 and 3 are read again in HitHandler when each projectile lands.
    int nb_fireball = (int)GetParamValue(1);
    if(nb_fireball < 1)
    {
      Debug.LogError("Invalid poison arrow parameters or level");
      return false;
    }

    int fireball_dps = (int)GetParamValue(2);

    Debug.Log("Casting PoisonArrow level " + m_Level + " => " + nb_fireball + " fbs of " + fireball_dps + " dmg * " + (int)GetParamValue(3) + " turns");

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

    if(free_tiles.Count == 0)
    {
      // No customers ...
      return false;
    }

    // Projectiles start 5 units in front of the camera and 4 units below it.
    Vector3 fx_origin = Camera.main.transform.position;
    fx_origin += Camera.main.transform.up * -4f;
    fx_origin += Camera.main.transform.forward * 5f;

    // Each target is removed as soon as it is picked, so no tile gets two projectiles in one cast.
    // A tile that already has a child named "FX_" plus the spell type still uses up a pass, so
    // fewer projectiles than requested may fly.
    for(int k = 0;k < nb_fireball && free_tiles.Count > 0;k++)
    {
      int index = UnityEngine.Random.Range(0, free_tiles.Count);
      GameObject case_temp = (GameObject)free_tiles[index];
      free_tiles.RemoveAt(index);

      if(UnityTools.FindChildByName(case_temp, "FX_" + Type.ToString()) != null)
      {
        continue;
      }

      GameObject fx_temp = GameObject.Instantiate(m_PreloadFX_1);
      fx_temp.SetActive(true);
      // HitHandler finds the target tile through this parent, so the projectile must stay a child
      // of its tile.
      fx_temp.transform.parent = case_temp.transform;

      BallisticMove ball_temp = fx_temp.AddComponent<BallisticMove>();
      ball_temp.AutoDestroy = true;
      ball_temp.Speed = 20f;
      ball_temp.AmplitudeMin = 0f;
      ball_temp.AmplitudeMax = 0.1f;
      ball_temp.MoveDone += HitHandler;
      ball_temp.Delay = UnityEngine.Random.Range(0f, 0.5f);
      // The landing point is one tile-height above the tile. HitHandler fires when the move
      // finishes.
      ball_temp.Go(fx_origin, case_temp.transform.position + new Vector3(0f, TilesFactory.TileSize.y, 0f));

      if(Main.Instance.Player.EnableSound == true)
      {
        AudioSource audio_temp = fx_temp.GetComponent<AudioSource>();
        // The launch sound is delayed by the same random amount as the flight, so it starts when
        // the projectile leaves.
        audio_temp.PlayDelayed(ball_temp.Delay);
      }
    }

    return true;
  }
  /// <summary>
  /// The sender must be the BallisticMove of a projectile parented to a tile. _Position is where
  /// the cloud is placed.
  /// </summary>
  public void HitHandler(object _Sender, Vector3 _Position)
  {
    BallisticMove move = (BallisticMove)_Sender;

    GameObject tile = move.gameObject.transform.parent.gameObject;
    GameObject fx_temp = GameObject.Instantiate(m_PreloadFX_2);
    fx_temp.transform.position = _Position;
    fx_temp.transform.parent = tile.transform;
    // This name matches the check in Cast, so later casts skip a tile while its cloud remains.
    fx_temp.name = "FX_" + Type.ToString();

    ParticleSystem pfx = fx_temp.GetComponent<ParticleSystem>();
    pfx.startLifetime = 1.2f;
    pfx.startSpeed = 0.6f;
    pfx.startDelay = 0.5f;
    // The lifetime, speed and delay are overridden, and the colour keeps its RGB while alpha drops
    // to 0.08.
    pfx.startColor = new Color(pfx.startColor.r, pfx.startColor.g, pfx.startColor.b, 0.08f);

    fx_temp.SetActive(true);

    if(Main.Instance.Player.EnableSound == true)
    {
      AudioSource audio_temp = fx_temp.GetComponent<AudioSource>();
      audio_temp.Play();
    }
    
    // The cloud is handed to the effect as the object to destroy. Damage and turns come from
    // params 2 and 3 at impact time.
    OverTimeEffect over_temp = tile.AddComponent<OverTimeEffect>();
    over_temp.FXToDestroy.Add(fx_temp);
    over_temp.Damage = (int)GetParamValue(2);
    over_temp.NbTurns = (int)GetParamValue(3);

    // Add FX on apply to display flying bubble on tile
    GameObject fx_bubble = GameObject.Instantiate(m_PreloadFX_3);
    fx_bubble.SetActive(false);
    fx_bubble.transform.parent = tile.transform;
    over_temp.FXOnApply = fx_bubble;
  }
}
