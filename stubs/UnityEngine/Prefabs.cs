// Stand-in for the Unity engine's prefab assets: builds a template hierarchy from a JSON prefab description under Resources
// (<path>.prefab: name, tag, layer, active, position, localScale, components by type name with their fields, children).
// A field naming a scene object holds its path from the root; a field naming art holds an asset path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, which loads prefabs from serialized assets, builds each template by reflection
	/// from its JSON. All objects and components are made first, then fields are set in a second
	/// pass, so path references resolve against the finished hierarchy. The root is cached per path
	/// until Reset.
	/// </summary>
	internal static class Prefabs
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<string, GameObject> _cache = new Dictionary<string, GameObject>();
		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

		internal static void Reset() { _cache.Clear(); }

		// Templates are never awake or in the scene; Instantiate makes live clones of them.
		internal static GameObject Load(string path)
		{
			if (_cache.TryGetValue(path, out GameObject root) && root != null) return root;
			string file = Path.Combine(Engine.ResourcesPath, path + ".prefab");
			if (!File.Exists(file)) return null;
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			{
				List<KeyValuePair<JsonElement, Component>> described = new List<KeyValuePair<JsonElement, Component>>();
				root = Build(doc.RootElement, null, Path.GetFileName(path), described);
				_cache[path] = root;
				foreach (KeyValuePair<JsonElement, Component> d in described)
				{
					HashSet<string> set = new HashSet<string>();
					foreach (JsonProperty p in d.Key.EnumerateObject())
						if (SetMember(d.Value, p.Name, p.Value, root)) set.Add(p.Name);
					// Unset serialized references on MonoBehaviours get placeholder objects here,
					// where Unity leaves an unassigned reference null.
					if (d.Value is MonoBehaviour) FillUnset(d.Value, set);
				}
			}
			return root;
		}

		static GameObject Blank(string name, Transform parent)
		{
			GameObject go = new GameObject(name, false) { _asset = true };
			go._activeSelf = true;
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		static GameObject Build(JsonElement e, Transform parent, string defaultName, List<KeyValuePair<JsonElement, Component>> described)
		{
			GameObject go = Blank(e.TryGetProperty("name", out JsonElement v) ? v.GetString() : defaultName, parent);
			if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (e.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
			if (e.TryGetProperty("active", out v)) go._activeSelf = v.GetBoolean();
			if (e.TryGetProperty("position", out v) || e.TryGetProperty("localPosition", out v)) go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), null);
			if (e.TryGetProperty("localScale", out v)) go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), null);
			if (e.TryGetProperty("components", out v))
				foreach (JsonProperty p in v.EnumerateObject())
				{
					Type t = FindType(p.Name);
					if (t == null) { Debug.LogWarning("Prefab " + go.name + ": no component type " + p.Name); continue; }
					Component c = go._components.Find(x => x.GetType() == t) ?? go.AddComponent(t);
					described.Add(new KeyValuePair<JsonElement, Component>(p.Value, c));
				}
			if (e.TryGetProperty("children", out v))
				foreach (JsonElement child in v.EnumerateArray()) Build(child, go.transform, "GameObject", described);
			return go;
		}

		static bool SetMember(object target, string name, JsonElement v, GameObject root)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Members);
				if (f != null) { f.SetValue(target, Convert(v, f.FieldType, root)); return true; }
				PropertyInfo p = t.GetProperty(name, Members);
				if (p != null && p.CanWrite) { p.SetValue(target, Convert(v, p.PropertyType, root)); return true; }
			}
			Debug.LogWarning("Prefab " + root.name + ": " + target.GetType().Name + " has no field " + name);
			return false;
		}

		static object Convert(JsonElement v, Type t, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.GetString();
			if (t.IsEnum) return Enum.Parse(t, v.GetString(), true);
			if (t == typeof(bool)) return v.GetBoolean();
			if (t.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
			if (t == typeof(Vector3) || t == typeof(Color))
			{
				List<float> a = new List<float>();
				foreach (JsonElement x in v.EnumerateArray()) a.Add(x.GetSingle());
				while (a.Count < 4) a.Add(a.Count == 3 ? 1f : 0f);
				return t == typeof(Vector3) ? new Vector3(a[0], a[1], a[2]) : new Color(a[0], a[1], a[2], a[3]);
			}
			if (t.IsArray)
			{
				Array arr = Array.CreateInstance(t.GetElementType(), v.GetArrayLength());
				int i = 0;
				foreach (JsonElement x in v.EnumerateArray()) arr.SetValue(Convert(x, t.GetElementType(), root), i++);
				return arr;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in v.EnumerateArray()) l.Add(Convert(x, t.GetGenericArguments()[0], root));
				return l;
			}
			if (typeof(Object).IsAssignableFrom(t)) return Reference(v.GetString(), t, root);
			object o = Activator.CreateInstance(t, true);
			foreach (JsonProperty p in v.EnumerateObject()) SetMember(o, p.Name, p.Value, root);
			return o;
		}

		// A path from the root names a GameObject, made blank when missing, with the field's component added
		// when it lacks one; other asset types are loaded as art.
		static object Reference(string s, Type t, GameObject root)
		{
			bool scene = t == typeof(Object) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
			// Art referenced from a prefab comes back as the blank placeholder from
			// Resources.Load, not a real asset.
			if (!scene) return Resources.Load(s, t);
			Transform at = root.transform;
			if (s.Length > 0)
				foreach (string part in s.Split('/')) at = at.FindChild(part) ?? Blank(part, at).transform;
			if (t == typeof(Object) || t == typeof(GameObject)) return at.gameObject;
			return at.gameObject.GetComponent(t) ?? (t.IsAbstract ? null : at.gameObject.AddComponent(t));
		}

		// Serialized fields the description leaves unset: references get a blank placeholder child carrying the
		// field's type; arrays start empty.
		static void FillUnset(Component c, HashSet<string> set)
		{
			foreach (FieldInfo f in Engine.CopiedFields(c.GetType()))
			{
				if (set.Contains(f.Name) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
				object value = f.GetValue(c);
				if (value is Object o ? o != null : value != null) continue;
				Type t = f.FieldType;
				if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
				else if (t == typeof(GameObject)) value = Blank(f.Name, c.transform);
				else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
				{
					GameObject child = Blank(f.Name, c.transform);
					value = t == typeof(Transform) ? child.transform : child.AddComponent(t);
				}
				else continue;
				f.SetValue(c, value);
			}
		}

		static Type FindType(string name)
		{
			if (_types.TryGetValue(name, out Type found)) return found;
			for (int pass = 0; pass < 2 && found == null; pass++)
			{
				Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
				if (pass == 1)
					foreach (Assembly a in loaded)
						foreach (AssemblyName r in a.GetReferencedAssemblies())
							try { Assembly.Load(r); } catch (Exception) { }
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
					found = Array.Find(types, x => x != null && (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
					if (found != null) break;
				}
			}
			return _types[name] = found;
		}
	}
}
