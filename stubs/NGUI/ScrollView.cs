// Replacement for the NGUI toolkit's UIScrollView.
using UnityEngine;

/// <summary>
/// Drags its panel (on the same object) sideways by the current touch's delta (NGUI's default
/// movement); on release after a drag it springs the content back within the clip region.
/// </summary>
public class UIScrollView : MonoBehaviour
{
	public Vector3 currentMomentum = Vector3.zero;

	private bool _pressed;
	private bool _dragged;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }
	public bool canMoveHorizontally { get { return true; } }
	public bool canMoveVertically { get { return false; } }

	/// <summary>
	/// Bounds of the enabled widgets below, in the panel's space.
	/// </summary>
	public Bounds bounds
	{
		get
		{
			Vector3 min = Vector3.zero, max = Vector3.zero;
			bool any = false;
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
			{
				if (!w.enabled) continue;
				foreach (Vector3 c in w.worldCorners)
				{
					Vector3 p = transform.InverseTransformPoint(c);
					min = any ? Vector3.Min(min, p) : p;
					max = any ? Vector3.Max(max, p) : p;
					any = true;
				}
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public virtual void Press(bool isPressed)
	{
		_pressed = isPressed;
		if (isPressed)
		{
			_dragged = false;
			currentMomentum = Vector3.zero;
			return;
		}
		if (!_dragged) return;
		UIPanel p = panel;
		Bounds b = bounds;
		Vector3 offset = p.CalculateConstrainOffset(b.min, b.max, new Vector2(p.baseClipRegion.x, p.baseClipRegion.y));
		offset.y = 0f;
		if (offset.sqrMagnitude > 0.01f) SpringPanel.Begin(gameObject, transform.localPosition + offset, 13f);
	}

	public virtual void Drag()
	{
		if (!_pressed) return;
		UIRoot root = NGUITools.FindInParents<UIRoot>(transform);
		Vector2 centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
		Transform parent = transform.parent;
		Vector3 offset = parent.InverseTransformPoint(root.FromScreen(centre + UICamera.currentTouch.delta)) - parent.InverseTransformPoint(root.FromScreen(centre));
		offset.y = 0f;
		offset.z = 0f;
		_dragged = true;
		currentMomentum = offset;
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
		panel.MoveRelative(offset);
	}

	void LateUpdate()
	{
		if (_pressed) return;
		currentMomentum = Vector3.Lerp(currentMomentum, Vector3.zero, RealTime.deltaTime * 9f);
		if (currentMomentum.sqrMagnitude < 0.0001f) currentMomentum = Vector3.zero;
	}
}
