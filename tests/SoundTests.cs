/*
 * Plays sounds on scenes built by hand: a bank whose children are named after sound ids, each with
 * an AudioSource, and a main menu object whose AudioSource carries the music. The effect test
 * plays and stops sounds by id, and checks that sound stays silent when the player's sound option
 * is off or the bank is inactive. The music test runs frames to see the music start after a delay
 * and follow the music option. Both start the game first so the player options exist.
 */
using UnityEngine;
using Xunit;

public class SoundTests : GameTest
{
	// The scene's sound bank: one child per sound, each with its AudioSource.
	static AudioSource[] Bank(params string[] _Ids)
	{
		GameObject bank = new GameObject("SFXBank");
		bank.AddComponent<SFXBank>();
		// Sources keep the order of the ids, so sfx[0] belongs to the first id passed.
		AudioSource[] sources = new AudioSource[_Ids.Length];
		for (int i = 0; i < _Ids.Length; i++) {
			GameObject sfx = new GameObject(_Ids[i]);
			sfx.transform.SetParent(bank.transform);
			sources[i] = sfx.AddComponent<AudioSource>();
		}
		return sources;
	}

	[Fact]
	public void SoundEffectsPlayFromTheBankOnlyWhileSoundIsOn()
	{
		Main main = StartGame();
		AudioSource[] sfx = Bank("SFXValid", "SFXSelect");

		SFXBank.PlaySFX("SFXValid", 0.1f);
		Assert.True(sfx[0].isPlaying);
		SFXBank.StopSFX("SFXValid");
		Assert.False(sfx[0].isPlaying);

		main.Player.EnableSound = false;
		SFXBank.PlaySFX("SFXSelect");
		Assert.False(sfx[1].isPlaying);

		// A sound the bank does not hold, and a bank that is gone, are only logged.
		main.Player.EnableSound = true;
		SFXBank.PlaySFX("SFXMissing");
		SFXBank.Instance.gameObject.SetActive(false);
		SFXBank.PlaySFX("SFXSelect");
		Assert.False(sfx[1].isPlaying);
	}

	[Fact]
	public void MenuMusicStartsAfterItsDelayAndFollowsTheMusicOption()
	{
		Main main = StartGame();
		GameObject credits = new GameObject("Credits");
		credits.SetActive(false);
		GameObject menu = new GameObject("MainMenu");
		AudioSource music = menu.AddComponent<AudioSource>();
		MainMenu mainMenu = menu.AddComponent<MainMenu>();
		mainMenu.GameCredits = credits.AddComponent<Credits>();
		mainMenu.MenuCanvas = new GameObject("MenuCanvas");

		// Ten frames fall short of the menu's delay, so playback must begin later, within the
		// limit of 20 given to RunUntil.
		Engine.RunFrames(10);
		Assert.False(music.isPlaying);
		Assert.True(Engine.RunUntil(() => music.isPlaying, 20));

		main.Player.EnableMusic = false;
		Engine.RunFrame();
		Assert.False(music.isPlaying);

		main.Player.EnableMusic = true;
		Engine.RunFrame();
		Assert.True(music.isPlaying);
	}
}
