using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools the level's effect prefabs by name, a few instances each, and plays the least recently
/// used one at a point or on a moving part. Shared effects come with every level, the others with
/// the world.
/// </summary>
public class EffectsManager : MonoBehaviour
{
	const int POOL_SIZE = 2;

	static EffectsManager _instance;
	public static EffectsManager Instance { get { return _instance; } }

	Dictionary<string, List<GameObject>> _shared = new Dictionary<string, List<GameObject>>();
	Dictionary<string, List<GameObject>> _level = new Dictionary<string, List<GameObject>>();

	void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// names lists the prefabs' names under path.
	/// </summary>
	public void InitializeEffects(bool shared, List<object> names, string path)
	{
		if (names == null)
		{
			Debug.Log("Effect data not found! " + path);
			return;
		}
		foreach (object entry in names)
		{
			string name = Convert.ToString(entry);
			GameObject prefab = Resources.Load(path + name, typeof(GameObject)) as GameObject;
			var pool = new List<GameObject>();
			for (int i = 0; i < POOL_SIZE; i++)
			{
				GameObject effect = Instantiate(prefab) as GameObject;
				effect.name = name;
				effect.transform.parent = transform;
				effect.SetActive(false);
				pool.Add(effect);
			}
			(shared ? _shared : _level)[name] = pool;
		}
	}

	public void PlayEffect(bool shared, string name, Vector3 position, Quaternion? rotation = null)
	{
		PlayEffect(shared, name, null, position, rotation);
	}

	/// <summary>
	/// Without a rotation the prefab's own is kept; with a parent, offset and rotation are local.
	/// </summary>
	public void PlayEffect(bool shared, string name, Transform parent, Vector3 offset, Quaternion? rotation = null)
	{
		List<GameObject> pool;
		if (!(shared ? _shared : _level).TryGetValue(name, out pool))
		{
			Debug.LogWarning("EffectsManager: no effect " + name);
			return;
		}
		GameObject effect = pool[0];
		pool.RemoveAt(0);
		pool.Add(effect);

		Transform t = effect.transform;
		t.parent = parent;
		t.localPosition = offset;
		if (rotation.HasValue)
		{
			t.localRotation = rotation.Value;
		}
		effect.SetActive(true);
		foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>())
		{
			particles.Play(false);
		}
	}

	/// <summary>
	/// Stops the playing instances and leaves them where they are: with fade their particles die
	/// out, otherwise they go at once.
	/// </summary>
	public void StopEffect(bool shared, string name, bool fade)
	{
		List<GameObject> pool;
		if (!(shared ? _shared : _level).TryGetValue(name, out pool))
		{
			return;
		}
		foreach (GameObject effect in pool)
		{
			if (!effect.activeSelf)
			{
				continue;
			}
			effect.transform.parent = transform;
			foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>())
			{
				particles.Stop(false);
				if (!fade)
				{
					particles.Clear(false);
				}
			}
			if (!fade)
			{
				effect.SetActive(false);
			}
		}
	}
}
