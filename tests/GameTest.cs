using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from nothing: a fresh data folder, no objects, time 0. StartGame plays the
/// host's part as example/ does: level main_menu, the Init object, one frame.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
		// Offline unless a test starts the server stand-in: nothing listens on this port.
		Environment.SetEnvironmentVariable("GAMESERVER_URL", "http://127.0.0.1:1/service/json");
		Engine.Reset();
		Singleton<Main>.applicationIsQuitting = false;
	}

	protected static Main StartGame()
	{
		Application.LoadLevel("main_menu");
		new GameObject("Init").AddComponent<Init>();
		Engine.RunFrame();
		return Singleton<Main>.Instance;
	}

	/// <summary>
	/// Quits, then starts the game again in the data folder _DataPath (null: the same one), as
	/// another install or the same one started again.
	/// </summary>
	protected static Main Restart(string _DataPath = null)
	{
		Engine.Quit();
		if (_DataPath != null) {
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _DataPath);
		}
		Engine.Reset();
		Singleton<Main>.applicationIsQuitting = false;
		return StartGame();
	}

	/// <summary>
	/// Objects as a scene holds them: one under _Parent (a root when null) for each name in _Names,
	/// separated by spaces, with the given components. Returns the last one.
	/// </summary>
	protected static GameObject Child(GameObject _Parent, string _Names, params Type[] _Components)
	{
		GameObject go = null;
		foreach (string name in _Names.Split(' ')) {
			go = new GameObject(name, _Components);
			if (_Parent != null) {
				go.transform.SetParent(_Parent.transform);
			}
		}
		return go;
	}

	/// <summary>The tutorial panel a UI canvas holds, hidden until opened.</summary>
	protected static UITuto TutoPanel(GameObject _Canvas)
	{
		GameObject tuto = Child(_Canvas, "TutoPanel");
		Child(tuto, "tuto_text tuto_objective", typeof(UnityEngine.UI.Text));
		UITuto panel = tuto.AddComponent<UITuto>();
		tuto.SetActive(false);
		return panel;
	}

	/// <summary>What the console shows while _Act runs: the engine logs there, and logs an
	/// exception a script throws.</summary>
	protected static string Logged(Action _Act)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			_Act();
		} finally {
			Console.SetOut(console);
		}
		return log.ToString();
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		Singleton<Main>.applicationIsQuitting = false;
		if (Directory.Exists(DataPath)) {
			Directory.Delete(DataPath, true);
		}
	}
}
