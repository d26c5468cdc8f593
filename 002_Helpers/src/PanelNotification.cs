/*
 * Shows the player's saved messages as a scrolling mail list beside a content pane.
 * NotificationData holds one message and converts to and from a seven-field comma-separated
 * string. InitializePanel lays out the list and pane from the screen width, then builds a fixed
 * pool of NOTIFICATION_MAX slots once. PrepareEnablePanel rebinds those slots to
 * GameManager.SaveData.Notifications on each show. Selecting a slot fills the pane, marks the
 * message read and saves. The Close button opens a popup whose callback deletes the entry and
 * refreshes. Button actions are swapped by name through UIButtonMessage.functionName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Helpers;

public class NotificationData
{
	// Public Types
	public enum NotificationType
	{
		/// <summary>
		/// ToString writes the numeric value of the type, and Enum.Parse reads it back.
		/// </summary>
		TUTORIAL = 0,
		CHEAT,
		HENCHMEN_1,
		HENCHMEN_2,
		MASTERMIND_1,
		MASTERMIND_2,
		MASTERMIND_ALT
	}
	
	// Public Declarations
	// Data
	public NotificationType type;
	
	public string messageKey;
	
	public string messagePreview;
	public string messageBody;
	
	public string messageTitle;
	public string messageContent;
	
	public bool messageRead;
	
	
	// Contructors
	public NotificationData()
	{
		type = NotificationType.TUTORIAL;
		
		messageKey     = String.Empty;
		messagePreview = String.Empty;
		messageBody    = String.Empty;
		messageTitle   = String.Empty;
		messageContent = String.Empty;
		
		messageRead = false;
	}
	
	public NotificationData (NotificationType notifType, string key, string title, string prev, string body, string content)
	{
		type           = notifType;
		
		messageKey     = key;
		
		messagePreview = prev;
		messageBody    = body;
		
		messageTitle   = title;
		messageContent = content;
		
		messageRead = false;
	}
	
	/// <summary>
	/// Expects exactly six commas in the order type, key, preview, body, title, content, read. For
	/// example, "2,k,p,b,t,c,False" gives HENCHMEN_1, key "k" and unread. Because commas are
	/// counted, no field may contain one.
	/// </summary>
	public NotificationData(string parseString)
	{
		type = NotificationType.TUTORIAL;
		
		messageKey     = String.Empty;
		messagePreview = String.Empty;
		messageBody    = String.Empty;
		messageTitle   = String.Empty;
		messageContent = String.Empty;
		
		messageRead = false;
		
		//Check if parseString is valid
		if(parseString.Count(c => c == ',') == 6)
		{
			int index0 = parseString.IndexOf(',');
			int index1 = parseString.IndexOf(',',index0+1);
			int index2 = parseString.IndexOf(',',index1+1);
			int index3 = parseString.IndexOf(',',index2+1);
			int index4 = parseString.IndexOf(',',index3+1);
			int index5 = parseString.IndexOf(',',index4+1);
			
			// Accepts a member name or a number. Text that is neither makes Enum.Parse throw.
			type = (NotificationType)Enum.Parse(typeof(NotificationType),parseString.Substring(0,index0));
			messageKey     = parseString.Substring(index0+1,index1-(index0+1));
			
			messagePreview = parseString.Substring(index1+1,index2-(index1+1));
			messageBody    = parseString.Substring(index2+1,index3-(index2+1));
			
			messageTitle   = parseString.Substring(index3+1,index4-(index3+1));
			messageContent = parseString.Substring(index4+1,index5-(index4+1));
			
			// The read flag is everything after the sixth comma. bool.Parse takes "True" or
			// "False" in any letter case.
			messageRead    = bool.Parse(parseString.Substring(index5+1,parseString.Length-(index5+1)));
		}
		else
		{
			Debug.LogError("Invalid string found for parsing NotificationData! parseString="+parseString);
		}
	}
	
	// Public Methods
	public override string ToString ()
	{
		// Field order matches the parsing constructor, so its output parses back into the same
		// values.
		return String.Format("{0},{1},{2},{3},{4},{5},{6}",(int)type,messageKey,messagePreview,messageBody,messageTitle,messageContent,messageRead);
	}
	
	public string DebugToString()
	{
		// Leaves out the key and the read flag.
		return "Notification: "+type+" @@@ "+messageTitle+" @@@ "+messagePreview+" @@@ "+messageBody+" @@@ "+messageContent;
	}
}

public class PanelNotification : _PanelBase 
{
	// Constants
	public const float CLIP_OFFSET = 2.0f;
	public const float WIDTH_MAIL  = 0.525f;
	/// <summary>
	/// Together with WIDTH_MAIL these fractions cover the full width, so the list and pane meet
	/// with no gap.
	/// </summary>
	public const float WIDTH_CONTENT= 0.475f;
	/// <summary>
	/// Fixed width in UI units reserved for the sender picture.
	/// </summary>
	public const float WIDTH_PICTURE=125.0f;
	
	/// <summary>
	/// Slots 0 through 7 are always visible. After that, only one empty slot past the last message
	/// stays visible.
	/// </summary>
	public const int NOTIFICATION_MIN = 7;
	public const int NOTIFICATION_MAX = 30;
	
	// Public Declarations	
	// UI Stuff
	public UIPanel mailPanel;
	public UIGrid mailGrid;
	public UILabel labelNotificationEmpty;
	public UILabel labelNotificationTitle;
	public UILabel labelNotificationBody;
	public UISprite spriteBackgroundMail;
	public UISprite spriteBackgroundContent;
	public UISprite spriteBackgroundContentTop;
	public UISprite[] spriteMarkers;
	
	// Buttons
	public UILabel labelButtonAccept;
	public UILabel labelButtonDecline;
	public UISprite spritePicture;
	
	public GameObject buttonAccept;
	public GameObject buttonDecline;
	
	public Transform markerObjs;
	public Transform titleObjs;
	public Transform mailObjs;
	public Transform contentObjs;
	
	// Private Declarations
	private int _mailWidth;
	
	/// <summary>
	/// The index of a slot in this pool matches the index of its message in the save list.
	/// </summary>
	private List<NotificationObject> notificationObjs;
	/// <summary>
	/// Null means nothing is selected. SelectNotification relies on this to decide between
	/// unhighlighting the previous slot and showing the markers.
	/// </summary>
	private NotificationObject selectedNotification;
	
	public PanelNotification(){}
	
	// Inherited Methods
	public override void InitializePanel()
	{
		Vector3 temp;
		// For a truncated width of 1280, wMail is 672 and wCont is 608.
		float width  = (int)UIManager.RelativeSize.x;
		float wMail  = width*WIDTH_MAIL;
		float wCont  = width*WIDTH_CONTENT;
		
		//Position MailPanel		
		temp = mailObjs.localPosition;
		// Puts the list's left edge on the screen's left edge: -640 + 674/2 = -303.
		temp.x = (-width/2.0f) + (wMail+CLIP_OFFSET)/2.0f;
		mailObjs.localPosition = temp;
		mailObjs = null;
		
		temp = contentObjs.localPosition;
		// Puts the pane's right edge on the screen's right edge: 640 - 304 = 336.
		temp.x = (width/2.0f) - (wCont/2.0f);
		contentObjs.localPosition = temp;
		contentObjs = null;
		
		Vector4 clip = mailPanel.baseClipRegion;
		clip.z = wMail+CLIP_OFFSET;
		mailPanel.baseClipRegion = clip;
		temp = mailGrid.transform.localPosition;
		// The grid starts at the left edge of the mail area, -336 for the example width.
		temp.x = -wMail/2.0f;
		mailGrid.transform.localPosition = temp;
		
		// The mail background is 50 units wider than the list.
		spriteBackgroundMail.width = (int)wMail + 50;
		spriteBackgroundMail = null;
		
		temp = spriteBackgroundContent.cachedTransform.localPosition;
		temp.x = wCont/2.0f;
		spriteBackgroundContent.cachedTransform.localPosition = temp;
		
		// The top sprite shares the content background's position but is 15 units narrower.
		spriteBackgroundContentTop.cachedTransform.localPosition = temp;
		
		spriteBackgroundContent.width = (int)wCont;
		spriteBackgroundContentTop.width = (int)wCont - 15;
		spriteBackgroundContent = null;
		spriteBackgroundContentTop = null;
		
		temp = labelNotificationTitle.cachedTransform.localPosition;
		temp.x = WIDTH_PICTURE/2.0f;
		labelNotificationTitle.cachedTransform.localPosition = temp;
		
		temp = spritePicture.cachedTransform.parent.localPosition;
		// Places the picture 20 units in from the pane's left edge: -304 + 62.5 + 20 = -221.5.
		temp.x = -wCont/2.0f + WIDTH_PICTURE/2.0f + 20.0f;
		spritePicture.cachedTransform.parent.localPosition = temp;
		
		// The title fills the pane width minus the picture and a 10-unit gap: 473 for the example.
		labelNotificationTitle.width = (int)(wCont - WIDTH_PICTURE - 10.0f);
		
		temp = labelNotificationBody.cachedTransform.localPosition;
		temp.x = -wCont/2.0f + 35.0f;
		labelNotificationBody.cachedTransform.localPosition = temp;
		
		// spriteMarkers needs at least four entries. They frame a slot wMail wide at x 20 and
		// wMail-20, and y ±38.75.
		spriteMarkers[0].cachedTransform.localPosition = new Vector3(20.0f,38.75f,0.0f);
		spriteMarkers[1].cachedTransform.localPosition = new Vector3(wMail-20.0f,38.75f,0.0f);
		spriteMarkers[2].cachedTransform.localPosition = new Vector3(20.0f,-38.75f,0.0f);
		spriteMarkers[3].cachedTransform.localPosition = new Vector3(wMail-20.0f,-38.75f,0.0f);
		spriteMarkers = null;
		
		// Must be set before LoadNotifications, which passes it to every slot.
		_mailWidth = (int)wMail;
		
		LoadNotifications();
	}
	
	public override void PrepareEnablePanel(bool instant)
	{
		// Rebinds slots on every show, so messages added or removed since the last show are picked
		// up.
		RefreshNotifications();
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Transition",false,1.0f);
	}
	
	public override void PrepareDisablePanel(bool instant)
	{
		selectedNotification = null;
		//Update main menu UI if needed
		UIManager.Instance.UpdateNotifications();
	}
	
	// Private Methods
	private void LoadNotifications()
	{
		// Every slot is instantiated from this one prefab.
		GameObject prefab = Resources.Load("Prefabs/UI/Notifications/NotificationObject",typeof(GameObject)) as GameObject;
		GameObject go = null;
		notificationObjs = new List<NotificationObject>();
		
		UIScrollView sv = mailPanel.GetComponent<UIScrollView>();
		
		List<NotificationData> data = GameManager.SaveData.Notifications;
		// Always creates NOTIFICATION_MAX slots, however many messages are saved.
		for(int i=0; i<NOTIFICATION_MAX; i++)
		{
			//Add and initialize the new object
			go = NGUITools.AddChild(mailGrid.gameObject,prefab);
			// Pads indices below 10 with a zero, such as "05_Notification", so the names sort in
			// index order.
			go.name = (i < 10 ? "0"+i : i.ToString())+"_Notification";
			
			NotificationObject notObj = go.GetComponent<NotificationObject>();
			// Slots past the saved list get null data but still receive their index.
			notObj.Initialize(this, sv, i < data.Count ? data[i] : null, _mailWidth, i);
			
			notificationObjs.Add(notObj);
		}
		
		//If it's a new count, hide the extra objects
		for(int i=data.Count; i<NOTIFICATION_MAX; i++)
		{
			// With 3 messages, slots 3 to 7 stay visible and empty, and 8 to 29 are hidden. With
			// 10 messages, slot 10 stays empty and 11 onward are hidden.
			if(i > NOTIFICATION_MIN && i > data.Count)
			{
				//Hide Extra Objects
				notificationObjs[i].gameObject.SetActive(false);
			}
		}
		
		labelNotificationEmpty.enabled = data.Count <= 0;
		mailGrid.Reposition();
		// Opens with no selection, showing the introductory text.
		SelectNotification(null);
	}
	
	private void RefreshNotifications()
	{
		List<NotificationData> notifications = GameManager.SaveData.Notifications;
		// Messages past NOTIFICATION_MAX are not bound to any slot.
		for(int i=0; i<notifications.Count && i<NOTIFICATION_MAX; i++)
			notificationObjs[i].Reinit(notifications[i]);
		
		// Uses the same hide rule as LoadNotifications. The slots that stay visible are cleared
		// with null data.
		for(int i=notifications.Count; i<NOTIFICATION_MAX; i++)
		{
			if(i > NOTIFICATION_MIN && i > notifications.Count)
			{
				//Hide Extra Objects
				notificationObjs[i].gameObject.SetActive(false);
			}
			else
				notificationObjs[i].Reinit(null);
		}
		
		labelNotificationEmpty.enabled = notifications.Count <= 0;
		mailGrid.Reposition();
		SelectNotification(null);
	}
	
	/// <summary>
	/// A function name is replaced only when its button is shown and the name is non-empty.
	/// Otherwise the previous target stays.
	/// </summary>
	private void ShowButtons(bool accept, bool decline, string func1, string func2)
	{
		buttonAccept.SetActive(accept);
		buttonDecline.SetActive(decline);
		
		//Change function names
		if(accept && func1 != String.Empty)
			buttonAccept.GetComponent<UIButtonMessage>().functionName = func1;
		if(decline && func2 != String.Empty)
			buttonDecline.GetComponent<UIButtonMessage>().functionName = func2;
		
		//Reposition accepted buttons
		buttonAccept.transform.localPosition  = new Vector3(7.5f, accept && decline ? -163.0f : -285.0f, 0.0f);
		buttonDecline.transform.localPosition = new Vector3(7.5f, accept && decline ? -285.0f : -285.0f, 0.0f);
	}
	
	private string GetPicture(NotificationData.NotificationType type)
	{
		switch(type)
		{
		case NotificationData.NotificationType.HENCHMEN_1  : return "UI_Notifications_Henchman_01";
		case NotificationData.NotificationType.HENCHMEN_2  : return "UI_Notifications_Henchman_02";
		case NotificationData.NotificationType.MASTERMIND_1: return "UI_Notifications_Mastermind_01";
		case NotificationData.NotificationType.MASTERMIND_2: return "UI_Notifications_Mastermind_02";
		case NotificationData.NotificationType.MASTERMIND_ALT: return "UI_Notifications_CyborgLincoln_01";
		case NotificationData.NotificationType.TUTORIAL    : return "UI_Notifications_Val_01";
		case NotificationData.NotificationType.CHEAT	   : return "UI_Notifications_CyborgLincoln_02";
		// Used for type values that none of the cases match.
		default : return "UI_Notifications_Ava_01";
		}
	}
	
	private void SelectNotification(NotificationObject notObj)
	{
		// With no selection, the pane shows the tutorial intro. The body key depends on whether
		// any messages are saved.
		if(notObj == null)
		{
			//Historical notification slots
			labelNotificationTitle.text = Localization.Get("NotifTutorialTitle");
			labelNotificationBody.text = Localization.Get(GameManager.SaveData.Notifications.Count > 0 ? "NotifTutorialBodySelect" : "NotifTutorialBodyEmpty");
			ShowButtons(false, false, String.Empty, String.Empty);
			spritePicture.spriteName = GetPicture(NotificationData.NotificationType.TUTORIAL);
			markerObjs.gameObject.SetActive(false);
			
			selectedNotification = null;
			return;
		}
		else
		{
			NotificationData data = notObj.Data;
			
			labelNotificationTitle.text = Localization.Get(data.messageTitle);
			labelNotificationBody.text = Localization.Get(data.messageBody);
			spritePicture.spriteName = GetPicture(data.type);
			
			// CHEAT shows no buttons and a taller body. TUTORIAL shows a View button bound to
			// OnButton_Tutorial. All other types show only a Close button bound to OnButton_Close.
			if(data.type == NotificationData.NotificationType.CHEAT)
			{
				labelButtonAccept.text = String.Empty;
				labelNotificationBody.height = 540;
				
				ShowButtons(false, false, String.Empty, String.Empty);
			}
			else if(data.type == NotificationData.NotificationType.TUTORIAL)
			{
				labelButtonAccept.text  = Localization.Get("NotificationButtonView");
				labelNotificationBody.height = 425;
				
				ShowButtons(true, false, "OnButton_Tutorial", String.Empty);
			}
			else if(data.messageContent == String.Empty)
			{
				labelButtonAccept.text = String.Empty;
				labelButtonDecline.text = Localization.Get("NotificationButtonClose");
				labelNotificationBody.height = 425;
				
				ShowButtons(false, true, String.Empty, "OnButton_Close");
			}
			else
			{
				labelButtonDecline.text = Localization.Get("NotificationButtonClose");
				labelNotificationBody.height = 425;
				
				ShowButtons(false, true, String.Empty, "OnButton_Close");
			}
			
			// The first selection turns the markers on. Later selections only unhighlight the
			// previous slot.
			if(selectedNotification != null)
				selectedNotification.Highlight(false);
			else
				markerObjs.gameObject.SetActive(true);
				
			selectedNotification = notObj;
			selectedNotification.Highlight(true);
			
			// The first view marks the slot's data read and writes the flag into the save list at
			// the slot's Index, then saves. This relies on slot index matching list position.
			if(selectedNotification.Data.messageRead == false)
			{
				selectedNotification.Data.messageRead = true;
				selectedNotification.Refresh();
				
				GameManager.SaveData.Notifications[selectedNotification.Index].messageRead = true;
				GameManager.SaveData.Save();
			}
			
			// Reparenting the markers to the slot's centre makes them move with that slot.
			markerObjs.parent = selectedNotification.Center;
			markerObjs.localPosition = Vector3.zero;
		}
	}
	
	// Popup callback
	private void OnPopup_Close(bool success)
	{
		//Delete Notification
		if(success && selectedNotification.Index < GameManager.SaveData.Notifications.Count)
		{
			//Remove the item from the data
			GameManager.SaveData.Notifications.RemoveAt(selectedNotification.Index);
			// Removing an entry shifts later messages down one index. RefreshNotifications rebinds
			// the slots to match and clears the selection.
			GameManager.SaveData.Save();
			
			//Refresh display
			RefreshNotifications();
		}
	}
	
	// NGUI Event Handlers
	private void OnButton_Select(GameObject go)
	{		
		// The event comes from a child button, so the slot component is read from its parent.
		NotificationObject notObj = go.transform.parent.GetComponent<NotificationObject>();
		
		//Prevent repeat selection
		if(notObj == selectedNotification || notObj.Data == null)
			return;
		
		// Reselecting the current slot or pressing an empty slot returned early above.
		SelectNotification(notObj);
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Gadget_Touch",false,1.0f);
	}
	
	private void OnButton_Close()
	{
		if(selectedNotification != null)
		{
			// OnPopup_Close runs with the popup result. Nothing is deleted unless it reports
			// success.
			UIManager.Instance.ShowPopup (PanelPopup.PopupType.INFO,"PopupNotificationTitle","PopupNotificationInfo",OnPopup_Close);
		}
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Button_Confirm",false,1.0f);
	}
	
	private void OnButton_Tutorial()
	{
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Button_Confirm",false,1.0f);
		// The movie is played from a coroutine so playback can be waited on.
		StartCoroutine("DelayedTutorial");
	}
	
	private IEnumerator DelayedTutorial()
	{		
		//Play the movie file
		UIManager.Instance.ShowConnecting(true, String.Empty);
		
		// The message content names the movie file without its extension.
		string dpath = selectedNotification.Data.messageContent+".mp4";
		// Waits for playback, then one more frame, before hiding the connecting overlay.
		yield return StartCoroutine( Functions.PlayMovie(dpath) );
		yield return 0;
		
		UIManager.Instance.ShowConnecting(false, String.Empty);
	}
}
