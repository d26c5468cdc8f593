/*
 * Shows tutorial hint text through a single panel instance that other code reaches with Instance.
 * EnableTutorial or UpdateTutorial set the localized text and choose an entry, text-only or pulse
 * animation based on whether the panel and its dialogue are already showing. Timed coroutines then
 * hide the dialogue or the whole panel. _tutorialActive stays true until 0.5 seconds after the
 * exit animation starts.
 */
using System.Collections;
using UnityEngine;

public class PanelTutorial : _PanelBase
{
	private const int HEIGHT_MAX = 120;

	public UILabel labelTutorialInfo;

	public UISprite spriteTutorialBox;

	public Animation animBase;

	/// <summary>
	/// True while the text box is shown. It can become false while the panel stays active, after
	/// DelayedDialogueHide.
	/// </summary>
	private bool _dialogueActive;

	private bool _tutorialActive;

	/// <summary>
	/// Set in InitializePanel, so Instance is null until that has run.
	/// </summary>
	private static PanelTutorial _instance;

	public bool TutorialActive
	{
		get
		{
			return _tutorialActive;
		}
	}

	public static PanelTutorial Instance
	{
		get
		{
			return _instance;
		}
	}

	public override void InitializePanel()
	{
		_instance = this;
		_dialogueActive = false;
		_tutorialActive = false;
		animBase.gameObject.SampleAnimation(animBase["PanelTutorial_Entry"].clip, 0f);
	}

	public void EnableTutorial(string infoKey, float duration)
	{
		labelTutorialInfo.text = Localization.Get(infoKey);
		ResizeTutorialText();
		ShowTutorial(duration);
	}

	public void UpdateTutorial(string infoKey, float duration, bool ending)
	{
		labelTutorialInfo.text = Localization.Get(infoKey);
		ResizeTutorialText();
		StopAllCoroutines();
		animBase.CrossFade("PanelTutorial_Pulse", 0.1f, PlayMode.StopAll);
		// A zero or negative duration leaves the text up until something else hides it. ending
		// picks between hiding the whole panel and hiding only the dialogue.
		if (duration > 0f)
		{
			if (ending)
			{
				StartCoroutine("DelayedHide", duration);
			}
			else
			{
				StartCoroutine("DelayedDialogueHide", duration);
			}
		}
	}

	public void DisableTutorial()
	{
		if (_tutorialActive)
		{
			animBase.CrossFade("PanelTutorial_Exit", 0.1f);
			StartCoroutine("DelayedRemove");
		}
	}

	private void ResizeTutorialText()
	{
	}

	private void ShowTutorial(float duration)
	{
		// The earlier state is saved before it is overwritten, to choose between full entry,
		// text-only entry and pulse.
		bool tutorialActive = _tutorialActive;
		_tutorialActive = true;
		// Cancels any pending hide or remove timers, so a new hint is not closed by an older one.
		StopAllCoroutines();
		if (duration > 0f)
		{
			StartCoroutine("TutorialActiveTimer", duration);
		}
		if (!tutorialActive)
		{
			_dialogueActive = true;
			animBase.CrossFade("PanelTutorial_Entry", 0.1f);
		}
		else if (!_dialogueActive)
		{
			animBase.CrossFade("PanelTutorial_Entry_Text", 0.1f, PlayMode.StopAll);
			_dialogueActive = true;
		}
		else
		{
			animBase.CrossFade("PanelTutorial_Pulse", 0.1f, PlayMode.StopAll);
		}
	}

	private IEnumerator DelayedHide(float duration)
	{
		yield return new WaitForSeconds(duration);
		DisableTutorial();
		UIManager.Instance.HideTutorial();
	}

	private IEnumerator DelayedDialogueHide(float duration)
	{
		yield return new WaitForSeconds(duration);
		_dialogueActive = false;
		animBase.Play("PanelTutorial_Exit_Text");
	}

	/// <summary>
	/// The flag stays set during the exit animation, so a call to DisableTutorial during that time
	/// plays the exit again.
	/// </summary>
	private IEnumerator DelayedRemove()
	{
		yield return new WaitForSeconds(0.5f);
		_tutorialActive = false;
	}

	private IEnumerator TutorialActiveTimer(float delay)
	{
		yield return new WaitForSeconds(delay);
		DisableTutorial();
	}
}
