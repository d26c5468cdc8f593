/*
 * Controls the intro screen's tip line. From initialization, DelayedTips keeps drawing a random
 * tip different from the last one. It shows each tip twice with up to four trailing dots added
 * half a second apart, then draws again. ShowConnecting stops the tips and blanks the line.
 * DelayedTap shows a pulsing play prompt instead and finishes once a touch is seen.
 */
using UnityEngine;
using System.Collections;

public class PanelIntro : _PanelBase
{
	const int	TIP_MAX = 7;
	const float	TIP_DELAY = 8.0f;
	const float	TIP_DELAY_SMALL = 0.5f;
	
	public	float		loadDelay;
	public	UILabel		labelTip;
	public	UITexture	textureSplash;
	
	//-------------------------------------------------------------- START / UPDATE
	public override void  InitializePanel()
	{
		StartCoroutine("DelayedTips");
	}
	
	//------------------------------------------------------------------------------
	public void UnloadIntro()
	{
		gameObject.tag = "Untagged";
		
		textureSplash.mainTexture = null;
	}
	
	//------------------------------------------------------------------------------
	public void	ShowConnecting()
	{
		StopCoroutine("DelayedTips");
		labelTip.text = string.Empty;
	}
	
	//--------------------------------------------------------------
	//	Random picker for info/tips
	IEnumerator DelayedTips()
	{
		int		lastRand = -1;
		float	timerSmall = 0;
		labelTip.cachedTransform.localScale = Vector3.one;
		while (true)
		{
			// Integer Random.Range excludes its upper bound, so tips are numbered 1 to TIP_MAX,
			// i.e. 1 to 7.
			int		randTip = Random.Range(0,TIP_MAX) + 1;
			// A repeat is redrawn within the same frame, without yielding.
			if (lastRand==randTip)
				continue;
			else
				lastRand = randTip;
			string	tip = Localization.Get("LoadMenuTip"+randTip.ToString());
			
			labelTip.pivot = UIWidget.Pivot.Center;
			labelTip.text = tip;
			labelTip.cachedTransform.localPosition = new Vector3(0,-305,0);
			labelTip.pivot = UIWidget.Pivot.Left;
			
			// Each of the two rounds appends " . " four times, 0.5 s of unscaled time apart, then
			// restores the plain tip. timerSmall starts at 0, so the first dot of the first tip
			// appears at once.
			for (int i=0;i<2;i++)
			{
				for (int j=0;j<4;j++)
				{
					while (timerSmall>0)
					{
						timerSmall -= RealTime.deltaTime;
						yield return 0;
					}
					labelTip.text += " . ";
					timerSmall = TIP_DELAY_SMALL;
				}
				labelTip.text = tip;
			}
		}
	}
	
	//--------------------------------------------------------------
	//	Pulse the play prompt until tapped
	public IEnumerator DelayedTap()
	{
		StopCoroutine("DelayedTips");
		StopCoroutine("DelayedConnect");
		
		bool	skip = false;
		labelTip.text = Localization.Get("LoadMenuTipPlay");
		labelTip.pivot = UIWidget.Pivot.Center;
		labelTip.cachedTransform.localPosition = new Vector3(0,-305,0);
		TweenScale	scaleTween = TweenScale.Begin(labelTip.gameObject, 0.5f, Vector3.one*1.2f);
		scaleTween.style = UITweener.Style.PingPong;
		
		// Polled once per frame; the coroutine ends on the first frame with any touch, so a caller
		// yielding on it resumes then.
		while (!skip)
		{
			if (Input.touchCount > 0)
				skip = true;
			yield return 0;
		}
	}
}
