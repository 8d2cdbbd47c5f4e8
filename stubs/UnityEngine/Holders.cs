// Stand-in for the engine's rendering, audio, animation, physics and immediate-mode GUI, and its
// device bridges (Android Java calls, social sign-in): plain holders that keep the values set on
// them. Nothing is drawn or heard, no ray hits anything, no GUI button is ever pressed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ScriptableObject : Object { }

	// Rendering
	/// <summary>Camera.main: the first active, enabled camera tagged "MainCamera", or null.</summary>
	public class Camera : Behaviour
	{
		public static Camera main {
			get {
				foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}
		public bool orthographic;
		public float orthographicSize = 5f, nearClipPlane = 0.3f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public Vector3 ViewportToWorldPoint(Vector3 p) { return p; }
		public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(p, Vector3.forward); }
	}
	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
	public class Material : Object
	{
		public Shader shader;
		public Vector2 mainTextureOffset;
		public void SetColor(string name, Color c) { }
	}
	public struct Bounds { public Vector3 size; }
	public class Mesh : Object { public Bounds bounds; }
	public class MeshFilter : Component { public Mesh mesh; }
	public class Renderer : Component { public Material[] materials = new Material[0]; }
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer { public Color color = Color.white; }
	public class Light : Behaviour { public float intensity = 1f; }
	public class Font : Object { }
	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}
	public class ParticleSystem : Component
	{
		public float startLifetime = 5f, startSpeed = 5f, startDelay;
		public Color startColor = Color.white;
	}

	// Audio
	public class AudioClip : Object { }
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool playOnAwake = true;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void PlayDelayed(float delay) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	// Animation
	public class RuntimeAnimatorController : Object { }
	public struct AnimatorStateInfo
	{
		internal string m_Name;
		public float normalizedTime;
		public bool IsName(string name) { return m_Name == name; }
	}
	/// <summary>Keeps its parameters (a copy made by Instantiate starts with none); the state is the
	/// one last played, and every state lasts one second (normalizedTime counts from the Play, or
	/// from the animator's creation).</summary>
	public class Animator : Behaviour
	{
		Dictionary<string, bool> m_Bools;
		Animator m_Owner;
		string m_State;
		float m_Start = Time.time;
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		Dictionary<string, bool> Bools {
			get {
				if (!ReferenceEquals(m_Owner, this)) { m_Owner = this; m_Bools = new Dictionary<string, bool>(); }
				return m_Bools;
			}
		}
		public void SetBool(string name, bool v) { Bools[name] = v; }
		public bool GetBool(string name) { bool v; Bools.TryGetValue(name, out v); return v; }
		public void Play(string state) { Play(state, 0, 0f); }
		public void Play(string state, int layer, float normalizedTime) { m_State = state; m_Start = Time.time - normalizedTime / speed; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
		{
			return new AnimatorStateInfo { m_Name = m_State, normalizedTime = (Time.time - m_Start) * speed };
		}
	}

	// Physics
	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 o, Vector3 d) { origin = o; direction = d; }
	}
	public struct RaycastHit { public Transform transform; }
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit) { hit = new RaycastHit(); return false; }
	}

	// Immediate-mode GUI
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public class GUIStyleState { public Color textColor = Color.black; }
	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
		public TextAnchor alignment;
		internal GUIStyle Copy() { GUIStyle s = (GUIStyle)MemberwiseClone(); s.normal = new GUIStyleState { textColor = normal.textColor }; return s; }
	}
	/// <summary>A skin's styles; a copy made by Instantiate gets styles of its own.</summary>
	public class GUISkin : ScriptableObject
	{
		GUIStyle[] m_Styles = { new GUIStyle(), new GUIStyle(), new GUIStyle() };
		GUISkin m_Owner;
		public GUISkin() { m_Owner = this; }
		GUIStyle[] Styles {
			get {
				if (!ReferenceEquals(m_Owner, this)) { m_Owner = this; m_Styles = Array.ConvertAll(m_Styles, s => s.Copy()); }
				return m_Styles;
			}
		}
		public GUIStyle label { get { return Styles[0]; } }
		public GUIStyle button { get { return Styles[1]; } }
		public GUIStyle box { get { return Styles[2]; } }
		public GUIStyle FindStyle(string name) { return null; }
	}
	public static class GUI
	{
		public static GUISkin skin = new GUISkin();
		public static int depth;
		public static void Label(Rect r, string text) { }
		public static void Box(Rect r, string text) { }
		public static void Box(Rect r, string text, GUIStyle style) { }
		/// <summary>The label of the button the player presses: the next Button drawn with it reports the press.</summary>
		public static string Pressed;
		public static bool Button(Rect r, string text) { return Button(r, text, null); }
		public static bool Button(Rect r, string text, GUIStyle style) { if (text != Pressed) return false; Pressed = null; return true; }
		public static void DrawTexture(Rect r, Texture t) { }
		public static void BeginGroup(Rect r) { }
		public static void EndGroup() { }
	}
	public class GUIText : Behaviour
	{
		public string text = "";
		public Font font;
		public int fontSize;
		public Color color = Color.white;
		public Rect GetScreenRect() { return new Rect(); }
	}
	public class GUITexture : Behaviour
	{
		public Color color = Color.white;
		public Texture texture;
		public Rect pixelInset;
	}

	// Device bridges
	public delegate void AndroidJavaRunnable();
	/// <summary>A Java object on the device: calls are logged; an object asked for is another stand-in;
	/// a runnable handed over is run, as the device's UI thread runs it.</summary>
	public class AndroidJavaObject : IDisposable
	{
		protected readonly string m_Name;
		public AndroidJavaObject(string name) { m_Name = name; }
		protected T Answer<T>(string what, string member)
		{
			Debug.Log("AndroidJava " + what + ": " + m_Name + "." + member);
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(m_Name + "." + member) : default(T);
		}
		public void Call(string method, params object[] args)
		{
			Answer<object>("call", method);
			foreach (object a in args ?? new object[0]) if (a is AndroidJavaRunnable r) r();
		}
		public void Dispose() { }
	}
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string name) : base(name) { }
		public T CallStatic<T>(string method, params object[] args) { return Answer<T>("call", method); }
		public T GetStatic<T>(string field) { return Answer<T>("get", field); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine
{
	/// <summary>The platform's sign-in: one local user, signed in as soon as asked.</summary>
	public static class Social
	{
		class LocalUser : SocialPlatforms.ILocalUser
		{
			public string id { get { return "local-player"; } }
			public void Authenticate(Action<bool> callback) { callback(true); }
		}
		public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
	}
}
