using UnityEngine;

/// <summary>
/// The level's backdrop stays with the camera; a level's background effect (falling snow) rides
/// along with it.
/// </summary>
public class BackgroundManager : MonoBehaviour
{
	static BackgroundManager _instance;
	public static BackgroundManager Instance { get { return _instance; } }

	Transform _transform;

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
		LateUpdate();
	}

	void LateUpdate()
	{
		Vector3 cam = Camera.main.transform.position;
		_transform.position = new Vector3(cam.x, cam.y, _transform.position.z);
	}
}
