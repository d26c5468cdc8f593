// Stand-in for the Unity engine's Input (one touch, keys), Touch, TouchPhase and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27, BackQuote = 96 }

	public struct Touch
	{
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public int tapCount { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> _pending = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
		static bool _held, _began, _release;
		static Vector2 _pos;
		static Touch[] _touches = new Touch[0];

		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		public static int touchCount { get { return _touches.Length; } }
		public static Touch GetTouch(int index) { return _touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
		public static bool GetKey(KeyCode key) { return _down.Contains(key); }

		internal static void Press(KeyCode key) { _pending.Add(key); }
		internal static void TouchAt(Vector2 p)
		{
			if (!_held) _held = _began = true;
			_pos = p;
		}
		internal static void Release() { _release = _held; }

		// Start of a frame: keys pressed since the last frame are down for this one; the touch moves through its phases.
		internal static void Update()
		{
			_down.Clear();
			_down.UnionWith(_pending);
			_pending.Clear();
			Vector2 last = _touches.Length > 0 ? _touches[0].position : _pos;
			if (_touches.Length > 0 && _touches[0].phase == TouchPhase.Ended) { _touches = new Touch[0]; last = _pos; }
			if (!_held) return;
			TouchPhase phase = _began ? TouchPhase.Began : _release ? TouchPhase.Ended : _pos != last ? TouchPhase.Moved : TouchPhase.Stationary;
			if (phase == TouchPhase.Ended) _held = _release = false;
			_began = false;
			_touches = new[] { new Touch { position = _pos, deltaPosition = phase == TouchPhase.Began ? Vector2.zero : _pos - last, tapCount = 1, phase = phase } };
		}
		internal static void Reset()
		{
			_pending.Clear();
			_down.Clear();
			_held = _began = _release = false;
			_touches = new Touch[0];
		}
	}
}
