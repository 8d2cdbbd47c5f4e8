using UnityEngine;

using System;
using System.Collections.Generic;

/// <summary>
/// Game rewards served by the game server.
/// </summary>
public class GameServerReward
{
	#region Enums/Constants
	/// <summary>
	/// Game server reward types. Mustn't be modified
	/// </summary>
	public enum EType
	{
		INVALID = 0,
		WEAK,
		STRONG,
		ITEM,
		COUNT
	}
	#endregion
	
	#region Member variables
	/// <summary>
	/// The tag for debugging purpose.
	/// </summary>
	private const string _TAG = "[GameServerReward] ";

	// Serialized members
	// Specific for request operations
	private string m_Id = string.Empty;

	// Specific for results operations
	private EType m_Type = EType.INVALID;
	private bool m_Acknowledged;
	private string m_Data = string.Empty;
	private int m_Amount = 0;
	#endregion
	#region Properties
	public string Id								// Returns the id of the reward
	{
		get { return m_Id; }
	}
	public EType RewardType							// Returns the type of the reward
	{
		get { return m_Type; }
	}
	public int RewardValue													// Returns the amount of the reward if valid
	{
		get { return m_Amount; }
	}
	public string RewardData													// Returns the raw data of the reward
	{
		get { return m_Data; }
	}
	public bool Acknowledged						// Returns whether the server marked the reward as acknowledged
	{
		get { return m_Acknowledged; }
	}
	#endregion
	#region Methods		
	/// <summary>
	/// Initialize the reward from a dictionary.
	/// Used to decode JSON.
	/// </summary>
	/// <returns><c>true</c> if no error occured, <c>false</c> otherwise.</returns>
	public bool Deserialize(Dictionary<string, object> _Reward)
	{
		object field;

		// Reward unique Id
        if (_Reward.TryGetValue("id", out field)) { m_Id = (string)field; }
			
		// Only a missing or empty id rejects the reward.
		if(string.IsNullOrEmpty(m_Id))
		{
			return false;
		}

		// Reward type
		if(_Reward.TryGetValue("rewardType", out field))
		{
			string sType = (string)field;
			
			// Matched against the enum member names, ignoring case, so "strong" gives STRONG.
			// Renaming a member changes what the server must send.
			for (EType i = EType.INVALID; i < EType.COUNT; i++)
			{
				if (i.ToString().ToLower() == sType.ToLower())
				{
					m_Type = i;
				}
			}
			
			if(m_Type == EType.INVALID)
			{
				Debug.LogError(_TAG + "Invalid reward type: "+ sType);
			}
		}

		// Reward data (value, item id...)
		if(_Reward.TryGetValue("rewardData", out field)) { 
			// rewardData must arrive as a JSON string, even for numeric amounts.
			m_Data = (string) field;
			
			if (!string.IsNullOrEmpty(m_Data))
			{
				if(m_Type == EType.STRONG || m_Type == EType.WEAK)
				{
					// Relies on the type having been read first. "250" gives 250, and a
					// non-numeric string throws FormatException.
					m_Amount = Convert.ToInt32(m_Data);
				}
			}

		}
        // A missing ackReward leaves this false. Accepts a JSON bool or a number (0 is false).
        if (_Reward.TryGetValue("ackReward", out field)) { m_Acknowledged = Convert.ToBoolean(field); }

		return true;
	}
	#endregion
}
