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

		public GameObject(string name) : this(name, true) { }
		// An active root (scene object) or an inactive one to be filled before activation.
		internal GameObject(string name, bool active)
		{
			_name = name;
			_activeSelf = _activeInHierarchy = active;
			_transform = (Transform)AddRaw(typeof(Transform));
			Engine.Objects.Add(this);
		}

		public Transform transform { get { return _transform; } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy { get { return _activeInHierarchy; } }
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
		public T GetComponentInChildren<T>()
		{
			List<T> l = Collect<T>(false);
			return l.Count > 0 ? l[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Collect<T>(includeInactive).ToArray(); }
		public T GetComponentInParent<T>()
		{
			for (Transform p = _transform; p != null; p = p.parent)
				if (p.gameObject._activeInHierarchy && p.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
			return default(T);
		}

		// Depth first over this object and its children; inactive objects are skipped unless asked for.
		// Prefab templates count as active within themselves, as Unity's prefab assets do.
		List<T> Collect<T>(bool includeInactive, List<T> into = null)
		{
			into = into ?? new List<T>();
			if (!includeInactive && !(_asset ? _activeSelf : _activeInHierarchy)) return into;
			foreach (Component c in _components) if (!c._destroyed && c is T t) into.Add(t);
			foreach (Transform ch in _transform._children) ch.gameObject.Collect(includeInactive, into);
			return into;
		}

		// To each script on the object (if active); the value, when not null, is the one argument
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			if (_activeInHierarchy && !_destroyed)
				foreach (Component c in _components.ToArray())
					if (c is MonoBehaviour mb && !mb._destroyed) found |= Engine.Send(mb, methodName, value, value != null);
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SampleAnimation(AnimationClip clip, float time) { }

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		public static GameObject FindWithTag(string tag)
		{
			return Engine.Objects.Find(g => !g._destroyed && !g._asset && g._activeInHierarchy && g.tag == tag);
		}
	}
}
