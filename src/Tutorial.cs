/*
 * Runs a scripted tutorial as a state machine. Its state, objective, scratch parameter and restore
 * flag live in the player's TutorialData, so progress is stored with the player. Each frame,
 * Update adds to a timer and, depending on the loaded scene, runs the rooms or battle step
 * function. Each step function finds its UI canvas lazily, waits until that UI is usable, and
 * advances once the objective is met. ChangeState restarts the timer and shows the matching panel,
 * arrows or trail. Static Allow* checks gate input by objective, and TutoTileDistributor hands out
 * a fixed tile sequence.
 */
using UnityEngine;
using ALK;

public class Tutorial : MonoBehaviour 
{
    // CONSTS
    // --------------------------------------------------------
    protected const float ARROW_DELAY = 5f;

    // STATIC VARS
    // --------------------------------------------------------
    public static Tutorial Instance = null;
    /// <summary>
    /// Position in TutoGrid for the next TutoTileDistributor call. It is static, so all instances
    /// share it. StartTutorial and RestoreTutorial reset it to 0.
    /// </summary>
    protected static int m_TileDistributorCounter = 0;

    // These tiles are pre-defined for the tutorial fights
    private static ETileType[] TutoGrid = {
        ETileType.MANA,
        ETileType.MANA,
        ETileType.GOLD,
        ETileType.MANA,
        ETileType.ENEMY,
        ETileType.ENEMY,
        ETileType.GOLD,
        ETileType.GOBLIN,
        ETileType.GOLD,
        ETileType.ENEMY,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.CRISTAL,
        ETileType.GOBLIN,
        ETileType.MANA,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.CRISTAL,
        ETileType.GOLD,
        ETileType.GOBLIN,
        ETileType.GOBLIN,
        ETileType.ENEMY,
        ETileType.ENEMY,
        ETileType.GOLD,
        ETileType.CRISTAL,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.ENEMY,
        ETileType.CRISTAL,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.ENEMY,
        ETileType.MANA,
        ETileType.CRISTAL,
        ETileType.GOLD,
        ETileType.GOBLIN,
        ETileType.JOKER,
        ETileType.CRISTAL,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.CRISTAL,
        ETileType.CRISTAL,
        ETileType.GOBLIN,
        ETileType.GOLD,
        ETileType.GOBLIN,
        ETileType.ENEMY,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.CRISTAL,
        ETileType.CRISTAL,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.GOLD,
        ETileType.MANA,
        ETileType.GOLD,
        ETileType.MANA,
        ETileType.GOLD
    };

    /// <summary>
    /// Sets Instance as soon as the component is constructed. OnEnable sets it again and OnDestroy
    /// clears it.
    /// </summary>
    public Tutorial()
    {
        Instance = this;
    }
    
    // MEMBER VARS
    // --------------------------------------------------------
    protected TutorialData.ETutorialState m_State {
        // With no TutorialData attached the state reads as DONE, so Update does nothing. The same
        // fallback pattern (NONE, 0, false) applies to the other wrapped fields.
        get {
            if(m_TutorialData != null)
            {
                return m_TutorialData.State;
            }
            return TutorialData.ETutorialState.DONE;
        }
        // Writes are dropped while no TutorialData is attached.
        set {
            if(m_TutorialData != null)
            {
                m_TutorialData.State = value;
            }
        }
    }

    protected TutorialData.EObjective m_Objective {
        get {
            if(m_TutorialData != null)
            {
                return m_TutorialData.Objective;
            }
            return TutorialData.EObjective.NONE;
        }
        set {
            if(m_TutorialData != null)
            {
                m_TutorialData.Objective = value;
            }
        }
    }

    protected int m_StateParams {
        // Scratch value whose meaning depends on the state. In SECOND_FIGHT it is a 0/1 scan flag.
        // In WAIT_CHAMPION it is a bit set: 1 means an enemy champion was shown, 2 a goblin
        // champion was shown, and 8 means a move was seen and a scan is pending.
        get {
            if(m_TutorialData != null)
            {
                return m_TutorialData.StateParams;
            }
            return 0;
        }
        set {
            if(m_TutorialData != null)
            {
                m_TutorialData.StateParams = value;
            }
        }
    }

    public TutorialData.ETutorialState State {
        // Read-only public view of the state, with the same DONE fallback when no data is
        // attached.
        get {
            if (m_TutorialData != null)
            {
                return m_TutorialData.State;
            }
            return TutorialData.ETutorialState.DONE;
        }
    }

    protected bool m_Restore {
        // While this is set, UpdateRoomsTutorial calls RestoreState as soon as the rooms UI is
        // ready, and RestoreState clears it.
        get {
            if (m_TutorialData != null)
            {
                return m_TutorialData.Restore;
            }
            return false;
        }
        set {
            if (m_TutorialData != null)
            {
                m_TutorialData.Restore = value;
            }
        }
    }

    protected TutorialData m_TutorialData = null;
    /// <summary>
    /// Seconds since the last ChangeState. Some battle states restart it themselves so that a delay
    /// is measured from a board event instead.
    /// </summary>
    protected float m_StateTimer = 0;
    /// <summary>
    /// Found lazily by the step functions and dropped by Update when their scenes are not loaded.
    /// ChangeState presents through whichever of the two is bound, preferring the rooms UI.
    /// </summary>
    protected UIRooms m_UIRooms = null;
    protected UIBattle m_UIBattle = null;
    
    /// <summary>
    /// Found with FindObjectOfType once the battle UI is active. Only the chain states and
    /// ChangeStateBattle use it.
    /// </summary>
    protected TutorialShowTrail m_BattleTrail;

    // MONOBEHAVIOUR RELATED
    // --------------------------------------------------------
    // Use this for initialization
    void Start () 
    {
	}

    /// <summary>
    /// Starts over with a fresh TutorialData, replacing any the player had, and rewinds the
    /// scripted tile sequence. The starting state is whatever a new TutorialData holds.
    /// </summary>
    public void StartTutorial()
    {
        Debug.Log("Tutorial: Starting tutorial");
        Main.Instance.Player.TutorialDB = new TutorialData();
        m_TutorialData = Main.Instance.Player.TutorialDB;
        m_StateTimer = 0;
        m_TileDistributorCounter = 0;
    }

    /// <summary>
    /// Reattaches the player's saved data without replacing it. When its Restore flag is set,
    /// ChangeState re-shows the saved state through whichever UI is bound at that moment, which may
    /// be none. Saved is then called on the data.
    /// </summary>
    public void RestoreTutorial()
    {
        m_TutorialData = Main.Instance.Player.TutorialDB;
        m_StateTimer = 0;
        m_TileDistributorCounter = 0;

        if (m_TutorialData != null && m_TutorialData.Restore)
        {
            ChangeState(m_TutorialData.State, m_TutorialData.Objective);
            m_TutorialData.Saved();
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Nothing runs without an instance or once the state is DONE. That includes the case where
        // no data is attached.
        if (Instance == null || m_State == TutorialData.ETutorialState.DONE)
        {
            return;
        }

        m_StateTimer += Time.deltaTime;
        // The scene name decides which step function runs. The other group's UI references are
        // dropped, so they are looked up again after the next scene load.
        string levelName = Application.loadedLevelName;

        if(levelName == "rooms_loader" || levelName == "rooms_ui")
        {
            UpdateRoomsTutorial();
        }
        else
        {
            m_UIRooms = null;
        }

        if(levelName == "battle_loader" || levelName == "battle_ui")
        {
            UpdateBattleTutorial();
        }
        else
        {
            m_UIBattle = null;
            m_BattleTrail = null;
        }
	}

    // Extra behaviours
    // --------------------------------------------------------
    private void UpdateRoomsTutorial()
    {
        // The canvas is searched each frame until it exists and carries UIRooms. Until then the
        // step function returns early.
        if(m_UIRooms == null)
        {
            GameObject canvas = GameObject.Find("Canvas_rooms_ui");
            if(canvas != null)
            {
                m_UIRooms = canvas.GetComponent<UIRooms>();
                Debug.Log("Tutorial: UIRooms detected!");
            }

            if (m_UIRooms == null)
            {
                return;
            }            
        }

        // Waits until the rooms UI reports Ready before touching its arrows, panel or room
        // selection.
        if(!m_UIRooms.Ready)
        {
            return;
        }

        // A pending restore takes this whole frame, so no state advances until the next Update.
        if(m_Restore)
        {
            RestoreState();
            return;
        }

        // Arrow timer section
        if (m_StateTimer > ARROW_DELAY)
        {
            if((int)m_Objective >= (int)TutorialData.EObjective.SELECT_TREASURE &&
               (int)m_Objective <= (int)TutorialData.EObjective.SELECT_LAIR)
            {
                // The offset from SELECT_HEART is the same mapping AllowSelectRoom uses between
                // objectives and RoomType values, so RoomArrows is indexed in RoomType order. Null
                // slots show no arrow.
                int index = (int)m_Objective - (int)TutorialData.EObjective.SELECT_HEART;
                if(m_UIRooms.RoomArrows[index] != null)
                {
                    if (m_UIRooms.TutoPanel.IsLastPage())
                    {
                        m_UIRooms.RoomArrows[index].SetActive(true);
                    }
                    else
                    {
                        m_StateTimer = 0;
                    }
                }
            }

            if(m_Objective == TutorialData.EObjective.SELECT_FIGHT)
            {
                if(m_UIRooms.TutoPanel.IsLastPage())
                {
                    m_UIRooms.FightArrow.SetActive(true);
                }
                else
                {
                    m_StateTimer = 0;
                }
            }

            if ((int)m_Objective >= (int)TutorialData.EObjective.UPGRADE_TREASURE &&
                (int)m_Objective <= (int)TutorialData.EObjective.UPGRADE_LAIR)
            {
                if (m_UIRooms.TutoPanel.IsLastPage())
                {
                    m_UIRooms.UpgradeArrow.SetActive(true);
                }
                else
                {
                    m_StateTimer = 0;
                }
            }
        }
        

        // Each room step advances when the selected room or the closed panel shows that the
        // objective was met. States not listed here wait for the battle side.
        switch(m_State)
        {
            case TutorialData.ETutorialState.INTRO:
                ChangeState(TutorialData.ETutorialState.HEART, TutorialData.EObjective.SELECT_TREASURE);
                break;
            case TutorialData.ETutorialState.HEART:
                if(m_UIRooms.CurrentRoom.Type == RoomType.TREASURE)
                {
                    ChangeState(TutorialData.ETutorialState.TREASURE, TutorialData.EObjective.SELECT_LIBRARY);
                }
                break;
            case TutorialData.ETutorialState.TREASURE:
                if(m_UIRooms.CurrentRoom.Type == RoomType.LIBRARY)
                {
                    ChangeState(TutorialData.ETutorialState.LIBRARY, TutorialData.EObjective.SELECT_LAIR);
                }
                break;
            case TutorialData.ETutorialState.LIBRARY:
                if (m_UIRooms.CurrentRoom.Type == RoomType.LAIR)
                {
                    ChangeState(TutorialData.ETutorialState.LAIR, TutorialData.EObjective.TOUCH);
                }
                break;
            case TutorialData.ETutorialState.LAIR:
                if (!m_UIRooms.TutoPanel.IsOpened())
                {
                    ChangeState(TutorialData.ETutorialState.START_FIGHT, TutorialData.EObjective.SELECT_FIGHT);
                }
                break;
            case TutorialData.ETutorialState.DONE_FIRST_FIGHT:
                // After the first fight the lair is selected for the player before the step asks
                // for its upgrade.
                m_UIRooms.SelectRoom(RoomType.LAIR);
                ChangeState(TutorialData.ETutorialState.BUILD_LAIR, TutorialData.EObjective.UPGRADE_LAIR);
                break;
            case TutorialData.ETutorialState.BUILD_LAIR:
                // The lair selection is forced back whenever another room is current. The step
                // ends once the lair's level is above 0.
                if (m_UIRooms.CurrentRoom.Type != RoomType.LAIR)
                {
                    m_UIRooms.SelectRoom(RoomType.LAIR);
                }
                else if (m_UIRooms.CurrentRoom.m_Level > 0)
                {
                    ChangeState(TutorialData.ETutorialState.FINISH_ROOMS_INTRO, TutorialData.EObjective.TOUCH);
                }
                break;
            case TutorialData.ETutorialState.FINISH_ROOMS_INTRO:
                if (!m_UIRooms.TutoPanel.IsOpened())
                {
                    ChangeState(TutorialData.ETutorialState.SECOND_FIGHT, TutorialData.EObjective.NONE);
                }
                break;
            // The step after the second fight leads straight on to the third fight, with no
            // objective.
            case TutorialData.ETutorialState.DONE_SECOND_FIGHT:
                ChangeState(TutorialData.ETutorialState.THIRD_FIGHT, TutorialData.EObjective.NONE);
                break;
        }
    }
    
    /// <summary>
    /// Battle steps follow the same pattern as the room steps, and also read Battle's static State
    /// and toggle Battle.PauseEnemyTurn. During each CHAIN_ state the enemy turn is held until the
    /// player's move starts. The next explanation then waits for the board to be READY again after
    /// a short delay.
    /// </summary>
    private void UpdateBattleTutorial()
    {
        if(m_UIBattle == null)
        {
            GameObject canvas = GameObject.Find("Canvas_battle_screen");
            if (canvas != null)
            {
                m_UIBattle = canvas.GetComponent<UIBattle>();
                Debug.Log("Tutorial: UIBattle detected!");
            }

            if (m_UIBattle == null)
            {
                return;
            }
        }

        // An inactive battle canvas counts as not ready, so no battle step runs.
        if (!m_UIBattle.gameObject.activeSelf)
        {
            return;
        }

        // Finding references
        if(m_BattleTrail == null)
        {
            // Searched each frame until found. The chain states call Clear on it without a null
            // check.
            m_BattleTrail = FindObjectOfType<TutorialShowTrail>();
        }

        switch (m_State)
        {
            case TutorialData.ETutorialState.START_FIGHT:
                ChangeState(TutorialData.ETutorialState.SHOW_ENEMY, TutorialData.EObjective.TOUCH);
                break;
            case TutorialData.ETutorialState.SHOW_ENEMY:
                if (!m_UIBattle.TutoUI.IsOpened())
                {
                    ChangeState(TutorialData.ETutorialState.SHOW_CHAIN, TutorialData.EObjective.TOUCH);
                }
                break;
            case TutorialData.ETutorialState.SHOW_CHAIN:
                if (!m_UIBattle.TutoUI.IsOpened())
                {
                    // Enemy turns are paused before the first guided chain. SHOW_ENEMY_TURN
                    // releases them after its panel closes.
                    Battle.PauseEnemyTurn = true;
                    ChangeState(TutorialData.ETutorialState.CHAIN_ATTACK_1, TutorialData.EObjective.NONE);
                }
                break;
            case TutorialData.ETutorialState.CHAIN_ATTACK_1:
                // The step ends only after the board has been MOVING for more than 0.5 s. Any
                // frame in another state restarts the timer, and while the board moves the guide
                // trail is cleared.
                if(Battle.State == Battle.EState.MOVING)
                {
                    m_BattleTrail.Clear();
                    if (m_StateTimer > 0.5f)
                    {
                        ChangeState(TutorialData.ETutorialState.SHOW_ENEMY_TURN, TutorialData.EObjective.TOUCH);
                    }
                }
                else
                {
                    m_StateTimer = 0.0f;
                }
                break;
            case TutorialData.ETutorialState.SHOW_ENEMY_TURN:
                // When the panel closes, enemy turns resume and the timer restarts once. The next
                // step then needs 1.2 s and a READY board.
                if (!m_UIBattle.TutoUI.IsOpened() && Battle.PauseEnemyTurn)
                {
                    Battle.PauseEnemyTurn = false;
                    m_StateTimer = 0.0f;
                }
                if (m_StateTimer > 1.2f && Battle.State == Battle.EState.READY)
                {
                    ChangeState(TutorialData.ETutorialState.SHOW_GOLD, TutorialData.EObjective.TOUCH);
                }
                break;
            case TutorialData.ETutorialState.SHOW_GOLD:
                if (!m_UIBattle.TutoUI.IsOpened())
                {
                    ChangeState(TutorialData.ETutorialState.CHAIN_GOLD, TutorialData.EObjective.NONE);
                    Battle.PauseEnemyTurn = true;
                }
                break;
            case TutorialData.ETutorialState.CHAIN_GOLD:
                // CHAIN_GOLD, CHAIN_ATTACK_2 and CHAIN_LIFE share one pattern. While enemy turns
                // are paused, the first MOVING frame clears the trail, restarts the timer and
                // unpauses. After that, the step ends on a READY board once its delay has passed:
                // 1.2 s, 0.8 s and 1.0 s respectively.
                if (Battle.PauseEnemyTurn)
                {
                    if (Battle.State == Battle.EState.MOVING)
                    {
                        m_BattleTrail.Clear();
                        m_StateTimer = 0.0f;
                        Battle.PauseEnemyTurn = false;
                    }
                }
                else if (Battle.State == Battle.EState.READY && m_StateTimer > 1.2f)
                {
                    ChangeState(TutorialData.ETutorialState.SHOW_JOKER, TutorialData.EObjective.TOUCH);
                }
                break;
            case TutorialData.ETutorialState.SHOW_JOKER:
                if (!m_UIBattle.TutoUI.IsOpened())
                {
                    ChangeState(TutorialData.ETutorialState.CHAIN_ATTACK_2, TutorialData.EObjective.NONE);
                    Battle.PauseEnemyTurn = true;
                }
                break;
            case TutorialData.ETutorialState.CHAIN_ATTACK_2:
                if (Battle.PauseEnemyTurn)
                {
                    if (Battle.State == Battle.EState.MOVING)
                    {
                        m_BattleTrail.Clear();
                        m_StateTimer = 0.0f;
                        Battle.PauseEnemyTurn = false;
                    }
                }
                else if (Battle.State == Battle.EState.READY && m_StateTimer > 0.8f)
                {
                    ChangeState(TutorialData.ETutorialState.SHOW_LIFE, TutorialData.EObjective.TOUCH);
                }
                break;
            case TutorialData.ETutorialState.SHOW_LIFE:
                if (!m_UIBattle.TutoUI.IsOpened())
                {
                    ChangeState(TutorialData.ETutorialState.CHAIN_LIFE, TutorialData.EObjective.NONE);
                    Battle.PauseEnemyTurn = true;
                }
                break;
            case TutorialData.ETutorialState.CHAIN_LIFE:
                if (Battle.PauseEnemyTurn)
                {
                    if (Battle.State == Battle.EState.MOVING)
                    {
                        m_BattleTrail.Clear();
                        m_StateTimer = 0.0f;
                        Battle.PauseEnemyTurn = false;
                    }
                }
                else if (Battle.State == Battle.EState.READY && m_StateTimer > 1.0f)
                {
                    ChangeState(TutorialData.ETutorialState.SHOW_FINISH_FIGHT, TutorialData.EObjective.TOUCH);
                }
                break;
            case TutorialData.ETutorialState.SHOW_FINISH_FIGHT:
                if (!m_UIBattle.TutoUI.IsOpened())
                {
                    ChangeState(TutorialData.ETutorialState.DONE_FIRST_FIGHT, TutorialData.EObjective.NONE);
                }
                break;

            case TutorialData.ETutorialState.SECOND_FIGHT:
                // The scan runs once per move. The flag goes to 0 while tiles move and to 1 on the
                // first READY frame after that, when the grid is checked once. Any enemy or enemy
                // champion tile opens SHOW_SPELLS; the inner break only leaves the foreach.
                if(Battle.State == Battle.EState.MOVING)
                {
                    m_StateParams = 0;
                }

                if(m_StateParams == 0 && Battle.State == Battle.EState.READY)
                {
                    m_StateParams = 1;
                    foreach(Tile tile in Battle.TileGrid)
                    {
                        if(tile.m_TileType == ETileType.ENEMY || tile.m_TileType == ETileType.ENEMY_CHAMPION)
                        {
                            ChangeState(TutorialData.ETutorialState.SHOW_SPELLS, TutorialData.EObjective.TOUCH);
                            break;
                        }
                    }
                }
                break;
            case TutorialData.ETutorialState.SHOW_SPELLS:
                if(!m_UIBattle.TutoUI.IsOpened())
                {
                    m_StateParams = 0;
                    m_StateTimer = 0f;
                    ChangeState(TutorialData.ETutorialState.WAIT_CHAMPION, TutorialData.EObjective.NONE);
                }
                break;
            // Bit 8 is raised by a MOVING board once the state is more than 1 s old. On the next
            // READY board the grid is scanned and bit 8 cleared. Each champion kind is announced
            // at most once, and at most one per scan because of the break. For example, params 8
            // with an enemy champion on the grid becomes 9, then 1 after the clear.
            case TutorialData.ETutorialState.WAIT_CHAMPION:
                if(m_StateTimer > 1f && Battle.State == Battle.EState.MOVING)
                {
                    m_StateParams |= 8;
                }

                if((m_StateParams & 8) != 0 && Battle.State == Battle.EState.READY)
                {
                    // Check champion tiles
                    foreach(Tile tile in Battle.TileGrid)
                    {
                        if((m_StateParams & 1) == 0 && tile.m_TileType == ETileType.ENEMY_CHAMPION)
                        {
                            m_StateParams |= 1;
                            ChangeState(TutorialData.ETutorialState.SHOW_ENEMY_CHAMPION, TutorialData.EObjective.TOUCH);
                            break;
                        }

                        if((m_StateParams & 2) == 0 && tile.m_TileType == ETileType.GOBLIN_CHAMPION)
                        {
                            m_StateParams |= 2;
                            ChangeState(TutorialData.ETutorialState.SHOW_GOBLIN_CHAMPION, TutorialData.EObjective.TOUCH);
                            break;
                        }
                    }

                    // Cleared even when a champion was found, so a new move is needed before the
                    // next scan.
                    m_StateParams &= ~8; // Clear wait flag
                }
                break;
            case TutorialData.ETutorialState.SHOW_GOBLIN_CHAMPION:
            case TutorialData.ETutorialState.SHOW_ENEMY_CHAMPION:
                if(!m_UIBattle.TutoUI.IsOpened())
                {
                    m_StateTimer = 0f;
                    // Both kinds have been shown when the low two bits are set, for example 1 | 2
                    // = 3. That ends the second fight; otherwise the step goes back to waiting for
                    // the next champion.
                    if((m_StateParams & 3) == 3)
                    {
                        ChangeState(TutorialData.ETutorialState.DONE_SECOND_FIGHT, TutorialData.EObjective.NONE);
                    }
                    else
                    {
                        ChangeState(TutorialData.ETutorialState.WAIT_CHAMPION, TutorialData.EObjective.NONE);
                    }
                }
                break;
            case TutorialData.ETutorialState.THIRD_FIGHT:
                if(Battle.State == Battle.EState.READY)
                {
                    ChangeState(TutorialData.ETutorialState.SHOW_FIGHT_HELP, TutorialData.EObjective.TOUCH);
                }
                break;
            case TutorialData.ETutorialState.SHOW_FIGHT_HELP:
                if(!m_UIBattle.TutoUI.IsOpened())
                {
                    ChangeState(TutorialData.ETutorialState.DONE, TutorialData.EObjective.NONE);
                    // DONE is set first, so ChangeState shows nothing. The battle's help action is
                    // then invoked.
                    Battle.UIBattle.OnHelpButton();
                }
                break;
        }
    }

    /// <summary>
    /// Clears the restore flag and reselects the room that belongs to the saved state: START_FIGHT
    /// maps to the training room, LAIR and BUILD_LAIR to the lair. It then re-enters the same state
    /// so its panel is shown again. Other states are re-entered without a room change.
    /// </summary>
    protected void RestoreState()
    {
        m_Restore = false;

        switch(m_State)
        {
            case TutorialData.ETutorialState.TREASURE:
                m_UIRooms.SelectRoom(RoomType.TREASURE);
                break;
            case TutorialData.ETutorialState.LIBRARY:
                m_UIRooms.SelectRoom(RoomType.LIBRARY);
                break;
            case TutorialData.ETutorialState.LAIR:
            case TutorialData.ETutorialState.BUILD_LAIR:
                m_UIRooms.SelectRoom(RoomType.LAIR);
                break;
            case TutorialData.ETutorialState.START_FIGHT:
                m_UIRooms.SelectRoom(RoomType.TRAINING);
                break;
        }


        ChangeState(m_State, m_Objective);
    }

    // PUBLIC INTERFACE
    // ---------------------------------------------------------------------
    protected void ChangeState(TutorialData.ETutorialState _State, TutorialData.EObjective _Objective)
    {
        // Every transition restarts the state timer, including re-entering the same state.
        m_StateTimer = 0;
        m_State = _State;
        m_Objective = _Objective;

        // Presentation goes to the rooms UI if it is bound, otherwise to the battle UI. DONE shows
        // nothing, and with neither UI bound the state changes silently.
        if (m_State != TutorialData.ETutorialState.DONE)
        {
            if(m_UIRooms != null)
            {
                ChangeStateRooms();
            }
            else if(m_UIBattle != null)
            {
                ChangeStateBattle();
            }
        }
    }

    /// <summary>
    /// Hides every arrow, then builds the objective text. The rooms panel opens only for the HEART
    /// to LAIR range, BUILD_LAIR and FINISH_ROOMS_INTRO; other states just leave the arrows hidden.
    /// </summary>
    private void ChangeStateRooms()
    {
        if (m_UIRooms == null)
        {
            return;
        }

        // Loops RoomType.COUNT times, so RoomArrows needs at least that many slots. Null slots are
        // skipped.
        for (int i = 0; i < (int)RoomType.COUNT; ++i)
        {
            if (m_UIRooms.RoomArrows[i] != null)
            {
                m_UIRooms.RoomArrows[i].SetActive(false);
            }
        }
        m_UIRooms.FightArrow.SetActive(false);
        m_UIRooms.UpgradeArrow.SetActive(false);


        LocalisedText text = Main.Instance.Text;
        string obj = string.Empty;
        string msg = string.Empty;

        // Objective
        if ((int)m_Objective >= (int)TutorialData.EObjective.SELECT_TREASURE && (int)m_Objective <= (int)TutorialData.EObjective.SELECT_LAIR)
        {
            // The text key is obj_ plus the lowercase enum name, so SELECT_LAIR reads
            // obj_select_lair.
            obj = text.Get("obj_" + m_Objective.ToString().ToLower());
        }
        else if ((int)m_Objective >= (int)TutorialData.EObjective.UPGRADE_TREASURE && (int)m_Objective <= (int)TutorialData.EObjective.UPGRADE_LAIR)
        {
            obj = text.Get("obj_" + m_Objective.ToString().ToLower());
        }
        else if (m_Objective == TutorialData.EObjective.TOUCH)
        {
            obj = text.Get("touch_to_continue");
        }
        else if (m_Objective == TutorialData.EObjective.SELECT_FIGHT)
        {
            obj = text.Get("obj_select_fight");
        }
        else
        {
            // no objective
        }

        // State notification: the rooms' steps, and building the lair after the first fight
        if (((int)m_State >= (int)TutorialData.ETutorialState.HEART &&
            (int)m_State <= (int)TutorialData.ETutorialState.LAIR) ||
            m_State == TutorialData.ETutorialState.BUILD_LAIR ||
            m_State == TutorialData.ETutorialState.FINISH_ROOMS_INTRO)
        {
            // The tagged message key follows the same rule, for example tuto_build_lair.
            msg = text.GetTagged("tuto_" + m_State.ToString().ToLower());
        }
        else
        {
            // no tutorial message
            return;
        }

        m_UIRooms.TutoPanel.Open(msg, obj);
    }

    /// <summary>
    /// Sets up the battle visuals for the new state. Chain states get a guide trail. Enemy arrows,
    /// player arrows and spell help are shown only in their own state and hidden otherwise. Each
    /// SHOW_ state also gets a panel.
    /// </summary>
    private void ChangeStateBattle()
    {
        if (m_UIBattle == null)
        {
            return;
        }

        if (m_State == TutorialData.ETutorialState.SHOW_CHAIN)
        {
            m_BattleTrail.Clear();
            // Each guide trail is cleared, given its tile indices in order, then played.
            m_BattleTrail.AddTiles(new int[] { 7, 13, 20, 21, 22, 23, 29 });
            m_BattleTrail.Play();
        }

        if (m_State == TutorialData.ETutorialState.SHOW_GOLD)
        {
            m_BattleTrail.Clear();
            m_BattleTrail.AddTiles(new int[] { 6, 1, 8, 14, 19, 24, 31, 32, 26, 27, 28, 29, 23, 22, 21, 16 });
            m_BattleTrail.Play();
        }

        if (m_State == TutorialData.ETutorialState.CHAIN_ATTACK_2)
        {
            m_BattleTrail.Clear();
            m_BattleTrail.AddTiles(new int[] { 6, 7, 13, 19, 26, 33, 27, 28, 29 });
            m_BattleTrail.Play();
        }

        if (m_State == TutorialData.ETutorialState.CHAIN_LIFE)
        {
            m_BattleTrail.Clear();
            m_BattleTrail.AddTiles(new int[] { 18, 24, 30, 31, 26, 27, 20 });
            m_BattleTrail.Play();
        }

        for (int i = 0; i < m_UIBattle.EnemyArrows.Length; ++i)
        {
            // Enemy arrows show only during SHOW_ENEMY.
            m_UIBattle.EnemyArrows[i].SetActive(m_State == TutorialData.ETutorialState.SHOW_ENEMY);
        }
        for (int i = 0; i < m_UIBattle.PlayerArrows.Length; ++i)
        {
            // Player arrows are indexed by ETileType value. The MANA slot shows during
            // SHOW_SPELLS, and every other slot during SHOW_LIFE.
            if (i != (int)ETileType.MANA)
            {
                m_UIBattle.PlayerArrows[i].SetActive(m_State == TutorialData.ETutorialState.SHOW_LIFE);
            }
            else
            {
                m_UIBattle.PlayerArrows[i].SetActive(m_State == TutorialData.ETutorialState.SHOW_SPELLS);
            }
        }
        m_UIBattle.HelpSpells.SetActive(m_State == TutorialData.ETutorialState.SHOW_SPELLS);

        if(m_State == TutorialData.ETutorialState.SHOW_ENEMY ||
           m_State == TutorialData.ETutorialState.SHOW_CHAIN ||
           m_State == TutorialData.ETutorialState.SHOW_ENEMY_TURN ||
           m_State == TutorialData.ETutorialState.SHOW_GOLD ||
           m_State == TutorialData.ETutorialState.SHOW_JOKER ||
           m_State == TutorialData.ETutorialState.SHOW_LIFE ||
           m_State == TutorialData.ETutorialState.SHOW_FINISH_FIGHT ||
           m_State == TutorialData.ETutorialState.SHOW_SPELLS ||
           m_State == TutorialData.ETutorialState.SHOW_GOBLIN_CHAMPION ||
           m_State == TutorialData.ETutorialState.SHOW_ENEMY_CHAMPION ||
           m_State == TutorialData.ETutorialState.SHOW_FIGHT_HELP)
        {
            // The objective text is looked up per state rather than per objective, with the key
            // obj_ plus the lowercase state name.
            LocalisedText text = Main.Instance.Text;
            string objective = text.Get("obj_" + m_State.ToString().ToLower());
            string message = string.Empty;

            // A result equal to the key is treated as no text. The panel then falls back to the
            // touch prompt when the objective is TOUCH.
            if (objective == "obj_" + m_State.ToString().ToLower())
            {
                objective = string.Empty;
            }
            if (string.IsNullOrEmpty(objective) && m_Objective == TutorialData.EObjective.TOUCH)
            {
                objective = text.Get("touch_to_continue");
            }
            else
            {
                // no objective
            }

            message = text.GetTagged("tuto_" + m_State.ToString().ToLower());

            m_UIBattle.TutoUI.Open(message, objective);
        }
    }

    // STATIC INTERFACE
    // ---------------------------------------------------------------------

    public static bool AllowSelectRoom(RoomType _Type)
    {
        // Input gates. Without an instance, or with objective NONE, everything is allowed.
        // Otherwise a room may be selected only when the objective minus SELECT_HEART equals the
        // room's RoomType value.
        return Instance == null ||
                Instance.m_Objective == TutorialData.EObjective.NONE || 
               ((int)Instance.m_Objective - (int)TutorialData.EObjective.SELECT_HEART) == (int)_Type;
    }

    public static bool AllowFight()
    {
        return Instance == null ||
                Instance.m_Objective == TutorialData.EObjective.NONE ||
                Instance.m_Objective == TutorialData.EObjective.SELECT_FIGHT;
    }

    /// <summary>
    /// Same offset rule as AllowSelectRoom, counted from UPGRADE_HEART instead.
    /// </summary>
    public static bool AllowUpgrade(RoomType _Type)
    {
        return Instance == null ||
                Instance.m_Objective == TutorialData.EObjective.NONE ||
               ((int)Instance.m_Objective - (int)TutorialData.EObjective.UPGRADE_HEART) == (int)_Type;
    }

    public static bool AllowTouch()
    {
        return Instance == null || 
                Instance.m_Objective == TutorialData.EObjective.NONE ||
                Instance.m_Objective == TutorialData.EObjective.TOUCH;
    }

    /// <summary>
    /// Actions with no tutorial objective of their own are allowed only when no objective is
    /// active.
    /// </summary>
    public static bool AllowOther()
    {
        return Instance == null ||
                Instance.m_Objective == TutorialData.EObjective.NONE;
    }

    /// <summary>
    /// True for states from START_FIGHT up to, but not including, DONE_FIRST_FIGHT, so it relies on
    /// the enum's declaration order.
    /// </summary>
    public static bool IsFightTutorial()
    {
        return Instance != null &&
            (int)Instance.m_State >= (int)TutorialData.ETutorialState.START_FIGHT && 
            (int)Instance.m_State < (int)TutorialData.ETutorialState.DONE_FIRST_FIGHT;
    }

    /// <summary>
    /// Returns the next tile of TutoGrid and advances the counter. Once all tiles have been handed
    /// out, every call returns ETileType.COUNT while the counter keeps increasing.
    /// </summary>
    public static ETileType TutoTileDistributor()
    {
        ETileType type = ETileType.COUNT;

        if(m_TileDistributorCounter < TutoGrid.Length)
        {
            type = TutoGrid[m_TileDistributorCounter];
        }
        m_TileDistributorCounter++;

        return type;
    }

    // EXTRA BEHAVIOUR
    // ---------------------------------------------------------------------
    void OnEnable()
    {
        // Re-registers the component whenever it is enabled.
        Instance = this;
        Debug.Log("Tutorial: Instantiating...");
    }

	void OnDestroy()
	{
		// With Instance cleared, the Allow* checks permit everything and IsFightTutorial returns
		// false.
		Instance = null;
	}
}
