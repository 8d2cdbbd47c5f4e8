/*
 * Starting the game readies Main, and quitting writes savegame.dat under the data path.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void InitStartsMainAndTheSaveFileIsWritten()
	{
		Main main = StartGame();
		Assert.True(main.IsReady());
		Engine.Quit();
		Assert.True(File.Exists(Path.Combine(DataPath, "savegame.dat")));
	}
}
