// The engine stand-in's player loop: what the host (example/, tests) calls to run frames. Each
// frame: Start once before the first Update, Update, coroutines, invokes, LateUpdate, OnGUI, then
// deferred destroys and level loads; time advances by a fixed step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		internal static bool InFrame;
		public static bool QuitRequested { get; internal set; }
		public static int FrameCount { get; private set; }

		/// <summary>Runs frames at the pace of the fixed time step, as a device shows them, until
		/// Application.Quit, or maxFrames when it is above 0; then quits.</summary>
		public static void Run(int maxFrames)
		{
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			while (!QuitRequested && (maxFrames <= 0 || FrameCount < maxFrames)) {
				RunFrame();
				int ahead = (int)(Time.time * 1000 - clock.ElapsedMilliseconds);
				if (ahead > 0) System.Threading.Thread.Sleep(ahead);
			}
			Quit();
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count && !QuitRequested; i++) RunFrame();
		}

		/// <summary>Runs frames until the condition holds or the frame budget is spent.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !QuitRequested; i++) {
				if (condition()) return true;
				RunFrame();
			}
			return condition();
		}

		public static void RunFrame()
		{
			InFrame = true;
			List<MonoBehaviour> live = LiveBehaviours();
			foreach (MonoBehaviour b in live) {
				if (!b.m_Started && b.isActiveAndEnabled) {
					b.m_Started = true;
					object r = Call(b, "Start");
					if (r is IEnumerator e) b.StartCoroutine(e);
				}
			}
			foreach (MonoBehaviour b in live) if (b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed) Call(b, "Update");
			foreach (MonoBehaviour b in LiveBehaviours()) {
				if (!b.isActiveAndEnabled) continue;
				foreach (Coroutine c in b.m_Coroutines.ToArray()) c.Resume();
				foreach (KeyValuePair<string, float> i in b.m_Invokes.ToArray()) {
					if (i.Value <= Time.time && b.m_Invokes.Remove(i)) Call(b, i.Key);
				}
			}
			foreach (MonoBehaviour b in live) if (b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed) Call(b, "LateUpdate");
			foreach (MonoBehaviour b in live) if (b.m_Started && b.isActiveAndEnabled && !b.m_Destroyed) Call(b, "OnGUI");
			foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray()) {
				if (d.Value <= Time.time) { s_Destroys.Remove(d); DestroyNow(d.Key); }
			}
			Application.EndOfFrame();
			InFrame = false;
			FrameCount++;
			Time.Advance();
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> r = new List<MonoBehaviour>();
			foreach (GameObject go in Objects.ToArray()) {
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components) if (c is MonoBehaviour b && !b.m_Destroyed) r.Add(b);
			}
			return r;
		}

		/// <summary>Sends OnApplicationPause to every script, as the device does on pause and resume.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in LiveBehaviours()) Call(b, "OnApplicationPause", paused);
		}

		/// <summary>Ends the application: OnApplicationQuit, then every object is destroyed and the
		/// player prefs are written.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour b in LiveBehaviours()) Call(b, "OnApplicationQuit");
			foreach (GameObject go in Objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			PlayerPrefs.Save();
			QuitRequested = true;
		}

		/// <summary>Starts anew: no objects, time 0, prefs read again from the data folder.</summary>
		public static void Reset()
		{
			foreach (GameObject go in Objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			Objects.Clear();
			s_Destroys.Clear();
			QuitRequested = false;
			FrameCount = 0;
			Time.Reset();
			Application.Reset();
			PlayerPrefs.Reload();
			Resources.Reset();
		}

		internal static void ScheduleDestroy(Object o, float delay)
		{
			s_Destroys.Add(new KeyValuePair<Object, float>(o, Time.time + delay));
		}

		internal static void DestroyNow(Object o)
		{
			if (o.m_Destroyed) return;
			if (o is GameObject go) {
				if (go.activeInHierarchy) {
					go.SetActive(false);
				}
				foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
				foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
				if (go.transform.parent != null) go.transform.parent.m_Children.Remove(go.transform);
				go.m_Destroyed = true;
				Objects.Remove(go);
			} else if (o is Component c) {
				if (c is Behaviour b && b.m_OnEnabled) b.enabled = false;
				DestroyComponent(c);
				c.gameObject.m_Components.Remove(c);
			} else {
				o.m_Destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour b) {
				b.StopAllCoroutines();
				if (b.m_Awoken) Call(b, "OnDestroy");
			}
			c.m_Destroyed = true;
		}

		internal static MethodInfo FindMethod(Type t, string name)
		{
			if (s_Methods.TryGetValue((t, name), out MethodInfo m)) return m;
			for (Type x = t; x != null && m == null; x = x.BaseType) {
				foreach (MethodInfo mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (mi.Name == name) { m = mi; break; }
				}
			}
			s_Methods[(t, name)] = m;
			return m;
		}

		/// <summary>Calls a script's method by name, as the engine calls its messages; an exception is
		/// logged and the loop goes on.</summary>
		internal static object Call(Object target, string name, params object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), name);
			if (m == null) return null;
			object[] a = m.GetParameters().Length == 0 ? null : args;
			try {
				return m.Invoke(target, a);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return null;
			}
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get { return isDone ? 1f : 0f; } }
	}

	/// <summary>A running coroutine: nested enumerators run first; WaitForSeconds, other coroutines
	/// and async operations hold it until they are done.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		object m_Wait;
		public bool Done { get; private set; }

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			if (routine != null) m_Stack.Push(routine);
			else Done = true;
		}

		internal void Stop()
		{
			Done = true;
			m_Owner.m_Coroutines.Remove(this);
		}

		bool Waiting()
		{
			switch (m_Wait) {
				case null: return false;
				case float until: return Time.time < until;
				case Coroutine c: return !c.Done;
				case AsyncOperation a: return !a.isDone;
				case WWW w: return !w.isDone;
				default: return false;
			}
		}

		internal void Resume()
		{
			if (Done || Waiting()) return;
			m_Wait = null;
			Step();
		}

		internal void Step()
		{
			while (!Done) {
				IEnumerator top = m_Stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!more) {
					m_Stack.Pop();
					if (m_Stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				if (y is WaitForSeconds ws) { m_Wait = Time.time + ws.m_Seconds; return; }
				if (y is IEnumerator nested) { m_Stack.Push(nested); continue; }
				m_Wait = y is Coroutine || y is AsyncOperation || y is WWW ? y : null;
				return;
			}
		}
	}
}
