/*
 * Instantiates the game and UI manager prefabs when their singleton is missing and a prefab is
 * set, then destroys itself and frees unused assets.
 */
using UnityEngine;
using System;

public class DevLoad : MonoBehaviour {
	public GameObject GameManagerPrefab;
	public GameObject UIManagerPrefab;

	void Awake() {
		if (GameManager.Instance == null && GameManagerPrefab != null)
			Instantiate(GameManagerPrefab);

		if (UIManager.Instance == null && UIManagerPrefab != null)
			Instantiate(UIManagerPrefab);

		Destroy(gameObject);
	}

	void OnDestroy() {
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
