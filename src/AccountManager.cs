using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Facebook.Unity;

/// <summary>
/// The player's server account: the anonymous profile made at first start, signing in or securing
/// the profile with email, Facebook or Google, the cloud save check and the friends list. Callers
/// poll State, or listen to AccountHandler, raised when an operation ends. Only GameServer talks to
/// the server.
/// </summary>
public class AccountManager : MonoBehaviour {

	public enum EState {
		NOT_READY,		// Not signed in: no profile, or only the anonymous one
		BUSY,			// An operation is running
		LOGGED_IN,		// Signed in with an auth method
		ERROR			// The last operation failed: see Error, ServerError and ErrorMessage
	};

	public enum EError {
		NONE,
		USER_CANCELLED,
		SOCIAL_ERROR,
		SERVER_ERROR
	};

	/// <summary>
	/// A Facebook friend of the player, for the avatar pictures. Picture caches the download.
	/// </summary>
	public class FBFriend {
		public string Id;
		public string PictureURL;
		public Texture2D Picture;
	}

	public delegate void AccountCB(AccountManager _Account);
	public event AccountCB AccountHandler;

	/// <summary>
	/// Set by the deep link; handed to the server once logged in with Facebook, then cleared.
	/// </summary>
	public string FacebookInviteId;
	/// <summary>
	/// Stops the background tasks: the invite, the friends list and the friends' games.
	/// </summary>
	public bool PauseTasks;

	private const float FRIENDS_DELAY = 300.0f;
	private static readonly List<string> FB_PERMISSIONS = new List<string>() { "public_profile", "user_friends" };

	private enum EAction {
		PROFILE, LOGIN, SECURE, REFRESH
	};

	protected EState m_State = EState.NOT_READY;
	protected EError m_Error = EError.NONE;
	protected GameServerRequest.EErrorCode m_ServerError = GameServerRequest.EErrorCode.NONE;
	protected string m_ErrorMessage = string.Empty;
	protected bool m_FacebookAuthorized;

	private EAction m_Action;
	private GameServer.EAuthMethod m_Method;
	private string m_Email;
	private string m_Password;
	private bool m_TaskRunning;
	private float m_NextFriendsUpdate;
	private FriendData m_SyncedFriend;
	private Dictionary<string, FBFriend> m_FBFriends = new Dictionary<string, FBFriend>();

	public EState State { get { return m_State; } }
	public EError Error { get { return m_Error; } }
	public GameServerRequest.EErrorCode ServerError { get { return m_ServerError; } }
	public string ErrorMessage { get { return m_ErrorMessage; } }
	public bool FacebookAuthorized { get { return m_FacebookAuthorized; } }

	private void Start() {
		GameServer server = Singleton<GameServer>.Instance;
		if (server.HasServerAccount) {
			Debug.Log("[Account] Server account " + server.UserId + " (" + server.AuthMethod + ")");
			// An anonymous profile is not signed in (UIAccount offers to secure it).
			m_State = server.AuthMethod != GameServer.EAuthMethod.NONE ? EState.LOGGED_IN : EState.NOT_READY;
		} else {
			Debug.Log("[Account] No server account: creating the anonymous profile");
			Begin(EAction.PROFILE, GameServer.EAuthMethod.NONE, string.Empty, string.Empty);
			server.CreateProfile(Singleton<Main>.Instance.Player.Nickname, OnProfileCreated);
		}
	}

	/// <summary>
	/// _Create secures the current profile with the method (CreateAccount); otherwise signs in to
	/// the profile the method already opens.
	/// </summary>
	public void Login(GameServer.EAuthMethod _Method, bool _Create, string _Email, string _Password) {
		if (_Create) {
			CreateAccount(_Method, _Email, _Password);
		} else {
			Debug.Log("[Account] Login with " + _Method);
			Begin(EAction.LOGIN, _Method, _Email, _Password);
			SignIn();
		}
	}

	/// <summary>
	/// Secures the anonymous profile with the method, creating the profile first when there is none.
	/// </summary>
	public void CreateAccount(GameServer.EAuthMethod _Method, string _Email, string _Password) {
		Debug.Log("[Account] Create account with " + _Method);
		Begin(EAction.SECURE, _Method, _Email, _Password);
		if (Singleton<GameServer>.Instance.HasServerAccount) {
			SignIn();
		} else {
			Singleton<GameServer>.Instance.CreateProfile(Singleton<Main>.Instance.Player.Nickname, OnProfileCreated);
		}
	}

	public void AddAuthMethod(GameServer.EAuthMethod _Method, string _Email, string _Password) {
		Debug.Log("[Account] Add auth method " + _Method);
		Begin(EAction.SECURE, _Method, _Email, _Password);
		SignIn();
	}

	/// <summary>
	/// Signs in to the social network again for a fresh token; the server is not asked.
	/// </summary>
	public void RefreshSocialLogin(GameServer.EAuthMethod _Method) {
		Debug.Log("[Account] Refresh social login " + _Method);
		Begin(EAction.REFRESH, _Method, string.Empty, string.Empty);
		SignIn();
	}

	/// <summary>
	/// Clears the error and leaves the account NOT_READY.
	/// </summary>
	public void Reset() {
		m_State = EState.NOT_READY;
		m_Error = EError.NONE;
		m_ServerError = GameServerRequest.EErrorCode.NONE;
		m_ErrorMessage = string.Empty;
	}

	/// <summary>
	/// Forgets the profile on this device.
	/// </summary>
	public void DeleteAccount() {
		Debug.Log("[Account] Delete account " + Singleton<GameServer>.Instance.UserId);
		Singleton<GameServer>.Instance.DeleteProfile();
		Reset();
	}

	/// <summary>
	/// Reads the server's save and restores it when it holds more play time than the player's, that
	/// is when another install made it. Ends LOGGED_IN, with or without a save.
	/// </summary>
	public void CheckSavedGame() {
		Debug.Log("[Account] Checking the cloud saved game");
		m_State = EState.BUSY;
		Singleton<GameServer>.Instance.GetMySaveGame(true, OnSavedGame);
	}

	public bool GetFBFriendData(string _FacebookId, out FBFriend _Friend) {
		return m_FBFriends.TryGetValue(_FacebookId, out _Friend);
	}

	/// <summary>
	/// One task at a time, while idle: the Facebook invite, the friends list every FRIENDS_DELAY
	/// seconds, then the game of each friend that needs a sync.
	/// </summary>
	private void Update() {
		GameServer server = Singleton<GameServer>.Instance;
		if (PauseTasks || m_TaskRunning || m_State == EState.BUSY || !server.HasServerAccount) {
			return;
		}
		if (m_State == EState.LOGGED_IN && m_FacebookAuthorized && !string.IsNullOrEmpty(FacebookInviteId)) {
			Debug.Log("[Account] Processing Facebook invite " + FacebookInviteId);
			m_TaskRunning = true;
			server.ProcessFBAppRequest(AccessToken.CurrentAccessToken.TokenString, FacebookInviteId, OnInviteProcessed);
			FacebookInviteId = null;
		} else if (Time.time >= m_NextFriendsUpdate) {
			m_TaskRunning = true;
			m_NextFriendsUpdate = Time.time + FRIENDS_DELAY;
			server.GetFriends(OnFriends);
		} else {
			m_SyncedFriend = Singleton<Main>.Instance.Player.Friends.Find(f => f.NeedSync());
			if (m_SyncedFriend != null) {
				m_TaskRunning = true;
				server.GetFriendGame(m_SyncedFriend.UserId, OnFriendGame);
			}
		}
	}

	private void Begin(EAction _Action, GameServer.EAuthMethod _Method, string _Email, string _Password) {
		m_Action = _Action;
		m_Method = _Method;
		m_Email = _Email;
		m_Password = _Password;
		m_State = EState.BUSY;
	}

	private void End(EState _State) {
		m_State = _State;
		Debug.Log("[Account] State " + m_State);
		if (AccountHandler != null) {
			AccountHandler(this);
		}
	}

	private void SetError(EError _Error, GameServerRequest.EErrorCode _ServerError, string _Message) {
		m_Error = _Error;
		m_ServerError = _ServerError;
		m_ErrorMessage = _Message;
		Debug.LogWarning("[Account] " + m_Action + " " + m_Method + " failed: " + _Error + " " + _Message);
		End(EState.ERROR);
	}

	/// <summary>
	/// The social sign-in for the method; email needs none.
	/// </summary>
	private void SignIn() {
		if (m_Method == GameServer.EAuthMethod.FACEBOOK) {
			FB.LogInWithReadPermissions(FB_PERMISSIONS, OnFacebookLogin);
		} else if (m_Method == GameServer.EAuthMethod.GOOGLE) {
			Social.localUser.Authenticate(OnGoogleLogin);
		} else {
			SendToServer(string.Empty);
		}
	}

	private void SendToServer(string _Token) {
		GameServer server = Singleton<GameServer>.Instance;
		bool login = m_Action == EAction.LOGIN;
		if (m_Action == EAction.REFRESH) {
			End(EState.LOGGED_IN);
		} else if (m_Method == GameServer.EAuthMethod.FACEBOOK) {
			if (login) server.AuthFacebook(_Token, OnSignedIn); else server.SecureProfileFacebook(_Token, OnSignedIn);
		} else if (m_Method == GameServer.EAuthMethod.GOOGLE) {
			if (login) server.AuthGoogle(_Token, OnSignedIn); else server.SecureProfileGoogle(_Token, OnSignedIn);
		} else {
			if (login) server.AuthEmail(m_Email, m_Password, OnSignedIn); else server.SecureProfileEmail(m_Email, m_Password, OnSignedIn);
		}
	}

	private void OnFacebookLogin(ILoginResult _Result) {
		if (_Result.Cancelled) {
			SetError(EError.USER_CANCELLED, GameServerRequest.EErrorCode.NONE, string.Empty);
		} else if (!string.IsNullOrEmpty(_Result.Error)) {
			SetError(EError.SOCIAL_ERROR, GameServerRequest.EErrorCode.NONE, _Result.Error);
		} else {
			m_FacebookAuthorized = true;
			FB.API("/me/friends?fields=id,picture", HttpMethod.GET, OnFacebookFriends);
			SendToServer(AccessToken.CurrentAccessToken.TokenString);
		}
	}

	/// <summary>
	/// The engine's sign-in answers only yes or no, so a refusal counts as cancelled.
	/// </summary>
	private void OnGoogleLogin(bool _Success) {
		if (_Success) {
			SendToServer(Social.localUser.id);
		} else {
			SetError(EError.USER_CANCELLED, GameServerRequest.EErrorCode.NONE, string.Empty);
		}
	}

	private void OnFacebookFriends(IGraphResult _Result) {
		object data;
		if (string.IsNullOrEmpty(_Result.Error) && _Result.ResultDictionary != null && _Result.ResultDictionary.TryGetValue("data", out data)) {
			foreach (object obj in (List<object>)data) {
				Dictionary<string, object> jsonFriend = (Dictionary<string, object>)obj;
				FBFriend friend = new FBFriend();
				friend.Id = (string)jsonFriend["id"];
				object picture;
				if (jsonFriend.TryGetValue("picture", out picture)) {
					friend.PictureURL = (string)((Dictionary<string, object>)((Dictionary<string, object>)picture)["data"])["url"];
				}
				m_FBFriends[friend.Id] = friend;
			}
		}
	}

	private void OnProfileCreated(object _Sender) {
		GameServerRequest request = (GameServerRequest)_Sender;
		if (request.State != GameServerRequest.EState.SUCCESS) {
			SetError(EError.SERVER_ERROR, request.ErrorCode, request.ErrorMessage);
		} else if (m_Action == EAction.PROFILE) {
			End(EState.NOT_READY);
		} else {
			SignIn();
		}
	}

	private void OnSignedIn(object _Sender) {
		GameServerRequest request = (GameServerRequest)_Sender;
		if (request.State != GameServerRequest.EState.SUCCESS) {
			SetError(EError.SERVER_ERROR, request.ErrorCode, request.ErrorMessage);
		} else {
			m_NextFriendsUpdate = 0.0f;
			End(EState.LOGGED_IN);
		}
	}

	private void OnSavedGame(object _Sender) {
		string savedGame = GetSavedGame((GameServerRequest)_Sender);
		PlayerData player = Singleton<Main>.Instance.Player;
		PlayerData cloud = new PlayerData();
		if (cloud.LoadFromString(savedGame) && cloud.Stats.TotalPlayTime > player.Stats.TotalPlayTime) {
			Debug.Log("[Account] Restoring the cloud saved game");
			player.LoadFromString(savedGame);
			player.Save();
			player.ActivatePlayer();
		}
		End(EState.LOGGED_IN);
	}

	private void OnInviteProcessed(object _Sender) {
		m_TaskRunning = false;
		// The inviter may be a friend now.
		m_NextFriendsUpdate = 0.0f;
	}

	/// <summary>
	/// Server friends join Player.Friends; every one is refreshed from the server.
	/// </summary>
	private void OnFriends(object _Sender) {
		m_TaskRunning = false;
		if (((GameServerRequest)_Sender).State != GameServerRequest.EState.SUCCESS) {
			return;
		}
		PlayerData player = Singleton<Main>.Instance.Player;
		foreach (GameServerFriend serverFriend in Singleton<GameServer>.Instance.Friends) {
			FriendData friend = player.GetFriendById(serverFriend.UserId);
			if (friend == null) {
				Debug.Log("[Account] New friend " + serverFriend.Nickname);
				friend = new FriendData(serverFriend);
				player.Friends.Add(friend);
				player.Changed();
			}
			friend.Sync(serverFriend);
			friend.IsFacebookFriend = !string.IsNullOrEmpty(friend.FacebookId);
		}
	}

	private void OnFriendGame(object _Sender) {
		m_TaskRunning = false;
		// Synced even without a save, so the friend waits before the next try.
		m_SyncedFriend.Sync(GetSavedGame((GameServerRequest)_Sender));
	}

	/// <summary>
	/// The save as Main.AutoSave sent it (UTF-8, then Base64); empty when the server has none.
	/// </summary>
	private static string GetSavedGame(GameServerRequest _Request) {
		object rawData;
		if (_Request.State == GameServerRequest.EState.SUCCESS && _Request.ResponseDatas != null && _Request.ResponseDatas.TryGetValue("rawData", out rawData)) {
			return Encoding.UTF8.GetString(Convert.FromBase64String((string)rawData));
		}
		return string.Empty;
	}
}
