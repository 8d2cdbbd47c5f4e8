/*
 * Drives the account panel as a small state machine over EState. Buttons call OnLoginAccount,
 * OnCreateAccount or the provider handlers, which start a login through Main's AccountManager.
 * Update then polls that manager each frame and moves the panel to CHECKSAVE, LOGGED_IN or ERROR,
 * or back to NO_ACCOUNT. ChangeState is where the matching sub-panel is shown, the form fields are
 * reset and the description or statistics text is filled. The email form is checked locally by
 * OnEmailSet, OnPasswordSet and OnPasswordConfirmSet before OnLoginEmail sends anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIAccount : UIBasePanel {

	public GameObject PanelNoAccount;
	public GameObject PanelLogin;
	public GameObject PanelLoggedIn;

	// Login panel
	private UIValidInvalid CheckPassword;
	private UIValidInvalid CheckEmail;
	private UIValidInvalid CheckPasswordConfirm;

	private Text m_Description;
	private InputField m_Email;
	private InputField m_Password;
	private InputField m_PasswordConfirm;
	private Button m_ButtonEmail;
	private Vector3 m_DefaultEmailPosition;
	private Text m_AccountInfos;

	private EState m_State;
	private enum EState {
		NO_ACCOUNT,
		CREATE_ACCOUNT,
		LOGIN,
		CHECKSAVE,
		LOGGED_IN,
		ERROR,
	};

	/// <summary>
	/// When the panel was never started, UIBasePanel.Open calls Start through virtual dispatch, so
	/// these lookups are filled before Open's ChangeState uses them.
	/// </summary>
	protected override void Start() {
		base.Start();
		if (PanelNoAccount == null) {
			Debug.LogError("Please specify the PanelNoAccount");
		}
		if (PanelLogin == null) {
			Debug.LogError("Please specify the PanelLogin");
		}
		Text lTitle = UnityTools.FindChildComponentdByName<Text>(gameObject, "account_title");
		lTitle.text = LocalisedText.Instance.Get("profile");
		m_Description = UnityTools.FindChildComponentdByName<Text>(gameObject, "account_desc");
		m_Email = GUITools.SetInputFieldPlaceholder(PanelLogin, "InputEmail", LocalisedText.Instance.Get("email"));
		m_Password = GUITools.SetInputFieldPlaceholder(PanelLogin, "InputPassword", LocalisedText.Instance.Get("password"));
		m_PasswordConfirm = GUITools.SetInputFieldPlaceholder(PanelLogin, "InputPasswordConfirm", LocalisedText.Instance.Get("password_confirm"));
		CheckEmail = UnityTools.FindChildComponentdByName<UIValidInvalid>(PanelLogin, "CheckEmail");
		CheckPassword = UnityTools.FindChildComponentdByName<UIValidInvalid>(PanelLogin, "CheckPassword");
		CheckPasswordConfirm = UnityTools.FindChildComponentdByName<UIValidInvalid>(PanelLogin, "CheckPasswordConfirm");
		m_ButtonEmail = UnityTools.FindChildComponentdByName<Button>(gameObject, "LoginEmail");
		m_DefaultEmailPosition = m_ButtonEmail.GetComponent<RectTransform>().position;
		m_AccountInfos = UnityTools.FindChildComponentdByName<Text>(gameObject, "account_infos");
	}

	void Update() {
		AccountManager lAccountM = Singleton<Main>.Instance.Account;
		if (lAccountM.State == AccountManager.EState.LOGGED_IN && m_State != EState.LOGGED_IN) {
			switch (m_State) {
			// Only a login begun from this panel's LOGIN state checks for a cloud save. Any other
			// state, including CHECKSAVE on a later frame while the manager still reports
			// LOGGED_IN, goes straight to LOGGED_IN.
			case EState.LOGIN:
				// Check need to load save
				lAccountM.CheckSavedGame();
				ChangeState(EState.CHECKSAVE);
				break;
			default:
				ChangeState(EState.LOGGED_IN);
				break;
			}
		}
		if (lAccountM.State == AccountManager.EState.ERROR && m_State != EState.ERROR) {
			// A user cancel is silently reset without showing the error text, back to the sign-in
			// choices.
			if (lAccountM.Error != AccountManager.EError.USER_CANCELLED) {
				ChangeState(EState.ERROR);
			} else {
				ChangeState(EState.NO_ACCOUNT);
			}
			lAccountM.Reset();
		}
	}

	public override void Open() {
		base.Open();
		// The logged-in view needs both a server account and an auth method other than NONE;
		// otherwise the sign-in choices are shown.
		if (Singleton<GameServer>.Instance.HasServerAccount && Singleton<GameServer>.Instance.AuthMethod != GameServer.EAuthMethod.NONE) {
			ChangeState(EState.LOGGED_IN);
		} else {
			ChangeState(EState.NO_ACCOUNT);
		}
	}

	public override void Close() {
		// An unfinished create or login is reset before the panel animates out, which also clears
		// the typed passwords.
		if (m_State == EState.CREATE_ACCOUNT || m_State == EState.LOGIN) {
			ChangeState(EState.NO_ACCOUNT);
		}
		base.Close();
	}

	private void ChangeState(EState _State) {
		m_State = _State;
		// The common reset comes first: only NO_ACCOUNT and LOGGED_IN show a sub-panel, the login
		// form is always hidden here, and the confirm fields are made visible again before the
		// per-state text is set.
		PanelNoAccount.SetActive(m_State == EState.NO_ACCOUNT);
		PanelLogin.SetActive(false);
		PanelLoggedIn.SetActive(m_State == EState.LOGGED_IN);
		m_ButtonEmail.GetComponent<RectTransform>().position = m_DefaultEmailPosition;
		m_PasswordConfirm.gameObject.SetActive(true);
		CheckPasswordConfirm.gameObject.SetActive(true);
		switch (m_State) {
		case EState.NO_ACCOUNT: 
			m_Description.text = LocalisedText.Instance.Get("account_secure_desc");
			break;
		case EState.LOGIN: 
			break;
		case EState.CREATE_ACCOUNT: 
			break;
		case EState.CHECKSAVE: 
			m_Description.text = LocalisedText.Instance.Get("checking_cloud_savedgame");
			break;
		case EState.LOGGED_IN:
			m_Description.text = string.Empty;
			string lInfos = string.Empty;
			// When a server account exists, its nickname replaces the local player nickname.
			string lNickname = Singleton<Main>.Instance.Player.Nickname;
			if (Singleton<GameServer>.Instance.HasServerAccount) {
				lNickname = Singleton<GameServer>.Instance.Nickname;
			}
			lInfos = "<b>" + PrString(lNickname, string.Empty) + "</b>\n";
			if (Singleton<Main>.Instance.InApp.HasMegaBoost()) {
				lInfos += PrString(LocalisedText.Instance.Get("has_full_boost"), string.Empty);
			}
			if (Singleton<Main>.Instance.Player.XpBoosts > 0) {
				lInfos += PrString(LocalisedText.Instance.Get("nb_xp_boost"), Singleton<Main>.Instance.Player.XpBoosts.ToString());
			}
			lInfos += PrString(LocalisedText.Instance.Get("total_experience"), Singleton<Main>.Instance.Player.Experience.ToString());
			lInfos += PrString(LocalisedText.Instance.Get("total_gold"), Singleton<Main>.Instance.Player.Stats.TotalGold.ToString());
			lInfos += PrString(LocalisedText.Instance.Get("best_score"), Singleton<Main>.Instance.Player.Stats.BestScore.ToString());
			lInfos += PrString(LocalisedText.Instance.Get("best_win_streak"), Singleton<Main>.Instance.Player.Stats.BestWinStreak.ToString());
			long lTotalSec = Singleton<Main>.Instance.Player.Stats.TotalPlayTime;
			// The seconds are split into a TimeSpan. E.g. 90061 s gives 1501 min, 25 h and 1 day,
			// so TimeSpan(1, 1, 1, 1) prints as 1.01:01:01.
			long lTotalMin = lTotalSec/60;
			long lTotalHour = lTotalMin/60;
			int lTotalDays = (int) (lTotalHour/24);
			TimeSpan lPlayTime = new TimeSpan(lTotalDays, (int) (lTotalHour % 24), (int) (lTotalMin % 60), (int) (lTotalSec % 60));
			lInfos += PrString(LocalisedText.Instance.Get("total_play_time"), lPlayTime.ToString());
			if (Singleton<GameServer>.Instance.HasServerAccount) {
				lInfos += "\n";
				lInfos += "\n" + "<i>" + PrString("Id", Singleton<GameServer>.Instance.FriendCode) + "</i>\n";
			}
			m_AccountInfos.text = lInfos;
			break;
		case EState.ERROR: 
			m_Description.text = Singleton<Main>.Instance.Account.ErrorMessage;
			break;
		}
		// Passwords are wiped on every state change, while the email is kept and checked again if
		// it is not empty.
		m_Password.text = string.Empty;
		m_PasswordConfirm.text = string.Empty;
		if (m_Email.text.Length < 1) {
			CheckEmail.State = UIValidInvalid.EState.EMPTY;
		} else {
			OnEmailSet();
		}
		CheckPassword.State = UIValidInvalid.EState.EMPTY;
		CheckPasswordConfirm.State = UIValidInvalid.EState.EMPTY;
	}

	/// <summary>
	/// Builds one rich-text line: the label in one colour, then the value in another only when it
	/// is not empty, always ending with a newline.
	/// </summary>
	private string PrString(string _Left, string _Right) {
		string lStr = "<color=#FFA749FF>" + _Left + "</color>";
		if (!string.IsNullOrEmpty(_Right)) {
			lStr += "   <color=#FFE200FF>" + _Right + "</color>";
		}
		lStr += "\n";
		return lStr;
	}

	public void OnLoginAccount() {
		// IsOpened is true only while panel_in is the current animation, so clicks during closing
		// are ignored.
		if (!IsOpened()) {
			return;
		}
		// Both entry buttons start the Facebook login right after setting the state, and that
		// state decides whether Login is asked to create an account.
		ChangeState(EState.LOGIN);
		OnLoginFB();
	}

	public void OnCreateAccount() {
		if (!IsOpened()) {
			return;
		}
		ChangeState(EState.CREATE_ACCOUNT);
		OnLoginFB();
	}

	public void OnLater() {
		// A player with an avatar is shown the stats view; otherwise the panel closes.
		if (Singleton<Main>.Instance.Player.Avatar != EAvatar.NONE) {
			ChangeState(EState.LOGGED_IN);
		} else {
			OnBack();
		}
	}

	public void OnBack() {
		Close();
	}

	public void OnPrivacy() {
		Application.OpenURL("http://www.gamestudio.example/privacy/");
	}

	public void OnLoginFB() {
		Singleton<Main>.Instance.Account.Login(GameServer.EAuthMethod.FACEBOOK, m_State == EState.CREATE_ACCOUNT, string.Empty, string.Empty);
	}

	public void OnLoginGoogle() {
		Singleton<Main>.Instance.Account.Login(GameServer.EAuthMethod.GOOGLE, m_State == EState.CREATE_ACCOUNT, string.Empty, string.Empty);
	}

	public void OnLoginEmail() {
		// Both checks are recomputed from the current field text, so the early returns below see
		// fresh states.
		OnEmailSet();
		OnPasswordSet();
		if (CheckEmail.State != UIValidInvalid.EState.VALID) {
			return;
		}
		if (CheckPassword.State != UIValidInvalid.EState.VALID) {
			return;
		}
		if (m_State == EState.CREATE_ACCOUNT) {
			// ChangeState sets the confirm state to EMPTY, and only OnPasswordConfirmSet sets it
			// otherwise. When it is not VALID, it is recomputed here and the user must press
			// again.
			if (CheckPasswordConfirm.State != UIValidInvalid.EState.VALID) {
				OnPasswordConfirmSet();
				return;
			}
		}
		Singleton<Main>.Instance.Account.Login(GameServer.EAuthMethod.EMAIL, m_State == EState.CREATE_ACCOUNT, m_Email.text, m_Password.text);
	}

	public void OnEmailSet() {
		// An email is accepted on length alone, at 6 or more characters.
		if (m_Email.text.Length > 5) {
			CheckEmail.State = UIValidInvalid.EState.VALID;
		} else {
			CheckEmail.State = UIValidInvalid.EState.INVALID;
		}
	}

	public void OnPasswordSet() {
		// A password must be 6 to 20 characters long.
		if (m_Password.text.Length > 5 && m_Password.text.Length < 21) {
			CheckPassword.State = UIValidInvalid.EState.VALID;
		} else {
			CheckPassword.State = UIValidInvalid.EState.INVALID;
		}
	}

	public void OnPasswordConfirmSet() {
		// This reads CheckPassword's current state, so OnPasswordSet must have run for the latest
		// password.
		if (m_Password.text == m_PasswordConfirm.text && CheckPassword.State == UIValidInvalid.EState.VALID) {
			CheckPasswordConfirm.State = UIValidInvalid.EState.VALID;
		} else {
			CheckPasswordConfirm.State = UIValidInvalid.EState.INVALID;
		}
	}
}
