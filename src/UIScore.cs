/*
 * Shows the end-of-battle result panel and pays out its rewards. Open works out gold and XP from
 * Battle's gold, score and enemy level, credits the gold at once and sets the state to OPENING.
 * Update waits 0.35 s, then counts the shown figures up over about 1.33 s while feeding the XP
 * into the player bit by bit, and finally sets DONE. Close credits any XP not yet fed in. A
 * finished rewarded video pays the gold a second time and doubles the shown amounts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class UIScore : MonoBehaviour
{
	/// <summary>
	/// Steps of the reward count-up that Update runs; INVALID means the panel is closed and Update
	/// changes nothing.
	/// </summary>
	private enum EState
	{
		INVALID = 0,
		OPENING,
		ADDING,
		DONE
	}

	private const string		UNITY_ADS_GAME_ID = "UNITY_ADS_GAME_ID_PLACEHOLDER";

	private float				m_Timer;
	
	private int					m_GoldBase;
	private int					m_GoldTreasure;
	private int					m_GoldMegaBonus;

	private int					m_XpBase;
	private int					m_XpBoost;
	private int					m_XpMegaBonus;
	private int					m_XpTotal;
	/// <summary>
	/// Fraction of an XP point carried between frames, so small per-frame gains are not lost to
	/// integer truncation.
	/// </summary>
	private float				m_XpIncrement;
	/// <summary>
	/// XP already added to the player during this opening; Close and the final Update step add the
	/// rest up to m_XpTotal.
	/// </summary>
	private int					m_XpApplied;

	private Text				m_TxtResult;
	private Text				m_TxtScore;
	private Text				m_TxtGoldBase;
	private Text				m_TxtGoldScaleTitle;
	private Text				m_TxtGoldMegaBonus;
	private Text				m_TxtGoldTotal;
	private Text				m_TxtXpBase;
	private Text				m_TxtXpBoost;
	private Text				m_TxtXpBoostNb;
	private Text				m_TxtXpMegaBonus;
	private Text				m_TxtXpTotal;
	private Slider				m_XpGauge;
	private Text				m_TxtXpGauge;
	private Text				m_TxtPlayerLevel;
	private GameObject			m_PlayerLost;
	private GameObject			m_PlayerRed;
	private GameObject			m_LevelUp;
	private Button				m_BtVideoGold;

	private EState				m_State = EState.INVALID;

	void Start()
	{
		// Open calls Start itself so the references exist before Unity runs it; this guard makes
		// later calls return without searching the hierarchy again.
		if (m_TxtResult != null)
		{
			return;
		}

		LocalisedText lText = Singleton<Main>.Instance.Text;

		m_TxtResult = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "Result");

		m_TxtScore = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "ScoreValue");
		m_TxtGoldBase = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "GoldBaseValue");
		m_TxtGoldScaleTitle = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "GoldScaleTitle");
		m_TxtGoldMegaBonus = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "GoldBonusValue");
		m_TxtGoldTotal = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "GoldTotalValue");
		m_TxtXpBase = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "XpBaseValue");
		m_TxtXpBoost = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "XpBoostValue");
		m_TxtXpBoostNb = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "XpBoostNb");
		m_TxtXpMegaBonus = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "XpBonusValue");
		m_TxtXpTotal = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "bg_XpTotal_title");
		m_XpGauge = UnityTools.FindChildComponentdByName<Slider>(this.gameObject, "bg_gauge");
		m_TxtXpGauge = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "exp_text");
		m_TxtPlayerLevel = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "player_level");
		m_LevelUp = UnityTools.FindChildByName(this.gameObject, "animation_lvlup");
		m_LevelUp.SetActive(false);

		Text txtTitle = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "ScoreTitle");
		txtTitle.text = lText.Get("score").ToUpper();

		m_PlayerLost = UnityTools.FindChildByName(this.gameObject, "mini_avatar_lose");
		m_PlayerRed = UnityTools.FindChildByName(this.gameObject, "mini_avatar_red");

		txtTitle = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "button_menu");
		txtTitle.text = lText.Get("dungeon");
		txtTitle = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "button_fight");
		txtTitle.text = lText.Get("fight");
		
		
		m_BtVideoGold = UnityTools.FindChildComponentdByName<Button>(this.gameObject, "BtVideoGold");
		txtTitle = UnityTools.FindChildComponentdByName<Text>(m_BtVideoGold.gameObject, "Text");
		txtTitle.text = "x2";

		m_BtVideoGold.gameObject.SetActive(false);


		// The button stays hidden here; Update shows it only while it is interactable and an ad
		// can be played.
		if( string.IsNullOrEmpty(UNITY_ADS_GAME_ID) )		// No Ads in this build
		{
			m_BtVideoGold.interactable = false;
			m_BtVideoGold.gameObject.SetActive(false);
		}
	}

	void Update()
	{
		// Refreshed every frame, since Open may spend one boost.
		m_TxtXpBoostNb.text = Singleton<Main>.Instance.Player.XpBoosts.ToString();

		if (m_State == EState.OPENING)
		{
			m_Timer += Time.deltaTime;
			if (m_Timer > 0.35f)
			{
				m_State = EState.ADDING;
				m_Timer = 0;
			}
		}

		if (m_State == EState.ADDING)
		{
			PlayerData player = Singleton<Main>.Instance.Player;
			// The timer runs at 0.75 of real time, so the count-up from 0 to 1 takes about 1.33 s.
			m_Timer += Time.deltaTime * 0.75f;

			// Used below to detect a level gained by this frame's XP.
			int oldLevel = player.Level;
			if (m_Timer < 1)
			{
				m_TxtGoldBase.text = ((int)(m_GoldBase * m_Timer)).ToString();
				m_TxtGoldMegaBonus.text = "+" + ((int)(m_GoldMegaBonus * m_Timer)).ToString();
				float total = m_GoldTreasure + m_GoldMegaBonus;
				m_TxtGoldTotal.text = ((int)(total * m_Timer)).ToString();

				m_TxtXpBase.text = ((int)(m_XpBase * m_Timer)).ToString();
				m_TxtXpBoost.text = "+" + ((int)(m_XpBoost * m_Timer)).ToString();
				m_TxtXpMegaBonus.text = "+" + ((int)(m_XpMegaBonus * m_Timer)).ToString();
				m_TxtXpTotal.text = ((int)(m_XpTotal * m_Timer)).ToString();
				if (m_XpApplied < m_XpTotal)
				{
					// Accrues XP at m_XpTotal per real second, so the whole amount would be fed in
					// within about one second, before the count-up ends.
					m_XpIncrement += m_XpTotal * Time.deltaTime;
					int xpgain = (int)m_XpIncrement;
					if (xpgain > 0)
					{
						m_XpIncrement -= xpgain;
						m_XpApplied += xpgain;
						// Trims the last step so the player never receives more than m_XpTotal.
						// Example: total 100, applied 95, gain 8 gives applied 103 and a trimmed
						// gain of 5.
						if (m_XpApplied > m_XpTotal)
						{
							xpgain -= (m_XpApplied - m_XpTotal);
						}
						player.Experience += xpgain;
						float xpPercent = player.GetPercentForNextLevel();
						// A zero gauge value right after a level-up would draw an empty bar, so a
						// tiny minimum keeps the fill visible.
						if (xpPercent < 0.001f)			// force show the gauge
						{
							xpPercent = 0.001f;
						}
						m_XpGauge.value = xpPercent;
						m_TxtPlayerLevel.text = player.Level.ToString();
					}
				} 
			}
			else
			{
				// Final frame: shows the exact totals and adds whatever XP is still owed, so
				// rounding during the count-up cannot leave XP unpaid.
				m_TxtGoldBase.text = m_GoldBase.ToString();
				m_TxtGoldMegaBonus.text = "+" + m_GoldMegaBonus.ToString();
				int total = m_GoldTreasure + m_GoldMegaBonus;
				m_TxtGoldTotal.text = total.ToString();
				
				m_TxtXpBase.text = m_XpBase.ToString();
				m_TxtXpBoost.text = "+" + m_XpBoost.ToString();
				m_TxtXpMegaBonus.text = "+" + m_XpMegaBonus.ToString();
				m_TxtXpTotal.text = m_XpTotal.ToString();
				if (m_XpApplied < m_XpTotal)
				{
					player.Experience += m_XpTotal - m_XpApplied;
					m_XpApplied = m_XpTotal;
					m_XpGauge.value = player.GetPercentForNextLevel();
				}

				m_State = EState.DONE;
			}
			// Shows progress inside the current level. Example: thresholds 100 and 250 with 160 XP
			// give "60 / 150".
			long curXp = player.Experience - player.GetXpForLevel(player.Level);
			long range = player.GetXpForLevel(player.Level + 1) - player.GetXpForLevel(player.Level);
			m_TxtXpGauge.text = curXp.ToString() + " / " + range;

			if (player.Level > oldLevel)
			{
				SFXBank.PlaySFX("SFXLevelUp", 0f);
				m_LevelUp.SetActive(true);

				PlayerStats.EventLevelUp();
			}
		}

		// Once the video reward is paid the button becomes non-interactable, so it is left as it
		// is from then on.
		if (m_BtVideoGold.interactable)
		{
			if( !string.IsNullOrEmpty(UNITY_ADS_GAME_ID) )		// Ads enabled
				m_BtVideoGold.gameObject.SetActive(Advertisement.isReady("rewardedVideoZone"));
		}
	}

	public void Open(bool _Win)
	{
		gameObject.SetActive(true);
		// Makes sure the UI references are set even when the panel opens before Unity has run
		// Start.
		Start();
		m_Timer = 0;
		m_XpApplied = 0;
		m_XpIncrement = 0.0f;
		m_State = EState.OPENING;
		PlayerData player = Singleton<Main>.Instance.Player;
		InAppManager inapp = Singleton<Main>.Instance.InApp;

		if (_Win)
		{
			m_TxtResult.text = Singleton<Main>.Instance.Text.Get("victory").ToUpper();
			m_TxtScore.text = Battle.Score.ToString();
			// Receives the score as displayed, which is a third of it on a defeat.
			player.Stats.BestScore = Battle.Score;
		}
		else
		{
			m_TxtResult.text = Singleton<Main>.Instance.Text.Get("defeat").ToUpper();
			// Integer division: a score of 500 shows as 166.
			m_TxtScore.text = (Battle.Score/3).ToString();
			player.Stats.BestScore = Battle.Score/3;
		}

		m_XpGauge.value = player.GetPercentForNextLevel();

		// Example: Gold 10, EnemyLevel 20, Score 500 gives 3 + 60/30 = 5, so 10*5 + 5 = 55. On a
		// defeat that becomes 55*0.3 + 0.5, which is 17.
		m_GoldBase = Battle.Gold * (3 + Battle.EnemyLevel*3/30) + Battle.Score / 100;
		if (!_Win)
		{
			m_GoldBase = (int)(m_GoldBase * 0.3f + 0.5f);
		}
		
		// The treasure room's parameter 2 multiplies the base gold. With a scale of 1.5, a base of
		// 55 gives 82.
		float fGoldScale = player.GetRoomData(RoomType.TREASURE).GetParamValue(2);
		m_TxtGoldScaleTitle.text = "x " + fGoldScale.ToString();
		m_GoldTreasure = (int)(m_GoldBase * fGoldScale);

		m_GoldMegaBonus = 0;
		if (inapp.HasMegaBoost())
		{
			// MegaBoostParam is a percentage of the treasure gold. With 50, 82 adds 41.
			m_GoldMegaBonus = (int)(m_GoldTreasure * inapp.MegaBoostParam / 100.0f);
		}
		int totalGold = m_GoldTreasure + m_GoldMegaBonus;
		// The gold is credited now, not during the count-up, so closing early still pays it.
		player.WeakMoney += totalGold;
		player.Stats.TotalGold += totalGold;
		
		// Re-armed on each Open, so the video reward can be taken once per result screen.
		m_BtVideoGold.interactable = true;

		// The multiplier is 19 at level 1, falls by one per level to 15 at level 5, and is 14 from
		// level 6. Example: level 3 with Gold 10 and Score 90 gives sqrt(100)*17 = 170 XP, or 221
		// with EnemyFriend set.
		float levelMulti = (player.Level < 6) ? (20 - player.Level) : 14;
		float xpMulti = (Battle.EnemyFriend != null) ? 1.3f : 1.0f;
		m_XpBase = (int)(Mathf.Sqrt((float)Battle.Gold + (float)Battle.Score) * levelMulti * xpMulti);
		if (!_Win)
		{
			m_XpBase = (int)(m_XpBase * 0.3f + 0.5f);
		}
		m_XpBoost = 0;
		// A boost is spent only on a win, and only if the in-app percentage is positive.
		if (_Win && player.XpBoosts > 0 && inapp.XpBoostParam > 0)
		{
			m_XpBoost = (int)(m_XpBase * inapp.XpBoostParam / 100.0f);
			player.XpBoosts--;
		}
		m_XpMegaBonus = 0;
		if (inapp.HasMegaBoost() && inapp.MegaBoostParam > 0)
		{
			m_XpMegaBonus = (int)(m_XpBase * inapp.MegaBoostParam / 100.0f);
		}
		m_XpTotal = m_XpBase + m_XpBoost + m_XpMegaBonus;

		// Shows only the portrait that matches the player's avatar; each portrait is looked up by
		// its index.
		for (int i=(int)EAvatar.WITCH; i<(int)EAvatar.COUNT; i++)
		{
			GameObject child = UnityTools.FindChildByName(gameObject, "mini_avatar_0" + i + "_bg");
			if (child != null)
			{
				child.SetActive(i == (int)player.Avatar);
			}
			else
			{
				Debug.LogError("Could not find avatar portrait " + (EAvatar)i);
			}
		}

		m_TxtPlayerLevel.text = player.Level.ToString();

		m_PlayerLost.SetActive(!_Win);
		m_PlayerRed.SetActive(!_Win);
		m_LevelUp.SetActive(false);

		// Hides the fight button during the fight tutorial or once the tutorial is in the
		// DONE_FIRST_FIGHT state.
		if (Tutorial.Instance != null)
		{
			if ( Tutorial.IsFightTutorial() || 
				 Tutorial.Instance.State == TutorialData.ETutorialState.DONE_FIRST_FIGHT)    // player has started his dungeon
			{
				Button btFight = UnityTools.FindChildComponentdByName<Button>(gameObject, "button_fight");
				if ( btFight != null)
				{
					btFight.gameObject.SetActive(false);
				}
			}
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
		// Closing before the count-up ends still pays the remaining XP. The level-up event fires
		// here, but without the sound or the animation that Update would play.
		if (m_XpApplied < m_XpTotal)
		{
			int oldLevel = Singleton<Main>.Instance.Player.Level;

			Singleton<Main>.Instance.Player.Experience += m_XpTotal - m_XpApplied;

			if (Singleton<Main>.Instance.Player.Level > oldLevel)
			{
				PlayerStats.EventLevelUp();
			}

			m_XpApplied = m_XpTotal;
		}

		// Stops Update from counting up while the panel is closed.
		m_State = EState.INVALID;
	}

	public void OnFight()
	{
		SFXBank.PlaySFX("SFXValid", 0f);
		Close();
		Battle.Play();
	}

	public void OnMenu()
	{
		SFXBank.PlaySFX("SFXBack", 0f);
		Close();
		Application.LoadLevel("rooms_loader");
	}
	
	public void OnGoldVideo()
	{
		SFXBank.PlaySFX("SFXSelect", 0f);

		if( string.IsNullOrEmpty(UNITY_ADS_GAME_ID) )		// No Ads in this build
			return;

		if( Advertisement.isReady("rewardedVideoZone") )
		{
			ShowOptions options = new ShowOptions();
			// Asks the ad service to pause the game while the video plays.
			options.pause = true;
			options.resultCallback += OnGoldVideoResult;
			Advertisement.Show("rewardedVideoZone", options);
		}
	}

	//  Unity Ads Rewarded 
	public void OnGoldVideoResult( ShowResult _Result )
	{
        Debug.Log("UnityAds result="+_Result);

		if ( _Result == ShowResult.Finished )
		{
			// Credits the current treasure and bonus gold once more, so the total paid is doubled.
			// Example: 82 + 41 = 123 is added again, and 246 is shown.
			Singleton<Main>.Instance.Player.WeakMoney += m_GoldTreasure + m_GoldMegaBonus;
			Singleton<Main>.Instance.Player.Stats.TotalGold += m_GoldTreasure + m_GoldMegaBonus;

			// Doubles the stored amounts only for display. A later Close or Open does not credit
			// them again.
			m_GoldBase      *= 2;
			m_GoldTreasure  *= 2;
			m_GoldMegaBonus *= 2;

			m_TxtGoldBase.text = m_GoldBase.ToString();
			m_TxtGoldMegaBonus.text = "+" + m_GoldMegaBonus.ToString();
			int total = m_GoldTreasure + m_GoldMegaBonus;
			m_TxtGoldTotal.text = total.ToString();

			m_BtVideoGold.interactable = false;
		}
	}
}
