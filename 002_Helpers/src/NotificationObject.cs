/*
 * Draws one row of a notification list. The mail icon's color depends on the message type, and it
 * shows open or closed by whether the message was read; next to it sit a localized preview and a
 * background that alternates color by row index. Initialize sets the width, scroll view and click
 * target once and stores the index and data. Reinit swaps in new data while keeping the index,
 * Refresh redraws only the mail icon from the stored data, and Highlight scales the preview and
 * recolors the background.
 */
using UnityEngine;

public class NotificationObject : MonoBehaviour {
	public UILabel labelPreview;
	public UISprite spriteMail;
	public UISprite spriteBackground;
	
	private int _index;
	private NotificationData _data;
	
	public int Index {
		get{return _index;}
	}
	
	public Transform Center {
		get{return spriteBackground.cachedTransform;}
	}
	
	public NotificationData Data {
		get{return _data;}
	}

	/// <summary>
	/// Types not listed fall back to the blue sprite used for TUTORIAL.
	/// </summary>
	private string GetMailSprite(NotificationData.NotificationType type, bool opened = false) {
		switch(type) {
		case NotificationData.NotificationType.TUTORIAL:
			return opened ? "UI_Mail_Blue_Open" : "UI_Mail_Blue";
		case NotificationData.NotificationType.HENCHMEN_1:
		case NotificationData.NotificationType.HENCHMEN_2:
			return opened ? "UI_Mail_Purple_Open" : "UI_Mail_Purple";
		case NotificationData.NotificationType.MASTERMIND_1:
		case NotificationData.NotificationType.MASTERMIND_2:
			return opened ? "UI_Mail_Yellow_Open" : "UI_Mail_Yellow";
		case NotificationData.NotificationType.CHEAT:
		case NotificationData.NotificationType.MASTERMIND_ALT:
			return opened ? "UI_Mail_Red_Open" : "UI_Mail_Red";
		default:
			return opened ? "UI_Mail_Blue_Open" : "UI_Mail_Blue";
		}
	}
	
	private Color GetBackgroundColor(int index) {
		// Even rows get the darker orange and odd rows the lighter one, so neighbouring rows
		// differ.
		if(index % 2 == 0) {
			return new Color(0.859f, 0.467f, 0.122f, 1f);
		}
		return new Color(0.968f, 0.573f, 0.122f, 1f);
	}
		
	public void Initialize(PanelNotification panel, UIScrollView scroll, NotificationData data, int width, int i) {
		if(data != null) {
			spriteMail.enabled = true;
			labelPreview.enabled = true;
			
			labelPreview.text = Localization.Get(data.messagePreview);
			// The preview is 150 narrower than the row, so a 600-wide row gives a 450-wide
			// preview.
			labelPreview.width = width - 150;
			
			spriteMail.spriteName = GetMailSprite(data.type, data.messageRead);
			spriteMail.MakePixelPerfect();
			
			if(UIManager.AtlasSD) {
				// Runs after MakePixelPerfect, which resets the scale, so the doubling never adds
				// up across calls.
				spriteMail.cachedTransform.localScale = spriteMail.cachedTransform.localScale * 2.0f;
			}
		}
		else {
			// A null entry still gets its background, index and click wiring below, just with no
			// icon or text.
			spriteMail.enabled = false;
			labelPreview.enabled = false;
		}
		
		spriteBackground.width = width;
		spriteBackground.GetComponent<UIDragScrollView>().scrollView = scroll;
		// Clicks on the background are sent to the panel that built this row.
		spriteBackground.GetComponent<UIButtonMessage>().target = panel.gameObject;
		spriteBackground.color = GetBackgroundColor(i);
		_index = i;
		_data = data;
	}
	
	/// <summary>
	/// Keeps the index from Initialize, so the row keeps its alternating color; width and wiring
	/// are also left as they were.
	/// </summary>
	public void Reinit(NotificationData data) {	
		if(data != null) {
			spriteMail.enabled = true;
			labelPreview.enabled = true;
			
			labelPreview.text = Localization.Get(data.messagePreview);
			
			spriteMail.spriteName = GetMailSprite(data.type, data.messageRead);
			spriteMail.MakePixelPerfect();
			
			if(UIManager.AtlasSD) {
				spriteMail.cachedTransform.localScale = spriteMail.cachedTransform.localScale * 2.0f;
			}
		}
		else {
			spriteMail.enabled = false;
			labelPreview.enabled = false;
		}
		
		spriteBackground.color = GetBackgroundColor(_index);
		_data = data;
	}
	
	public void Refresh() {
		// Needs non-null data stored by Initialize or Reinit, since it reads the type and read
		// flag directly.
		spriteMail.spriteName = GetMailSprite(_data.type, _data.messageRead);
		spriteMail.MakePixelPerfect();
		
		//correct for losing the "half-size"
		if(UIManager.AtlasSD) {
			spriteMail.cachedTransform.localScale = spriteMail.cachedTransform.localScale * 2.0f;
		}
	}
	
	public void Highlight(bool highlight) {
		TweenScale.Begin(labelPreview.gameObject, 0.05f, highlight ? Vector3.one * 1.1f : Vector3.one);
		// Unhighlighting always returns to the index color.
		spriteBackground.color = highlight ? new Color(0.012f, 0.592f, 0.996f, 1f) : GetBackgroundColor(_index);
	}
}
