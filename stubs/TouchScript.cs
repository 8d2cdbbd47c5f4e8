// Stand-in for the TouchScript input library: a TouchManager component whose touch events are
// raised only when a host or a test feeds a touch (Feed); the input sources are plain components.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TouchScript
{
	public class TouchPoint
	{
		public Vector2 Position;
		public Vector2 PreviousPosition;
	}

	public class TouchEventArgs : EventArgs
	{
		public IList<TouchPoint> Touches;
		public TouchEventArgs(IList<TouchPoint> touches) { Touches = touches; }
	}

	public class TouchManager : MonoBehaviour
	{
		public static TouchManager Instance { get; private set; }

		public event EventHandler<TouchEventArgs> TouchesBegan;
		public event EventHandler<TouchEventArgs> TouchesMoved;
		public event EventHandler<TouchEventArgs> TouchesEnded;

		TouchPoint m_Touch;

		void Awake() { Instance = this; }
		void OnDestroy() { if (Instance == this) Instance = null; }

		/// <summary>Feeds one finger: down at a position begins a touch (or moves the one begun),
		/// up ends it.</summary>
		public void Feed(Vector2 position, bool down)
		{
			bool began = m_Touch == null;
			if (began) {
				if (!down) return;
				m_Touch = new TouchPoint { Position = position, PreviousPosition = position };
			} else {
				m_Touch.PreviousPosition = m_Touch.Position;
				m_Touch.Position = position;
			}
			TouchEventArgs args = new TouchEventArgs(new List<TouchPoint> { m_Touch });
			if (!down) m_Touch = null;
			EventHandler<TouchEventArgs> h = began ? TouchesBegan : down ? TouchesMoved : TouchesEnded;
			if (h != null) h(this, args);
		}
	}
}

namespace TouchScript.InputSources
{
	public class MouseInput : MonoBehaviour { }
	public class MobileInput : MonoBehaviour { }
}

// BoardInput.cs and GameDebug.cs name these namespaces and use none of their types.
namespace TouchScript.Hit { internal static class HitNamespace { } }
namespace TouchScript.Gestures { internal static class GesturesNamespace { } }
