using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

/// <summary>
/// Request executed in the GameServer
/// </summary>
public class GameServerRequest : MonoBehaviour 
{
	#region Enums/Constants
	public enum EState
	{
		IDLE,
		RUNNING,
		SUCCESS,
		ERROR
	}
	/// <summary>
	/// Negative codes are set on the client: HTTP_ERROR, INVALID_RESPONSE and
	/// SERVICE_UNKNOWN_ERROR. Positive codes are cast straight from the server's error.code.
	/// </summary>
	public enum EErrorCode
	{
		// Server returned error codes
		HTTP_ERROR						= -1337,	
		
		INVALID_RESPONSE				= -100,		// Malformed
		SERVICE_UNKNOWN_ERROR			= -90,		// Service unknown error
		PROFILE_NOT_FOUND				= -1,		// Profile doesn't exist
		NONE							= 0,		// No error
		
		CLIENT_NOT_AUTHENTICATED		= 1,        // Client not authenticated
		GAMESAVE_NOT_FOUND				= 4,        // Controller: Save not found
		PROFILE_ID_NOT_FOUND			= 8,        // No player profile found

		// Social service
		PROFILE_ALREADY_FRIEND			= 12,	// Controller: Target is already a friend
		PROFILE_FRIEND_ID_UNKNOWN		= 13,	// Controller: Friend id not found
		PROFILE_FRIEND_HIMSELF			= 17,	// Controller: Player cannot add himself as friend

		// Global service
		SERVICE_IN_MAINTENANCE			= 18,	// Maintenance
		VERSION_ERROR					= 19,	// CS version prior to service version
		FRIEND_CODE_NOT_FOUND			= 21,   // Friend code does not exist
		IDENTITY_ALREADY_EXIST			= 27,   // An other profile is already bound on this identity
	}
	#endregion

	#region Member variables
	// URL
	protected string m_URL = string.Empty;
	// JSON params
	protected Dictionary<string, object> m_Parameters = null;
	// JSON response result
	protected Dictionary<string, object> m_ResponseDatas = null;
	protected object m_RawResponseDatas = null;
	// Request
	protected WWW m_Request;
	// Error
	protected EErrorCode m_ErrorCode = EErrorCode.NONE;
	protected string m_ErrorMessage = string.Empty;
	// State
	protected EState m_State = EState.IDLE;
	// Language
	protected string m_Language = string.Empty;
	#endregion

	#region Properties
	public string Method
	{
		get
		{ 
			if (m_Parameters != null && m_Parameters.ContainsKey("method")) { return (string) m_Parameters["method"]; }
			return string.Empty;
		}
	}
	public Dictionary<string, object> ResponseDatas		// Returns the result datas from the JSON response
	{
		get { return m_ResponseDatas; }
	}
	public object RawResponseDatas						// Returns the result datas from the JSON response
	{
		get { return m_RawResponseDatas; }
	}
	public WWW Request									// Returns the WWW object associated with that request
	{
		get { return m_Request; }
	}
	public EErrorCode ErrorCode							// Returns the result error code
	{
		get { return m_ErrorCode; }
	}
	public string ErrorMessage							// Returns the result error message
	{
		get { return m_ErrorMessage; }
	}
	public EState State									// Returns the state of the request
	{
		get { return m_State; }
	}
	#endregion

	#region Events
	public delegate void ResultHandler (object _Sender);
	public event ResultHandler UserHandler;
	#endregion
	#region Methods
	/// <summary>
	/// Sets up the request. Has to be called before <see cref="Execute"/>
	/// </summary>
	public void Setup(string _URL, string _Language, Dictionary<string, object> _JSONParameters)
	{
		// State never goes back to IDLE, so each request object can run only once.
		if (m_State != EState.IDLE) 
		{ 
			Debug.LogError("Request already started");
			return;
		}

		m_URL = _URL;
		// An empty language adds no Accept-Language header.
		m_Language = _Language;	// GameServer applies the defaut language if undefined
		m_Parameters = _JSONParameters;
		m_ResponseDatas = null;
	}
	
	/// <summary>
	/// Performs the request.
	/// </summary>		
	public GameServerRequest Execute()
	{
		// Leaves State at IDLE, so UserHandler is never raised for this call.
		if (string.IsNullOrEmpty(m_URL))
		{
			Debug.LogError("Missing URL");
			return this;
		}
		
		if (m_State != EState.IDLE) { return this; }

		m_State = EState.RUNNING;
		// serialize the parameter to a json string and pass it to the server
		if (m_Parameters != null)
		{
			
			Dictionary<string, string> headers = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(m_Language) == false)
			{
				// Language
				headers.Add("Accept-Language", m_Language);
			}
			
			// Content-Type
			headers.Add("Content-Type", "application/json");
			
			string json = MiniJSON.Json.Serialize(m_Parameters);
			
			Debug.Log("JSONRequest: " + json);
			
			// When parameters are present the request is a POST with a UTF-8 JSON body. Otherwise
			// it is a plain GET.
			m_Request = new WWW(m_URL, Encoding.UTF8.GetBytes(json), headers);
		}
		else
		{
			m_Request = new WWW(m_URL);
		}
		// The coroutine runs on this component, so its GameObject must stay active until the reply
		// arrives.
		StartCoroutine(WaitForRequest(m_Request));

		return this;
	}
	
	private IEnumerator WaitForRequest(WWW www)
    {
        yield return www;  
		
		if (www.error != null)
		{
			m_State        = EState.ERROR;
			m_ErrorCode    = EErrorCode.HTTP_ERROR;
			m_ErrorMessage = www.error;
			Debug.LogError("JSONRequest error: " + www.error);
		}
		else
		{
			Debug.Log ("JSONRequest response: " + www.text);
			
			// Decode JSON response
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;

			// Basic check
			if (response == null || !response.ContainsKey("result"))
			{
				// Unknown reply
				m_State						= EState.ERROR;
				m_ErrorCode					= EErrorCode.INVALID_RESPONSE;
				m_ErrorMessage				= m_ErrorCode.ToString();
			}
			else
			{
				// Global check passed
				m_State = EState.SUCCESS;
	
				Dictionary<string, object> result = (Dictionary<string, object>) response["result"];

				// Looking for data
				if (result.ContainsKey("data"))
				{
					object dataField = result["data"];
					if (dataField != null)
					{
						// Exact type check: only an object goes to ResponseDatas. Lists and
						// scalars go to RawResponseDatas, so at most one of the two is set.
						if (dataField.GetType() == typeof(Dictionary<string,object>))
						{
							m_ResponseDatas = (Dictionary<string, object>) dataField;
						}
						else
						{
							m_RawResponseDatas = dataField;
							Debug.LogWarning("JSONResponse 'data' field type=" + dataField.GetType());
						}
					}
				}
				
				object success = null;
				// Convert.ToBoolean maps 0 to false and any other number to true. A missing or
				// null "success" falls through to the data check.
				if (result.TryGetValue("success", out success) && success != null)
				{
					// Success is a numeric (0|1)
					if (Convert.ToBoolean(success) == false)
					{
						m_State        = EState.ERROR;
						m_ErrorCode    = EErrorCode.SERVICE_UNKNOWN_ERROR;
						m_ErrorMessage = string.Empty;
						
						// Read the error details if any
						object error = null;
						if (result.TryGetValue("error", out error) && error != null)
						{
							Dictionary<string,object> errorInfo = (Dictionary<string,object>) error;
							if (errorInfo.ContainsKey("code"))
							{
								// Codes not in EErrorCode are kept as unnamed values. For example,
								// 42 gives ErrorMessage "42" when no message is sent.
								m_ErrorCode = (EErrorCode) Convert.ToInt32(errorInfo["code"]);
								// Marks a client/server version mismatch for the whole GameServer.
								if (m_ErrorCode == EErrorCode.VERSION_ERROR)
								{
									Singleton<GameServer>.Instance.CompatibilityIssue = true;
								}
							}
							if (errorInfo.ContainsKey("message"))
							{
								m_ErrorMessage = Convert.ToString(errorInfo["message"]);
							}
						}
						
						// Use the error code as message if no message set
						if (string.IsNullOrEmpty(m_ErrorMessage)) { m_ErrorMessage = m_ErrorCode.ToString(); }
					}
				}
				else
				{
					// No "success" field, assume it always succeed ?
					if (m_ResponseDatas == null)
					{
						// Both "success" and "data" are missing ... we can't consider it as a valid reply
						m_State				= EState.ERROR;
						// With no "success" field, the reply only counts as valid when "data" was
						// an object. A list in "data" still ends here.
						m_ErrorCode			= EErrorCode.INVALID_RESPONSE;
						m_ErrorMessage		= m_ErrorCode.ToString();
					}
				}
			}
		}
		
		// Raised exactly once per run, after State is final. The GameObject is then destroyed 3 s
		// later.
		if (UserHandler != null) { UserHandler.Invoke(this); }

		// Destroy the request 3s later
		GameObject.Destroy(this.gameObject, 3.0f);
	}
	#endregion
}
