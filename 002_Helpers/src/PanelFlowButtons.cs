/*
 * Drives the forward buttons of the in-game HUD. ShowFlowButtons and ShowGadgetButton play an
 * animation clip for the current HUD screen and store that screen in currentHUDState. The button
 * handlers then use the stored screen, together with UIManager's UI state, to decide whether Play
 * resumes, moves to the gadget screen, starts the level or returns to the main scene. Home, Retry
 * and Play ignore presses while InTransition is set, and each press that acts also plays an
 * interface sound.
 */
using UnityEngine;

public class PanelFlowButtons : _PanelBase
{
	public Animation	buttonAnim;
	public UISprite		spriteBkg;

	private UIManager.HUDState currentHUDState;

	/// <summary>
	/// A state with no case plays no clip but is still stored, so a later Play press uses that
	/// state and, if Play has no case for it either, does nothing.
	/// </summary>
	public void ShowFlowButtons( UIManager.HUDState state ) {
		switch( state ) {
			case UIManager.HUDState.PAUSED:		buttonAnim.Play("PanelFlowButtons_Pause");		break;
			case UIManager.HUDState.PREGAME_GOAL:	buttonAnim.Play("PanelFlowButtons_Pregame");	break;
			case UIManager.HUDState.PREGAME_GADGET: buttonAnim.Play("PanelFlowButtons_Gadget");		break;

			case UIManager.HUDState.RESULTS_FAIL:	buttonAnim.Play("PanelFlowButtons_ResultsFail");	break;
			case UIManager.HUDState.RESULTS_COMPLETE:
				// Tutorial stages ordered after SURVIVE get the normal results clip, while SURVIVE
				// and earlier stages get the tutorial variant.
				if( UIManager.Instance.StateTutorial > UIManager.TutorialState.SURVIVE) {
					buttonAnim.Play("PanelFlowButtons_Results");
				}
				else
				{
					buttonAnim.Play("PanelFlowButtons_Results_Tutorial");
				}
			break;
		}
		currentHUDState = state;
	}

	public void ShowGadgetButton( bool locked ) {
		// The clip name becomes PanelFlowButtons_GadgetLocked when locked and
		// PanelFlowButtons_Gadget otherwise. StopAll first halts any clip started by
		// ShowFlowButtons, and a locked button greys the background to half brightness.
		buttonAnim.Play("PanelFlowButtons_Gadget" + (locked?"Locked":string.Empty), PlayMode.StopAll );
		spriteBkg.color = (locked) ? new Color(0.5f, 0.5f, 0.5f, 1f) : Color.white; 


		// This is stored so that a later Play press takes the PREGAME_GADGET branch even if
		// ShowFlowButtons was never called for this screen.
		currentHUDState = UIManager.HUDState.PREGAME_GADGET;
	}

	private void OnButton_Home() {
		if( InTransition ) return;
		AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1f );
		UIManager.Instance.LoadLevel("Main", false);
	}
	private void OnButton_Retry() {
		if( InTransition ) return;
		AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1f );
		LevelManager.Instance.AttemptLevelReset( true );
	}

	/// <summary>
	/// Runs without an InTransition check. It only opens the gadget-locked popup and plays the back
	/// sound.
	/// </summary>
	private void OnButton_PlayLocked() {
		UIManager.Instance.ShowPopup( PanelPopup.PopupType.GADGET, "PopupGadgetLockedTitle", "PopupGadgetLockedInfo", null );
		AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Back", false, 1f );
	}

	private void OnButton_Play() {
		if ( InTransition ) return;

		// Only the GAME UI state acts. In MENU, and for HUD states with no case such as
		// RESULTS_FAIL, the press does nothing and plays no sound.
		switch( UIManager.Instance.State) {
			case UIManager.UIState.GAME:
				switch( currentHUDState ) {
					case UIManager.HUDState.PAUSED:
						LevelManager.Instance.AttemptStateChange( LevelManager.LevelState.GAME );
						AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1f );
						break;
				
					case UIManager.HUDState.PREGAME_GOAL:
						// start if tutorial, else transition
						if( UIManager.Instance.StateTutorial != UIManager.TutorialState.SURVIVE ) {
							UIManager.Instance.AttemptHUDTransition( UIManager.HUDState.PREGAME_GADGET );
							AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1f );
						}
						else {
							LevelManager.Instance.AttemptStateChange( LevelManager.LevelState.GAME_START );
							AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Start_Mission", false, 1f );
						}
						break;
				
					case UIManager.HUDState.PREGAME_GADGET:
						// While the gadget panel's effect is running, this returns before starting
						// the level or playing any sound.
						if( PanelGadget.Instance.EffectActive ) return;

						// move to start game
						LevelManager.Instance.AttemptStateChange( LevelManager.LevelState.GAME_START );
						AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Start_Mission", false, 1f );
						break;

					case UIManager.HUDState.RESULTS_COMPLETE:
						UIManager.Instance.LoadLevel("Main", false);
						AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1f );
						break;
				}
				break;

			case UIManager.UIState.MENU:
				
				break;

		}
	}
}
