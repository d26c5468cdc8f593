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

	public EventDelegate()
	{
	}

	public EventDelegate(Callback callback)
	{
		_callback = callback;
	}

	public void Execute()
	{
		if (_callback != null)
			_callback();
		else if (target != null)
			target.SendMessage(methodName);
	}

	public static void Add(List<EventDelegate> list, Callback callback)
	{
		if (!list.Exists(d => d._callback == callback)) list.Add(new EventDelegate(callback));
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		return list.RemoveAll(d => d._callback == callback) > 0;
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list.ToArray()) d.Execute();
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
/// A text field: its label shows the value, or defaultText while empty; Submit runs onSubmit.
/// </summary>
public class UIInput : MonoBehaviour
{
	public enum InputType { Standard, AutoCorrect, Password }

	public UILabel label;
	public string defaultText = "";
	public InputType inputType;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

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

	public void Submit()
	{
		EventDelegate.Execute(onSubmit);
	}
}

/// <summary>
/// Lays its active children out in cells, maxPerLine to a line (0: one line).
/// </summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	public void Reposition()
	{
		int index = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			int line = maxPerLine > 0 ? index / maxPerLine : 0;
			int cell = maxPerLine > 0 ? index % maxPerLine : index;
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * cell, -cellHeight * line, z)
				: new Vector3(cellWidth * line, -cellHeight * cell, z);
			index++;
		}
	}
}
