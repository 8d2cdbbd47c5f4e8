using UnityEngine;

namespace GamesTools
{
	/// <summary>
	/// Helpers over the object hierarchy and the platform.
	/// </summary>
	public static class UnityTools
	{
		/// <summary>
		/// The first descendant of _Parent named _Name, inactive ones included, searched depth
		/// first; null if there is none.
		/// </summary>
		public static GameObject FindChildByName(GameObject _Parent, string _Name) {
			foreach (Transform child in _Parent.transform) {
				if (child.name == _Name) {
					return child.gameObject;
				}
				GameObject found = FindChildByName(child.gameObject, _Name);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The component T of the descendant named _Name, or null.
		/// </summary>
		public static T FindChildComponentdByName<T>(GameObject _Parent, string _Name) where T : Component {
			GameObject child = FindChildByName(_Parent, _Name);
			return child != null ? child.GetComponent<T>() : null;
		}

		public static string GetPlatformString() {
			return GameServer.GetOSForServer();
		}
	}
}
