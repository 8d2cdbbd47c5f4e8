/*
 * Checks the save cycle through savegame.dat: a change is written about two seconds after start
 * and again on pause. It is read back by a fresh PlayerData or a restart and survives repeated
 * loads, while an unreadable file gives a new player.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
	string SavePath { get { return Path.Combine(DataPath, "savegame.dat"); } }

	[Fact]
	public void ChangesAreAutosavedAfterTwoSecondsSavedOnPauseAndLoadedAtTheNextStart()
	{
		Main main = StartGame();
		// 100 frames, under two seconds at 60 a second, write nothing; at most 30 more must
		// produce the file.
		Engine.RunFrames(100);
		Assert.False(File.Exists(SavePath));
		Assert.True(Engine.RunUntil(() => File.Exists(SavePath), 30));

		main.Player.Nickname = "Ann";
		main.Player.Experience = 2500;
		Engine.Pause(true);
		PlayerData saved = new PlayerData();
		saved.Load();
		// 2500 experience gives level 3 in the data read back from the file.
		Assert.Equal(3, saved.Level);

		main = Restart();
		Assert.Equal("Ann", main.Player.Nickname);
		Assert.Equal("Ann", main.Text.GetTag("player"));
	}

	[Fact]
	public void SavedGoldAboveTheFirstTreasureCapacityIsKeptOnEveryLoad()
	{
		Main main = StartGame();
		main.Player.GetRoomData(RoomType.TREASURE).Upgrade();
		main.Player.WeakMoney = 4000;
		main = Restart();
		// A second load checks that the 4000 gold, above the 3000 first-level capacity, is not cut
		// down on reload.
		main = Restart();
		Assert.Equal(4000, main.Player.WeakMoney);
	}

	[Theory]
	[InlineData("x")]
	[InlineData("not a save")]
	public void AnUnreadableSaveStartsANewPlayer(string _Text)
	{
		Directory.CreateDirectory(DataPath);
		File.WriteAllText(SavePath, _Text);
		Main main = StartGame();
		Assert.True(main.IsReady());
		Assert.Equal(EAvatar.NONE, main.Player.Avatar);
		Assert.Equal(2200, main.Player.WeakMoney);
	}
}
