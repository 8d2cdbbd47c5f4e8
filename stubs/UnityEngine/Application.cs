// Stand-in for the Unity engine's Application, Time, Debug, PlayerPrefs, Input, Screen and
// SystemInfo: what the game's scripts read of the device and the running program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsWebPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer, WP8Player, MetroPlayerX86, MetroPlayerX64, MetroPlayerARM }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Application
	{
		static readonly List<string> s_Levels = new List<string>();
		/// <summary>The levels requested during this frame, in order.</summary>
		static readonly Queue<(string name, bool additive, AsyncOperation op)> s_Pending = new Queue<(string, bool, AsyncOperation)>();

		public static string loadedLevelName { get; private set; } = "";
		public static int loadedLevel { get; private set; } = -1;
		public static bool isLoadingLevel { get { return s_Pending.Count > 0; } }
		public static bool isEditor { get { return false; } }
		public static string version { get { return "1.0"; } }
		/// <summary>
		/// Fixed at Android in this stub, unlike Unity, which reports the platform that is actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool HasProLicense() { return false; }

		/// <summary>The data folder: the PERSISTENT_DATA_PATH setting, else "persistent" in the
		/// working directory.</summary>
		public static string persistentDataPath {
			get {
				string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		/// <summary>
		/// Only logs the address in this stub; Unity opens it in the device's browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { Engine.QuitRequested = true; }

		public static void LoadLevel(string name) { Request(name, false); }
		public static void LoadLevelAdditive(string name) { Request(name, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Request(name, true); }

		static AsyncOperation Request(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			s_Pending.Enqueue((name, additive, op));
			if (!Engine.InFrame) EndOfFrame();
			return op;
		}

		/// <summary>The levels requested take effect at the end of the frame, in order: unless
		/// additive, every root not kept by DontDestroyOnLoad is destroyed.</summary>
		internal static void EndOfFrame()
		{
			while (s_Pending.Count > 0) {
				var (name, additive, op) = s_Pending.Dequeue();
				if (!additive) {
					foreach (GameObject go in Engine.Objects.ToArray()) {
						if (go.transform.parent == null && !go.m_Kept) Engine.DestroyNow(go);
					}
				}
				if (!s_Levels.Contains(name)) s_Levels.Add(name);
				loadedLevelName = name;
				// The index is the order in which names were first loaded, not Unity's
				// build-settings index: loading "Menu" and then "Game" gives 0 and then 1, and
				// loading "Menu" again gives 0.
				loadedLevel = s_Levels.IndexOf(name);
				op.isDone = true;
				Debug.Log("Level loaded: " + name);
			}
		}

		internal static void Reset()
		{
			s_Pending.Clear();
			loadedLevelName = "";
			loadedLevel = -1;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			systemLanguage = SystemLanguage.English;
		}
	}

	public static class Time
	{
		/// <summary>The fixed step of a frame, 1/60 s.</summary>
		public const float Step = 1f / 60f;
		public static float time { get; private set; }
		/// <summary>
		/// Always 1/60 in this stub, unlike Unity, where it is the measured length of the last
		/// frame.
		/// </summary>
		public static float deltaTime { get { return Step; } }
		internal static void Advance() { time += Step; }
		internal static void Reset() { time = 0f; }
	}

	public static class Debug
	{
		public static void Log(object m) { Console.WriteLine(m); }
		public static void LogWarning(object m) { Console.WriteLine("Warning: " + m); }
		public static void LogError(object m) { Console.WriteLine("Error: " + m); }
		public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
		/// <summary>
		/// Does nothing in this stub; Unity pauses the editor here.
		/// </summary>
		public static void Break() { }
	}

	/// <summary>Key-value settings kept in memory and written to a file in the data folder on Save
	/// and at quit.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, JsonElement> Values {
			get {
				if (s_Values == null) {
					s_Values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
						: new Dictionary<string, JsonElement>();
				}
				return s_Values;
			}
		}

		internal static void Reload() { s_Values = null; }

		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void SetString(string key, string v) { Values[key] = JsonSerializer.SerializeToElement(v); }
		public static void SetInt(string key, int v) { Values[key] = JsonSerializer.SerializeToElement(v); }
		public static string GetString(string key, string d)
		{
			return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : d;
		}
		public static int GetInt(string key, int d)
		{
			return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : d;
		}
		public static void Save() { if (s_Values != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Values)); }
	}

	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319, Mouse0 = 323 }

	/// <summary>The device's keys and touches: nothing is pressed unless the host presses it.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		/// <summary>
		/// Always 0 in this stub, so code that reads touches through Input never sees one.
		/// </summary>
		public static int touchCount { get { return 0; } }
		public static bool anyKey { get { return s_Keys.Count > 0; } }
		public static bool GetKey(KeyCode k) { return s_Keys.Contains(k); }
		/// <summary>The host's hand on the device: holds or releases a key.</summary>
		public static void SetKey(KeyCode k, bool down) { if (down) s_Keys.Add(k); else s_Keys.Remove(k); }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		public static int width = 720;
		public static int height = 1280;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation = ScreenOrientation.Portrait;
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}
}
