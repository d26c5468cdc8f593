// Replacement for the NGUI toolkit's UITweener, TweenPosition, TweenScale, TweenAlpha and TweenColor.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a value from `from` to `to` over duration seconds of real time (as NGUI's tweens ignore the
/// time scale, so they run while the game is paused), linearly. When a Once tween ends it disables
/// itself, runs onFinished and sends callWhenFinished to eventReceiver.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear }
	public enum Style { Once, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished = "";

	private float _factor;
	private float _direction = 1f;

	/// <summary>
	/// Reuses go's tween of type T (or adds one) and restarts it from the beginning.
	/// </summary>
	protected static T Prepare<T>(GameObject go, float duration) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		if (tween == null) tween = go.AddComponent<T>();
		tween.duration = duration;
		tween._factor = 0f;
		tween._direction = 1f;
		return tween;
	}

	/// <summary>
	/// Enables a prepared tween; a duration of 0 finishes it at once.
	/// </summary>
	protected static T Launch<T>(T tween) where T : UITweener
	{
		tween.enabled = true;
		if (tween.duration <= 0f)
		{
			tween.OnUpdate(1f);
			tween.Finish();
		}
		return tween;
	}

	void Update()
	{
		_factor += _direction * (duration > 0f ? RealTime.deltaTime / duration : 1f);
		if (style == Style.PingPong && (_factor > 1f || _factor < 0f))
		{
			_factor = _factor > 1f ? 2f - _factor : -_factor;
			_direction = -_direction;
		}
		OnUpdate(Mathf.Clamp01(_factor));
		if (style == Style.Once && _factor >= 1f) Finish();
	}

	private void Finish()
	{
		enabled = false;
		EventDelegate.Execute(onFinished);
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Sets the tweened value at a factor from 0 (from) to 1 (to).
	/// </summary>
	protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition tween = Prepare<TweenPosition>(go, duration);
		tween.from = go.transform.localPosition;
		tween.to = pos;
		return Launch(tween);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor)
	{
		transform.localScale = Vector3.Lerp(from, to, factor);
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale tween = Prepare<TweenScale>(go, duration);
		tween.from = go.transform.localScale;
		tween.to = scale;
		return Launch(tween);
	}
}

/// <summary>
/// Tweens the alpha of the widget, panel or bar on its object.
/// </summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float factor)
	{
		UIRect rect = GetComponent<UIRect>();
		if (rect != null) rect.alpha = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha tween = Prepare<TweenAlpha>(go, duration);
		UIRect rect = go.GetComponent<UIRect>();
		tween.from = rect != null ? rect.alpha : 1f;
		tween.to = alpha;
		return Launch(tween);
	}
}

/// <summary>
/// Tweens the colour of the widget on its object.
/// </summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float factor)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.color = Color.Lerp(from, to, factor);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor tween = Prepare<TweenColor>(go, duration);
		UIWidget widget = go.GetComponent<UIWidget>();
		tween.from = widget != null ? widget.color : Color.white;
		tween.to = color;
		return Launch(tween);
	}
}
