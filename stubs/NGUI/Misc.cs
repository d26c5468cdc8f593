// Replacement for the NGUI toolkit's NGUITools, RealTime and Localization.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		go.SetActive(state);
	}

	public static void SetActiveSelf(GameObject go, bool state)
	{
		go.SetActive(state);
	}

	/// <summary>
	/// Instantiates prefab under parent with an identity local transform and the parent's layer.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
		return go;
	}

	/// <summary>
	/// Nothing is batched for drawing, so there is nothing to rebuild.
	/// </summary>
	public static void MarkParentAsChanged(GameObject go)
	{
	}

	internal static T FindInParents<T>(Transform t) where T : Component
	{
		for (; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}
}

/// <summary>
/// Time that ignores the time scale.
/// </summary>
public static class RealTime
{
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}

/// <summary>
/// Text by key from Resources/Localization.txt (`KEY=text` lines, `\n` for a line break).
/// </summary>
public static class Localization
{
	private static Dictionary<string, string> _strings;

	public static string Get(string key)
	{
		if (_strings == null)
		{
			_strings = new Dictionary<string, string>();
			TextAsset asset = Resources.Load<TextAsset>("Localization");
			if (asset != null)
			{
				foreach (string line in asset.text.Split('\n'))
				{
					int eq = line.IndexOf('=');
					if (eq > 0) _strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).TrimEnd('\r').Replace("\\n", "\n");
				}
			}
		}
		string text;
		return _strings.TryGetValue(key, out text) ? text : key;
	}
}
