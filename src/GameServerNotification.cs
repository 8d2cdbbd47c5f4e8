using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// Game notifications served by the game server.
/// </summary>
public class GameServerNotification
{
	#region Enums/Constants
	/// <summary>
	/// Game server notification types. Mustn't be modified
	/// </summary>
	public enum EType
	{
		INVALID = 0,
		MESSAGE,
		INFO,
		CASH,
		PUSH,
		LOAN_ASK,
		LOAN_RESPONSE,
		COUNT
	}
	#endregion

	#region Member variables
	/// <summary>
	/// Indexed by EType value, so entries must stay in enum order. The loop stops before COUNT, and
	/// an empty type string matches INVALID.
	/// </summary>
	private string[] TYPES = 
	{
		string.Empty,	// INVALID
		"mess",			// MESSAGE
		"info",			// INFO
		"gift_cash",	// CASH
		"pushonly",		// PUSH
		"loan_ask",		// LOAN_ASK
		"loan_response",// LOAN_RESPONSE
		string.Empty	// COUNT
	};

	/// <summary>
	/// The tag for debugging purpose.
	/// </summary>
	private const string _TAG = "[GameServerNotification] ";

	// Serialized members
	// Specific for request operations
	private string m_Id = string.Empty;

	// Specific for results operations
	private EType m_Type = EType.INVALID;
	private string m_FromId = string.Empty;
	private string m_FromName = string.Empty;
	private string m_ToId = string.Empty;
	private string m_ToName = string.Empty;
	private string m_Message = string.Empty;
	private int m_Amount = 0;
	private string m_Device = string.Empty;
	#endregion
    #region Properties
    public string NotifId						// Returns the Id of the notification
	{
		get { return m_Id; }
	}
	public EType NotifType						// Returns the type of the notification
	{
		get { return m_Type; }
	}
	#endregion
    #region Methods
    /// <summary>
    /// Initialize the notification from a dictionary.
    /// Used to decode JSON.
    /// </summary>
    /// <returns><c>true</c> if no error occured, <c>false</c> otherwise.</returns>
    /// <param name="_Notif">Notification.</param>
    public bool Deserialize(Dictionary<string, object> _Notif)
	{
		object field;

		// Notification unique Id
        if (_Notif.TryGetValue("id", out field)) { m_Id = (string)field; }
			
		// Only a missing or empty id rejects the notification. Nothing after this point is read in
		// that case.
		if(string.IsNullOrEmpty(m_Id))
		{
			return false;
		}

		// Notification type
		if(_Notif.TryGetValue("type", out field))
		{
			string sType = (string)field;

			// Incoming types are lowercased, so "Gift_Cash" maps to CASH. There is no break, so
			// the last match wins.
			for (int i = 0; i < (int)EType.COUNT; i++)
			{
				if (sType.ToLower() == TYPES[i])
				{
					m_Type = (EType) i;
				}
			}

			// An unknown type is only logged, and decoding continues with INVALID.
			if(m_Type == EType.INVALID)
			{
				Debug.LogError(_TAG + "Invalid notification type: "+ sType);
			}
		}

		// FromId
		if(_Notif.TryGetValue("from", out field)) { m_FromId = (string) field; }
		if(_Notif.TryGetValue("fromName", out field)) { m_FromName = (string) field; }

		// To
		if(_Notif.TryGetValue("to", out field)) { m_ToId = (string) field; }
		if(_Notif.TryGetValue("toName", out field)) { m_ToName = (string) field; }

		// Device
		if(_Notif.TryGetValue("device", out field)) { m_Device = (string) field; }

		// Message
		if(_Notif.TryGetValue("message", out field)) { m_Message = (string) field; }

		// Data
		if(_Notif.TryGetValue("data", out field)) 
		{
			if (field != null)
			{
				// Data is decoded after type on purpose, so the switch sees the parsed type. Only
				// CASH has a data layout.
				switch (m_Type)
				{
				case EType.CASH:
					{
						Dictionary<string, object> dataField = (Dictionary<string, object>) field;
						object fieldValue;
						// MiniJSON yields numbers as long or double, so Convert is used instead of
						// a cast. Values outside the int range throw OverflowException.
						if(dataField.TryGetValue("amount", out fieldValue)) { m_Amount = Convert.ToInt32(fieldValue); }
						else
						{
							Debug.LogError(_TAG + "Missing amount");
						}
					}
					break;

				default:
					Debug.LogError(_TAG + "Data field not coded for type "+ m_Type.ToString());
					break;
				}
			}
		}

		// Returns true even when the type is INVALID or the amount is missing.
		return true;
	}
	#endregion
}
