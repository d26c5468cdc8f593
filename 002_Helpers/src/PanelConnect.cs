/*
 * Shows a connecting indicator: a row of sprites lit one at a time, stepping every half second,
 * plus an optional pulsing text line. Enabling the panel lights only the first sprite and hides
 * the label. ShowConnecting sets the text and starts the stepping. Disabling stops all coroutines
 * and clears the text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelConnect : _PanelBase
{
	public UILabel		labelConnect;
	public UISprite[]	spriteConnect;
	public GameObject	connectObjs;
	
	public UISprite	spriteBackground;
	
	//-------------------------------------------------------------- START / UPDATE
	
	public override void InitializePanel()
	{
		spriteBackground.width = (int)UIManager.RelativeSize.x+10;
		spriteBackground.height = (int)UIManager.RelativeSize.y+10;
		spriteBackground.ResizeCollider();
		
		spriteBackground = null;
	}
	
	//------------------------------------------------------------------------------
	public override void PrepareEnablePanel(bool instant)
	{
		// Only index 0 is lit, which matches DelayedConnectAnim's starting index of 0.
		for (int i=0;i<spriteConnect.Length;i++)
			spriteConnect[i].enabled = (i==0 ? true : false);
		
		labelConnect.gameObject.SetActive(false);
	}
	
	//------------------------------------------------------------------------------
	public override void PrepareDisablePanel(bool instant)
	{
		StopAllCoroutines();
		
		labelConnect.text = string.Empty;
	}
	
	//--------------------------------------------------------------
	public void	ShowConnecting(string info)
	{
		// An empty key leaves the label blank but still starts the sprite cycle.
		if (info!=string.Empty)
		{
			labelConnect.text = Localization.Get(info);
			labelConnect.alpha = 1;
			labelConnect.gameObject.SetActive(true);
			
			// Fades alpha from 1 to 0.25 over one second and back, repeating for as long as the
			// label is shown.
			TweenAlpha.Begin(labelConnect.gameObject, 1, 0.25f).style = UITweener.Style.PingPong;
		}
		else
			labelConnect.text = string.Empty;
		
		StartCoroutine("DelayedConnectAnim");
	}
	
	//--------------------------------------------------------------
	//function DelayedConnectAnim
	IEnumerator DelayedConnectAnim()
	{
		int		index = 0;
		float	timer = 0.5f;
		
		while (true)
		{
			timer = 0.5f;
			while (timer>0)
			{
				// Counts down with NGUI's unscaled RealTime, so the cycle keeps moving while game
				// time is scaled or paused.
				timer -= RealTime.deltaTime;
				yield return 0;
			}
			
			spriteConnect[index].enabled = false;
			index++;
			// Wraps back to the first sprite, e.g. with 3 sprites the lit index goes 0, 1, 2, 0.
			if (index>=spriteConnect.Length)
				index = 0;
			spriteConnect[index].enabled = true;
		}
	}
}
