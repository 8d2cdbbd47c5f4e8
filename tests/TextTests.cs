/*
 * Checks the localised text loaded when the game starts: lookup by key, filling a tag, returning
 * the key itself when it has no text, and a device language whose missing or empty entries fall
 * back to English.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class TextTests : GameTest
{
	[Fact]
	public void TextAtStartGivesAKeysTextAndFillsItsTags()
	{
		LocalisedText text = StartGame().Text;
		Assert.Equal("Quit the game?", text.Get("question_quit_game"));
		Assert.Equal("You got 500 gold!", text.GetTagged("reward_gold", "value", "500"));
		Assert.Equal("no_such_key", text.Get("no_such_key"));
	}

	[Fact]
	public void ADeviceLanguageIsUsedAndFallsBackToEnglishForMissingOrEmptyText()
	{
		string file = Path.Combine(Resources.Folder, "Languages", "fr.txt");
		// The French file has one translation and one empty value, so "yes" tests a missing key
		// and "ok" tests an empty one.
		File.WriteAllText(file, "{\"question_quit_game\": \"Quitter le jeu ?\", \"ok\": \"\"}");
		try {
			Application.systemLanguage = SystemLanguage.French;
			LocalisedText text = StartGame().Text;
			Assert.Equal("Quitter le jeu ?", text.Get("question_quit_game"));
			Assert.Equal("Yes", text.Get("yes"));
			Assert.Equal("OK", text.Get("ok"));
		} finally {
			// The file is deleted even when an assert fails, so later games do not load it.
			File.Delete(file);
		}
	}
}
