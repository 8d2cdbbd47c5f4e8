/*
 * Main menu panel that fills its button labels with localized text and turns presses into scene
 * loads, sub-panel openings or external links. Start runs the base panel setup before it uses the
 * inherited m_Animator, then unhides the menu by clearing the animator's "isHidden" flag. Each
 * input handler plays a sound effect before acting.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ui main menu.
/// </summary>
public class UIMainMenu : UIBasePanel
{
	public UIOptions	PanelOptions;
	public UIAccount	PanelProfile;

	#region Engine
	protected override void Start()
	{
		base.Start();

		Text button_play = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_play");
		button_play.text = Singleton<Main>.Instance.Text.Get("play");

		Text button_profile = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_profile");
		button_profile.text = Singleton<Main>.Instance.Text.Get("profile");

		Text button_options = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_options");
		button_options.text = Singleton<Main>.Instance.Text.Get("option_title");

		// Bonus is locked until a nickname is set
		Button button_bonus_btn = UnityTools.FindChildComponentdByName<Button>(gameObject,"button_bonus");
		// The Button and the Text are both looked up under the name "button_bonus". The button is
		// enabled only when the nickname is neither null nor empty.
		button_bonus_btn.interactable = !string.IsNullOrEmpty(Singleton<Main>.Instance.Player.Nickname);
		
		Text button_bonus = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_bonus");
		button_bonus.text = Singleton<Main>.Instance.Text.Get("bonus");

		Text button_credits = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_credits");
		button_credits.text = Singleton<Main>.Instance.Text.Get("credits");
		
		Text button_moregames = UnityTools.FindChildComponentdByName<Text>(gameObject, "button_moregames");
		button_moregames.text = Singleton<Main>.Instance.Text.Get("more_games");
		
		m_Animator.SetBool( "isHidden", false );
			
		// Check requirement
		if(PanelOptions == null)
			Debug.LogError("Please specify the PanelOptions");
		if(PanelProfile == null)
			Debug.LogError("Please specify the PanelProfile");
	}
	#endregion
	
	#region Unity Events
	void OnEnable()
	{
		// On first activation Unity calls OnEnable before Start, so the flag is checked before the
		// animator is used. Start then clears isHidden itself.
		if(m_Ready)
			m_Animator.SetBool( "isHidden", false );
	}
	
	void Update()
	{

	}
	#endregion

	#region Inputs
	public void OnPlay()
	{
		SFXBank.PlaySFX("SFXValid",0.0f);
		// Loads the scene named "Start" by name, so that scene must be in the build settings.
		Application.LoadLevel("Start");
	}
	
	public void OnOptions()
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);
		PanelOptions.Open();
	}


	public void OnBonus()
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);
		Application.LoadLevel("bonus_loader");
	}

	public void OnCredits()
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);
		// Credits are run by the first active MainMenu found in the scene, not by this panel.
		MainMenu main = FindObjectOfType<MainMenu>();
		main.StartCredits();
	}

	public void OnMoreGames()
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);
		
		// The request URL is built from a server root, the app identifier and the store name, and
		// it is logged before it is opened.
		string url = "http://gameserver.zenlara.example/";
		url += "index/get-more-games/appid/com.zenlara.dungeonfever.f2p";
		url += "/market/googleplay";
		
		Debug.Log("GMG: " + url);
		
		Application.OpenURL(url);
	}
	
	public void OnFacebookPage()
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);
		Application.OpenURL("https://www.facebook.com/ZenlaraTeam");
	}

	public void OnTwitterPage()
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);
		Application.OpenURL("https://twitter.com/ZenlaraTeam");
	}

	public void OnGooglePlusPage()
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);
		Application.OpenURL("https://plus.google.com/u/0/+ZenlaraTeam/");
	}


	public void OnProfile()
	{
		SFXBank.PlaySFX("SFXSelect",0.0f);
		PanelProfile.Open();
	}
	#endregion
}
