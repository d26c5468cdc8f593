/*
 * Drives a horizontally scrolling world map built from per-world prefabs laid side by side 1024
 * units apart, with the player and enemy markers, level and gate progress animations, and
 * first-time popups on top. Only three worlds hold live waypoints and gates at any time: three
 * pooled sets are shared in a ring, and DelayedDragCamera calls ShiftWorld to hand a set to the
 * next world as the panel scrolls. InitializeMapCamera starts InitializeMap, which must run
 * InitializeMapWorlds before InitializeButtonCache (the pools are parented to world 0) and
 * InitializeButtonCache before InitializeWorlds. Progress recorded in
 * GameManager.PersistentData.MapProgressState is played back by ShowMapProgress and then reset to
 * NULL.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIMapManager : MonoBehaviour
{
	/// <summary>
	/// INITIAL is set in Awake, and InitializeMap switches to IDLE; SelectLevel ignores user taps
	/// unless the state is IDLE.
	/// </summary>
	public enum MapState
	{
		INITIAL,
		READY,
		IDLE,
		LOAD
	}

	/// <summary>
	/// Chooses which animation DelayedMapProgress plays when the map is shown again; NULL means
	/// there is nothing to animate.
	/// </summary>
	public enum MapProgressState
	{
		NULL,
		COMPLETE_LEVEL,
		COMPLETE_WORLD,
		UNLOCK_WORLD
	}

	// CONFIG
	private const int BUTTON_WORLD_MAX = 15;
	/// <summary>
	/// Number of pooled waypoint and gate sets, which is also the number of worlds loaded at once
	/// (centre plus both neighbours).
	/// </summary>
	private const int GATE_WORLD_MAX = 3;
	/// <summary>
	/// Compared against a squared distance, so the marker teleports once it is more than about 447
	/// units (the square root of 200000) from its target.
	/// </summary>
	private const float DIST_TELEPORT = 200000.0f;
	private const float AUTH_TIMER_DURATION = 10.0f;

	// OBJECTS
	public UIPanel dragPanel;
	public UIAnchor mapAnchor;
	public Camera mapCamera;

	public Animator spritePlayer;
	public Animator spriteEnemy;

	public UISprite spriteBackground;
	public UISprite[] spriteWire;

	// VFX
	private ParticleSystem levelCompleteVFX;
	private ParticleSystem levelUnlockVFX;
	private ParticleSystem levelUnlockVFX2;
	private ParticleSystem worldUnlockVFX;

	/// <summary>
	/// World the camera is centred on; kept between 1 and mapWorlds.Length-2 so both neighbours
	/// exist.
	/// </summary>
	private int centerWorld;
	/// <summary>
	/// Pool slot used by centerWorld; normally equal to ClampIndex(centerWorld), so each world
	/// keeps a fixed slot.
	/// </summary>
	private int shiftIndex;
	private int selectedWorld;
	private int selectedLevel;

	/// <summary>
	/// True while a SpringPanel started by MoveCamera is running, so DelayedDragCamera keeps
	/// checking for world shifts during scripted moves.
	/// </summary>
	private bool springActive;

	// SINGLETON
	private MapState _state;
	private static UIMapManager _instance;

	// CACHED REFERENCES
	private MapWorld[] mapWorlds;
	private MapGate[] mapGates;

	/// <summary>
	/// Indexed as [pool slot][level]; built by InitializeButtonCache as 3 sets of 15.
	/// </summary>
	private MapWaypoint[][] mapWaypoints;

	public const int DEPTH_WORLD_START = 50;

	public MapState State
	{
		get { return _state; }
		set { _state = value; }
	}

	public static UIMapManager Instance
	{
		get { return _instance; }
	}

	public MapWorld[] MapWorlds
	{
		get { return mapWorlds; }
	}

	/// <summary>
	/// Maps a non-negative world number to its pool slot by repeated subtraction of 3, e.g. 7 -&gt;
	/// 4 -&gt; 1; negative values come back unchanged.
	/// </summary>
	public static int ClampIndex(int index)
	{
		while(index > 2) index -= 3;
		return index;
	}

	private void Awake()
	{
		_instance = this;
		_state = MapState.INITIAL;
	}

	/// <summary>
	/// Sets the clip region to the UI's relative size and then starts the map build; the two
	/// transform parameters are not read.
	/// </summary>
	public void InitializeMapCamera(Transform left, Transform right)
	{
		dragPanel.baseClipRegion = new Vector4(0.0f, 0.0f, UIManager.RelativeSize.x, UIManager.RelativeSize.y);
		StartCoroutine("InitializeMap");
	}

	/// <summary>
	/// Builds the map in dependency order, waits for the first achievement sign-in, and then either
	/// shows the pending popups (no stored progress) or hides the player marker so that
	/// DelayedMapProgress can reveal it later.
	/// </summary>
	private IEnumerator InitializeMap()
	{
		// Set up firstTime setting if not set already
		if(!PlayerPrefs.HasKey("firstTime"))
		{
			PlayerPrefs.SetInt("firstTime", 1);
			PlayerPrefs.Save();
		}

		InitializeVFX();
		InitializeMapWorlds();

		InitializeButtonCache();
		InitializeWorlds();

		// If in the last world and beat the last level show the video!
		int unlockedLevel = GameManager.SaveData.LastUnlockedLevel;
		int unlockedWorld = GameManager.SaveData.LastUnlockedWorld;
		// The finale video plays at most once: only when the last level of the last world is the
		// latest unlocked level and it has a badge value above -1.
		if(!PlayerPrefs.HasKey("finalVideo"))
		{
			bool lastWorld = unlockedWorld == GameManager.PersistentData.WorldData.Length-1;
			bool lastLevel = unlockedLevel == GameManager.PersistentData.WorldData[unlockedWorld].LevelTotal-1;
			if(lastLevel && lastWorld && mapWorlds[unlockedWorld].LevelBadges[unlockedLevel] > -1)
			{
				Debug.Log("Should be playing finale video!");
				yield return StartCoroutine(Helpers.Functions.PlayMovie("Tutorial_Finale.mp4"));
				PlayerPrefs.SetInt("finalVideo", 1);
				PlayerPrefs.Save();

			}
		}


		Vector3 pos = mapWorlds[unlockedWorld].buttonLocations[unlockedLevel];
		// Parks the enemy marker on the latest unlocked level, offset by 1024 per world and raised
		// 30 units.
		spriteEnemy.transform.localPosition = pos + new Vector3(1024.0f*unlockedWorld, 30.0f, 0.0f);

		float authTimer = Time.time + AUTH_TIMER_DURATION;
		if(!AchievementManager.FirstAuthenticateComplete && !AchievementManager.IsUserAuthenticated("Initial Login"))
		{
			AchievementManager.Instance.AuthenticateUser(false);
			// Waits frame by frame, with no timeout, until the first sign-in attempt reports
			// completion.
			while(!AchievementManager.FirstAuthenticateComplete)
			{
				yield return 0;
			}
		}

		// Set before the popups run, but SelectLevel still ignores taps until the menu state is
		// MAP_MAIN.
		_state = MapState.IDLE;

		if(GameManager.PersistentData.MapProgressState == UIMapManager.MapProgressState.NULL)
		{
			// Popups are held back until the main map menu is showing.
			while(UIManager.Instance.StateMenu != UIManager.MenuState.MAP_MAIN)
			{
				yield return 0;
			}

			yield return StartCoroutine("UpdateNotifications", 0.0f);
			yield return StartCoroutine("UpdateHardCurrency");
			yield return StartCoroutine("ShowHighlight");
		}
		else
		{
			spritePlayer.gameObject.SetActive(false);
		}

		// Runs for the lifetime of this component; it is started only after the initial layout so
		// centerWorld is valid.
		StartCoroutine("DelayedDragCamera");
		yield break;
	}

	// Create the map sprites according to the number of worlds in the game data
	private void InitializeMapWorlds()
	{
		Transform _panelParent = dragPanel.transform;

		// Grab number of worlds from data
		int _worldCount = GameManager.PersistentData.WorldData.Length;
		List<MapWorld> _mapWorlds = new List<MapWorld>();
		
		// Depth drops by one per world: with 4 worlds, world 0 gets 54 and world 3 gets 51, so
		// earlier worlds are drawn above later ones.
		int _depth = DEPTH_WORLD_START+_worldCount;
		
		GameObject _obj;

		GameObject _prefab;
		for (int i = 0; i < _worldCount; i++)
		{
			_prefab = (GameObject)Resources.Load("Prefabs/UI/Map/Panel_World_" + i, typeof(GameObject));
			if (_prefab == null)
			{
				Debug.Log("There is no world " + i + " prefab. Skipping");
				// Stops at the first gap, which keeps list positions equal to world numbers for
				// the _mapWorlds[i] lookup below.
				break;
			}

			_obj = NGUITools.AddChild(_panelParent.gameObject, _prefab);
			// Each world sits 1024 units to the right of the previous one and 0.25 further back in
			// z.
			_obj.transform.localPosition = new Vector3(1024*i, 0.0f, 0.25f*i);

			// Add world data to list
			_mapWorlds.Add(_obj.GetComponent<MapWorld>());
			_mapWorlds[i].InitializeWorld(i, _depth-i);
		}

		// Create world array
		mapWorlds = _mapWorlds.ToArray();

		if (UIManager.AtlasSD)
		{
            foreach (UISprite w in spriteWire)
            {
                w.enabled = false;
            }
		}
		else
		{
			UISprite _wireSprite = spriteWire[0];

			// Both wire strips span every world, e.g. 3 worlds give 3072 units.
			int _width = 1024*mapWorlds.Length;

			spriteWire[1].width = _width;

			_wireSprite.width = _width;

            spriteWire[2].cachedTransform.localPosition = new Vector3(1024*mapWorlds.Length-512, -512, 0.0f);
		}
		// The wire array is cleared once sized; any later access to spriteWire would find null.
		spriteWire = null;

		// Stretch the panel background sprite until we have enough room to always see the first and last world
		spriteBackground.width = (int)(1024.0f*mapWorlds.Length+74.0f);
		spriteBackground.height = 1095;
		spriteBackground.collider.enabled = true;
		spriteBackground.ResizeCollider();

		ZoomCamera();
	}

	// Resize the drag panel's clip region to fit the camera (should really only be called on load)
	public void ZoomCamera()
	{
		float _size = mapCamera.orthographicSize;
		Vector4 _region = dragPanel.baseClipRegion;
		_region.z = UIManager.RelativeSize.x*_size;
		_region.w = UIManager.RelativeSize.y*_size;
		dragPanel.baseClipRegion = _region;
	}

	/// <summary>
	/// While the panel moves, compares the scroll offset with the centre world's middle
	/// (1024*centerWorld) and shifts by one world once it passes half a world: for centerWorld 1,
	/// scrolling past 1536 shifts right. The bounds checks keep centerWorld within [1, Length-2].
	/// </summary>
	private IEnumerator DelayedDragCamera()
	{
		float xPosition = 0.0f;
		UIScrollView scrollView = dragPanel.GetComponent<UIScrollView>();
		while(true)
		{
			if(springActive || scrollView.currentMomentum.magnitude > 0.0f)
			{
				xPosition = -dragPanel.cachedTransform.localPosition.x;
				if(xPosition > 1024*centerWorld+512 && centerWorld < mapWorlds.Length-2)
				{
					ShiftWorld(1);
				}
				else if(xPosition < 1024*centerWorld-512 && centerWorld > 1)
				{
					ShiftWorld(-1);
				}
			}
			yield return 0;
		}
	}

	/// <summary>
	/// With progress set, the idle, menu and same-level checks are skipped so scripted animations
	/// can move the selection; otherwise reselecting the current level only plays the back sound.
	/// </summary>
	public void SelectLevel(int world, int level, bool instant, bool progress, bool audio)
	{
		// Only allow selecting a level if it's in idle state & for a different level
		if(!progress)
		{
			if(_state != MapState.IDLE)
			{
				return;
			}
			if(UIManager.Instance.StateMenu != UIManager.MenuState.MAP_MAIN)
			{
				return;
			}
			if(selectedWorld == world && selectedLevel == level)
			{
				AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back");
				return;
			}
		}

		selectedWorld = world;
		selectedLevel = level;

		// Show the level on the map
		ShowLevel(world, level, instant, progress, audio);

		// UIManager is given level+1, while this class counts levels from zero.
		UIManager.Instance.SelectLevel(world, level+1);
	}

	/// <summary>
	/// The waypoint is looked up in the pool slot of the world, so the world must currently be one
	/// of the three loaded ones. Negative indices are clamped to 0 first.
	/// </summary>
	public void ShowLevel(int world, int level, bool instant, bool progress, bool audio)
	{
		if(world < 0) world = 0;
		if(level < 0) level = 0;
		
		// Get next waypoint info
		MapWaypoint _waypoint = mapWaypoints[ClampIndex(world)][level];
		Vector3 _finalPos = _waypoint.transform.position;
		// The player sits 30 units above the waypoint's local position, offset by 1024 per world
		// to match the panel layout.
		Vector3 _playerPos = _waypoint.transform.localPosition + new Vector3(1024.0f*world, 30.0f, 0.0f);

		// Check if we can teleport (or skip) to the waypoint instead of animating
		if(instant || progress || Vector3.SqrMagnitude(_playerPos-spritePlayer.transform.localPosition) > DIST_TELEPORT)
		{
			spritePlayer.transform.localPosition = _playerPos;
			spritePlayer.Play("Map_Ava_Teleport_Arrival", 0, 0.0f);
			if(audio) AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Zone_Teleport");
		}
		else
		{
			TweenPosition.Begin(spritePlayer.gameObject, 0.25f, _playerPos);
			if(audio) AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Zone_Move");
		}

		// Call moveMap with correct params
		MoveCamera(_finalPos, instant);

	}

	/// <summary>
	/// Centres the camera on the gate in the given pool slot; index is a slot (0-2), not a world
	/// number.
	/// </summary>
	public void ShowGate(int index, bool instant = true)
	{
		Vector3 _finalPos = mapGates[index].transform.position;

		MoveCamera(_finalPos, instant);
	}

	/// <summary>
	/// Finds the offset from the panel's visible centre to the target in panel-local space,
	/// corrects it with CalculateConstrainOffset so the view stays inside the scroll view bounds,
	/// and either snaps or springs the panel there.
	/// </summary>
	private void MoveCamera(Vector3 pos, bool instant=true)
	{
		Transform t = dragPanel.cachedTransform;
		UIScrollView sv = dragPanel.GetComponent<UIScrollView>();

		Vector3[] corners = dragPanel.worldCorners;
		Vector3 center = (corners[2] + corners[0]) * 0.5f;

		Vector3 move = t.InverseTransformPoint(pos);
		Vector3 relative = t.InverseTransformPoint(center);
		Vector3 offset = move - relative;
		offset.z = 0.0f;

		Vector2 cv = new Vector2(offset.x - t.localPosition.x, offset.y - t.localPosition.y);
		Vector3 constraint = dragPanel.CalculateConstrainOffset(sv.bounds.min, sv.bounds.max, cv);

		Vector3 _movePosition = (t.localPosition - offset + constraint);

		if(instant)
		{
			t.localPosition = _movePosition;
			Vector4 clipRegion = dragPanel.baseClipRegion;
			// When the panel is moved directly, the clip region has to move the opposite way so
			// the same area of the scene stays visible.
			clipRegion.x = -_movePosition.x;
			clipRegion.y = -_movePosition.y;
			dragPanel.baseClipRegion = clipRegion;
			dragPanel.Refresh();
		}
		else
		{
			springActive = true;
			// springActive stays true until OnSpringFinished runs, which keeps DelayedDragCamera
			// shifting worlds during the spring.
			SpringPanel.Begin(dragPanel.cachedGameObject, _movePosition, 8f, false).onFinished = OnSpringFinished;
		}
	}

	private void OnSpringFinished()
	{
		springActive = false;
	}

	/// <summary>
	/// The first call ever shows the first-time notice and records it; later calls show the full
	/// notice only when the save data allows it. Both wait until the popup closes.
	/// </summary>
	private IEnumerator UpdateNotifications(float delay)
	{
		yield return new WaitForSeconds(delay);
		if(!PlayerPrefs.HasKey("firstNotif"))
		{
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, "PopupNotificationTitle", "PopupNotificationFirstInfo", null);
			while(UIManager.Instance.PopupActive)
			{
				yield return 0;
			}
			PlayerPrefs.SetInt("firstNotif", 1);
			PlayerPrefs.Save();
		}
		else if(GameManager.SaveData.CanShowNotificationInfo)
		{
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, "PopupNotificationTitle", "PopupNotificationFullInfo", null);
			while(UIManager.Instance.PopupActive)
			{
				yield return 0;
			}
		}
	}

	/// <summary>
	/// The first time currency is earned, two popups are shown back to back; after that, one. The
	/// earned amount is cleared only after the last popup closes, so an earlier interruption leaves
	/// it to be shown again.
	/// </summary>
	private IEnumerator UpdateHardCurrency()
	{
		// Show any hard currency earned
		if(GameManager.PersistentData.HardCurrencyEarned > 0)
		{
			if(!PlayerPrefs.HasKey("firstCurrencyEarned"))
			{
				UIManager.Instance.ShowPopup(PanelPopup.PopupType.CURRENCY_EARNED, "PopupCurrencyEarnedTitle", "PopupCurrencyEarnedInfoFirst", null);
				while(UIManager.Instance.PopupActive)
				{
					yield return 0;
				}
				UIManager.Instance.ShowPopup(PanelPopup.PopupType.CURRENCY, "PopupCurrencyEarnedTitle", "PopupCurrencyEarnedInfoFirst2", null);
				PlayerPrefs.SetInt("firstCurrencyEarned", 1);
				PlayerPrefs.Save();
			}
			else
			{
				UIManager.Instance.ShowPopup(PanelPopup.PopupType.CURRENCY_EARNED, "PopupCurrencyEarnedTitle", "PopupCurrencyEarnedInfo", null);
			}
			while(UIManager.Instance.PopupActive)
			{
				yield return 0;
			}

			// Reset the value of hard currency earned so it resets
			GameManager.PersistentData.HardCurrencyEarned = 0;
			
			// Update currency baseline
			UIManager.Instance.UpdateCurrency();
		}
	}

	/// <summary>
	/// Shows the finale popup once, when the last level of the last world is both the latest
	/// unlocked level and marked complete in LevelData.
	/// </summary>
	private IEnumerator ShowHighlight()
	{
		int unlockedWorld = GameManager.SaveData.LastUnlockedWorld;
		int unlockedLevel = GameManager.SaveData.LastUnlockedLevel;
		int levelId = GameManager.PersistentData.WorldData[unlockedWorld].LevelStart + unlockedLevel;
		bool lastWorld = unlockedWorld == GameManager.PersistentData.WorldData.Length-1;
		bool lastLevel = unlockedLevel == GameManager.PersistentData.WorldData[unlockedWorld].LevelTotal-1;
		bool levelComplete = GameManager.SaveData.LevelData.ContainsKey(levelId) && GameManager.SaveData.LevelData[levelId].Complete;
		if(lastWorld && lastLevel && levelComplete && !PlayerPrefs.HasKey("finalPopup"))
		{
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, "PopupFinaleTitle", "PopupFinaleInfo", null);
			do
			{
				// Show final popup
				yield return 0;
			}
			while(UIManager.Instance.PopupActive);

			PlayerPrefs.SetInt("finalPopup", 1);
			PlayerPrefs.Save();
		}
		yield return 0;
	}


	/// <summary>
	/// Disables background drag until DelayedMapProgress turns the collider back on at its end.
	/// </summary>
	public void ShowMapProgress()
	{
		spriteBackground.collider.enabled = false;
		StartCoroutine("DelayedMapProgress");
	}

	/// <summary>
	/// Marks the played level's waypoint completed with its badge count, then waits 0.25 s per
	/// badge (3 badges give 0.75 s) before playing the sound and effect.
	/// </summary>
	private IEnumerator DelayedLevelProgress(int index, int world, int level)
	{
		// Get next waypoint info
		MapWorld mapWorld = mapWorlds[world];
		MapWaypoint currentWaypoint = mapWaypoints[index][level];
		// GetLevelNum takes a 1-based level, hence level+1; a level with no saved data counts as 0
		// badges.
		int prevLevel = GameManager.PersistentData.GetLevelNum(world, level+1);
		int rank = GameManager.SaveData.LevelData.ContainsKey(prevLevel) ? 
			GameManager.SaveData.LevelData[prevLevel].BadgeCount : 0;

		yield return new WaitForSeconds(0.5f);

		// Update waypoint to completed
		currentWaypoint.UpdateProgress(MapWaypoint.WaypointState.COMPLETED, mapWorld.worldColor, rank, true);

		yield return new WaitForSeconds(0.25f*rank);

		// play sound
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Zone_Complete");

		// Show waypoint anim
		PlayMapVFX(levelUnlockVFX, currentWaypoint.transform.position);

		yield return new WaitForSeconds(0.5f);
	}

	/// <summary>
	/// Reveals the next level; with showLevel set, it also moves the player there through
	/// SelectLevel's progress path.
	/// </summary>
	private IEnumerator DelayedLevelUnlock(int index, int world, int level, bool showLevel)
	{
		// Get next waypoint info
		MapWorld mapWorld = mapWorlds[world];
		MapWaypoint nextWaypoint = mapWaypoints[index][level];
		Vector3 pos = nextWaypoint.transform.position;
		
		if(showLevel) SelectLevel(world, level, false, true, true);

		// Play sfx?
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Unlock");

		// Show next waypoint FX
		PlayMapVFX(levelUnlockVFX2, pos + new Vector3(-0.005f, 0.0f, 0.0f));

		yield return new WaitForSeconds(0.1f);

		// Show waypoint in unlocked state
		nextWaypoint.UpdateProgress(MapWaypoint.WaypointState.AVAILABLE, mapWorld.worldColor, 0, false);
		
		yield return new WaitForSeconds(0.5f);

		// Not yielded, so the enemy move runs alongside whatever the caller does next.
		StartCoroutine(DelayedEnemyProgress(world, level));
	}

	/// <summary>
	/// Used when a world is finished but the next world is still locked: centres on the gate in
	/// slot index and sets it to AVAILABLE.
	/// </summary>
	private IEnumerator DelayedWorldProgress(int index)
	{
		ShowGate(index, false);

		yield return new WaitForSeconds(0.5f);
		
		// Play sfx?
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Zone_Unlock");
		
		// Show gate progress bar going for next world
		PlayMapVFX(levelUnlockVFX, mapGates[index].transform.position);
		mapGates[index].UpdateProgress(MapGate.GateState.AVAILABLE);
	}

	/// <summary>
	/// Opens the gate in the world's pool slot, then resets each waypoint with its own effect and
	/// sound every 0.15 s, so 10 waypoints take 1.5 s.
	/// </summary>
	private IEnumerator DelayedWorldUnlock(int world)
	{
		int index = ClampIndex(world);

		// Get next waypoint info
		MapWorld mapWorld = mapWorlds[world];
		MapWaypoint[] waypoints = mapWaypoints[index];

		ShowGate(index, false);

		yield return new WaitForSeconds(0.5f);

		// Play sfx?
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Unlock");

		mapGates[index].UpdateProgress(MapGate.GateState.UNLOCKED);
		PlayMapVFX(worldUnlockVFX, mapGates[index].transform.position);

		yield return new WaitForSeconds(1.0f);

		// Play gate animation and unlocking for every waypoint
		for(int i = 0; i < mapWorld.buttonLocations.Length; i++)
		{
			waypoints[i].SetProgress(MapWaypoint.WaypointState.LOCKED, mapWorld.worldColor, 0, false);

			PlayMapVFX(levelUnlockVFX, waypoints[i].transform.position);

			// Play sfx?
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Unlock");

			yield return new WaitForSeconds(0.15f);
		}
	}

	/// <summary>
	/// Moves the enemy from the given level to the one after it; past a world's last level it goes
	/// to level 0 of the next world, and after the final world nothing happens.
	/// </summary>
	private IEnumerator DelayedEnemyProgress(int world, int level)
	{
		int enemyWorld = world;
		int enemyLevel = level+1;
		if(enemyLevel >= GameManager.PersistentData.WorldData[enemyWorld].LevelTotal)
		{
			if(enemyWorld < GameManager.PersistentData.WorldData.Length-1)
			{
				enemyWorld++;
				enemyLevel = 0;
			}
			else
			{
				enemyLevel = enemyWorld = -1;
			}
		}

		if(enemyWorld == -1 || enemyLevel == -1)
		{
			yield break;
		}

		// Unlike InitializeMap, these positions get no 30-unit vertical offset.
		Vector3 startPos = mapWorlds[world].buttonLocations[level] + new Vector3(1024.0f*world, 0.0f, 0.0f);
		Vector3 endPos = mapWorlds[enemyWorld].buttonLocations[enemyLevel] + new Vector3(1024.0f*enemyWorld, 0.0f, 0.0f);

		spriteEnemy.transform.localPosition = startPos;
		spriteEnemy.gameObject.SetActive(true);
		spriteEnemy.Play("Map_Mastermind_Entry");

		yield return new WaitForSeconds(1.0f);

		TweenPosition.Begin(spriteEnemy.gameObject, 0.25f, endPos);

		yield return new WaitForSeconds(0.25f);

		spriteEnemy.Play("Map_Mastermind_Exit");
	}

	/// <summary>
	/// Plays the animation for the stored progress state, then the same popups as InitializeMap,
	/// then restores the player marker or selection. The state is reset to NULL only at the end, so
	/// a stopped coroutine leaves it set.
	/// </summary>
	private IEnumerator DelayedMapProgress()
	{
		// Get waypoint info
		int playedWorld = GameManager.SaveData.LastPlayedWorld;
		int playedLevel = GameManager.SaveData.LastPlayedLevel;
		
		int unlockedLevel = GameManager.SaveData.LastUnlockedLevel;
		int unlockedWorld = GameManager.SaveData.LastUnlockedWorld;
		int playedIndex = ClampIndex(playedWorld);
		int unlockedIndex = ClampIndex(unlockedWorld);
		// Slot of the world to the right of the played one in the pool ring: 0 -> 1, 1 -> 2, 2 ->
		// 0.
		int rightIndex = playedIndex < 2 ? playedIndex + 1 : 0;

		switch(GameManager.PersistentData.MapProgressState)
		{
		case MapProgressState.COMPLETE_LEVEL:
		{
			yield return StartCoroutine(DelayedLevelProgress(playedIndex, playedWorld, playedLevel));
			yield return StartCoroutine(DelayedLevelUnlock(unlockedIndex, unlockedWorld, unlockedLevel, true));
			break;
		}

		case MapProgressState.COMPLETE_WORLD:
		{
			yield return StartCoroutine(DelayedLevelProgress(playedIndex, playedWorld, playedLevel));
			// After the last world there is no gate to reveal, so only the level animation runs.
			if(playedWorld < GameManager.PersistentData.WorldData.Length-1)
			{
				Debug.Log("Not last world, show Gate progress!");
				yield return StartCoroutine(DelayedWorldProgress(rightIndex));
			}
			break;
		}

		case MapProgressState.UNLOCK_WORLD:
		{
			yield return StartCoroutine(DelayedWorldUnlock(unlockedWorld));
			// Passes showLevel false, so the player is moved later by the SelectLevel call in the
			// second switch.
			yield return StartCoroutine(DelayedLevelUnlock(rightIndex, unlockedWorld, unlockedLevel, false));
			break;
		}
		}

		yield return 0;

		yield return StartCoroutine("UpdateNotifications", 1.0f);
		yield return StartCoroutine("UpdateHardCurrency");
		yield return StartCoroutine("ShowHighlight");
		switch(GameManager.PersistentData.MapProgressState)
		{
		case MapProgressState.UNLOCK_WORLD:
		{
			// Reset back to level unlocked highlight
			yield return new WaitForSeconds(0.5f);
			SelectLevel(unlockedWorld, unlockedLevel, false, true, true);
			break;
		}

		default:
		{
			// Reset back to player highlight
			spritePlayer.gameObject.SetActive(true);
			spritePlayer.Play("Map_Ava_Teleport_Arrival", 0, 0.0f);
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Zone_Teleport");
			break;
		}
		}

		GameManager.PersistentData.MapProgressState = MapProgressState.NULL;

		spriteBackground.collider.enabled = true;
		
		// Re-enabling the collider before this transition lets the player drag the map again once
		// it is back on the main map.
		UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.MAP_MAIN);
	}

	/// <summary>
	/// Re-runs world setup from the current save data without reloading prefabs; progress playback
	/// is cancelled by clearing the state first.
	/// </summary>
	public IEnumerator ReloadMap()
	{
		GameManager.PersistentData.MapProgressState = MapProgressState.NULL;

		int _depth = DEPTH_WORLD_START+GameManager.PersistentData.WorldData.Length;
		for (int i = 0; i < GameManager.PersistentData.WorldData.Length; i++)
		{
			mapWorlds[i].InitializeWorld(i, _depth-i);
		}

		UpdatePlayerPrefs();
		// Waits one frame before InitializeWorlds reloads the three active worlds.
		yield return 0;
		InitializeWorlds();
		yield return StartCoroutine(ShowHighlight());
	}

	/// <summary>
	/// Marks the gadget tutorial as done once any world past the first is unlocked, or a level
	/// index above 4 in the first world, and marks both finale events as seen when the final level
	/// is complete so neither plays again.
	/// </summary>
	private void UpdatePlayerPrefs()
	{
		// Update tutorial states
		if(!PlayerPrefs.HasKey("tutorialGadgetSelect"))
		{
			if(GameManager.SaveData.LastUnlockedWorld > 0)
			{
				PlayerPrefs.SetInt("tutorialGadgetSelect", 1);
				PlayerPrefs.Save();
			}
			else if(GameManager.SaveData.LastUnlockedLevel > 4)
			{
				PlayerPrefs.SetInt("tutorialGadgetSelect", 1);
				PlayerPrefs.Save();
			}
		}

		// Update final level conditions
		if(!PlayerPrefs.HasKey("finalVideo") || !PlayerPrefs.HasKey("finalPopup"))
		{
			int world = GameManager.PersistentData.WorldData.Length-1;
			int level = GameManager.PersistentData.WorldData[world].LevelTotal-1;
			int levelId = GameManager.PersistentData.GetLevelNum(world, level+1);
			if(GameManager.SaveData.LevelData.ContainsKey(levelId))
			{
				if(GameManager.SaveData.LevelData[levelId].Complete)
				{
					PlayerPrefs.SetInt("finalVideo", 1);
					PlayerPrefs.SetInt("finalPopup", 1);
					PlayerPrefs.Save();
				}
			}
		}
	}

	/// <summary>
	/// Each effect is a single shared instance, so a new call moves and restarts it; the -5 z
	/// offset puts it in front of the map.
	/// </summary>
	private void PlayMapVFX(ParticleSystem ps, Vector3 pos)
	{
		ps.transform.position = pos + new Vector3(0.0f, 0.0f, -5.0f);
		ps.Play();
	}

	// Create local buttons for worlds to save memory
	private void InitializeButtonCache()
	{
		// Instantiate cache array of map buttons
		GameObject _prefab = (GameObject)Resources.Load("Prefabs/UI/Map/Button_Map", typeof(GameObject));
		GameObject _parent = mapWorlds[0].gameObject;
		UIScrollView _scrollView = dragPanel.GetComponent<UIScrollView>();

		mapWaypoints = new MapWaypoint[GATE_WORLD_MAX][];
		for(int i = 0; i < mapWaypoints.Length; i++)
		{
			mapWaypoints[i] = new MapWaypoint[BUTTON_WORLD_MAX];
			for(int j = 0; j < mapWaypoints[i].Length; j++)
			{
				mapWaypoints[i][j] = NGUITools.AddChild(_parent, _prefab).GetComponent<MapWaypoint>();
				mapWaypoints[i][j].GetComponent<UIDragScrollView>().scrollView = _scrollView;
			}
		}

		// Instantiate cache array of map gates
		_prefab = (GameObject)Resources.Load("Prefabs/UI/Map/Gate_Map", typeof(GameObject));
		mapGates = new MapGate[GATE_WORLD_MAX];
		for(int i = 0; i < mapGates.Length; i++)
		{
			mapGates[i] = NGUITools.AddChild(_parent, _prefab).GetComponent<MapGate>();
		}
	}

	private void InitializeVFX()
	{
		// The effects share the background's parent so they move with the panel.
		Transform parent = spriteBackground.transform.parent;

		levelCompleteVFX = ((GameObject)Instantiate(Resources.Load("Prefabs/VFX/Shared/UI_Map_LevelComplete", typeof(GameObject)))).GetComponent<ParticleSystem>();
		levelCompleteVFX.transform.parent = parent;

		levelUnlockVFX = ((GameObject)Instantiate(Resources.Load("Prefabs/VFX/Shared/UI_Map_LevelUnlock", typeof(GameObject)))).GetComponent<ParticleSystem>();
		levelUnlockVFX.transform.parent = parent;

		levelUnlockVFX2 = ((GameObject)Instantiate(Resources.Load("Prefabs/VFX/Shared/UI_Map_Unlock_Small", typeof(GameObject)))).GetComponent<ParticleSystem>();
		levelUnlockVFX2.transform.parent = parent;

		worldUnlockVFX = ((GameObject)Instantiate(Resources.Load("Prefabs/VFX/Shared/UI_Map_Unlocked", typeof(GameObject)))).GetComponent<ParticleSystem>();
		worldUnlockVFX.transform.parent = parent;
	}


	// Initialize all worlds accounting for loaded buttons
	private void InitializeWorlds()
	{
		centerWorld = GameManager.SaveData.LastPlayedWorld;
		if(centerWorld < 1)
		{
			centerWorld = 1;
		}
		else if(centerWorld > mapWorlds.Length-2)
		{
			centerWorld = mapWorlds.Length-2;
		}
		shiftIndex = ClampIndex(centerWorld);
		// Ring neighbours of the centre slot: left of 0 is 2, right of 2 is 0.
		int leftIndex = shiftIndex > 0 ? shiftIndex - 1 : 2;
		int rightIndex = shiftIndex < 2 ? shiftIndex + 1 : 0;

		mapWorlds[centerWorld-1].LoadWorld(mapWaypoints[leftIndex], centerWorld > 1 ? new Vector3(-1024.0f, 0.0f, 0.0f) + mapWorlds[centerWorld-2].LastButtonLocation :  Vector3.one, mapGates[leftIndex]);
		mapWorlds[centerWorld].LoadWorld(mapWaypoints[shiftIndex], new Vector3(-1024.0f, 0.0f, 0.0f) + mapWorlds[centerWorld-1].LastButtonLocation, mapGates[shiftIndex]);
		mapWorlds[centerWorld+1].LoadWorld(mapWaypoints[rightIndex], new Vector3(-1024.0f, 0.0f, 0.0f) + mapWorlds[centerWorld].LastButtonLocation, mapGates[rightIndex]);
		
		selectedWorld = GameManager.SaveData.LastPlayedWorld;
		selectedLevel = GameManager.SaveData.LastPlayedLevel;

		// Snaps the player to the last played level with no sound.
		ShowLevel(selectedWorld, selectedLevel, true, true, false);
	}

	// Move a world dir direction away from the camera, load a new world in the original world spot
	private void ShiftWorld(int dir)
	{
		// The world two steps away in dir enters the loaded window, taking the slot of the world
		// leaving on the other side. Example: centre 1, slot 1, dir +1 loads world 3 into slot 0
		// and leaves centre 2, slot 2.
		int moveWorld = centerWorld+dir*2;
		int loadIndex = shiftIndex-dir;
		if(loadIndex > 2) loadIndex = 0;
		else if(loadIndex < 0) loadIndex = 2;

		mapWorlds[moveWorld].LoadWorld(mapWaypoints[loadIndex], moveWorld > 0 ? new Vector3(-1024.0f, 0.0f, 0.0f) + mapWorlds[moveWorld-1].LastButtonLocation :  Vector3.one, mapGates[loadIndex]);
		
		shiftIndex += dir;
		if(shiftIndex > 2) shiftIndex = 0;
		else if(shiftIndex < 0) shiftIndex = 2;

		centerWorld += dir;
	}


	// On hidden unload all buttons and gates, disabling the map
	public void UnloadMap()
	{
		UIWidget[] _widgets = spriteBackground.panel.GetComponentsInChildren<UIWidget>();
		foreach(UIWidget widget in _widgets)
		{
			widget.enabled = false;
		}
		
		foreach(MapWorld world in mapWorlds)
		{
			world.Unload();
		}
	}
}
