using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;

public class AchievementManager : MonoBehaviour
{
	/// <summary>
	/// In seconds, used by DelayedAuthenticateTimer.
	/// </summary>
	private const float TIME_AUTH = 10.0f; //Length of authentication processing timer
	//******************************/
	//*** Most Global Vars *******/
	//******************************/
	private static AchievementManager _instance = null;
	private static bool _inputAuthenticate = false; //User inputted authentication, and thus need report on failed authentication
	private static bool _firstAuthenticateComplete = false; //Whether or not the first authentication is complete

	//******************************/
	//*** Variables ********/
	//******************************/
	// The current achievements loaded from Google server
	private List<GPGAchievementMetadata> _achievements = null;

	//Current ID lookup tables
	private static Dictionary<string, string> leaderboardLookup = new Dictionary<string, string>()
	{{"levelScore3", "LEADERBOARD_ID_LEVEL3"}, //Level 3
	{"levelScore4", "LEADERBOARD_ID_LEVEL4"}, //Level 4
	{"levelScore5", "LEADERBOARD_ID_LEVEL5"}, //Level 5
	{"levelScore6", "LEADERBOARD_ID_LEVEL6"}, //Level 6
	{"levelScore7", "LEADERBOARD_ID_LEVEL7"}, //Level 7
	{"levelScore8", "LEADERBOARD_ID_LEVEL8"}, //Level 8
	{"levelScore9", "LEADERBOARD_ID_LEVEL9"}, //Level 9
	{"levelScore10", "LEADERBOARD_ID_LEVEL10"}, //Level 10
	{"levelScore11", "LEADERBOARD_ID_LEVEL11"}, //Level 11
	{"levelScore12", "LEADERBOARD_ID_LEVEL12"}, //Level 12
	{"levelScore13", "LEADERBOARD_ID_LEVEL13"}, //Level 13
	{"levelScore14", "LEADERBOARD_ID_LEVEL14"}, //Level 14
	{"levelScore15", "LEADERBOARD_ID_LEVEL15"}, //Level 15
	{"levelScore16", "LEADERBOARD_ID_LEVEL16"}, //Level 16
	{"levelScore17", "LEADERBOARD_ID_LEVEL17"}, //Level 17
	{"levelScore18", "LEADERBOARD_ID_LEVEL18"}, //Level 18
	{"levelScore19", "LEADERBOARD_ID_LEVEL19"}, //Level 19
	{"levelScore20", "LEADERBOARD_ID_LEVEL20"}, //Level 20
	{"levelScore21", "LEADERBOARD_ID_LEVEL21"}, //Level 21
	{"levelScore22", "LEADERBOARD_ID_LEVEL22"}, //Level 22
	{"levelScore23", "LEADERBOARD_ID_LEVEL23"}, //Level 23
	{"levelScore24", "LEADERBOARD_ID_LEVEL24"}, //Level 24
	{"levelScore25", "LEADERBOARD_ID_LEVEL25"}, //Level 25
	{"levelScore26", "LEADERBOARD_ID_LEVEL26"}, //Level 26
	{"levelScore27", "LEADERBOARD_ID_LEVEL27"}, //Level 27
	{"levelScore28", "LEADERBOARD_ID_LEVEL28"}, //Level 28
	{"levelScore29", "LEADERBOARD_ID_LEVEL29"}, //Level 29
	{"levelScore30", "LEADERBOARD_ID_LEVEL30"}, //Level 30
	{"levelScore31", "LEADERBOARD_ID_LEVEL31"}, //Level 31
	{"levelScore32", "LEADERBOARD_ID_LEVEL32"}, //Level 32
	{"levelScore33", "LEADERBOARD_ID_LEVEL33"}, //Level 33
	{"levelScore34", "LEADERBOARD_ID_LEVEL34"}, //Level 34
	{"levelScore35", "LEADERBOARD_ID_LEVEL35"}, //Level 35
	{"levelScore36", "LEADERBOARD_ID_LEVEL36"}, //Level 36
	{"levelScore37", "LEADERBOARD_ID_LEVEL37"}, //Level 37
	{"levelScore38", "LEADERBOARD_ID_LEVEL38"}, //Level 38
	{"levelScore39", "LEADERBOARD_ID_LEVEL39"}, //Level 39
	{"levelScore40", "LEADERBOARD_ID_LEVEL40"}, //Level 40
	{"levelScore41", "LEADERBOARD_ID_LEVEL41"}, //Level 41
	{"levelScore42", "LEADERBOARD_ID_LEVEL42"}, //Level 42
	{"levelScore43", "LEADERBOARD_ID_LEVEL43"}, //Level 43
	{"levelScore44", "LEADERBOARD_ID_LEVEL44"}, //Level 44
	{"levelScore45", "LEADERBOARD_ID_LEVEL45"}, //Level 45
	{"levelScore46", "LEADERBOARD_ID_LEVEL46"}, //Level 46
	{"levelScore47", "LEADERBOARD_ID_LEVEL47"}, //Level 47
	{"levelScore48", "LEADERBOARD_ID_LEVEL48"}, //Level 48
	{"levelScore49", "LEADERBOARD_ID_LEVEL49"}, //Level 49
	{"levelScore50", "LEADERBOARD_ID_LEVEL50"}, //Level 50
	{"levelScore51", "LEADERBOARD_ID_LEVEL51"}, //Level 51
	{"levelScore52", "LEADERBOARD_ID_LEVEL52"}, //Level 52
	{"levelScore53", "LEADERBOARD_ID_LEVEL53"}, //Level 53
	{"levelScore54", "LEADERBOARD_ID_LEVEL54"}, //Level 54
	{"levelScore55", "LEADERBOARD_ID_LEVEL55"}, //Level 55
	{"levelScore56", "LEADERBOARD_ID_LEVEL56"}, //Level 56
	{"levelScore57", "LEADERBOARD_ID_LEVEL57"}, //Level 57
	{"levelScore58", "LEADERBOARD_ID_LEVEL58"}, //Level 58
	{"levelScore59", "LEADERBOARD_ID_LEVEL59"}, //Level 59
	{"levelScore60", "LEADERBOARD_ID_LEVEL60"}, //Level 60
	{"levelScore61", "LEADERBOARD_ID_LEVEL61"}, //Level 61
	{"levelScore62", "LEADERBOARD_ID_LEVEL62"}, //Level 62
	{"levelScore63", "LEADERBOARD_ID_LEVEL63"}, //Level 63
	{"levelScore64", "LEADERBOARD_ID_LEVEL64"}, //Level 64
	{"levelScore65", "LEADERBOARD_ID_LEVEL65"} //Level 65
};
	/// <summary>
	/// Keys are the game's own names. Values are the service IDs passed to unlockAchievement. An
	/// unknown key makes UpdateAchievementProgress return INVALID.
	/// </summary>
	private static Dictionary<string, string> achievementLookup = new Dictionary<string, string>()
	{{"totalFlip1", "ACHIEVEMENT_ID_TOTALFLIP1"}, //Save Humanity
	{"totalFlip2", "ACHIEVEMENT_ID_TOTALFLIP2"}, //It's Fly Hammer Time
	{"totalFlip3", "ACHIEVEMENT_ID_TOTALFLIP3"}, //Round The World
	{"totalGrind1", "ACHIEVEMENT_ID_TOTALGRIND1"}, //Rail Master
	{"totalGrind2", "ACHIEVEMENT_ID_TOTALGRIND2"}, //Saw The Tracks
	{"totalGrind3", "ACHIEVEMENT_ID_TOTALGRIND3"}, //Chips Are Down
	{"totalEnemy1", "ACHIEVEMENT_ID_TOTALENEMY1"}, //Get Off My Lawn
	{"totalEnemy2", "ACHIEVEMENT_ID_TOTALENEMY2"}, //Bad Hombre
	{"totalEnemy3", "ACHIEVEMENT_ID_TOTALENEMY3"}, //Death To All
	{"totalCloud1", "ACHIEVEMENT_ID_TOTALCLOUD1"}, //Sonic Boom
	{"totalCloud2", "ACHIEVEMENT_ID_TOTALCLOUD2"}, //Everyone's A Critic
	{"totalCloud3", "ACHIEVEMENT_ID_TOTALCLOUD3"}, //Thunder Struck
	{"totalUpgrade1", "ACHIEVEMENT_ID_TOTALUPGRADE1"}, //Advanced Training
	{"totalUpgrade2", "ACHIEVEMENT_ID_TOTALUPGRADE2"}, //Out For The Kill
	{"totalGadget1", "ACHIEVEMENT_ID_TOTALGADGET1"}, //Health Conscious
	{"totalGadget2", "ACHIEVEMENT_ID_TOTALGADGET2"}, //The Big Easy
	{"totalGadget3", "ACHIEVEMENT_ID_TOTALGADGET3"}, //Superstar
	{"totalGadget4", "ACHIEVEMENT_ID_TOTALGADGET4"}, //Shield Emotions
	{"totalGadget5", "ACHIEVEMENT_ID_TOTALGADGET5"}, //Mega Mega
	{"totalGadget6", "ACHIEVEMENT_ID_TOTALGADGET6"}, //Golden Boy
	{"totalGadget7", "ACHIEVEMENT_ID_TOTALGADGET7"}, //The Gods Smile On Me
	{"totalGadget8", "ACHIEVEMENT_ID_TOTALGADGET8"}, //Champion Collector
	{"totalGadget9", "ACHIEVEMENT_ID_TOTALGADGET9"}, //Martial Law
	{"totalBadge1", "ACHIEVEMENT_ID_TOTALBADGE1"}, //Bronze Triple Threat
	{"totalBadge2", "ACHIEVEMENT_ID_TOTALBADGE2"}, //Silver Triple Threat
	{"totalBadge3", "ACHIEVEMENT_ID_TOTALBADGE3"}, //Gold Triple Threat
	{"totalBadge4", "ACHIEVEMENT_ID_TOTALBADGE4"}, //Bronze Specialist
	{"totalBadge5", "ACHIEVEMENT_ID_TOTALBADGE5"}, //Silver Specialist
	{"totalBadge6", "ACHIEVEMENT_ID_TOTALBADGE6"}, //Gold Specialist
	{"totalComplete1", "ACHIEVEMENT_ID_TOTALCOMPLETE1"}, //Bronze Mega Master
	{"totalComplete2", "ACHIEVEMENT_ID_TOTALCOMPLETE2"}, //Silver Mega Master
	{"totalComplete3", "ACHIEVEMENT_ID_TOTALCOMPLETE3"}, //Gold Mega Master
	{"totalComplete4", "ACHIEVEMENT_ID_TOTALCOMPLETE4"}, //Bronze Acrobat
	{"totalComplete5", "ACHIEVEMENT_ID_TOTALCOMPLETE5"}, //Silver Acrobat
	{"totalComplete6", "ACHIEVEMENT_ID_TOTALCOMPLETE6"} //Gold Acrobat
};

	// Callbacks that someone else can subscribe to
	public static System.Action<Texture2D> onLocalProfileImageLoadFinished;

	// Error if there was a failure that we can use for handling
	public enum ReportError
	{
		/// <summary>
		/// NULL means the report went through with no error.
		/// </summary>
		NULL = 0,
		INVALID = 1,
		OFFLINE = 2,
		UNINITIALIZED = 3
	};

	//*****************************/
	//*** Engine Stuff *******/
	//*****************************/
	/// <summary>
	/// Registers this instance and subscribes to the service events
	/// </summary>
	public void Initialize()
	{
		// The static report methods work only after this assignment. The last instance to call
		// Initialize wins.
		_instance = this;

		// These handlers are on static events. OnDestroy removes the same three, so any handler
		// added here must also be removed there.
		GPGManager.authenticationSucceededEvent += OnAchievementLoginSuccess;
		GPGManager.authenticationFailedEvent += OnAchievementLoginFailure;
		// Listen for completion of profile image load
		GPGManager.profileImageLoadedAtPathEvent += OnLocalProfileImageReceived;
		// Enable this to get verbose debugging to the console
		PlayGameServices.enableDebugLog(Debug.isDebugBuild);
	}

	void OnApplicationPause(bool paused)
	{
		// Silently sign on when resuming application
		if (paused == false)
		{
			// Each resume tries a silent sign-in. It doesn't go through AuthenticateUser, so no
			// timer or connecting indicator is involved.
			PlayGameServices.attemptSilentAuthentication();
		}
	}

	void OnDestroy()
	{
		GPGManager.authenticationSucceededEvent -= OnAchievementLoginSuccess;
		GPGManager.authenticationFailedEvent -= OnAchievementLoginFailure;
		GPGManager.profileImageLoadedAtPathEvent -= OnLocalProfileImageReceived;
	}

	//***********************************************************
	//*** Single functions will now start changing under here ***
	//***********************************************************
	public static bool FirstAuthenticateComplete
	{
		get { return _firstAuthenticateComplete; }
	}

	// To reference this object as a singleton
	public static AchievementManager Instance
	{
		get { return _instance; }
	}	

	/// <summary>
	/// Logs in the user
	/// </summary>
	public void AuthenticateUser(bool input)
	{
		// Already signed in: no timer is started, and the result is processed at once as a
		// success.
		if (!IsUserAuthenticated("Authentication"))
		{
			// Kept static until the next call. It decides both the data refresh and the failure
			// popup.
			_inputAuthenticate = input;

			// Stopped by either sign-in callback. If none arrives within TIME_AUTH seconds it runs
			// the failure path, which hides the connecting indicator so the UI can't stay covered.
			// With input set, it can also show the error popup.
			StartCoroutine("DelayedAuthenticateTimer");

			//Show connecting indicator to hide the UI while we wait
			UIManager.Instance.ShowConnecting(true, "ConnectGooglePlay");

			//Use different authentication methods depending on if the first login or not
			if (_firstAuthenticateComplete)
			{
				PlayGameServices.authenticate();
			}
			else
			{
				PlayGameServices.attemptSilentAuthentication();
			}			
		}
		else
		{
			//We're already authenticated so we just need to refresh the data and leave
			ProcessAuthentication(true);
		}
	}

	/// <summary>
	/// Check to see if it is authenticated
	/// </summary>
	/// <returns><c>true</c>, if user authenticated returns true, <c>false</c> otherwise.</returns>
	public static bool IsUserAuthenticated(string reason)
	{
		bool signedIn = false;
		// Any exception from the service counts as signed out, so callers only ever see true or
		// false.
		try
		{
			signedIn = PlayGameServices.isSignedIn();
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("IsUserAuthenticated isSignedIn exception: " + e.ToString());
			signedIn = false;
		}
			
		return signedIn;
	}

	/// <summary>
	/// Returns the access name to the player
	/// </summary>
	public static string GetPlayerProfileName()
	{
		if (IsUserAuthenticated("GetPlayerProfileName"))
		{
			return (PlayGameServices.getLocalPlayerInfo()).name;
		}
		// Shown in place of the player's name while signed out.
		return "You";
	}

	/// <summary>
	/// Grab the profile pic from the user
	/// </summary>
	public static void GetPlayerProfileImage()
	{
		if (IsUserAuthenticated("GetPlayerProfileImage"))
		{
			// Uses getLocalPlayerInfo to get the avatar URL and then requests the image for it
			GPGPlayerInfo localPlayer = PlayGameServices.getLocalPlayerInfo();
            Debug.Log("Local Player: " + localPlayer.ToString());
            string url = localPlayer.avatarUrl;
            // With no avatar URL, no request is made, so onLocalProfileImageLoadFinished never
            // fires for this call.
            if (!string.IsNullOrEmpty(url))
            {
                PlayGameServices.loadProfileImageForUri(url);
            }
		}
	}
		
	private void OnLocalProfileImageReceived(string photoUrl)
	{
        Debug.Log("PROFILE PICTURE RECIEVED - URL: " + photoUrl);
		// Started by string name, so LoadImage must keep this exact name.
		StartCoroutine("LoadImage", photoUrl);
	}

	IEnumerator LoadImage(string photoUrl)
	{
		WWW photoRequest = new WWW("file://" + photoUrl);
		yield return photoRequest;

		if ((photoRequest.bytes != null) && (photoRequest.bytes.Length > 0))
		{
			// A 1x1 placeholder; LoadImageIntoTexture resizes it to the image's own size.
			Texture2D texToLoad = new Texture2D(1,1);

			photoRequest.LoadImageIntoTexture(texToLoad);

			if (onLocalProfileImageLoadFinished != null)
			{
				Debug.Log("Profile image finished loading, calling callback...");
				onLocalProfileImageLoadFinished(texToLoad);
				// The callback is cleared after one delivery. Callers must subscribe again before
				// each GetPlayerProfileImage request. If nobody is subscribed, the texture is
				// dropped.
				onLocalProfileImageLoadFinished = null;
			}
			else
			{
				Debug.LogWarning("Profile image finished loading, no one is listening...");
			}
		}
		else
		{
			Debug.LogWarning("Profile image finished loading, data is empty...");
		}
	}

	private void OnLocalProfileImageFailed(string str)
	{
		Debug.Log("Failed to load profile image for local user: " + str);
	}

	/// <summary>
	/// Shows the combined UI for all the achievements
	/// </summary>
	public static bool ShowAchievementUI()
	{
		if (IsUserAuthenticated("ShowAchievementUI"))
		{
			PlayGameServices.showAchievements();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows the combined UI for the Leaderboards
	/// </summary>
	public static bool ShowLeaderboardUI(string leaderboardKey, int levelId)
	{

		if (IsUserAuthenticated("ShowLeaderboardUI"))
		{
			// The key is the prefix plus the level number, e.g. "levelScore" and 12 give
			// "levelScore12". Only levels 3 to 65 have entries. Other levels open the general
			// leaderboard list instead.
			string fullKey = leaderboardKey + levelId;
			if (leaderboardLookup.ContainsKey(fullKey))
			{
				PlayGameServices.showLeaderboard(leaderboardLookup[fullKey]);
			}
			else
			{
				PlayGameServices.showLeaderboards();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reports an achievement progress
	/// </summary>
	public static ReportError UpdateAchievementProgress(string achievementID, float percentage)
	{
		if (_instance == null)
		{
			// Initialize must have run first. Until then every report returns UNINITIALIZED, even
			// when signed in.
			return ReportError.UNINITIALIZED;
		}

		if (!IsUserAuthenticated("Report Achievement: " + achievementID))
		{	
			return ReportError.OFFLINE;
		}

		//Lookup our achievement key to the real key
		if (achievementLookup.ContainsKey(achievementID))
		{
			// Progress below 100 is accepted but not sent, and NULL is still returned. Only full
			// completion unlocks anything.
			if (percentage >= 100f)		//Verify that the challenge is complete and we can give it
			{
				_instance.ReportAchievementProgress(achievementLookup[achievementID], percentage);
			}
		}
		else
		{
			return ReportError.INVALID;
		}

		return ReportError.NULL;
	}

	/// <summary>
	/// Reports an achievement progress
	/// </summary>
	private void ReportAchievementProgress(string achievementID, float progressCompleted)
	{
		// Achievements are only unlocked whole. Partial progress is never reported.
		if (progressCompleted >= 100.0f)
		{
			//unlocking achievement that can't grow incrementally
			PlayGameServices.unlockAchievement(achievementID, true);	
		}
	}

	/// <summary>
	/// Reports a leaderboard score based on the key and levelId to send
	/// </summary>
	public static ReportError ReportLeaderboardScore(string leaderboardKey, int levelId, int score)
	{
		if (_instance == null)
		{
			return ReportError.UNINITIALIZED;
		}

		// Built the same way as in ShowLeaderboardUI. A level outside 3 to 65 returns INVALID, and
		// nothing is sent.
		string fullKey = leaderboardKey + levelId;

		if (IsUserAuthenticated("Report Leaderboard: " + fullKey))
		{
			if (leaderboardLookup.ContainsKey(fullKey))
			{
				// Submitted with an empty tag string.
				PlayGameServices.submitScore(leaderboardLookup[fullKey], score, string.Empty);
			}
			else
			{
				return ReportError.INVALID;
			}
		}
		else
		{	
			return ReportError.OFFLINE;
		}

		return ReportError.NULL;
	}

	private void ProcessLeaderboardReport(bool success)
	{
		if (success)
		{
			Debug.Log("Leaderboard Report Success!");
		}
		else
		{
			Debug.Log("Leaderboard Report Failure!");
		}
	}

	/// <summary>
	/// Resets all of the player's achievements
	/// </summary>
	public bool ResetAchievements()
	{
		if (IsUserAuthenticated("ResetAchievements"))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Loads all of the achievements from google
	/// </summary>
	private void LoadAchievements()
	{
	}
	
	/// <summary>
	/// main handler for processing authentication steps
	/// </summary>
	private void ProcessAuthentication(bool success)
	{
		// Both branches fall through to setting _firstAuthenticateComplete. After any result,
		// later calls to AuthenticateUser go through the interactive sign-in.
		if (success)
		{
			Debug.Log("User Authenticated Successfully, checking achievements");

			//only refresh the data if the user inputted authentication or the first authentication is not complete
			if (_inputAuthenticate || !_firstAuthenticateComplete)
			{
                PlayGameServices.reloadAchievementAndLeaderboardData();

                //if instance is not null, whatever we're listening for will finish the process
                if (_instance != null)
                {
                    // This coroutine is started by its name as a string. Renaming
                    // DelayedProcessAuthentication makes this call find nothing, so queued stats
                    // stay unsaved and the indicator stays on.
                    _instance.StartCoroutine("DelayedProcessAuthentication");
                }
                else
                {
                    // Update any queued save stats
                    if (GameManager.SaveData.UpdateQueuedStats() > 0)
                    {
                        GameManager.SaveData.Save();
                    }

                    //turn off the connecting indicator
                    UIManager.Instance.ShowConnecting(false, string.Empty);
                }
            }
			else
			{
				UIManager.Instance.ShowConnecting(false, string.Empty);
			}            
		}
		else
		{
			Debug.Log("Failed to authenticate");
			UIManager.Instance.ShowConnecting(false, string.Empty);

			//failed authenticate, if user inputted authentication and we've already authenticated once, we need to report to the user
			if (_inputAuthenticate && _firstAuthenticateComplete)
			{
				//Show the error message telling the user what happened
				UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, "PopupGPGTitle", "PopupGPGError", null);
			}
		}

        //first authentication complete
        _firstAuthenticateComplete = true;
	}

    /// <summary>
    /// Processes the authentication after a delay to let other data go through
    /// </summary>
    /// <returns>The process authentication.</returns>
    IEnumerator DelayedProcessAuthentication()
    {
        // Queued stats are applied and saved before the indicator is hidden. Save runs only when
        // at least one stat was applied.
        int total = GameManager.SaveData.UpdateQueuedStats();
        if (total > 0)
        {
            GameManager.SaveData.Save();
        }

        //turn off the connecting indicator
        yield return new WaitForSeconds(0.025f * total);        //time at 25 ms per stat
        // The indicator stays on for 0.025 × total seconds after saving. For example, 40 queued
        // stats keep it up for 1 second.
        UIManager.Instance.ShowConnecting(false, string.Empty);
    }

    /// <summary>
    /// Authentication Delay until the timer stops the authentication
    /// </summary>
    IEnumerator DelayedAuthenticateTimer()
	{
		yield return new WaitForSeconds(TIME_AUTH);

		ProcessAuthentication(false);
	}

	/// <summary>
	/// called to go through the steps after resetting achievements
	/// </summary>
	private void ProcessResetAchievements(bool status)
	{
		if (status)
		{
			//reset the achievements and reload them
			if (_achievements != null)
			{
				_achievements = null;
			}
			LoadAchievements();

			Debug.Log("Achievements successfully resetted!");
		}
		else
		{
			Debug.Log("Achievements reset failure!");
		}
	}

	/// <summary>
	/// Check to see if the achievement is complete with polling data
	/// </summary>
	private bool IsAchievementComplete(string achievementID)
	{
		return false;
	}
		
	/// <summary>
	/// Callback whenever our login succeeds
	/// </summary>
	private void OnAchievementLoginSuccess(string str)
	{
		Debug.Log("Achievement Login success: " + str);
		StopCoroutine("DelayedAuthenticateTimer");
		ProcessAuthentication(true);
	}

	/// <summary>
	/// Callback whenever our login fails
	/// </summary>
	private void OnAchievementLoginFailure(string str)
	{
		Debug.Log("Achievement Login failure: " + str);
		StopCoroutine("DelayedAuthenticateTimer");
		ProcessAuthentication(false);
	}

	/// <summary>
	/// grabs self stored array of achievements so far from google servers
	/// </summary>
	private void ProcessLoadedAchievements(List<GPGAchievementMetadata> achievements)
	{
		//reset the achievements before any loading
		if (_achievements != null)
		{
			_achievements = null;
		}

		if ((achievements == null) || (achievements.Count == 0))
		{
			Debug.Log("Error: no achievements found");
		}
		else
		{
			Debug.Log("Got " + achievements.Count + " achievements");
			_achievements = achievements;
		}
	}
}
