// Stand-in for the Unity engine's Object base class (naming, null-on-destroy, Destroy, Instantiate, finding) and its attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int _nextId;
		internal string _name = "";
		internal bool _destroyed;
		readonly int _id = ++_nextId;

		public virtual string name { get { return _name; } set { _name = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool Dead(Object o) { return (object)o == null || o._destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = Dead(a), bn = Dead(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }
		public override bool Equals(object o) { return o is Object ob ? this == ob : o == null && _destroyed; }
		public override int GetHashCode() { return _id; }

		public static void Destroy(Object o) { if (!Dead(o)) Engine.ScheduleDestroy(o); }
		public static void DestroyImmediate(Object o) { if (!Dead(o)) Engine.DestroyNow(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o as GameObject ?? (o as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject._dontDestroy = true;
		}

		public static Object Instantiate(Object original) { return Clone(original, false, default(Vector3), default(Quaternion)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.Live(type)) return o;
			return null;
		}
		public static Object[] FindObjectsOfType(Type type) { return new List<Object>(Engine.Live(type)).ToArray(); }

		// Instantiate: clones a hierarchy, copying the components' serialisable fields; references into the cloned
		// hierarchy are remapped to the clones. The clone's Awake/OnEnable run once all fields are in place.
		static Object Clone(Object original, bool place, Vector3 pos, Quaternion rot)
		{
			if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			// Only a GameObject or a Component can be cloned here: any other Object, such as an
			// AudioClip, fails this cast with an InvalidCastException, whereas Unity's Instantiate
			// also copies such assets.
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> pairs = new List<Component>();
			GameObject root = CloneObject(src, null, map, pairs);
			root._name = src._name + "(Clone)";
			root.transform.localPosition = place ? pos : src.transform.position;
			root.transform.localRotation = place ? rot : src.transform.rotation;
			for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map);
			root._activeSelf = src._activeSelf;
			Engine.Refresh(root);
			return (Object)map[original];
		}

		static GameObject CloneObject(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> pairs)
		{
			GameObject dst = new GameObject(src._name, false);
			dst.tag = src.tag;
			dst.layer = src.layer;
			map[src] = dst;
			map[src.transform] = dst.transform;
			if (parent != null)
			{
				dst.transform.SetParent(parent, false);
				dst._activeSelf = src._activeSelf;
			}
			dst.transform.localPosition = src.transform.localPosition;
			dst.transform.localRotation = src.transform.localRotation;
			dst.transform.localScale = src.transform.localScale;
			foreach (Component c in src._components)
			{
				if (c is Transform) continue;
				Component d = dst.AddRaw(c.GetType());
				map[c] = d;
				pairs.Add(c);
				pairs.Add(d);
			}
			foreach (Transform child in src.transform._children) CloneObject(child.gameObject, dst.transform, map, pairs);
			return dst;
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			if (src is Behaviour b) ((Behaviour)dst)._enabled = b._enabled;
			foreach (FieldInfo f in Engine.CopiedFields(src.GetType()))
			{
				object v = CopyValue(f.GetValue(src), map, 0, out bool ok);
				if (ok) f.SetValue(dst, v);
			}
		}

		// Copies a field value as Unity's serialisation would: objects remapped, arrays/lists and [Serializable] classes
		// copied; other reference types (dictionaries, delegates, plain classes) are not serialised (ok = false).
		static object CopyValue(object v, Dictionary<object, object> map, int depth, out bool ok)
		{
			ok = true;
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
			if (depth > 7) { ok = false; return null; }
			if (v is Array a)
			{
				Array r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1, out _), i);
				return r;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) l.Add(CopyValue(e, map, depth + 1, out _));
				return l;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !(v is Delegate))
			{
				object r = Activator.CreateInstance(t, true);
				// Every instance field of a [Serializable] class is copied here, down its whole
				// base chain, including private and readonly fields, and only [NonSerialized]
				// fields are skipped. Unity's serialiser copies only public or [SerializeField]
				// fields that are not readonly. So a clone here can carry private state that a
				// Unity clone would leave at the value its constructor sets.
				for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
					foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
						object fv = CopyValue(f.GetValue(v), map, depth + 1, out bool fok);
						if (fok) f.SetValue(r, fv);
					}
				return r;
			}
			ok = false;
			return null;
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
