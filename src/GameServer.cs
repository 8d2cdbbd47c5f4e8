/*
 * Singleton client that builds JSON-RPC 2.0 request dictionaries and hands them to
 * GameServerRequest components, each created as a child of its own GameObject. Initialize must run
 * first: it chooses the endpoint, app version, OS label and language, and reloads the cached
 * profile from PlayerPrefs. Request throws until then. Every server method goes through
 * PrepareParameters, which stamps a request id and a "custom" block carrying app, OS, version and,
 * once known, the user id and token. Internal handlers such as OnAuthHandler are subscribed before
 * the caller's handler. They copy response data into the cached profile, friend and reward lists,
 * and write profile fields back to PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Net;
using System.Collections.Generic;
using System.Security.Cryptography;

/**
 * Initialize class for communications with the GameServer
 */
public class GameServer : Singleton<GameServer>
{
	private const string _TAG = "[GameServer] ";

	// PlayerPrefs keys
	private const string _PPTAG = "SHIGS";
	/// <summary>
	/// Keys under which the cached profile survives restarts: Initialize reads each one,
	/// OnAuthHandler writes them all and DeleteProfile removes them all.
	/// </summary>
	private const string _NICKNAME = "SHIGSNick";
	private const string _USERID = "SHIGSId";
	private const string _SERVERTOKEN = "SHIGSToken";
	private const string _FRIENDCODE = "SHIGSFriendCode";
	private const string _FACEBOOKID = "SHIGSFBId";
	private const string _GOOGLEID = "SHIGSGGId";
	private const string _EMAIL = "SHIGSEmail";
    private const string _AUTHMETHOD = "SHIGSAuthMethod";

	// Members
	protected string m_GameServerAppId 	= string.Empty;
	protected string m_RPCAddress 		= string.Empty;
	protected string m_RPCRemoveVersion	= string.Empty;
	/// <summary>
	/// Sent as the "jsonrpc" field of every request built by PrepareParameters.
	/// </summary>
	protected const string m_RPCClientVersion	= "2.0";
	/// <summary>
	/// Cached IP of the server host, filled by the first successful DNS lookup in
	/// CheckConnectionToServer and reused by every later ping.
	/// </summary>
	protected string m_ResolvedAddress 	= string.Empty;
	/// <summary>
	/// Language code handed to each GameServerRequest; Initialize computes it only while it is
	/// still empty.
	/// </summary>
	protected string m_Language 		= string.Empty;
	protected string m_Os 				= string.Empty;
	protected string m_AppVersion 		= string.Empty;

	/// <summary>
	/// Cached profile, loaded from PlayerPrefs in Initialize and refreshed by the auth and secure
	/// handlers; the user id and token are added to each request once they are non-empty.
	/// </summary>
	protected string m_Nickname 		= string.Empty;
	protected string m_UserId 			= string.Empty;
	protected string m_ServerToken 		= string.Empty;
	protected string m_FriendCode 		= string.Empty;
	protected string m_FacebookId 		= string.Empty;
	protected string m_GoogleId 		= string.Empty;
	protected string m_Email    	 	= string.Empty;

	/// <summary>
	/// Set only at the very end of a successful Initialize; while false, Request throws and Ping
	/// reports false.
	/// </summary>
	protected bool m_Ready = false;

	/// <summary>
	/// Incremented by PrepareParameters before each request, so the first request carries id "1";
	/// Request also reads it to name the request GameObject.
	/// </summary>
	protected int m_RequestId			= 0;

	public bool CompatibilityIssue = false;

	public enum EAuthMethod
	{
		NONE,
		EMAIL,
		FACEBOOK,
		GOOGLE
	}
	/// <summary>
	/// Stored in PlayerPrefs as its int value and cast back in Initialize, so the stored numbers
	/// map by the enum's declaration order.
	/// </summary>
	protected EAuthMethod m_LastAuthMethod = EAuthMethod.NONE;

	/// <summary>
	/// Both stay null until the first successful GetFriends or GetRewards; each later success
	/// replaces the whole list.
	/// </summary>
	protected List<GameServerFriend> m_Friends 	= null;
	protected List<GameServerReward> m_Rewards 	= null;

	#region Singleton

	// Singleton
	protected GameServer()
	{
	}

	#endregion

	#region MainAPI

	// Profile details
	// -------------------
	public string Nickname
	{
		get { return m_Nickname; }
	}

	public string UserId
	{
		get { return m_UserId; }
	}

	public string FriendCode
	{
		get { return m_FriendCode; }
	}

	public bool HasServerAccount
	{
		// True only when both the id and the token are non-empty, the pair PrepareParameters sends
		// to identify the player.
		get { return !string.IsNullOrEmpty(m_UserId) && !string.IsNullOrEmpty(m_ServerToken); }
	}

	public string FacebookId
	{
		get { return m_FacebookId; }
	}

	public string GoogleId
	{
		get { return m_GoogleId; }
	}

	public string Email
	{
		get { return m_Email; }
	}

    public EAuthMethod AuthMethod
    {
        get { return m_LastAuthMethod; }
    }

	// Friends
	// -------------------
	public List<GameServerFriend> Friends
	{
		get { return m_Friends; }
	}

	/// <summary>
	/// Linear search of the last fetched list that returns the first match, or null when nothing
	/// matches or friends were never fetched.
	/// </summary>
	public GameServerFriend GetFriend(string _UserId)
	{
		if(m_Friends != null)
		{
			foreach(GameServerFriend friend in m_Friends)
			{
				if(friend.UserId == _UserId)
					return friend;
			}
		}
		return null;
	}

	// Rewards
	// -------------------
	public List<GameServerReward> Rewards
	{
		get { return m_Rewards; }
	}

	/// <summary>
	/// Same lookup over rewards; OnAckRewardHandler uses it to find the reward to drop after a
	/// successful acknowledge.
	/// </summary>
	public GameServerReward GetReward(string _RewardId)
	{
		if(m_Rewards != null)
		{
			foreach(GameServerReward reward in m_Rewards)
			{
				if(reward.Id == _RewardId)
					return reward;
			}
		}
		return null;
	}

	// Initialisation method
	// -----------------------
	/**
	 * _AppId: Your GameServer app Id
	 * _AppVersion: The version sent to the server, taken from the application when empty
	 */
	public void Initialize(string _AppId, string _AppVersion = "")
	{
		// A second call is ignored, so the app id, address and version from the first successful
		// call stay in place.
		if(m_Ready)
			return;

		// App Id
		m_GameServerAppId = _AppId;
		// Returning here leaves m_Ready false, so every later Request call throws.
		if(string.IsNullOrEmpty(m_GameServerAppId))
		{
			Debug.LogError("[GameServer] Please specify GameServer App Id");
			return;
		}

		// Address
        m_RPCAddress = Environment.GetEnvironmentVariable("GAMESERVER_URL") ?? "https://gameserver.zenlara.example/service/json";

		Debug.Log ("[GameServer] Using PROD server");

		// App version
		if(!string.IsNullOrEmpty(_AppVersion))
		{
			m_AppVersion = _AppVersion;
		}
		else
		{
			m_AppVersion = Application.version;
			string[] splitVersion = m_AppVersion.Split('.');
			while(splitVersion.Length > 3)
			{
				m_AppVersion = m_AppVersion.Remove(m_AppVersion.LastIndexOf('.'));
				splitVersion = m_AppVersion.Split('.');
			}
		}


		// OS
		m_Os	= GetOSForServer();

		// Get information from PlayerPrefs
		m_Nickname		= PlayerPrefs.GetString (_NICKNAME, string.Empty);
		m_UserId 		= PlayerPrefs.GetString (_USERID, string.Empty);
		m_ServerToken 	= PlayerPrefs.GetString (_SERVERTOKEN, string.Empty);
		m_FriendCode 	= PlayerPrefs.GetString (_FRIENDCODE, string.Empty);
		m_FacebookId 	= PlayerPrefs.GetString (_FACEBOOKID, string.Empty);
		m_GoogleId 		= PlayerPrefs.GetString (_GOOGLEID, string.Empty);
		m_Email			= PlayerPrefs.GetString (_EMAIL, string.Empty);
        m_LastAuthMethod = (EAuthMethod)PlayerPrefs.GetInt(_AUTHMETHOD, (int)EAuthMethod.NONE);

		// Language
		if(string.IsNullOrEmpty(m_Language))
			m_Language	= GetServerLanguageCode(Application.systemLanguage);

		m_Ready = true;
	}

	// DeleteProfile
	// -----------------
	public void DeleteProfile()
	{
		// Clears both the stored keys and the in-memory copies, so HasServerAccount turns false
		// and later requests go out without id or token.
		PlayerPrefs.DeleteKey(_NICKNAME);
		PlayerPrefs.DeleteKey(_USERID);
		PlayerPrefs.DeleteKey(_SERVERTOKEN);
		PlayerPrefs.DeleteKey(_FRIENDCODE);
		PlayerPrefs.DeleteKey(_FACEBOOKID);
		PlayerPrefs.DeleteKey(_GOOGLEID);
		PlayerPrefs.DeleteKey(_EMAIL);
		PlayerPrefs.DeleteKey(_AUTHMETHOD);

		m_Nickname		= string.Empty;
		m_UserId 		= string.Empty;
		m_ServerToken 	= string.Empty;
		m_FriendCode 	= string.Empty;
		m_FacebookId 	= string.Empty;
		m_GoogleId 		= string.Empty;
		m_Email			= string.Empty;
        m_LastAuthMethod = EAuthMethod.NONE;
	}

	// PrepareParameters
	// --------------------
	protected Dictionary<string, object> PrepareParameters(string _Method, Dictionary<string, object> _MethodParams)
	{
		// The request id is consumed here, so each call takes a new id even if Request later
		// throws because Initialize was not called.
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		Dictionary<string, string> customParams = new Dictionary<string, string>();

		// JSON RPC specific parameters
		parameters["jsonrpc"]	= m_RPCClientVersion;

		if(!string.IsNullOrEmpty(_Method))
			parameters["method"] = _Method;

		m_RequestId++;
		parameters["id"]		= m_RequestId.ToString();

		// GameServer specific parameters: the custom should be always send
		customParams["os"]		= m_Os;
		customParams["appId"]	= m_GameServerAppId;
		customParams["appver"]	= m_AppVersion;
		// The id and token are left out rather than sent empty; this happens for createProfile,
		// because CreateProfile clears them just before.
		if(!string.IsNullOrEmpty(m_UserId))
			customParams["id"]		= m_UserId;
		if(!string.IsNullOrEmpty(m_ServerToken))
			customParams["token"]	= m_ServerToken;

		parameters["custom"] = customParams;

		// Add method's parameters
		if(_MethodParams != null)
			parameters["params"] = _MethodParams;

		return parameters;
	}

	/// <summary>
	/// Expects the result of PrepareParameters, because the GameObject name reads m_RequestId after
	/// that call incremented it; the request with id "7" gets the GameObject GameServerRequest_7.
	/// </summary>
	protected GameServerRequest Request(Dictionary<string, object> _JSONParams, GameServerRequest.ResultHandler _Handler)
	{
		if(!m_Ready)
			throw new Exception("[GameServer] Please call Initialize first");
		
		// Create request
		GameObject go		= new GameObject();
		go.name 			= "GameServerRequest_" + m_RequestId;
		go.transform.parent	= gameObject.transform;
		
		GameServerRequest request = go.AddComponent<GameServerRequest>();
		// The handler passed here becomes the first subscriber; the public methods add the
		// caller's own handler after it.
		if(_Handler != null)
			request.UserHandler += _Handler;
		request.Setup(m_RPCAddress, m_Language, _JSONParams);
		return request;
	}

    /// <summary>
    /// Reports false at once when not initialised or when the device has no network; otherwise the
    /// answer arrives later from CheckConnectionToServer.
    /// </summary>
    public void Ping(System.Action<bool> _Callback, float _Timeout = 4.0f)
    {
        if (!m_Ready)
        {
            Debug.LogError("[GameServer] Please call Initialize first");
            _Callback(false);
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            _Callback(false);
            return;
        }

        StartCoroutine(CheckConnectionToServer(_Callback, _Timeout));
    }

	// Check that the server answers a ping
	// -------------------------------------
	protected IEnumerator CheckConnectionToServer(System.Action<bool> _Callback, float _Timeout)
	{
		// Resolve the server address once
		if(string.IsNullOrEmpty(m_ResolvedAddress))
		{
			try
			{
				string host = m_RPCAddress.Replace("http://", string.Empty);
				host = host.Replace("https://", string.Empty);
				host = host.Split('/')[0].Split(':')[0];
				// Only the first returned address is kept. A failed or empty lookup leaves the
				// cache empty, so the next ping tries the lookup again.
				IPAddress[] addresses = Dns.GetHostAddresses(host);
				if(addresses.Length > 0)
				{
					m_ResolvedAddress = addresses[0].ToString();
					Debug.Log("[GameServer] Resolved server address: " + m_ResolvedAddress);
				}
			}
			catch(Exception e)
			{
				Debug.LogError("[GameServer] Error resolving server address: " + e.Message);
			}
		}

		if(string.IsNullOrEmpty(m_ResolvedAddress))
		{
			_Callback(false);
		}
		else
		{
			UnityEngine.Ping ping = new UnityEngine.Ping(m_ResolvedAddress);
			// Polls every 0.1 s of game time until the ping completes or _Timeout seconds pass,
			// which is about 40 polls with the 4 s default; the callback gets whether it
			// completed, not the round-trip time.
			float timeout = Time.time + _Timeout;
			while(!ping.isDone && Time.time < timeout)
			{
				yield return new WaitForSeconds(0.1f);
			}
			_Callback(ping.isDone);
		}
	}

	// Get server comparible language code
    // Based from standard ISO 639-1 codes
    // http://www.loc.gov/standards/iso639-2/php/code_list.php
	// -------------------------------------
	protected string GetServerLanguageCode(SystemLanguage _Language)
	{
		// Any language not listed reaches the default label and is sent as English.
		switch(_Language)
		{
		default:
		case SystemLanguage.English: 	return "en";
		case SystemLanguage.French: 	return "fr";
		case SystemLanguage.German: 	return "de";
		case SystemLanguage.Spanish: 	return "sp";
		case SystemLanguage.Italian: 	return "it";

		}
	}

	// Create a new Zenlara profile
	// ------------------------
    public GameServerRequest CreateProfile(string _PlayerName, GameServerRequest.ResultHandler _Handler = null)
	{
		// Identity fields are cleared before PrepareParameters runs, so createProfile goes out
		// without the old id or token; PlayerPrefs keep the old values until OnAuthHandler
		// overwrites them on success.
		m_UserId			= string.Empty;
		m_ServerToken		= string.Empty;
		m_FriendCode		= string.Empty;
		m_FacebookId		= string.Empty;
		m_GoogleId			= string.Empty;
        m_Email				= string.Empty;
        m_LastAuthMethod    = EAuthMethod.NONE;
        m_Nickname          = _PlayerName;

		Dictionary<string, object> methodParams 	= new Dictionary<string, object>();
		methodParams["name"] = _PlayerName;

		// OnAuthHandler is subscribed before the caller's handler and stores the returned id,
		// token and profile fields on success.
		GameServerRequest request = Request(PrepareParameters("createProfile", methodParams), OnAuthHandler);
        if (_Handler != null)
            request.UserHandler += _Handler;
		return request.Execute ();
	}

	// Set profile details
	// ------------------------
	public GameServerRequest SetProfileDetails(string _Name, GameServerRequest.ResultHandler _Handler = null, string _Firstname = "", string _Gender = "", string _Birthdate = "", string _Single = "", string _FavoriteColor = "")			
	{
		m_Nickname          = _Name;
		// The nickname is changed locally before the server answers, and it is not rolled back if
		// the request fails.
		PlayerPrefs.SetString(_NICKNAME, m_Nickname);

		Dictionary<string, object> methodParams 	= new Dictionary<string, object>();
		methodParams["name"] = _Name;
		// Optional fields are sent only when non-empty, so passing an empty string leaves the
		// field out of the request altogether.
		if(!string.IsNullOrEmpty(_Firstname))
			methodParams["firstName"] = _Firstname;
		if(!string.IsNullOrEmpty(_Gender))
			methodParams["gender"] = _Gender;
		if(!string.IsNullOrEmpty(_Birthdate))
			methodParams["birthdate"] = _Birthdate;
		if(!string.IsNullOrEmpty(_Single))
			methodParams["single"] = _Single;
		if(!string.IsNullOrEmpty(_FavoriteColor))
			methodParams["favoriteColor"] = _FavoriteColor;
		
		GameServerRequest request = Request(PrepareParameters("setProfileDetails", methodParams), _Handler);
		return request.Execute ();
	}


	// Authentification
	// -----------------
    public GameServerRequest AuthEmail(string _Email, string _Password, GameServerRequest.ResultHandler _Handler = null)
	{
		// Set before sending; if authentication fails, the in-memory value stays EMAIL but is not
		// written to PlayerPrefs.
		m_LastAuthMethod = EAuthMethod.EMAIL;

		Dictionary<string, object> methodParams 	= new Dictionary<string, object>();
		methodParams["email"] 		= _Email;
		methodParams["password"] 	= _Password;

		GameServerRequest request = Request(PrepareParameters("auth", methodParams), OnAuthHandler);
        if (_Handler != null)
            request.UserHandler += _Handler;
		return request.Execute ();
	}

    public GameServerRequest AuthFacebook(string _FBToken, GameServerRequest.ResultHandler _Handler = null)
	{
		m_LastAuthMethod = EAuthMethod.FACEBOOK;

		Dictionary<string, object> methodParams	= new Dictionary<string, object>();
		methodParams["token"]	= _FBToken;

		GameServerRequest request = Request(PrepareParameters("fbAuth", methodParams), OnAuthHandler);
        if (_Handler != null)
            request.UserHandler += _Handler;
		return request.Execute ();
	}

    public GameServerRequest AuthGoogle(string _GoogleToken, GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");

		m_LastAuthMethod = EAuthMethod.GOOGLE;

		Dictionary<string, object> methodParams	= new Dictionary<string, object>();
		methodParams["token"]	= _GoogleToken;

		GameServerRequest request = Request(PrepareParameters("googleAuth", methodParams), OnAuthHandler);
        if (_Handler != null)
            request.UserHandler += _Handler;
		return request.Execute ();
	}

	// Secure profile
	// ----------------
	public GameServerRequest SecureProfileEmail(string _Email, string _Password, GameServerRequest.ResultHandler _Handler = null)
	{
		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		// The email is cached at once, before the server confirms the secure request.
		m_Email					= _Email;
		methodParams["email"]	= _Email;
		methodParams["password"]= _Password;
		
		// On success, OnSecureHandler records the auth method and persists it.
		GameServerRequest request = Request(PrepareParameters("secureProfile", methodParams), OnSecureHandler);
        if (_Handler != null)
            request.UserHandler += _Handler;
		return request.Execute ();
	}

	public GameServerRequest SecureProfileFacebook(string _FBToken, GameServerRequest.ResultHandler _Handler = null)
	{
		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		methodParams["token"]	= _FBToken;
		
		GameServerRequest request = Request(PrepareParameters("secureProfileByFb", methodParams), OnSecureHandler);
        if (_Handler != null)
            request.UserHandler += _Handler;
		return request.Execute ();
	}

    public GameServerRequest ProcessFBAppRequest(string _FBToken, string _RequestId, GameServerRequest.ResultHandler _Handler = null)
    {
        Dictionary<string, object> methodParams = new Dictionary<string, object>();
        methodParams["token"]   = _FBToken;
        methodParams["reqid"]   = _RequestId;

        // No internal handler is attached, so the response only reaches the caller's handler.
        GameServerRequest request = Request(PrepareParameters("processFBAppRequest", methodParams), _Handler);
        return request.Execute();
    }

    public GameServerRequest SecureProfileGoogle(string _GoogleToken, GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");

		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		methodParams["token"]	= _GoogleToken;
		
		GameServerRequest request = Request(PrepareParameters("secureProfileByGoogle", methodParams), OnSecureHandler);
        if (_Handler != null)
            request.UserHandler += _Handler;
		return request.Execute ();
	}

	// Set push token
	// ----------------
	public GameServerRequest SetPushToken(string _Token, GameServerRequest.ResultHandler _Handler = null)
	{
		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		methodParams["token"]	= _Token;
		// The server-side OS label goes with the push token, along with the full OS description
		// string from SystemInfo.
		methodParams["os"]		= m_Os;
		methodParams["version"]= SystemInfo.operatingSystem;
		return Request(PrepareParameters("setPushToken", methodParams), _Handler).Execute ();
	}

	// Save / load game
	// ----------------
	public GameServerRequest SaveGame(string _SaveData, Dictionary<string, object> _Meta = null, GameServerRequest.ResultHandler _Handler = null)
	{
		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		
		// Data
		methodParams["rawData"]	= _SaveData;

		// Hash
		using(SHA1Managed sha1 = new SHA1Managed())
		{
			// The hash is the SHA-1 of the UTF-8 bytes of the save data, written as 40 uppercase
			// hex characters (20 bytes, two characters each via "X2").
			byte[] shaHash        = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(_SaveData));
			System.Text.StringBuilder shaStr = new System.Text.StringBuilder(shaHash.Length*2);
			foreach(byte b in shaHash)
			{
				shaStr.Append(b.ToString("X2"));
			}
			methodParams["hash"] = shaStr.ToString();
		}

		// Save counter
		methodParams["saveCounter"] = 1;

		// Meta data
		if(_Meta != null)
			methodParams["meta"] = _Meta;

		return Request(PrepareParameters("saveGame", methodParams), _Handler).Execute();
	}

	// Load
	public GameServerRequest GetMySaveGame(bool _Download, GameServerRequest.ResultHandler _Handler = null)
	{
		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		// The flag is sent as 1 or 0 rather than as a JSON boolean.
		methodParams["sendRawData"] = _Download ? 1 : 0;
		return Request(PrepareParameters("getMySaveGame", methodParams), _Handler).Execute();
	}

	#region Friends
	// Friends
	// ----------------
	// Add friend
	public GameServerRequest AddFriend(string _FriendCode, GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");

		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		methodParams["friendCode"]	= _FriendCode;
		return Request(PrepareParameters("addFriend", methodParams), _Handler).Execute ();
	}

	// Remove friend
	public GameServerRequest RemoveFriend(string _FriendUserId, GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");

		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		methodParams["profileId"]	= _FriendUserId;
		return Request(PrepareParameters("removeFriend", methodParams), _Handler).Execute ();
	}

	// Read friend list
	public GameServerRequest GetFriends(GameServerRequest.ResultHandler _Handler = null)
	{
		// OnGetFriendsHandler is subscribed first and replaces the Friends list on success.
		GameServerRequest request = Request(PrepareParameters("getFriends", null), OnGetFriendsHandler);
		if(_Handler != null)
			request.UserHandler += _Handler;
		return request.Execute ();
	}

	// Read friend
	public GameServerRequest GetFriendGame(string _FriendUserId, GameServerRequest.ResultHandler _Handler = null)
	{
		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		methodParams["friendId"]	= _FriendUserId;
		return Request(PrepareParameters("getFriendGame", methodParams), _Handler).Execute ();
	}

	// Get random player
	public GameServerRequest GetRandomGame(GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");
		return Request(PrepareParameters("getRandomGame", null), _Handler).Execute ();
	}

	// Send social point
	public GameServerRequest SendSocialPoint(string _UserId, GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");

		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		methodParams["to"]	= _UserId;
		return Request(PrepareParameters("sendSocialPoint", methodParams), _Handler).Execute ();
	}
	#endregion

	#region Rewards
	// Rewards
	// ----------------
	// Read rewards
	public GameServerRequest GetRewards(GameServerRequest.ResultHandler _Handler = null)
	{
		// OnGetRewardsHandler is subscribed first and rebuilds Rewards with only the
		// unacknowledged entries.
		GameServerRequest request = Request(PrepareParameters("getMyRewards", null), OnGetRewardsHandler);
		if(_Handler != null)
			request.UserHandler += _Handler;
		return request.Execute ();
	}

	// Acknoleddge reward
	public GameServerRequest AckReward(string _RewardId, GameServerRequest.ResultHandler _Handler = null)
	{
		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		methodParams["id"]	= _RewardId;
		// On success, OnAckRewardHandler drops the local reward whose id the server sends back.
		GameServerRequest request = Request(PrepareParameters("ackReward", methodParams), OnAckRewardHandler);
		if(_Handler != null)
			request.UserHandler += _Handler;
		return request.Execute ();
	}
	#endregion

	#region Notifications
	// Notifications
	// ----------------
	// Read notifications
	public GameServerRequest GetNotifications(GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");
		return Request(PrepareParameters("getNotifications", null), _Handler).Execute ();
	}

	// Acknowledge notification
	public GameServerRequest AckNotification(string _NotificationId, bool _ResponseData = false, GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");

		Dictionary<string, object> methodParams = new Dictionary<string, object>();
		methodParams["id"]	= _NotificationId;
		methodParams["responseData"]	= _ResponseData;
		return Request(PrepareParameters("ackNotification", methodParams), _Handler).Execute ();
	}

	// Get promotions
	public GameServerRequest GetPromotions(GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");
		return Request(PrepareParameters("getActivPromotions", null), _Handler).Execute ();
	}
	#endregion

	#endregion

	/// Common result handlers
	/// -----------------------
	// Handler for auth request
	protected void OnAuthHandler(object _Sender)
	{
		// Reached through the request's UserHandler. The id and token are read without a presence
		// check, while name, email, friendCode, facebookId and googleId replace cached values only
		// when present.
		GameServerRequest request = _Sender as GameServerRequest;
		if(request.State == GameServerRequest.EState.SUCCESS)
		{
			m_UserId		= (string)request.ResponseDatas["id"];
            m_ServerToken   = (string)request.ResponseDatas["token"];
			if(request.ResponseDatas.ContainsKey("name"))
				m_Nickname	= (string)request.ResponseDatas["name"];
			if(request.ResponseDatas.ContainsKey("email"))
				m_Email	= (string)request.ResponseDatas["email"];

			if(request.ResponseDatas.ContainsKey("friendCode"))
				m_FriendCode	= (string)request.ResponseDatas["friendCode"];
			if(request.ResponseDatas.ContainsKey("facebookId"))
				m_FacebookId	= (string)request.ResponseDatas["facebookId"];
            if (request.ResponseDatas.ContainsKey("googleId"))
                m_GoogleId = (string)request.ResponseDatas["googleId"];

			// The request's method name decides the recorded auth method; createProfile keeps the
			// NONE set by CreateProfile.
			if(request.Method == "auth")
			{
				m_LastAuthMethod	= EAuthMethod.EMAIL;
			}
			else if(request.Method == "fbAuth")
			{
				m_LastAuthMethod	= EAuthMethod.FACEBOOK;
			}
            else if (request.Method == "googleAuth")
            {
                m_LastAuthMethod = EAuthMethod.GOOGLE;
            }
			else if(request.Method == "createProfile")
			{
			}
            else
            {
                Debug.LogError("[GameServer] Unkown auth method: " + request.Method);
            }

			Debug.Log ("[GameServer] Authentification successfull!");
			Debug.Log ("[GameServer] User id " + m_UserId);
			Debug.Log ("[GameServer] Token received");

			// Save server datas
			PlayerPrefs.SetString (_NICKNAME, m_Nickname);
			// Every profile key is rewritten and flushed with Save, so the next Initialize
			// restores this session's profile.
			PlayerPrefs.SetString (_USERID, m_UserId);
			PlayerPrefs.SetString (_SERVERTOKEN, m_ServerToken);
			PlayerPrefs.SetString (_FRIENDCODE, m_FriendCode);
			PlayerPrefs.SetString (_FACEBOOKID, m_FacebookId);
			PlayerPrefs.SetString (_GOOGLEID, m_GoogleId);
			PlayerPrefs.SetString (_EMAIL, m_Email);
            PlayerPrefs.SetInt(_AUTHMETHOD, (int)m_LastAuthMethod);
			PlayerPrefs.Save();
		}
		else
		{
			Debug.Log("[GameServer] Authentification FAILED!");
		}
	}

	// Handler for secure profile request
	protected void OnSecureHandler(object _Sender)
	{
		// Only the auth method and the provider id are stored here; an unknown method name resets
		// the method to NONE.
		GameServerRequest request = _Sender as GameServerRequest;
		if(request.State == GameServerRequest.EState.SUCCESS)
		{
			if(request.Method == "secureProfile")
			{
				Debug.Log("[GameServer] Account secured with Email");
				m_LastAuthMethod = EAuthMethod.EMAIL;
			}
			else if(request.Method == "secureProfileByFb")
			{
				Debug.Log("[GameServer] Account secured with Facebook");
				m_LastAuthMethod = EAuthMethod.FACEBOOK;
				
				// facebookId is read here without a presence check, unlike in OnAuthHandler.
				m_FacebookId	= (string)request.ResponseDatas["facebookId"];
				PlayerPrefs.SetString (_FACEBOOKID, m_FacebookId);
			}
			else if(request.Method == "secureProfileByGoogle")
			{
				Debug.Log ("[GameServer] Account secured with Google");
				m_LastAuthMethod = EAuthMethod.GOOGLE;
				
				m_GoogleId = (string)request.ResponseDatas["googleId"];
				PlayerPrefs.SetString (_GOOGLEID, m_GoogleId);
			}
			else
			{
				Debug.LogError("[GameServer] Unknown secure profile method: " + request.Method);
				m_LastAuthMethod	= EAuthMethod.NONE;
			}

            // Written for every successful secure call, the NONE case included.
            PlayerPrefs.SetInt(_AUTHMETHOD, (int)m_LastAuthMethod);
			PlayerPrefs.Save();
		}
		else
		{
			Debug.Log("[GameServer] Secure profile FAILED!");
		}
	}

	private void OnGetFriendsHandler(object _Sender)
	{
		GameServerRequest request = _Sender as GameServerRequest;
		if(request.State == GameServerRequest.EState.SUCCESS)
		{
			// The list is replaced only on success; a failed request keeps the previous list.
			m_Friends = new List<GameServerFriend>();
			List<object> jsonFriendsTable = (List<object>)request.RawResponseDatas;
			foreach(object obj in jsonFriendsTable)
			{
				try
				{
					// Entries that are not objects, that throw while deserialising or that lack an
					// id are skipped silently, so the list can be shorter than the response.
					Dictionary<string, object> jsonFriend = obj as Dictionary<string, object>;
					
					GameServerFriend friend = new GameServerFriend();
					if(friend.Deserialize(jsonFriend))
					{
						m_Friends.Add(friend);
					}
				}
				catch(Exception)
				{
				}
			}
		}
		else
		{
			Debug.Log("[GameServer] Get friends FAILED!");
		}
	}

	private void OnGetRewardsHandler(object _Sender)
	{
		GameServerRequest request = _Sender as GameServerRequest;
		if(request.State == GameServerRequest.EState.SUCCESS)
		{
			m_Rewards = new List<GameServerReward>();
			// A null payload yields an empty list rather than keeping the old one.
			if(request.RawResponseDatas != null)
			{
				List<object> jsonRewardsTable = (List<object>)request.RawResponseDatas;
				foreach(object obj in jsonRewardsTable)
				{
					try
					{
						Dictionary<string, object> jsonReward = obj as Dictionary<string, object>;
						
						GameServerReward reward = new GameServerReward();
						// Rewards already acknowledged are filtered out, so Rewards holds only
						// those still to acknowledge.
						if(reward.Deserialize(jsonReward) && !reward.Acknowledged)
						{
							m_Rewards.Add(reward);
						}
					}
					catch(Exception)
					{
					}
				}
			}
		}
		else
		{
			Debug.Log("[GameServer] Get rewards FAILED!");
		}
	}

	private void OnAckRewardHandler(object _Sender)
	{
		GameServerRequest request = _Sender as GameServerRequest;
		if(request.State == GameServerRequest.EState.SUCCESS)
		{
			// Retrieve the id of the reward that was acknowledge the response
			// and remove the corresponding local Reward.
			object o;
			// The id comes from the response, not from the AckReward argument; a missing id leaves
			// Rewards unchanged.
			if(request.ResponseDatas.TryGetValue("id", out o))
			{
				String rewardId = (String)o;
				GameServerReward reward = GetReward(rewardId);
				if(reward != null && m_Rewards != null)
					m_Rewards.Remove(reward);
			}
		}
		else
		{
			Debug.Log("[GameServer] Acknowledge reward FAILED!");
		}
	}

	// App/Appconfig
	// ---------------
	// Read Appconfig
	public GameServerRequest GetAppConfig(GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");
		return Request(PrepareParameters("getAppConfig", null), _Handler).Execute ();
	}

	// TimeSync
	public GameServerRequest TimeSync(GameServerRequest.ResultHandler _Handler = null)
	{
        Debug.LogWarning("TO TEST");
		return Request(PrepareParameters("timeSync", null), _Handler).Execute ();
	}

	/// <summary>
	/// Maps the runtime platform to the OS label sent with every request; any platform not listed,
	/// such as OSXEditor, is reported as WINDOWS.
	/// </summary>
	public static string GetOSForServer()
	{
		switch(Application.platform)
		{
		case RuntimePlatform.Android:
			return "ANDROID";
		case RuntimePlatform.IPhonePlayer:
			return "IPHONE";
		case RuntimePlatform.WP8Player:
			return "WP8";
		case RuntimePlatform.WindowsWebPlayer:
		case RuntimePlatform.WindowsPlayer:
		case RuntimePlatform.WindowsEditor:
			return "WINDOWS";
		case RuntimePlatform.MetroPlayerARM:
		case RuntimePlatform.MetroPlayerX64:
		case RuntimePlatform.MetroPlayerX86:
			return "WS8";
		}
		
		return "WINDOWS";
	}

}
