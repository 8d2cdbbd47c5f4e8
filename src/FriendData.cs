/*
 * Keeps one friend's record inside a player's save: identity, profile, taunts exchanged and
 * head-to-head fight counts. A record is built either from a save dictionary through Deserialize
 * or from a GameServerFriend, and is refreshed later by Sync, either from the server's friend
 * entry or from the friend's own save string. The FacebookId, IsFacebookFriend and fight-count
 * setters and both Sync methods call the inherited Changed(), while Serialize and Deserialize call
 * Saved(). NeedSync uses m_LastSync, which only the save-string Sync updates, to limit how often
 * that refresh is wanted.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendData : SaveCheck
{
    /// <summary>
    /// Maximum number of characters kept for TauntFromPlayer; the setter cuts longer text to this
    /// length, so 130 characters become the first 100.
    /// </summary>
    public const int TAUNT_LEN = 100;

    private bool m_IsFacebookFriend = false;
    private string m_FriendCode = string.Empty;
    private string m_UserId = string.Empty;
    private string m_FacebookId = string.Empty;
    private string m_Nickname = string.Empty;
    private EAvatar m_Avatar = EAvatar.INVALID;
    private int m_Level = 0;
    private string m_TauntFromPlayer = string.Empty;
    private string m_TauntToPlayer = string.Empty;
    private int m_PlayerFights = 0;
    private int m_PlayerWins = 0;
    private DateTime m_LastSync = DateTime.MinValue;


    public FriendData(ref Dictionary<string, object> _JSon)
    {
        Deserialize(ref _JSon);
    }
    /// <summary>
    /// Copies only nickname and user id, so avatar stays INVALID and m_LastSync stays MinValue,
    /// which makes NeedSync return true at once.
    /// </summary>
    public FriendData(GameServerFriend _Friend)
    {
        m_Nickname = _Friend.Nickname;
        m_UserId = _Friend.UserId;
    }

    #region Accessors

    public string UserId { get { return m_UserId; } }
    public bool IsFacebookFriend { get { return m_IsFacebookFriend; } set { m_IsFacebookFriend = value; Changed(); } }
    public string FacebookId { get { return m_FacebookId; } set { m_FacebookId = value; Changed(); } }
    public string FriendCode { get { return m_FriendCode; } }
    public string Nickname { get { return m_Nickname; } }
    public int Level { get { return m_Level; } }
    public EAvatar Avatar { get { return m_Avatar; } }
    /// <summary>
    /// True only for a level of 3 or more.
    /// </summary>
    public bool Confirmed { get { return m_Level > 2; } }
    /// <summary>
    /// Within 2 minutes of the last sync it returns false. After that it returns true if the avatar
    /// is still INVALID, otherwise only once more than an hour has passed. Example: synced 30
    /// minutes ago with a known avatar gives false; synced 90 minutes ago gives true.
    /// </summary>
    public bool NeedSync()
    {
       TimeSpan elaspedTime = DateTime.Now - m_LastSync;
       if (elaspedTime.TotalMinutes < 2) return false;
       if (m_Avatar == EAvatar.INVALID) return true;
       if (elaspedTime.TotalHours > 1) return true;
       return false;
    }
    public string TauntFromPlayer { get { return m_TauntFromPlayer; } set { m_TauntFromPlayer = value; if (m_TauntFromPlayer.Length > TAUNT_LEN) m_TauntFromPlayer = m_TauntFromPlayer.Remove(TAUNT_LEN); } }
    public string TauntToPlayer { get { return m_TauntToPlayer; } }

    public int PlayerFights { get { return m_PlayerFights; } set { m_PlayerFights = value; Changed(); } }
    public int PlayerWins { get { return m_PlayerWins; } set { m_PlayerWins = value; Changed(); } }

    #endregion

    #region Local functions

    /// <summary>
    /// Sets the fields listed here back to their defaults, so any key missing from Deserialize
    /// input leaves that field blank rather than holding an earlier value.
    /// </summary>
    protected void Reset()
    {
        m_IsFacebookFriend = false;
        m_FacebookId = string.Empty;
        m_FriendCode = string.Empty;
        m_UserId = string.Empty;
        m_Nickname = string.Empty;
        m_Level = 0;
        m_TauntFromPlayer = string.Empty;
        m_TauntToPlayer = string.Empty;
        m_PlayerFights = 0;
        m_PlayerWins = 0;
        m_LastSync = DateTime.MinValue;
    }

    #endregion

    #region interface

    /// <summary>
    /// Level is taken from the server's Score. m_LastSync is not touched, so this call has no
    /// effect on NeedSync.
    /// </summary>
    public void Sync(GameServerFriend _Friend)
    {
        m_Nickname = _Friend.Nickname;
        m_Level = _Friend.Score;
        m_FacebookId = _Friend.FacebookId;
        Changed();
    }

    /// <summary>
    /// Parses the friend's save into a temporary PlayerData and, on success, copies nickname,
    /// avatar and level.
    /// </summary>
    public void Sync(string _SaveData)
    {
        if (!string.IsNullOrEmpty(_SaveData))
        {
            PlayerData _Player = new PlayerData();
            if (_Player.LoadFromString(_SaveData))
            {
                m_Nickname = _Player.Nickname;
                m_Avatar = _Player.Avatar;
                m_Level = _Player.Level;
                // The friend's save holds its own friend list; the entry whose id is the local
                // user's id carries the taunt the friend wrote for this player.
                FriendData _Friend = _Player.GetFriendById(Singleton<GameServer>.Instance.UserId);
                if (_Friend != null)
                {
                    m_TauntToPlayer = _Friend.TauntFromPlayer;
                }
            }
        }
        // Set even when the data is empty or fails to load, so NeedSync still waits before another
        // attempt.
        m_LastSync = DateTime.Now;
        Changed();
    }

    /// <summary>
    /// Writes each field under a short key that Deserialize reads back; the avatar is stored as its
    /// int value.
    /// </summary>
    public void Serialize(ref Dictionary<string, object> _Data)
    {
        _Data["uid"] = m_UserId;
        _Data["fc"] = m_FriendCode;
        _Data["isfb"] = m_IsFacebookFriend;
        _Data["idfb"] = m_FacebookId;
        _Data["nick"] = m_Nickname;
        _Data["lvl"] = m_Level;
        _Data["avt"] = (int)m_Avatar;
        _Data["tauf"] = m_TauntFromPlayer;
        _Data["taut"] = m_TauntToPlayer;
        _Data["pfh"] = m_PlayerFights;
        _Data["pwh"] = m_PlayerWins;
        _Data["sync"] = m_LastSync;
        Saved();
    }

    /// <summary>
    /// Strings are cast directly, while numbers, booleans and dates go through Convert, so any
    /// numeric type the parser produced is accepted.
    /// </summary>
    public void Deserialize(ref Dictionary<string, object> _Data)
    {
        Reset();
        object _obj;
        if (_Data.TryGetValue("uid", out _obj)) { m_UserId = (string)_obj; }
        if (_Data.TryGetValue("fc", out _obj)) { m_FriendCode = (string)_obj; }
        if (_Data.TryGetValue("isfb", out _obj)) { m_IsFacebookFriend = Convert.ToBoolean(_obj); }
        if (_Data.TryGetValue("idfb", out _obj)) { m_FacebookId = (string)_obj; }
        if (_Data.TryGetValue("nick", out _obj)) { m_Nickname = (string)_obj; }
        if (_Data.TryGetValue("lvl", out _obj)) { m_Level = Convert.ToInt32(_obj); }
        if (_Data.TryGetValue("avt", out _obj)) { m_Avatar = (EAvatar)Convert.ToInt32(_obj); }
        if (_Data.TryGetValue("tauf", out _obj)) { m_TauntFromPlayer = (string)_obj; }
        if (_Data.TryGetValue("taut", out _obj)) { m_TauntToPlayer = (string)_obj; }
        if (_Data.TryGetValue("pfh", out _obj)) { m_PlayerFights = Convert.ToInt32(_obj); }
        if (_Data.TryGetValue("pwh", out _obj)) { m_PlayerWins = Convert.ToInt32(_obj); }
        if (_Data.TryGetValue("sync", out _obj)) { m_LastSync = Convert.ToDateTime(_obj); }
        Saved();
    }

    #endregion
}
