/*
 * Runs the hub menu: buttons to the gadget screen, the cheats/settings screen and back to the map,
 * plus SFX and music volume sliders. Slider moves apply to AudioManager at once and set a flag,
 * and PlayerPrefs is written only when the panel is being disabled with that flag set. The gadget
 * button is dimmed and opens an info popup instead of the gadget screen until the
 * "tutorialGadgetSelect" preference key exists. Outside SD-atlas mode, decorative wire sprites are
 * placed near the screen edges and scroll downward in a loop while the panel is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelHUB : _PanelBase
{
	public UILabel			labelButtonGadget;
	public UISprite			spriteButtonGadget;
	public UISprite			spriteButtonGadgetIcon;
	
	public UIProgressBar	sliderSFX;
	public UIProgressBar	sliderMusic;
	
	public UISprite[]	spriteWires;
	
	/// <summary>
	/// Read only in InitializePanel, so a gadget unlock shows up the next time the panel is
	/// initialized.
	/// </summary>
	bool	gadgetsLocked;
	bool	volumeChanged;
	
	public UISprite	spriteBackground;
	
	//-------------------------------------------------------------- START / UPDATE
	
	public override void InitializePanel()
	{
		spriteBackground.width = (int)UIManager.RelativeSize.x+50;
		spriteBackground.height = (int)UIManager.RelativeSize.y+50;
		spriteBackground.ResizeCollider();
		
		spriteBackground = null;
		
		// Only the key's presence matters, not its stored value.
		gadgetsLocked = (!PlayerPrefs.HasKey("tutorialGadgetSelect"));
		if (gadgetsLocked)
		{
			labelButtonGadget.text = Localization.Get("HUBGadgetLocked");
			// Multiplying the colour by 0.25 also scales alpha, so alpha is set back to full to
			// darken without fading.
			labelButtonGadget.color *= 0.25f;
			labelButtonGadget.alpha = 1.0f;
			spriteButtonGadget.color *= 0.25f;
			spriteButtonGadget.alpha = 1.0f;
			spriteButtonGadgetIcon.color *= 0.25f;
			spriteButtonGadgetIcon.alpha = 1.0f;
		}
		else
			labelButtonGadget.text = Localization.Get("HUBGadget");
		
		float	relativeWidth = UIManager.RelativeSize.x/2;
		if (UIManager.AtlasSD)
		{
			// SD mode hides the whole wire group through the first sprite's parent and drops the
			// array. EnablePanel never starts DelayedScroll in that mode, so the null array is not
			// read.
			spriteWires[0].cachedTransform.parent.gameObject.SetActive(false);
			spriteWires = null;
		}
		else
		{
			for (int i=0;i<spriteWires.Length;i++)
			{
				Vector3 pos = spriteWires[i].cachedTransform.localPosition;
				// The first two wires sit 100 units in from the left edge and the rest 100 in from
				// the right. For example, a width of 1024 gives x = -412 and 412.
				pos.x = i<2 ? -relativeWidth+100 : relativeWidth-100;
				spriteWires[i].cachedTransform.localPosition = pos;
			}
		}
		
		labelButtonGadget = null;
		spriteButtonGadget = null;
		
		// Sliders start from the current AudioManager volumes.
		sliderSFX.value = AudioManager.Instance.VolumeSFX;
		sliderMusic.value = AudioManager.Instance.VolumeMusic;
	}
	
	//------------------------------------------------------------------------------
	public override void PrepareEnablePanel(bool instant)
	{
		// Reset on each opening, so only slider moves made during this visit cause a save.
		volumeChanged = false;
	}
	
	//------------------------------------------------------------------------------
	public override void EnablePanel()
	{
		if (!UIManager.AtlasSD)
			StartCoroutine("DelayedScroll");
	}
	
	//------------------------------------------------------------------------------
	public override void PrepareDisablePanel(bool instant)
	{
		if (volumeChanged)
		{
			PlayerPrefs.SetFloat("volumeSFX", sliderSFX.value);
			PlayerPrefs.SetFloat("volumeMusic", sliderMusic.value);
			PlayerPrefs.Save();
			Debug.Log("SAVING VOLUME");
			
			volumeChanged = true;
		}
	}
	
	//------------------------------------------------------------------------------
	public override void DisablePanel()
	{
		StopAllCoroutines();
	}

	//------------------------------------------------------------------------------
	IEnumerator DelayedScroll()
	{
		Vector3	speed = new Vector3(0,-30,0);
		
		// Starts the legacy animation on the wires' shared parent before the scrolling loop.
		spriteWires[0].cachedTransform.parent.animation.Play();
		while (true)
		{
			float	dt = Time.deltaTime;
			foreach (UISprite sprite in spriteWires)
			{
				Vector3 tempPos = sprite.cachedTransform.localPosition;
				tempPos += speed*dt;
				// Wires move down 30 units per second. Once one reaches y ≤ -768 it jumps up 1536,
				// so each wraps within a 1536-unit band; for example, -770 becomes 766.
				if (tempPos.y <= -768)
					tempPos.y += 1536;
				sprite.cachedTransform.localPosition = tempPos;
			}
			yield return 0;
		}
	}
	
	//------------------------------------------------------------------------------
	public void	OnSliderChange_SFX()
	{
		if (AudioManager.Instance!=null)
			AudioManager.Instance.VolumeSFX = sliderSFX.value;
		if (!volumeChanged)
			volumeChanged = true;
	}
	public void	OnSliderChange_Music()
	{
		if (AudioManager.Instance!=null)
			AudioManager.Instance.VolumeMusic = sliderMusic.value;
		if (!volumeChanged)
			volumeChanged = true;
	}
	
	//-------------------------------------------------------------- UI CALLBACKS
	
	void	OnButton_Close()
	{
		if (InTransition)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back", false, 1.0f);
		UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.MAP_MAIN);
	}
	void	OnButton_Gadget()
	{
		if (InTransition)
			return;
		
		if (gadgetsLocked)
		{
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back", false, 1.0f);
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, "PopupGadgetsLockedTitle", "PopupGadgetsLockedInfo");
			// The locked path plays the back sound and logs a separate analytics value from the
			// unlocked path.
			AnalyticsManager.RecordEvent(true, "Menu Clicked", new string[]{ "Menu", "Gadget Locked" });
		}
		else
		{
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1.0f);
			UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.GADGET);
			AnalyticsManager.RecordEvent(true, "Menu Clicked", new string[]{ "Menu", "Gadget" });
		}
	}
	void	OnButton_Settings()
	{
		if (InTransition)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1.0f);
		UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.CHEATS);
		AnalyticsManager.RecordEvent(true, "Menu Clicked", new string[]{ "Menu", "Settings" });
	}
}
