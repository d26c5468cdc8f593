// Replacement for the NGUI toolkit's UIProgressBar, UISlider, UIScrollBar, UIInput, UIGrid and EventDelegate.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A callback: a delegate, or a method named on a target's object (as wired in a prefab).
/// </summary>
[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public MonoBehaviour target;
	public string methodName = "";

	private Callback _callback;

	public static void Add(List<EventDelegate> list, Callback callback)
	{
		if (!list.Exists(d => d._callback == callback)) list.Add(new EventDelegate { _callback = callback });
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		return list.RemoveAll(d => d._callback == callback) > 0;
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray())
		{
			if (d._callback != null)
				d._callback();
			else if (d.target != null)
				d.target.SendMessage(d.methodName);
		}
	}
}

/// <summary>
/// A value from 0 to 1; a change runs onChange.
/// </summary>
public class UIProgressBar : UIRect
{
	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] private float _value = 1f;
	private float _alpha = 1f;

	public float value
	{
		get { return _value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == _value) return;
			_value = v;
			EventDelegate.Execute(onChange);
		}
	}

	/// <summary>
	/// Sets the alpha of every widget of the bar.
	/// </summary>
	public override float alpha
	{
		get { return _alpha; }
		set
		{
			_alpha = value;
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true)) w.alpha = value;
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
}

/// <summary>
/// A text field: its label shows the value, or defaultText while empty.
/// </summary>
public class UIInput : MonoBehaviour
{
	public enum InputType { Standard }

	public UILabel label;
	public string defaultText = "";
	public InputType inputType;

	private string _value = "";

	public string value
	{
		get { return _value; }
		set
		{
			_value = value ?? "";
			if (label != null) label.text = _value.Length > 0 ? _value : defaultText;
		}
	}
}

/// <summary>
/// Lays its active children out in one row of cells 200 wide (NGUI's defaults).
/// </summary>
public class UIGrid : MonoBehaviour
{
	public void Reposition()
	{
		int index = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) t.localPosition = new Vector3(200f * index++, 0f, t.localPosition.z);
		}
	}
}
