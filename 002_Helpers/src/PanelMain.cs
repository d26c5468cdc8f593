/*
 * Drives the main menu's top bar. InitializePanel splits the screen width into four side-by-side
 * sections for notifications, energy, currency and achievements. PrepareEnablePanel refreshes
 * their counters from GameManager.SaveData each time the panel is about to show. EnablePanel
 * starts a per-frame globe spin that DisablePanel stops. The button handlers ignore presses while
 * InTransition is set and play a confirm sound. They then either request a menu change and record
 * an analytics event, or open the store for a currency type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelMain : _PanelBase 
{
	// Private Declarations
	private const float WIDTH_NOTIF   = 0.175f;
	private const float WIDTH_ENERGY  = 0.225f;
	private const float WIDTH_CURRENCY= 0.235f;
	private const float WIDTH_ACH     = 0.150f;
	/// <summary>
	/// Fraction of the full width taken off before centring the sections. With 0.40, the starting
	/// offset is -0.3 of the width.
	/// </summary>
	private const float WIDTH_EDGES   = 0.40f;
	
	// UI Labels
	public UILabel labelNotifications;
	public UILabel labelEnergy;
	public UILabel labelCurrencySoft;
	
	// UI Sprites
	public UISprite spriteBackground;
	public UISprite spriteAchievements;

	public GameObject objHUB;
	public GameObject objNotifications;
	public GameObject objEnergyBar;
	public GameObject objCurrencyBar;
	public GameObject objAchievements;
	public GameObject objNotifCount;
	
	public Animation objNotifAnim;
	
	public Transform transformGlobe;
	
	// Constructor
	public PanelMain(){}
		
	// Inherited Methods
	public override void InitializePanel()
	{
		float width  = UIManager.RelativeSize.x;
		// Worked through for width 1000: innerWidth is 600 and the first offset is -300. The
		// sections then centre at -212.5, -12.5, 217.5 and 410.
		float innerWidth = width - width*WIDTH_EDGES;
		float offset = -innerWidth/2.0f;
		float section;
		
		spriteBackground.width = (int)width;
		// Moves the HUB button group to the left screen edge.
		objHUB.transform.localPosition = new Vector3(-width/2.0f, 0.0f, 0.0f);
		
		//Subtract space for the corners off each side
		
		//Position Notification Items
		section = width*WIDTH_NOTIF;
		objNotifications.transform.localPosition = new Vector3(offset+section/2.0f, 0.0f, 0.0f);
		// Each section's centre is the running offset plus half its width. The offset then moves
		// past the section to start the next one.
		offset += section;
		
		//Position Energy UI
		section = width*WIDTH_ENERGY;
		objEnergyBar.transform.localPosition = new Vector3(offset+section/2.0f, 0.0f, 0.0f);
		offset += section;
		
		//Position Currency UI
		section = width*WIDTH_CURRENCY;
		objCurrencyBar.transform.localPosition = new Vector3(offset+section/2.0f, 0.0f, 0.0f);
		offset += section;
		
		//Position Achievements UI
		section = width*WIDTH_ACH;
		objAchievements.transform.localPosition = new Vector3(offset+section/2.0f, 0.0f, 0.0f);
		
		spriteAchievements.spriteName = "UI_Achievements_GPG";
	}
	
	/// <summary>
	/// Counters are re-read before every show, so changes made on other screens appear when the
	/// panel returns.
	/// </summary>
	public override void PrepareEnablePanel(bool instant)
	{
		UpdateNotifications();
		UpdateEnergy();
		UpdateCurrency();
	}
	
	// Public Methods
	public override void EnablePanel()
	{
		// Started by name. DisablePanel's StopAllCoroutines ends it.
		StartCoroutine("RotateCorners");
	}
	
	public override void DisablePanel()
	{
		StopAllCoroutines();
	}
	
	public void UpdateCurrency()
	{
		int currencySoft = GameManager.SaveData.Coins;
		
		// Values above PanelCurrency.DISPLAY_MAX show as the cap followed by "+". The n0 format
		// adds the current culture's digit grouping.
		labelCurrencySoft.text = currencySoft > PanelCurrency.DISPLAY_MAX ? String.Format("{0:n0}",PanelCurrency.DISPLAY_MAX)+"+" : String.Format("{0:n0}",currencySoft);
	}
	
	public void UpdateEnergy()
	{
		int energy = GameManager.SaveData.Energy;
		// Same capping as currency, but without digit grouping.
		labelEnergy.text = energy > PanelEnergy.DISPLAY_MAX ? PanelEnergy.DISPLAY_MAX.ToString()+"+" : energy.ToString();
	}
	
	public void UpdateNotifications()
	{
		int number = GameManager.SaveData.NewNotifications;
		
		// A positive count shows the badge and plays the alert animation. Zero or a negative count
		// hides the badge and stops the animation.
		if(number > 0)
		{
			objNotifCount.SetActive(true);
			objNotifAnim.Play("SpyIntel_MailNotification_Alert");
		}
		else
		{
			objNotifCount.SetActive(false);
			objNotifAnim.Stop();
		}
		
		// The label still shows the raw count even when the badge object is hidden.
		labelNotifications.text = number.ToString();
	}
	
	// Coroutines
	private IEnumerator RotateCorners()
	{
		while(true)
		{
			// Turns 0.5 degrees about Y each frame, so a full turn takes 720 frames and the speed
			// follows the frame rate.
			transformGlobe.Rotate(0.0f,0.5f,0.0f);
			
			// Yielding 0 resumes the loop on the next frame.
			yield return 0;
		}
	}
	
	// NGUI Event Handlers
	private void OnButton_HUB()
	{
		//Prevent repeated presses
		if(InTransition == true)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Button_Confirm",false,1.0f);
		// The menu change is only requested. UIManager decides whether it happens.
		UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.HUB);
		
		AnalyticsManager.RecordEvent(true,"Menu Clicked", new string[] {"Menu","HUB"});
	}
	
	/// <summary>
	/// Same flow as OnButton_HUB. The analytics event labels this menu "Intel".
	/// </summary>
	private void OnButton_Notification()
	{
		//Prevent repeated presses
		if(InTransition == true)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Button_Confirm",false,1.0f);
		UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.NOTIFICATION);
		
		AnalyticsManager.RecordEvent(true,"Menu Clicked", new string[] {"Menu","Intel"});
	}
	
	private void OnButton_Achievements()
	{
		//Prevent repeated presses
		if(InTransition == true)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Button_Confirm",false,1.0f);
		UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.ACHIEVEMENTS);
		
		AnalyticsManager.RecordEvent(true,"Menu Clicked", new string[] {"Menu","Achievements"});
	}   
	
	/// <summary>
	/// Opens the store on soft currency instead of changing menu. No analytics event is recorded.
	/// </summary>
	private void OnButton_CurrencySoft()
	{
		//Prevent repeated presses
		if(InTransition == true)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Button_Confirm",false,1.0f);
		UIManager.Instance.ShowStore(Cost.CostType.CurrencySoft);
	}
	
	/// <summary>
	/// Opens the store on energy, otherwise matching OnButton_CurrencySoft.
	/// </summary>
	private void OnButton_Energy()
	{
		//Prevent repeated presses
		if(InTransition == true)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Button_Confirm",false,1.0f);
		UIManager.Instance.ShowStore(Cost.CostType.Energy);
	}
}
