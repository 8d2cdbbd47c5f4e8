/*
 * Keeps template tile objects found by name in the loaded scene and hands out new clones of them
 * by tile type. Initialize must run first. It fills the static template arrays, instantiates a
 * hidden counter template from Resources and derives TileSize from the first goblin champion. Only
 * after all of that does it set the ready flag. Until the flag is set, GetTileMesh and AddCounter
 * return null. Tile types with several variants pick one by index, or at random when the index is
 * out of range.
 */
using UnityEngine;

public static class TilesFactory
{
    // STATIC DATA
    // -------------------------------------------------------------
    private static bool m_Initialized = false;
    private static GameObject[] m_GoblinMesh = null;
    private static GameObject[] m_GoblinChampMesh = null;
    private static GameObject[] m_EnemyMesh = null;
    private static GameObject[] m_EnemyChampMesh = null;
    private static GameObject[] m_GoldMesh = null;
    private static GameObject m_LifeMesh = null;
    private static GameObject m_ManaMesh = null;
    private static GameObject m_JokerMesh = null;

    /// <summary>
    /// Template that AddCounter clones. It is created once in Initialize and switched off there, so
    /// the template itself never shows.
    /// </summary>
    private static GameObject m_CounterObject = null;

    // PUBLIC DATA
    // -------------------------------------------------------------
    public static Vector3 TileSize = new Vector3(1, 1, 1);

    /// <summary>
    /// Returns a new instance of the template for _Type; the caller owns it. A negative or
    /// out-of-range _Id, including the default -1, picks a random variant. Integer Random.Range
    /// excludes its upper bound, so with seven goblins the pick is 0 to 6. Joker, mana and crystal
    /// tiles have a single template and ignore _Id. Before Initialize has completed, the result is
    /// null.
    /// </summary>
    public static GameObject GetTileMesh(ETileType _Type, int _Id = -1)
    {
        if (!m_Initialized)
        {
            return null;
        }

        switch (_Type)
        {
            case ETileType.GOBLIN:
                if (_Id < 0 || _Id >= m_GoblinMesh.Length)
                {
                    _Id = Random.Range(0, m_GoblinMesh.Length);
                }
                return Object.Instantiate(m_GoblinMesh[_Id]);
            
            case ETileType.ENEMY:
                if (_Id < 0 || _Id >= m_EnemyMesh.Length)
                {
                    _Id = Random.Range(0, m_EnemyMesh.Length);
                }
                return Object.Instantiate(m_EnemyMesh[_Id]);

            case ETileType.GOBLIN_CHAMPION:
                if (_Id < 0 || _Id >= m_GoblinChampMesh.Length)
                {
                    _Id = Random.Range(0, m_GoblinChampMesh.Length);
                }
                return Object.Instantiate(m_GoblinChampMesh[_Id]);

            case ETileType.ENEMY_CHAMPION:
                if (_Id < 0 || _Id >= m_EnemyChampMesh.Length)
                {
                    _Id = Random.Range(0, m_EnemyChampMesh.Length);
                }
                return Object.Instantiate(m_EnemyChampMesh[_Id]);

            case ETileType.JOKER:
                return Object.Instantiate(m_JokerMesh);

            case ETileType.MANA:
                return Object.Instantiate(m_ManaMesh);

            case ETileType.CRISTAL:
                return Object.Instantiate(m_LifeMesh);

            case ETileType.GOLD:
                if (_Id < 0 || _Id >= m_GoldMesh.Length)
                {
                    _Id = Random.Range(0, m_GoldMesh.Length);
                }
                return Object.Instantiate(m_GoldMesh[_Id]);

            default:
                Debug.LogError("Unknown tile type");
                return null;
        }
    }

    public static void Initialize()
    {
        // The joker is the only lookup that aborts Initialize. If it is missing, the factory stays
        // uninitialized and every later request returns null. Goblin lookups that fail are logged
        // and their slots stay null; the other lookups are not checked.
        m_JokerMesh = GameObject.Find("joker");
        if (!m_JokerMesh)
        {
            Debug.LogError("Can't find Tokens prefab, please add it to the scene");
            return;
        }

        m_LifeMesh = GameObject.Find("crystal");
        m_ManaMesh = GameObject.Find("mana");

        int NumGoblins = 7;
        m_GoblinMesh = new GameObject[NumGoblins];
        for (int i = 0; i < NumGoblins; ++i)
        {
            // Names are the prefix plus i+1, so i = 0 looks up the name ending in 01 and i = 6 the
            // one ending in 07.
            m_GoblinMesh[i] = GameObject.Find("gob_norm_0"+(i+1));
            if (m_GoblinMesh[i] == null)
            {
                Debug.LogError("Could not find Goblin: gob_norm_0" + (i + 1));
            }
        }

        m_GoblinChampMesh = new GameObject[7];
        for (int i = 0; i < 7; ++i)
        {
            m_GoblinChampMesh[i] = GameObject.Find("gob_champion_0" + (i + 1));
            if (m_GoblinChampMesh[i] == null)
            {
                Debug.LogError("Could not find GoblinChampion: gob_champion_0" + (i + 1));
            }
        }

        // Each enemy kind uses the same index in both arrays: 0 knight, 1 mage, 2 thief.
        m_EnemyMesh = new GameObject[3];
        m_EnemyChampMesh = new GameObject[3];
        m_EnemyMesh[0] = GameObject.Find("knight_norm");
        m_EnemyChampMesh[0] = GameObject.Find("knight_champion");
        m_EnemyMesh[1] = GameObject.Find("mage_norm");
        m_EnemyChampMesh[1] = GameObject.Find("mage_champion");
        m_EnemyMesh[2] = GameObject.Find("thief_norm");
        m_EnemyChampMesh[2] = GameObject.Find("thief_champion");


        m_GoldMesh = new GameObject[2];
        m_GoldMesh[0] = GameObject.Find("gold01");
        m_GoldMesh[1] = GameObject.Find("gold02");

        // The counter template is instantiated once here and switched off; AddCounter clones this
        // copy.
        m_CounterObject = (GameObject)Object.Instantiate(Resources.Load("Stat"));
        m_CounterObject.SetActive(false);

        // TileSize is the first goblin champion's mesh bounds, scaled per axis by its localScale,
        // rotated by its localRotation, then made positive per axis, because rotation can flip
        // signs. For example, bounds (2,1,0.5) with scale 0.5 give (1,0.5,0.25). A 90 degree turn
        // about Y maps that to (0.25,0.5,-1), and Abs yields (0.25,0.5,1).
        Mesh mesh = m_GoblinChampMesh[0].GetComponent<MeshFilter>().mesh;
        TileSize = mesh.bounds.size;
        TileSize.x *= m_GoblinChampMesh[0].transform.localScale.x;
        TileSize.y *= m_GoblinChampMesh[0].transform.localScale.y;
        TileSize.z *= m_GoblinChampMesh[0].transform.localScale.z;
        TileSize = m_GoblinChampMesh[0].transform.localRotation * TileSize;
        TileSize.x = Mathf.Abs(TileSize.x);
        TileSize.y = Mathf.Abs(TileSize.y);
        TileSize.z = Mathf.Abs(TileSize.z);
        Debug.Log("TilesFactory: TileSize = " + TileSize.ToString());

        // Set only after every lookup and the TileSize calculation have run.
        m_Initialized = true;
    }

    /// <summary>
    /// Clones the counter template, activates the clone, optionally parents it under _Parent and
    /// fills its TextMesh text and colour. _Position and the 180 degree Y turn are local values, so
    /// they are relative to _Parent when one is given. Returns null before Initialize has
    /// completed.
    /// </summary>
    public static TextMesh AddCounter(GameObject _Parent, Vector3 _Position, string _Text, Color _Color)
    {
        if (!m_Initialized)
        {
            return null;
        }

        GameObject counter = Object.Instantiate(m_CounterObject);
        counter.SetActive(true);
        if (_Parent != null)
        {
            // Parenting happens before localPosition is written, so the position is read in the
            // parent's space.
            counter.transform.parent = _Parent.transform;
        }
        counter.transform.localPosition = _Position;
        counter.transform.localEulerAngles = new Vector3(0, 180, 0);

        TextMesh textMesh = counter.GetComponent<TextMesh>();
        textMesh.text = _Text;
        textMesh.color = _Color;

        return textMesh;
    }
}
