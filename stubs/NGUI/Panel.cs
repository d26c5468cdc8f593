// Replacement for the NGUI toolkit's UIPanel, UIRoot, UIAnchor and SpringPanel.
using UnityEngine;

/// <summary>
/// Groups widgets under an alpha and a clip region. The region's x,y is its centre in the panel's
/// space (scrolling moves it against the transform), z,w its size; a size of 0 means the screen.
/// </summary>
public class UIPanel : UIRect
{
	[SerializeField] private float _alpha = 1f;
	public int depth;
	public Vector4 baseClipRegion;

	public override float alpha { get { return _alpha; } set { _alpha = value; } }

	/// <summary>
	/// Bottom-left, top-left, top-right and bottom-right corners of the visible area in world space.
	/// </summary>
	public Vector3[] worldCorners
	{
		get
		{
			Vector4 r = baseClipRegion;
			if (r.z <= 0f || r.w <= 0f)
			{
				UIRoot root = NGUITools.FindInParents<UIRoot>(transform);
				return new Vector3[]
				{
					root.FromScreen(new Vector2(0f, 0f)),
					root.FromScreen(new Vector2(0f, Screen.height)),
					root.FromScreen(new Vector2(Screen.width, Screen.height)),
					root.FromScreen(new Vector2(Screen.width, 0f)),
				};
			}
			float x = r.z * 0.5f, y = r.w * 0.5f;
			return new Vector3[]
			{
				transform.TransformPoint(new Vector3(r.x - x, r.y - y, 0f)),
				transform.TransformPoint(new Vector3(r.x - x, r.y + y, 0f)),
				transform.TransformPoint(new Vector3(r.x + x, r.y + y, 0f)),
				transform.TransformPoint(new Vector3(r.x + x, r.y - y, 0f)),
			};
		}
	}

	/// <summary>
	/// The move of the panel that keeps content spanning min..max (panel space) over the clip
	/// region when the region is centred on clipCenter. Content smaller than the region keeps to
	/// its left and top edges.
	/// </summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max, Vector2 clipCenter)
	{
		Vector2 half = new Vector2(baseClipRegion.z * 0.5f, baseClipRegion.w * 0.5f);
		Vector2 viewMin = clipCenter - half, viewMax = clipCenter + half;
		Vector3 offset = Vector3.zero;
		if (max.x - min.x < viewMax.x - viewMin.x || min.x > viewMin.x) offset.x = viewMin.x - min.x;
		else if (max.x < viewMax.x) offset.x = viewMax.x - max.x;
		if (max.y - min.y < viewMax.y - viewMin.y || max.y < viewMax.y) offset.y = viewMax.y - max.y;
		else if (min.y > viewMin.y) offset.y = viewMin.y - min.y;
		return offset;
	}

	/// <summary>
	/// Moves the panel by a local offset, keeping its clip region still on screen.
	/// </summary>
	internal void MoveRelative(Vector3 offset)
	{
		transform.localPosition += offset;
		baseClipRegion.x -= offset.x;
		baseClipRegion.y -= offset.y;
	}

	/// <summary>
	/// Nothing is drawn, so there is nothing to rebuild.
	/// </summary>
	public void Refresh()
	{
	}
}

/// <summary>
/// The interface's root: scales its children so manualHeight pixels span two world units.
/// </summary>
public class UIRoot : MonoBehaviour
{
	public int manualHeight = 768;

	void Update()
	{
		transform.localScale = Vector3.one * (2f / manualHeight);
	}

	/// <summary>
	/// World position of a screen pixel.
	/// </summary>
	internal Vector3 FromScreen(Vector2 pixel)
	{
		float k = (float)manualHeight / Screen.height;
		return transform.TransformPoint(new Vector3((pixel.x - Screen.width * 0.5f) * k, (pixel.y - Screen.height * 0.5f) * k, 0f));
	}
}

/// <summary>
/// Keeps its object at one side or corner of the screen.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

	public Side side = Side.Center;

	private static readonly Vector2[] _sides =
	{
		new Vector2(0f, 0f), new Vector2(0f, 0.5f), new Vector2(0f, 1f), new Vector2(0.5f, 1f), new Vector2(1f, 1f),
		new Vector2(1f, 0.5f), new Vector2(1f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0.5f),
	};

	void Update()
	{
		Vector2 s = _sides[(int)side];
		Vector3 p = NGUITools.FindInParents<UIRoot>(transform).FromScreen(new Vector2(s.x * Screen.width, s.y * Screen.height));
		p.z = transform.position.z;
		transform.position = p;
	}
}

/// <summary>
/// Springs a panel's local position toward a target, keeping its clip region still on screen.
/// </summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public OnFinished onFinished;

	private Vector3 _target;
	private float _strength;
	private bool _ignoreTimeScale;

	/// <summary>
	/// Starts (or retargets) the spring on go; ignoreTimeScale false runs it on scaled time.
	/// </summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength, bool ignoreTimeScale = true)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp._target = pos;
		sp._strength = strength;
		sp._ignoreTimeScale = ignoreTimeScale;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		float dt = _ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, _target, 1f - Mathf.Exp(-_strength * dt));
		bool done = (after - _target).sqrMagnitude < 0.01f;
		if (done) after = _target;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.MoveRelative(after - before);
		else transform.localPosition = after;
		if (done)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}
}
