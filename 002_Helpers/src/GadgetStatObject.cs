/*
 * Fills one stat row for a gadget. From the stat's per-level values it sets a bar for the current
 * level and a second fill for the next one, picks the label style and the locked look, and moves
 * the row to the given position.
 */
using UnityEngine;

public class GadgetStatObject : MonoBehaviour {
	public UILabel labelStat;
	public UISprite spriteThumb;
	public UISprite spriteBarBackground;
	public UIProgressBar spriteBarCurrent;
	public UISprite spriteBarUpgrade;
	
	public void UpdateGadgetStat(GadgetStat stat, string statName, int level, Vector3 pos) {
		float currentValue = 0f;
		float upgradedValue = 0f;
		
		spriteBarBackground.spriteName = level > -1 ? "UI_Gadget_BlackBar" : "UI_Gadget_BlackBar_Locked";
		// Level works as a count here. Level 2 shows levels[1] and offers levels[2] as the
		// upgrade, and at the last level the upgrade value becomes 0. A level of -1 means locked,
		// with both values 0 and the locked bar sprite.
		currentValue = level > 0 ? stat.levels[level-1] : 0;
		upgradedValue = level > -1 ? (level <= (stat.levels.Length-1) ? stat.levels[level] : 0) : 0;
		
		labelStat.text = Localization.Get(level > -1 ? statName : "GadgetStatLocked");

		spriteBarCurrent.value = currentValue;
		spriteBarUpgrade.fillAmount = upgradedValue;
		transform.localPosition = pos;
		
		labelStat.color = currentValue > 0f ? Color.white : new Color(0f, 0f, 0f, 0.5f);
		labelStat.effectStyle = (currentValue > 0f ? UILabel.Effect.Shadow : UILabel.Effect.None);
		// The thumb shows only for a partly filled bar whose next-level value differs from the
		// current one.
		spriteThumb.enabled = (currentValue > 0f && currentValue < 1f && upgradedValue != currentValue);
	}
	
	/// <summary>
	/// Only moves the row and leaves its contents as the last full update set them.
	/// </summary>
	public void UpdateGadgetStat(Vector3 pos) {
		transform.localPosition = pos;
	}
}
