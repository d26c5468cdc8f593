// Stand-in for the Unity engine's Resources and TextAsset: text from .json/.txt, prefabs from their JSON descriptions, art as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> _art = new Dictionary<(string, Type), Object>();

		public static Object Load(string path) { return Load(path, null); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			if (type == null || type == typeof(Object)) return (Object)Prefabs.Load(path) ?? Text(path);
			if (type == typeof(TextAsset)) return Text(path);
			if (type == typeof(GameObject)) return Prefabs.Load(path);
			if (typeof(Component).IsAssignableFrom(type)) return Prefabs.Load(path)?.GetComponent(type);
			// Any other type gives a blank object, cached per path and type, even with no file
			// behind it; Unity's Resources.Load gives null for a missing asset.
			if (!_art.TryGetValue((path, type), out Object o) || o == null)
			{
				o = (Object)Activator.CreateInstance(type, true);
				o.name = Path.GetFileName(path);
				_art[(path, type)] = o;
			}
			return o;
		}
		public static void UnloadUnusedAssets() { }
		public static void UnloadAsset(Object assetToUnload) { }

		static TextAsset Text(string path)
		{
			foreach (string ext in new[] { ".json", ".txt" })
			{
				string file = Path.Combine(Engine.ResourcesPath, path + ext);
				if (File.Exists(file))
					return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
			}
			return null;
		}
		internal static void Reset()
		{
			_art.Clear();
			Prefabs.Reset();
		}
	}
}
