/*
 * Shows the running score and multiplier. A multiplier change pulses the label and only updates
 * the text after the animation delay.
 */
using System.Collections;

using UnityEngine;

public class PanelScore : _PanelBase
{
	public Animation panelAnim;

	public UILabel labelScoreTotal;

	public UILabel labelScoreMultiplier;

	public ParticleSystem multiplierVFX;

	public override void PrepareEnablePanel(bool instant)
	{
		labelScoreTotal.text = $"{ScoreManager.Instance.Score:n0}";
		labelScoreMultiplier.text = "x" + ScoreManager.Instance.Multiplier;
	}

	public void UpdateScore(int scoreTotal)
	{
		labelScoreTotal.text = $"{scoreTotal:n0}";
	}

	public void UpdateMultiplier(float multiplier)
	{
		// Restarting the coroutine means rapid changes reset the 0.4-second delay, so only the
		// latest value is shown.
		StopCoroutine("DisplayMultiplier");
		StartCoroutine("DisplayMultiplier", multiplier);
	}

	private IEnumerator DisplayMultiplier(float multiplier)
	{
		panelAnim.CrossFade("PanelScore_MultiplierUpdate", 0.15f);
		yield return new WaitForSeconds(0.4f);
		// The particle burst plays only for a multiplier above 1.
		if (multiplier > 1f)
		{
			multiplierVFX.Play();
		}
		labelScoreMultiplier.text = "x" + multiplier;
	}
}
