/*
 * Shows and hides a titled text input with an alert line. EnableInput clears the alert and resets
 * the field to empty with localized placeholder text. It then either places the input at pos at
 * once or tweens it there over 0.25 seconds, optionally starting from x = 2000 so it slides in.
 * DisableInput moves it down to y = -1000 and deactivates it.
 */
using UnityEngine;

public class InputObject : MonoBehaviour {
	public UILabel labelTitle;
	public UILabel labelAlert;
	public UIInput inputField;
	public UISprite spriteAlert;

	public string InputText {
		get{return inputField.value;}
	}
	
	public void EnableInput(string title, string field, UIInput.InputType inputType, Vector3 pos, bool enter, bool instant) {
		DisableAlert();

		gameObject.SetActive(true);
		// An empty title stays empty instead of being looked up as a localization key.
		labelTitle.text = title != string.Empty ? Localization.Get(title) : string.Empty;
		inputField.label.text = Localization.Get(field);
		inputField.defaultText = Localization.Get(field);
		inputField.inputType = inputType;
		inputField.value = string.Empty;
		
		if(!instant) {
			if(enter) {
				// Only x changes, so the slide runs horizontally into the target row.
				transform.localPosition = new Vector3(2000, pos.y, pos.z);
			}
		
			TweenPosition.Begin(gameObject, 0.25f, pos);
		}
		else {
			transform.localPosition = pos;
		}
	}
	
	public void DisableInput() {
		transform.localPosition = new Vector3(0f, -1000f, 0f);
		
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// With the icon the alert text is red; without it the text is green.
	/// </summary>
	public void EnableAlert(string alertText, bool showIcon) {
		if(showIcon) {
			spriteAlert.enabled = true;
			labelAlert.color = new Color(0.827f, 0.075f, 0.122f, 1f);
		}
		else {
			spriteAlert.enabled = false;		
			labelAlert.color = new Color(0.043f, 0.682f, 0.102f, 1f);
		}
		
		labelAlert.enabled = true;
		labelAlert.text = alertText;
	}
	
	public void DisableAlert() {
		spriteAlert.enabled = false;
		labelAlert.enabled = false;
	}
	
	public void ResizeInput(float width) {
	}
}
