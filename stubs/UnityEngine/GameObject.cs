// Stand-in for the Unity engine's GameObject: active state, tag, layer, components, messages and finding.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true, _activeInHierarchy, _dontDestroy, _asset;
		readonly Transform _transform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		// An active root (scene object) or an inactive one to be filled before activation.
		internal GameObject(string name, bool active)
		{
			_name = name;
			_activeSelf = _activeInHierarchy = active;
			_transform = (Transform)AddRaw(typeof(Transform));
			Engine.Objects.Add(this);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy { get { return _activeInHierarchy; } }
		public bool CompareTag(string t) { return tag == t; }
		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			_activeSelf = value;
			Engine.Refresh(this);
		}

		internal Component AddRaw(Type t)
		{
			Component c = (Component)Activator.CreateInstance(t, true);
			c._go = this;
			_components.Add(c);
			if (c is MonoBehaviour mb) Engine.Behaviours.Add(mb);
			return c;
		}
		public Component AddComponent(Type t)
		{
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = AddRaw(t);
			if (c is MonoBehaviour) Engine.BlankStrings(c);
			if (c is Behaviour b) b.UpdateState();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type t)
		{
			foreach (Component c in _components) if (!c._destroyed && t.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponentInChildren(Type t)
		{
			List<Component> l = Collect<Component>(t, true, false);
			return l.Count > 0 ? l[0] : null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect<T>(typeof(T), true, includeInactive).ToArray(); }
		public T GetComponentInParent<T>()
		{
			for (Transform p = _transform; p != null; p = p.parent)
				if (p.gameObject._activeInHierarchy && p.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
			return default(T);
		}

		// Depth first over this object (and its children when deep); inactive objects are skipped unless asked for.
		// Prefab templates count as active within themselves, as Unity's prefab assets do.
		List<T> Collect<T>(Type t, bool deep, bool includeInactive, List<T> into = null)
		{
			into = into ?? new List<T>();
			if (deep && !includeInactive && !(_asset ? _activeSelf : _activeInHierarchy)) return into;
			foreach (Component c in _components) if (!c._destroyed && t.IsInstanceOfType(c)) into.Add((T)(object)c);
			if (deep) foreach (Transform ch in _transform._children) ch.gameObject.Collect(t, true, includeInactive, into);
			return into;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Broadcast(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		bool Broadcast(string methodName, object value)
		{
			bool found = Deliver(methodName, value);
			foreach (Transform ch in _transform._children.ToArray()) found |= ch.gameObject.Broadcast(methodName, value);
			return found;
		}
		internal bool Deliver(string methodName, object value)
		{
			if (!_activeInHierarchy || _destroyed) return false;
			bool found = false;
			foreach (Component c in _components.ToArray())
				if (c is MonoBehaviour mb && !mb._destroyed) found |= Engine.Send(mb, methodName, value, value != null);
			return found;
		}

		public void SampleAnimation(AnimationClip clip, float time) { }

		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		static bool InScene(GameObject g) { return !g._destroyed && !g._asset && g._activeInHierarchy; }
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject g in Engine.Objects.ToArray())
					if (InScene(g) && g._transform.parent == null && g._name == parts[0])
					{
						Transform t = parts.Length > 1 ? g._transform.Find(parts[1]) : g._transform;
						if (t != null && t.gameObject._activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			foreach (GameObject g in Engine.Objects) if (InScene(g) && g._name == name) return g;
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in Engine.Objects) if (InScene(g) && g.tag == tag) return g;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.Objects.FindAll(g => InScene(g) && g.tag == tag).ToArray();
		}
	}
}
