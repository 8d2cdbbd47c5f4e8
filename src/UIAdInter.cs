/*
 * Keeps one UIAdInter alive across scene loads; any later copy destroys its game object in Awake.
 */
using UnityEngine;

public class UIAdInter : MonoBehaviour {
	private static UIAdInter instance;

	public static UIAdInter GetInstance() {
		return instance;
	}

	void Awake () {
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		instance = this;
	}
}
