/*
 * Shows a timed gadget. DisplayGadget sets the icon, slides the progress bar up into view and
 * restarts the GadgetTimer coroutine, which fills the bar over the duration and then slides it
 * back down; ResetGadget cancels the timer and hides the bar.
 */
using UnityEngine;
using System.Collections;

public class PanelItemTimer : _PanelBase
{
	const float WIDTH_MIN = 200;
	const float WIDTH_MAX = 400;
	const float WIDTH_TAKEN = 425;

	const float SCALE_MIN = 1.0f;
	const float SCALE_MAX = 1.5f;
	
	const float OFFSET_START = 50f;
	const float OFFSET_SPACE = 75f;

    public UIProgressBar gadgetTimer;
    public UISprite spriteGadget;





	public override void InitializePanel ()
	{
		// With the SD atlas the sprite's local position is halved once at setup.
		if (UIManager.AtlasSD) spriteGadget.cachedTransform.localPosition *= 0.5f;
	}

	/// <summary>
	/// To be called whenever the panel is activated.
	/// </summary>
	/// <param name="instant">Determines whether entry happens immediately ot via an animation.</param>
	public override void PrepareEnablePanel (bool instant)
	{
		gadgetTimer.cachedTransform.localPosition = new Vector3(0, -OFFSET_SPACE, 0);
	}
	
	
	
	
	
	public void ResetGadget ()
	{
		StopCoroutine("GadgetTimer");
		TweenPosition.Begin(gadgetTimer.gameObject, 0.30f, new Vector3(0, -OFFSET_SPACE, 0));
	}

	public void DisplayGadget (PlayerPhysics.ItemFlags gadget, float duration)
	{
		spriteGadget.spriteName = PanelGadget.GetGadgetSprite(gadget);
		spriteGadget.MakePixelPerfect();

		TweenPosition.Begin(gadgetTimer.gameObject, 0.60f, new Vector3(0, 55f, 0));
		
		StopCoroutine("GadgetTimer");
		// Stopped and started by name so a new gadget restarts the fill instead of running two
		// timers.
		StartCoroutine("GadgetTimer", duration);
	}


	IEnumerator GadgetTimer (float duration)
	{
		float dt = 0.0f;
		float timer = duration;
		// Fill per second, e.g. duration 4 gives 0.25, so the bar reaches about 1 after 4 seconds.
		float rate = 1.0f / timer;

		gadgetTimer.value = 0.0f;
		
		while (timer > 0.0f)
		{
			dt = Time.deltaTime;
			timer -= dt;
			gadgetTimer.value += (rate * dt);
			
			yield return 0;
		}
		
		yield return new WaitForSeconds(0.50f);
		
		TweenPosition.Begin(gadgetTimer.gameObject, 1.0f, new Vector3(0, -OFFSET_SPACE, 0));
	}
}
