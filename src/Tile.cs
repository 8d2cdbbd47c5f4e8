/*
 * Represents one cell of the match board: it holds the token's type, level and rolled stats,
 * builds the token's mesh and stat counters, and animates its falls and its fade-out. SetType and
 * SetLevel must come before InitMesh, which rolls the stats, spawns the mesh and leaves the tile
 * IDLE. Click and Unclick grow and shrink the selection chain, which lives in static Battle
 * fields: ClickedTiles, PrevTileType, PrevTileNb and CurrentAttackValue. MoveDown starts a fall
 * that Update advances each frame; when the fall ends, the tile re-registers under its new id in
 * Battle.TileGrid. Setting Disapear starts a fade that Update also drives.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tile : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of the emissive fade that Update runs once Disapear has been set.
    /// </summary>
    public const float DISAPEAR_DURATION = 0.25f;
    /// <summary>
    /// Wait per tile in seconds before a fall begins. MoveDown multiplies it by the number of
    /// predecessors, so 3 predecessors wait 0.09 s.
    /// </summary>
    protected const float MOVE_DELAY = 0.03f;
    /// <summary>
    /// Shader looked up by name and put on every material when the tile starts to disappear.
    /// </summary>
    private const string DisapearShader = "Mobile/Particles/VertexLit Blended";

    /// <summary>
    /// InitMesh leaves a tile IDLE. MoveDown switches to MOVING only from IDLE, and Update sets
    /// MOVED on arrival. Disapear sets DISAPEAR, and DestroyMesh sets INVALID.
    /// </summary>
    public enum EState
    {
        INVALID,
        IDLE,
        MOVING,
        MOVED,
        DISAPEAR
    };

    public EState State;

    /// <summary>
    /// World distance left in the current fall. Update subtracts each frame's step until it reaches
    /// zero.
    /// </summary>
    public float MoveDistance = 0.0f;
    /// <summary>
    /// Ids of the surrounding cells, rebuilt by UpdateAdjacents. Click accepts a follow-up tile
    /// only if the previous tile's id is in this list.
    /// </summary>
    public List<int> AdjacentSquares = new List<int>();

    public int TileId;
    public int Line;
    public int Column;
    /// <summary>
    /// Number of lines the current fall covers; it is added to Line when the fall ends.
    /// </summary>
    protected int m_MoveLines;

    public bool m_Clicked;
    public bool Clicked
    {
        get { return m_Clicked; }
        set
        {
            // The animator is only touched on a real change, so setting the same value twice does
            // not replay TokenDown.
            if (m_Animator != null && m_Clicked != value)
            {
                m_Animator.SetBool("selected", value);
                if (value == false)
                {
                    m_Animator.Play("TokenDown");
                }
            }

            m_Clicked = value;
        }
    }
   
    public int Turn;

    #region Mesh

    protected GameObject m_GraphTile = null;
    protected Animator m_Animator = null;

    /// <summary>
    /// Stays COUNT until SetType is called. InitMesh on a tile still at COUNT reaches the default
    /// branch and logs an error.
    /// </summary>
    public ETileType m_TileType = ETileType.COUNT;
    protected int m_Strength = -1;
    protected int m_Health = -1;
	private int m_Value = -1;
    private int m_Level = -1;

    /// <summary>
    /// For champions, this is an index into Battle.UnlockedCreatures; for plain goblins, it is
    /// passed straight to the mesh factory. -1 means no choice has been made yet.
    /// </summary>
    public int IdGoblin = -1;
    public int IdHero = -1;

	protected GameObject DeathIcon = null; // Death icon display when a monster is killed
    protected TextMesh TextStrengthCount = null; // Text used for counting energy or life
    protected TextMesh TextHealthCount = null; // Text used for counting energy or life

    protected UVScroll FXAttack;

    /// <summary>
    /// Local offsets of the counters on the mesh. Goblin and hero meshes use different spots, and
    /// the eps values shift a counter right when it shows two digits.
    /// </summary>
    protected static Vector3 coordStrGoblin = new Vector3(0.3947f, -0.177f, 0.2194f);
    protected const float epsStrAtandAddGoblin = 0.05f;
    protected static Vector3 coordEnergy = new Vector3(-0.273f, -0.177f, 0.2194f);
    protected static Vector3 coordTierGoblin = new Vector3(0.409f, 0.446f, 0.2194f);
    protected static Vector3 coordStrHero = new Vector3(0.415f, -0.211f, 0.195f);
    protected const float epsStrAtkAndAddHero = 0.05f;
    protected static Vector3 coordHealth = new Vector3(-0.262f, -0.211f, 0.195f);
    protected const float epsLifeAdd = 0.05f;
    protected static Vector3 coordTierHero = new Vector3(0.419f, 0.481f, 0.182f);
    protected static Color ColorLevel = new Color(0f, 0f, 0f);
    protected static Color ColorStr = new Color(0f, 0f, 0f);
    protected static Color ColorLife = new Color(0f, 0f, 0f);
	
	public int Strength
	{
		get { return m_Strength; }
        set
        {
			// Values below 1 are raised to 1, so a roll of 0 or a negative bonus still shows 1.
			m_Strength = value;
			if(m_Strength < 1)
			{
				m_Strength = 1;
			}
            if (TextStrengthCount != null)
            {
                TextStrengthCount.text = m_Strength.ToString();
            }
        }
	}
    public int Health
    {
        get { return m_Health; }
        set
        {
            m_Health = value;
            // Negative health is stored, but the counter keeps its last text.
            if (m_Health >= 0)
            {
                if (TextHealthCount != null)
                {
                    TextHealthCount.text = m_Health.ToString();
                }
            }
        }
    }
    /// <summary>
    /// Ids of the eight neighbours, computed through Battle.GetTileId from the current Line and
    /// Column. Line changes only when a fall ends.
    /// </summary>
    public int UpperLeft { get { return Battle.GetTileId(Line - 1, Column - 1); } }
    public int UpperCenter { get { return Battle.GetTileId(Line - 1, Column + 0); } }
    public int UpperRight { get { return Battle.GetTileId(Line - 1, Column + 1); } }
    public int LeftMiddle { get { return Battle.GetTileId(Line + 0, Column - 1); } }
    public int RightMiddle { get { return Battle.GetTileId(Line + 0, Column + 1); } }
    public int DownLeft { get { return Battle.GetTileId(Line + 1, Column - 1); } }
    public int DownCenter { get { return Battle.GetTileId(Line + 1, Column + 0); } }
    public int DownRight { get { return Battle.GetTileId(Line + 1, Column + 1); } }
    protected float MoveAccel = 30.0f; // vitesse au carre
    protected float MoveSpeed = 3.0f; // vitesse au depart
    protected float m_Speed; // speed of the current fall
    protected float MoveMaxSpeed = 20.0f; // vitesse maximale
    protected float m_Timer = 0.0f;

    /// <summary>
    /// Neighbours are computed once at start, so Line and Column must already be set by then.
    /// </summary>
    void Start()
    {
        UpdateAdjacents();
    }

    void Update()
    {
        // While MOVING, m_Timer first counts down the wait set by MoveDown; the tile does not move
        // until it reaches zero.
        if (State == EState.MOVING)
        {
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0)
            {
                // Speed starts at MoveSpeed on each fall (MoveDown) and grows by MoveAccel per
                // second up to MoveMaxSpeed.
                m_Speed = m_Speed + MoveAccel * Time.deltaTime;
                if (m_Speed > MoveMaxSpeed) { m_Speed = MoveMaxSpeed; } // vitesse maximale
                float dx = m_Speed * Time.deltaTime;
                // The last step is clipped to the remaining distance so the tile lands exactly. It
                // then takes its new line, id and name and writes itself into Battle.TileGrid at
                // that id.
                if (dx >= MoveDistance)
                {
                    dx = MoveDistance;
                    State = EState.MOVED;
                    Line += m_MoveLines;
                    TileId = Battle.GetTileId(Line, Column);
                    name = "Case" + TileId;
                    Battle.TileGrid[TileId] = this;
                }
                // Translate works in local space by default, so the fall follows the tile's own z
                // axis.
                Vector3 dir = new Vector3(0, 0, 1);
                MoveDistance -= dx;
                transform.Translate(dx * dir);
            }
        }

        // Here m_Timer counts up from the 0 set by Disapear, and the emissive colour fades from 1
        // to 0. At 0.1 s, val is 1 - 0.1/0.25 = 0.6. After 0.25 s, nothing more changes.
        if (State == EState.DISAPEAR && m_GraphTile!=null)
        {
            m_Timer += Time.deltaTime;
            if (m_Timer < DISAPEAR_DURATION)
            {
                MeshRenderer meshRenderer = m_GraphTile.GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    float val = 1.0f - m_Timer / DISAPEAR_DURATION;
                    for (int i = 0; i < meshRenderer.materials.Length; i++)
                    {
                        meshRenderer.materials[i].SetColor("_Emissive", new Color(val, val, val, val));
                    }
                }
            }
        }

        // While an enemy is selected, it shows the death icon if the chain's summed attack reaches
        // its health. With health 5, attack 6 shows the icon and attack 4 hides it. The check runs
        // every frame, so it follows the chain as tiles are added or removed.
        if (Clicked)
        {
            if (m_TileType == ETileType.ENEMY || m_TileType == ETileType.ENEMY_CHAMPION)
            {
                if (m_Health <= Battle.CurrentAttackValue)
                {
                    DeathIcon.SetActive(true);
                }
                else
                {
                    DeathIcon.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Drops the current graphics so that InitMesh can rebuild them. FXAttack was looked up on
    /// m_GraphTile, so only the reference is cleared.
    /// </summary>
    public void DestroyMesh()
    {
        Destroy(m_GraphTile);
		Destroy(DeathIcon);
        FXAttack = null;
        State = EState.INVALID;
    }

    /// <summary>
    /// Rolls stats from m_TileType and m_Level. The int overload of Random.Range excludes its upper
    /// bound.
    /// </summary>
    private void SetupStats()
    {
        switch (m_TileType)
        {
            case ETileType.GOBLIN:
                // At level 3 the bound is 3*2/3+2 = 4, so strength is 1..3 plus
                // Battle.BonusStrength, and health is 1 or 2.
                Strength = UnityEngine.Random.Range(1, m_Level * 2 / 3 + 2) + Battle.BonusStrength;
                Health = UnityEngine.Random.Range(1, 3);
                break;
            case ETileType.GOBLIN_CHAMPION:
                Debug.Log("TODO: revoir les stats des champions Gob");
                // At level 6 the minimum is 2+3 = 5 and the bound is 6*2/3+2 = 6, so strength is 5
                // before the bonus. Health is 2..4.
                Strength = UnityEngine.Random.Range(2 + m_Level/2, m_Level * 2 / 3 + 2) + Battle.BonusStrength; 
                Health = UnityEngine.Random.Range(2, 5);
                break;
            case ETileType.ENEMY:
                // Stats depend on the current kind of enemy champion. A level 10 knight gets
                // strength 9..11 and health 10 + 30/30 = 11. The /30 terms use integer division,
                // so the knight's health bonus is 0 below level 10.
                if (Battle.EnemyChampion == EEnemyChampion.KNIGHT)
                {
                    Strength = UnityEngine.Random.Range(m_Level - 1, m_Level + 2);
                    Health = m_Level + (m_Level * 3) / 30;
                }
                if (Battle.EnemyChampion == EEnemyChampion.MAGE)
                {
                    Strength = UnityEngine.Random.Range(m_Level - 1, m_Level + 2) + (m_Level * 3) / 30;
                    Health = m_Level;
                }
                if (Battle.EnemyChampion == EEnemyChampion.THIEF)
                {
                    Strength = UnityEngine.Random.Range(m_Level - 1, m_Level + 2) + (m_Level * 2) / 30;
                    Health = m_Level + (m_Level * 2) / 30;
                }
                break;
            case ETileType.ENEMY_CHAMPION:
                // Champion stats are fixed by level. A level 15 mage gets strength 15 + 60/30 = 17
                // and health 15.
                if (Battle.EnemyChampion == EEnemyChampion.KNIGHT)
                {
                    Strength = m_Level + (m_Level * 2) / 30;
                    Health = m_Level + (m_Level * 3) / 30;
                }
                if (Battle.EnemyChampion == EEnemyChampion.MAGE)
                {
                    Strength = m_Level + (m_Level * 4) / 30;
                    Health = m_Level;
                }
                if (Battle.EnemyChampion == EEnemyChampion.THIEF)
                {
                    Strength = m_Level + (m_Level * 3) / 30;
                    Health = m_Level + (m_Level * 2) / 30;
                }
                break;
            case ETileType.GOLD:
				// Gold value is 1 or 2, and InitMesh picks the gold mesh from it.
				SetValue(UnityEngine.Random.Range(1, 3));
                break;
            case ETileType.JOKER:
                break;
            case ETileType.CRISTAL:
                break;
            case ETileType.MANA:
                break;
            default:
                Debug.LogError("Tile Type not supported");
                break;
        }

        // In the fight tutorial, health is forced to 1 after any roll above.
        if (Tutorial.IsFightTutorial())
        {
            Health = 1;
        }
    }

    /// <summary>
    /// The order matters. The old graphics are dropped first, and stats are rolled before the
    /// counters are built, because each counter shows its value and is shifted when the value has
    /// two digits.
    /// </summary>
    public void InitMesh()
    {
        DestroyMesh();

        SetupStats();

        Vector3 offset = new Vector3(0, 0, 0);
        switch (m_TileType)
        {
            case ETileType.GOBLIN:
                m_GraphTile = TilesFactory.GetTileMesh(m_TileType, IdGoblin);
                m_GraphTile.transform.parent = gameObject.transform;
                m_GraphTile.transform.localPosition = new Vector3(0, 0, 0);

                offset = coordStrGoblin;
                // A value of 10 or more moves the counter right by the eps amount.
                if (m_Strength >= 10)
                {
                    offset += new Vector3(epsStrAtandAddGoblin, 0, 0);
                }
                TextStrengthCount = TilesFactory.AddCounter(m_GraphTile, offset, m_Strength.ToString(), ColorStr);
                TextStrengthCount.name = "Str";

                offset = coordEnergy;
                if (m_Health >= 10)
                {
                    offset += new Vector3(epsLifeAdd, 0, 0);
                }
                TextHealthCount = TilesFactory.AddCounter(m_GraphTile,offset, m_Health.ToString(), ColorLife);
                TextHealthCount.name = "Life";
                break;
            // An IdGoblin already in range is kept; only an out-of-range one is rolled below. The
            // mesh and the sounds come from that creature's Type, not from the index itself.
            case ETileType.GOBLIN_CHAMPION:
                // L'IdGoblin est transmis en paramètre de la fonction, on ne regénère pas l'aléatoire
                if (IdGoblin < 0 || IdGoblin >= Battle.UnlockedCreatures.Count)
                {
                    int nbUnlockedCreatures = Battle.UnlockedCreatures.Count;

                    if (nbUnlockedCreatures == 0)
                    {
                        Debug.LogError("No Unlocked champions!!!");
                    }

                    // Weighted pick. Squaring the range then taking the square root favours higher
                    // indices. With 4 unlocked creatures, roll is in 0..15 and its root is
                    // 0..3, and index 3 takes 7 of the 16 values. The root can't reach Count, so
                    // the check below never fires.
                    int roll = UnityEngine.Random.Range(0, (nbUnlockedCreatures * nbUnlockedCreatures));
                    IdGoblin = (int)Mathf.Sqrt(roll);
                    if (IdGoblin == Battle.UnlockedCreatures.Count)
                        IdGoblin--;
                }
                    
                m_GraphTile = TilesFactory.GetTileMesh(m_TileType, (int)Battle.UnlockedCreatures[IdGoblin].Type);
                m_GraphTile.transform.parent = gameObject.transform;
                m_GraphTile.transform.localPosition = new Vector3(0, 0, 0);

                offset = coordStrGoblin;
                if (m_Strength >= 10)
                {
                    offset += new Vector3(epsStrAtandAddGoblin, 0, 0);
                }

                TextStrengthCount = TilesFactory.AddCounter(m_GraphTile, offset, m_Strength.ToString(), ColorStr);
                TextStrengthCount.name = "Str";

                offset = coordEnergy;
                if (m_Health >= 10)
                {
                    offset += new Vector3(epsLifeAdd, 0, 0);
                }

                TextHealthCount = TilesFactory.AddCounter(m_GraphTile,offset, m_Health.ToString(), ColorLife);
                TextHealthCount.name = "Life";

                SFXBank.PlaySFX("SFXAppear" + Battle.UnlockedCreatures[IdGoblin].Type.ToString());
                break;
            case ETileType.ENEMY:
                m_GraphTile = TilesFactory.GetTileMesh(m_TileType, IdHero);
                m_GraphTile.transform.parent = gameObject.transform;
                m_GraphTile.transform.localPosition = new Vector3(0, 0, 0);

                offset = coordStrHero;
                if (m_Strength >= 10)
                {
                    offset += new Vector3(epsStrAtkAndAddHero, 0, 0);
                }

                TextStrengthCount = TilesFactory.AddCounter(m_GraphTile, offset, m_Strength.ToString(), ColorStr);
                TextStrengthCount.name = "Str";

                offset = coordHealth;
                if (m_Health >= 10)
                {
                    offset += new Vector3(epsLifeAdd, 0, 0);
                }

                TextHealthCount = TilesFactory.AddCounter(m_GraphTile, offset, m_Health.ToString(), ColorLife);
                TextHealthCount.name = "Life";

                // Add death icon
                DeathIcon = GameObject.Instantiate(GameObject.Find("ico_death"));
                // The template's local position is read before reparenting and restored
                // afterwards, because reparenting keeps the world position. This way the clone
                // sits on this mesh at the template's local offset.
                Vector3 localPosSad = DeathIcon.transform.localPosition;
                DeathIcon.transform.parent = m_GraphTile.transform;
                DeathIcon.transform.localPosition = localPosSad;
                DeathIcon.SetActive(false);

                // The attack effect stays hidden until Attack turns it on.
                FXAttack = UnityTools.FindChildComponentdByName<UVScroll>(m_GraphTile, "fx_attack");
                if (FXAttack != null) FXAttack.gameObject.SetActive(false);

                break;
            case ETileType.ENEMY_CHAMPION:
                // The mesh and the appear sound come from Battle.EnemyChampion, so every enemy
                // champion in a battle shares one look.
                m_GraphTile = TilesFactory.GetTileMesh(m_TileType, (int)Battle.EnemyChampion);
                
                SFXBank.PlaySFX("SFXAppear" + Battle.EnemyChampion.ToString());
                m_GraphTile.transform.parent = gameObject.transform;
                m_GraphTile.transform.localPosition = new Vector3(0, 0, 0);

                offset = coordStrHero;
                if (m_Strength >= 10)
                {
                    offset += new Vector3(epsStrAtkAndAddHero, 0, 0);
                }

                TextStrengthCount = TilesFactory.AddCounter(m_GraphTile, offset, m_Strength.ToString(), ColorStr);
                TextStrengthCount.name = "Str";

                offset = coordHealth;
                if (m_Health >= 10)
                {
                    offset += new Vector3(epsLifeAdd + 0.005f, 0, 0);
                }

                TextHealthCount = TilesFactory.AddCounter(m_GraphTile, offset, m_Health.ToString(), ColorLife);
                TextHealthCount.name = "Life";
				
                // Add death icon
                DeathIcon = GameObject.Instantiate(GameObject.Find("ico_death"));
                Vector3 championLocalPosSad = DeathIcon.transform.localPosition;
                DeathIcon.transform.parent = m_GraphTile.transform;
                DeathIcon.transform.localPosition = championLocalPosSad;
                DeathIcon.SetActive(false);

                break;
            case ETileType.GOLD:
                // Value 2 uses mesh 0, and value 1 uses mesh 1.
                if (m_Value > 1)
                { 
                    m_GraphTile = TilesFactory.GetTileMesh(m_TileType,0);
                }
                else 
                { 
                    m_GraphTile = TilesFactory.GetTileMesh(m_TileType,1);
                }
                m_GraphTile.transform.parent = gameObject.transform;
                m_GraphTile.transform.localPosition = new Vector3(0, 0, 0);
               
                break;
            case ETileType.JOKER:
                // Joker, crystal and mana each have a single mesh, requested with -1.
                m_GraphTile = TilesFactory.GetTileMesh(m_TileType,-1);
                m_GraphTile.transform.parent = gameObject.transform;
                m_GraphTile.transform.localPosition = new Vector3(0, 0, 0);
                break;
            case ETileType.CRISTAL:
                m_GraphTile = TilesFactory.GetTileMesh(m_TileType,-1);
                m_GraphTile.transform.parent = gameObject.transform;
                m_GraphTile.transform.localPosition = new Vector3(0, 0, 0);
                break;
            case ETileType.MANA:
                m_GraphTile = TilesFactory.GetTileMesh(m_TileType,-1);
                m_GraphTile.transform.parent = gameObject.transform;
                m_GraphTile.transform.localPosition = new Vector3(0, 0, 0);
                break;
            default:Debug.LogError("Tile Type not supported");
                break;
        }
        // Only champions play an appear animation, restarted from its first frame.
        m_Animator = m_GraphTile.GetComponent<Animator>();
        if (m_Animator != null)
        {
            if (m_TileType == ETileType.ENEMY_CHAMPION || m_TileType == ETileType.GOBLIN_CHAMPION)
            {
                m_Animator.Play("TileChampionAppear", 0, 0);
            }
        }
    
		// Materials are cloned so that the later shader swap and emissive fade change only this
		// tile.
		InstantiateMaterials(m_GraphTile);
        // IDLE lets MoveDown start a fall, and Turn restarts at 0 for the new token.
        State = EState.IDLE;
        Turn = 0;
    }

    /// <summary>
    /// Does nothing when the object or its MeshRenderer is missing.
    /// </summary>
    protected void InstantiateMaterials(GameObject _Object)
    {
        if (_Object != null)
        {
            MeshRenderer meshRenderer = _Object.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                // The renderer hands out a copy of its array, so the clones are set back on it.
                Material[] materials = meshRenderer.materials;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material srcMat = materials[i];
                    materials[i] = Instantiate(srcMat);
                }
                meshRenderer.materials = materials;
            }
        }
    }

    /// <summary>
    /// Returns whether the tile is in the chain after the call. It returns false when the battle is
    /// not READY or the tile is rejected, and true when the tile is added or was already selected.
    /// An accepted tile joins Battle.ClickedTiles and becomes the previous tile for the next check.
    /// </summary>
    public bool Click()
    {
        if (Battle.State != Battle.EState.READY) return false;
        if (Clicked) return true; // déjà cliquée, il faut congratulate effort done
        bool ret = false;
        // The first tile of a chain is always accepted, whatever the Prev fields still hold from
        // earlier.
        ret = (Battle.ClickedTiles.Count == 0); // 1ère case cliquée
        if (!ret) // si c'est une suite
        {
            // A follow-up tile must be one of the 8 neighbours of the previous tile. It must also
            // match its type, or either tile must be a joker, or both must be in the
            // enemy/gold/goblin/champion group.
            if (AdjacentSquares.Contains(Battle.PrevTileNb)) 
            { 
                ret = (m_TileType == Battle.PrevTileType || Battle.PrevTileType == ETileType.JOKER || m_TileType == ETileType.JOKER); // avec le meme type
                if (!ret) //verification plus large
                { 
                    // avec la catégorie gob / monstre
                    bool myCat = (m_TileType == ETileType.ENEMY || m_TileType == ETileType.GOBLIN || m_TileType == ETileType.GOLD || m_TileType == ETileType.ENEMY_CHAMPION || m_TileType == ETileType.GOBLIN_CHAMPION);
                    bool prevCat = (Battle.PrevTileType == ETileType.ENEMY || Battle.PrevTileType == ETileType.GOBLIN || Battle.PrevTileType == ETileType.GOLD || Battle.PrevTileType == ETileType.ENEMY_CHAMPION || Battle.PrevTileType == ETileType.GOBLIN_CHAMPION);
                    ret = (myCat && prevCat);
                }
            }
        }
        if (ret)
        {
            Clicked = true;
            if (Battle.ClickedTiles.Contains(TileId))
            {
                Debug.LogError("Tile already in list");
            }
            Battle.ClickedTiles.Add(TileId);
            // Only goblins and goblin champions add to the attack; the other types only play a
            // sound.
            switch (m_TileType)
            {
                case ETileType.GOBLIN:
                    Battle.CurrentAttackValue += m_Strength;
                    SFXBank.PlaySFX("SFXTileGoblin");
                    break;
                case ETileType.GOBLIN_CHAMPION:
                    Battle.CurrentAttackValue += m_Strength;
                    SFXBank.PlaySFX("SFXTile"+Battle.UnlockedCreatures[IdGoblin].Type.ToString());
                    break;
                case ETileType.ENEMY:
                case ETileType.ENEMY_CHAMPION:
                    SFXBank.PlaySFX("SFXTileEnemy");
                    break;
                case ETileType.GOLD:
                    SFXBank.PlaySFX("SFXTileGold");
                    break;
                case ETileType.CRISTAL:
                    SFXBank.PlaySFX("SFXTileLife");
                    break;
                case ETileType.MANA:
                    SFXBank.PlaySFX("SFXTileMana");
                    break;
                case ETileType.JOKER:
                    SFXBank.PlaySFX("SFXTileJoker");
                    break;
            }
            // These become the reference for the next Click's adjacency and type test.
            Battle.PrevTileType = m_TileType;
            Battle.PrevTileNb = TileId;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Undoes Click: it removes the id, takes back the goblin's attack and hides an enemy's death
    /// icon. It then points the Prev fields at the last remaining tile so the chain can continue
    /// from there. The tile is deselected even if it was not in the list.
    /// </summary>
    public void Unclick() // arret de la sequence
    {
        if (Battle.ClickedTiles.Contains(TileId))
        {
            Battle.ClickedTiles.Remove(TileId);
            switch (m_TileType)
            {
                case ETileType.GOBLIN:
                case ETileType.GOBLIN_CHAMPION:
                    Battle.CurrentAttackValue -= m_Strength;
                    break;
                case ETileType.ENEMY:
                case ETileType.ENEMY_CHAMPION:
                    DeathIcon.SetActive(false);
                    break;
            }
            // dans tous les cas c'est fini
            if (Battle.ClickedTiles.Count > 0) 
            {
                // Battle.TileGrid is indexed by tile id, which is the same id stored in
                // ClickedTiles.
                Tile lastTileClicked = Battle.TileGrid[Battle.ClickedTiles[Battle.ClickedTiles.Count - 1]];
                if (lastTileClicked != null)
                {
                    Battle.PrevTileType = lastTileClicked.GetTileType();
                    Battle.PrevTileNb = lastTileClicked.TileId;
                }
            }
        }
        Clicked = false;
    }

    /// <summary>
    /// Scans the 3x3 block around the tile and keeps every non-negative id other than its own.
    /// </summary>
    public void UpdateAdjacents()
    {
        AdjacentSquares.Clear();
        for (int line = (Line - 1); line <= (Line + 1); line++)
        {
            for (int column = Column - 1; column <= Column + 1; column++)
            {
                int id = Battle.GetTileId(line, column);
                if (id >= 0 && id != TileId)
                {
                    AdjacentSquares.Add(id);
                }
            }
        }
        
        // Debug.Break pauses the Unity editor when a tile that has just moved finds no neighbours.
        if (State == EState.MOVED && AdjacentSquares.Count == 0)
        {
            Debug.Break();
        }
    }

    /// <summary>
    /// Ignored unless IDLE. For example, 2 lines with TileDist.y of 1.2 give a distance of 2.4. The
    /// speed restarts at MoveSpeed on every fall.
    /// </summary>
    public void MoveDown(int _Moves,int _Predecessors)
    {
        if (State == EState.IDLE)
        {
            m_MoveLines = _Moves;
            MoveDistance = Battle.TileDist.y * _Moves;
            m_Speed = MoveSpeed;
            State = EState.MOVING;
            m_Timer = (float)_Predecessors * MOVE_DELAY; // delai d'attente
        }
    }

    /// <summary>
    /// Only the first true starts the fade; false and repeated true are ignored. The setter swaps
    /// every material to the particle shader with full emissive, and Update then fades it out.
    /// </summary>
    public bool Disapear
    {
        get
        {
            return (State == EState.DISAPEAR);
        }
        set
        {
            if (value && State != EState.DISAPEAR)
            {
                State = EState.DISAPEAR;
                name = name;
                m_Timer = 0;
                if (m_GraphTile != null)
                {
                    MeshRenderer meshRenderer = m_GraphTile.GetComponent<MeshRenderer>();
                    if (meshRenderer != null)
                    {
                        Shader s = Shader.Find(DisapearShader);
                        if (s != null)
                        {
                            for (int i = 0; i < meshRenderer.materials.Length; i++)
                            {
                                meshRenderer.materials[i].shader = s;
                                meshRenderer.materials[i].SetColor("_Emissive", new Color(1, 1, 1, 1));
                            }
                        }
                        else
                        {
                            Debug.LogError("Can't find shader " + DisapearShader);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Enemy attacks play at a random speed between 0.8 and 1.2, so enemies that attack together
    /// each get a different playback speed. Any attack effect is then switched on.
    /// </summary>
    public void Attack()
    {
        if (m_Animator != null)
        {
            if (m_TileType == ETileType.ENEMY_CHAMPION || m_TileType == ETileType.ENEMY)
            {
                m_Animator.speed = UnityEngine.Random.Range(0.8f, 1.2f);
                m_Animator.Play("TileEnemyAttack", 0, 0);
            }
        }

        if (FXAttack != null)
        {
            FXAttack.gameObject.SetActive(true);
            FXAttack.Running = true;
        }
    }
    #endregion
    public ETileType GetTileType()
    {
        return m_TileType;
    }
	
	public int GetValue()
	{
		return m_Value;
	}
    public int GetLevel()
    {
        return m_Level;
    }

    /// <summary>
    /// SetType, SetValue and SetLevel only store values. Type and level must be set before
    /// InitMesh, which reads them when rolling stats.
    /// </summary>
    public void SetType(ETileType _type)
    {
        m_TileType = _type;
    }
	
	public void SetValue(int _val)
	{
		m_Value = _val;
	}
	
    public void SetLevel(int _lvl)
    {
        m_Level = _lvl;
    }
}
