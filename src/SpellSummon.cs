/*
 * Picks random board tiles and, after a short delay, turns each one into a goblin champion built
 * from one of the player's unlocked creatures. Cast chooses the tiles and plays a summon effect on
 * each. Update counts m_Timer down from 1 and converts all chosen tiles once it drops below 0.2.
 * The chosen tiles and the creature list are kept in fields so that Update can use what Cast
 * selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpellSummon : SpellData
{
  protected float                     m_Timer = 0f;
  protected List<Tile>                m_InvokedTiles = null;
  protected List<CreatureData>        m_Creatures = null;
  private GameObject                  m_PreloadFX_1 = null;

  public SpellSummon()
    : base(SpellType.SUMMON)
  {
    // Initial capacity only. The list grows if param 1 asks for more than three tiles.
    m_InvokedTiles = new List<Tile>(3);
  }
  public override void Preload()
  {
    if(m_PreloadFX_1 == null)
    {
      m_PreloadFX_1 = (GameObject)GameObject.Instantiate(Resources.Load("MagicEffectsLightningVol01/FX_Prefabs/fx_magic_lightning_summon/fx_magic_lightning_summon_dark2"));
      m_PreloadFX_1.SetActive(false);
    }

    GameObject fx_temp;

    fx_temp = GameObject.Instantiate(m_PreloadFX_1);
    fx_temp.transform.position = new Vector3(0f, -10f, 0f);
    fx_temp.SetActive(true);
    GameObject.Destroy(fx_temp, 1f);
  }
  public override void Unload()
  {
    // Destroy preloaded fxish
    if(m_PreloadFX_1 != null)
    {
      GameObject.Destroy(m_PreloadFX_1);
      m_PreloadFX_1 = null;
    }
  }
  public override bool Cast(bool _Player)
  {
    // Any tiles a previous cast has not converted yet are dropped here.
    m_InvokedTiles.Clear();

    if(_Player == false)
    {
      Debug.LogError("Spell not coded for enemy");
      return false;
    }

    // Select creatures
    m_Creatures = Main.Instance.Player.GetUnlockedCreatures();
    if(m_Creatures.Count < 1)
    {
      // No creatures unlocked !
      Debug.LogError("No unlocked creature!");
      return false;
    }

    // At most 3 * nb_creatures random picks are made. Champion tiles and tiles already picked are
    // skipped but still count, so fewer tiles than requested may be chosen. A value below 1 picks
    // nothing and the cast fails.
    int nb_creatures = (int)GetParamValue(1);

    // Find a free tile
    for(int i = 0;i < (3 * nb_creatures) && m_InvokedTiles.Count < nb_creatures;i++)
    {
      // Any non-champion tile can be picked, whatever its type. The pick is random over
      // Battle.TileGrid, with repeats rejected below.
      int id_case = UnityEngine.Random.Range(0, Battle.TileGrid.Count);
      Tile temp_tile = Battle.TileGrid[id_case];

      if(temp_tile.GetTileType() == ETileType.ENEMY_CHAMPION || temp_tile.GetTileType() == ETileType.GOBLIN_CHAMPION || m_InvokedTiles.Contains(temp_tile))
      {
        // Champ is already here, or is summoned by this cast
        continue;
      }

      m_InvokedTiles.Add(temp_tile);
      
      // Summon the creature
      // Spawn fx
      GameObject fx_temp = GameObject.Instantiate(m_PreloadFX_1);
      fx_temp.transform.parent = temp_tile.gameObject.transform;
      fx_temp.transform.localPosition = new Vector3(0f, TilesFactory.TileSize.y, 0f);
      fx_temp.SetActive(true);
      // The summon effect is parented to the tile and destroyed after 2.5 seconds.
      GameObject.Destroy(fx_temp, 2.5f);
    }

    if(m_InvokedTiles.Count > 0)
    {
      // Conversion happens in Update about 0.8 seconds later, when the timer drops below 0.2.
      m_Timer = 1f;

      return true;
    }

    return false;
  }
  public override void Update()
  {
    if(m_Timer > 0f)
    {
      m_Timer -= Time.deltaTime;
      // The list is cleared after converting, so conversion runs once while the timer keeps
      // falling to zero.
      if(m_InvokedTiles.Count > 0 && m_Timer < 0.2f)
      {
        for(int i = 0; i < m_InvokedTiles.Count; i++)
        {
          Tile invoke_tile = m_InvokedTiles[i];

          // Select creature
          int id_creature = 0;
          if(m_Creatures.Count > 1)
          {
            // Select preferentially first creature (could be soldier)
            id_creature = (int)Mathf.Sqrt((float)(UnityEngine.Random.Range(0, m_Creatures.Count * m_Creatures.Count)));
            if(id_creature >= m_Creatures.Count)
            {
              id_creature = m_Creatures.Count - 1;
            }
          }

          Debug.Log("TODO: revoir les stats des champions Gob");
          // Every summoned tile gets the player's level, a strength of player level plus
          // Battle.BonusStrength, and 3 health. InitMesh is called only after all these fields are
          // set.
          invoke_tile.SetType(ETileType.GOBLIN_CHAMPION);
          invoke_tile.IdGoblin = id_creature;
          invoke_tile.IdHero = -1;
          invoke_tile.SetLevel(Main.Instance.Player.Level);
          invoke_tile.Strength = Main.Instance.Player.Level + Battle.BonusStrength;
          invoke_tile.Health = 3;
          invoke_tile.InitMesh();
        }

        m_InvokedTiles.Clear();
      }
    }
  }
}
