// Stand-in for the Unity engine's Input (touches, keys), Touch, TouchPhase and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { Escape = 27, BackQuote = 96 }

	public struct Touch
	{
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; }
		public int tapCount { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> _pending = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
		static readonly List<Vector2> _held = new List<Vector2>();
		static int _new;
		static bool _release;
		static Touch[] _touches = new Touch[0];

		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		public static int touchCount { get { return _touches.Length; } }
		public static Touch GetTouch(int index) { return _touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }

		internal static void Press(KeyCode key) { _pending.Add(key); }
		// A finger goes down (a second one while the first is held); Release lifts them all.
		internal static void TouchAt(Vector2 p)
		{
			_held.Add(p);
			_new++;
		}
		internal static void Release() { _release = _held.Count > 0; }

		// Start of a frame: keys pressed since the last frame are down for this one; new fingers begin, lifted ones end.
		internal static void Update()
		{
			_down.Clear();
			_down.UnionWith(_pending);
			_pending.Clear();
			_touches = new Touch[_held.Count];
			for (int i = 0; i < _held.Count; i++)
				_touches[i] = new Touch { position = _held[i], tapCount = 1, phase = i >= _held.Count - _new ? TouchPhase.Began : _release ? TouchPhase.Ended : TouchPhase.Stationary };
			if (_release && _new == 0)
			{
				_held.Clear();
				_release = false;
			}
			_new = 0;
		}
		internal static void Reset()
		{
			_pending.Clear();
			_down.Clear();
			_held.Clear();
			_new = 0;
			_release = false;
			_touches = new Touch[0];
		}
	}
}
