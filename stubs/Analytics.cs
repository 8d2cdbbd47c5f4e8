// Stand-in for the analytics SDKs: UnityEngine.Analytics (events are logged) and GAMEANALYTICS,
// the game analytics key holder, whose Android key is empty.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string text = "Analytics: " + customEventName;
			foreach (KeyValuePair<string, object> p in eventData) text += " " + p.Key + "=" + p.Value;
			Debug.Log(text);
		}
	}
}

public static class GAMEANALYTICS
{
	public static string GAME_KEY_ANDROID = string.Empty;
}
