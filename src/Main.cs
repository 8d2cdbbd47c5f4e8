/*
 * Keeps one persistent game controller that sets up localisation, player data, input, dialogs,
 * in-app purchases, ads, the game server and Facebook, then runs per-frame housekeeping. Start is
 * guarded by m_Initialized, so later calls such as the one from MainMenu.Start do nothing, and
 * Update does nothing until Start has finished. Each frame Update maps the loaded level to an
 * EScene, counts whole seconds of play, calls AutoSave for local and server saves, and handles the
 * Escape key. The Facebook app-link callback stores an invite id on Account, which the menu reads
 * later.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Advertisements;
using Facebook.Unity;

public class Main: Singleton<Main> {

	/// <summary>
	/// Values index m_SceneIds, and INVALID serves both as that array's length and as the result
	/// for a level that is not recognised.
	/// </summary>
	public enum EScene {
		MAIN_MENU = 0, BONUS, DUNGEON, BATTLE, INVALID
	};

	private const string UnityAdsId = "UNITY_ADS_GAME_ID";

	public PlayerData Player;
	public LocalisedText Text;
	public SlideEvent Slide;

	public InAppManager InApp;
	public AccountManager Account;

	public static UILockScreen LockInterface;

	protected UISimpleDialog m_SimpleDialog;

	public UISimpleDialog SimpleDialog {
		get { return m_SimpleDialog; }
	}

	protected float m_LastEscapeKey;
	protected float m_LastAutoSave;
	protected bool m_NeedWebSave;
	protected float m_LastWebSave;
	/// <summary>
	/// Whole seconds of play not yet added to TotalPlayTime; m_PlayTimeDelta carries the fraction
	/// of a second between frames.
	/// </summary>
	protected long m_PlayTime;
	protected float m_PlayTimeDelta;

	protected bool m_Initialized;
	private bool m_AppLinkFetched;

	/// <summary>
	/// Maps each EScene to the build index found at runtime, with -1 meaning not seen yet.
	/// </summary>
	private int[] m_SceneIds = new int[(int)EScene.INVALID];
	public static EScene CurrentScene = EScene.INVALID;

	protected Main() { }

	public void Start() {
		if (m_Initialized) {
			return;
		}
		Debug.Log("Main::Start");
		// The reset must come before any GetScene call, because the default 0 would make build
		// index 0 match MAIN_MENU.
		for (int i = 0; i < m_SceneIds.Length; i++) {
			m_SceneIds[i] = -1;
		}
		Text = LocalisedText.Instance; 
		Text.Init("en", true);

		gameObject.AddComponent<Tutorial>();

		Player = new PlayerData();
		Player.Load();
		m_LastAutoSave = Time.time;
		m_LastWebSave = m_LastAutoSave;
		InitInput();

		m_SimpleDialog = gameObject.GetComponent<UISimpleDialog>();
		if (m_SimpleDialog == null) {
			m_SimpleDialog = gameObject.AddComponent<UISimpleDialog>();
		}

		InApp = new InAppManager();
		InitUnityAds();

		Debug.Log("CHARTBOOST is enabled");
		ChartboostSDK.Chartboost.setAutoCacheAds(false);
		ChartboostSDK.Chartboost.Create();

		Singleton<GameServer>.Instance.Initialize("com.zenlara.dungeonfever.f2p", "1.0.2");

		FB.Init(OnFacebookInit);

		Account = gameObject.AddComponent<AccountManager>();
		Player.ActivatePlayer();

		m_Initialized = true;
	}

	protected void OnFacebookInit() {
		if (FB.IsInitialized) {
			m_AppLinkFetched = false;
			FB.GetAppLink(OnFacebookAppLink);
		} else {
			Debug.LogError("Error initializing Facebook!");
		}
	}

	/// <summary>
	/// Checks three invite signals in order, and the first match sets FacebookInviteId and returns:
	/// a request_ids query parameter in Url gives the real request id, while a TargetUrl containing
	/// "invite" or an "extras" entry (string or dictionary) mentioning fb_app_id gives the literal
	/// "invite". If none matches, FacebookInviteId is left as it was.
	/// </summary>
	protected void OnFacebookAppLink(IAppLinkResult _Result) {
		Debug.Log("[DeepLink] Raw: " + _Result.RawResult);
		if (!string.IsNullOrEmpty(_Result.Url)) {
			Debug.Log("[DeepLink] Url: " + _Result.Url);
			Uri uri = new Uri(_Result.Url);
			// This substring test is looser than the parser, so a query that only contains the
			// text can still yield a null id.
			int requestIndex = uri.Query.IndexOf("request_ids");
			if (requestIndex != -1) {
				Account.FacebookInviteId = GetFBAppRequestIDFromQuery(uri.Query);
				Debug.Log("[DeepLink] Invited with appRequestId=" + Account.FacebookInviteId);
				return;
			}
		}
		if (!string.IsNullOrEmpty(_Result.TargetUrl)) {
			Debug.Log("[DeepLink] TargetUrl: " + _Result.TargetUrl);
			if (_Result.TargetUrl.Contains("invite")) {
				Debug.Log("[DeepLink] Invited without appRequestId");
				Account.FacebookInviteId = "invite";
				return;
			}
		}

		if (_Result.ResultDictionary != null) {
			Debug.Log("[DeepLink] ResultDictionary has " + _Result.ResultDictionary.Count + " keys");
			bool isInvite = false;
			IDictionary<string, object> dictionary = null;
			object extrasValue;
			if (_Result.ResultDictionary.TryGetValue("extras", out extrasValue)) {
				if (extrasValue.GetType() == typeof(string)) {
					string extras = (string)extrasValue;
					Debug.Log("[DeepLink] extras string=" + extras);
					if (extras.Contains("fb_app_id")) {
						isInvite = true;
					}
				} else if (extrasValue is IDictionary<string, object>) {
					dictionary = (IDictionary<string, object>)extrasValue;
					Debug.Log("[DeepLink] extras dict has " + dictionary.Count + " keys");
					if (dictionary.ContainsKey("fb_app_id")) {
						isInvite = true;
					}
				}
			}
			if (isInvite) {
				Debug.Log("[DeepLink] Invited with a Facebook App Id");
				Account.FacebookInviteId = "invite";
				return;
			}
		}
	}

	/// <summary>
	/// Example: "?a=1&amp;request_ids=123,456" splits to the tokens "request_ids" and "123,456",
	/// giving "123". If the key repeats, the last one wins; null is returned if it is absent or has
	/// no '='.
	/// </summary>
	protected string GetFBAppRequestIDFromQuery(string query) {
		string result = null;
		string[] queryValues = query.TrimStart('?').Split('&');
		foreach (var value in queryValues) {
			string[] tokens = value.Split('=');
			if (tokens[0] == "request_ids" && tokens.Length > 1) {
				string[] ids = tokens[1].Split(',');
				result = ids[0];
			}
		}
		return result;
	}

	private void InitUnityAds() {
		if (!string.IsNullOrEmpty(UnityAdsId)) {
			Debug.Log("Starting UnityAds");
			Advertisement.debugLevel = Advertisement.DebugLevel.None;
			Advertisement.Initialize(UnityAdsId, false);
		} else {
			Debug.LogWarning("Missing UnityAds App Id");
		}
	}

	private void InitInput() {
		if (gameObject.GetComponent<TouchScript.TouchManager>() == null) {
			gameObject.AddComponent<TouchScript.TouchManager>();
			gameObject.AddComponent<TouchScript.InputSources.MouseInput>();
			gameObject.AddComponent<TouchScript.InputSources.MobileInput>();
			if (Slide == null) {
				Slide = gameObject.GetComponent<SlideEvent>();
			}
			if(Slide == null) {
				Slide = gameObject.AddComponent<SlideEvent>();
			}
		}
	}

	/// <summary>
	/// A local save needs _Now or more than 2 s since the last one, plus unsaved changes.
	/// m_LastAutoSave only moves when a save happens, so after 2 s the check runs every frame until
	/// something changes. A web save is only flagged by a local save with a nickname, is throttled
	/// to 40 s unless _Now, and needs a server account with no compatibility issue.
	/// </summary>
	private void AutoSave(bool _Now) {
		float now = Time.time;
		if (_Now || now - m_LastAutoSave > 2.0f) {
			if (Player.HasChanged()) {
				Debug.Log("Auto saving...");
				// Adds the pending whole seconds plus one, so 5 pending seconds add 6; the
				// fractional remainder is then dropped.
				Player.Stats.TotalPlayTime += m_PlayTime + 1;
				Player.Save();
				m_LastAutoSave = now;
				m_PlayTime = 0;
				m_PlayTimeDelta = 0.0f;
				m_NeedWebSave = !string.IsNullOrEmpty(Player.Nickname);
			}
		}
		if(m_NeedWebSave && Singleton<GameServer>.Instance != null && Singleton<GameServer>.Instance.HasServerAccount && !Singleton<GameServer>.Instance.CompatibilityIssue) {
			if (_Now || now - m_LastWebSave > 40.0f) {
				Debug.Log("Saving to server...");
				// The save string is UTF-8 encoded, then Base64 encoded; level and total play time
				// go along as separate fields.
				string userData = Convert.ToBase64String(Encoding.UTF8.GetBytes(Player.SaveToString()));
				Dictionary<string, object> userPerf = new Dictionary<string, object>();
				userPerf["score"] = Player.Level;
				userPerf["playtimecycles"] = Player.Stats.TotalPlayTime;
				Singleton<GameServer>.Instance.SaveGame(userData, userPerf);
				m_LastWebSave = now;
				m_NeedWebSave = false;
			}
		}
	}

	private EScene GetScene(int _Id) {
		for (int i = 0; i < m_SceneIds.Length; i++) {
			if (m_SceneIds[i] == _Id) {
				return (EScene)i;
			}
		}
		return EScene.INVALID;
	}

	/// <summary>
	/// A recognised level name records its build index so later frames find it through GetScene. An
	/// unknown name leaves the table alone and returns INVALID, so registration is tried again each
	/// frame.
	/// </summary>
	private EScene RegisterCurrentScene() {
		string name = Application.loadedLevelName;
		int id = Application.loadedLevel;
		EScene found = EScene.INVALID;
		if (name == "rooms_loader") {
			found = EScene.DUNGEON;
		} else if (name == "battle_loader") {
			found = EScene.BATTLE;
		} else if (name == "main_menu") {
			found = EScene.MAIN_MENU;
		} else if (name == "bonus_loader") {
			found = EScene.BONUS;
		}
		if (found != EScene.INVALID) {
			m_SceneIds[(int)found] = id;
		}
		return found;
	}

	private void Update() {
		if (Instance != null && Instance.m_Initialized) {
			CurrentScene = GetScene(Application.loadedLevel);
			if (CurrentScene == EScene.INVALID) {
				CurrentScene = RegisterCurrentScene();
			}

			float now = Time.time;
			float delta = Time.deltaTime;

			if(CurrentScene != EScene.INVALID) {
				m_PlayTimeDelta += delta;
				// Example: frame times add up to 1.03, so 1 goes into m_PlayTime and 0.03 is
				// carried over. Time is counted only inside a recognised scene.
				if(m_PlayTimeDelta > 1.0f) {
					int deltaFlo = (int)m_PlayTimeDelta;
					m_PlayTime += deltaFlo;
					m_PlayTimeDelta -= deltaFlo;
				}
			}

			AutoSave(false);

			if (!IsLockedScreen()) {
				if (Input.GetKey(KeyCode.Escape)) {
					// GetKey stays true while the key is held, so a 0.2 s gap keeps one press from
					// firing every frame.
					if (now - m_LastEscapeKey > 0.2f) {
						m_LastEscapeKey = now;
						// Escape first cancels an open dialog. Otherwise the dungeon and bonus
						// scenes return to the main menu, and other scenes ask to quit;
						// OnQuitDialog unsubscribes itself so handlers do not stack up.
						if (SimpleDialog.Result == UISimpleDialog.EResult.WAITING) {
							SimpleDialog.Cancel();
						} else if (!Application.isLoadingLevel) {
							if (CurrentScene == EScene.DUNGEON || CurrentScene == EScene.BONUS) {
								Application.LoadLevel("main_menu");
							} else {
								LockScreen();
								SimpleDialog.Text = Text.Get("question_quit_game");
								SimpleDialog.Handler += OnQuitDialog;
								SimpleDialog.ButtonType = UISimpleDialog.EButtons.YES_NO;
								SimpleDialog.Show();
							}
						}
					}
				}
			}

			// Retried every frame while still INVALID.
			if (InApp.State == InAppManager.EState.INVALID) {
				InApp.Initialize();
			}
		}	
	}

	/// <summary>
	/// Is Main loaded and initialized ?
	/// </summary>
	/// <returns><c>true</c>, if ready, <c>false</c> otherwise.</returns>
	public bool IsReady() {
		// Reads through Instance rather than this object.
		return Instance.m_Initialized;
	}

	public static void LockScreen() {
		if (LockInterface != null) {
			LockInterface.On();
		}
	}

	public static void UnlockScreen() {
		if (LockInterface != null) {
			LockInterface.Off();
		}
	}

	public static bool IsLockedScreen() {
		return Instance != null && LockInterface != null && LockInterface.IsOn();
	}

	public void OnQuitDialog(object _Sender, UISimpleDialog.EResult _Result) {
		UnlockScreen();
		SimpleDialog.Handler -= OnQuitDialog;
		if (_Result == UISimpleDialog.EResult.YES) {
			Application.Quit();
		}
	}

	private void OnDestroy() {
		AutoSave(true);
		Singleton<Main>.applicationIsQuitting = true;		
	}

	/// <summary>
	/// Called on both pause and resume, and each call forces a save.
	/// </summary>
	private void OnApplicationPause(bool _Pause) {
		AutoSave(true);
	}
};
