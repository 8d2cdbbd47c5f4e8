/*
 * Plays an intro in which subtitles appear one at a time over an illustration animation, then
 * opens a tutorial dialog. The subtitles come from one localized string split on "{p}". Start
 * loads the subtitles and their timing, shows the first one and keeps the screen awake. Update
 * counts m_Timer down, alternating between showing a subtitle and fading it out. Once all
 * subtitles have played, it waits for the illustration animation to near its end before calling
 * ShowDialog. A tap can open the dialog early, and IsDone turns true after the dialog closes.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIIntro : MonoBehaviour {

	/// <summary>
	/// Timing in seconds for one subtitle: Delay lengthens the fade gap before it appears, and
	/// Duration is how long it stays before fading out; the first entry's Delay is never read.
	/// </summary>
	[System.Serializable]
	public struct SubSync {
		public float	Delay;
		public float	Duration;
	}

	private const float SUB_BASE_DURATION	= 3.5f;
	private const float SUB_SCALE_DURATION	= 0.1f;
	private const float SUB_FADE_DURATION	= 0.7f;

	//==================================================================
	private int			m_CurrentSubtitle;
	private string[]	m_Subtitles;
	public SubSync[]	m_SubSync;
	private Text		m_Text;
	private Animator	m_TextAnimator;
	private GameObject	m_BgText;
	private	float		m_Timer;
	private	bool		m_Fading;
	private Animator	m_IntroAnim;
	private bool		m_AllowSkip;

	public GameObject	IntroPanel;
	public UITuto		DialogPanel;
	private bool		m_Done;
	private bool		m_Dialog;

	//Initialization
	void Start() {
		//Find Object
		m_Text			= UnityTools.FindChildComponentdByName<Text>(base.gameObject, "Subtitle");
		m_TextAnimator	= UnityTools.FindChildComponentdByName<Animator>(base.gameObject, "Subtitle");
		//Scale
		m_Text.fontSize	= (Screen.height * 19 / 700) + 1;
		//
		m_BgText		= UnityTools.FindChildByName(base.gameObject, "bg_sub");
		m_BgText.SetActive(true);

		IntroPanel.SetActive(true);
		DialogPanel.gameObject.SetActive(false);
		m_IntroAnim		= UnityTools.FindChildComponentdByName<Animator>(IntroPanel, "intro_illus");

		string[]	sPattern	= { "{p}" };
		m_Subtitles		= Singleton<Main>.Instance.Text.Get("intro_subtitles").Split(sPattern, System.StringSplitOptions.RemoveEmptyEntries);
		m_CurrentSubtitle	= 0;

		if(m_Subtitles.Length > 0) {
			// A missing or mismatched inspector array is replaced by defaults with no delay and a
			// duration that grows with text length, e.g. 20 characters last 3.5 + 20*0.1 = 5.5
			// seconds.
			if(m_SubSync == null || m_SubSync.Length != m_Subtitles.Length) {
				Debug.LogError("Invalid SubSync array, creating default one.");
				m_SubSync	= new SubSync[(m_Subtitles.Length)];
				for(int i = 0; i < m_Subtitles.Length; ++i) {
					m_SubSync[i].Delay		= 0.0f;
					m_SubSync[i].Duration	= (SUB_BASE_DURATION) + (m_Subtitles[i].Length * SUB_SCALE_DURATION);
					Debug.Log("SubSync" + i + ": Delay=" + m_SubSync[i].Delay + " Duration=" + m_SubSync[i].Duration);
				}
			}
		}

		//
		m_Timer			= (m_SubSync[0].Duration);
		m_Text.text		= (m_Subtitles[0]);
		m_TextAnimator.SetBool("intro_text", true);
		m_TextAnimator.Play("intro_text_in", 0, 0.0f);
		m_Fading		= false;
		m_Dialog		= false;
		m_Done			= false;
		m_AllowSkip		= false;

		// The screen stays awake during the intro; ShowDialog restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	//
	private void ShowDialog() {
		IntroPanel.SetActive(false);

		//
		DialogPanel.FontSize = (Screen.height * 21 / 700) + 1;
		DialogPanel.Open(Singleton<Main>.Instance.Text.Get("tuto_intro"), string.Empty);

		Text    objNow 	= UnityTools.FindChildComponentdByName<Text>(DialogPanel.gameObject, "Now");
		objNow.text   	= Singleton<Main>.Instance.Text.Get("intro_nowdays");
		objNow.fontSize	= Screen.height * 19 / 700 + 1;
		m_Dialog = true;

		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	// Update is called once per frame
	void Update() {
		m_Timer -= Time.deltaTime;

		if(false == m_Dialog) {
			if(m_CurrentSubtitle < m_Subtitles.Length) {
				// Each subtitle takes two timer expiries: the first starts the fade-out and waits
				// 0.7 s plus the next subtitle's Delay, the second advances the index and shows
				// the next text or hides the background after the last one.
				if(m_Timer < 0.0f) {
					if (false == m_Fading) {
						m_TextAnimator.Play("intro_text_out", 0, 0.0f);
						m_Timer = SUB_FADE_DURATION;
						if(m_CurrentSubtitle < m_Subtitles.Length - 1) {
							m_Timer += m_SubSync[m_CurrentSubtitle + 1].Delay;
						}
						m_Fading	= true;
					} else {
						++m_CurrentSubtitle;
						if(m_CurrentSubtitle < m_Subtitles.Length) {
							m_Timer			= (m_SubSync[m_CurrentSubtitle].Duration);
							m_Text.text		= (m_Subtitles[m_CurrentSubtitle]);
							m_TextAnimator.Play("intro_text_in", 0, 0.0f);
						} else {
							m_BgText.SetActive(false);
						}
						m_Fading = false;
					}
				}
			} else {
				if(null != m_IntroAnim) {
					AnimatorStateInfo stateInfo = m_IntroAnim.GetCurrentAnimatorStateInfo(0);
					// Layer 0 progress past 90% allows a tap to skip ahead, and at 99% the dialog
					// opens by itself.
					if(stateInfo.normalizedTime > 0.9f) {
						m_AllowSkip = true;
						if(stateInfo.normalizedTime >= 0.99f) {
							ShowDialog();
						}
					}
				}
			}
		} else {
			// While the dialog shows, completion is detected by polling the panel until it reports
			// closed.
			if(false == DialogPanel.IsOpened()) {
				m_Done = true;
			}
		}
	}

	public bool IsDone() {
		return(m_Done);
	}

	//Callback
	public void OnIntroTouch() {
		// Taps count only once the index equals the subtitle count and Update has seen the
		// animation pass 90%.
		if(m_CurrentSubtitle != m_Subtitles.Length) {
			return;
		}

		if(false == m_AllowSkip) {
			return;
		}

		ShowDialog();
	}
}
