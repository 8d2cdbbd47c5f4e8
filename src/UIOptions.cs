/*
 * Options panel that labels its controls, toggles the music and sound settings on the player data,
 * and opens a support mail. Start fills the labels from localized text, caches the four toggle
 * buttons, and starts a coroutine that writes the app version. Update keeps each On/Off pair
 * matched to the player settings every frame. OnBack arms a short timer and closes the panel. Once
 * the animator reports hidden, Update counts the timer down and deactivates the object.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIOptions : UIBasePanel 
{
    private Button m_BtEnableMusic = null;
    private Button m_BtDisableMusic = null;
    private Button m_BtEnableSFX = null;
    private Button m_BtDisableSFX = null;

	/// <summary>
	/// Seconds left before the panel deactivates itself after OnBack. Zero or less means no
	/// deactivation is pending.
	/// </summary>
	private float m_Timer = 0.0f;

	#region Engine
	protected override void Start()
	{
		base.Start();

		LocalisedText text = Singleton<Main>.Instance.Text;

		Text button_title = null;

		// SFX
		button_title = UnityTools.FindChildComponentdByName<Text>(gameObject, "sfx_title");
		button_title.text = text.Get("option_sfx");

		// Music
		button_title = UnityTools.FindChildComponentdByName<Text>(gameObject, "music_title");
		button_title.text = text.Get("option_music");
		
		// Contact us
		button_title = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_support");
		button_title.text = text.Get("contact_support");
		// Only this label is set to shrink its font to fit its area.
		button_title.resizeTextForBestFit = true;
		
		// Visit us
		button_title = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_visitus");
		button_title.text = "http://www.zenlara.example";
		
		// Back
		button_title = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_back");
		button_title.text = text.Get("back");

		//////////////////////////////////////
		button_title = UnityTools.FindChildComponentdByName<Text>(gameObject, "Options_title");
		button_title.text = Singleton<Main>.Instance.Text.Get("option_title");

		//////////////////////////////////////
		m_BtEnableMusic = UnityTools.FindChildComponentdByName<Button>(gameObject, "button_MusicOn");
		m_BtDisableMusic = UnityTools.FindChildComponentdByName<Button>(gameObject, "button_MusicOff");
        m_BtDisableSFX = UnityTools.FindChildComponentdByName<Button>(gameObject, "button_SfxOff");
        m_BtEnableSFX = UnityTools.FindChildComponentdByName<Button>(gameObject, "button_SfxOn");

		// GetVersion sets the label at once and then yields a single time, so all its work happens
		// during this call.
		StartCoroutine(GetVersion());
	}

	IEnumerator GetVersion()
	{
		Text button_title = UnityTools.FindChildComponentdByName<Text>(gameObject, "version_title");
		button_title.text = "v" + Application.version;
		yield return 0;
	}
	
	void Update()
	{
		// With music on, only the Off button is clickable, and the reverse when it is off. Sound
		// follows the same rule.
		m_BtEnableMusic.interactable = ! Singleton<Main>.Instance.Player.EnableMusic;
		m_BtDisableMusic.interactable = Singleton<Main>.Instance.Player.EnableMusic;
		m_BtEnableSFX.interactable = ! Singleton<Main>.Instance.Player.EnableSound;
		m_BtDisableSFX.interactable = Singleton<Main>.Instance.Player.EnableSound;

		// The countdown runs only while the "isHidden" flag is set. For example, after OnBack sets
		// 0.6, at 60 frames per second the panel deactivates about 36 frames after isHidden turns
		// true.
		if( m_Timer > 0.0f && m_Animator.GetBool( "isHidden" ) )
		{
			m_Timer -= Time.deltaTime;
			if( m_Timer < 0.0f )
				gameObject.SetActive( false );
		}
	}
	#endregion

	#region I/O
	public void OnEnableSound()
	{
		Singleton<Main>.Instance.Player.EnableSound = true;
		SFXBank.PlaySFX("SFXValid",0.0f);
	}

	public void OnDisableSound()
	{
		Singleton<Main>.Instance.Player.EnableSound = false;
	}
	
	public void OnEnableMusic()
	{
		Singleton<Main>.Instance.Player.EnableMusic = true;
		SFXBank.PlaySFX("SFXValid",0.0f);
	}	
	
	public void OnDisableMusic()
	{
		Singleton<Main>.Instance.Player.EnableMusic = false;
		SFXBank.PlaySFX("SFXValid",0.0f);
	}
	
	public void OnSupportEmail() 
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);

		string body = "Game version: ";
		body += Application.version;
		body += "\n";
		body += "Platform: " + UnityTools.GetPlatformString() + "\n";
		body += "OS: " + SystemInfo.operatingSystem + "\n";
		// The friend code is added only when a server account exists; otherwise a placeholder line
		// is written.
		if (Singleton<GameServer>.Instance.HasServerAccount){
			body += "FriendCode: " + Singleton<GameServer>.Instance.FriendCode + "\n";
		} else {
			body += "FriendCode: No account\n";
		}
		body += "\n";
		// Subject and body are URL-escaped because the mailto link cannot hold raw spaces or line
		// breaks; a space becomes %20, as mail clients read it.
		string url = "mailto:customersupport@zenlara.example?subject=" + System.Uri.EscapeDataString("Dungeon Fever") + "&body=" + System.Uri.EscapeDataString(body);
		Debug.Log(url);
		Application.OpenURL(url);
	}

	public void OnZenlara()
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);
		Application.OpenURL("http://www.zenlara.example/");
	}

	public void OnBack()
	{
		SFXBank.PlaySFX("SFXBack",0.0f);
		// Arms the 0.6 second countdown that Update runs once the animator reports hidden.
		m_Timer = 0.6f;
		Close();
	}
	#endregion
}
