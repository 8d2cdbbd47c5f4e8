/*
 * Keeps per-profile play statistics: wins and losses per level, win streaks, gold and score
 * records, daily boost and daily-challenge flags, rater state, play time and invite count.
 * PlayerData owns one instance and saves it as a nested dictionary through Serialize and
 * Deserialize. Deserialize also decides whether the player has come back on a new day, raising the
 * returning-day count and granting the daily boost. AddWin and AddLost read the current level from
 * the global player and send an analytics event. The static Event methods report level-ups and
 * spell casts to Unity Analytics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class PlayerStats : SaveCheck
{
    /// <summary>
    /// Order matters: AllowRater treats every state before DONE as still waiting, and the state is
    /// saved as its int value.
    /// </summary>
    public enum ERaterState
    {
        WAIT_FIRST,
        WAIT_SECOND,
        WAIT_THIRD,
        DONE,
        CANCELED,
    }

    /// <summary>
    /// Number of wins per level
    /// </summary>
    public int[] WinCount = new int[PlayerData.MAX_PLAYER_LEVEL];
    /// <summary>
    /// Number of defeats per level
    /// </summary>
	public int[] LostCount = new int[PlayerData.MAX_PLAYER_LEVEL];

    /// <summary>
    /// Cleared by Reset() and set again at the end of the constructor and of Deserialize. Serialize
    /// writes nothing while it is false.
    /// </summary>
    private bool m_Ready = false;
    /// <summary>
    /// Last time game was run
    /// </summary>
    protected DateTime m_LastRun = DateTime.Now;
    /// <summary>
    /// 'Returning' days alert !
    /// </summary>
    protected int m_ReturningDays = 0;
    /// <summary>
    /// Number of consecutive wins
    /// </summary>
    protected int m_WinStreak = 0;
    /// <summary>
    /// Best number of consecutive wins
    /// </summary>
    protected int m_BestWinStreak = 0;
    /// <summary>
    /// Total weak gold earned
    /// </summary>
    protected long m_TotalGold = 0;
    /// <summary>
    /// Biggest score in the tourny
    /// </summary>
    protected int m_BestScore = 0;
    /// <summary>
    /// Biggest enemy defeated
    /// </summary>
    protected int m_BestEnemyLevel = 0;
    /// <summary>
    /// Daily bonus (reset everyday on first win or defeat)
    /// </summary>
    protected bool m_DailyBoost = false;
    /// <summary>
    /// Is daily challenge already succeeded ?
    /// </summary>
    protected bool m_FinishedDaily = false;

    protected ERaterState m_RaterState = ERaterState.WAIT_FIRST;
    /// <summary>
    /// Not written by Serialize and not touched by Reset() or Deserialize, so it starts false for
    /// each new instance and keeps its value across loads.
    /// </summary>
    protected bool m_RaterDisplayed = false;

    protected long m_TotalPlayTime = 0;

    protected int m_NbInvites = 0;

    public PlayerStats()
    {
        Reset();

        m_Ready = true;
    }

    public int WinStreak { get { return m_WinStreak; } }
    public int BestWinStreak { get { return m_BestWinStreak;} }
    public long TotalGold
    {
        get { return m_TotalGold; }
        set { m_TotalGold = value; Changed(); }
    }

    public int BestScore
    {
        get { return m_BestScore; }
        set
        {
            // Only ever rises: a value lower than or equal to the record is ignored, and Changed()
            // fires only for a new record.
            if (value > m_BestScore)
            {
                m_BestScore = value;
                Changed();
            }
        }
    }

    public int BestEnemyLevel
    {
        get { return m_BestEnemyLevel; }
        set
        {
            // Same rule as BestScore: only a higher enemy level is stored and flagged.
            if (value > m_BestEnemyLevel)
            {
                m_BestEnemyLevel = value;
                Changed();
            }
        }
    }

    public bool HasDailyBoost
    {
        get { return m_DailyBoost; }
        set { m_DailyBoost = value; Changed(); }
    }

    public bool HasFinishedDaily
    {
        get { return m_FinishedDaily; }
        set { m_FinishedDaily = value; Changed(); }
    }

    public ERaterState Rater
    {
        get { return m_RaterState; }
        set { m_RaterState = value; Changed(); }
    }

    public bool AllowRater
    {
        // True while the display flag is clear and the state is one of the three WAIT_ states.
        // Setting it does not call Changed(), since the flag is never saved.
        get { return m_RaterDisplayed == false && m_RaterState < ERaterState.DONE; }
        set { m_RaterDisplayed = !value; }
    }

    public long TotalPlayTime
    {
        get { return m_TotalPlayTime; }
        set { m_TotalPlayTime = value; Changed(); }
    }

    /// <summary>
    /// The index is the current level minus one, which is 0..29 because Level is capped at 30. With
    /// a streak of 4 and a best of 4, a win makes both 5.
    /// </summary>
    public void AddWin()
    {
        // Add to win counter of current level
        WinCount[Main.Instance.Player.Level - 1]++;
        // Increase win streak
        m_WinStreak++;
        // Did we beat recorded win streak record ?
        if (m_WinStreak > m_BestWinStreak)
        {
            m_BestWinStreak = m_WinStreak;
        }

        EventScore(true);

        Changed();
    }

    /// <summary>
    /// Only the current streak goes back to 0; the best streak is kept.
    /// </summary>
    public void AddLost()
    {
        // Add to lost counter of current level
        LostCount[Main.Instance.Player.Level - 1]++;
        // Loss, no more win streak
        m_WinStreak = 0;

        EventScore(false);

        Changed();
    }

    /// <summary>
    /// Wins over all games at that level: 3 wins and 1 loss give 0.75, wins only give 1, and no
    /// games give 0. A level of 0 or less, or above 30, falls back to the player's current level.
    /// </summary>
    public float GetWinRatio(int _Level = 0)
    {
        int level = _Level;
        if (level <= 0 || level > PlayerData.MAX_PLAYER_LEVEL)
            level = Main.Instance.Player.Level;

        level--; // Level is 1-based, stats winning count is 0-based

        if (LostCount[level] > 0)
        {
            return WinCount[level] / ((float)LostCount[level] + WinCount[level]);
        }
        else if (WinCount[level] > 0)
            return 1.0f;

        return 0;
    }

    public int ReturningDays
    {
        get { return m_ReturningDays; }
    }

    public int SentInvites
    {
        get { return m_NbInvites; }
        set
        { 
            m_NbInvites = value;
            Changed();
        }
    }

    /// <summary>
    /// Also sets the last run to now and zeros every per-level counter. The rater display flag and
    /// the daily-boost logic in Deserialize depend on this starting point.
    /// </summary>
    private void Reset()
    {
        m_Ready = false;
        m_ReturningDays = 0;
        m_LastRun = DateTime.Now;

        m_DailyBoost = false;
        m_FinishedDaily = false;
        m_BestScore = 0;
        m_BestEnemyLevel = 0;
        m_TotalGold = 0;
        m_RaterState = ERaterState.WAIT_FIRST;
        m_TotalPlayTime = 0;
        m_NbInvites = 0;

        m_WinStreak = 0;
        m_BestWinStreak = 0;

        for (int i = 0; i < PlayerData.MAX_PLAYER_LEVEL; i++)
        {
            WinCount[i] = 0;
            LostCount[i] = 0;
        }
    }

    /// <summary>
    /// Reset() runs first, so any absent key falls back to its default. Saved() comes before the
    /// returning-day check, so a Changed() raised by that check stays set and the new date gets
    /// saved.
    /// </summary>
    public void Deserialize(ref Dictionary<string, object> _Data)
    {
        Reset();

        bool hasLastDate = false;

        object val;
        if (_Data.TryGetValue("rdays", out val))
        {
            m_ReturningDays = Convert.ToInt32(val);
        }
        if (_Data.TryGetValue("lastrun", out val))
        {
            m_LastRun = Convert.ToDateTime(val);
            hasLastDate = true;
        }
        for (int i = 0; i < PlayerData.MAX_PLAYER_LEVEL; i++)
        {
            if (_Data.TryGetValue("wc" + i, out val))
            {
                WinCount[i] = Convert.ToInt32(val);
            }
            if (_Data.TryGetValue("lc" + i, out val))
            {
                LostCount[i] = Convert.ToInt32(val);
            }
        }
        if (_Data.TryGetValue("fday", out val))
        {
            m_FinishedDaily = Convert.ToBoolean(val);
        }
        if (_Data.TryGetValue("gold", out val))
        {
            m_TotalGold = Convert.ToInt64(val);
        }
        if (_Data.TryGetValue("sco", out val))
        {
            m_BestScore = Convert.ToInt32(val);
        }
        if (_Data.TryGetValue("bel", out val))
        {
            m_BestEnemyLevel = Convert.ToInt32(val);
        }
        if (_Data.TryGetValue("wstr", out val))
        {
            m_WinStreak = Convert.ToInt32(val);
        }
        if (_Data.TryGetValue("bwstr", out val))
        {
            m_BestWinStreak = Convert.ToInt32(val);
        }
        if (_Data.TryGetValue("rater", out val))
        {
            m_RaterState = (ERaterState)Convert.ToInt32(val);
        }
        if (_Data.TryGetValue("tpt", out val))
        {
            m_TotalPlayTime = Convert.ToInt64(val);
        }
        if (_Data.TryGetValue("ninv", out val))
        {
            m_NbInvites = Convert.ToInt32(val);
        }

        Saved(); // Everything is ok, not changed

        // A new day counts when time has passed and the current day, month or year number is
        // greater than the saved one. For a last run on day 31 and now day 1 of the next month,
        // the day test fails but the month test passes. At most one returning day is added per
        // load, and a same-day load keeps the earlier last-run time.
        if (hasLastDate)
        {
            // Check number of returning days
            TimeSpan diff = (DateTime.Now.Subtract(m_LastRun));

            // Last run exists
            if (diff.TotalHours > 0 &&
                (DateTime.Now.Day > m_LastRun.Day
                || DateTime.Now.Month > m_LastRun.Month
                || DateTime.Now.Year > m_LastRun.Year))
            {
                m_ReturningDays++;
                m_DailyBoost = true; // Player is back, he's gonna get a boost
                m_LastRun = DateTime.Now; // Update last run date

                Changed();
            }
        }
        else
        {
            // No last run
            m_LastRun = DateTime.Now;
            // With no saved date, the load counts as a first run: the returning count starts at 0,
            // the boost is granted and the daily challenge is cleared.
            m_ReturningDays = 0;
            m_DailyBoost = true;
            m_FinishedDaily = false;
            Changed();
        }

        m_Ready = true;
    }

    /// <summary>
    /// Writes every field except the daily boost and the rater display flag, so those two are
    /// worked out again on each load. It then clears this object's change flag.
    /// </summary>
    public void Serialize(ref Dictionary<string, object> _Data)
    {
        if (m_Ready == false)
        {
            return;
        }

        _Data["rdays"] = m_ReturningDays;
        _Data["lastrun"] = m_LastRun;
        _Data["fday"] = m_FinishedDaily;
        _Data["gold"] = m_TotalGold;
        _Data["sco"] = m_BestScore;
        _Data["bel"] = m_BestEnemyLevel;
        _Data["wstr"] = m_WinStreak;
        _Data["bwstr"] = m_BestWinStreak;
        _Data["rater"] = (int)m_RaterState;
        _Data["tpt"] = m_TotalPlayTime;
        _Data["ninv"] = m_NbInvites;

        for (int i = 0; i < PlayerData.MAX_PLAYER_LEVEL; i++)
        {
            _Data["wc" + i] = WinCount[i];
            _Data["lc" + i] = LostCount[i];
        }

        Saved(); // Not changed since last save
    }

    /// <summary>
    /// Sent only when the Android GameAnalytics key is set. The event is named after the current
    /// level, for example "Level_5", with one parameter per room type holding that room's level as
    /// text.
    /// </summary>
    public static void EventLevelUp()
    {
        if(!String.IsNullOrEmpty(GAMEANALYTICS.GAME_KEY_ANDROID))
        {
            PlayerData player = Singleton<Main>.Instance.Player;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            for (int i = 0; i < (int) RoomType.COUNT; ++i)
            {
                RoomType type = (RoomType) i;
                parameters[type.ToString()] = player.GetRoomData(type).m_Level.ToString();
            }

            Analytics.CustomEvent("Level_" + player.Level, parameters);
        }
    }

    /// <summary>
    /// Sent with no key check, unlike the two static events. Win is 100 for a win and 0 for a loss.
    /// </summary>
    protected void EventScore(bool _Win)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["Win"] = _Win ? 100 : 0;

        Analytics.CustomEvent("Fight", parameters);
    }

    /// <summary>
    /// Uses the same key check as EventLevelUp and reports the spell's type name and its level.
    /// </summary>
    public static void EventCastSpell(SpellData _Spell)
    {
        if(!String.IsNullOrEmpty(GAMEANALYTICS.GAME_KEY_ANDROID))
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["Spell"] = _Spell.Type.ToString();
            parameters["Level"] = _Spell.Level;

            Analytics.CustomEvent("Cast", parameters);
        }
    }
}
