// Stand-in for the Unity engine's PlayerPrefs: kept in prefs.json in the data folder (Application.persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's PlayerPrefs, it has no GetInt, string or delete members, and writes to disk
	/// only on Save or at process exit.
	/// </summary>
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
		}
		static Store _store;

		static PlayerPrefs()
		{
			Load();
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
		}
		static string File_ { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }
		internal static void Load()
		{
			string f = File_;
			_store = File.Exists(f) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(f)) : new Store();
		}
		public static void Save() { File.WriteAllText(File_, JsonSerializer.Serialize(_store)); }

		public static float GetFloat(string key) { return _store.floats.TryGetValue(key, out float v) ? v : 0f; }
		public static void SetInt(string key, int value) { _store.floats.Remove(key); _store.ints[key] = value; }
		public static void SetFloat(string key, float value) { _store.ints.Remove(key); _store.floats[key] = value; }
		public static bool HasKey(string key) { return _store.ints.ContainsKey(key) || _store.floats.ContainsKey(key); }
	}
}
