/*
 * Handles the options button: ignored during a transition, otherwise plays a sound and opens
 * options.
 */
using UnityEngine;

public class PanelMenuButtons : _PanelBase
{
	void OnButton_Options ()
	{
		if (InTransition) return;

		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false);

		UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.OPTIONS);
	}
}
