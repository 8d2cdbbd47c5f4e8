/*
 * Spawns a randomly chosen goblin model as a child of this object and drives it through an idle,
 * walk, run and attack cycle. Start reads the shared head and variant counts. It then calls
 * Randomize, which replaces the child model and resets to idle. Each Update maps the Animator's
 * current layer-0 state to EAnimState and passes it to the handler for the stored state; the
 * handlers switch through SetState, which keeps the Animator bools, weapon visibility and timers
 * in step. With a SplineRunner the goblin re-rolls its look after each idle and follows the
 * spline; otherwise it attacks the TrainingDummy if one is set.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * ImportedPrefab
 */
public class GoblinLoader : MonoBehaviour
{
    //
    // Inspector
    //
    public iTweenEvent	SplineRunner;
    /// <summary>
    /// Read in UpdateIdleState each time idle ends with a SplineRunner set: true sends the goblin
    /// walking along the spline, false sends it running.
    /// </summary>
    public bool		SplineWalk;
    public Animator	TrainingDummy;

    //
    // Properties
    //
    private const string ANIM_RUN = "run";
    private const string ANIM_WALK = "walk";
    private const string ANIM_ATTACK = "attack";
    private const string ANIM_IDLE = "idle";

    enum EAnimState
    {
        IDLE,
        WALK,
        RUN,
        ATTACK
    };

    //
    // Members
    //
    private static int 		m_NbRand;
    /// <summary>
    /// Static, so every GoblinLoader shares the counts read by LoadSettings. A head count still at
    /// zero means no settings have been loaded yet, and the next LoadSettings call reads the file
    /// again.
    /// </summary>
    private static int 		m_NbHead = 0;
    private RuntimeAnimatorController	m_ControllerRsc;
    private Animator 		m_Animator;			// Control animations
    private EAnimState		m_AnimState;			// The animation state
    /// <summary>
    /// Seconds spent in the current state. SetState sets it to -1 for walk and run to mark that the
    /// spline has not been started yet.
    /// </summary>
    private float		m_AnimStateTimer;		// Used to measure animation duration
    private float		m_AnimStateDuration;		// Used to measure animation duration

    /// <summary>
    /// Captured on the first Update and restored by OnEnable, so a re-enabled goblin starts again
    /// from its original spot.
    /// </summary>
    private Vector3		m_DefaultPosition = Vector3.zero;
    private GameObject		m_Goblin = null;
    private GameObject		m_Shadow = null;
    private GameObject		m_Biped = null;
    private GameObject		m_Weapon = null;
    private bool		m_Ready = false;

    #region Methods

    /// <summary>
    /// Reads nbHead and nbRand from the JSON text asset only while the shared head count is zero,
    /// so after one successful load later instances skip the file. A missing file or a zero nbHead
    /// logs an error and leaves the count at zero. Randomize then does nothing, and the next
    /// instance retries.
    /// </summary>
    void LoadSettings()
    {
        if (m_NbHead == 0)
        {
            TextAsset xSettingsFileRsc = Resources.Load<TextAsset>("AutoImport/goblins");
            if (xSettingsFileRsc != null)
            {
                Dictionary<string, object> xSettings = MiniJSON.Json.Deserialize(xSettingsFileRsc.text) as Dictionary<string, object>;

                object xValue;
                if (xSettings.TryGetValue("nbHead", out xValue))
                {
                    m_NbHead = System.Convert.ToInt32(xValue);
                }
                if (xSettings.TryGetValue("nbRand", out xValue))
                {
                    m_NbRand = System.Convert.ToInt32(xValue);
                }
            }
            
            if (m_NbHead == 0)
            {
                Debug.LogError("Missing or invalid settings file created by CreatureProcessor");
            }
        }
    }

    // Awake-like
    void Start()
    {
        LoadSettings();
        // Loaded once per loader. Randomize gives each spawned model its own copy of this
        // controller.
        m_ControllerRsc = Resources.Load<RuntimeAnimatorController>("Creatures/goblins_biped/goblin_male_anim");

        m_Shadow = UnityTools.FindChildByName(this.gameObject, "shadow");

        Randomize();
    }

    private void Clear()
    {
    }
    
    /// <summary>
    /// Replaces the current model with a newly picked one and returns to idle. When no settings
    /// were loaded it returns at once and leaves the state untouched.
    /// </summary>
    private void Randomize()
    {
        if(m_NbHead == 0)
        {
            return;
        }
        
        // Destroy previous !
        if (m_Goblin != null)
        {
            Object.Destroy(m_Goblin);
            m_Goblin = null;
        }
        if (SplineRunner != null)
        {
            SplineRunner.playAutomatically = false;
            // The spline is stopped here. The walk and run handlers restart it once the animator
            // has actually entered that state.
            SplineRunner.Stop();
        }

        // Random.Range with int arguments excludes the upper bound, so heads run from 1 to
        // m_NbHead - 1 and variants from 1 to m_NbRand - 1, each padded to two digits. With
        // m_NbHead 3 and m_NbRand 2 the pick is goblins0101 or goblins0201.
        if (m_NbRand > 0)
        {
            // Pick random variation
            string xGoblinName = "AutoImport/goblins" + Random.Range(1, m_NbHead).ToString("D2") + Random.Range(1, m_NbRand).ToString("D2");
            Debug.Log("Using goblin " + xGoblinName);
            GameObject xSource = Resources.Load(xGoblinName) as GameObject;
            if (xSource != null)
            {
                // Parented and reset so the model sits exactly on this loader's transform.
                m_Goblin = Instantiate(xSource);
                m_Goblin.transform.parent = this.gameObject.transform;	// Attach To Parent Node

                m_Goblin.transform.localPosition	= new Vector3(0, 0, 0);	// Reset Transform
                m_Goblin.transform.localRotation	= new Quaternion();

                m_Biped = UnityTools.FindChildByName(m_Goblin, "Bip001");
                m_Weapon = UnityTools.FindChildByName(m_Goblin, "weapon");
                
                m_Animator = m_Goblin.GetComponent<Animator>();
                // The controller is copied per model, so parameters set on one goblin do not reach
                // the others.
                m_Animator.runtimeAnimatorController = Object.Instantiate(m_ControllerRsc);
                m_Animator.SetBool(ANIM_ATTACK, false);
                m_Animator.SetBool(ANIM_RUN, false);
                m_Animator.SetBool(ANIM_WALK, false);

                // Added to each new model, because the previous model and its listener were
                // destroyed above.
                GoblinEventListener xListener = m_Goblin.AddComponent<GoblinEventListener>();
                xListener.TrainingDummy = TrainingDummy;
            }
        }

        // Reached whether or not a model was loaded, so the state and idle timer are reset on this
        // path either way.
        SetState(EAnimState.IDLE);
    }

    // Update is called once per frame
    void Update()
    {
        // OnEnable runs before the first Update, so the default position is recorded here. The
        // flag also keeps OnEnable from resetting the goblin on its first activation.
        if (!m_Ready)
        {
            m_DefaultPosition = this.gameObject.transform.position;
            m_Ready = true;
        }


        // Update state machine
        if (m_Animator != null)
        {
            // Defaults to the stored state, so an inactive model or an unrecognised animator state
            // leaves the state machine where it is.
            EAnimState xFromAnimator = m_AnimState;
            if (m_Goblin.activeSelf == true)
            {
                AnimatorStateInfo xInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
                if(xInfo.IsName(ANIM_RUN))
                {
                    xFromAnimator = EAnimState.RUN;
                }
                else if(xInfo.IsName(ANIM_WALK))
                {
                    xFromAnimator = EAnimState.WALK;
                }
                else if(xInfo.IsName(ANIM_ATTACK))
                {
                    xFromAnimator = EAnimState.ATTACK;
                }
                else if(xInfo.IsName(ANIM_IDLE))
                {
                    xFromAnimator = EAnimState.IDLE;
                }
                else
                {
                    // Just spawned ?
                    Debug.LogError("Unknown animation");
                }
            }

            switch(m_AnimState)
            {
            case EAnimState.IDLE:		UpdateIdleState(xFromAnimator);		break;
            case EAnimState.ATTACK:		UpdateAttackState(xFromAnimator);	break;
            case EAnimState.RUN:		UpdateRunState(xFromAnimator);		break;
            case EAnimState.WALK:		UpdateWalkState(xFromAnimator);		break;
            default:		Debug.LogError("Unknown Goblin state");	break;
            }
        }
    }

    // Called after Update
    void LateUpdate()
    {
        // Bind shadow
        if ((m_Biped != null) && (m_Shadow != null))
        {
            // Keeps the shadow under the biped root horizontally while holding it at the loader's
            // height. Running in LateUpdate means it uses the pose animated this frame.
            m_Shadow.transform.position = new Vector3(m_Biped.transform.position.x, this.gameObject.transform.position.y, m_Biped.transform.position.z);
        }
    }

    /// <summary>
    /// Counts up to the random duration chosen by SetState. When it runs out, a spline sends the
    /// re-rolled goblin walking or running, and without a spline a TrainingDummy makes it attack.
    /// With neither, the timer keeps growing and the goblin stays idle.
    /// </summary>
    void UpdateIdleState(EAnimState _FromAnimator)
    {
        m_AnimStateTimer += Time.deltaTime;

        // Exit state
        if (m_AnimStateTimer > m_AnimStateDuration)
        {
            if (SplineRunner != null)
            {
                // Randomize ends by setting idle, which the SetState call below overrides at once.
                Randomize();
                // Start run 
                if (SplineWalk)
                {
                    SetState(EAnimState.WALK);
                }
                else
                {
                    SetState(EAnimState.RUN);
                }
            }
            else if (TrainingDummy != null)
            {
                SetState(EAnimState.ATTACK);
            }
        }
    }

    /// <summary>
    /// Leaves attack as soon as the animator reports any other state, and entering idle picks a new
    /// random wait.
    /// </summary>
    void UpdateAttackState(EAnimState _FromAnimator)
    {
        // Exit state 
        if (_FromAnimator != EAnimState.ATTACK)
        {
            SetState(EAnimState.IDLE);
        }
    }

    /// <summary>
    /// Waits for the animator to reach the walk state before starting the spline, which the -1
    /// timer marks. After that it checks every frame for iTween components on this object, and when
    /// none remain the spline counts as finished and the goblin goes idle. If the walk bool has
    /// been cleared, the goblin adopts whatever state the animator reports.
    /// </summary>
    void UpdateWalkState(EAnimState _FromAnimator)
    {
        // Active state
        if (m_Animator.GetBool(ANIM_WALK))
        {
            // Play ?
            if (_FromAnimator == EAnimState.WALK)
            {
                // 1st play ?
                if (m_AnimStateTimer < 0)
                {
                    // Stop before Play restarts the spline from its beginning.
                    SplineRunner.Stop();
                    SplineRunner.Play();
                    m_AnimStateTimer = 0;
                }
                else
                {
                    m_AnimStateTimer += Time.deltaTime;

                    // Spline is over
                    iTween[] xs  = this.gameObject.GetComponents<iTween>();
                    if(xs.Length == 0)
                    {
                        SetState(EAnimState.IDLE);
                    }
                }
            }
        }
        // Eventually restore
        else
        {
            SetState(_FromAnimator);
        }
    }

    /// <summary>
    /// Same flow as UpdateWalkState, keyed on the run bool and the run animator state.
    /// </summary>
    void UpdateRunState(EAnimState _FromAnimator)
    {
        // Active state
        if (m_Animator.GetBool(ANIM_RUN))
        {
            // Play ?
            if (_FromAnimator == EAnimState.RUN)
            {
                // 1st play ?
                if (m_AnimStateTimer < 0)
                {
                    SplineRunner.Stop();
                    SplineRunner.Play();
                    m_AnimStateTimer = 0;
                }
                else
                {
                    m_AnimStateTimer += Time.deltaTime;

                    // Spline is over
                    iTween[] xs  = this.gameObject.GetComponents<iTween>();
                    if(xs.Length == 0)
                    {
                        SetState(EAnimState.IDLE);
                    }
                }
            }
        }
        // Eventually restore
        else
        {
            SetState(_FromAnimator);
        }
    }

    // Change animator state
    void SetState(EAnimState _State)
    {
        // IDLE picks the wait: 0.01 to 15 seconds with a spline, 0.01 to 3 seconds without one.
        // ATTACK replays the attack clip from its start. WALK and RUN set the -1 start marker and
        // play their clip only when a spline exists.
        switch(_State)
        {
        case EAnimState.IDLE:	
            m_AnimStateTimer = 0;
            if (SplineRunner != null)
            {
                m_AnimStateDuration = Random.Range(0.01f, 15f);
            }
            else
            {
                m_AnimStateDuration = Random.Range(0.01f, 3f);
            }
            break;
        case EAnimState.ATTACK:
            m_Animator.Play(ANIM_ATTACK, 0, 0);
            break;
        case EAnimState.RUN:
            m_AnimStateTimer = -1;
            if (SplineRunner != null)
            {
                m_Animator.Play(ANIM_RUN, 0, 0.0f);
            }
            break;
        case EAnimState.WALK:
            m_AnimStateTimer = -1;
            if (SplineRunner != null)
            {
                m_Animator.Play(ANIM_WALK, 0, 0.0f);
            }
            break;
        }

        if (m_Weapon != null)
        {
            // The weapon is hidden only while running.
            m_Weapon.SetActive(_State != EAnimState.RUN);
        }

        // Bools are written only for an active model, and at most one of them ends up true,
        // matching the new state.
        if (m_Goblin != null && m_Goblin.activeSelf == true)
        {
            m_Animator.SetBool(ANIM_ATTACK, _State == EAnimState.ATTACK);
            m_Animator.SetBool(ANIM_RUN, _State == EAnimState.RUN);
            m_Animator.SetBool(ANIM_WALK, _State == EAnimState.WALK);
        }

        m_AnimState = _State;
    }

    // Activated without Start
    void OnEnable()
    {
        // Reset the goblin
        if (m_Ready)
        {
            // Re-enabling after the first Update moves the object back to its recorded position
            // and spawns a fresh goblin.
            this.gameObject.transform.position = m_DefaultPosition;
            Randomize();
        }
    }
    
    #endregion
}
