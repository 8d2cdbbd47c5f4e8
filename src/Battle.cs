/*
 * Runs one tile battle as a frame-driven state machine whose data sits almost entirely in static
 * fields, so every method reads and writes the same board, counters and state. Play resets the
 * battle, sizes the enemy group from the player's data and fills TileGrid through BoardInit and
 * TileInit, then leaves the state at READY. A clicked chain, or a spell once its CastSpell timer
 * runs out, goes to ResolveChain, which applies damage and pickups and switches to RESOLVING.
 * Update then drops the kept tiles with MoveColumn and spawns replacements with ReplaceTiles. It
 * waits in MOVING until they settle, lets enemies strike through HeroesAttack, and ends the battle
 * through DisplayScore, ENDGAME and SCORE.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class Battle : MonoBehaviour
{
    /// <summary>
    /// Set in Start; every other member is static and works without it.
    /// </summary>
    public static Battle Instance = null;

    public  static ETileType                PrevTileType;
    /// <summary>
    /// Board ids (line * BoardNbColumns + column) of the tiles in the current chain, read in order
    /// by ResolveChain; both ResolveChain and CancelChain empty it.
    /// </summary>
    public  static List<int>                ClickedTiles    = new List<int>();
    /// <summary>
    /// Relative weights for the random tile type, indexed by ETileType value. TileInit draws
    /// against their sum, and the trailing zero weight is never drawn.
    /// </summary>
    public  static int[]                    Percentages     = { 200, 240, 370, 30, 100, 50, 20, 00 };
    /// <summary>
    /// Sum of Percentages, kept by UpdateProbabilities; it must be refreshed after Percentages
    /// changes, or TileInit draws from the old range.
    /// </summary>
    protected static int                    Probabilities   = 0;
    /// <summary>
    /// Damage the current chain deals to each enemy tile in it; ResolveChain and CancelChain set it
    /// back to 0.
    /// </summary>
    public  static int                      CurrentAttackValue = 0;
    public  static int                      HeartHP;
    public  static int                      Mana;
    public  static bool                     Win             = false;
    public  static int                      EnemyLevel      = 1;
    public  static FriendData               EnemyFriend     = null;
    /// <summary>
    /// Group size at the start of the battle; ResolveChain divides it by EnemiesTierRange to space
    /// out champions.
    /// </summary>
    public  static int                      EnemiesStartingSize = 50;
    /// <summary>
    /// Counts down by one per enemy killed; when it reaches 0 the battle is won.
    /// </summary>
    public  static int                      EnemiesGroupSize    = 50;
    protected static int                    EnemiesTierRange    = 3;
    /// <summary>
    /// Kills left before the next champion is flagged; it can go negative before ResolveChain tops
    /// it up.
    /// </summary>
    protected static int                    NextEnemyChampion   = 0;
    /// <summary>
    /// Set by ResolveChain and consumed by TileInit when the champion tile is placed.
    /// </summary>
    protected static bool                   SpawnEnemyChampion  = false;
    public  static List<CreatureData>       UnlockedCreatures;
    public  static EEnemyChampion           EnemyChampion;

    /// <summary>
    /// Hidden copy, loaded once in BoardInit, that is cloned for every tile, replacements included.
    /// </summary>
    protected static GameObject             TilePrefab      = null;
    public  static Grid<Tile>               TileGrid        = null;
    public  static int                      BoardNbColumns  = 6;
    public  static int                      BoardNbLines    = 6;
    /// <summary>
    /// Gap between tiles as a fraction of the tile size: x across columns, y across lines.
    /// </summary>
    public  static Vector2                  TileMargin      = new Vector2(0.08f, 0.16f);
    /// <summary>
    /// TileDist, BoardHalfSize and BoardPosFineTune are set by BoardInit and reused by
    /// ReplaceTiles, so new tiles line up with the board.
    /// </summary>
    public  static Vector2                  TileDist        = Vector2.zero;
    public  static Vector2                  BoardHalfSize   = Vector2.zero;
    public  static Vector2                  BoardPosFineTune = Vector2.zero;

    /// <summary>
    /// Per column, how many tiles the current chain cleared; RESOLVING spawns that many
    /// replacements. Sized to BoardNbColumns in Start.
    /// </summary>
    protected static int[]                  m_TilesClickedInColumn;
    /// <summary>
    /// Per column, the highest board id the chain cleared, or -1 when none; MoveColumn starts its
    /// walk there.
    /// </summary>
    protected static int[]                  m_TileLowerInColumn;
    /// <summary>
    /// Cleared tiles are destroyed only after the columns are moved, because MoveColumn reads their
    /// Disapear flag through TileGrid.
    /// </summary>
    protected static List<GameObject>       m_TilesToDestroy = new List<GameObject>();
    /// <summary>
    /// Whether the resolving chain ends the turn; MOVING uses it to decide whether HeroesAttack
    /// runs.
    /// </summary>
    protected static bool                   m_EndTurn       = false;
    public    static GameObject             DungeonGround   = null;
    /// <summary>
    /// Spell being cast; it is updated every frame in SPELL and cleared once it resolves.
    /// </summary>
    protected static SpellData              m_CastingSpell  = null;

    public static int                       Gold            = 0;
    public static int                       Score           = 0;
    public static UIBattle                  UIBattle        = null;
    public static int                       BonusStrength   = 0;

    public    static int                    PrevTileNb;

    /// <summary>
    /// Play leaves the battle in READY, and ResolveChain sets RESOLVING. Update moves RESOLVING to
    /// MOVING and MOVING back to READY, and CastSpell goes from READY to SPELL. DisplayScore sets
    /// ENDGAME, after which Update moves to SCORE and then DONE. INVALID means the battle is not
    /// set up, and only Start sets INIT.
    /// </summary>
    public enum EState {
        INVALID = 0,
        INIT,
        READY,
        RESOLVING,
        MOVING,
        SPELL,
        ENDGAME,
        SCORE,
        DONE
    }

    protected static EState     m_State         = EState.INVALID;
    /// <summary>
    /// While true, MOVING never settles back to READY, so neither the win check nor the enemy
    /// attack runs.
    /// </summary>
    public    static bool       PauseEnemyTurn  = false;

    /// <summary>
    /// Tiles given a MoveDown during resolves; MOVING waits until none of them is in
    /// Tile.EState.MOVING, and DestroyTile takes entries out.
    /// </summary>
    protected static List<GameObject>  m_MovingTiles   = new List<GameObject>();
    /// <summary>
    /// Shared by several states. It counts up in RESOLVING and SPELL and counts down from
    /// DisplayScore's value in ENDGAME, and each state's entry point resets it.
    /// </summary>
    protected static float      m_Timer         = 0.0f;
    /// <summary>
    /// How long SPELL waits before resolving, chosen per spell type by CastSpell.
    /// </summary>
    protected static float      m_Duration      = 1.0f;

    protected AudioSource       m_Music;
    /// <summary>
    /// Seconds before the music starts or restarts: 1.5 after Start and 20 after each play.
    /// </summary>
    protected float                    m_MusicDelay = 0.0f;

    /////////////////////////////////////////////////////////[
    public static void UpdateProbabilities()
    {
        // A wrong length is only logged and the sum is still taken; TileInit indexes Percentages
        // by position, so the entries and ETileType values must line up.
        if (Percentages.Length != (int)ETileType.COUNT) {
            Debug.LogError("Invalid Percentages array!!!");
        }

        // Reset first so repeated calls don't add onto an earlier sum; with the shown weights,
        // 200+240+370+30+100+50+20+0 = 1010.
        Probabilities = 0;
        for (int i = 0; i < Percentages.Length; i++) {
            Probabilities += Percentages[i];
        }
    }
    /////////////////////////////////////////////////////////]
    /////////////////////////////////////////////////////////[
    public static int GetTileId( int _Line , int _Column )
    {
        if( _Line >= 0 && _Line < BoardNbLines && _Column >= 0 && _Column < BoardNbColumns )
        {
            return _Line * BoardNbColumns + _Column;
        }

        return -1;
    }
    /////////////////////////////////////////////////////////]

    public static EState State    { get { return m_State; }    }

/////////////////////////////////////////////////////////[
    void Start()
    {
        // Update calls Start again while Main is not ready, so the room objects are hidden again
        // on each attempt.
        Instance = this;

        // Deactivate all room objects
        for (int i = (int) RoomType.INVALID + 1; i < (int)RoomType.COUNT; ++i)
        {
            // for some reason the first letter needs to be in lower case...
            GameObject obj = GameObject.Find("room_" + ((RoomType)i).ToString().ToLower());
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }

        // Returning here leaves m_State at INVALID, which makes Update retry Start every frame.
        if (!Singleton<Main>.Instance.IsReady())
        {
            return;
        }

        m_State = EState.INIT;

        // Init Board
        m_TilesClickedInColumn = new int[BoardNbColumns];
        // Both arrays are sized to the current column count; ResolveChain resets their contents
        // for each chain.
        m_TileLowerInColumn = new int[BoardNbColumns];

        // Must run before Play, whose BoardInit draws tile types against Probabilities.
        UpdateProbabilities();

        DungeonGround = GameObject.Find("board01");

        TilesFactory.Initialize();

        m_Music = gameObject.GetComponent<AudioSource>();

        m_MusicDelay = 1.5f;

        // Play briefly sets INVALID and ends in READY, so the INIT set above does not last.
        Play();
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[

    void Update()
    {
        // Retries a Start that returned early because Main was not ready. Until it is, nothing
        // below runs: the music reads Main's player.
        if (m_State == EState.INVALID)
        {
            if (Singleton<Main>.Instance.IsReady())
            {
                Start();
            }
            else
            {
                return;
            }
        }

        // READY, INIT and DONE have no case here and do no per-frame work.
        switch (m_State)
        {
            ///////////////////////////////////////////////[ ENDGAME
            case EState.ENDGAME:
                // DisplayScore sets the timer to 0.08, so the end panel opens once it drops below
                // zero. Without a UIBattle the state still moves to SCORE.
                if (m_Timer > 0)
                {
                    m_Timer -= Time.deltaTime;
                    if (m_Timer < 0)
                    {
                        if (UIBattle != null)
                        {
                            UIBattle.BattleEndUI.Open();
                        }

                        m_State = EState.SCORE;
                    }
                }
            break;
            ///////////////////////////////////////////////[ SCORE
            case EState.SCORE:
                // Waits for the end panel to close; with no UIBattle the battle stays in SCORE.
                if (UIBattle != null && !UIBattle.BattleEndUI.IsOpened() && !UIBattle.ScoreUI.gameObject.activeSelf)
                {
                    if (TileGrid != null)
                    {
                        // Every grid tile is destroyed before the grid is cleared, so no tile
                        // object outlives the board.
                        foreach (Tile cTile in TileGrid)
                        {
                            DestroyTile(cTile.gameObject);
                        }
                    }

                    TileGrid.Clear();
                    UIBattle.ScoreUI.Open(Win);
                    m_State = EState.DONE;
                }
            break;
            ///////////////////////////////////////////////]
            ///////////////////////////////////////////////[ RESOLVING TILES
            case EState.RESOLVING:
                m_Timer += Time.deltaTime;
                // A quarter-second pause before tiles fall; the state is switched first, so this
                // block runs only once per chain.
                if (m_Timer > 0.25f)
                {
                    m_State = EState.MOVING;

                    for (int column = 0; column < BoardNbColumns; column++)
                    {
                        if (m_TilesClickedInColumn[column] > 0)
                        {
                            MoveColumn(m_TileLowerInColumn[column]);
                            ReplaceTiles(column, m_TilesClickedInColumn[column]);
                        }
                    }

                    // Destroyed only after the moves, since MoveColumn reads these tiles' Disapear
                    // flag.
                    foreach (GameObject tileObj in m_TilesToDestroy)
                    {
                        DestroyTile(tileObj);
                    }
                }
            break;
            ///////////////////////////////////////////////]
            ///////////////////////////////////////////////[ MOVING TILES
            case EState.MOVING:
                {
                    // allSettled stays true only when no listed tile is still in the MOVING state.
                    bool allSettled = true;
                    foreach (GameObject obj in m_MovingTiles)
                    {
                        // Not sure why there might be a null in there, but just in case
                        if (obj != null)
                        {
                            Tile cTile = obj.GetComponent<Tile>();

                            if (cTile != null && cTile.State == Tile.EState.MOVING)
                            {
                                allSettled = false;
                                break;
                            }
                        }
                    }

                    // While paused, the state stays MOVING and this check repeats every frame.
                    if (!PauseEnemyTurn)
                    {
                        if (allSettled)
                        {
                            // Update stuff when the board is not moving anymore
                            foreach (Tile cTile in TileGrid)
                            {
                                // Adjacency is rebuilt only once the board is still, because tiles
                                // have moved during the fall.
                                cTile.UpdateAdjacents();
                                cTile.State = Tile.EState.IDLE;
                            }
                            
                            // The win check runs before enemies attack, so clearing the last enemy
                            // ends the battle with no counter-attack.
                            if (EnemiesGroupSize <= 0)
                            {
                                DisplayScore(true);
                            }
                            else if (m_EndTurn)
                            {
                                // Enemy attacks
                                HeroesAttack();
                            }

                            // HeroesAttack can set ENDGAME through DisplayScore; overwriting it
                            // with READY would keep the battle going.
                            if (m_State != EState.ENDGAME)
                            {
                                m_State = EState.READY;
                            }
                        }
                    }
                }
                break;
            ///////////////////////////////////////////////]
            ///////////////////////////////////////////////[ SPELLS
            case EState.SPELL:
                m_Timer += Time.deltaTime;
                // Non-null here, because CastSpell sets it together with the SPELL state.
                m_CastingSpell.Update();

                if (m_Timer > m_Duration)
                {
                    // ResolveChain switches to RESOLVING, so this runs once per cast; the spell's
                    // EndTurn decides whether enemies attack afterwards.
                    ResolveChain(m_CastingSpell.EndTurn);
                    m_CastingSpell = null;
                }
            break;
            ///////////////////////////////////////////////]
        }

        // Music follows the player's setting each frame; m_MusicDelay counts down only while the
        // music is silent.
        if (Singleton<Main>.Instance.Player.EnableMusic)
        {
            if (!m_Music.isPlaying)
            {
                m_MusicDelay -= Time.deltaTime;

                if (m_MusicDelay < 0.0f)
                {
                    m_Music.Play();
                    m_MusicDelay = 20.0f;
                }
            }
        }
        else
        {
            if (m_Music.isPlaying)
            {
                m_Music.Stop();
                // Zero makes the music start on the first frame after it is enabled again.
                m_MusicDelay = 0;
            }
        }
    }
/////////////////////////////////////////////////////////]

/////////////////////////////////////////////////////////[
    public static void BoardInit()
    {
        // Lays out a full board of new tiles after Play has cleared TileGrid; ClickedTiles is
        // emptied so no old chain points into the new board.
        ClickedTiles.Clear();
        GameObject boardMain = GameObject.Find( "BoardMain" );

        if( TilePrefab == null )
        {
            // The prefab is loaded and instantiated once, then hidden; every later tile clones
            // this hidden copy and activates the clone.
            TilePrefab = (GameObject)Instantiate( Resources.Load( "PrefabTile" ) );
            TilePrefab.SetActive( false );
        }

        // The tile's z extent gives the board depth, because the board lies in the x-z plane.
        Vector2 tileSize = new Vector2( TilesFactory.TileSize.x , TilesFactory.TileSize.z );
        Vector2 dist = new Vector2( tileSize.x  * TileMargin.x , tileSize.y  * TileMargin.y );

        // the board should be centered on the scene first line
        //  taking into account the distorsion was done manually by trying different display size and editing the value
        BoardHalfSize.x = ( BoardNbColumns * tileSize.x + ( BoardNbColumns - 1 ) * dist.x ) * 0.5f;
        // Example: a TileSize.x of 1 gives dist.x = 0.08 and BoardHalfSize.x = (6*1 + 5*0.08)*0.5
        // = 3.2.
        BoardHalfSize.y = ( BoardNbLines * tileSize.y + ( BoardNbLines - 1 ) * dist.y ) * 0.5f;

        BoardPosFineTune = new Vector2(tileSize.x * 0.5f, tileSize.y * 0.2f);
        TileDist = tileSize + dist;

        // We instantiate the tiles and their script for every grid
        for( int Line = 0 ; Line < BoardNbLines ; Line++ )
        {
            float zPos = - BoardHalfSize.y + Line * TileDist.y + BoardPosFineTune.y;

            for( int Column = 0 ; Column < BoardNbColumns ; Column++ )
            {
              // Lines grow along +z and columns along -x. With the numbers above, column 0 sits at
              // x = 3.2 - 0 - 0.5 = 2.7 and column 5 at 3.2 - 5*1.08 - 0.5 = -2.7.
              float xPos = BoardHalfSize.x - Column * TileDist.x - BoardPosFineTune.x;

              GameObject gTile = Instantiate( TilePrefab );
              gTile.SetActive( true );
              gTile.transform.parent  = boardMain.transform;
              gTile.transform.position = new Vector3( xPos , 0.1f , zPos );

              Tile cTile = gTile.GetComponent<Tile>();
              cTile.TileId = GetTileId( Line , Column );
              cTile.Line = Line;
              cTile.Column = Column;
              // Play finds and destroys tiles by this name, so it must stay "Case" followed by the
              // id.
              gTile.name = "Case" + cTile.TileId;
              TileInit( gTile );

              // The grid is set by (column, line) here, but ResolveChain and MoveColumn index it
              // by tile id.
              TileGrid.Set(Column, Line, cTile);

              // A Turn of 1 lets enemy tiles on the first board attack at the first HeroesAttack.
              cTile.Turn = 1;
            }
        }
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[
    private static void TileInit( GameObject _Tile )
    {
        Tile    cTile = (Tile)_Tile.GetComponent( "Tile" );
        // COUNT means not chosen yet; the tutorial distributor can return it, which falls through
        // to the random draw.
        ETileType eType = ETileType.COUNT;
        if (Tutorial.IsFightTutorial())
        {
            eType = Tutorial.TutoTileDistributor();
        }

        if (eType == ETileType.COUNT)
        {
            // In some cases the enemy champion tile can be forced to spawn
            if (SpawnEnemyChampion && UnityEngine.Random.value < 0.5f)
            {
                eType = ETileType.ENEMY_CHAMPION;
                SpawnEnemyChampion = false;
            }
            else
            {
                // Choose a random tile type, weighted by the percentages
                int random = UnityEngine.Random.Range(0, Probabilities);
                int cumul = Percentages[0];
                int index = 0;
                // Walks the running sum until it reaches random. With the shown weights, random
                // 450 passes 200 and 440 and stops at 810, giving index 2, while random 200 stops
                // at once, giving index 0. The sum before the last, zero weight is already 1010,
                // above any draw, so that index is never reached.
                while (cumul < random)
                {
                    ++index;
                    cumul += Percentages[index];
                }

                eType = (ETileType)index;

                // Only logged; the tile keeps this type.
                if (eType == ETileType.ENEMY_CHAMPION)
                {
                    Debug.LogError("Enemy champion found as random");
                }
            
                // No card unlocked => no goblin (easy tiles)
                if (eType == ETileType.GOBLIN_CHAMPION && UnlockedCreatures.Count == 0)
                {
                    eType = ETileType.GOBLIN;
                }
            }
        }

        int Level = Singleton<Main>.Instance.Player.Level;
        cTile.SetType(eType);
        
        // Enemy tiles take the battle's EnemyLevel, and every other tile takes the player's level.
        switch (eType)
        {
            case ETileType.ENEMY:
            case ETileType.ENEMY_CHAMPION:
                cTile.SetLevel(EnemyLevel);
                break;

            default:
                cTile.SetLevel(Level);
                break;
        }

        cTile.IdGoblin = -1;
        cTile.IdHero = -1;

        cTile.InitMesh();
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[
    public static void ResolveChain( bool _EndTurn)
    {
        // Applies the current chain: each clicked tile is damaged or cleared, pickups are summed
        // into mana, health, gold and score, and the RESOLVING phase that Update finishes is
        // armed. Called for chains and after each spell.
        int crystalsCollected = 0;
        int manaGained   = 0;
        int enemiesKilled = 0;
        int goldCollected = 0;
        int scoreGained = 0;

        // State and timer are set first, so Update's 0.25 second pause counts from this call.
        m_State = EState.RESOLVING;
        m_Timer = 0;

        m_EndTurn = _EndTurn;

        for (int i = 0; i < BoardNbColumns; i++)
        {
            m_TilesClickedInColumn[i] = 0;
            // -1 lies below every tile id, so the first cleared tile in a column always replaces
            // it.
            m_TileLowerInColumn[i] = -1;
        }

        m_TilesToDestroy.Clear();

        // Over-time effects apply before the chain's damage, and only on chains that end the turn.
        if (m_EndTurn)
        {
            ApplyOverTimeEffects();
        }

        for (int i = 0; i < ClickedTiles.Count; i++)
        {
            int     Position = ClickedTiles[i];
            // TileGrid is indexed here by tile id.
            Tile    cTile    = TileGrid[Position];
            GameObject gameTile = cTile.gameObject;

            cTile.Clicked = false;

            int Column = cTile.Column;

            switch (cTile.GetTileType())
            {
                case ETileType.GOBLIN:
                case ETileType.GOBLIN_CHAMPION:
                    cTile.Health--;

                    // Goblin tiles lose one health per chain whatever CurrentAttackValue is, and
                    // leave the board only at zero.
                    if (cTile.Health <= 0)
                    {
                        m_TilesClickedInColumn[Column] += 1;
                        if (Position > m_TileLowerInColumn[Column])
                        {
                            m_TileLowerInColumn[Column] = Position;
                        }

                        cTile.Disapear = true;
                        m_TilesToDestroy.Add(gameTile);
                    }

                    break;

                case ETileType.ENEMY:
                case ETileType.ENEMY_CHAMPION:
                        // adding level to enemies strength
                        int killScore = (cTile.Strength + cTile.Health) * EnemyLevel;
                        // killScore uses the health before this hit. Example: strength 3, health 5
                        // and enemy level 2 give 16 score if the enemy dies.
                        cTile.Health -= CurrentAttackValue;

                        if (cTile.Health <= 0)
                        {
                            m_TilesClickedInColumn[Column] += 1;
                            if (Position > m_TileLowerInColumn[Column])
                            {
                                m_TileLowerInColumn[Column] = Position;
                            }
                            cTile.Disapear = true;
                            m_TilesToDestroy.Add(gameTile);
                            scoreGained += killScore;
                            // enemiesKilled drives the group size and the champion countdown.
                            ++enemiesKilled;
                        }
                        else
                        {
                            // A surviving enemy shows the damage as red text that rises 3 units
                            // above the tile.
                            GameObject uObj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Tiles/FloatingText"));
                            TextMesh cText = uObj.GetComponent<TextMesh>();
                            cText.text = "-" + CurrentAttackValue.ToString();
                            cText.color = new Color(1, 0, 0);

                            BallisticMove cMove = uObj.GetComponent<BallisticMove>();
                            cMove.Go(cTile.transform.position, cTile.transform.position + new Vector3(0, 3, 0));
                            cMove.Speed = 4;
                        }

                        break;

                case ETileType.CRISTAL:
                        // Crystal, mana, gold and joker tiles always leave the board when chained.
                        m_TilesClickedInColumn[Column]++;
                        if (Position > m_TileLowerInColumn[Column])
                        {
                            m_TileLowerInColumn[Column] = Position;
                        }
                        
                        crystalsCollected++;

                        m_TilesToDestroy.Add(gameTile);
                        cTile.Disapear = true;
                        break;

                case ETileType.MANA:
                        m_TilesClickedInColumn[Column]++;
                        if (Position > m_TileLowerInColumn[Column])
                        {
                            m_TileLowerInColumn[Column] = Position;
                        }
                        
                        manaGained++;

                        m_TilesToDestroy.Add(gameTile);
                        cTile.Disapear = true;
                        break;

                case ETileType.GOLD:
                        goldCollected += cTile.GetValue();
                        m_TilesClickedInColumn[Column] += 1;
                        
                        if (Position > m_TileLowerInColumn[Column])
                        {
                            m_TileLowerInColumn[Column] = Position;
                        }

                        m_TilesToDestroy.Add(gameTile);
                        cTile.Disapear = true;
                        break;

                case ETileType.JOKER:
                        m_TilesClickedInColumn[Column] += 1;
                        if (Position > m_TileLowerInColumn[Column])
                        {
                            m_TileLowerInColumn[Column] = Position;
                        }

                        m_TilesToDestroy.Add(gameTile);
                        cTile.Disapear = true;
                        break;

                default:
                    // Tiles of any other type stay on the board, and their column counts are
                    // unchanged.
                    Debug.LogError("Tile Type not supported");
                    break;
            }
        }

        // One mana per mana tile, capped at MaxMana.
        Mana += manaGained;

        if (Mana > Singleton<Main>.Instance.Player.MaxMana)
        {
            Mana = Singleton<Main>.Instance.Player.MaxMana;
        }

        if (manaGained > 0)
        {
            SFXBank.PlaySFX("SFXGetMana", 0.1f + UnityEngine.Random.Range(0, 0.1f));
        }

        // Each crystal heals 5% of MaxHealth, truncated after summing. Example: MaxHealth 130 and
        // 3 crystals give (int)(3*130*0.05) = 19, then the result is capped at MaxHealth.
        HeartHP += (int)(crystalsCollected * (float)Singleton<Main>.Instance.Player.MaxHealth * 0.05);

        if (HeartHP > Singleton<Main>.Instance.Player.MaxHealth)
        {
            HeartHP = Singleton<Main>.Instance.Player.MaxHealth;
        }

        if (crystalsCollected > 0)
        {
            SFXBank.PlaySFX("SFXGetLife", 0.1f + UnityEngine.Random.Range(0, 0.1f));
        }

        if (goldCollected > 0)
        {
            Gold += goldCollected;
            SFXBank.PlaySFX("SFXGetGold", 0.1f + UnityEngine.Random.Range(0, 0.1f));
        }

        Score += scoreGained;
        EnemiesGroupSize -= enemiesKilled;

        NextEnemyChampion -= enemiesKilled;

        // Adding the spacing instead of assigning it keeps the overshoot. Example: a start of 50
        // with tier 3 gives a spacing of 16, so at -2 the next champion comes 14 kills later. No
        // champion is flagged once 2 or fewer enemies remain.
        if (NextEnemyChampion <= 0 && EnemiesGroupSize > 2)
        {
            SpawnEnemyChampion = true;
            NextEnemyChampion += EnemiesStartingSize / EnemiesTierRange;
        }

        if (scoreGained > 0)
        {
            SFXBank.PlaySFX("SFXDamageEnemy", 0.1f + UnityEngine.Random.Range(0, 0.1f));
        }

        ClickedTiles.Clear();
        // COUNT and -1 mark that no tile has started the next chain.
        PrevTileType = ETileType.COUNT;
        PrevTileNb = -1;
        CurrentAttackValue = 0;

        // If there is no more enemy left, the player won
        if (EnemiesGroupSize <= 0)
        {
            // Clamped at 0; once the tiles settle, MOVING sees 0 and calls DisplayScore(true).
            EnemiesGroupSize = 0;
            Debug.Log("Gagné !");
        }

        if (UIBattle != null)
        {
            UIBattle.UpdateUI();
        }
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[
    public static void HeroesAttack()
    {
        // Total strength of the enemy tiles that attack this turn.
        int attack = 0;

        foreach (Tile cTile in TileGrid)
        {
            if (cTile.GetTileType() == ETileType.ENEMY || cTile.GetTileType() == ETileType.ENEMY_CHAMPION)
            {
                // Tiles flagged Disapear neither attack nor count turns.
                if (!cTile.Disapear)
                {
                    // An enemy attacks only while its Turn is above 0, and every call adds one to
                    // it.
                    if (cTile.Turn > 0)
                    {
                        attack += cTile.Strength;
                        cTile.Attack();
                    }

                    cTile.Turn++;
                }
            }
        }

        if (attack > 0)
        {
            HeartHP -= attack;

            // Health floors at 0 and the battle is lost; DisplayScore switches to ENDGAME, which
            // MOVING then keeps.
            if (HeartHP <= 0)
            {
                HeartHP = 0;
                DisplayScore( false );
            }

            SFXBank.PlaySFX("SFXDamagePlayer", 0.15f);
        }

        if (UIBattle != null)
        {
            UIBattle.UpdateUI();
        }
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[
    public static void CancelChain()
    {
        // Reset tiles that were clicked
        int passesLeft = BoardNbLines * BoardNbLines * 2;
        // Each pass unclicks the first entry in ClickedTiles. The cap (72 passes on a 6-line
        // board) ends the loop even if Unclick leaves the list unchanged, and Clear then empties
        // it.
        while (ClickedTiles.Count > 0 && passesLeft > 0)
        {
            --passesLeft;
            TileGrid[ClickedTiles[0]].Unclick();
        }

        ClickedTiles.Clear();
        CurrentAttackValue = 0;
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[
    private static void ApplyOverTimeEffects()
    {
        // Every tile that has an OverTimeEffect component applies it once per turn-ending chain.
        foreach (Tile cTile in TileGrid)
        {
            GameObject gameTile = cTile.gameObject;
            OverTimeEffect cot = gameTile.GetComponent<OverTimeEffect>();
            if (cot != null)
            {
                cot.Apply();
            }
        }
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[
    private static void MoveColumn( int _id )
    {
        // Walks UpperCenter links from the column's highest cleared id until -1. movesDown starts
        // at 1 for the start tile and grows with each cleared tile passed, so each kept tile moves
        // by the number of cleared tiles met before it. Example: start cleared, then kept,
        // cleared, kept gives moves of 1 and 2. predecessors counts the kept tiles already moved.
        Tile actualTile = TileGrid[_id];
        int movesDown = 1;
        int predecessors = 0;
        while ( actualTile.UpperCenter != -1 )
        {
            actualTile = TileGrid[actualTile.UpperCenter];
            if ( actualTile.Disapear )
            {
                movesDown++;
            }
            else
            {
                actualTile.MoveDown(movesDown, predecessors);
                ++predecessors;
                // Keeps each tile listed only once in m_MovingTiles.
                if (!m_MovingTiles.Contains(actualTile.gameObject))
                {
                m_MovingTiles.Add(actualTile.gameObject);
                }
            }

        }
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[
    private static void ReplaceTiles(int _Column, int _Moves)
    {
        GameObject boardMain = GameObject.Find("BoardMain");

        for (int i = 0; i < _Moves; i++)
        {
            int nLine = i - _Moves;
            GameObject gTile = Instantiate(TilePrefab);

            gTile.SetActive(true);

            Tile cTile = gTile.GetComponent("Tile") as Tile;

            gTile.transform.parent = boardMain.transform;
            // Same position formula as BoardInit, so the new tiles line up with their column.
            gTile.transform.position = new Vector3(-_Column * TileDist.x + BoardHalfSize.x - BoardPosFineTune.x,
                                          0.1f,
                                          nLine * TileDist.y - BoardHalfSize.y + BoardPosFineTune.y);

            cTile.Line = nLine;
            cTile.Column = _Column;
            // GetTileId would return -1 for the negative line, so the id is taken _Moves lines
            // further on.
            cTile.TileId = GetTileId(nLine + _Moves, cTile.Column);
            gTile.name = "Case_Tmp_" + GetTileId( nLine + _Moves , cTile.Column );

            // Typed like any new tile, so a pending champion flag can place the champion here.
            TileInit(gTile);


            // Moves by _Moves lines; BoardNbLines - _Moves is the number of kept tiles in the
            // column, passed as the predecessor count.
            cTile.MoveDown(_Moves, BoardNbLines - _Moves);
            if (!m_MovingTiles.Contains(gTile))
            {
                m_MovingTiles.Add(gTile);
            }
        }
    }
/////////////////////////////////////////////////////////]

/////////////////////////////////////////////////////////[
    public static void DestroyTile(GameObject _Object)
    {
        // Drops the tile from m_MovingTiles before Unity destroys the object.
        m_MovingTiles.Remove(_Object);
        Destroy(_Object);
    }
/////////////////////////////////////////////////////////]

/////////////////////////////////////////////////////////[
    public static void DisplayScore( bool _Win )
    {
        // Also records the result in the player's WinCounter and stats, and counts the fight for a
        // friend opponent.
        m_State = EState.ENDGAME;

        // Wait 0.08 seconds for impact effects
        m_Timer = 0.08f;
        Win = _Win;

        PlayerData cPlayer = Singleton<Main>.Instance.Player;

        if (!_Win)
        {
            // WinCounter is a streak that feeds EnemyLevel in Play. A loss cuts a positive streak
            // to a third with integer division (7 becomes 2, 2 becomes 0) and lowers zero or less
            // by one (0 becomes -1).
            if (cPlayer.WinCounter > 0)
            {
                cPlayer.WinCounter /= 3;
            }
            else
            {
                cPlayer.WinCounter--;
            }

            cPlayer.Stats.AddLost();
        }
        else
        {
            // A win after a losing streak restarts at 0 rather than 1.
            if (cPlayer.WinCounter < 0)
            {
                cPlayer.WinCounter = 0;
            }
            else
            {
                cPlayer.WinCounter++;
            }

            cPlayer.Stats.AddWin();
            // Set to this battle's level, with no comparison to an earlier value.
            cPlayer.Stats.BestEnemyLevel = EnemyLevel;
        }

        // Update stats
        if (EnemyFriend != null)
        {
            EnemyFriend.PlayerFights++;
            if (_Win)
            {
                EnemyFriend.PlayerWins++;
            }
        }
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[
    static public void CastSpell(SpellData _Spell, bool _Player)
    {
        // Only allowed from READY; otherwise the call is logged and does nothing, and no mana is
        // spent.
        if (m_State == EState.READY)
        {
            m_CastingSpell = _Spell;
            m_State = EState.SPELL;
            m_Timer = 0.0f;

            // Cast runs before any cost is paid. Its result decides whether mana is spent, and
            // only a player's cast pays.
            bool usesMana = _Spell.Cast(_Player);

            if (_Player && usesMana)
            {
                Mana -= _Spell.GetManaCost();

                // Track spell calls for analytics
                PlayerStats.EventCastSpell(_Spell);
            }

            // m_Duration is how long SPELL waits before ResolveChain runs.
            switch (_Spell.Type)
            {
                case SpellType.FIREBALL:
                    m_Duration = 1.5f;
                    break;

                case SpellType.LIFELEECH:
                    m_Duration = 2.0f;
                    break;

                case SpellType.SUMMON:
                    m_Duration = 2.5f;
                    break;

                default:
                    m_Duration = 1.0f;
                    break;
            }

            if (UIBattle != null)
            {
                UIBattle.UpdateUI();
            }
        }
        else
        {
            Debug.LogError("Trying to cast a spell while Battle not ready");
        }
    }
/////////////////////////////////////////////////////////]
/////////////////////////////////////////////////////////[
    static private FriendData RandomFriendFight()
    {
        // Returns a confirmed friend as the opponent, or null when there are no friends, the
        // chance roll blocks the fight, or no friend is confirmed.
        PlayerData cPlayer = Singleton<Main>.Instance.Player;

        if (cPlayer.Friends != null)
        {

            float fight_chance = 0.9f - cPlayer.Friends.Count * 0;
            if (fight_chance < 0.8f)
            {
                fight_chance = 0.8f;
            }

            // Evaluate fight chance
            if (UnityEngine.Random.Range(0.0f, 1.0f) < fight_chance)
            {
                return null;
            }

            List<FriendData> lConfirmedFriends = new List<FriendData>();

            foreach (FriendData cFriend in cPlayer.Friends)
            {
                if (cFriend.Confirmed)
                {
                    lConfirmedFriends.Add(cFriend);
                }
            }

            if (lConfirmedFriends.Count > 0)
            {
                int friendIndex = UnityEngine.Random.Range(0, lConfirmedFriends.Count);
                return lConfirmedFriends[friendIndex];
            }
        }

        return null;
    }

    // Sets up the enemy data for the current battle
    /////////////////////////////////////////////////////////]
    /////////////////////////////////////////////////////////[
    public static void Play()
    {
        // INVALID during setup; READY is set only at the end, once the board exists.
        m_State = EState.INVALID;
        m_Timer = 0.0f;
        m_EndTurn = false;
        m_CastingSpell = null;
        Win = false;
        EnemyFriend = null;

        // The grid object is reused across battles and only cleared.
        if (TileGrid == null)
        {
            TileGrid = new Grid<Tile>(BoardNbColumns, BoardNbLines);
        }
        else
        {
            TileGrid.Clear();
        }

        // Finds the previous tiles by BoardInit's "Case" names and destroys them.
        for (int i = 0; i < BoardNbColumns * BoardNbLines; i++)
        {
            GameObject tile = GameObject.Find("Case" + i);
            if (tile != null)
            {
                DestroyTile(tile);
            }
        }

        m_MovingTiles.Clear();
        ClickedTiles.Clear();


        // Player data setup
        PrevTileType = ETileType.COUNT;
        PlayerData cPlayer = Singleton<Main>.Instance.Player;
        // The training room level counts twice: as BonusStrength and as part of the enemy level
        // below.
        BonusStrength = cPlayer.GetRoomData(RoomType.TRAINING).m_Level;

        CurrentAttackValue = 0;
        HeartHP = cPlayer.MaxHealth;
        UnlockedCreatures = cPlayer.GetUnlockedCreatures();

        // Enemy level evaluation
        float npcLevel = BonusStrength * 0.08f +
                         cPlayer.GetRoomData(RoomType.LIBRARY).m_Level * 0.07f +
                         cPlayer.GetRoomData(RoomType.LAIR).m_Level * 0.08f +
                         cPlayer.GetRoomData(RoomType.HEART).m_Level * 0.07f +
                         cPlayer.WinCounter * 0.4f;

        // Example: training 2, library 1, lair 1, heart 1 and WinCounter 0 give
        // 0.16+0.07+0.08+0.07 = 0.38, and at player level 5 that is (int)(1.9+0.5) = 2. A negative
        // WinCounter can pull the result to 0 or below, hence the floor at 1.
        EnemyLevel = (int)(npcLevel * cPlayer.Level + 0.5f);
        if (EnemyLevel <= 0)
        {
            EnemyLevel = 1;
        }

        // the tutorial fight is against an enemy of level 1
        if (Tutorial.IsFightTutorial())
        {
            EnemyLevel = 1;
        }

        SpawnEnemyChampion = false;

        // Below player level 3 the champion is always KNIGHT, and no friend fight is rolled.
        if (cPlayer.Level < 3)
        {
            EnemyChampion = EEnemyChampion.KNIGHT;
        }
        else
        {
            // The exclusive int bound yields only the values 0, 1 and 2 of EEnemyChampion.
            EnemyChampion = (EEnemyChampion)UnityEngine.Random.Range(0, 3);
            EnemyFriend = RandomFriendFight();
        }

        // Evaluate the enemy group size at the beginning of the battle
        if (Tutorial.IsFightTutorial())
        {
            EnemiesStartingSize = 20;
        }
        else
        {
            // Integer math: level 2 gives 19+3 = 22 and level 5 gives 19+7 = 26; the size is
            // capped at 100.
            EnemiesStartingSize = 19 + EnemyLevel * 3 / 2;
            if (EnemiesStartingSize > 100)
            {
                EnemiesStartingSize = 100;
            }
        }
        EnemiesGroupSize = EnemiesStartingSize;

        int champMin = 2;
        // champMax is 4 plus one per 5 enemy levels, capped at 8, and the exclusive bound makes
        // the tier 2 to champMax-1. Example: level 2 gives champMax 4 and a tier of 2 or 3, so
        // with 22 enemies the first champion is flagged after 11 or 7 kills.
        int champMax = 4 + EnemyLevel / 5;
        if (champMax > champMin + 6)
        {
            champMax = champMin + 6;
        }

        EnemiesTierRange = UnityEngine.Random.Range(champMin, champMax);
        NextEnemyChampion = EnemiesGroupSize / EnemiesTierRange;

        // no further champion spawns during the tutorial
        if (Tutorial.IsFightTutorial())
        {
            NextEnemyChampion = EnemiesGroupSize * 2;
        }

        Mana = cPlayer.MaxMana;
        Gold = 0;
        Score = 0;

        // Must follow the enemy setup above, since TileInit reads EnemyLevel, UnlockedCreatures
        // and the champion flag.
        BoardInit();

        if (UIBattle != null)
        {
            UIBattle.SetupUI();
        }

        m_State = EState.READY;
    }
    /////////////////////////////////////////////////////////]
}
