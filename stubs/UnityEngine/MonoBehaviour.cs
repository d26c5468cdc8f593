// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour (enabled state, messages, coroutines).
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _go;

		public GameObject gameObject { get { return _go; } }
		public Transform transform { get { return _go.transform; } }
		public override string name { get { return _go._name; } set { _go._name = value; } }
		public string tag { get { return _go.tag; } set { _go.tag = value; } }

		public T GetComponent<T>() { return _go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return _go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { _go.SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public Collider collider { get { return _go.GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return _go.rigidbody; } }
		public Renderer renderer { get { return _go.renderer; } }
		public Animation animation { get { return _go.animation; } }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true, _isEnabled;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				UpdateState();
			}
		}

		// Brings Awake / OnEnable / OnDisable up to date with the object's active state (prefab templates stay asleep).
		internal void UpdateState()
		{
			if (_destroyed || _go._asset) return;
			bool active = _go._activeInHierarchy;
			MonoBehaviour mb = this as MonoBehaviour;
			if (mb != null && active && !mb._awoken)
			{
				mb._awoken = true;
				Engine.Send(mb, "Awake", null, false);
				if (_destroyed) return;
				active = _go._activeInHierarchy;
			}
			bool want = active && _enabled;
			if (want == _isEnabled) return;
			_isEnabled = want;
			if (mb != null) Engine.Send(mb, want ? "OnEnable" : "OnDisable", null, false);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			if (Engine.Call(this, methodName, value, value != null, out object r) && r is IEnumerator e)
				return Engine.StartCoroutine(this, e, methodName);
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Engine.Coroutines) if (c._owner == this && c._name == methodName) c._done = true;
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.Coroutines) if (c._owner == this) c._done = true;
		}
	}
}
