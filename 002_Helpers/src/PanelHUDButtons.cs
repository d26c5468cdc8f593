using UnityEngine;

public class PanelHUDButtons : _PanelBase
{
	public GameObject buttonPause;
	public GameObject buttonRetry;

	/// <summary>
	/// The Pause button's scene position is the "on" slot and the Retry button's is the "off" slot;
	/// the two buttons trade these slots.
	/// </summary>
	Vector3 buttonPosOn;
	Vector3 buttonPosOff;

	bool tweenActive;




	/// <summary>
	/// Used to define the starting state of the panel.
	/// </summary>
	public override void InitializePanel ()
	{
		buttonPosOn = buttonPause.transform.localPosition;
		buttonPosOff = buttonRetry.transform.localPosition;
		
		// Manually add a callback to the tween which needs to detect when the tween completes.
		TweenPosition tween = TweenPosition.Begin(buttonPause, 0.0f, buttonPosOn);
		EventDelegate.Add(tween.onFinished, OnTween_Complete);
	}

	/// <summary>
	/// To be called whenever the panel is activated.
	/// </summary>
	/// <param name="instant">Determines whether entry happens immediately ot via an animation.</param>
	public override void PrepareEnablePanel (bool instant)
	{
		// Resets the lock in case the panel was shut mid-slide and the finish callback never
		// arrived.
		tweenActive = false;
		buttonPause.transform.localPosition = buttonPosOn;
		buttonRetry.transform.localPosition = buttonPosOff;
	}
	
	
	
	
	/// <summary>
	/// Slide the buttons to enable the appropriate option.
	/// </summary>
	/// <param name="enable">When true, the Pause button will slide out.  When false, it will slide back in.</param>
	public void EnablePause (bool enable)
	{
		// Only the Pause button's tween clears this flag, which is safe because both tweens share
		// the same 0.5 s duration.
		tweenActive = true;
		
		TweenPosition.Begin(buttonPause, 0.50f, enable ? buttonPosOff : buttonPosOn);
		TweenPosition.Begin(buttonRetry, 0.50f, enable ? buttonPosOn : buttonPosOff);
	}

	void OnTween_Complete ()
	{
		tweenActive = false;
	}
	
	
	/// <summary>
	/// Pauses the level.
	/// </summary>
	void OnButton_Pause ()
	{
		// Pausing is refused during panel, UI or popup animations and while the buttons slide, so
		// states cannot overlap.
		if (InTransition) return;
		if (UIManager.Instance.AnimActive) return;
		if (UIManager.Instance.PopupActive) return;
		if (tweenActive) return;

		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back", false);

		// The sound still plays on death, but the level is not paused then.
		if (PlayerController.Instance.playerPhysics.State == PlayerPhysics.States.PhysicsState_Death) return;
		LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.PAUSED);
	}

	
	
	/// <summary>
	/// Resets the level.
	/// </summary>
	void OnButton_Retry ()
	{
		// Retry skips the animation and popup checks that Pause uses.
		if (InTransition) return;
		if (tweenActive) return;

		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false);
		
		LevelManager.Instance.AttemptLevelReset(true);
	}
	
	
	
	
	/// <summary>
	/// Module destructor.
	/// </summary>
	void OnDestroy ()
	{
		// Assumes the TweenPosition added in InitializePanel still exists on the Pause button.
		EventDelegate.Remove(buttonPause.GetComponent<TweenPosition>().onFinished, OnTween_Complete);
	}
}
