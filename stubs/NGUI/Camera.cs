// Replacement for the NGUI toolkit's UICamera (touch delivery), UIButtonMessage, UIButtonOffset and UIDragScrollView.
using UnityEngine;

/// <summary>
/// Delivers the host's taps to interface objects as NGUI events.
/// </summary>
public class UICamera : MonoBehaviour
{
	public enum ClickNotification { None, Always }

	public class MouseOrTouch
	{
		public Vector2 delta;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	public static MouseOrTouch currentTouch = new MouseOrTouch();

	/// <summary>
	/// A click on go: OnPress(true), OnPress(false), then OnClick unless a handler cancelled it.
	/// </summary>
	public static void Tap(GameObject go)
	{
		currentTouch = new MouseOrTouch();
		go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (currentTouch.clickNotification != ClickNotification.None)
			go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>
/// Sends functionName to target (or its own object) with the button's object, on a click.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName = "";

	void OnClick()
	{
		if (!enabled || string.IsNullOrEmpty(functionName)) return;
		GameObject go = target != null ? target : gameObject;
		go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>
/// Moves tweenTarget by the pressed offset while the button is held.
/// </summary>
public class UIButtonOffset : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 pressed = new Vector3(2f, -2f, 0f);

	private Vector3 _pos;

	void Start()
	{
		if (tweenTarget == null) tweenTarget = transform;
		_pos = tweenTarget.localPosition;
	}

	void OnPress(bool isPressed)
	{
		if (enabled) TweenPosition.Begin(tweenTarget.gameObject, 0.2f, isPressed ? _pos + pressed : _pos);
	}
}

/// <summary>
/// Passes presses and drags on its object to a scroll view.
/// </summary>
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnPress(bool isPressed)
	{
		if (enabled && scrollView != null) scrollView.Press(isPressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && scrollView != null) scrollView.Drag();
	}
}
