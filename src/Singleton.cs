using UnityEngine;

/// <summary>
/// One component of type T for the whole game. Instance finds it among the loaded objects, or
/// creates its own object for it, kept across level loads. Once applicationIsQuitting is set,
/// Instance is null, so nothing is created again while the game shuts down.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T m_Instance;

	public static bool applicationIsQuitting = false;

	public static T Instance {
		get {
			if (applicationIsQuitting) {
				return null;
			}
			if (m_Instance == null) {
				m_Instance = (T)FindObjectOfType(typeof(T));
				if (m_Instance == null) {
					GameObject singleton = new GameObject("(singleton) " + typeof(T).ToString());
					m_Instance = singleton.AddComponent<T>();
					DontDestroyOnLoad(singleton);
				}
			}
			return m_Instance;
		}
	}

	protected virtual void OnDestroy() {
		if (m_Instance == this) {
			m_Instance = null;
		}
	}
}
