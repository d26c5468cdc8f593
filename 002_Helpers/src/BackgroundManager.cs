using UnityEngine;

/// <summary>
/// The level's backdrop stays with the camera; its layers' textures scroll as the camera moves
/// on, each farther layer (later in the list) slower. A level's background effect (falling snow)
/// rides along with it.
/// </summary>
public class BackgroundManager : MonoBehaviour
{
	public Renderer[] layers = new Renderer[0];
	public float scrollRate = 0.002f;

	static BackgroundManager _instance;
	public static BackgroundManager Instance { get { return _instance; } }

	Transform _transform;
	float _startX;

	void Awake()
	{
		_instance = this;
		_transform = transform;
	}

	public void InitializeBackground()
	{
		ResetScroll();
	}

	/// <summary>
	/// pos, the effect's own placement, is kept as its offset from the camera.
	/// </summary>
	public void InitializeBackground(GameObject effect, Vector3 pos)
	{
		effect.transform.parent = _transform;
		effect.transform.localPosition = pos;
		ResetScroll();
	}

	public void ResetScroll()
	{
		_startX = Camera.main.transform.position.x;
		LateUpdate();
	}

	void LateUpdate()
	{
		Vector3 cam = Camera.main.transform.position;
		_transform.position = new Vector3(cam.x, cam.y, _transform.position.z);
		for (int i = 0; i < layers.Length; i++)
		{
			layers[i].sharedMaterial.mainTextureOffset = new Vector2((cam.x - _startX) * scrollRate / (i + 1), 0f);
		}
	}
}
