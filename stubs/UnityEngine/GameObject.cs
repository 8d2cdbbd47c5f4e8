// Stand-in for the Unity engine's GameObject and Transform: a hierarchy of plain objects holding
// components; activation and component creation call the scripts' messages as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_Kept, m_Asset;
		bool m_Active = true;
		Transform m_Transform;
		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_Asset = asset;
			m_Transform = new Transform();
			Attach(m_Transform);
			if (!asset) Engine.Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public bool activeSelf { get { return m_Active; } }
		public bool activeInHierarchy {
			get { return m_Active && !m_Asset && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
		}
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			m_Active = value;
			RefreshActive();
		}

		/// <summary>Calls Awake, OnEnable and OnDisable on this subtree's behaviours whose state changed.</summary>
		internal void RefreshActive()
		{
			bool on = activeInHierarchy;
			foreach (Component c in m_Components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.m_Destroyed) continue;
				if (on && !b.m_Awoken) { b.m_Awoken = true; Engine.Call(b, "Awake"); }
				bool en = on && b.enabled;
				if (en != b.m_OnEnabled) {
					b.m_OnEnabled = en;
					Engine.Call(b, en ? "OnEnable" : "OnDisable");
					// Coroutines stop here whenever the script stops counting as enabled, even
					// when only the behaviour is disabled; Unity stops them when the GameObject is
					// deactivated but not when the behaviour alone is disabled.
					if (!en) b.StopAllCoroutines();
				}
			}
			foreach (Transform child in m_Transform.m_Children.ToArray()) child.gameObject.RefreshActive();
		}

		void Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t, true);
			Attach(c);
			if (c is RectTransform rt) { m_Transform.ReplaceWith(rt); m_Transform = rt; }
			if (c is Behaviour) RefreshActive();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type t)
		{
			foreach (Component c in m_Components) if (!c.m_Destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components) if (!c.m_Destroyed && c.GetType().Name == type) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			List<T> r = new List<T>();
			foreach (Component c in m_Components) if (!c.m_Destroyed && c is T x) r.Add(x);
			return r.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> r = new List<T>();
			Collect(this, includeInactive, r);
			return r.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> r)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			r.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.m_Children) Collect(child.gameObject, includeInactive, r);
		}
		public Component[] GetComponentsInChildren(Type t) { return GetComponentsInChildren(t, false); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive)
		{
			return Array.FindAll(GetComponentsInChildren<Component>(includeInactive), t.IsInstanceOfType);
		}

		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray()) {
				if (c is MonoBehaviour && Engine.FindMethod(c.GetType(), method) != null) {
					received = true;
					if (value == null) Engine.Call(c, method); else Engine.Call(c, method, value);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + method + " has no receiver!");
			}
		}

		/// <summary>Finds an active object by name, or by a path of names from a root ("a/b").</summary>
		public static GameObject Find(string name)
		{
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject go in Engine.Objects) {
				if (go.m_Destroyed || !go.activeInHierarchy || go.name != path[path.Length - 1]) continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = path.Length - 2; i >= 0 && match; i--) {
					t = t.parent;
					match = t != null && t.name == path[i];
				}
				if (match && (!name.StartsWith("/") || t.parent == null)) return go;
			}
			return null;
		}

		/// <summary>Copies a hierarchy, its components' fields included; references into the copied
		/// hierarchy are pointed at the copies, as the engine's Instantiate does.</summary>
		internal static GameObject CloneTree(GameObject original, Transform parent)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyNode(original, map);
			copy.name = original.name + "(Clone)";
			foreach (Object o in map.Values) {
				if (!(o is Component c) || c is Transform) continue;
				for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object v && map.TryGetValue(v, out Object nv)) f.SetValue(c, nv);
						// A list or array is the copy's own, as the engine copies serialized data.
						else if (!f.IsInitOnly && f.GetValue(c) is IList l) f.SetValue(c, l is Array a ? a.Clone() : Activator.CreateInstance(l.GetType(), l));
					}
				}
			}
			if (parent != null) copy.transform.SetParent(parent, false);
			copy.RefreshActive();
			return copy;
		}

		static GameObject CopyNode(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(src.name, false);
			dst.m_Active = src.m_Active;
			dst.tag = src.tag;
			dst.layer = src.layer;
			map[src] = dst;
			dst.m_Components.Clear();
			foreach (Component c in src.m_Components) {
				if (c.m_Destroyed) continue;
				// Every field is copied shallowly, private and unserialized ones too, and only
				// top-level lists and arrays get copies of their own; Unity's Instantiate copies
				// serialized fields only and copies nested serializable objects by value.
				Component n = (Component)c.ShallowCopy();
				if (n is Transform nt) {
					nt.m_Parent = null;
					nt.m_Children = new List<Transform>();
					dst.m_Transform = nt;
				}
				if (n is MonoBehaviour nb) {
					nb.m_Awoken = nb.m_Started = nb.m_OnEnabled = false;
					nb.m_Coroutines.Clear();
				}
				dst.Attach(n);
				map[c] = n;
			}
			foreach (Transform child in src.transform.m_Children) {
				GameObject cc = CopyNode(child.gameObject, map);
				cc.transform.m_Parent = dst.transform;
				dst.transform.m_Children.Add(cc.transform);
			}
			return dst;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal void ReplaceWith(Transform t)
		{
			t.m_Parent = m_Parent;
			t.m_Children = m_Children;
			t.localPosition = localPosition;
			t.localRotation = localRotation;
			t.localScale = localScale;
			foreach (Transform c in m_Children) c.m_Parent = t;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = t;
			gameObject.m_Components.Remove(this);
		}

		public Transform parent {
			get { return m_Parent; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			// Only the world position is kept when worldPositionStays is true; Unity also keeps
			// the world rotation and scale.
			Vector3 world = position;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (p != null) p.m_Children.Add(this);
			if (worldPositionStays) position = world;
			gameObject.RefreshActive();
		}
		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int i) { return m_Children[i]; }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		/// <summary>A child by name, or a path of child names ("a/b"), inactive ones included.</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string n in path.Split('/')) {
				Transform found = null;
				foreach (Transform c in t.m_Children) if (!c.m_Destroyed && c.name == n) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Vector3 position {
			// World position here is the sum of local positions up the chain, ignoring the
			// parents' rotation and scale, which Unity applies.
			get { return m_Parent == null ? localPosition : m_Parent.position + localPosition; }
			set { localPosition = m_Parent == null ? value : value - m_Parent.position; }
		}
		public Quaternion rotation {
			get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
			// Setting rotation writes the local rotation, so a rotated parent is not taken into
			// account, unlike Unity, where the value set is the world rotation.
			set { localRotation = value; }
		}
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		/// <summary>
		/// Moves in the parent's space; Unity's Translate(Vector3) moves along the object's own
		/// rotated axes by default.
		/// </summary>
		public void Translate(Vector3 v) { localPosition += v; }
		public void Rotate(Vector3 e) { localRotation = localRotation * Quaternion.Euler(e); }
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			localRotation = q * localRotation;
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// These are independent values here; in Unity offsetMin, offsetMax, sizeDelta and
		/// anchoredPosition follow from one another with the anchors and pivot, and rect is placed
		/// by the pivot (x = -pivot.x * width), not at (0,0) as below.
		/// </summary>
		public Vector2 anchoredPosition, sizeDelta, anchorMin, anchorMax, offsetMin, offsetMax;
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Rect rect { get { return new Rect(0, 0, sizeDelta.x, sizeDelta.y); } }
	}
}
