using UnityEngine;
using UnityEngine.UI;

namespace GamesTools
{
	/// <summary>
	/// Helpers for the IMGUI skins and the UI widgets.
	/// </summary>
	public static class GUITools
	{
		/// <summary>
		/// Reference screen height the skins' font sizes were made for.
		/// </summary>
		public const float ReferenceHeight = 1280.0f;

		/// <summary>
		/// Scales the skin's font sizes to the screen height. Callers pass their own copy of the
		/// loaded skin, so the resource itself is left as it is.
		/// </summary>
		public static void PrepareSkin(ref GUISkin _Skin) {
			if (_Skin == null) {
				return;
			}
			float scale = Screen.height / ReferenceHeight;
			foreach (GUIStyle style in new GUIStyle[] { _Skin.label, _Skin.button, _Skin.box }) {
				style.fontSize = Mathf.RoundToInt(style.fontSize * scale);
			}
		}

		/// <summary>
		/// Sets the placeholder text of the input field named _Name under _Parent and returns the
		/// field, or null if there is none.
		/// </summary>
		public static InputField SetInputFieldPlaceholder(GameObject _Parent, string _Name, string _Text) {
			InputField field = UnityTools.FindChildComponentdByName<InputField>(_Parent, _Name);
			if (field != null && field.placeholder is Text) {
				((Text)field.placeholder).text = _Text;
			}
			return field;
		}
	}
}
