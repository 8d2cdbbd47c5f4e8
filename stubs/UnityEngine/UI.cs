// Stand-in for the engine's UI widgets (UnityEngine.UI): components that keep the values set on
// them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
		public bool resizeTextForBestFit;
	}
	public class Image : Graphic
	{
		public Sprite sprite;
	}
	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite, pressedSprite, disabledSprite;
	}

	public class Selectable : MonoBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		public bool interactable = true;
		public Transition transition = Transition.ColorTint;
		public SpriteState spriteState;
		public bool IsInteractable() { return interactable; }
	}

	public class Button : Selectable
	{
	}

	public class InputField : Selectable
	{
		public string text = "";
		public Graphic placeholder;
	}

	/// <summary>A slider's value stays within 0..1, as the engine's default range keeps it.</summary>
	public class Slider : Selectable
	{
		float m_Value;
		public float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
	}

	public class ScrollRect : MonoBehaviour
	{
		public float verticalNormalizedPosition;
	}
}
