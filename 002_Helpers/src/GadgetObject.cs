/*
 * Drives one gadget slot in a gadget panel. A caller first sets its item type, sprite, level and
 * state through InitializeGadget, and later changes level and state with UpdateGadget. Both calls
 * go through Redraw, which rebuilds the upgrade bar, the top-level glow and the box, door and
 * light sprites from the stored level and state. UnlockGadget runs a timed sequence that lights
 * the door, plays the unlock clip and ends by calling UpdateGadget. Redraw stops every coroutine
 * on this component, so any redraw issued while that sequence runs cancels it.
 */
using UnityEngine;
using System.Collections;

public class GadgetObject : MonoBehaviour {
	public enum GadgetState {
		AVAILABLE = 0,
		AVAILABLE_MAX,
		BUILDING,
		UPGRADING,
		UNLOCKED,
		LOCKED,
		FUTURE,
	};

	public UISprite spriteGadget;
	public UISprite spriteBox;
	public UISprite spriteHighlight;
	public UISprite spriteLight;
	public UISprite spriteGlow;
	public UISprite spriteIcon;
	public UISprite spriteDoorTop;
	public UISprite spriteDoorBottom;
	public UISprite spriteGadgetGlow;
	public UIProgressBar upgradeBar;
	
	private int _level;
	private PlayerPhysics.ItemFlags _type;
	private GadgetState _state;
	private bool _highlight;
	
	public int GadgetLevel {
		get{return _level;} set{_level = value;}
	}
	
	public PlayerPhysics.ItemFlags GadgetType {
		get{return _type;}
	}
	
	public GadgetState State {
		get{return _state;}
	}
	
	public bool GadgetHighlight {
		get{return _highlight;}
	}
		
	public void InitializeGadget(PlayerPhysics.ItemFlags type, string gadgetName, int level, GadgetState state) {
		// Moves the highlight clip to layer 2, apart from clips left on the default layer.
		animation["PanelGadget_GadgetHighlight"].layer = 2;
		
		_type = type;
		_level = level;
		_state = state;
		spriteGadget.spriteName = gadgetName;
		spriteGadget.MakePixelPerfect();
		
		Redraw();
	}
	
	/// <summary>
	/// Only sets the flag; the upgrade bar's visibility follows it on the next Redraw.
	/// </summary>
	public void HighlightGadget() {
		_highlight = true;
	}
	
	public void UpdateGadget(int level, GadgetState state) {
		_level = level;
		_state = state;
		
		Redraw();
	}
	
	public void UnlockGadget() {
		StartCoroutine("DelayedUnlock");
	}
	
	IEnumerator DelayedUnlock() {
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Gadget_Light", false, 1f);
		
		spriteLight.spriteName = "UI_Gadget_Box_DoorLight_Green";
		spriteGlow.spriteName = "UI_Gadget_Box_DoorLight_GreenGlow";
		
		yield return new WaitForSeconds(1f);
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Gadget_Door", false, 1f);
		
		// StopAll ends every other clip on this component, including the looping door-light glow
		// that Redraw starts for LOCKED.
		animation.Play("PanelGadget_GadgetUnlock", PlayMode.StopAll);

		float timer = 1f;		
		// For about one second of frame time, the door and light sprites are marked changed each
		// frame so the UI redraws them while the clip moves them.
		while(timer>0){
			spriteLight.MarkAsChanged();
			spriteGlow.MarkAsChanged();
			spriteDoorTop.MarkAsChanged();
			spriteDoorBottom.MarkAsChanged();
			timer -= Time.deltaTime;
			yield return 0;
		}
		
		// Unlocking always leaves the gadget at level 1 and AVAILABLE, whatever it held before.
		UpdateGadget(1, GadgetState.AVAILABLE);
		
		yield break;
	}
	
	IEnumerator DelayedFill(UISprite sprite, float delay) {
		yield return new WaitForSeconds(delay);
		
		float timer = 1f;
		float alphaRate = 1f/timer;
		while(timer>0) {
			sprite.alpha -= alphaRate * Time.deltaTime;
			yield return 0;
		}
	}
	
	public void PlayUnlockAudio(string clip) {
	}
		
	public void Redraw() {
		// This also stops DelayedUnlock, whose own final UpdateGadget call lands here.
		StopAllCoroutines();
		
		// Alpha is only touched once the gadget is highlighted: level 0 hides the bar, any level
		// above 0 shows it, and a negative level leaves alpha as it was.
		if(_highlight && _level >= 0) {
			upgradeBar.alpha = _level > 0 ? 1f : 0f;
		}
		
		spriteGadgetGlow.enabled = _level == 3 ? true : false;

		// Level 1 gives 0.367, level 2 gives 0.65 and level 3 fills the bar. Any other level, such
		// as 0 or 4, empties it.
		switch(_level) {
		case 1:
			upgradeBar.value = 0.367f;
			break;
		case 2:
			upgradeBar.value = 0.65f;
			break;
		case 3:
			upgradeBar.value = 1f;
			break;
		default:
			upgradeBar.value = 0f;
			break;
		}
		
		// BUILDING and UPGRADING have no case, so the sprites and collider keep whatever a
		// previous state set.
		switch(_state) {
		case GadgetState.AVAILABLE:
		case GadgetState.AVAILABLE_MAX:
			spriteBox.spriteName = "UI_Gadget_Box";
			spriteDoorBottom.enabled = false;
			spriteDoorTop.enabled = false;
			spriteGlow.enabled = false;
			spriteLight.enabled = false;
			collider.enabled = true;
			break;
		case GadgetState.UNLOCKED:
			spriteBox.spriteName = "UI_Gadget_Box";
			spriteDoorBottom.enabled = false;
			spriteDoorTop.enabled = false;
			spriteGlow.enabled = false;
			spriteLight.enabled = false;
			collider.enabled = true;
			break;
		case GadgetState.LOCKED:
			spriteBox.spriteName = "UI_Gadget_Box";

			spriteDoorBottom.enabled = true;
			spriteDoorTop.enabled = true;
			spriteGlow.enabled = true;
			spriteLight.enabled = true;
			collider.enabled = true;
			animation.Play("PanelGadget_DoorLight_Glow_01");
			break;
		// With its collider off, a FUTURE slot is the only state here that takes no touches.
		case GadgetState.FUTURE:
			spriteBox.spriteName = "UI_Gadget_Box_ComingSoon";
			spriteDoorBottom.enabled = false;
			spriteDoorTop.enabled = false;
			spriteGlow.enabled = false;
			spriteLight.enabled = false;
			collider.enabled = false;
			break;
		}
	}
}
