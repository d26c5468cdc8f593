/*
 * Runs a shared popup window. ShowPopup stores the type, resolves title, body and extra text
 * through localization, picks a picture by type and, when given a callback, shows the accept
 * button and shrinks the body. Accept invokes the callback with true and close with false; either
 * way it is then cleared and the popup is hidden through UIManager. InitializePanel sizes the
 * background and its collider to the screen.
 */
using UnityEngine;

public class PanelPopup : _PanelBase
{
	public enum PopupType
	{
		NULL,

		CURRENCY,
		CURRENCY_EARNED,
		ENERGY,
		GADGET,
		INFO,
		INFO_LEVEL,
		INFO_MAP,
		LEVEL_QUIT
	}

	public delegate void PopupCallback (bool accept);



	public UILabel labelInfo;
	public UILabel labelInfoExtra;
	public UILabel labelTitle;
	
	public UISprite spriteBackground;
	public UISprite spritePicture;
	public UISprite spriteTab;
	
	public GameObject buttonAccept;
	
	PopupType _popupType;
	/// <summary>
	/// Held only from ShowPopup until the next accept or close.
	/// </summary>
	PopupCallback _callback;



	string GetPopupTitle ()
	{
		switch (_popupType)
		{
			case PopupType.CURRENCY_EARNED:	return "PopupCurrencyEarnedTitle";
			case PopupType.ENERGY:			return "PopupEnergyTitle";
			// Built from the world index, e.g. world 2 gives the key "LevelName2".
			case PopupType.INFO_LEVEL:		return "LevelName" + GameManager.PersistentData.CurrentWorldIndex;
			case PopupType.GADGET:			return "PopupGadgetTitle";
			case PopupType.LEVEL_QUIT:		return "PopupQuitTitle";
			// Types without a title key, such as INFO, fall back to a "!!"-prefixed key.
			default:						return "!!PopupTitle" + _popupType;
		}
	}

	string GetPopupInfoExtra ()
	{
		switch (_popupType)
		{
			case PopupType.CURRENCY_EARNED:	return "PopupCurrencyEarnedInfo2";
			case PopupType.INFO_LEVEL:		return "PopupLevelInfo2";
			case PopupType.GADGET:			return string.Empty;
			case PopupType.LEVEL_QUIT:		return "PopupQuitInfo2";
			default:						return string.Empty;
		}
	}

	public string GetPopupPicture ()
	{
		switch (_popupType)
		{
			case PopupType.CURRENCY:
			case PopupType.CURRENCY_EARNED:	return "UI_Story_Currency";
			case PopupType.ENERGY:			return "UI_Story_Energy";
			case PopupType.INFO:			return "UI_Story_Information";
			case PopupType.INFO_LEVEL:
			// World index 0 maps to picture number 1, e.g. "UI_Story_Photo_1".
			case PopupType.LEVEL_QUIT:		return "UI_Story_Photo_" + (GameManager.PersistentData.CurrentWorldIndex + 1);
			case PopupType.GADGET:			return "UI_Story_Gadget";
			default:						return string.Empty;
		}
	}



	public override void InitializePanel()
	{
		// Resize elements.
		float width = UIManager.RelativeSize.x;
		float height = UIManager.RelativeSize.y;
		
		spriteBackground.width = (int)width + 10;
		spriteBackground.height = (int)height + 10;
		
		// Brings the collider in line with the enlarged background.
		spriteBackground.ResizeCollider();
	}
	
	/// <summary>
	/// Sets up the popup window with the specified text keys.  
	/// </summary>
	/// <param name="titleKey">The localization key used to show the title text.  A blank title will use the default by PopupType, or the string "!!..." if not found.</param>
	/// <param name="infoKey">The localization key used to show the body text.</param>
	public void ShowPopup (PopupType type, string titleKey, string infoKey, PopupCallback callback = null)
	{
		// Set first because the default title, extra text and picture lookups below read it.
		_popupType = type;
		
		// Show text.
		labelTitle.text = Localization.Get((titleKey != string.Empty) ? titleKey : GetPopupTitle());
		labelInfo.text = Localization.Get(infoKey);

		string tempInfo = GetPopupInfoExtra();
		// Only a non-empty extra key is localized; otherwise the extra label is cleared.
		labelInfoExtra.text = (tempInfo != string.Empty) ? Localization.Get(tempInfo) : string.Empty;
		
		// The tab stretches to the title's width plus 70.
		spriteTab.width = labelTitle.width + 70;
		
		spritePicture.spriteName = GetPopupPicture();
		
		// Adjust info text if unique data is required.
		switch (type)
		{
			// Show extra conditions.
			case PopupType.CURRENCY_EARNED:
			{
				// The earned hard currency amount is appended only once the firstCurrencyEarned
				// preference exists.
				labelInfo.text += (!PlayerPrefs.HasKey("firstCurrencyEarned")) ? string.Empty : " " + GameManager.PersistentData.HardCurrencyEarned;
				// Badges left until the next multiple of ten: a total of 23 gives 7, and 30 gives
				// 10.
				labelInfoExtra.text += (10 - GameManager.SaveData.BadgeTotal % 10) + " " + Localization.Get("UnitsBadges");
				break;
			}
		}
		
		// Set up any buttons.
		if (callback != null)
		{
			// Scale upper window.
			labelInfo.height = 210;
			
			// Enable buttons.
			buttonAccept.SetActive(true);
			
			_callback = callback;
		}
		else
		{
			// Scale upper window.
			labelInfo.height = 353;

			// Disable buttons.
			buttonAccept.SetActive(false);

			_callback = null;
		}
	}
	
	
	
	
	public void OnButton_Override (bool accept)
	{
		if (accept)
		{
			OnButton_Accept();
		}
		else
		{
			OnButton_Close();
		}
	}
	
	
	void OnButton_Accept ()
	{
		if (_callback != null) _callback(true);
		// Cleared after the call so a second press cannot invoke it again.
		_callback = null;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false);
		UIManager.Instance.HidePopup(true);
	}
	
	void OnButton_Close ()
	{
		if (_callback != null) _callback(false);
		_callback = null;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back", false);
		UIManager.Instance.HidePopup(true);
	}
}
