// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour (enabled state, messages, coroutines).
using System;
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

		public Component GetComponent(Type t) { return _go.GetComponent(t); }
		public T GetComponent<T>() { return _go.GetComponent<T>(); }
		public Component GetComponentInChildren(Type t) { return _go.GetComponentInChildren(t); }
		public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return _go.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { _go.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { _go.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { _go.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { _go.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _go.BroadcastMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { _go.BroadcastMessage(methodName, options); }

		public Collider collider { get { return _go.collider; } }
		public Rigidbody rigidbody { get { return _go.rigidbody; } }
		public Renderer renderer { get { return _go.renderer; } }
		public Animation animation { get { return _go.animation; } }
		public Camera camera { get { return _go.camera; } }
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
