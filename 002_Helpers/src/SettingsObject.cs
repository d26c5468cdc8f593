/*
 * Lays out and selects one settings row. InitializeSetting stores the row index, sets the widths
 * and the label color, and picks an alternating background. SelectSetting shows the row in white
 * on red, scales it up and moves its label from x = 100 to x = 90; deselecting puts each of these
 * back.
 */
using UnityEngine;

public class SettingsObject : MonoBehaviour {
	public enum SettingsType {
		NONE = 0,
		AUDIO,
		SUPPORT,
		DEBUG,
	};
	
	public SettingsType type;
	public UILabel labelDescription;
	public GameObject baseObj;
	public UISprite spriteBackground;
	
	private int _index;
	
	private Color GetBackgroundColor(int i) {
		// The color follows the index stored by InitializeSetting: even rows are darker, odd rows
		// lighter.
		if(_index % 2 == 0) {
			return new Color(0.031f, 0.518f, 0.620f, 1f);
		}
		return new Color(0.086f, 0.678f, 1f, 1);
	}
		
	public void InitializeSetting(int i, int width) {
		_index = i;
		
		// A row without a description label still gets its background sized and colored.
		if(labelDescription != null) {
			// The label is 186 narrower than the row, so a 700-wide row gives a 514-wide label.
			labelDescription.width = width - 186;
			labelDescription.color = new Color(0.043f,0.24f,0.31f,1);
		}
		spriteBackground.width = width;
		spriteBackground.color = GetBackgroundColor(_index);
	}
	
	public void SelectSetting(bool selected) {
		labelDescription.color = selected ? Color.white : new Color(0.043f,0.24f,0.31f,1);
		spriteBackground.color = selected ? Color.red : GetBackgroundColor(_index);
		TweenScale.Begin(baseObj, 0.1f, selected ? new Vector3(1.1f, 1.1f, 1.1f) : Vector3.one);
		TweenPosition.Begin(labelDescription.gameObject, 0.1f, selected ? new Vector3(90f, 3f, 0f) : new Vector3(100f, 3f, 0f));
	}
}
