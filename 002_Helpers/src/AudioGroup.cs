using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clips played under one key: one is picked at random, at the group's volume.
/// </summary>
[System.Serializable]
public class AudioGroup
{
	public string name;
	public AudioClip[] clips;
	public float volume = 1.0f;

	/// <summary>
	/// A bank's groups by name.
	/// </summary>
	public static Dictionary<string, AudioGroup> ToDictionary(AudioGroup[] groups)
	{
		Dictionary<string, AudioGroup> result = new Dictionary<string, AudioGroup>();
		foreach (AudioGroup group in groups)
		{
			result[group.name] = group;
		}
		return result;
	}
}
