// Stand-in for the Unity engine's coroutine handle and yield instructions.
using System.Collections;

namespace UnityEngine
{
	public sealed class WaitForSeconds
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame { }

	public sealed class Coroutine
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _routine;
		internal string _name;
		internal object _wait;
		internal int _frame;
		internal float _until;
		internal bool _done;

		// Whether the step after the last yield may run now (called in the frame's coroutine stage).
		internal bool Ready()
		{
			if (_wait is WaitForEndOfFrame) return false;
			if (_wait is Coroutine c) return c._done;
			if (Time.frameCount <= _frame) return false;
			return !(_wait is WaitForSeconds) || Time.time >= _until - 1e-5f;
		}
	}
}
