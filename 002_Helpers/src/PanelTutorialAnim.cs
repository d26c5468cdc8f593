/*
 * Steps the player through a sequence of tutorial animations, each with a localized caption and a
 * row of page dots. ShowAnim resets to the first entry, places one dot per entry and sets which of
 * next, previous and close are visible. Next and previous move the index and toggle those buttons.
 * UpdateCurrentAnim then highlights the current dot, sets the caption and plays the matching
 * animation. Close hands the panel back to UIManager.
 */
using UnityEngine;

public class PanelTutorialAnim : _PanelBase
{
	public	TutorialAnimObject	animObj;
	
	public	UILabel		labelInfo;
	public	UISprite[]	spriteDots;
	public	const float	WIDTH_DOT = 75f;
	
	public	GameObject	buttonNext;
	public	GameObject	buttonPrev;
	public	GameObject	buttonClose;
	public	UISprite	spriteBackground;
	
	int	animIndex;
	/// <summary>
	/// animNames and animText are read with the same animIndex, so they are expected to line up
	/// entry for entry.
	/// </summary>
	TutorialAnim	tutorialAnim;
	
	//-------------------------------------------------------------- START / UPDATE
	
	public override void  InitializePanel()
	{
		spriteBackground.width = (int)UIManager.RelativeSize.x+50;
		spriteBackground.height = (int)UIManager.RelativeSize.y+50;
		spriteBackground = null;
	}
	
	//------------------------------------------------------------------------------
	public void ShowAnim(TutorialAnim anim)
	{
		animIndex = 0;
		buttonClose.transform.localScale = Vector3.one * 0.9f;
		tutorialAnim = anim;
		
		int	animCount = anim.animNames.Length;
		if (animCount>1)
		{
			// Centres the dots on x = 0 using integer division. With 3 entries, dotX = -75, giving
			// dots at -75, 0 and 75. With 4 entries, dotX = -112.5, giving dots at -112.5, -37.5,
			// 37.5 and 112.5.
			float	dotX = -PanelTutorialAnim.WIDTH_DOT*(animCount/2-(animCount%2==0 ? 0.5f : 0));
			for (int i=0;i<spriteDots.Length;i++)
			{
				if (i>=animCount)
					spriteDots[i].enabled = false;
				else
				{
					spriteDots[i].enabled = true;
					spriteDots[i].cachedTransform.localPosition = new Vector3(dotX+(PanelTutorialAnim.WIDTH_DOT*i), -280, 0);
				}
			}
			
			buttonNext.SetActive(true);
			buttonPrev.SetActive(false);
			buttonClose.SetActive(false);
		}
		else
		{
			// A single entry gets no dots and shows only the close button.
			foreach (UISprite sprite in spriteDots)
				sprite.enabled = false;
			
			buttonNext.SetActive(false);
			buttonPrev.SetActive(false);
			buttonClose.SetActive(true);
		}
		
		// -1 makes UpdateCurrentAnim reset every dot rather than only the one being left.
		UpdateCurrentAnim(-1);
	}
	
	//------------------------------------------------------------------------------
	void	UpdateCurrentAnim(int prevIndex)
	{
		// The dot being left gets the plain sprite and tweens back to scale 1 over 0.25 s. The
		// current dot gets the filled sprite and grows to 1.25.
		if (prevIndex!=-1)
		{
			spriteDots[prevIndex].spriteName = "UI_Tutorial_Circle_02";
			TweenScale.Begin(spriteDots[prevIndex].gameObject, 0.25f, Vector3.one);
		}
		else
		{
			foreach (UISprite sprite in spriteDots)
			{
				sprite.spriteName = "UI_Tutorial_Circle_02";
				sprite.cachedTransform.localScale = Vector3.one;
			}
		}
		
		spriteDots[animIndex].spriteName = "UI_Tutorial_Circle_01";
		TweenScale.Begin(spriteDots[animIndex].gameObject, 0.25f, Vector3.one*1.25f);
		
		labelInfo.text = Localization.Get(tutorialAnim.animText[animIndex]);
		animObj.PlayAnim("PanelTutorialAnim_"+tutorialAnim.animNames[animIndex]);
	}
	
	//-------------------------------------------------------------- UI CALLBACKS
	
	void	OnButton_Next()
	{
		if (InTransition)
			return;
		
		int	prevIndex = animIndex;
		animIndex++;
		
		// On reaching the last index, next is swapped for close, which pulses between its starting
		// 0.9 scale and 1.
		if (animIndex >= tutorialAnim.animNames.Length-1)
		{
			buttonNext.SetActive(false);
			buttonClose.SetActive(true);
			TweenScale buttonScale = TweenScale.Begin(buttonClose, 0.5f, Vector3.one);
			buttonScale.style = UITweener.Style.PingPong;
		}
		
		if (!buttonPrev.activeSelf)
			buttonPrev.SetActive(true);
		
		UpdateCurrentAnim(prevIndex);
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1.0f);
	}
	void	OnButton_Previous()
	{
		if (InTransition)
			return;
		
		int	prevIndex = animIndex;
		animIndex--;
		
		if (animIndex <= 0)
			buttonPrev.SetActive(false);
		
		if (!buttonNext.activeSelf)
		{
			buttonNext.SetActive(true);
			// Close goes back to 0.9 so its pulse starts from the same size the next time it
			// appears.
			buttonClose.transform.localScale = Vector3.one * 0.9f;
			buttonClose.SetActive(false);
		}
		
		UpdateCurrentAnim(prevIndex);
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1.0f);
	}
	void	OnButton_Close()
	{
		if (InTransition)
			return;
		
		UIManager.Instance.HideTutorialAnim();
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back", false, 1.0f);
	}
}
