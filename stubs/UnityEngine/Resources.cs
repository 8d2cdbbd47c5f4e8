// Stand-in for the Unity engine's asset loading (Resources, TextAsset, textures) and its web
// requests (WWW, Ping). Text assets are files under the Resources folder beside the binaries;
// missing art loads as a blank placeholder of the asked type, named after its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}
	public class Texture : Object
	{
	}
	public class Texture2D : Texture
	{
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
	}
	public class Sprite : Object
	{
	}

	/// <summary>Loads assets by path without extension. A file's extension says its type: .guiskin a
	/// GUISkin, .png a Texture2D, any other a TextAsset; with no file, the asked type's placeholder
	/// (an untyped load gives a GameObject, a prefab).</summary>
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		internal static void Reset() { s_Cache.Clear(); }

		static string FindFile(string path)
		{
			string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(path);
			return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
		}

		static Object FromFile(string file, string name)
		{
			switch (Path.GetExtension(file)) {
				case ".guiskin": return new GUISkin { name = name };
				case ".png": return new Texture2D { name = name };
				default:
					byte[] bytes = File.ReadAllBytes(file);
					return new TextAsset { name = name, bytes = bytes, text = System.Text.Encoding.UTF8.GetString(bytes) };
			}
		}

		static Object Placeholder(Type t, string name)
		{
			if (t == typeof(Object) || t == typeof(GameObject)) return new GameObject(name, true);
			if (typeof(Component).IsAssignableFrom(t)) return new GameObject(name, true).AddComponent(t);
			Object o = (Object)Activator.CreateInstance(t, true);
			o.name = name;
			return o;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			string key = type.FullName + ":" + path;
			if (s_Cache.TryGetValue(key, out Object o)) return o;
			string file = FindFile(path);
			string name = Path.GetFileName(path);
			o = file != null ? FromFile(file, name) : null;
			if (o == null || !type.IsInstanceOfType(o)) o = file != null && type == typeof(TextAsset) ? null : Placeholder(type, name);
			s_Cache[key] = o;
			return o;
		}

		/// <summary>Every asset in a folder of Resources that is of the asked type.</summary>
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(Folder, path);
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => FromFile(f, Path.GetFileNameWithoutExtension(f)))
				.Where(type.IsInstanceOfType).ToArray();
		}
	}

	/// <summary>A real HTTP request: a POST when a body is given, else a GET.</summary>
	public class WWW
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task m_Task;
		byte[] m_Bytes;
		string m_Error;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			m_Task = Send(url, postData, headers);
		}

		async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try {
				HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null) {
					foreach (KeyValuePair<string, string> h in headers) {
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null) {
							req.Content.Headers.Remove(h.Key);
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				using (HttpResponseMessage res = await s_Client.SendAsync(req).ConfigureAwait(false)) {
					m_Bytes = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!res.IsSuccessStatusCode) m_Error = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			} catch (Exception e) {
				m_Error = e.GetBaseException().Message;
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return m_Task.IsCompleted; } }
		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone ? m_Bytes : null; } }
		public string text { get { return isDone && m_Bytes != null ? System.Text.Encoding.UTF8.GetString(m_Bytes) : ""; } }
		public Texture2D texture { get { Texture2D t = new Texture2D(); t.LoadImage(bytes); return t; } }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
	}

	/// <summary>An ICMP echo to an address: isDone once it answered.</summary>
	public sealed class Ping
	{
		readonly Task<System.Net.NetworkInformation.PingReply> m_Task;
		public Ping(string address)
		{
			this.ip = address;
			m_Task = new System.Net.NetworkInformation.Ping().SendPingAsync(address, 4000);
		}
		public string ip { get; private set; }
		public bool isDone { get { return m_Task.IsCompleted && !m_Task.IsFaulted && m_Task.Result.Status == System.Net.NetworkInformation.IPStatus.Success; } }
	}
}
