/*
 * Runs one level scene through a static LevelState machine. Start waits for GameManager to reach
 * GAME, then LevelLoad resolves the world and level, parses level JSON if none is cached, sets up
 * objects and audio, and enters PREGAME or GAME_START. Every transition goes through
 * AttemptStateChange and ChangeState, which pause or resume time and audio and broadcast a
 * StateChangeMessage through MessageRouter. Other code calls the public Attempt methods for reset,
 * continue, tutorial, fail, pause and quit; the flags _canReset, _canRevive and _canStart record
 * what is currently allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using MiniJSON;

using Welderix.Util;
using Debug = UnityEngine.Debug;

using Helpers;

/// <summary>
/// Awake stores the latest instance in the static Instance, and the level state is a static field,
/// so OnDestroy puts it back to INITIAL for the next scene.
/// </summary>
public class LevelManager : MonoBehaviour
{
	#region EDITOR
	/// <summary>
	/// LevelLoad uses these only when PersistentData holds -1 for the current world or level index.
	/// </summary>
	public int defaultWorld;
	public int defaultLevel;
	#endregion
	
	#region PROPERTIES
	// State control
    private bool _canStart;
	/// <summary>
	/// Set true only as the last step of LevelLoad, after the videos and level popup, and never
	/// cleared in this class.
	/// </summary>
	public bool CanStart { get { return _canStart; } }
	
    // Reset, revive
    private bool _canReset = true;
	/// <summary>
	/// True at start and after every LevelReset; AttemptLevelFailObjective and a confirmed quit set
	/// it false.
	/// </summary>
	public bool CanRevive { get { return _canRevive; } }
    private bool _canRevive = true;
	
    // Level popup
    private string _levelInfo = string.Empty;
    /// <summary>
    /// Set through SetLevelInfo; LevelLoad shows the popup only when _levelInfo is not empty.
    /// </summary>
    private PanelPopup.PopupType _levelInfoType;
	

    /// <summary>
    /// Played by LevelLoad only when UIManager.AtlasSD is false, and only once per PlayerPrefs key.
    /// </summary>
    private string _levelVideo = string.Empty;

    private static LevelManager _instance;
    #endregion
	
	#region METHODS
    public static LevelState State { get { return _state; } }
	public static LevelManager Instance { get { return _instance; } }
	/// <summary>
	/// Sets the state to INITIAL before Start runs DelayedStart, so a state left over from a
	/// previous scene is not seen.
	/// </summary>
	void Awake()
	{
        _instance = this;
		_state = LevelState.INITIAL;
	}

	void Start()
	{
        StartCoroutine("DelayedStart");
	}
	
    /// <summary>
    /// Waits until GameManager reports GAME, then one more frame, before loading the level,
    /// because LevelLoad reads GameManager.PersistentData.
    /// </summary>
    private IEnumerator DelayedStart()
    {
        // The enum comparison means any GameManager state ordered at or after GAME ends the wait.
        while (GameManager.State < GameManager.GameState.GAME)
            yield return 0;
        
        yield return 0;
        StartCoroutine("LevelLoad");
    }


	#region STATE CONTROL
	public enum LevelState
	{
		INITIAL, PREGAME, GAME_START, GAME, PAUSED, ENDGAME, RESULTS, RESULTS_FAIL, TUTORIAL
	};
	private static LevelState _state;

	public class StateChangeMessage : Message
	{
		public LevelState NewState;
		public LevelState PrevState;
		
		public StateChangeMessage(LevelState newState, LevelState prevState)
		{
			NewState = newState;
			PrevState = prevState;
		}
	};
	
	/// <summary>
	/// The first switch undoes the effects of the state being left, and the second applies those of
	/// the state being entered. Example: PAUSED to GAME sets timeScale back to 1 and resumes audio,
	/// then broadcasts. Entering GAME_START calls AttemptLevelStart before any message is sent.
	/// </summary>
	private void ChangeState(LevelState s)
	{
		switch (_state) {
		case LevelState.PAUSED:
			Time.timeScale = 1.0f;
            AudioManager.Instance.PauseAudio(false);
			break;
		}
		
		switch (s) {
		case LevelState.PAUSED:
			Time.timeScale = 0.0f;
            AudioManager.Instance.PauseAudio(true);
			break;
		case LevelState.GAME_START:
			AttemptLevelStart();
			break;
		}
		
		MessageRouter.Instance.SendMessage(new PlayerCamera.CameraShakeMessage(-1.0f));
		// Sent before _state is assigned, so a receiver that reads LevelManager.State during this
		// message still sees the previous state.
		MessageRouter.Instance.SendMessage(new StateChangeMessage(s, _state));
		
		_state = s;
	}
    #endregion

    public void SetLevelInfo(string info, PanelPopup.PopupType infoType, string video)
    {
		_levelInfo = info;
        _levelInfoType = infoType;
		_levelVideo = video;
    }

	/// <summary>
	/// Requests for the current state are dropped, so a second pause while PAUSED does not
	/// broadcast again or touch timeScale.
	/// </summary>
	public void AttemptStateChange(LevelState s)
	{
		if (_state != s)
		{
			ChangeState(s);
		}
	}
	
	private void AttemptLevelStart()
	{
        HelicopterController.Instance.ShowCopterPregame(Vector3.zero);
	}

    public void AttemptLevelReset(bool quickReset)
	{
		if (_canReset)
		{
            StartCoroutine("LevelReset", quickReset);
		}
	}
	
	/// <summary>
	/// Each group of resets is followed by a one-frame yield, spreading the work over five frames.
	/// _canReset stays false the whole time, so AttemptLevelReset ignores requests until the final
	/// line runs.
	/// </summary>
	private IEnumerator LevelReset(bool quickReset)
	{
        _canReset = false;
		
        // RoboRandom
        RoboRandom.Reset();
        yield return 0;
		
        // Objects reset level
        ObjectManager.Instance.LevelReset();
        yield return 0;
		
        // Helicopter reset
        HelicopterController.Instance.ResetCopter();
		
        // Death reset
        PanelTutorial.Instance.DisableTutorial();
        if (DeathController.Instance)
            DeathController.Instance.ResetDeath();
        yield return 0;
		
        // Player reset
        PlayerController.Instance.playerPhysics.Reset(true);
        ObjectiveManager.Instance.ResetObjectives();
        ScoreManager.Instance.ResetScore();
        yield return 0;
		
        // Terrain reset
		TerrainManager.Instance.LevelReset();
        LavaController.Instance.LevelReset();
        yield return 0;
		
        // Other level stuff
        BackgroundManager.Instance.ResetScroll();
        // Restores continuing after a reset, undoing a failed objective or quit.
        _canRevive = true;
        // A quick reset, or a StateTutorial of NO_GADGET or earlier, skips the pregame and goes
        // straight to GAME_START; otherwise the pregame is shown again.
        AttemptStateChange((quickReset || UIManager.Instance.StateTutorial <= UIManager.TutorialState.NO_GADGET) ? LevelState.GAME_START : LevelState.PREGAME);

        _canReset = true;
	}
	
	/// <summary>
	/// An index of -1 falls back to the editor default. Example: CurrentWorldIndex -1 and
	/// defaultWorld 0 give world 0, and a world named W with level 3 loads the resource at
	/// LevelDefs/W/W_3.
	/// </summary>
	private IEnumerator LevelLoad()
	{
		int world = GameManager.PersistentData.CurrentWorldIndex;
		int level = GameManager.PersistentData.CurrentLevelIndex;

		if (world == -1)
			world = defaultWorld;
		if (level == -1)
			level = defaultLevel;
		
		string worldName = GameManager.PersistentData.WorldData[world].WorldName;

		// Level data already set in PersistentData is used as is; the JSON resource is read only
		// when it is null.
		if (GameManager.PersistentData.CurrentLevelData == null)
		{
			Debug.Log("CURRENT LEVEL DATA IS NULL!");
			
	        var json = Resources.Load("LevelDefs/" + worldName + "/" + worldName + "_" + level, typeof(TextAsset)) as TextAsset;
			GameManager.PersistentData.CurrentLevelData = MiniJSON.Json.Deserialize(json.text) as Dictionary<string, object>;
		}

		// Check if we should load a tutorial video
        if (UIManager.AtlasSD)
        {
			string movie = string.Empty;
			var data = GameManager.PersistentData.CurrentLevelData;
			// A missing "tutorial" or "tutorialVideo" key leaves movie empty, so nothing plays.
			var tutData = data.ContainsKey("tutorial") ? data["tutorial"] as Dictionary<string, object> : null;
			if (tutData != null)
			{
				movie = tutData.ContainsKey("tutorialVideo") ? Convert.ToString(tutData["tutorialVideo"]) : string.Empty;
			}
			if (movie != string.Empty)
			{
				yield return 0;
	            // A PlayerPrefs key equal to the movie name marks it as seen, so each tutorial
	            // video plays at most once.
	            if (!PlayerPrefs.HasKey(movie))
	            {
	                // Yielding on the nested coroutine holds level setup until the movie finishes.
	                yield return StartCoroutine(Functions.PlayMovie(movie + ".mp4"));
	                PlayerPrefs.SetInt(movie, 1);
	                Debug.Log("Video Complete: " + movie);
	            }
			}
        }
		
		// Initialize objects
		ObjectManager.Instance.Initialize(worldName, level);
        AudioManager.Instance.LoadLevelAudio(worldName);
        // The music coroutine runs on AudioManager but is awaited here, so loading continues only
        // after it completes.
        yield return AudioManager.Instance.StartCoroutine(AudioManager.Instance.LoadLevelMusic(false));
		
		yield return 0;
        // Runs after objects and audio are loaded, freeing assets the previous scene left behind
        // before play begins.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        yield return 0;
		
		AudioManager.Instance.PlayMusic(2f);
        // Uses the same tutorial threshold as LevelReset: beyond NO_GADGET shows the pregame,
        // otherwise the level starts directly.
        AttemptStateChange(UIManager.Instance.StateTutorial > UIManager.TutorialState.NO_GADGET ? LevelState.PREGAME : LevelState.GAME_START);
		
		// Check if we should load a level video
		if (_levelVideo != string.Empty && !UIManager.AtlasSD)
		{
	        yield return 0;
	        if (!PlayerPrefs.HasKey(_levelVideo))
	        {
	            yield return StartCoroutine(Functions.PlayMovie(_levelVideo + ".mp4"));
	            PlayerPrefs.SetInt(_levelVideo, 1);
	            Debug.Log("Video Complete: " + _levelVideo);
	        }
		}
        
        yield return 0;
		if (_levelInfo != string.Empty)
		{
            // The title key uses the resolved world index, for example world 2 gives "LevelName2".
            UIManager.Instance.ShowPopup(_levelInfoType, "LevelName" + world, _levelInfo, null);
		}
        
        _canStart = true;
	}
	
#region LEVEL END & FAIL EXECUTION
    public void AttemptLevelEnd()
	{
		PanelTutorial.Instance.DisableTutorial();
        AttemptStateChange(LevelState.RESULTS);
	}
	
    /// <summary>
    /// Fail reasons are checked in priority order Lava, Pit, then NoObjective only under the
    /// NO_TIME challenge, with anything else reported as Bail. Continues is CurrentContinue plus
    /// one, read before ContinueSession is called.
    /// </summary>
    public void AttemptLevelContinue()
    {
		// Record failure reason
		string failReason = "Bail";
        if (PlayerController.Instance.playerPhysics.IsDeathFlagSet(PlayerPhysics.DeathFlags.Lava))
            failReason = "Lava";
        else if (PlayerController.Instance.playerPhysics.IsDeathFlagSet(PlayerPhysics.DeathFlags.Pit))
            failReason = "LavaPit";
        else if (PlayerController.Instance.playerPhysics.IsDeathFlagSet(PlayerPhysics.DeathFlags.NoObjective) &&
                	ObjectiveManager.Instance.ChallengeCurrent == ObjectiveManager.ChallengeType.NO_TIME)
            failReason = "Out of Time";
		
		// OMNITURE
        AnalyticsManager.RecordEvent(true, "Level Continue",
			"Level Num", GameManager.PersistentData.GetLevelNum(GameManager.PersistentData.CurrentWorldIndex, GameManager.PersistentData.CurrentLevelIndex).ToString(),
			"Fail Reason", failReason,
			"Continues", (PlayerController.Instance.playerPhysics.CurrentContinue+1).ToString());
		
		// Continue session and restart after pause
        var player = PlayerController.Instance.playerPhysics;
		player.ContinueSession();
        LavaController.Instance.RestartLava(player);
        if (DeathController.Instance)
            DeathController.Instance.ResetDeath();
        // The move back to GAME comes after the lava and death resets, so listeners see a restored
        // scene.
        AttemptStateChange(LevelState.GAME);
    }
    
    /// <summary>
    /// Entering TUTORIAL pauses audio and stops the lava but leaves timeScale untouched; leaving it
    /// grounds the player before the lava restarts around them.
    /// </summary>
    public void AttemptLevelTutorial(bool enable)
    {
        AudioManager.Instance.PauseAudio(enable);
        AttemptStateChange(enable ? LevelState.TUTORIAL : LevelState.GAME);
        
        if (enable)
        {
            LavaController.Instance.StopLava();
        }
        else
        {
            var player = PlayerController.Instance.playerPhysics;
            player.ForceToGround();
            LavaController.Instance.RestartLava(player);
        }
    }
	
	public void AttemptLevelFail(bool quit = false)
	{
		StartCoroutine("DelayedLevelFail", quit);
	}
	
	/// <summary>
	/// A quit overrides every death flag and is reported as Quit; otherwise the same priority as
	/// AttemptLevelContinue applies, except Continues is not incremented.
	/// </summary>
	IEnumerator DelayedLevelFail(bool quit)
	{
		// Record level fail reason
		string failReason = "Quit";
		if (!quit)
		{
	        if (PlayerController.Instance.playerPhysics.IsDeathFlagSet(PlayerPhysics.DeathFlags.Lava))
	            failReason = "Lava";
	        else if (PlayerController.Instance.playerPhysics.IsDeathFlagSet(PlayerPhysics.DeathFlags.Pit))
	            failReason = "LavaPit";
	        else if (PlayerController.Instance.playerPhysics.IsDeathFlagSet(PlayerPhysics.DeathFlags.NoObjective) &&
	                 ObjectiveManager.Instance.ChallengeCurrent == ObjectiveManager.ChallengeType.NO_TIME)
	            failReason = "Out of Time";
			else
	            failReason = "Bail";
		}
		
		// OMNITURE
		int levelId = GameManager.PersistentData.GetLevelNum(GameManager.PersistentData.CurrentWorldIndex, GameManager.PersistentData.CurrentLevelIndex);
		AnalyticsManager.RecordEvent(true, "Level Failure",
			"Level Num", levelId.ToString(),
			"Fail Reason", failReason,
			"Continues", PlayerController.Instance.playerPhysics.CurrentContinue.ToString());
		
        // Single-digit level numbers get a leading zero, so levelId 7 gives "Level 07 Failure" and
        // 12 gives "Level 12 Failure".
        AnalyticsManager.RecordEvent(true, "Level " + (levelId < 10 ? "0"+levelId : levelId.ToString()) + " Failure",
			"Fail Reason", failReason,
			"Continues", PlayerController.Instance.playerPhysics.CurrentContinue.ToString(),
			"Gadget", GameManager.PersistentData.CurrentGadget.ToString(),
            "Gadget Level", GameManager.SaveData.GetGadgetLevel(GameManager.PersistentData.CurrentGadget).ToString());
		
		// OMNITURE now because we have no more opportunities
		AnalyticsManager.FlushAllEvents();
		
		// Do "You died" message if we have to
		if (!PlayerPrefs.HasKey("firstDeath"))
		{
			// Shown on the first failure only; the coroutine waits until the popup closes before
			// saving the flag, so the results screen appears afterwards.
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.ENERGY, "PopupEnergyTitle", "PopupEnergyTutorial", null);
			while (UIManager.Instance.PopupActive)
				yield return 0;
			PlayerPrefs.SetInt("firstDeath", 1);
			PlayerPrefs.Save();
		}
		
		// Post score and coins
	    ScoreManager.Instance.UpdateStats();
	    GameManager.SaveData.UpdateAllAchievements(false);
	    GameManager.SaveData.SaveLocal();

		PanelTutorial.Instance.DisableTutorial();
        PlayerController.Instance.playerPhysics.EndSession();
        // Only a quit starts the lava death here, at the player's transform.
        if (quit)
            LavaController.Instance.StartLavaDeath(PlayerController.Instance.playerPhysics.transform, false);
		AttemptStateChange(LevelState.RESULTS_FAIL);
	}

	/// <summary>
	/// Runs synchronously with no first-death popup. _canRevive is cleared before RESULTS_FAIL is
	/// broadcast, so listeners already see that continuing is barred.
	/// </summary>
	public void AttemptLevelFailObjective()
	{
		// OMNITURE
        AnalyticsManager.RecordEvent(true, "Level Failure",
			"Level Num", GameManager.PersistentData.GetLevelNum(GameManager.PersistentData.CurrentWorldIndex, GameManager.PersistentData.CurrentLevelIndex).ToString(),
			"Fail Reason", "Objective Failed",
			"Continues", PlayerController.Instance.playerPhysics.CurrentContinue.ToString(),
			"Gadget", GameManager.PersistentData.CurrentGadget.ToString(),
            "Gadget Level", GameManager.SaveData.GetGadgetLevel(GameManager.PersistentData.CurrentGadget).ToString());
        AnalyticsManager.FlushAllEvents();
		
		// Disable continue
		_canRevive = false;
		
        // Post score and coins
	    ScoreManager.Instance.UpdateStats();
	    GameManager.SaveData.UpdateAllAchievements(false);
	    GameManager.SaveData.SaveLocal();
		
		AttemptStateChange(LevelState.RESULTS_FAIL);
	}
#endregion

	
	public void AttemptLevelPause()
	{
		// Pausing is only possible from GAME; requests in any other state are ignored.
		if (_state == LevelState.GAME)
			AttemptStateChange(LevelState.PAUSED);
	}
	
	public void AttemptLevelQuit()
	{
        // OnPopup_Quit receives the player's choice when the popup closes.
        UIManager.Instance.ShowPopup(PanelPopup.PopupType.LEVEL_QUIT, "PopupQuitTitle", "PopupQuitInfo", new PanelPopup.PopupCallback(OnPopup_Quit));
	}
	
    private void OnPopup_Quit(bool quit)
	{
		if (quit)
		{
			_canRevive = false;
			// When StateTutorial is past NO_GADGET, quitting resets the level instead of leaving.
			// Otherwise audio is unpaused before the "Main" scene loads.
			if (UIManager.Instance.StateTutorial > UIManager.TutorialState.NO_GADGET)
				AttemptLevelReset(false);
			else
			{
		        AudioManager.Instance.PauseAudio(false);
		        UIManager.Instance.LoadLevel("Main", false);
			}
		}
	}
	
	void OnDestroy()
	{
		// timeScale is a global setting, so a scene destroyed while paused must restore it to 1; the
		// static state leaves PAUSED too, or a popup in the menu (HidePopup) would keep time stopped.
		if (_state == LevelState.PAUSED)
			Time.timeScale = 1.0f;
		_state = LevelState.INITIAL;
        if (AudioManager.Instance)
		    AudioManager.Instance.UnloadLevelAudio();
        GameManager.SaveData.ClearTempNotifications();
	}
	
	/// <summary>
	/// Losing focus pauses through AttemptLevelPause, so only GAME becomes PAUSED; regaining focus
	/// does not unpause.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
        if (pause)
            AttemptLevelPause();
	}
	#endregion
}
