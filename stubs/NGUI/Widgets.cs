// Replacement for the NGUI toolkit's widgets: UIRect, UIWidget, UILabel, UISprite, UITexture, UIAtlas.
using UnityEngine;

/// <summary>
/// Common base of widgets, panels and progress bars: cached shortcuts and an alpha.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }
	public abstract float alpha { get; set; }
}

/// <summary>
/// A rectangle of the interface holding its colour, size and pivot. Nothing is drawn.
/// </summary>
public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public Pivot pivot = Pivot.Center;

	public override float alpha { get { return color.a; } set { color.a = value; } }

	public Vector2 localSize { get { return new Vector2(width, height); } }

	/// <summary>
	/// The nearest panel on this object or above it.
	/// </summary>
	public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(transform); } }

	/// <summary>
	/// Bottom-left corner relative to the transform, from the pivot.
	/// </summary>
	private Vector2 LocalMin
	{
		get
		{
			int p = (int)pivot;
			return new Vector2(-(p % 3) * 0.5f * width, -(1f - (p / 3) * 0.5f) * height);
		}
	}

	/// <summary>
	/// Bottom-left, top-left, top-right and bottom-right corners in world space.
	/// </summary>
	internal Vector3[] worldCorners
	{
		get
		{
			Vector2 min = LocalMin;
			return new Vector3[]
			{
				transform.TransformPoint(new Vector3(min.x, min.y, 0f)),
				transform.TransformPoint(new Vector3(min.x, min.y + height, 0f)),
				transform.TransformPoint(new Vector3(min.x + width, min.y + height, 0f)),
				transform.TransformPoint(new Vector3(min.x + width, min.y, 0f)),
			};
		}
	}

	/// <summary>
	/// Nothing is batched for drawing, so there is nothing to rebuild.
	/// </summary>
	public void MarkAsChanged()
	{
	}

	/// <summary>
	/// Snaps the position to whole pixels and the scale to one (art sizes are not known here).
	/// </summary>
	public void MakePixelPerfect()
	{
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
		Vector3 s = transform.localScale;
		transform.localScale = new Vector3(Mathf.Sign(s.x), Mathf.Sign(s.y), 1f);
	}

	/// <summary>
	/// Fits the object's box collider to the widget's rectangle.
	/// </summary>
	public void ResizeCollider()
	{
		BoxCollider box = GetComponent<BoxCollider>();
		if (box == null) return;
		Vector2 min = LocalMin;
		box.center = new Vector3(min.x + width * 0.5f, min.y + height * 0.5f, box.center.z);
		box.size = new Vector3(width, height, box.size.z);
	}
}

public class UILabel : UIWidget
{
	public enum Effect { None, Shadow }
	public enum Overflow { ShrinkContent, ResizeFreely }

	public string text = "";
	public Effect effectStyle;
	public Overflow overflowMethod;
}

public class UISprite : UIWidget
{
	public string spriteName = "";
	public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

/// <summary>
/// A sprite atlas; only its replacement link is used.
/// </summary>
public class UIAtlas : MonoBehaviour
{
	public UIAtlas replacement;
}
