/*
 * Character creation screen: the player cycles through avatars with swipes or the left and right
 * buttons and types a nickname. Each change refreshes the avatar art, the default spell icon and
 * the description. OnNGUIOk writes the choice to the player data, the localisation tag and, when a
 * server account exists, the server profile.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISelectChar : MonoBehaviour
{
	public EAvatar 		m_SelectedAvatar = EAvatar.BLADE_DEMON;
	private Image 		m_AvatarSpell;
	private Text 		m_AvatarDescription;
	private InputField 	m_PlayerInput;
	private Text 		m_EmptyName;
	/// <summary>
	/// Tracks whether the slide handlers are attached, so they are never added twice and are
	/// removed only if they were added.
	/// </summary>
	private bool		m_SlideRegistered;

	void Start()
	{
		Text txtTitle = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "panel_top_title");
		if (txtTitle != null)
		{
			txtTitle.text = Singleton<Main>.Instance.Text.Get("lb_select_evil");
		}

		GameObject go = UnityTools.FindChildByName(this.gameObject, "ico_spell");
		if (go != null)
		{
			m_AvatarSpell = go.GetComponent<Image>();
		}

		go = UnityTools.FindChildByName(this.gameObject, "AvatarDescription");
		if (go != null)
		{
			m_AvatarDescription = go.GetComponent<Text>();
		}

		go = UnityTools.FindChildByName(this.gameObject, "InputField");
		if (go != null)
		{
			m_PlayerInput = go.GetComponent<InputField>();
			m_PlayerInput.text = string.Empty;

			// Pre-set it with the server's registered nickname
			if ( Singleton<GameServer>.Instance.HasServerAccount && !string.IsNullOrEmpty(Singleton<GameServer>.Instance.Nickname) )
			{
				m_PlayerInput.text =  Singleton<GameServer>.Instance.Nickname;
			}
		}

		m_EmptyName = UnityTools.FindChildComponentdByName<Text>(this.gameObject, "EmptyName");
		if (m_EmptyName != null)
		{
			m_EmptyName.text = Singleton<Main>.Instance.Text.Get("choose_a_nickname");
		}
		// Retries the slide subscription here, because OnEnable returns early when Main has no
		// instance yet.
		OnEnable();
		UpdateUI();

		SFXBank.PlaySFX("SFX_" + m_SelectedAvatar, 0.25f);
	}

	public void UpdateUI()
	{
		for (int i=(int)EAvatar.WITCH; i<(int)EAvatar.COUNT; i++)
		{
			string name = "avatar0" + i;
			GameObject go = UnityTools.FindChildByName(this.gameObject, name);
			if (go != null)
			{
				go.SetActive(i == (int)m_SelectedAvatar);
			}
		}

		if (m_AvatarSpell != null)
		{
			// The icon path is built from the avatar's default spell name in lower case.
			Sprite icon = Resources.Load<Sprite>("Spells/ico_" + PlayerData.GetDefaultSpell(m_SelectedAvatar).ToString().ToLower() + "_normal");
			m_AvatarSpell.sprite = icon;
		}

		if (m_AvatarDescription != null)
		{
			m_AvatarDescription.text = Singleton<Main>.Instance.Text.Get("character_desc_" + m_SelectedAvatar.ToString().ToLower());
		}
	}
	
	void OnEnable()
	{
		// Returns early when already subscribed or when Main is not yet available; Start calls
		// this again later.
		if (m_SlideRegistered 
		  || Singleton<Main>.Instance == null)
		{
			return;
		}
		SlideEvent slideEvent = Singleton<Main>.Instance.Slide;
		if (slideEvent != null)
		{
			slideEvent.Left += OnLeft;
			slideEvent.Right += OnRight;
			m_SlideRegistered = true;
		}
	}
	
	void OnDisable()
	{
		if (!m_SlideRegistered 
		  || Singleton<Main>.Instance == null)
		{
			return;
		}
		SlideEvent slideEvent = Singleton<Main>.Instance.Slide;
		if (slideEvent != null)
		{
			slideEvent.Left -= OnLeft;
			slideEvent.Right -= OnRight;
			m_SlideRegistered = false;
		}
	}
	
	private void OnLeft(object _Sender, object _Args)
	{
		// Swipe handlers forward to the same methods the on-screen buttons use.
		OnNGUILeft();
	}
	
	private void OnRight(object _Sender, object _Args)
	{
		OnNGUIRight();
	}

	public void OnNGUILeft()
	{
		m_SelectedAvatar++;
		// Increments through the enum and wraps from COUNT back to WITCH.
		if (m_SelectedAvatar == EAvatar.COUNT)
		{
			m_SelectedAvatar = EAvatar.WITCH;
		}
		SFXBank.PlaySFX("SFX_" + m_SelectedAvatar, 0.25f);
		UpdateUI();
	}

	public void OnNGUIRight()
	{
		m_SelectedAvatar--;
		// Decrements through the enum and wraps from INVALID to ARMOR_DEMON.
		if (m_SelectedAvatar == EAvatar.INVALID)
		{
			m_SelectedAvatar = EAvatar.ARMOR_DEMON;
		}
		SFXBank.PlaySFX("SFX_" + m_SelectedAvatar, 0.25f);
		UpdateUI();
	}

	public void OnNGUIOk()
	{
		// Nicknames shorter than two characters are refused without any message.
		if (m_PlayerInput.text.Length < 2)
		{
			return;
		}

		Singleton<Main>.Instance.Player.Avatar = m_SelectedAvatar;
		Singleton<Main>.Instance.Player.Nickname = m_PlayerInput.text;
		Singleton<Main>.Instance.Player.Changed();
		// Makes the nickname available to localised strings through the "player" tag.
		Singleton<Main>.Instance.Text.SetTag("player", Singleton<Main>.Instance.Player.Nickname);
		SFXBank.PlaySFX("SFXValid", 0f);

		// Set server's nickname too
		if ( Singleton<GameServer>.Instance.HasServerAccount )
		{
			Debug.Log("Updating server profile with new nickname");
			// Only the nickname is sent; the other profile fields are passed as null or empty.
			Singleton<GameServer>.Instance.SetProfileDetails( Singleton<Main>.Instance.Player.Nickname,
															  null, string.Empty, string.Empty, 
															  string.Empty, string.Empty, string.Empty );
		}
	}

	public void OnNameChange()
	{
		// Hides the hint as soon as any text has been typed.
		if (m_PlayerInput.text.Length > 0 && m_EmptyName != null)
		{
			m_EmptyName.text = string.Empty;
		}
	}

	public void OnNameEnd()
	{
		// A one-character name is cleared and the hint is shown again, matching the two-character
		// minimum in OnNGUIOk.
		if (m_PlayerInput.text.Length < 2 && m_EmptyName != null)
		{
			m_PlayerInput.text = string.Empty;
			m_EmptyName.text = Singleton<Main>.Instance.Text.Get("choose_a_nickname");
		}
	}
}
