/*
 * Runs the game's user interface as one long-lived object that survives scene loads. The first
 * instance to wake becomes the singleton, finds nine screen anchors under its UI camera, and
 * builds panels from prefabs under the anchor each prefab names. Scene loads go through LoadLevel,
 * which shows a loading screen and clears the old panels; OnLevelWasLoaded then starts the intro,
 * menu or game loader by scene index. A top-level state (intro, menu, game, load) decides which of
 * two sub-state machines may run. Each menu or HUD change first hides the old state's panels and
 * then shows the new state's panels, and both steps know the other state. Messages from score,
 * player, objective and level systems are wired up once the game manager is ready, and they update
 * the HUD only while play is running.
 */
using UnityEngine;
using System.Collections;
using Welderix.Util;

public class UIManager : MonoBehaviour
{
    public UIManager() { }

	#region Classes/Variables/Initialization //-------------------------------------------------------------
	
	/// <summary>
	/// In-level HUD sub-state, used only while the top state is GAME; AttemptHUDTransition refuses
	/// any change otherwise.
	/// </summary>
	public enum HUDState
	{
        NULL = 0,
		INITIAL,
		PREGAME_GOAL,//level preview
        PREGAME_GADGET,
		GAME_START,
		GAME,//Allow pause
		PAUSED,//Allow resume, end level
		ENDGAME,
		RESULTS_FAIL,//If escaped from pause
		RESULTS_OBJECTIVE,
		RESULTS_SAVE,
		RESULTS_SCORE,//Instant, not player controlled
		RESULTS_COMPLETE,
        STORE
	}
    /// <summary>
    /// Menu sub-state, used only while the top state is MENU; AttemptMenuTransition refuses any
    /// change otherwise.
    /// </summary>
    public enum MenuState
    {
        NULL = 0,
        INITIAL,
        ACHIEVEMENTS,
        CHEATS,
        GADGET,
        HUB,
        MAP_MAIN,
        MAP_PROGRESS,
        MAP_UNLOCK,//after level or first game
        NOTIFICATION,
        OPTIONS,
        SETTINGS,
        STORE
    }
	/// <summary>
	/// Top-level state: which sub-state machine is live, or LOAD while a scene change is under way,
	/// which blocks both.
	/// </summary>
	public enum UIState
	{
        NULL = 0,
		INTRO,
        MENU,
        GAME,
        LOAD
	}
    /// <summary>
    /// Members are compared by their order (for example "&gt; CURRENCY", "&lt; NO_GADGET", "&gt;=
    /// GADGET_SELECT"), so reordering them changes which panels show. For example, SCORE ranks
    /// above CURRENCY, so the leaderboard and objective panels appear in that state.
    /// </summary>
    public enum TutorialState
    {
        CONTROLS_BASIC = 0,//At the very start of the game
        CURRENCY,//Give some currency/admirals
        SCORE,
        NO_GADGET,//TED isn't available yet
        GADGET_SELECT,
        GADGET_UPGRADE,
        GADGET_PURCHASE,
        CONTROLS_COMPLEX,
        SURVIVE,//not a full tutorial
        NONE,//None after the first game
    }

    /// <summary>
    /// Set in Awake from children of the UI camera; LoadMenu parents every new panel under the one
    /// that matches the prefab's anchor side.
    /// </summary>
    private GameObject _anchorTopLeft = null;
    private GameObject _anchorTop = null;
    private GameObject _anchorTopRight = null;
    private GameObject _anchorCenterLeft = null;
    private GameObject _anchorCenter = null;
    private GameObject _anchorCenterRight = null;
    private GameObject _anchorBottomLeft = null;
    private GameObject _anchorBottom = null;
    private GameObject _anchorBottomRight = null;

    /// <summary>
    /// Each panel field is filled by LoadMenu inside a loader coroutine and stays null until that
    /// loader runs. UnloadUI destroys the panel objects but does not reset these fields, so a panel
    /// field is only usable after the current scene's loader has set it.
    /// </summary>
    private RGUIPanel _pnlIntro = null;

    private RGUIPanel _pnlAchievements = null;
    private RGUIPanel _pnlHUB = null;
    private RGUIPanel _pnlMain = null;
    private RGUIPanel _pnlNotification = null;
    private RGUIPanel _pnlUnlock = null;
    private RGUIPanel _pnlCheats = null;
    private RGUIPanel _pnlLevelPreview = null;
    private RGUIPanel _pnlStore = null;
    private RGUIPanel _pnlLoad = null;
    private RGUIPanel _pnlConnect = null;

    private RGUIPanel _pnlGadget = null;
    private RGUIPanel _pnlPopup = null;

    private RGUIPanel _pnlControls = null;
    private RGUIPanel _pnlCinematic = null;
    private RGUIPanel _pnlItemTimer = null;
    private RGUIPanel _pnlScore = null;
    private RGUIPanel _pnlScoreInfo = null;
    private RGUIPanel _pnlObjective = null;
    private RGUIPanel _pnlInfo = null;
    private RGUIPanel _pnlInfoLevel = null;
    private RGUIPanel _pnlFlowButtons = null;
    private RGUIPanel _pnlFlowExitButtons = null;

    private RGUIPanel _pnlResults = null;
    private RGUIPanel _pnlResultsObjective = null;
    private RGUIPanel _pnlResultsFail = null;
    private RGUIPanel _pnlLeaderboard = null;

    private RGUIPanel _pnlCurrency = null;
    private RGUIPanel _pnlEnergy = null;
    private RGUIPanel _pnlPause = null;
    private RGUIPanel _pnlHUDButtons = null;
    private RGUIPanel _pnlTutorial = null;
    private RGUIPanel _pnlTutorialAnim = null;
    
    /// <summary>
    /// Panel components fetched once in UILoad_Game, so the frequent message handlers skip a
    /// GetComponent call each time.
    /// </summary>
    private PanelControls _controlsPanel = null;
    private PanelScore _scorePanel = null;
    private PanelScoreInfo _scoreInfoPanel = null;
    private PanelObjective _objectivePanel = null;

    /// <summary>
    /// Set by ShowPopup and cleared by HidePopup; while it is true, Update sends Escape to the
    /// popup and ignores the menu and HUD states.
    /// </summary>
    private bool _popupActive = false;
    private bool _animActive = false;
    /// <summary>
    /// False until the first menu or game load finishes. It makes ShowLoadingScreen and
    /// ShowConnecting use the intro panel instead of the load panel.
    /// </summary>
    private bool _introComplete = false;
	/// <summary>
	/// Set at the end of the SwapAtlases coroutine; UILoad_Intro holds before loading further
	/// panels until it is true.
	/// </summary>
	private bool _atlasInitialized = false;

    private Welderix.Util.MessageRouter.Handler _messageHandler;

	/// <summary>
	/// Static, so the value is shared by every instance and kept across scene loads; this class
	/// only stores it.
	/// </summary>
	private static bool _atlasSD=false;
	public static bool AtlasSD { get { return _atlasSD; } set{ _atlasSD = value; } }

	private UIState _state;
    private MenuState _stateMenu;
    private HUDState _stateHUD;
    /// <summary>
    /// Starts at the first tutorial step; other code moves it forward through the StateTutorial
    /// setter.
    /// </summary>
    private TutorialState _stateTutorial = TutorialState.CONTROLS_BASIC;

    public UIState State { get { return _state; } }
    public HUDState StateHUD { get { return _stateHUD; } }
    public MenuState StateMenu { get { return _stateMenu; } }

    public TutorialState StateTutorial { get { return _stateTutorial; } set { _stateTutorial = value; } }

	/// <summary>
	/// Claimed by the first UIManager to run Awake; later copies destroy themselves.
	/// </summary>
	private static UIManager _instance;

	public static UIManager Instance
	{
		get { return _instance; }
	}

	private Camera _uiCamera = null;

	public Camera UICamera { get { return _uiCamera; } }

	/// <summary>
	/// Left, top, right and bottom edges in UI units, centred on zero. The 1024 by 768 default is
	/// replaced in Awake by GetRelativeBounds.
	/// </summary>
	private static Vector4 _relativeBounds = new Vector4(-512, 384, 512, -384);
	public static Vector4 RelativeBounds { get { return UIManager._relativeBounds; } }

	private static Vector2 _relativeSize = new Vector2(1024, 768);
	public static Vector2 RelativeSize { get { return UIManager._relativeSize; } }

	public bool PopupActive { get { return _popupActive; } }
    public bool AnimActive { get { return _animActive; } }

	#endregion

	//--------------------------------------------------------------------------------------------------------

	#region Unity

	private void Awake()
	{
		// A second UIManager, for example one placed in a scene that loads later, destroys its own
		// GameObject and stops here, so it never subscribes to notifications or looks up anchors.
		if(_instance)
		{
			Destroy(this.gameObject);
			return;
		}
		else
		{
			_instance = this;
			// Keeps this object, with its UI camera and anchors, alive across scene loads. Panels
			// parented under the anchors are removed by UnloadUI instead.
			DontDestroyOnLoad(this);
		}

		// The child objects must exist with exactly these names; if one is missing, the
		// .gameObject or GetComponent access throws.
		Transform cameraT = this.transform.FindChild("UICamera");
		_uiCamera = cameraT.GetComponent<Camera>();

		_anchorTopLeft = cameraT.FindChild("AnchorTopLeft").gameObject;
		_anchorTop = cameraT.FindChild("AnchorTop").gameObject;
		_anchorTopRight = cameraT.FindChild("AnchorTopRight").gameObject;
		_anchorCenterLeft = cameraT.FindChild("AnchorCenterLeft").gameObject;
		_anchorCenter = cameraT.FindChild("AnchorCenter").gameObject;
		_anchorCenterRight = cameraT.FindChild("AnchorCenterRight").gameObject;
		_anchorBottomLeft = cameraT.FindChild("AnchorBottomLeft").gameObject;
		_anchorBottom = cameraT.FindChild("AnchorBottom").gameObject;
		_anchorBottomRight = cameraT.FindChild("AnchorBottomRight").gameObject;

		// Reads the UIRoot on this same object, so that component must be present before the first
		// panel is placed.
		GetRelativeBounds();

        // Removed again in OnDestroy; duplicates return before this line, so their OnDestroy
        // removes a handler that was never added, which does nothing.
        NotificationSystem.OnNewNotifications += OnNewNotification;

		// Started by name; UnloadUI stops coroutines by name, but it does not list this one.
		StartCoroutine("SwapAtlases");
	}
	
	/// <summary>
	/// Lets the atlas swap run, waits one frame (yield return 0), and only then builds the load
	/// panel and frees unused assets. UILoad_Intro depends on the flag set at the end.
	/// </summary>
	private IEnumerator SwapAtlases()
	{
		gameObject.GetComponent<AtlasSwapper>().SwapAtlases();
		yield return 0;
		// The load panel is built here, once, rather than by a scene loader; ShowLoadingScreen
		// uses it after the intro is complete.
		_pnlLoad = LoadMenu("Prefabs/UI/Panel_Load");
		
		Resources.UnloadUnusedAssets();
		
		_atlasInitialized = true;
		yield break;
	}

	private void Start()
	{


        // Destroy is deferred to the end of the frame, so a duplicate may still receive Start.
        // This guard keeps it from starting its own message wiring.
        if(_instance != this) return;
		StartCoroutine("DelayedStart");

	}

	/// <summary>
	/// Escape is also what Unity reports for the Android back key. An open popup takes the key
	/// first; otherwise the reaction depends on the top state and its sub-state, and any state not
	/// listed ignores the key.
	/// </summary>
	private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (_popupActive)
            {
                // Passes false to the popup's override handler; no menu or HUD transition is
                // attempted while a popup is open.
                _pnlPopup.GetComponent<PanelPopup>().OnButton_Override(false);
            }
            else
            {
                switch (_state)
                {
                    case UIState.MENU:

                        switch (_stateMenu)
                        {
                            case MenuState.CHEATS:
                            case MenuState.GADGET:
                                // Back from the cheats and gadget screens returns to the hub
                                // they open from; the hub and the other secondary screens
                                // (the inbox opens from the map) step back to the main map.
                                AttemptMenuTransition(MenuState.HUB);
                                break;
                            case MenuState.NOTIFICATION:
                            case MenuState.ACHIEVEMENTS:
                            case MenuState.HUB:
                            case MenuState.MAP_UNLOCK:
                            case MenuState.OPTIONS:
                                AttemptMenuTransition(MenuState.MAP_MAIN);
                                break;
                            case MenuState.MAP_MAIN:
                                // The exit prompt appears only when the map reports IDLE; in any
                                // other map state the key press is dropped.
                                if (UIMapManager.Instance.State == UIMapManager.MapState.IDLE)
                                {

                                    ShowPopup(PanelPopup.PopupType.INFO, "PopupExitTitle", "PopupExitInfo", OnPopup_Exit);
                                }
                                break;
                            case MenuState.STORE:
                                // PanelStore remembers the menu state recorded by ShowStore
                                // through DisplayStore, so Back returns to the screen that opened
                                // the store.
                                AttemptMenuTransition(_pnlStore.GetComponent<PanelStore>().LastMenuState);
                                break;
                        }
                    	break;
                        
                    case UIState.GAME:
                        switch (_stateHUD)
                        {
                            // These calls only ask LevelManager to change its state; the HUD
                            // changes later, when LevelManager's StateChangeMessage reaches
                            // OnMessage_LevelStateChange.
                            case HUDState.GAME:
                                LevelManager.Instance.AttemptLevelPause();
                                break;
                            case HUDState.PAUSED:
                                LevelManager.Instance.AttemptLevelQuit();
                                break;
                            case HUDState.PREGAME_GADGET:
                                AttemptHUDTransition(HUDState.PREGAME_GOAL);
                                break;
                            case HUDState.PREGAME_GOAL:
                                // From the level preview, Back leaves the level by reloading the
                                // scene named "Main", which goes through the full loading-screen
                                // path.
                                LoadLevel("Main");
                                break;
                            case HUDState.RESULTS_FAIL:
                            case HUDState.RESULTS_COMPLETE:
                                LevelManager.Instance.AttemptLevelReset(false);
                                break;
                            case HUDState.STORE:
                                AttemptHUDTransition(_pnlStore.GetComponent<PanelStore>().LastHUDState);
                                break;
                        }
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Callback for the exit popup opened from the main map; quits only when the popup reports
    /// true.
    /// </summary>
    private void OnPopup_Exit(bool exit)
    {
        if (exit)
        {
            Application.Quit();
        }
    }
    /// <summary>
    /// Polls once per frame until GameManager's state ranks above INITIAL in its enum order, then
    /// subscribes to the message handlers. Messages sent before that point never reach this object;
    /// OnDestroy removes all of them.
    /// </summary>
    private IEnumerator DelayedStart()
    {
         while(GameManager.State <= GameManager.GameState.INITIAL) yield return 0;

         _messageHandler = new Welderix.Util.MessageRouter.Handler();
         _messageHandler.AddHandler<ScoreManager.ScoreUpdateMessage>(OnMessage_ScoreUpdate);
         _messageHandler.AddHandler<ScoreManager.MultiplierUpdateMessage>(OnMessage_MultiplierUpdate);
         _messageHandler.AddHandler<PlayerPhysics.PlayerGadgetItemMessage>(OnMessage_PlayerGadgetItem);
         _messageHandler.AddHandler<PlayerPhysics.StateChangeMessage>(OnMessage_PlayerStateChange);
         _messageHandler.AddHandler<ObjectiveManager.ChallengeObjectiveMessage>(OnMessage_ChallengeObjective);
         _messageHandler.AddHandler<ObjectiveManager.ScoreObjectiveMessage>(OnMessage_ScoreObjective);
         _messageHandler.AddHandler<LevelManager.StateChangeMessage>(OnMessage_LevelStateChange);
    }

	#endregion

	//--------------------------------------------------------------------------------------------------------
	
	#region Globals ----------------------------------------------------------------------------------
	
	
	public void LoadLevel(string level, bool levelTip = false)
	{
		_state = UIState.LOAD;
		
		ShowLoadingScreen(true, levelTip);
		
		// Started by the IEnumerator, not by name, so UnloadUI's name-based StopCoroutine calls do
		// not stop this coroutine.
		StartCoroutine(DelayedLoadLevel(level));
	}
	
	/// <summary>
	/// The first end-of-frame wait lets the frame that shows the loading screen finish before the
	/// panels are destroyed. The second puts another frame boundary between that teardown and the
	/// start of the async load.
	/// </summary>
	private IEnumerator DelayedLoadLevel(string level)
	{
		yield return new WaitForEndOfFrame();
		
		UnloadUI();
		
		yield return new WaitForEndOfFrame();
		
		// The returned operation is not kept; OnLevelWasLoaded continues the flow once the scene
		// is in.
		Application.LoadLevelAsync(level);
	}	
	
	/// <summary>
	/// Before the intro is complete, the intro panel acts as the loading screen and the tip flag is
	/// ignored. After that, the load panel is used and shows a tip only when levelTip is true.
	/// </summary>
	public void ShowLoadingScreen(bool show, bool levelTip = false)
	{
		if(_introComplete)
		{
			if(show)
			{
				_pnlLoad.Enable(true);
				_pnlLoad.GetComponent<PanelLoad>().ShowTip(levelTip);
			}
			else
			{
				_pnlLoad.Disable(true);
			}	
		}
		else
		{
			if(show) _pnlIntro.Enable(true);
			else _pnlIntro.Disable(true);	
		}
	}
	
	/// <summary>
	/// Unity calls this with the build index of the scene just loaded. It does nothing until a
	/// GameManager exists and has moved past INITIAL. StopAllCoroutines ends any loader still
	/// running from the previous scene before the UI is rebuilt.
	/// </summary>
	private void OnLevelWasLoaded(int level)
	{	
        if(_instance != this) return;
	    if (!GameManager.Instance)
	    	return;
	    if (GameManager.State <= GameManager.GameState.INITIAL)
	    	return;
		
        StopAllCoroutines();
        UnloadUI();
        LoadLevelSpecificUI(level);
	}

	/// <summary>
	/// Scene 0 is sent on to "Main" instead of getting UI, scene 1 gets the main menu, and any
	/// other index gets the in-game HUD; for example, index 3 runs UILoad_Game. The loaders are
	/// started by name so that UnloadUI can stop them by name.
	/// </summary>
	public void LoadLevelSpecificUI(int level)
	{
		switch (level)
		{
			case 0:
                LoadLevel("Main");
				return;
			case 1:
				StartCoroutine("UILoad_MainMenu");
				break;
			default:
				StartCoroutine("UILoad_Game");
				break;
		}	
	}
	
	/// <summary>
	/// The intro panel is built before the wait, so it is already visible while the atlases are
	/// still being swapped; the connect panel and the INTRO state come only after the swap.
	/// </summary>
	public IEnumerator UILoad_Intro()
	{
		// Wait for the atlases to be initialized
		_pnlIntro = LoadMenu("Prefabs/UI/Panel_Intro");
		while(!_atlasInitialized) yield return 0;
		
		_pnlConnect = LoadMenu("Prefabs/UI/Panel_Connect");

        _state = UIState.INTRO;
		
        yield return new WaitForEndOfFrame();
	}
	
	#endregion

	//--------------------------------------------------------------------------------------------------------
	
	#region Main Menu ----------------------------------------------------------------------------------

	private IEnumerator UILoad_MainMenu()
    {
        GameObject map = (GameObject)Instantiate((GameObject)Resources.Load("Prefabs/UI/UIMap", typeof(GameObject)), Vector3.zero, Quaternion.identity);

        PanelMap mapPanel = LoadMenu("Prefabs/UI/Panel_Map").GetComponent<PanelMap>();
        
        _pnlAchievements = LoadMenu("Prefabs/UI/Panel_Achievements");
        _pnlCurrency = LoadMenu("Prefabs/UI/Panel_Currency");
        _pnlGadget = LoadMenu("Prefabs/UI/Panel_Gadget");
        _pnlHUB = LoadMenu("Prefabs/UI/Panel_HUB");
        _pnlFlowExitButtons = LoadMenu("Prefabs/UI/Panel_FlowExitButtons");
        _pnlMain = LoadMenu("Prefabs/UI/Panel_Main");
        _pnlNotification = LoadMenu("Prefabs/UI/Panel_Notification");
        _pnlStore = LoadMenu("Prefabs/UI/Panel_Store");
        _pnlPopup = LoadMenu("Prefabs/UI/Panel_Popup");
        _pnlCheats = LoadMenu("Prefabs/UI/Panel_Cheats");
        _pnlUnlock = LoadMenu("Prefabs/UI/Panel_Unlock");
        _pnlConnect = LoadMenu("Prefabs/UI/Panel_Connect");
        _pnlLevelPreview = LoadMenu("Prefabs/UI/Panel_LevelPreview");

		// The map object instantiated above supplies UIMapManager.Instance, so this waits for that
		// object to register rather than assuming it is ready in the same frame.
		while (!UIMapManager.Instance)
			yield return 0;
        
        UIMapManager.Instance.InitializeMapCamera(mapPanel.topLeft, mapPanel.bottomRight);

        // MENU state is entered only once the map has left INITIAL, so menu transitions never reach a
        // map that is not ready.
        while (UIMapManager.Instance.State == UIMapManager.MapState.INITIAL)
            yield return 0;

        _state = UIState.MENU;
        // TransitionOffMenu has no case for INITIAL, so the first transition only turns panels on.
        // With INITIAL as the previous state, MAP_MAIN falls into the default branch and enables
        // the main and level-preview panels.
        _stateMenu = MenuState.INITIAL;

        if(!_introComplete)
        {
            PanelIntro introPanel = _pnlIntro.GetComponent<PanelIntro>();
            // Runs on the intro panel, so the loader resumes only when that panel's DelayedTap
            // finishes.
            yield return introPanel.StartCoroutine(introPanel.DelayedTap());
        }
      
        yield return AudioManager.Instance.StartCoroutine(AudioManager.Instance.LoadLevelMusic(true));

        ShowLoadingScreen(false);

        if(!_introComplete)
        {
            _pnlIntro.GetComponent<PanelIntro>().UnloadIntro();
            _introComplete = true;
        }

        // The music starts only after LoadLevelMusic has completed, because that coroutine was
        // awaited above.
        AudioManager.Instance.PlayMusic(2f);

        // With no saved map progress (NULL), the menu opens on MAP_MAIN. Otherwise it opens on
        // MAP_PROGRESS, which only calls ShowMapProgress; the main panels appear later, when
        // MAP_PROGRESS moves to MAP_MAIN and hits the default branch.
        AttemptMenuTransition(GameManager.PersistentData.MapProgressState == UIMapManager.MapProgressState.NULL ? MenuState.MAP_MAIN : MenuState.MAP_PROGRESS);

        yield break;
    }

	#endregion

	//--------------------------------------------------------------------------------------------------------

	#region Game ----------------------------------------------------------------------------------
  
    private IEnumerator UILoad_Game()
    {
        _pnlGadget = LoadMenu("Prefabs/UI/Panel_Gadget");
        _pnlControls = LoadMenu("Prefabs/UI/Panel_Controls");
        _pnlCinematic = LoadMenu("Prefabs/UI/Panel_Cinematic");
        _pnlItemTimer = LoadMenu("Prefabs/UI/Panel_ItemTimer");
        _pnlScore = LoadMenu("Prefabs/UI/Panel_Score");
        _pnlScoreInfo = LoadMenu("Prefabs/UI/Panel_ScoreInfo");
        _pnlObjective = LoadMenu("Prefabs/UI/Panel_Objective");
        _pnlCurrency = LoadMenu("Prefabs/UI/Panel_Currency");
        _pnlEnergy = LoadMenu("Prefabs/UI/Panel_Energy");
        _pnlLeaderboard = LoadMenu("Prefabs/UI/Panel_Leaderboard");
        _pnlInfo = LoadMenu("Prefabs/UI/Panel_Info");
        _pnlInfoLevel = LoadMenu("Prefabs/UI/Panel_InfoLevel");
        _pnlFlowButtons = LoadMenu("Prefabs/UI/Panel_FlowButtons");
        _pnlFlowExitButtons = LoadMenu("Prefabs/UI/Panel_FlowExitButtons");
        _pnlResults = LoadMenu("Prefabs/UI/Panel_Results");
        _pnlResultsObjective = LoadMenu("Prefabs/UI/Panel_ResultsObjective");
        _pnlResultsFail = LoadMenu("Prefabs/UI/Panel_ResultsFail");
        _pnlPause = LoadMenu("Prefabs/UI/Panel_Pause");
        _pnlPopup = LoadMenu("Prefabs/UI/Panel_Popup");
        _pnlHUDButtons = LoadMenu("Prefabs/UI/Panel_HUDButtons");
        _pnlTutorial = LoadMenu("Prefabs/UI/Panel_Tutorial");
        _pnlTutorialAnim = LoadMenu("Prefabs/UI/Panel_TutorialAnim");

        _pnlStore = LoadMenu("Prefabs/UI/Panel_Store");
        _pnlConnect = LoadMenu("Prefabs/UI/Panel_Connect");

        _controlsPanel = _pnlControls.GetComponent<PanelControls>();
        _scorePanel = _pnlScore.GetComponent<PanelScore>();
        _scoreInfoPanel = _pnlScoreInfo.GetComponent<PanelScoreInfo>();
        _objectivePanel = _pnlObjective.GetComponent<PanelObjective>();


        // GAME state is entered once all panels exist, and the loading screen stays up until the
        // level manager leaves INITIAL.
        _state = UIState.GAME;
        // TransitionOffHUD has no case for INITIAL, so the first level-driven HUD change only
        // enables panels.
        _stateHUD = HUDState.INITIAL;

        while(LevelManager.State == LevelManager.LevelState.INITIAL)
            yield return 0;

        ShowLoadingScreen(false);
        
        if(!_introComplete)
        {
            _pnlIntro.GetComponent<PanelIntro>().UnloadIntro();
            _introComplete = true;
        }
    }

	#endregion

	//--------------------------------------------------------------------------------------------------------

	#region General ----------------------------------------------------------------------------------

	private void UnloadUI()
	{
		// Stops the intro, menu and game loaders by the names they are started under.
		StopCoroutine("UILoad_Intro");
		StopCoroutine("UILoad_MainMenu");
		StopCoroutine("UILoad_Game");
		
		// Removes every direct child of each anchor unless it is tagged "Persistent"; the anchors
		// themselves stay.
		foreach(UIAnchor a in this.gameObject.GetComponentsInChildren<UIAnchor>())
		{
			// Destroy only takes effect at the end of the frame, so childCount and the indices
			// stay stable while this loop runs.
			for(int i = 0; i < a.transform.childCount; i ++)
			{
				GameObject g = (a.transform.GetChild(i)).gameObject;

				if(g.tag != "Persistent")
					Destroy((a.transform.GetChild(i)).gameObject);	
			}
		}

        // Checked for null because the map exists only after the main menu has been loaded.
        if (UIMapManager.Instance != null)
            UIMapManager.Instance.UnloadMap();
        
        // Frees assets that the destroyed panels no longer reference and forces a garbage
        // collection while the loading screen covers the screen.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
	}

    /// <summary>
    /// Loads the prefab from a Resources path and reads the anchor side set on the prefab's
    /// RGUIPanel. It then instantiates the prefab under the matching anchor through
    /// NGUITools.AddChild and calls Initialize on the copy. The path must exist, or the
    /// GetComponent call on the null result throws. The method returns null if the prefab has no
    /// RGUIPanel or its side has no case here. For example, a prefab marked Side.Left ends up under
    /// _anchorCenterLeft.
    /// </summary>
    private RGUIPanel LoadMenu(string menuName)
    {
        GameObject prefabGO = (GameObject)Resources.Load(menuName, typeof(GameObject));
        RGUIPanel panelScript = prefabGO.GetComponent<RGUIPanel>();
        RGUIPanel panelScriptInstance = null;

        if (panelScript)
        {
            GameObject anchorGO = null;
            switch (panelScript.anchor)
            {
                case UIAnchor.Side.TopLeft:
                    anchorGO = _anchorTopLeft;
                    break;
                case UIAnchor.Side.Top:
                    anchorGO = _anchorTop;
                    break;
                case UIAnchor.Side.TopRight:
                    anchorGO = _anchorTopRight;
                    break;
                case UIAnchor.Side.Left:
                    anchorGO = _anchorCenterLeft;
                    break;
                case UIAnchor.Side.Center:
                    anchorGO = _anchorCenter;
                    break;
                case UIAnchor.Side.Right:
                    anchorGO = _anchorCenterRight;
                    break;
                case UIAnchor.Side.BottomLeft:
                    anchorGO = _anchorBottomLeft;
                    break;
                case UIAnchor.Side.Bottom:
                    anchorGO = _anchorBottom;
                    break;
                case UIAnchor.Side.BottomRight:
                    anchorGO = _anchorBottomRight;
                    break;
            }

            if (anchorGO)
            {
                GameObject go = NGUITools.AddChild(anchorGO, prefabGO);
                panelScriptInstance = go.GetComponent<RGUIPanel>();
                panelScriptInstance.Initialize();
            }
        }

        return panelScriptInstance;
    }

    /// <summary>
    /// Unlike the HUD version, this does not skip a change to the current state: asking for STORE
    /// while in STORE hides and then shows the store again.
    /// </summary>
    public void AttemptMenuTransition(MenuState newState)
    {
        if (_state != UIState.MENU) return;
        DoMenuTransition(newState);
    }
    /// <summary>
    /// Both steps get the old state before _stateMenu is updated, so each can leave alone the
    /// panels that stay visible across the change.
    /// </summary>
    private void DoMenuTransition(MenuState newState)
    {
        TransitionOffMenu(newState, _stateMenu);
        TransitionOnMenu(newState, _stateMenu);
        _stateMenu = newState;
    }
    /// <summary>
    /// Several screens act as overlays that leave the screen under them up. GADGET going to STORE
    /// keeps the gadget panels. HUB is hidden only when moving to MAP_MAIN. MAP_MAIN hides its
    /// panels only when moving to MAP_PROGRESS. States with no case, such as INITIAL, OPTIONS and
    /// SETTINGS, hide nothing.
    /// </summary>
    private void TransitionOffMenu(MenuState newState, MenuState prevState)
    {
        switch (prevState)
        {
            case MenuState.ACHIEVEMENTS:
                _pnlAchievements.Disable();
                break;

            case MenuState.GADGET:
                 switch (newState)
                {
                    case MenuState.STORE:
                        break;
                    default:
                        _pnlGadget.Disable();
                        _pnlFlowExitButtons.Disable();                    
                        _pnlCurrency.Disable();        
                        break;
                }
                break;

            case MenuState.HUB:
                switch (newState)
                {
                    case MenuState.MAP_MAIN: _pnlHUB.Disable(); break;
                }
                break;
            case MenuState.MAP_MAIN:
                switch (newState)
                {
                    case MenuState.MAP_PROGRESS:
                        _pnlMain.Disable();
                        _pnlLevelPreview.Disable();
                        break;
                }
                break;
            case MenuState.MAP_PROGRESS:
                break;

            case MenuState.MAP_UNLOCK:
                _pnlUnlock.Disable(true);
                break;

            case MenuState.NOTIFICATION:
                _pnlNotification.Disable();
                _pnlFlowExitButtons.Disable();
                break;

            case MenuState.CHEATS:
				_pnlCheats.Disable();
				_pnlFlowExitButtons.Disable();
				break;
            case MenuState.STORE:
                _pnlStore.Disable();
                break;
        }
    }
    /// <summary>
    /// Mirrors TransitionOffMenu: a screen that was never hidden is not enabled again. For example,
    /// HUB to GADGET leaves the hub panel up, and GADGET back to HUB only hides the gadget panels,
    /// because the hub is enabled only when arriving from MAP_MAIN.
    /// </summary>
    private void TransitionOnMenu(MenuState newState, MenuState prevState)
    {
        switch (newState)
        {
			case MenuState.ACHIEVEMENTS: 
				_pnlAchievements.Enable(); 
				break;
				
			case MenuState.GADGET:
                switch (prevState)
                {
                    case MenuState.STORE:
                        break;
                    default:
						_pnlGadget.Enable(); 
						_pnlCurrency.Enable();
						_pnlFlowExitButtons.Enable();
						// The flow-exit panel is shared by several screens, so it is told which
						// state it is now serving each time it is shown.
						_pnlFlowExitButtons.GetComponent<PanelFlowExitButtons>().ShowFlowButtons(newState);
                        break;
                }
				break;
				
			case MenuState.HUB: 
                switch (prevState)
                {
                    case MenuState.MAP_MAIN: _pnlHUB.Enable(); break;
                }
				break;

			// Main and level-preview are turned back on only when arriving from a state that hid
			// them or never had them, such as INITIAL or MAP_PROGRESS; overlay screens listed here
			// left them visible.
			case MenuState.MAP_MAIN:
                switch (prevState)
                {
                    case MenuState.ACHIEVEMENTS:
                    case MenuState.HUB:
                    case MenuState.MAP_UNLOCK:
                    case MenuState.NOTIFICATION:
                    case MenuState.OPTIONS:
                    case MenuState.STORE:
                        break;
                    default:
                        _pnlMain.Enable();
                        _pnlLevelPreview.Enable();
                        break;
                }
				break;

			case MenuState.MAP_PROGRESS:
				// Relies on the map manager created in UILoad_MainMenu; this state does not enable
				// any panel itself.
				UIMapManager.Instance.ShowMapProgress();
				break;

            case MenuState.NOTIFICATION:
                _pnlNotification.Enable();
                _pnlFlowExitButtons.Enable();
                _pnlFlowExitButtons.GetComponent<PanelFlowExitButtons>().ShowFlowButtons(newState);
                break;

            case MenuState.CHEATS:
				_pnlCheats.Enable();
				_pnlFlowExitButtons.Enable();
				_pnlFlowExitButtons.GetComponent<PanelFlowExitButtons>().ShowFlowButtons(newState);
				break;

            case MenuState.STORE:
                _pnlStore.Enable();
                break;
        }
    }

    /// <summary>
    /// The same-state check means repeated LevelManager messages for the state already shown do not
    /// replay the hide and show steps.
    /// </summary>
    public void AttemptHUDTransition(HUDState newState)
    {
        if (_state != UIState.GAME || _stateHUD == newState) return;
        DoHUDTransition(newState);
    }
	private void DoHUDTransition(HUDState newState)
	{
		TransitionOffHUD(newState, _stateHUD);
		TransitionOnHUD(newState, _stateHUD);
		_stateHUD = newState;
	}

	/// <summary>
	/// Hides what the old HUD state showed, depending on where the HUD is going. Every leaderboard
	/// check must match the condition used when it was enabled, so _stateTutorial must give the
	/// same answer at both ends.
	/// </summary>
	private void TransitionOffHUD(HUDState newState, HUDState prevState)
	{
		switch(prevState)
		{
			case HUDState.PREGAME_GOAL: 
				_pnlInfo.Disable();
				_pnlInfoLevel.Disable();
				_pnlFlowExitButtons.Disable();
				_pnlFlowButtons.Disable();
                if(_stateTutorial > TutorialState.CURRENCY)
                    _pnlLeaderboard.Disable();
				break;
			
			case HUDState.PREGAME_GADGET:
                if(newState != HUDState.STORE)
                {
                    _pnlGadget.Disable();                   
                    _pnlCurrency.Disable();
					_pnlFlowButtons.Disable();
                    _pnlFlowExitButtons.Disable();
                }
				break;
			
			case HUDState.GAME_START: 
				_pnlCinematic.Disable();
				break;

			case HUDState.GAME: 

				switch(newState)
				{
					case HUDState.PAUSED:
						// Pausing keeps the score info and item timer enabled but sets their alpha
						// to 0. Resuming to GAME restores the alpha instead of rebuilding them.
						_pnlControls.Disable(true);
						_pnlScoreInfo.alpha = 0;
						_pnlItemTimer.alpha = 0;
						_pnlHUDButtons.GetComponent<PanelHUDButtons>().EnablePause(true);
						break;
                    default:
						// Each of these hides passes true only when the next state is
						// RESULTS_FAIL; any other target passes false.
						_pnlScore.Disable(newState == HUDState.RESULTS_FAIL);
						_pnlControls.Disable(newState == HUDState.RESULTS_FAIL);
						_pnlScoreInfo.Disable();
						_pnlItemTimer.Disable();
						_pnlObjective.Disable(newState == HUDState.RESULTS_FAIL);
                        _pnlHUDButtons.Disable(newState == HUDState.RESULTS_FAIL);
                        break;
				}
				break;

			case HUDState.PAUSED: 
				_pnlPause.Disable(true);
				_pnlFlowButtons.Disable(true);
				_pnlFlowExitButtons.Disable(true);
				// Leaving pause for the level preview, a restart or a failure takes down the whole
				// in-game HUD. The two faded panels get alpha 1 back, so they are visible the next
				// time they are enabled. PAUSED to GAME has no case here and is handled in
				// TransitionOnHUD.
				switch(newState)
				{
					case HUDState.PREGAME_GOAL:
					case HUDState.GAME_START:
					case HUDState.RESULTS_FAIL:
                        _pnlHUDButtons.Disable(true);
						_pnlScore.Disable(true);
						_pnlObjective.Disable(true);
						_pnlScoreInfo.Disable(true);
						_pnlItemTimer.Disable(true);
						
						_pnlScoreInfo.alpha = 1;
						_pnlItemTimer.alpha = 1;
						break;
				}
				break;
			
			case HUDState.ENDGAME: 
				break;
			
			case HUDState.RESULTS_FAIL:

                // Opening the store from the fail screen leaves the fail panels up;
                // TransitionOnHUD skips showing them again when coming back from STORE.
                if (newState != HUDState.STORE)
                {
                    _pnlResultsFail.Disable();
                    _pnlEnergy.Disable();
                    _pnlCurrency.Disable();
                    _pnlFlowButtons.Disable();
                    _pnlFlowExitButtons.Disable();
                }
				break;
			
			case HUDState.RESULTS_OBJECTIVE: 
				_pnlResultsObjective.Disable();
				break;
			
			case HUDState.RESULTS_SCORE: 
                break;
			
			case HUDState.RESULTS_COMPLETE: 
                if(newState != HUDState.STORE)
                {
                    // Going from RESULTS_COMPLETE to PREGAME_GOAL keeps the leaderboard and level
                    // info up; the PREGAME_GOAL case in TransitionOnHUD skips re-enabling them
                    // after RESULTS_COMPLETE.
                    if(StateTutorial > TutorialState.CURRENCY && newState != HUDState.PREGAME_GOAL)
                        _pnlLeaderboard.Disable();
                    _pnlCurrency.Disable();
                    _pnlResults.Disable();
                    _pnlFlowButtons.Disable();
                    _pnlFlowExitButtons.Disable();
                    
                    if(newState != HUDState.PREGAME_GOAL)
                        _pnlInfoLevel.Disable();
                }
				break;

            case HUDState.STORE:
                _pnlStore.Disable();
                break;
		}
	}
	

	/// <summary>
	/// Shows the new HUD state's panels. Wherever TransitionOffHUD kept panels, for a trip through
	/// STORE, RESULTS_COMPLETE or PAUSED, this skips the matching enables.
	/// </summary>
	private void TransitionOnHUD(HUDState newState, HUDState prevState)
	{
		switch(newState)
		{
			case HUDState.PREGAME_GOAL: 
                if(prevState != HUDState.RESULTS_COMPLETE)
                {
				    _pnlInfoLevel.Enable();
                    if(_stateTutorial > TutorialState.CURRENCY)
                        _pnlLeaderboard.Enable();
                }
                _pnlInfo.Enable();
                _pnlFlowButtons.Enable();
				_pnlFlowButtons.GetComponent<PanelFlowButtons>().ShowFlowButtons(newState);  
				_pnlFlowExitButtons.Enable();
				_pnlFlowExitButtons.GetComponent<PanelFlowExitButtons>().ShowFlowButtons(newState);
				break;
				
			case HUDState.PREGAME_GADGET:
                if (prevState != HUDState.STORE)
                {
                    _pnlGadget.Enable();
                    _pnlCurrency.Enable();
                    _pnlFlowExitButtons.Enable();
                    _pnlFlowExitButtons.GetComponent<PanelFlowExitButtons>().ShowFlowButtons(newState);
                }
				break;
				
			case HUDState.GAME_START: 
				_pnlCinematic.Enable();
				break;
				
			case HUDState.GAME: 
                // Coming back from pause only undoes what pausing did: it restores the two alphas
                // and switches the pause button back with EnablePause(false). The full HUD enable
                // is used only when arriving from any other state.
                if (prevState != HUDState.PAUSED)
                {
                    _pnlScore.Enable();
                    _pnlScoreInfo.Enable();
                    _pnlItemTimer.Enable();
                    _pnlHUDButtons.Enable();
                    if (StateTutorial > TutorialState.CURRENCY)
                        _pnlObjective.Enable();
                }
                else
                {
                    _pnlScoreInfo.alpha = 1;
                    _pnlItemTimer.alpha = 1;
                    _pnlHUDButtons.GetComponent<PanelHUDButtons>().EnablePause(false);
                }

                // Enabled on every entry to GAME, because pausing disabled the controls panel.
                _pnlControls.Enable();
				break;
				
			case HUDState.PAUSED: 
				_pnlPause.Enable();
				_pnlFlowButtons.Enable();
				_pnlFlowButtons.GetComponent<PanelFlowButtons>().ShowFlowButtons(newState);
				// The exit buttons on the pause screen appear only when PlayerPrefs holds the
				// "firstTime" key.
				if(PlayerPrefs.HasKey("firstTime"))
				{
					_pnlFlowExitButtons.Enable();
					_pnlFlowExitButtons.GetComponent<PanelFlowExitButtons>().ShowFlowButtons(newState);
				}
				break;
				
			case HUDState.ENDGAME: 
				break;
				
			case HUDState.RESULTS_FAIL:
                if (prevState != HUDState.STORE)
                {
                    _pnlCurrency.Enable();
                    _pnlEnergy.Enable();
                    // Passes false only when the previous state was RESULTS_OBJECTIVE, and true
                    // for any other.
                    _pnlResultsFail.Enable(!(prevState == HUDState.RESULTS_OBJECTIVE));
                    _pnlFlowButtons.Enable();
                    _pnlFlowButtons.GetComponent<PanelFlowButtons>().ShowFlowButtons(newState);
                    _pnlFlowExitButtons.Enable();
                    _pnlFlowExitButtons.GetComponent<PanelFlowExitButtons>().ShowFlowButtons(newState);
                }

			    break;
				
			// This is the only results state reached from OnMessage_LevelStateChange.
			// RESULTS_SAVE, RESULTS_SCORE and RESULTS_COMPLETE are entered only through direct
			// AttemptHUDTransition calls.
			case HUDState.RESULTS_OBJECTIVE: 	
				_pnlResultsObjective.Enable();
				
				break;
				
			case HUDState.RESULTS_SAVE:
				_pnlResults.Enable();
				break;
				
			case HUDState.RESULTS_SCORE:
				_pnlCurrency.Enable();
				break;
				
			case HUDState.RESULTS_COMPLETE: 
                if (prevState != HUDState.STORE)
                {
                    if (StateTutorial > TutorialState.CURRENCY)
                        _pnlLeaderboard.Enable();
                    _pnlInfoLevel.Enable();
                    _pnlFlowButtons.Enable();
                    _pnlFlowButtons.GetComponent<PanelFlowButtons>().ShowFlowButtons(newState);
                    _pnlFlowExitButtons.Enable();
                    _pnlFlowExitButtons.GetComponent<PanelFlowExitButtons>().ShowFlowButtons(newState);
                }
				break;

            case HUDState.STORE:
                _pnlStore.Enable();
                break;
		}
	}

    /// <summary>
    /// Needs the level-preview panel, which only UILoad_MainMenu creates.
    /// </summary>
    public void SelectLevel(int world, int level)
    {
        _pnlLevelPreview.GetComponent<PanelLevelPreview>().SelectLevel(world, level);
    }

    /// <summary>
    /// Records both sub-states before the transition so that PanelStore can return to them later
    /// (see Update's STORE cases). In any top state other than GAME or MENU, it returns without
    /// opening or filling the store.
    /// </summary>
    public void ShowStore(Cost.CostType itemType)
    {
        HUDState prevHUD = _stateHUD;
        MenuState prevMenu = _stateMenu;
        switch(UIManager.Instance.State)
        {
            case UIState.GAME:
                AttemptHUDTransition(HUDState.STORE);
                break;
            case UIState.MENU:
                AttemptMenuTransition(MenuState.STORE);
                break;
            default:
                return;
        }
        _pnlStore.GetComponent<PanelStore>().DisplayStore(itemType, prevHUD, prevMenu);
    }


    /// <summary>
    /// Pauses play for a tutorial animation through LevelManager. The objective panel is hidden
    /// only when hideObjective is true and the tutorial is still at CONTROLS_BASIC, CURRENCY or
    /// SCORE.
    /// </summary>
    public void ShowTutorialAnim(TutorialAnim anim, bool hideObjective)
    {
        _animActive = true;
        _pnlTutorialAnim.Enable();
        if(hideObjective && _stateTutorial < TutorialState.NO_GADGET)
            _pnlObjective.Disable(true);

        LevelManager.Instance.AttemptLevelTutorial(true);
        _pnlTutorialAnim.GetComponent<PanelTutorialAnim>().ShowAnim(anim);
    }
    /// <summary>
    /// Reverses the flag, the panel and the level tutorial state; an objective panel hidden by
    /// ShowTutorialAnim is not enabled again here.
    /// </summary>
    public void HideTutorialAnim()
    {
        _animActive = false;
        _pnlTutorialAnim.Disable();
        LevelManager.Instance.AttemptLevelTutorial(false);
    }

	/// <summary>
	/// TutorialJump is set on every call, true for JUMP and false for any other challenge, so each
	/// new tutorial clears the flag set by the one before it.
	/// </summary>
	public void ShowTutorial(string infoKey, float duration, ObjectiveManager.ChallengeType tutorial)
	{
		_controlsPanel.HighlightControls(tutorial);	
		
		_pnlObjective.Enable();
		_pnlTutorial.GetComponent<PanelTutorial>().EnableTutorial(infoKey, duration);

        switch (tutorial)
        {
            case ObjectiveManager.ChallengeType.JUMP:
                PlayerController.Instance.playerPhysics.TutorialJump = true;
                break;
            default:
                PlayerController.Instance.playerPhysics.TutorialJump = false;
                break;
        }
	}

	/// <summary>
	/// Text-only form: no control highlight, no objective panel change and no change to
	/// TutorialJump.
	/// </summary>
	public void ShowTutorial(string infoKey, float duration)
	{
        _pnlTutorial.GetComponent<PanelTutorial>().EnableTutorial(infoKey, duration);
	}

    public void UpdateTutorial(string infoKey, float duration, bool ending)
    {
        _pnlTutorial.GetComponent<PanelTutorial>().UpdateTutorial(infoKey, duration, ending);
    }

    /// <summary>
    /// Only ends the control highlight begun by the first ShowTutorial overload.
    /// </summary>
    public void HideTutorial(bool instant = false)
    {
        _controlsPanel.StopHighlight();
    }

    /// <summary>
    /// Freezes time-scaled gameplay for as long as the popup is open; Update also sends Escape to
    /// the popup while _popupActive is set.
    /// </summary>
    public void ShowPopup(PanelPopup.PopupType type, string titleKey, string infoKey, PanelPopup.PopupCallback callback = null)
    {
        Time.timeScale = 0;

        _popupActive = true;

        _pnlPopup.Enable(true);
        _pnlPopup.GetComponent<PanelPopup>().ShowPopup(type, titleKey, infoKey, callback);

    }
    public void HidePopup(bool instant)
    {
        _pnlPopup.Disable(instant);
		_popupActive = false;

		// If the level is paused, time stays at 0 after the popup closes, so a popup over the
		// pause menu does not resume play.
		if(LevelManager.State != LevelManager.LevelState.PAUSED)
        	Time.timeScale = 1;
    }

	/// <summary>
	/// Enables the connect panel only if it is not already active. Before the intro is complete,
	/// the intro panel is told as well, so it can reflect the connection attempt.
	/// </summary>
	public void ShowConnecting(bool show, string info = "")
	{
		if(show)
		{
			if(!_pnlConnect.gameObject.activeSelf)
				_pnlConnect.Enable();

			if(_introComplete)
			{				
				_pnlConnect.GetComponent<PanelConnect>().ShowConnecting(info);
			}
			else
			{
				_pnlConnect.GetComponent<PanelConnect>().ShowConnecting(info);
				_pnlIntro.GetComponent<PanelIntro>().ShowConnecting();
			}
		}
		else
			_pnlConnect.Disable();
	}

    /// <summary>
    /// Always stores the chosen gadget type in persistent data; the flow buttons change only during
    /// a level. The gadget button gets false for AVAILABLE and AVAILABLE_MAX and true for any other
    /// gadget state.
    /// </summary>
    public void UpdateSelectedGadget(GadgetObject newGadget)
    {
        GameManager.PersistentData.CurrentGadget = newGadget.GadgetType;

        if (_state != UIState.GAME) return;

        _pnlFlowButtons.Enable();

        switch (newGadget.State)
        {
            case GadgetObject.GadgetState.AVAILABLE:
            case GadgetObject.GadgetState.AVAILABLE_MAX:
                _pnlFlowButtons.GetComponent<PanelFlowButtons>().ShowGadgetButton(false);
                break;
            default:
                _pnlFlowButtons.GetComponent<PanelFlowButtons>().ShowGadgetButton(true);
                break;
        }
    }
    /// <summary>
    /// Calls the button only when availability crosses between the AVAILABLE/AVAILABLE_MAX pair and
    /// the other states. For example, AVAILABLE to AVAILABLE_MAX changes nothing, and AVAILABLE to
    /// any other state passes true. Unlike the other form, this one does not enable the
    /// flow-buttons panel.
    /// </summary>
    public void UpdateSelectedGadget(GadgetObject newGadget, GadgetObject.GadgetState prevState)
    {
        GameManager.PersistentData.CurrentGadget = newGadget.GadgetType;

        if (_state != UIState.GAME) return;

        switch (newGadget.State)
        {
            case GadgetObject.GadgetState.AVAILABLE:
            case GadgetObject.GadgetState.AVAILABLE_MAX:

                switch(prevState)
                {
                    case GadgetObject.GadgetState.AVAILABLE:
                    case GadgetObject.GadgetState.AVAILABLE_MAX:
                        break;
                    default:
                        _pnlFlowButtons.GetComponent<PanelFlowButtons>().ShowGadgetButton(false);
                        break;
                }
                break;
            default:
                switch (prevState)
                {
                    case GadgetObject.GadgetState.AVAILABLE:
                    case GadgetObject.GadgetState.AVAILABLE_MAX:
                         _pnlFlowButtons.GetComponent<PanelFlowButtons>().ShowGadgetButton(true);
                         break;
                    default:
                        break;
                }
                break;
        }
    }

    //--------------------------------------------------------------------------------------------------------

    private void OnMessage_LevelStateChange(LevelManager.StateChangeMessage msg)
    {
        switch (msg.NewState)
        {
            case LevelManager.LevelState.PREGAME:
                AttemptHUDTransition(HUDState.PREGAME_GOAL);
                break;
            case LevelManager.LevelState.GAME_START:
                AttemptHUDTransition(HUDState.GAME_START);
                break;
            case LevelManager.LevelState.GAME:
                AttemptHUDTransition(HUDState.GAME);
                break;
            case LevelManager.LevelState.PAUSED:
                AttemptHUDTransition(HUDState.PAUSED);
                break;
            case LevelManager.LevelState.RESULTS_FAIL:
                AttemptHUDTransition(HUDState.RESULTS_FAIL);
                break;
            case LevelManager.LevelState.ENDGAME:
                AttemptHUDTransition(HUDState.ENDGAME);
                break;
            case LevelManager.LevelState.RESULTS:
                AttemptHUDTransition(HUDState.RESULTS_OBJECTIVE);
                break;
        }
    }
	/// <summary>
	/// The score, multiplier, player-state, gadget-item and challenge handlers all return early
	/// unless the HUD is in GAME, so nothing updates while paused, before play or on results
	/// screens.
	/// </summary>
	private void OnMessage_ScoreUpdate(ScoreManager.ScoreUpdateMessage msg)
	{ 
		if(_stateHUD != HUDState.GAME) return;
		
		_scorePanel.UpdateScore(msg.ScoreTotal);
		_scoreInfoPanel.DisplayScoreInfo(msg.ScoreAction, msg.ScoreActionLand, msg.ScoreAdd, msg.ScoreActionAmt);
	}
	private void OnMessage_MultiplierUpdate(ScoreManager.MultiplierUpdateMessage msg)
	{ 
		if(_stateHUD != HUDState.GAME) return;
		
		_scorePanel.UpdateMultiplier(msg.ScoreMultiplier);
	}
	private void OnMessage_PlayerStateChange(PlayerPhysics.StateChangeMessage msg)
	{ 
		if(_stateHUD != HUDState.GAME) return;
		
		// The sender is cast with "as", so the controls panel gets null if the message did not
		// come from a PlayerPhysics.
		_controlsPanel.UpdateControls(msg.header.sender as PlayerPhysics, msg.NewState, msg.PrevState);
	}
    private void OnMessage_PlayerGadgetItem(PlayerPhysics.PlayerGadgetItemMessage msg)
    {
		if(_stateHUD != HUDState.GAME) return;
		
        if(msg.ResetGadget)
        {
            _pnlItemTimer.GetComponent<PanelItemTimer>().ResetGadget();
        }
        else
        {
            _pnlItemTimer.GetComponent<PanelItemTimer>().DisplayGadget(msg.Gadget, msg.Duration);
        }
    }
    private void OnMessage_ChallengeObjective(ObjectiveManager.ChallengeObjectiveMessage msg)
    { 
		if(_stateHUD != HUDState.GAME) return;

        _objectivePanel.UpdateChallengeProgress(msg.Challenge, msg.ChallengeProgress, msg.ChallengeGoal, msg.ChallengeComplete);
	}
    /// <summary>
    /// No HUD check here. A hint appears only at tutorial states GADGET_SELECT, GADGET_UPGRADE,
    /// GADGET_PURCHASE, SURVIVE or NONE, with the helicopter inactive and objective index 2. The
    /// text is the localized string, a space and the goal, shown for 2.5 seconds; a goal of 5000
    /// gives "&lt;text&gt; 5000".
    /// </summary>
    private void OnMessage_ScoreObjective(ObjectiveManager.ScoreObjectiveMessage msg)
    {
        if (_stateTutorial >= TutorialState.GADGET_SELECT && _stateTutorial != TutorialState.CONTROLS_COMPLEX)
        {
            if (!HelicopterController.Instance.CopterActive && msg.ScoreObjectiveIndex == 2)
            {
                ShowTutorial(Localization.Get("CopterTextBadge3") + " " + msg.ScoreObjectiveGoal.ToString(), 2.5f);
            }
        }
    }

    /// <summary>
    /// Removes every message handler registered in DelayedStart; the null check covers an object
    /// destroyed before that coroutine ran.
    /// </summary>
    private void OnDestroy()
	{
        if (_messageHandler != null)
            _messageHandler.RemoveAll();

        NotificationSystem.OnNewNotifications -= OnNewNotification;
    }
		
	//--------------------------------------------------------------------------------------------------------

	private void GetRelativeBounds()
	{
		float w = (float)Screen.width;
		float h = (float)Screen.height;
		float manual = (float)GetComponent<UIRoot>().manualHeight;
		
		float manualWidth = w / h * manual;
		
		_relativeBounds = new Vector4( manualWidth * -0.5f,  manual * 0.5f,
									   manualWidth * 0.5f, manual * -0.5f
							);
		_relativeSize = new Vector2(Mathf.RoundToInt(manualWidth), Mathf.RoundToInt(manual));
	}

    /// <summary>
    /// During a level only the currency panel updates; in the menu the main panel and the currency
    /// panel both update. In any other top state nothing is refreshed.
    /// </summary>
    public void UpdateCurrency()
    {
        switch (_state)
        {
            case UIState.GAME:
                _pnlCurrency.GetComponent<PanelCurrency>().UpdateCurrency();
                break;
            case UIState.MENU:
                _pnlMain.GetComponent<PanelMain>().UpdateCurrency();
                _pnlCurrency.GetComponent<PanelCurrency>().UpdateCurrency();
                break;
        }
    }
    /// <summary>
    /// The energy panel exists only in the game UI, so the menu routes the update through the main
    /// panel instead.
    /// </summary>
    public void UpdateEnergy()
    {
        switch (_state)
        {
            case UIState.GAME:
                _pnlEnergy.GetComponent<PanelEnergy>().UpdateEnergy();
                break;
            case UIState.MENU:
                _pnlMain.GetComponent<PanelMain>().UpdateEnergy();
                break;
        }
    }
    /// <summary>
    /// Only the menu has the level-preview panel, so calls in any other state are dropped.
    /// </summary>
    public void UpdateBadges()
    {
        if (_state != UIState.MENU) return;
        _pnlLevelPreview.GetComponent<PanelLevelPreview>().UpdateBadges();
    }
    /// <summary>
    /// Invoked by NotificationSystem's event; it can fire in any state, but UpdateNotifications
    /// acts only in MENU.
    /// </summary>
    private void OnNewNotification()
    {
        UpdateNotifications();
    }
    /// <summary>
    /// Outside the menu nothing is shown, so new notifications appear only after a later call made
    /// while in MENU.
    /// </summary>
    public void UpdateNotifications()
    {
        switch (_state)
        {
            case UIState.MENU:
                _pnlMain.GetComponent<PanelMain>().UpdateNotifications();
                break;
        }
    }
	#endregion
}
