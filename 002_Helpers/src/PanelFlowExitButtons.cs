/*
 * Drives the home, quit, back and retry buttons for both menu screens and in-game HUD screens. The
 * menu overload of ShowFlowButtons plays a clip and stores the menu screen in currentMenuState,
 * while the HUD overload only plays a clip. OnButton_Back therefore reads the stored menu state in
 * MENU but asks UIManager for its live StateHUD in GAME. Each handler ignores presses during
 * InTransition and plays the back sound before acting.
 */
using UnityEngine;

public class PanelFlowExitButtons : _PanelBase
{
	public Animation	buttonAnim;

	private UIManager.MenuState currentMenuState;

	/// <summary>
	/// GADGET, NOTIFICATION and CHEATS share the same gadget clip. Any other menu state plays
	/// nothing but is still stored.
	/// </summary>
	public void ShowFlowButtons( UIManager.MenuState state ) {
		switch( state ) {
			case UIManager.MenuState.GADGET:				buttonAnim.Play("PanelFlowExitButtons_Gadget", PlayMode.StopAll);		break;

			case UIManager.MenuState.NOTIFICATION:		buttonAnim.Play("PanelFlowExitButtons_Gadget", PlayMode.StopAll);		break;

			case UIManager.MenuState.CHEATS:			buttonAnim.Play("PanelFlowExitButtons_Gadget", PlayMode.StopAll);		break;

		}
		currentMenuState = state;
	}

	/// <summary>
	/// This overload leaves currentMenuState unchanged, so a menu state stored earlier stays in
	/// place across HUD screens. RESULTS_FAIL reuses the gadget clip, and RESULTS_COMPLETE picks
	/// the normal or tutorial clip depending on whether the tutorial is past SURVIVE.
	/// </summary>
	public void ShowFlowButtons( UIManager.HUDState state ) {
		switch( state ) {
			case UIManager.HUDState.PREGAME_GOAL:	buttonAnim.Play("PanelFlowExitButtons_Pregame", PlayMode.StopAll);	break;
			case UIManager.HUDState.PAUSED:			buttonAnim.Play("PanelFlowExitButtons_Pause", PlayMode.StopAll);		break;
			case UIManager.HUDState.PREGAME_GADGET: buttonAnim.Play("PanelFlowExitButtons_Gadget", PlayMode.StopAll);		break;
			case UIManager.HUDState.RESULTS_FAIL:	buttonAnim.Play("PanelFlowExitButtons_Gadget", PlayMode.StopAll);	break;
			case UIManager.HUDState.RESULTS_COMPLETE:
				if( UIManager.Instance.StateTutorial > UIManager.TutorialState.SURVIVE) {
					buttonAnim.Play("PanelFlowExitButtons_Results", PlayMode.StopAll);
				}
				else
				{
					buttonAnim.Play("PanelFlowExitButtons_Results_Tutorial", PlayMode.StopAll);
				}
				break;
		}
	}
	// BUTTON DELEGATES -----------------------------------------------
	private void OnButton_Home() {
		if( InTransition ) return;
		AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Back", false, 1f );
		UIManager.Instance.LoadLevel("Main", false);
	}
	private void OnButton_Quit() {
		if( InTransition ) return;
		AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Back", false, 1f );
		LevelManager.Instance.AttemptLevelQuit();
	}

	private void OnButton_Back() {
		if( InTransition ) return;
		// The sound plays before any branch, so it still plays when a press is stopped by an
		// active gadget effect or lands on a state with no case.
		AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Back", false, 1f );

		switch( UIManager.Instance.State ) {
			case UIManager.UIState.GAME:
				switch( UIManager.Instance.StateHUD ) {
					case UIManager.HUDState.PREGAME_GADGET:
						// Leaves without a transition while the gadget panel's effect is running.
						if( PanelGadget.Instance.EffectActive ) return;
						UIManager.Instance.AttemptHUDTransition( UIManager.HUDState.PREGAME_GOAL );
						break;
					
					case UIManager.HUDState.RESULTS_FAIL:
						// On the failed-results screen, Back does the same as Retry and resets the
						// level with the same false argument.
						LevelManager.Instance.AttemptLevelReset( false );
						break;
				}
				break;

			case UIManager.UIState.MENU:
				switch( currentMenuState ) {
					case UIManager.MenuState.GADGET:
						if( PanelGadget.Instance.EffectActive ) return;
						UIManager.Instance.AttemptMenuTransition( UIManager.MenuState.HUB );						
						break;

					case UIManager.MenuState.NOTIFICATION:
						// NOTIFICATION returns to MAP_MAIN, whereas GADGET and CHEATS return to
						// HUB.
						UIManager.Instance.AttemptMenuTransition( UIManager.MenuState.MAP_MAIN );						
						break;

					case UIManager.MenuState.CHEATS:
						UIManager.Instance.AttemptMenuTransition( UIManager.MenuState.HUB );						
						break;
				}
				break;
		}
	}
	private void OnButton_Retry() {
		if( InTransition ) return;
		AudioManager.Instance.PlayAudio( AudioManager.SourceType.USERINTERFACE, "Button_Back", false, 1f );
		LevelManager.Instance.AttemptLevelReset( false );
	}
}
