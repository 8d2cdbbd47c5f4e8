/*
 * Rating prompt that labels its three choices and stores the answer in the player's rater state.
 * Yes opens the store rating page and marks the state DONE, and No marks it CANCELED.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ui rater.
/// </summary>
public class UIRater : UIBasePanel
{
	#region Engine
	protected override void Start()
	{
		base.Start();
		
		Text text = UnityTools.FindChildComponentdByName<Text>(gameObject,"rater_text");
		text.text = Singleton<Main>.Instance.Text.Get("rater_desc");
		
		Text yes = UnityTools.FindChildComponentdByName<Text>(gameObject,"rater_yes");
		yes.text = Singleton<Main>.Instance.Text.Get("yes");
		
		Text no = UnityTools.FindChildComponentdByName<Text>(gameObject,"rater_no");
		no.text = Singleton<Main>.Instance.Text.Get("no");
		
		Text later = UnityTools.FindChildComponentdByName<Text>(gameObject,"rater_later");
		later.text = Singleton<Main>.Instance.Text.Get("later");
	}
	#endregion

	#region Inputs
	public void OnYes()
	{
		Close();
		
		// The app identifier and the store name are passed as one string joined by a pipe.
		Singleton<OSTools>.Instance.OpenRater("com.zenlara.dungeonfever.f2p"+"|"+"googleplay");
		Singleton<Main>.Instance.Player.Stats.Rater = PlayerStats.ERaterState.DONE;
	}
	public void OnLater()
	{
		Close();
		// Later moves the enum to its next value instead of setting a fixed state.
		++Singleton<Main>.Instance.Player.Stats.Rater;
	}
	public void OnNo()
	{
		Close();
		Singleton<Main>.Instance.Player.Stats.Rater = PlayerStats.ERaterState.CANCELED;
	}
	#endregion

}
