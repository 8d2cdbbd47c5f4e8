// Stand-in for the device plugins: AndroidNative.GCM push registration (calls are logged, nothing
// is registered, no callback is ever called), iTween / iTweenEvent tweening (plain components
// that never move anything) and the ALK namespace Tutorial.cs names.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AndroidNative
{
	public static class GCM
	{
		public static void Initialize() { Debug.Log("GCM: Initialize"); }
		public static void SetErrorCallback(Action<string> callback) { }
		public static void SetMessageCallback(Action<Dictionary<string, object>> callback) { }
		public static void SetRegisteredCallback(Action<string> callback) { }
		public static void SetUnregisteredCallback(Action<string> callback) { }
		public static void SetDeleteMessagesCallback(Action<int> callback) { }
		public static void Register(params string[] senderIds) { Debug.Log("GCM: Register " + string.Join(",", senderIds) + " (nothing registered)"); }
	}
}

public class iTween : MonoBehaviour { }

public class iTweenEvent : MonoBehaviour
{
	public bool playAutomatically = true;
	public void Play() { }
	public void Stop() { }
}

// Tutorial.cs names this namespace and uses none of its types.
namespace ALK { internal static class AlkNamespace { } }
