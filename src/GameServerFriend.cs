/*
 * Holds one entry of the server's friend list. GameServer's friends handler fills it through
 * Deserialize and keeps it only when an id was found. Its fields can then only be read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * This class is the in-game representation of a GameServerFriend. 
 */
public class GameServerFriend
{
	// Members declaration
	// -------------------
	protected string m_Nickname 	= string.Empty;
	protected string m_UserId 		= string.Empty;
	protected string m_FriendCode 	= string.Empty;
	protected string m_FacebookId 	= string.Empty;
	protected int m_Score 			= 0;
	protected int m_SocialScore 	= 0;

	// Getters
	// ---------------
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

	public string FacebookId
	{
		get { return m_FacebookId; }
	}

	public int Score
	{
		get { return m_Score; }
	}

	public int SocialScore
	{
		get { return m_SocialScore; }
	}

	// Deserialize method
	// ------------------
	public bool Deserialize(Dictionary<string, object> _Friend)
	{
		// data
		object value;
		// Every key is optional, and a missing key keeps the field's current value; a non-string
		// value for a text key throws InvalidCastException, which the friends handler catches.
		if(_Friend.TryGetValue("id", out value))
		{
			m_UserId	= (string)value;
		}
		if(_Friend.TryGetValue("friendCode", out value))
		{
			m_FriendCode	= (string)value;
		}
		if(_Friend.TryGetValue("name", out value))
		{
			m_Nickname		= (string)value;
		}
		if(_Friend.TryGetValue("score", out value))
		{
			// Convert.ToInt32 accepts any numeric JSON type: a long 42 becomes 42, and a double
			// 12.6 rounds to 13.
			m_Score		= Convert.ToInt32(value);
		}
		if(_Friend.TryGetValue("socialScore", out value))
		{
			m_SocialScore		= Convert.ToInt32(value);
		}
		if(_Friend.TryGetValue("facebookId", out value))
		{
			m_FacebookId		= (string)value;
		}

		// Success depends only on a non-empty id; the other fields may stay at their defaults.
		return !string.IsNullOrEmpty(m_UserId);
	}
}
