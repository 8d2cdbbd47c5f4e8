/*
 * Result panel shown at the end of a battle, with victory or defeat, the player's level and the
 * player's avatar. Open restarts a six-second countdown, refreshes the display and plays either
 * the win sound or a sound named after the enemy champion. Update counts the timer down and calls
 * Close when it expires while the panel is open. Once the panel is closed, the next expiry
 * deactivates the GameObject. A touch shortens the countdown to the same two steps.
 */
using UnityEngine;
using UnityEngine.UI;


public class UIBattleEnd : UIBasePanel
{
	private Text m_Title;
	private Text m_PlayerLevel;				// player level value
	private GameObject m_PlayerLost;
	private GameObject m_PlayerRed;
	private Image m_BgWin;
	private Image m_BgLost;
	private float m_Timer;

	//-------------------------------------------------------------------------
	// Start
	//-------------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();
	
		// The child lookups run only once, keyed on m_Title still being null.
		if (m_Title == null)
		{
			m_Title = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "endgame_text");
			m_PlayerLevel = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "player_level");
			m_PlayerLost = UnityTools.FindChildByName(this.gameObject, "mini_avatar_lose");
			m_PlayerRed = UnityTools.FindChildByName(this.gameObject, "mini_avatar_red");
			m_BgWin = UnityTools.FindChildComponentdByName<Image>(this.gameObject, "bg_endgame_win");
			m_BgLost = UnityTools.FindChildComponentdByName<Image>(this.gameObject, "bg_endgame_lose");
		}

		UpdateUI();
	}

	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------
	private void Update () 
	{
		// m_Timer starts at 0, so a panel that is not open deactivates itself on its first Update.
		m_Timer -= Time.deltaTime;
		if (m_Timer < 0)
		{
			if (this.IsOpened())
			{
				// After Close, the GameObject is deactivated 0.05 s later on the closed branch
				// below.
				m_Timer = 0.05f;
				Close();
			}
			else
			{
				this.gameObject.SetActive(false);
			}
		}
	}
	
	//-------------------------------------------------------------------------
	// UpdateUI
	//-------------------------------------------------------------------------
	private void UpdateUI()
	{
		// player level text
		m_PlayerLevel.text = Main.Instance.Player.Level.ToString();
		// hero portrait
		if (Battle.Win)
		{
			this.m_Title.text = Main.Instance.Text.Get("victory").ToUpper();
			this.m_PlayerLost.SetActive(false);
			this.m_PlayerRed.SetActive(false);
			this.m_BgWin.enabled = true;
			this.m_BgLost.enabled = false;
		}
		else
		{
			// Defeat shows the lose and red overlays on the portrait and swaps which background
			// image is enabled.
			this.m_Title.text = Main.Instance.Text.Get("defeat").ToUpper();
			this.m_PlayerLost.SetActive(true);
			this.m_PlayerRed.SetActive(true);
			this.m_BgWin.enabled = false;
            this.m_BgLost.enabled = true;
		}
		
		// player avatar
		for (int i = (int)EAvatar.WITCH; i < (int)EAvatar.COUNT; ++i)
		{
			// Same portrait naming as the battle HUD: only mini_avatar_0N_bg, with N equal to the
			// player's avatar, stays active.
			GameObject go = UnityTools.FindChildByName(this.gameObject, "mini_avatar_0"+i+"_bg");
			if (go != null)
			{
				go.SetActive(i == (int)Main.Instance.Player.Avatar);
			}
			else
			{
				Debug.LogError("Could not find avatar portrait "+(EAvatar)i);
			}
		}
	}
	
	//-------------------------------------------------------------------------
	// Open
	//-------------------------------------------------------------------------
	public override void Open()
	{
		base.Open();
		
		m_Timer = 6;
		UpdateUI();
		
		if (Battle.Win)
		{
			SFXBank.PlaySFX("SFXWin", 0.2f);
		}
		else
		{
			// The defeat sound name is SFXAppear followed by the enemy champion's enum name.
			SFXBank.PlaySFX("SFXAppear"+Battle.EnemyChampion, 0.2f);
		}
	}
	
	//-------------------------------------------------------------------------
	// OnTouch
	//-------------------------------------------------------------------------
	public void OnTouch()
	{
		// Skips the rest of the six seconds: Close runs now, and Update deactivates the panel 0.05
		// s later.
		m_Timer = 0.05f;
		Close();
	}
}
