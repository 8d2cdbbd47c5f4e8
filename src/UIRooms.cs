/*
 * Drives the room management screen: it finds its child widgets by name, shows the selected room's
 * name, level icons, build or upgrade price and the player's gold, and routes button presses to
 * room selection, upgrades, help, the shop and battle. Start caches widget references only once
 * the Main singleton reports ready, and Update keeps calling Start until then. Handlers and most
 * of Update stay inert until OnEndLoading sets Ready and selects the heart room. An upgrade spends
 * money first, then either lets the room's FXRoomUpgrade call UpgradeHandler back or calls it
 * directly, and UpgradeHandler raises the level and refreshes the UI.
 */
using UnityEngine;
using System;

using UnityEngine.UI;

using Color = UnityEngine.Color;
using String = System.String;

public class UIRooms : MonoBehaviour
{
	// Public
	public RoomData CurrentRoom = null;
	/// <summary>
	/// Set only by OnEndLoading; until then the button handlers return at once and Update stops
	/// after its Start retry.
	/// </summary>
	public bool		Ready = false;

	/// <summary>
	/// One icon per displayed level; UpdateUI activates the first m_Level of them, so levels above
	/// five get no extra icon.
	/// </summary>
	private GameObject[] m_IcoRoomLevels = new GameObject[5];
	/// <summary>
	/// Assigned by SelectRoom from the scene object named after the room; while it is null,
	/// OnUpgradeRoom raises the level immediately instead of waiting for an effect.
	/// </summary>
	private FXRoomUpgrade m_FxUpgrade = null;
	private Text m_RoomName = null;
	private Text m_GoldValue = null;
	private Text m_BtShop = null;
	private GameObject m_XpBoostInfo = null;
	private Text m_TxtXpBoostNb = null;
	private GameObject m_MiniSkillPoints = null;
	private Text m_MiniSkillPointsText = null;
	private Button m_BtUpgradeRoom = null;
	/// <summary>
	/// Indexed by RoomType value, while the scene names are one-based: index 0 is "button_room1".
	/// </summary>
	private Button[] m_BtRooms = new Button[(int)RoomType.COUNT];

	public UIHelpPanel	HelpPanel = null;
	public UITuto		TutoPanel = null;
	public UIInApp		InAppShop = null;
	public UIRater		Rater = null;

	/// <summary>
	/// Indexed by RoomType; entries may be null, and every access checks before calling SetActive.
	/// </summary>
	public GameObject[]	m_RoomUI = new GameObject[(int)RoomType.COUNT];
	public GameObject	FightArrow = null;
	public GameObject	UpgradeArrow = null;
	public GameObject[] RoomArrows = new GameObject[(int)RoomType.COUNT];

	/// <summary>
	/// Accumulates frame time so the UI part of Update runs roughly every half second; the
	/// accumulated value is also what the music countdown subtracts.
	/// </summary>
	private float		m_UpdateTimer = 0.0f;
	private float		m_AmbiantSFXTimer = 0.0f;

	/// <summary>
	/// Start overwrites this with 19 before sizing any button label.
	/// </summary>
	public static int BtFontSize = 16;

	private AudioSource m_Music = null;
	private float m_MusicTimer = 0f;

	void	Start()
	{
		// Main isn't ready, do nothing
		if (!Main.Instance.IsReady())
		{
			// Leaving CurrentRoom null makes Update retry Start on a later frame.
			CurrentRoom = null;
			return;
		}

		// Global stuff
		BtFontSize = 19;
		LocalisedText lText = Main.Instance.Text;
		CurrentRoom = Main.Instance.Player.GetRoomData(RoomType.HEART);
		if (!CurrentRoom.CanUpgrade())
		{
			SFXBank.PlaySFX("SFX_HEART_MAX",0.5f);
		}
		else
		{
			SFXBank.PlaySFX("SFX_HEART",0.5f);
		}

		// Current description text
		if (InAppShop == null) {
			Debug.LogError("Please specify UIInApp");
		}

		GameObject descText = UnityTools.FindChildByName(gameObject,"Text_room_description");
		if (descText != null)
		{
			m_RoomName = descText.GetComponent<Text>();
		}

		// Local rooms stuff
		for (int i = 0; i < 5; i++)
		{
			// Levels
			m_IcoRoomLevels[i] = UnityTools.FindChildByName(gameObject,"room_lvl_0"+(i+1));
			// Level icons start with their delayed activation off; UpdateUI enables them per
			// level.
			DelayObjectActivation act = m_IcoRoomLevels[i].GetComponent<DelayObjectActivation>();
			if (act)
			{
				act.enabled = false;
			}
		}

		// Top things
		GameObject topBg = UnityTools.FindChildByName(gameObject,"bg_top");

		// Upgrade button
		GameObject upgradeBt =  UnityTools.FindChildByName(topBg,"button_upgrade");
		if (upgradeBt)
		{
			m_BtUpgradeRoom = UnityTools.FindChildByName(upgradeBt,"Button").GetComponent<Button>();
		}

		// Gold value
		m_GoldValue = UnityTools.FindChildComponentdByName<Text>(gameObject,"gold_Text");

		for (int i = 0; i < (int)RoomType.COUNT; i++)
		{
			// The button and its label are found under the same name, and the label key uses the
			// lowercase enum name, e.g. "rooms_" followed by the lowercased name of RoomType value
			// i.
			m_BtRooms[i] = UnityTools.FindChildComponentdByName<Button>(gameObject,"button_room"+(i+1));

			// Localize buttons using sprites with text
			Text label = UnityTools.FindChildComponentdByName<Text>(gameObject,"button_room"+(i+1));
			string key = "rooms_"+((RoomType)i).ToString().ToLower();
			label.text = lText.Get(key);
			label.fontSize = BtFontSize;
		}

		// Skill points
		m_MiniSkillPoints = UnityTools.FindChildByName(topBg, "bg_mini_skillpoints");
		m_MiniSkillPointsText = UnityTools.FindChildComponentdByName<Text>(m_MiniSkillPoints, "MiniSkillPointsNb");
		// Hidden here; Update shows it only when the tutorial allows and the player has skill
		// points.
		m_MiniSkillPoints.SetActive(false);

		// Additional button info
		Text fightBtTxt = UnityTools.FindChildComponentdByName<Text>(gameObject,"button_battle");
		fightBtTxt.text = lText.Get("fight");
		fightBtTxt.fontSize = BtFontSize;

		m_BtShop = UnityTools.FindChildComponentdByName<Text>(gameObject,"button_shop");
		m_BtShop.text = lText.Get("iapshop");
		m_BtShop.fontSize = BtFontSize;

		m_XpBoostInfo = UnityTools.FindChildByName(gameObject,"bg_xpboost_nb");
		m_TxtXpBoostNb = UnityTools.FindChildComponentdByName<Text>(m_XpBoostInfo,"XpBoostNb");
		m_XpBoostInfo.SetActive(false);
		m_TxtXpBoostNb.gameObject.SetActive(false);

		Text helpBtTxt = UnityTools.FindChildComponentdByName<Text>(gameObject,"button_help");
		helpBtTxt.fontSize = BtFontSize;

		// Enable the heart
		if (m_RoomUI[(int)RoomType.HEART] != null)
			m_RoomUI[(int)RoomType.HEART].SetActive(true);

		// Update
		UpdateUI();
		// Ambient sounds start after 3 to 30 seconds; the integer Range overload below excludes
		// its max, so music waits 2 to 14 whole seconds.
		m_AmbiantSFXTimer = UnityEngine.Random.Range(3.0f,30.0f);

		m_Music = gameObject.GetComponent<AudioSource>();
		m_MusicTimer = UnityEngine.Random.Range(2,15);
	}
	
	void	Update()
	{
		if((CurrentRoom == null) && (Main.Instance.IsReady()))
		{
			Start();
		}

		if (!Ready)	return;

		// Ambient goblin sounds play only for built rooms other than the lair; Range(0,1000)
		// yields 0 to 999, so each sound has an even chance.
		if (CurrentRoom.m_Level > 0 && CurrentRoom.Type != RoomType.LAIR)
		{
			m_AmbiantSFXTimer -= UnityEngine.Time.deltaTime;
			if (m_AmbiantSFXTimer < 0.0f)
			{
				int rand = UnityEngine.Random.Range(0,1000);
				if (rand < 500)
				{
					SFXBank.PlaySFX("SFXGoblin1",0.0f);
				}
				else
				{
					SFXBank.PlaySFX("SFXGoblin2",0.0f);
				}
				m_AmbiantSFXTimer = UnityEngine.Random.Range(3.0f,35.0f);
			}
		}

		m_UpdateTimer += UnityEngine.Time.deltaTime;
		// Everything below runs about twice a second, not every frame; m_UpdateTimer is reset at
		// the end or when the tutorial blocks.
		if (m_UpdateTimer < 0.5f)	return;

		// music management
		if (Main.Instance.Player.EnableMusic)
		{
			if (!m_Music.isPlaying)
			{
				// Subtracts the time since the last pass, about 0.5 s, so a timer of 3 drops below
				// zero after roughly seven passes.
				m_MusicTimer -= m_UpdateTimer;
				if (m_MusicTimer < 0f)
				{
					m_Music.Play();
					m_MusicTimer = UnityEngine.Random.Range(20,40);
				}
			}
		}
		else
		{
			if (m_Music.isPlaying)
			{
				m_Music.Stop();
				// Zero makes music restart on the first pass after it is enabled again, since 0
				// minus the elapsed time is already negative.
				m_MusicTimer = 0f;
			}
		}

		int boosts = Main.Instance.Player.XpBoosts;
		if (boosts > 0)
		{
			m_XpBoostInfo.SetActive(true);
			m_TxtXpBoostNb.text = boosts.ToString();
		}
		else
		{
			m_XpBoostInfo.SetActive(false);
		}

		m_GoldValue.text = Main.Instance.Player.Money.ToString();
		if (Tutorial.AllowOther()) 
		{
			if (Main.Instance.Player.SkillPoints > 0)
			{
				m_MiniSkillPoints.SetActive(true);
				m_MiniSkillPointsText.text = Main.Instance.Player.SkillPoints + "";
			}
			else
			{
				m_MiniSkillPoints.SetActive(false);
			}

			// Check daily boost earned
			if (Main.Instance.Player.Stats.HasDailyBoost)
			{
				LocalisedText lText = Main.Instance.Text;
				PlayerStats stats = Main.Instance.Player.Stats;

				// Add boost
				Main.Instance.Player.XpBoosts++;
				stats.HasDailyBoost = false;
				UpdateUI();

				// Unlock unique creature
				CreatureData creature = Main.Instance.Player.GetCreatureData(CreatureType.YORKSHIRE);
				// An unlocked creature is not unlocked here; this branch only builds the message.
				// With ReturningDays 1 the boost text comes first, then creature text and unlock
				// description; with 3 only the creature text and unlock description show; with 0
				// nothing opens.
				if (!creature.Unlocked)
				{
					if (stats.ReturningDays > 0)
					{
						String desc = lText.GetTagged("daily_reward_creature", "value", creature.GetName());
						if (stats.ReturningDays <= 1)
						{
							desc = lText.GetTagged("daily_reward_boost", "xp_boost", lText.Get("xp_pack_title")) + desc;
						}
						desc += creature.GetUnlockDesc();
						TutoPanel.Open(desc, String.Empty);
					}
				}
				else if (!stats.HasFinishedDaily)	// This is not the first time the player finishes the daily, tell them that they could have selected their creature in the lair
				{
					// Setting HasFinishedDaily first makes this reminder appear only once.
					stats.HasFinishedDaily = true;
					String desc = lText.Get("your_reward")+"\n\n"+creature.GetName();
					TutoPanel.Open(desc, lText.Get("obj_select_lair"));
				}
			}
		}
		else
		{
			m_UpdateTimer = 0.0f;
			// While the tutorial blocks, the rater check below is never reached.
			return;
		}

		// Rater
		if (("com.zenlara.dungeonfever.f2p|googleplay".Length > 0) && !TutoPanel.IsOpened() && Main.Instance.Player.Stats.AllowRater && !Rater.IsOpened())
		{
			// The rater climbs through three stages: level 5 or 4 returning days, then level 8 or
			// 8 days, then level 15 or 15 days. The first two clear AllowRater, so a level 9
			// player in WAIT_FIRST sees one prompt and waits for AllowRater to be set again before
			// the second.
			PlayerStats stats = Main.Instance.Player.Stats;
			PlayerData player = Main.Instance.Player;
			switch(stats.Rater)
			{
			case PlayerStats.ERaterState.WAIT_FIRST:
				if (player.Level >= 5 || stats.ReturningDays >= 4)
				{
					Rater.Open();
					stats.Rater = PlayerStats.ERaterState.WAIT_SECOND;
					stats.AllowRater = false;
				}
				break;
			
			case PlayerStats.ERaterState.WAIT_SECOND:
				if (player.Level >= 8 || stats.ReturningDays >= 8)
				{
					Rater.Open();
					stats.Rater = PlayerStats.ERaterState.WAIT_THIRD;
					stats.AllowRater = false;
				}
				break;
			
			case PlayerStats.ERaterState.WAIT_THIRD:
				if (player.Level >= 15 || stats.ReturningDays >= 15)
				{
					Rater.Open();
					stats.Rater = PlayerStats.ERaterState.DONE;
				}
				break;
			}
		}

		m_UpdateTimer = 0.0f;
	}

	/// <summary>
	/// Needs Start to have found the widgets and CurrentRoom to be set; it rewrites every label and
	/// button state from the current room and player data.
	/// </summary>
	public void	UpdateUI()
	{
		LocalisedText lText = Main.Instance.Text;
		PlayerData player = Main.Instance.Player;

		string key = "rooms_"+CurrentRoom.Type.ToString().ToLower();
		m_RoomName.text = lText.Get(key);

		// Display correct room level
		for (int i = 0; i < 5; i++)
		{
			DelayObjectActivation act = m_IcoRoomLevels[i].GetComponent<DelayObjectActivation>();
			if (act)
			{
				// Icon i shows when the level exceeds i, so level 3 enables icons 0 to 2; icons
				// already enabled are left alone so their delayed appearance does not replay.
				if (CurrentRoom.m_Level > i)
				{
					if (act.enabled == false)
					{
						act.Reset();
						act.enabled = true;
					}
				}
				else
				{
					act.Reset();
					act.enabled = false;
				}
			}
		}

		// Show correct upgrade price
		if (CurrentRoom.CanUpgrade())
		{
			// A level 0 room is unbuilt, so the button reads "build" instead of "upgrade" with the
			// same price.
			if (CurrentRoom.m_Level > 0)
			{
				m_BtUpgradeRoom.GetComponentInChildren<Text>().text = lText.Get("upgrade") +"\n"+(CurrentRoom.GetUpgradePrice().ToString());
			}
			else
			{
				m_BtUpgradeRoom.GetComponentInChildren<Text>().text = lText.Get("build") +"\n"+(CurrentRoom.GetUpgradePrice().ToString());
			}
			m_BtUpgradeRoom.interactable =  true;
		}
		else
		{
			m_BtUpgradeRoom.GetComponentInChildren<Text>().text = lText.Get("max");
			m_BtUpgradeRoom.interactable =  false;
		}

		// Gold value
		m_GoldValue.text = player.Money.ToString();

		// Enable/Disable button
		for (int i = 0; i < (int)RoomType.COUNT; i++)
		{
			// Disables only the button of the room already shown.
			m_BtRooms[i].interactable =  ((int)CurrentRoom.Type != i);
		}
	}

	public void	OnUpgradeRoom()
	{
		if (!Ready)	return;
		// The help panel closes even when the tutorial then refuses the upgrade.
		HelpPanel.Close();

		if(Tutorial.AllowUpgrade(CurrentRoom.Type)!=true)
		{
			return;
		}

		if (CurrentRoom.CanUpgrade())
		{
			// Price and level are read before spending, because UpgradeHandler may raise the level
			// during this call.
			int money = CurrentRoom.GetUpgradePrice();
			int level = CurrentRoom.m_Level;
			if (Main.Instance.Player.UseMoney(money))
			{
				UpdateUI();

				// Play fx
				if (m_FxUpgrade != null)
				{
					// The handler is attached only when none is set, so repeated upgrades do not
					// stack subscriptions; with an effect the level rises only when the effect
					// invokes it.
					if (m_FxUpgrade.Handler == null)
					{
						m_FxUpgrade.Handler += UpgradeHandler;
					}
					// The effect gets the target level, one above the current one.
					m_FxUpgrade.StartUpgrade(CurrentRoom.m_Level+1);
				}
				else
				{
					// Add level
					UpgradeHandler(null);
				}

				// The level from before the upgrade: without fx, it was already raised just above.
				if (level == 0)
				{
					SFXBank.PlaySFX("SFXBuild",0.0f);
				}
				else
				{
					SFXBank.PlaySFX("SFXUpgrade",0.0f);
				}
			}
		}
	}

	/// <summary>
	/// Shared by the effect callback and the direct path, so the sender is ignored. A maxed room
	/// other than training swaps its normal loop sound for the "_MAX" one.
	/// </summary>
	public void UpgradeHandler(System.Object _Sender)
	{
		// Add level
		CurrentRoom.Upgrade();
		if (!CurrentRoom.CanUpgrade() && CurrentRoom.Type != RoomType.TRAINING)
		{
			SFXBank.StopSFX("SFX_"+CurrentRoom.Type.ToString());
			SFXBank.PlaySFX("SFX_"+CurrentRoom.Type.ToString()+"_MAX",0.0f);
		}
		else
		{
			SFXBank.PlaySFX("SFX_"+CurrentRoom.Type.ToString(),0.0f);
		}
		UpdateUI();
	}

	/// <summary>
	/// Select the given room
	/// </summary>
	/// <param name="_Type"></param>
	public void	SelectRoom(RoomType _Type)
	{
		// Stops any running upgrade effect on the old room and sets its level to -1 before the
		// pointer is replaced below.
		if (m_FxUpgrade != null)
		{
			m_FxUpgrade.StopUpgrade();
			m_FxUpgrade.SetLevel(-1);
		}

		// Disable current
		int type = (int)CurrentRoom.Type;
		if (m_RoomUI[type] != null)
		{
			m_RoomUI[type].SetActive(false);
		}

		// Both the normal and "_MAX" sounds of the old room are stopped, except for training,
		// which has no "_MAX" sound in these calls.
		SFXBank.StopSFX("SFX_"+CurrentRoom.Type.ToString());
		if (CurrentRoom.Type != RoomType.TRAINING)
		{
			SFXBank.StopSFX("SFX_"+CurrentRoom.Type.ToString()+"_MAX");
		}

		// Switch and update UI
		CurrentRoom = Main.Instance.Player.GetRoomData(_Type);
		UpdateUI();

		// Enable new
		if (m_RoomUI[(int)_Type] != null)
		{
			m_RoomUI[(int)_Type].SetActive(true);
		}

		// Unbuilt rooms stay silent.
		if (CurrentRoom.m_Level > 0)
		{
			if (!CurrentRoom.CanUpgrade() && CurrentRoom.Type != RoomType.TRAINING)
			{
				SFXBank.PlaySFX("SFX_"+CurrentRoom.Type.ToString()+"_MAX",0.0f);
			}
			else
			{
				SFXBank.PlaySFX("SFX_"+CurrentRoom.Type.ToString(),0.0f);
			}
		}

		// Update fx pointer
		m_FxUpgrade = null;
		// The room's scene object is found by name, e.g. "room_heart" for the heart room.
		GameObject roomMaster = GameObject.Find("room_"+CurrentRoom.Type.ToString().ToLower());
		if (roomMaster)
		{
			m_FxUpgrade = roomMaster.GetComponent<FXRoomUpgrade>();
			if (m_FxUpgrade != null)
			{
				m_FxUpgrade.SetLevel(CurrentRoom.m_Level);
			}
			else
			{
				Debug.LogError("FXUpgradeRoom is missing on "+roomMaster.name);
			}
		}
		else
		{
			Debug.LogWarning("Missing meshes for room "+CurrentRoom.Type.ToString());
		}

		// Help page should be updated
		if (HelpPanel.IsOpened())
		{
			// OnHelp toggles, so while Ready this call closes the open panel and plays the select
			// sound rather than reopening it with the new room's text.
			OnHelp();
		}
	}

	public void	OnSelectRoom(int _Id)
	{
		if (!Ready)	return;

		if ((_Id < 0) || (_Id >= (int)RoomType.COUNT))
			Debug.LogError("Invalid room id");

		RoomType room_type = (RoomType)_Id;

		// The tutorial may refuse a room even after the range check.
		if (Tutorial.AllowSelectRoom(room_type)!=true)
			return;

		SelectRoom(room_type);
	}

	public void	OnBattle()
	{
		if (!Ready || !Tutorial.AllowFight())	return;
		SFXBank.PlaySFX("SFXValid",0.0f);
		// Leaves this scene for the battle loader scene.
		Application.LoadLevel("battle_loader");
	}

	public void	OnHelp()
	{
		if (!Ready)	return;
		SFXBank.PlaySFX("SFXSelect",0.0f);
		if (HelpPanel.IsOpened())
		{
			HelpPanel.Close();
		}
		else
		{
			LocalisedText lText = Main.Instance.Text;

			// Title
			string key = "rooms_"+CurrentRoom.Type.ToString().ToLower();
			string title = lText.Get(key);

			// Information text
			String desc = lText.Get("desc_"+key)+"\n";
			// Built treasure and training rooms add their current effect before the upgrade
			// preview.
			if (CurrentRoom.m_Level > 0)
			{
				// Specific description (including skill points/xp boost)
				switch(CurrentRoom.Type)
				{
				case RoomType.TREASURE:
					desc += lText.GetTagged("info_rooms_treasure",
						"value", Main.Instance.Player.MaxWeakMoney.ToString(),
						"value2", CurrentRoom.GetParamValueAtLevel(2,CurrentRoom.m_Level).ToString() );
					desc += "\n\n";
					break;
				case RoomType.TRAINING:
					desc += lText.GetTagged("info_rooms_training", "value", CurrentRoom.m_Level.ToString());
					desc += "\n\n";
					break;
				}
			}
			
			// Each case sets tags that the "upgrade_" text reads through GetTagged. If parameter 1
			// is 100 now and 130 at the next level, "value" becomes "30"; the int cast drops
			// fractions.
			if (CurrentRoom.CanUpgrade())
			{
				// Information that will be gain
				switch(CurrentRoom.Type)
				{
				case RoomType.HEART:
					{
						int value = (int)( CurrentRoom.GetParamValueAtLevel(1,CurrentRoom.m_Level+1) - 
						                  CurrentRoom.GetParamValueAtLevel(1,CurrentRoom.m_Level));
						lText.SetTag("value",value.ToString());
					}
					break;

				case RoomType.TREASURE:
					{
						int value2 = (int)( CurrentRoom.GetParamValueAtLevel(1,CurrentRoom.m_Level+1) - 
						                   CurrentRoom.GetParamValueAtLevel(1,CurrentRoom.m_Level));
						lText.SetTag("value",value2.ToString());
						// Additional
						float value3 = CurrentRoom.GetParamValueAtLevel(2,CurrentRoom.m_Level+1) - CurrentRoom.GetParamValueAtLevel(2,CurrentRoom.m_Level);
						lText.SetTag("value2",value3.ToString());
					}
					break;

				case RoomType.LIBRARY:
					{
						int value = (int)( CurrentRoom.GetParamValueAtLevel(1,CurrentRoom.m_Level+1) - 
						                  CurrentRoom.GetParamValueAtLevel(1,CurrentRoom.m_Level));
						lText.SetTag("value",value.ToString());
					}
					break;

				case RoomType.TRAINING:
					lText.SetTag("value","1");
					break;

				case RoomType.LAIR:
					break;

				default:
					Debug.LogError("Invalid room type");
					break;
				}

				// The lair shows no gain text; the tags are cleared after use so they do not leak
				// into later GetTagged calls.
				if (CurrentRoom.Type != RoomType.LAIR)
				{
					desc += lText.Get("upgrade_room_gain")+"\n";
					desc += lText.GetTagged("upgrade_"+key);
					lText.ClearTag("value");
					lText.ClearTag("value2");
				}
			}
			else
			{
				desc += "\n"+lText.Get("max_level_reached");

			}
			HelpPanel.Open(title,desc);
		}
	}

	public void	OnShop()
	{
		if (!Tutorial.AllowOther() || !Ready)	return;
		SFXBank.PlaySFX("SFXValid",0.0f);
		// Toggles the shop and swaps the button label between the shop text and "back".
		if (InAppShop != null)
		{
			if (InAppShop.gameObject.activeSelf)
			{
				InAppShop.gameObject.SetActive(false);
				m_BtShop.text = Main.Instance.Text.Get("iapshop");
			}
			else
			{
				InAppShop.gameObject.SetActive(true);
				m_BtShop.text = Main.Instance.Text.Get("back");
			}
		}
	}

	/// <summary>
	/// Start the rest of the stuff
	/// </summary>
	public void	OnEndLoading()
	{
		// Ready must be set before selecting, so SelectRoom can find the heart room's effect and
		// show its UI and sounds.
		Ready = true;
		SelectRoom(RoomType.HEART);
	}
}
