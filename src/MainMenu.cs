/*
 * Drives the main menu: it starts Main, checks inspector references, unpauses account tasks, and
 * each frame handles credits, a one-time saved-game check after login, the invite panel and
 * delayed music.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour {

	public Credits		GameCredits;
	public GameObject	MenuCanvas;
	public GameObject	PanelLock;
	public GameObject	PanelInvited;

	/// <summary>
	/// Music delay in seconds
	/// </summary>
	public float		m_MusicDelay;
	public float		m_TouchDelay;

	protected AudioSource m_Music;
	protected bool		m_SavedGameChecked;
	protected bool		m_InviteDisplayed;

	private void Start() {

		// Main is the core of the game
		Main main = Singleton<Main>.Instance;
		main.Start();

		// Check compo
		if (GameCredits == null) {
			Debug.LogError("Please specify Credits gameobject");
		}
		if (MenuCanvas == null) {
			Debug.LogError("Please specify main menu canvas");
		}
		if (PanelLock == null) {
			Debug.LogError("Please specify lock panel");
		}
		if (PanelInvited == null) {
			Debug.LogError("Please specify 'invited' panel");
		}

		// Sounds
		m_Music = gameObject.GetComponent<AudioSource>();
		// The first playback starts after 0.25 s. After each play the delay is 20 s, counted only
		// while the music is stopped.
		m_MusicDelay = 0.25f;

		// Unpause
		Singleton<Main>.Instance.Account.PauseTasks = false;

		// Show friend invite
		m_InviteDisplayed = false;
		if (!string.IsNullOrEmpty(Singleton<Main>.Instance.Account.FacebookInviteId)) {
			m_InviteDisplayed = true;
			PanelInvited.SetActive(true);
		}
	}

	public void StartCredits() {
		if (!GameCredits.gameObject.activeSelf) {
			MenuCanvas.SetActive(false);
			GameCredits.gameObject.SetActive(true);
			// Stops the tap that opened the credits from closing them at once.
			m_TouchDelay = 0.2f;
			// Keeps the screen awake during the credits; Update restores the system setting when
			// the menu canvas comes back.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}
	
	private void Update () {

		// Touch gestion
		if (m_TouchDelay > 0.0f) {
			m_TouchDelay -= Time.deltaTime;
		} else {
			if (GameCredits.gameObject.activeSelf) {
				if (Input.anyKey || Input.touchCount > 0) {
					GameCredits.gameObject.SetActive(false);
				}
			}
		}

		// Saved game
		if (!m_SavedGameChecked) {
			if (Singleton<Main>.Instance.Account.State == AccountManager.EState.LOGGED_IN) {
				Singleton<Main>.Instance.Account.CheckSavedGame();
				m_SavedGameChecked = true;
			}
		}

		// Show friend invite
		if (!string.IsNullOrEmpty(Singleton<Main>.Instance.Account.FacebookInviteId)) {
			// Unlike Start, this path also needs Player.Invited to be false, and it hides the
			// credits so the panel is visible.
			if (!m_InviteDisplayed && !Singleton<Main>.Instance.Player.Invited) {
				m_InviteDisplayed = true;
				PanelInvited.SetActive(true);
				if (GameCredits.gameObject.activeSelf) {
					GameCredits.gameObject.SetActive(false);
				}
			}
		}

		// Credits UI
		if (!MenuCanvas.activeSelf) {
			if (!GameCredits.gameObject.activeSelf) {
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				MenuCanvas.SetActive(true);
			}
		}

		// Sounds
		if (Singleton<Main>.Instance.Player.EnableMusic) {
			if (!m_Music.isPlaying) {
				m_MusicDelay -= Time.deltaTime;
				if (m_MusicDelay < 0.0f) {
					m_Music.Play();
					m_MusicDelay = 20.0f;
				}
			}
		} else if (m_Music.isPlaying) {
			m_Music.Stop();
			m_MusicDelay = 0.0f;
		}
	}
}
