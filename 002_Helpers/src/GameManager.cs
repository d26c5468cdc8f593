/*
 * A persistent singleton that starts the game. The first instance to wake survives scene loads,
 * sets the frame rate and initializes purchasing, social, analytics and achievements; any later
 * copy destroys itself. Start runs a coroutine that plays the intro movie once, waits for the
 * intro UI, reads world and gadget config from JSON resources, loads the player save, then starts
 * a once-per-second crafting loop and marks the state GAME. World data parsed from config lives in
 * the static PersistentData, which LoadLevel later reads to find level JSON files. Pausing
 * reschedules two come-back notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Helpers;
using MiniJSON;
using ItemFlags = PlayerPhysics.ItemFlags;
using Welderix.Social;
using UnityEngine;

public class GameManager : MonoBehaviour
{
	private static GadgetMainData _gadgetData = null;
	private static PlayerSaveData _playerSaveData = null;
	private static PersistentData _persistentData = null;
	
	public static PlayerSaveData SaveData
	{
		get { return _playerSaveData; }
		protected set { _playerSaveData = value; }
	}

	public static GadgetMainData GadgetData
	{
		get { return _gadgetData; }
	}

	/// <summary>
	/// Lazily creates a placeholder with -1 indices so callers never get null before Start replaces
	/// it.
	/// </summary>
	public static PersistentData PersistentData
	{
		get 
		{
			if(_persistentData == null)
			{
				_persistentData = new PersistentData(-1, -1);
			}
			
			return _persistentData; 
		}
		protected set { _persistentData = value; }
	}
	
	public enum GameState
	{
		INITIAL,
		LOGIN,
		GAME
	}
	
	public enum GameWorlds
	{
		City,
		Resort,
		Yeti,
		Ruins,
		Castle,
		Island
	}
	
	/// <summary>
	/// Awake sets INITIAL and LoadWorld sets GAME; LOGIN is never assigned in this class.
	/// </summary>
	public static GameState _state;
	public static GameState State
	{
		get { return _state; }
		protected set { _state = value; }
	}

	private static GameManager _instance;
	public static GameManager Instance
	{
		get { return _instance; }
	}
	
	void Awake()
	{
		// A duplicate, for example from reloading the scene holding this object, is destroyed
		// before any initialization, so services are not initialized twice.
		if(_instance) 
		{
			GameObject.Destroy(gameObject);
			return;
		}

		_instance = this;
		
		_state = GameState.INITIAL;
		DontDestroyOnLoad(gameObject);
		
		Application.targetFrameRate = 60;

        // Set up IAP.
        IAP.InitIAP();

		// Social Marketing
		SocialManager.Initialize();
		
		// Analytics
		AnalyticsManager.Initialize();
		
		//Achievements
		AchievementManager achievementManager = GetComponent<AchievementManager>();
		// Reuses an AchievementManager already on the object or adds one; either way Initialize
		// runs exactly once.
		if(achievementManager == null)
		{
			gameObject.AddComponent<AchievementManager>().Initialize();
		}
		else
		{
			achievementManager.Initialize();
		}
	}

	void OnDestroy()
	{
		// Only the surviving instance subscribed the billing events, so only it lets them go.
		if(_instance == this)
		{
			IAP.ShutdownIAP();
		}
	}

	void Start()
	{
		// Must run before InitializeGame, because ParseWorldRequirements writes WorldData into
		// this object through the field.
		_persistentData = new PersistentData(-1, -1);
		
		StartCoroutine("InitializeGame");
	}
	
	IEnumerator InitializeGame()
	{
		// The key is written only after the movie finishes, so quitting mid-movie plays it again
		// next launch.
		if(!PlayerPrefs.HasKey(("introVideo")))
		{
			Debug.Log("Intro Video!");
			yield return StartCoroutine(Functions.PlayMovie("SnowFall_IntroCinematic.mp4"));
			PlayerPrefs.SetInt("introVideo", (1));
		}
		
		yield return UIManager.Instance.StartCoroutine(UIManager.Instance.UILoad_Intro());
		
		// Read before LoadWorld; without a "firstTime" key the game jumps straight into world 0,
		// level 1.
		bool guestLogin = !(PlayerPrefs.HasKey("firstTime"));
		yield return StartCoroutine(LoadWorld());
		
		if(guestLogin)
		{
			LoadLevel(0, 1);
		}
		else
		{
			UIManager.Instance.LoadLevelSpecificUI(Application.loadedLevel);
		}
	}
	
	void OnApplicationPause(bool paused) 
	{
		if(paused)
		{
            // Cancelling first keeps repeated pauses from stacking notifications. Random.Range
            // with ints excludes the maximum, so both indices fall in 1 to 11, e.g. key
            // "NotificationComeBack2Day7".
            NotificationSystem.CancelAllScheduledNotificationsOfType(SnowfallNotificationType.COME_BACK, PlayerPhysics.ItemFlags.None);

            int message1_index = UnityEngine.Random.Range(1, 12);
            string message1 = Localization.Get("NotificationComeBack2Day" + message1_index);
            int message2_index = UnityEngine.Random.Range(1, 12);
            string message2 = Localization.Get("NotificationComeBack5Day" + message2_index);

		    NotificationSystem.ScheduleNotification(DateTime.Now.AddDays(2), SnowfallNotificationType.COME_BACK, message1, PlayerPhysics.ItemFlags.None);
            NotificationSystem.ScheduleNotification(DateTime.Now.AddDays(5), SnowfallNotificationType.COME_BACK, message2, PlayerPhysics.ItemFlags.None);
		}
		else
		{
            NotificationSystem.CancelAllScheduledNotificationsOfType(SnowfallNotificationType.COME_BACK, PlayerPhysics.ItemFlags.None);
		}
	}
	
	IEnumerator LoadWorld()
	{
		yield return StartCoroutine("GetConfigs");
		
		int[] levelCounts = new int[_persistentData.WorldData.Length];
		for(int i = 0; i < _persistentData.WorldData.Length; i++)
		{
			levelCounts[i] = _persistentData.WorldData[i].LevelTotal;
		}

        _playerSaveData = new PlayerSaveData();

        // Load may finish later, so the loop yields one frame at a time until Loaded turns true.
        _playerSaveData.Load();
        
        while(_playerSaveData.Loaded == false)
        {
            yield return 0;
        }
		
		// Started only now because the crafting loop reads SaveData on every pass.
		StartCoroutine("UpdateCrafting");
		
		_state = GameState.GAME;
	}
	
	public void LoadLevel(int world, int level)
	{
		StartCoroutine(DelayedLoadLevel(world, level));
	}
			
	IEnumerator DelayedLoadLevel(int world, int level)
	{
		// The save stores the level zero-based: level 3 is saved as 2; level 0 leaves the previous
		// value untouched.
		if (level > 0) {
			SaveData.LastPlayedLevel = level - 1;
		}
		SaveData.LastPlayedWorld = world;
		SaveData.Save();
		
		PersistentData.CurrentWorldIndex = world;
		PersistentData.CurrentLevelIndex = level;
		
		string worldName = PersistentData.WorldData[world].WorldName;
		
		// For world name X and level 3 the resource path is LevelDefs/X/X_3.
		TextAsset json = Resources.Load("LevelDefs/" + worldName + "/" + worldName + "_" + level, typeof(TextAsset)) as TextAsset;
		PersistentData.CurrentLevelData = Json.Deserialize(json.text) as Dictionary<string, object>;

        // Waits one frame after parsing the level before the UI loads the scene.
        yield return 0;

        UIManager.Instance.LoadLevel(PersistentData.WorldData[world].WorldName, true);
	}
	
	/// <summary>
	/// Raised with the gadget's flag after its level has been raised by a finished craft.
	/// </summary>
	public static System.Action<ItemFlags> OnCraftComplete;
	
	public const float TIME_GADGET_UPDATE = 1f;
	/// <summary>
	/// Runs for as long as this component lives, checking the craft queue every TIME_GADGET_UPDATE
	/// seconds.
	/// </summary>
	private IEnumerator UpdateCrafting()
	{
		while(true)
		{
			if(SaveData.GadgetCraftStartTimes.Count > 0)
			{
				// Keys are collected first because removing from a Dictionary while enumerating it
				// throws InvalidOperationException.
				List<ItemFlags> gadgetsToRemove = new List<ItemFlags>();
				
				foreach(KeyValuePair<ItemFlags, DateTime> kvp in SaveData.GadgetCraftStartTimes)
				{
					ItemFlags gadgetKey = kvp.Key;
					
					int gadgetLevel = SaveData.GetGadgetLevel(gadgetKey);
					// Only levels 0 to 2 can be crafted upward; any other level is dropped from
					// the queue. Example: start 10:00:00 with 90 seconds to craft gives 10:01:30,
					// complete once UtcNow reaches it, so stored start times are treated as UTC.
					if(gadgetLevel < 3 && gadgetLevel >= 0)
					{
						DateTime start = kvp.Value;
						DateTime end = start.AddSeconds(_gadgetData.GetSecondsToCraft(gadgetKey));
						
						if(end <= DateTime.UtcNow)
						{
							Debug.Log("Crafting Gadget " + gadgetKey.ToString() + " complete!");
							gadgetsToRemove.Add(gadgetKey);
						}
					}
					else
					{
						Debug.LogError("Save data is trying to craft gadget " + gadgetKey.ToString() + " but the current level of the gadget (" + gadgetLevel + ") does not allow it.  Removing from queue.");
						gadgetsToRemove.Add(gadgetKey);
					}
				}
				
				if (gadgetsToRemove.Count > 0)
				{
					bool bShouldSave = false;
					for (int i = 0; i < gadgetsToRemove.Count; ++i) 
					{
						SaveData.GadgetCraftStartTimes.Remove(gadgetsToRemove[i]);
						NotificationSystem.CancelAllScheduledNotificationsOfType(SnowfallNotificationType.VEHICLE_CRAFTING, gadgetsToRemove[i]);
						
						// Level is checked again so entries dropped as invalid are removed without
						// being upgraded; the yield waits for the upgrade coroutine before
						// notifying.
						int gadgetLevel = SaveData.GetGadgetLevel(gadgetsToRemove[i]);
						if(gadgetLevel < 3 && gadgetLevel >= 0)
						{
							yield return StartCoroutine(SaveData.IncreaseGadgetLevel(gadgetsToRemove[i], null));
							
							if (OnCraftComplete != null) 
							{
								Debug.Log("SHOULD BE ADDING NOTIFICATION: " + gadgetsToRemove[i]);
								OnCraftComplete(gadgetsToRemove[i]);
							}
							
							bShouldSave = true;
						}
					}
					
					// One save covers every gadget upgraded in this pass.
					if (bShouldSave)
					{
						SaveData.Save();
					}
				}
			}
			
			yield return new WaitForSeconds(TIME_GADGET_UPDATE);
		}
	}
	
	/// <summary>
	/// C# allows no yield inside a try that has a catch, so the work runs synchronously and the
	/// coroutine ends after it. Any exception, such as a missing resource or a bad cast, is only
	/// logged and LoadWorld carries on.
	/// </summary>
	IEnumerator GetConfigs()
	{
		Dictionary<string, object> jsonContent = null;
		try
		{
			if (jsonContent == null)
			{
				TextAsset text = (TextAsset)Resources.Load ("Config/CONFIG_GameWorlds", typeof(TextAsset));
				jsonContent = (Json.Deserialize(text.text) as Dictionary<string, object>);
			}
				
			if (jsonContent.ContainsKey("WorldInfo"))
			{
				ParseWorldRequirements(jsonContent["WorldInfo"] as List<object>);
			}
			else
			{
				Debug.LogWarning("Gate Requirements not found in Configs");
			}
				
			if(jsonContent.ContainsKey("Gadgets"))
			{
				_gadgetData = new GadgetMainData();
				_gadgetData.Init(jsonContent["Gadgets"] as Dictionary<string, object>);
			}
			else
			{
				Debug.LogWarning("Gadget Data not found in Configs");
			}
				
			Debug.Log ("Configs Load Success");
		}
		catch(Exception e) 
		{
			Debug.LogError(e.ToString());
		}
		
		yield break;
	}
	
	void ParseWorldRequirements(List<object> reqs)
	{
		// Levels are numbered across all worlds: counts 10 and 15 give world 0 levels 1 to 10 and
		// world 1 levels 11 to 25. A world without LevelCount has a total of 0 and LevelEnd one
		// below LevelStart.
		World[] worlds = new World[reqs.Count];
		
		World data;
		int levelStartIndex = 1;
		for(int i = 0; i < reqs.Count; i++)
		{
			Dictionary<string, object> currentReq = reqs[i] as Dictionary<string, object>;
			
			data = new World();
			
			if(currentReq.ContainsKey("WorldID"))
			{
				data.WorldName = currentReq["WorldID"] as string;
			}
			
			if(currentReq.ContainsKey("LevelCount"))
			{
				// MiniJSON yields integers as long, so the value is unboxed as long before
				// narrowing to int.
				data.LevelTotal = (int)((long)currentReq["LevelCount"]);
			}
			
			data.LevelStart = levelStartIndex;
			levelStartIndex += data.LevelTotal;
			
			data.LevelEnd = levelStartIndex - 1;
			
			if(currentReq.ContainsKey("BadgeReq"))
			{
				data.BadgeRequirement = (int)((long)currentReq["BadgeReq"]);
			}
			else
			{
				// -1 marks a world whose config has no BadgeReq.
				data.BadgeRequirement = -1;
			}
			
			if(currentReq.ContainsKey("PaymentReq"))
			{
				Dictionary<string, object> iapInfo = currentReq["PaymentReq"] as Dictionary<string, object>;
				data.PremiumRequirement = Cost.Deserialize(iapInfo);
			}
			else
			{
				data.PremiumRequirement = null;
			}
			
			// Asks for LevelTotal+1 entries so the array index equals the level number; index 0
			// stays at its default.
			data.LevelTypes = ParseLevelTypes(data.WorldName, data.LevelTotal + 1);
			
			worlds[i] = data;
		}
		
		_persistentData.WorldData = worlds;
	}

	ObjectiveManager.ChallengeType[] ParseLevelTypes(string worldName, int levels)
	{
		Dictionary<string, object> jsonContent = null;
		Dictionary<string, object> jsonObjective = null;
		
		ObjectiveManager.ChallengeType[] result = new ObjectiveManager.ChallengeType[levels];
		
		// Reads each level file 1 to levels-1; a file with no objective keeps the default value,
		// and one without challengeType gets NONE. Enum.Parse throws on an unknown name, which
		// GetConfigs catches.
		for(int i = 1; i < levels; i++)
		{
			TextAsset text = Resources.Load("LevelDefs/" + worldName + "/" + worldName + "_" + i, typeof(TextAsset)) as TextAsset;
			jsonContent = Json.Deserialize(text.text) as Dictionary<string, object>;
			
			jsonObjective = jsonContent.ContainsKey("objective") ? jsonContent["objective"] as Dictionary<string, object> : null;
			if(jsonObjective == null)
			{
				continue;
			}
			result[i] = jsonObjective.ContainsKey("challengeType") ? (ObjectiveManager.ChallengeType)Enum.Parse (typeof(ObjectiveManager.ChallengeType), Convert.ToString (jsonObjective["challengeType"])) : ObjectiveManager.ChallengeType.NONE;
		}
		
		return result;
	}
}
