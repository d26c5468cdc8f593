/*
 * Holds one player's save state: currency, energy, running stat totals, per-level results, gadget
 * levels and crafting start times, progress markers, notifications, and achievement or leaderboard
 * reports still waiting for a connection. SaveLocal turns PackBlob's dictionary into JSON,
 * encrypts it and writes one file; LoadLocal reverses that and hands the dictionary to UnpackBlob,
 * which overwrites only the keys it finds. Purchases, grants, stat updates, gadget crafting and
 * level results all change the in-memory fields, and nothing reaches disk until Save or SaveLocal
 * runs again. Achievement and leaderboard reports that come back OFFLINE are kept in the two
 * queues, which UpdateQueuedStats drains when it is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System; //DateTime

using MiniJSON;
using System.IO;

/// Primary class responsible for holding user save data
/// This class holds TOTALS accumulated in game, it should not be a list of
/// categorized sessions - i.e. you shouldnt get a list of flips per level. 
/// That should be handled in leaderboard event calls and it accumulates the total flips at the end of the level
[System.Serializable]
public class PlayerSaveData {

	/// <summary>
	/// Used as the file name itself: the save is one file named by this value directly under
	/// Application.persistentDataPath, not a folder.
	/// </summary>
	const string SAVE_FOLDER_NAME = "save";
	/// <summary>
	/// Default for _version; UnpackBlob replaces it with whatever version string the loaded file
	/// holds.
	/// </summary>
	const string CURRENT_SAVE_VERSION = "1.1";


	/// <summary>
	/// Each value is also the index of its running total in _stats, so the order of these members
	/// must match the order of the saved stats array.
	/// </summary>
	public enum StatType {
		TOTAL_FLIP, 
		TOTAL_GRIND, 
		TOTAL_ENEMY, 
		TOTAL_CLOUD
	}

	/// <summary>
	/// Starting energy set by ReInit and ResetAllLevels.
	/// </summary>
	public const int HARD_CURRENCY_INCREMENT = 10; 
	public const int ENERGY_DEFAULT = 25; 


	/// <summary>
	/// CanShowNotificationInfo returns true only when unread notifications exceed this count, so
	/// six or more are needed.
	/// </summary>
	public const int NOTIFICATION_INFO_AMT = 5; 

	////Now the real player variables

	string _version = CURRENT_SAVE_VERSION; 

	//blob checks
	private const string BLOB_ID = "saveData";
	private System.Nullable<int> blobVersion = null;

	/// <summary>
	/// Soft currency, spent and granted under Cost.CostType.CurrencySoft.
	/// </summary>
	int _coins; 

	// Hard Currency aka Gold
	int _gems;

	/// <summary>
	/// Taken by AttemptPurchase and added by Grant, but SpendCurrency and CanSpendCurrency never
	/// touch it.
	/// </summary>
	int _energy;


	// Stats
	float[] _stats;

	/// <summary>
	/// Per-gadget use totals, indexed by the integer value of PlayerPhysics.ItemFlags;
	/// UpdateAllAchievements matches index i against ACH_TOTAL_GADGET[i].
	/// </summary>
	float[] _statsGadgets; 

	//stats that needed to be updated to analytics, but were unable to due to lack of internet connection
	Dictionary<string,float> _queuedStats; 

	//Scores that needed to be reported, but were unable to due to lack of internet connection
	List<int> _queuedScores; 

	/// <summary>
	/// Saved under "notifs" and kept newest first, because AddNotification inserts at index 0.
	/// </summary>
	List<NotificationData> _notificationData = new List<NotificationData>();
	/// <summary>
	/// Staging list filled by AddTempNotification and moved into _notificationData by
	/// AddTempNotifications; it is not part of the saved blob.
	/// </summary>
	List<NotificationData> _notificationDataTemp = new List<NotificationData>();

	//lvl metrics
	Dictionary<int, LevelSaveData> _levelData;

	//gadgets
	Dictionary<PlayerPhysics.ItemFlags, DateTime> _gadgetCraftStartTimes;
	/// <summary>
	/// A missing key reads as level -1 through GetGadgetLevel; stored values run from 1 to 3.
	/// </summary>
	Dictionary<PlayerPhysics.ItemFlags, int> _gadgetLevels;
	/// <summary>
	/// Only changed through EquippedGadget, which ignores gadgets that are not unlocked, or by
	/// loading.
	/// </summary>
	PlayerPhysics.ItemFlags _equippedGadget;

	//last unlocked player progress
	bool _notificationNew; 
	/// <summary>
	/// Last played world and level are set by callers, and SetStatDataForLevel compares them with
	/// the last unlocked pair to decide whether to unlock the next level.
	/// </summary>
	int _lastPlayedWorld;
	int _lastPlayedLevel;
	/// <summary>
	/// These two are an index into WorldData and a level index within that world, bounded by its
	/// LevelTotal, while _levelData keys are global indices of the form LevelStart plus offset.
	/// </summary>
	int _lastUnlockedWorld;
	int _lastUnlockedLevel;

	/// <summary>
	/// Set by LoadLocal whether loading succeeded or failed, so it marks that a load was attempted.
	/// </summary>
	bool _loaded;

	/// <summary>
	/// Set and cleared inside a single AttemptPurchase or Grant call with no yield in between, so
	/// it only refuses a purchase or grant that starts while another is inside that block.
	/// </summary>
	bool	_transaction;

	public bool bTransaction { get { return _transaction; } }


	//-------------------------------------------------------------------------
	// Accessors
	//-------------------------------------------------------------------------
	public int Coins { get { return _coins; } }
	public int Gems { get { return _gems; } }

	public int Energy { get { return _energy; } }

	/// <summary>
	/// Adds BadgeCount across every entry of GameManager.SaveData.LevelData; a level with no entry
	/// adds nothing.
	/// </summary>
	public int BadgeTotal {
		get
		{
			int val = 0;
			foreach (var kvp in GameManager.SaveData.LevelData)
			{
				val += kvp.Value.BadgeCount;
			}
			return val;
		}
	}

	public int LastPlayedWorld {
		get { return _lastPlayedWorld; }
		set { _lastPlayedWorld = value; }
	}
	
	public int LastPlayedLevel {
		get { return _lastPlayedLevel; }
		set { _lastPlayedLevel = value; }
	}

	public int LastUnlockedWorld {
		get { return _lastUnlockedWorld; }
	}

	public int LastUnlockedLevel {
		get { return _lastUnlockedLevel; }
	}

	/// <summary>
	/// Setting a gadget whose level is 0 or less, or that has no level entry, leaves the current
	/// gadget in place without any warning.
	/// </summary>
	public PlayerPhysics.ItemFlags EquippedGadget { 
		get {return _equippedGadget;} 
		set {
			if (IsGadgetUnlocked(value)) {
				_equippedGadget = value;
			}
		}
	}
	
	public Dictionary<PlayerPhysics.ItemFlags, DateTime> GadgetCraftStartTimes  { get { return _gadgetCraftStartTimes; } }

	public Dictionary<int,LevelSaveData> LevelData { get { return _levelData; } }

	public bool Loaded { get { return _loaded; } }

	//-------------------------------------------------------------------------
	// Initialization
	//-------------------------------------------------------------------------

	/// Clear and Reinitialize our data to blank state
	private void ReInit()
	{

		// Shared by the constructor; gadgets, stats, queues and level data all start empty or
		// zeroed, and the equipped gadget starts as None.
		_coins = 0; 
		_energy = ENERGY_DEFAULT;
		_gems = 0; 

		//stats
		_stats					= new float[ System.Enum.GetValues( typeof( StatType ) ).Length ];

		// Sized to the whole ItemFlags enum, so any gadget value cast to int can be used as an
		// index.
		_statsGadgets			= new float[ System.Enum.GetValues( typeof( PlayerPhysics.ItemFlags ) ).Length ];

		_queuedStats			= new Dictionary<string, float> ();
		_queuedScores			= new List<int> ();


		//save data
		_levelData			= new Dictionary<int, LevelSaveData>();


		_equippedGadget		= PlayerPhysics.ItemFlags.None; 
		
		_gadgetLevels			= new Dictionary<PlayerPhysics.ItemFlags, int> ();
		
		_gadgetCraftStartTimes  = new Dictionary<PlayerPhysics.ItemFlags, DateTime> ();
		
	}

	//default player data
	public PlayerSaveData()
	{
		// Gives a fresh instance valid empty collections before Load, so UnpackBlob can leave out
		// any key and the other members still work.
		ReInit();
	}



	//-------------------------------------------------------------------------
	// Save / Load 
	//-------------------------------------------------------------------------


	/// Save user profile
	public void Save()
	{
		// Only the local file is written; no other storage is used here.
		SaveLocal();

	}


	/// Load user profile
	public void Load()
	{
		LoadLocal();
	}


	/// Pack the blob for save to file
	public Dictionary<string, object> PackBlob()
	{
		//serialize
		Dictionary<string, object> pack = new Dictionary<string, object>();

		// Key names here must match the ones UnpackBlob reads, or that field is skipped on load
		// and keeps its default.
		pack.Add("coins", 		_coins);
		pack.Add("gems", 		_gems);
		pack.Add("energy", 		_energy);


		pack.Add("version", 		_version);


		pack.Add("lastPlayedWorld", _lastPlayedWorld);
		pack.Add("lastPlayedLevel", _lastPlayedLevel);		
		
		// UnpackBlob expects these enum keys and values, the DateTime values and each
		// LevelSaveData entry to come back as strings, and rebuilds them with Enum.Parse,
		// DateTime.Parse and the LevelSaveData and NotificationData string constructors.
		pack.Add("gadgetLevels", _gadgetLevels);
		pack.Add("equippedGadget", _equippedGadget);
		pack.Add("gadgetCrafting", _gadgetCraftStartTimes);
		
		pack.Add("levelData", 	_levelData);
		
		pack.Add("lastUnlockedWorld", 	_lastUnlockedWorld);
		pack.Add("lastUnlockedLevel", 	_lastUnlockedLevel);
		
		pack.Add("stats", 		_stats);
		pack.Add("statsGadgets", 		_statsGadgets);
		
		pack.Add("queuedStats", 		_queuedStats);
		pack.Add("queuedScores", 		_queuedScores);



		pack.Add("notifs", 		_notificationData);




		return pack;
	}

	
	/// Unpack a JSON blob, and store it
	public void UnpackBlob(Dictionary<string, object> data) {
		// Every block is guarded by ContainsKey, so a save without a key keeps the value already
		// held, which is the ReInit default on a fresh instance; MiniJSON returns whole numbers as
		// long, hence the cast through long before int.
		if (data.ContainsKey("coins"))
		{
			_coins = (int)((long)data["coins"]);
		}
		
		if (data.ContainsKey("gems"))
		{
			_gems = (int)((long)data["gems"]);
		}

		if (data.ContainsKey("energy"))
		{
			_energy = (int)((long)data["energy"]);
		}

		if (data.ContainsKey("version"))
		{
			_version = data["version"] as string; 
		}
	
		
		if(data.ContainsKey("lastPlayedWorld"))
		{ 
			_lastPlayedWorld = (int)((long)data["lastPlayedWorld"]);
		}
		if(data.ContainsKey("lastPlayedLevel"))
		{ 
			_lastPlayedLevel = (int)((long)data["lastPlayedLevel"]);
		}

		if(data.ContainsKey("lastUnlockedWorld"))
		{ 
			_lastUnlockedWorld = (int)((long)data["lastUnlockedWorld"]);
		}
		if(data.ContainsKey("lastUnlockedLevel"))
		{
			_lastUnlockedLevel = (int)((long)data["lastUnlockedLevel"]);
		}
		
		// The dictionary is replaced, not merged, so gadgets missing from the file lose their
		// level; an enum name that no longer exists makes Enum.Parse throw, which LoadLocal
		// catches as a failed load.
		if(data.ContainsKey("gadgetLevels")) {
			_gadgetLevels = new Dictionary<PlayerPhysics.ItemFlags, int> ();
			Dictionary<string, object> gadgetLevels = data["gadgetLevels"] as Dictionary<string, object>;
			foreach(KeyValuePair<string, object> pair in gadgetLevels) {
				_gadgetLevels.Add( (PlayerPhysics.ItemFlags)System.Enum.Parse(typeof(PlayerPhysics.ItemFlags), pair.Key), (int)((long)pair.Value));
			}
		}
		// Set directly, without the unlocked check that the EquippedGadget setter applies.
		if(data.ContainsKey("equippedGadget")) {
			_equippedGadget = (PlayerPhysics.ItemFlags)System.Enum.Parse(typeof(PlayerPhysics.ItemFlags), data["equippedGadget"] as string);
		}
		
		
		
		// Start times come back through DateTime.Parse on the stored string and are later compared
		// with DateTime.UtcNow in GetCraftSecondsRemaining.
		if(data.ContainsKey("gadgetCrafting")) {
			_gadgetCraftStartTimes = new Dictionary<PlayerPhysics.ItemFlags, DateTime> ();
			Dictionary<string, object> gadgetCrafting = data["gadgetCrafting"] as Dictionary<string, object>;
			foreach(KeyValuePair<string, object> pair in gadgetCrafting) {
				_gadgetCraftStartTimes.Add((PlayerPhysics.ItemFlags)System.Enum.Parse(typeof(PlayerPhysics.ItemFlags), pair.Key), DateTime.Parse(pair.Value as string));
			}
		}
	
		///UPDATE LEVEL DATA///
		if(data.ContainsKey("levelData"))
		{			
			// Cleared before the null check, so a "levelData" key that is present but not an
			// object leaves no level data at all.
			_levelData = new Dictionary<int, LevelSaveData>();
			Dictionary<string, object> levelData  = data["levelData"] as Dictionary<string, object>;
			
			if(levelData != null) {
				
				foreach(KeyValuePair<string, object> pair in levelData)
				{
					// Keys are global level indices stored as strings in JSON, so each one is
					// parsed back to int.
					_levelData.Add(int.Parse(pair.Key), new LevelSaveData(pair.Value as string));
				}
				
			}
			else
			{
				Debug.Log("NO LEVEL DATA");
			}
		}

		// The new array takes the saved length, not the StatType count: a file with 3 entries
		// gives a 3-slot array even if StatType has 4 members.
		if (data.ContainsKey("stats")) {
			List<object> stats = data["stats"] as List<object>;

			_stats = new float[ stats.Count ];

			// Values may be double or long depending on whether the saved number had a fraction;
			// any other type leaves that slot at 0.
			for( int i = 0; i < _stats.Length && i < stats.Count; i++ )
			{
				if( stats[i].GetType() == typeof( double ) )
				{
					_stats[i] = (float)(double)stats[i];
				}
				else if( stats[i].GetType() == typeof( long ) )
				{
					_stats[i] = (int)(long)stats[i];
				}
				else
				{
					Debug.Log( "Loading Stats... unhandled type error" );
				}
			}


		}
		
		if (data.ContainsKey("statsGadgets")) {
			List<object> stats = data["statsGadgets"] as List<object>;
			
			_statsGadgets = new float[ stats.Count ];
			
			for( int i = 0; i < _statsGadgets.Length && i < stats.Count; i++ )
			{
				if( stats[i].GetType() == typeof( double ) )
				{
					_statsGadgets[i] = (float)(double)stats[i];
				}
				else if( stats[i].GetType() == typeof( long ) )
				{
					_statsGadgets[i] = (int)(long)stats[i];
				}
				else
				{
					Debug.Log( "Loading Gadget Stats... unhandled type error" );
				}
			}
			
			
		}

		// Convert.ToSingle accepts either the long or the double that deserialization can produce
		// for each queued fraction.
		if (data.ContainsKey ("queuedStats")) {
			_queuedStats = new Dictionary<string, float> ();
			Dictionary<string, object> queuedStats = data ["queuedStats"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> pair in queuedStats) {
				_queuedStats.Add (pair.Key, System.Convert.ToSingle (pair.Value));
			}
		}

		// Each entry is a level key into _levelData, not a score; the score is read from that
		// level's HighScore when it is reported.
		if (data.ContainsKey ("queuedScores")) {
			_queuedScores = new List<int> ();
			List<object> queuedScores = data ["queuedScores"] as List<object>;
			for(int i = 0; i < queuedScores.Count; i++){
				_queuedScores.Add((int)((long)queuedScores[i]));
			}
		}
		

		// Rebuilt from scratch, so notifications added before loading are dropped.
		if (data.ContainsKey("notifs")) {
			List<object> notifications = data["notifs"] as List<object>;
			_notificationData = new List<NotificationData>();
			for(int i = 0; i < notifications.Count; i++)
			{
				_notificationData.Add(new NotificationData(notifications[i] as string));
			}
		}


	}

	//-------------------------------------------------------------------------
	// I/O 
	//-------------------------------------------------------------------------

	public void SaveLocal() {
		// Serialize our blob as JSON
		string player_data = Json.Serialize( PackBlob() );

		// Save to disk
		var saveFileName = Path.Combine(Application.persistentDataPath, SAVE_FOLDER_NAME);
		// Write failures are logged and swallowed, so callers get no signal that the save did not
		// reach disk.
		try
		{
			File.WriteAllBytes( saveFileName, FileEncryption.Encryption(player_data) );
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}
	
	/// <summary>
	/// Reads the same path SaveLocal writes; a missing file ends in the catch block, which on a
	/// first run leaves the ReInit defaults in place.
	/// </summary>
	public void LoadLocal()
	{
		string player_data = null;
		var saveFileName = Path.Combine(Application.persistentDataPath, SAVE_FOLDER_NAME);
		try
		{
			player_data = FileEncryption.Decryption(File.ReadAllBytes( saveFileName ));

			// An empty decrypt result skips both UnpackBlob and CheckForInitialGadgetUnlock,
			// unlike the success and exception paths.
			if(string.IsNullOrEmpty(player_data))
			{
				Debug.LogWarning("Failed to load, file empty");
            }
            else
            {
                Dictionary<string, object> dict = Json.Deserialize( player_data ) as Dictionary<string, object>;
                UnpackBlob( dict);
                
                // Called after unpacking so the gadget check sees the loaded gadget levels rather
                // than the defaults.
                GameManager.GadgetData.CheckForInitialGadgetUnlock();
            }
            
		}
		catch( System.Exception e )
		{
			// Any read, decrypt, parse or unpack error lands here; fields assigned by UnpackBlob
			// before the exception keep their new values.
			Debug.LogWarning("Load Failed: " + e.ToString() );
			GameManager.GadgetData.CheckForInitialGadgetUnlock();
		}
		
		// Reached on every path, including failures, because exceptions are caught above.
		_loaded = true; 
		
	}

	/// perform a purchase at attempt to purchase will pull from various currencies 
	public IEnumerator AttemptPurchase(Cost cost, System.Action<bool> success)
	{
		// A null cost ends the coroutine before the success callback, so the callback is never
		// invoked in that case.
		if (cost == null) {
			Debug.LogError("AttemptPurchase cannot purchase a null Cost");
			yield break;
		}

		// Cost.Amount is truncated to int before the typed overload runs; a fractional amount of
		// 9.8 becomes 9.
		yield return GameManager.Instance.StartCoroutine(AttemptPurchase((int)cost.Amount, cost.CType, success));
	}

	/// <summary>
	/// Reports through the callback rather than a return value; the callback also runs, with false,
	/// when another transaction is already open or the balance is too low.
	/// </summary>
	public IEnumerator AttemptPurchase(int amt, Cost.CostType type, System.Action<bool> success)
	{
		bool result = false ; 

		if (!_transaction) 
		{
			_transaction = true; 
			
			switch(type)
			{
			case Cost.CostType.CurrencySoft: 
				// Requires a positive amount covered by the balance: 30 coins with amt 30 leaves 0
				// and succeeds, amt 31 fails and changes nothing.
				if( amt > 0 && Coins >= amt ) 
				{
					_coins -= amt ;
						result = true ; 
					

				}

				break; 
				case Cost.CostType.CurrencyHard: 
					if( amt > 0 && Gems >= amt ) 
				{
					_gems -= amt ;

						result = true ; 

					
				}

				break;

				case Cost.CostType.Energy: 
					if( amt > 0 && Energy >= amt ) 
				{
						
						_energy -= amt ;
						result = true ; 
					}
					break;

			// Succeeds without deducting anything from this object; there is no amount check for
			// this type.
			case Cost.CostType.RealMoney: 

				result = true ; 
				
				
				
				break;

			}

			_transaction = false; 
		} 
		else
		{
			Debug.LogWarning( "Transaction (AttemptPurchase) Already occuring..." );
		}
		if (success != null)
						success (result);
		yield break;
	}

	/// <summary>
	/// Like the purchase wrapper, truncates Cost.Amount to int before granting.
	/// </summary>
	public void Grant(Cost cost)
	{
		if (cost == null) {
			Debug.LogError("Grant cannot grant a null Cost");
			return;
		}
		
		Grant((int)cost.Amount, cost.CType);
    }

	//grant something for free
	public void Grant(int amt, Cost.CostType type, string reason = "grant")
	{
		if (!_transaction) 
		{
			_transaction = true; 

			// Zero and negative amounts are refused, so Grant can only increase a balance.
			if( amt > 0 ) {          

				switch(type)
				{
				case Cost.CostType.CurrencySoft: 
						_coins += amt;
					break;
				case Cost.CostType.CurrencyHard: 
						_gems += amt;
					break;
					
				case Cost.CostType.Energy: 
					_energy += amt;
					break;

				case Cost.CostType.RealMoney:	
					Debug.Log( "As much as I'd love to grant you real money, alas I cannot.  I am just a mobile game, not your local bank, workplace, or parents.");
					break;
					
				default: //uhhh ohhh
					
					Debug.LogWarning("Unexpected Cost Type: " + type);
					break;
				}//end of switch
				
			}
			else
			{
				Debug.Log( "Cannot grant a non-positive value, please use AttemptPurchase.  Grant Attempt Amount: " + amt);
			}
			_transaction = false; 
		} //end of lock 
		else
		{
			Debug.LogWarning( "Transaction (Grant) already occuring..." );
		}
	}


	//-------------------------------------------------------------------------
	// Stats
	//-------------------------------------------------------------------------
	
	/// Used when player exits level to update their totals with stats from during the level
	public void UpdateLevelStats( int flips, int grinds, int enemies, int clouds ) {
		// Adds the level's counts to the lifetime totals; nothing here reports them, so
		// UpdateAllAchievements must run for achievements to reflect them.
		_stats[ (int)StatType.TOTAL_FLIP ]  += flips;
		_stats[ (int)StatType.TOTAL_GRIND ] += grinds;
		_stats[ (int)StatType.TOTAL_ENEMY ] += enemies;
		_stats[ (int)StatType.TOTAL_CLOUD ] += clouds;
	}


	/// <summary>
	/// Indexes by the gadget's integer value into the enum-sized array.
	/// </summary>
	public void UpdateGadgetStats( PlayerPhysics.ItemFlags gadget, int amt )
	{
		_statsGadgets[ (int)gadget ]  += amt;
	}
	
	/// Update achievement progress with regard for network status
	public void UpdateAchievement( string id, float progress ) {

		// Progress arrives as a fraction and is reported as a clamped percentage: 0.37 is sent as
		// 37, and 2.5 is sent as 100.
		progress = Mathf.Clamp(progress * 100f, 0, 100);
				
		// Only an OFFLINE result queues the value; any other error code is treated like success
		// and not retried.
		if (AchievementManager.UpdateAchievementProgress (id, progress) == AchievementManager.ReportError.OFFLINE) {

			// Converted back to a fraction before queuing, because UpdateQueuedStats feeds stored
			// values back through this method, which multiplies by 100 again; a later offline
			// report for the same id replaces the earlier one.
			progress = progress / 100;
			Debug.Log("Queueing: " + id + " -> " + progress);

			if (!_queuedStats.ContainsKey (id))
				_queuedStats.Add (id, progress);
			else _queuedStats[id] = progress;
		} else {
			Debug.Log("UpdateAchSuccess: " + id + " - > " + progress);
		}

	
	}

	/// <summary>
	/// Recomputes each achievement from the stored totals and sends them all through
	/// UpdateAchievement; ids are the stat name plus a 1-based tier, so with 250 flips and
	/// thresholds {100, 500} totalFlip1 gets 2.5 (sent as 100) and totalFlip2 gets 0.5 (sent as
	/// 50).
	/// </summary>
	public void UpdateAllAchievements(bool levelComplete)
	{
		int i = 0;
		float progress = 0;

		//flips
		for( i = 0; i < AchievementList.ACH_TOTAL_FLIP.Length; i++ ) {
			progress = _stats[ (int)StatType.TOTAL_FLIP ] / AchievementList.ACH_TOTAL_FLIP[i];
			UpdateAchievement( "totalFlip" + (i + 1), progress );
		}
		
		//grinds
		for( i = 0; i < AchievementList.ACH_TOTAL_GRIND.Length; i++ ) {
			progress = _stats[ (int)StatType.TOTAL_GRIND ] / AchievementList.ACH_TOTAL_GRIND[i];
			UpdateAchievement( "totalGrind" + (i + 1), progress );
		}
		
		//enemies
		for( i = 0; i < AchievementList.ACH_TOTAL_ENEMY.Length; i++ ) {
			progress = _stats[ (int)StatType.TOTAL_ENEMY ] / AchievementList.ACH_TOTAL_ENEMY[i];
			UpdateAchievement( "totalEnemy" + (i + 1), progress );
		}
		
		//clouds
		for( i = 0; i < AchievementList.ACH_TOTAL_CLOUD.Length; i++ ) {
			progress = _stats[ (int)StatType.TOTAL_CLOUD ] / AchievementList.ACH_TOTAL_CLOUD[i];
			UpdateAchievement( "totalCloud" + (i + 1), progress );
		}
		
		//upgrades


			int curGadgets = 0;
			// With an ItemFlags enum of 6 members this gives 5, and the loop below tests the
			// values cast from 0 through 4.
			int gadgetTotal = System.Enum.GetValues(typeof(PlayerPhysics.ItemFlags)).Length - 1; //we are going to not count none

			// Counts gadgets at level 3, the cap GetGadgetLevel applies.
			for(i = 0; i < gadgetTotal; i++) {
				if(GetGadgetLevel((PlayerPhysics.ItemFlags)i) >= 3)
					curGadgets++;

			}
			
			
		// gadgetTotal / 2 is integer division before Mathf.Floor, so with 5 gadgets the divisor is
		// 2, and 1 maxed gadget gives 0.5 progress.
		progress = curGadgets / (Mathf.Floor(gadgetTotal / 2));
		UpdateAchievement( "totalUpgrade1", progress );
		
		// The second tier needs every counted gadget at level 3: 3 of 5 gives 0.6.
		progress = (float)curGadgets / (float)gadgetTotal;
		UpdateAchievement( "totalUpgrade2", progress );
		
		//gadgets use
		for( i = 0; i < AchievementList.ACH_TOTAL_GADGET.Length; i++ ) {
			// Tier i reads the use total of the gadget whose enum value is i, so the order of
			// ACH_TOTAL_GADGET must follow the ItemFlags order.
			progress = _statsGadgets[ i ] / AchievementList.ACH_TOTAL_GADGET[i];
			UpdateAchievement( "totalGadget" + (i + 1), progress );
		}
		
		
		//complete section
		//badge section
		if (levelComplete) {
			World curWorld;
			int curLevel;
			int completeCount = 0, badgeCurrent = 0;

			// Badge and completion achievements are only recomputed when a level has just been
			// completed; the 1-based world number forms the id, for example totalBadge1 for the
			// first world.
			for(i = 0; i < GameManager.PersistentData.WorldData.Length; i++) {
				curWorld = GameManager.PersistentData.WorldData[i];
				badgeCurrent = completeCount = 0;
				
				//all possible badges for world
				int badgeTotal = 3 * curWorld.LevelTotal; //3 badges per level
				
				//all the badges and completes collected
				for(int j = 0; j < curWorld.LevelTotal; j++) {
					curLevel = curWorld.LevelStart + j;
					
					if(_levelData.ContainsKey(curLevel)) {
						badgeCurrent += _levelData[curLevel].BadgeCount;
						completeCount += _levelData[curLevel].Complete ? 1 : 0;
					}
				}//endif for each level in world
			
				// The maximum is 3 badges per level: a 10-level world has 30, so 12 earned badges
				// give 0.4; levels with no save entry count as zero badges and not complete.
				progress = (float)badgeCurrent / (float)badgeTotal;
				UpdateAchievement( "totalBadge" + (i + 1), progress );

				Debug.Log("TOTAL BADGE " + i + " - BADGE COUNT: " + badgeCurrent + " - BADGE MAX: " + badgeTotal + " - PROGRESS: " + progress);

				// Each completed level counts once, so 7 of 10 gives 0.7.
				progress = (float)completeCount / (float)curWorld.LevelTotal;
				UpdateAchievement( "totalComplete" + (i + 1), progress );
				
				Debug.Log("TOTAL COMPLETE " + i + " - COMPLETE COUNT: " + completeCount + " - LEVEL MAX: " + curWorld.LevelTotal + " - PROGRESS: " + progress);
				
			}//end for each world
		}
	}
	
	/// called when connection to servers are re-established, sends queued scores and metrics
	public int UpdateQueuedStats() {
		// Counts what was pending before this sync, not what is still pending after it.
		int numberPending = _queuedStats.Count + _queuedScores.Count; 
		// Sent from a copy: a stat still offline is queued again into the emptied queue.
		Dictionary<string,float> queuedStats = new Dictionary<string,float>(_queuedStats);
		// Clearing before the loop lets UpdateAchievement re-add any id that is still offline
		// without running into the copy being enumerated.
		_queuedStats.Clear();
		
		if( queuedStats.Count > 0 ) {
			foreach( KeyValuePair<string,float> pair in queuedStats ) {

				Debug.Log("Syncing achievement: " + pair.Key + " -> " + pair.Value);
				UpdateAchievement( pair.Key, pair.Value );

			}
		}
		
		// A score still offline stays queued for the next sync.
		List<int> unsentScores = new List<int>();
		if( _queuedScores.Count > 0 )
		{
			int saveKey = -1; 

			// Each entry is a level key; entries with no level data are dropped without being
			// reported.
			for( int i = 0; i < _queuedScores.Count; i++ )
			{
				saveKey = _queuedScores[i];

				if(_levelData.ContainsKey(_queuedScores[i]))
				{

				Debug.Log("Syncing leaderboard: " + saveKey);

				// Reports the level's current high score, which may be higher than the one that
				// first failed to send.
				if (AchievementManager.ReportLeaderboardScore( "levelScore", saveKey, _levelData[saveKey].HighScore) == AchievementManager.ReportError.OFFLINE)
					unsentScores.Add(saveKey);
				
			}
		}
		}
		// Replaced with only the scores that are still unsent, so successfully reported levels
		// leave the queue.
		_queuedScores.Clear();
		_queuedScores.AddRange(unsentScores);
		
		// Example: 2 queued stats and 3 queued scores return 5 even if all of them were sent.
		return numberPending; 
	}
	
	
	//-------------------------------------------------------------------------
	// World Save Data
	//-------------------------------------------------------------------------
	
	/// Unlock all maps and give all badges
	public void UnlockAllLevels() {

		
		// Walks every level of every world by global index, LevelStart plus offset within the
		// world.
		foreach ( World w in GameManager.PersistentData.WorldData)
		{
			int lvlStart = w.LevelStart;
			int lvlTotal = w.LevelTotal;
			
			for(int i = 0; i < lvlTotal; i++){
				int fullLvlIdx = lvlStart + i;
				
				// LevelSaveData acts as a value type here, since its fields are set on a possibly
				// unassigned local, so changes only reach the dictionary through the store-back
				// below.
				LevelSaveData	levelData;

				if(_levelData.ContainsKey(fullLvlIdx))
				{
					levelData = _levelData[fullLvlIdx];
				}
				
				// Existing high scores are overwritten with 0, every level gets the full 3 badges
				// and is marked complete.
				levelData.HighScore = 0;
				levelData.BadgeCount = 3;
				levelData.Complete = true;
				
				_levelData[fullLvlIdx] = levelData;
			}
			
		}
		
		
		// Points the unlock markers at the final level of the final world, with the level as an
		// index within that world.
		_lastUnlockedWorld = GameManager.PersistentData.WorldData.Length-1;
		_lastUnlockedLevel = GameManager.PersistentData.WorldData[_lastUnlockedWorld].LevelTotal-1;

		Debug.Log(_lastUnlockedWorld + ", " + _lastUnlockedLevel);
	}//end unlock all levels
	
	
	
	/// Unlock the first world up to its gate, with all badges
	public void UnlockToGate() {
		
		
			// Only the first world is affected.
			World w = GameManager.PersistentData.WorldData[0];

			int lvlStart = w.LevelStart;
			int lvlTotal = w.LevelTotal;

		// Clearing first drops level data in every world, so the ContainsKey test below never
		// finds an entry.
		_levelData.Clear();

			// Fills every level but the last: with LevelTotal 8, offsets 0 through 6 get 3 badges
			// and completion, and offset 7 is left without an entry.
			for(int i = 0; i < lvlTotal - 1; i++){
				int fullLvlIdx = lvlStart + i;
				
				LevelSaveData	levelData;
				
				if(_levelData.ContainsKey(fullLvlIdx))
				{
					levelData = _levelData[fullLvlIdx];
				}
				
				levelData.HighScore = 0;
				levelData.BadgeCount = 3;
				levelData.Complete = true;
				
				_levelData[fullLvlIdx] = levelData;
			}
			

		// With LevelTotal 8, last played becomes 6 and last unlocked becomes 7, so the final level
		// is open but unplayed.
		_lastPlayedLevel = lvlTotal-2;

		_lastPlayedWorld = 0;
		_lastUnlockedWorld = 0;
		_lastUnlockedLevel = GameManager.PersistentData.WorldData[_lastUnlockedWorld].LevelTotal-1;

		
	}//end unlock to gate

	/// Called only by debug - reset all scores and badges to zero
	public void ResetAllLevels()
	{
		// Resets currency, energy, level data, stat totals and progress markers; gadget levels,
		// crafting times, queues and notifications keep their values.
		_coins = 0; 
		_energy = ENERGY_DEFAULT;
		_gems = 0;
		_levelData.Clear(); 
		_stats				 = new float[ System.Enum.GetValues( typeof( StatType ) ).Length ];
		_statsGadgets		  = new float[ System.Enum.GetValues( typeof( PlayerPhysics.ItemFlags ) ).Length ];
		_lastPlayedWorld = 0;
		_lastPlayedLevel = 0;
		_lastUnlockedWorld = 0;
		_lastUnlockedLevel = 0;
	}
    
    
    //-------------------------------------------------------------------------
    // User Notifications
    //-------------------------------------------------------------------------
    
    public List<NotificationData> Notifications { get { return _notificationData; } }
	
	/// <summary>
	/// Counts notifications whose messageRead is false, building a new list on each call.
	/// </summary>
	public int NewNotifications
	{
		get {
			List<NotificationData> result = _notificationData.FindAll(x => !x.messageRead);
			return result.Count;
		}
	}

	/// <summary>
	/// Reading this property has a side effect: a true result clears _notificationNew, so it is
	/// true at most once after each new notification is added.
	/// </summary>
	public bool CanShowNotificationInfo
	{
		get {

			if(_notificationNew && NewNotifications > NOTIFICATION_INFO_AMT)
			{
				_notificationNew = false;
				return true;
			}
			else return false; 
		}
	}

	/// <summary>
	/// Deduplicates by messageKey; a new item goes to the front and arms the info prompt, while a
	/// duplicate key leaves the list untouched and returns false.
	/// </summary>
	public bool AddNotification(NotificationData data)
    {
        NotificationData result = _notificationData.Find(x => x.messageKey == data.messageKey);

        if (result == null)
        {
			_notificationNew = true; 
            _notificationData.Insert(0, data);
            return true; // new notification
        }
        return false; // existing notification
    }
	
	/// <summary>
	/// Ignores a second staged item with a key already staged; the main list is not checked until
	/// AddTempNotifications.
	/// </summary>
	public void AddTempNotification(NotificationData data)
	{
		NotificationData result = _notificationDataTemp.Find(x => x.messageKey == data.messageKey);
		
		if (result == null)
		{
			_notificationDataTemp.Add(data);
		}
	}
	
	/// <summary>
	/// Moves staged notifications into the main list, marks each newly added key in PlayerPrefs,
	/// and empties the stage even when every item was a duplicate.
	/// </summary>
	public void AddTempNotifications()
	{
        int amt = 0;

		for (int i = 0; i < _notificationDataTemp.Count; i++)
		{
            if (AddNotification(_notificationDataTemp[i]))
            {
                amt++;
                PlayerPrefs.SetInt(_notificationDataTemp[i].messageKey, 1); // set PlayerPrefs data for saving previous checks
            }
		}

        // PlayerPrefs.Save runs only when at least one key was written.
        if (amt > 0)
        {
            PlayerPrefs.Save();
        }

		ClearTempNotifications();
	}

    public void RemoveNotification(NotificationData data)
	{
        _notificationData.Remove(data);

	}
	
	public void ClearTempNotifications()
	{
		_notificationDataTemp.Clear();
	}

    
    //-------------------------------------------------------------------------
    // Gadgets
    //-------------------------------------------------------------------------
    
    public bool IsGadgetLocked( PlayerPhysics.ItemFlags gadget )
    {
        // Level 0 counts as neither locked nor unlocked, since locked needs a level below 0 and
        // unlocked one above 0.
        return ( GetGadgetLevel( gadget ) < 0 );
    }
    
    public bool IsGadgetUnlocked( PlayerPhysics.ItemFlags gadget )
    {
        return ( GetGadgetLevel( gadget ) > 0 );
    }
    
    /// Unlocking a gadget is an asynchronous process, when successful it calls the success action.
    public IEnumerator UnlockGadget( PlayerPhysics.ItemFlags gadget , bool firstLevel, System.Action<bool> success)
    {
        bool result = false ; 
        int level = -999 ; 

        // Only a gadget with no entry or at level -1 is set to level 1; the firstLevel argument
        // does not change the outcome, and an already leveled gadget gives false.
        if(!_gadgetLevels.TryGetValue(gadget, out level)) {
            _gadgetLevels.Add (gadget, 1);
			result = true; 
        }
        else if(level == -1) {
            _gadgetLevels[gadget] = 1 ;
			result = true ; 
        }

		if (success != null)
			success (result);

		yield break; 
    }

    /// Returns the level of a given gadget, per our business rules,
    /// -1 = Neither Purchased or Unlocked
    /// 1 or greater is hte level of the given gadget
    
    public int GetGadgetLevel( PlayerPhysics.ItemFlags gadget )
    {
        // A missing gadget reads as -1, and stored levels above 3 read as 3, so callers never see
        // more than 3.
        int level;
		
		if( !_gadgetLevels.TryGetValue( gadget, out level ) ) 
        {
			level = -1;
        }
        
        if( level > 3 ) level = 3 ;
        return level;
    }
    
    /// Increase a given gadget by 1 level.  This method will fail
    /// if the gadget is already at max level, or if the gadget has no level yet.
    public IEnumerator IncreaseGadgetLevel( PlayerPhysics.ItemFlags gadget, System.Action<bool> success )
    {
        bool result = false; 
        int level;
		
		// Reads the raw stored level, so a gadget must already have an entry, for example from
		// UnlockGadget, before it can rise.
		if( !_gadgetLevels.TryGetValue( gadget, out level ) ) 
        {
			Debug.Log("No Gadget in Dictionary");
        }
		else
		{	
		//turns out saving the max level (4) was breaking everything :/
		if( level < 3 ) 
			{
				// Levels stop at 3: from 2 this stores 3 and succeeds, and at 3 it fails without
				// change.
				_gadgetLevels[gadget] = ++level;
				result = true; 
			}
		else
				Debug.Log("Gadget is Max?");
        }
        
        if (success != null)
			success (result);
        
        yield break; 
    }
	
	

	
	/// <summary>
	/// One crafting job per gadget; a gadget already crafting or stored at level 3 or more is
	/// refused with a false result.
	/// </summary>
	public IEnumerator BeginCraftingGadget( PlayerPhysics.ItemFlags gadget , System.Action<bool> success)
	{
		bool result = false ; 
		
		if( _gadgetCraftStartTimes.ContainsKey( gadget ) )
		{
			Debug.Log("Gadget " + gadget.ToString() + " already being crafted.");
		}
		else if( _gadgetLevels.ContainsKey( gadget ) && _gadgetLevels[ gadget ] >= 3 )
		{
			Debug.Log("Gadget " + gadget.ToString() + " cannot be crafted.  At Max Level.");
		}
		else
		{
			// A craft time of zero or less skips the timer and raises the level at once; a gadget
			// with no level entry then stays unchanged, yet the result is still true.
			float	secToCraft = GameManager.GadgetData.GetSecondsToCraft( gadget ); 
			if( secToCraft <= 0f )
			{
				yield return GameManager.Instance.StartCoroutine(IncreaseGadgetLevel( gadget, null ));
			}
			else {
				// The start time is kept in UTC for GetCraftSecondsRemaining, while the local
				// notification is scheduled on DateTime.Now plus the same number of seconds.
				_gadgetCraftStartTimes.Add( gadget, DateTime.UtcNow );
				NotificationSystem.ScheduleNotification( DateTime.Now.AddSeconds( (double)secToCraft ), SnowfallNotificationType.VEHICLE_CRAFTING, Localization.Get("NotificationCraft"+gadget.ToString()),gadget);
			}	
		    result = true ; 
			
		}
		
		if (success != null)
			success (result);

		yield break;
	}

	public bool IsGadgetCrafting( PlayerPhysics.ItemFlags gadget )
	{
		return ( _gadgetCraftStartTimes.ContainsKey( gadget ) );
	}
	
	/// <summary>
	/// Removes the start time and its scheduled crafting notifications, then raises the level,
	/// completing a craft whether or not its time has passed.
	/// </summary>
	public IEnumerator RushCraftingGadget( PlayerPhysics.ItemFlags gadget , System.Action<bool> success)
	{
		
		bool result = false ; 
		
		if( _gadgetCraftStartTimes.ContainsKey( gadget ) )
		{	
			_gadgetCraftStartTimes.Remove( gadget );
			NotificationSystem.CancelAllScheduledNotificationsOfType( SnowfallNotificationType.VEHICLE_CRAFTING, gadget ); 
			yield return GameManager.Instance.StartCoroutine(IncreaseGadgetLevel( gadget, null ));
			result = true; 
		}
		else { 
			log( "Gadget " + gadget.ToString() + " is not being crafted." ); 
		}
		
		if (success != null)
						success (result);
		yield break;
	}
	
	/// Retrieve how many seconds are left before a crafted object is ready.  
	/// Return Value[-1] = Object is not being crafted
	/// Return Value[0] = Object is ready now
	/// Return Val[Val] = Seconds left
	public float GetCraftSecondsRemaining( PlayerPhysics.ItemFlags gadget ) 
	{
		// Needs both a start time and a level entry with a level from 0 to 2; anything else
		// returns -1.
		float result = -1f ; //default if object is not crafting
		if( _gadgetCraftStartTimes.ContainsKey( gadget ) && _gadgetLevels.ContainsKey(gadget) )
		{
			int level = _gadgetLevels[gadget]; 
			if( level < 3 && level >= 0 )
			{
				// Start plus craft time minus now: a 60-second craft started 45 seconds ago gives
				// 15, and 90 seconds after the start gives -30, so the value goes negative once
				// the gadget is ready.
				result = (float)_gadgetCraftStartTimes[gadget].AddSeconds( GameManager.GadgetData.GetSecondsToCraft( gadget ) ).Subtract( DateTime.UtcNow ).TotalSeconds ; 
			}
		}
		return result; 
	}
	

	//-------------------------------------------------------------------------
	// Singles
	//-------------------------------------------------------------------------
	
	/// Assume that coins or gems should be spent, execute it, and return the result
	public bool SpendCurrency(Cost cost) {
		// Truncates Cost.Amount to int like the other Cost overloads; a null cost is not checked
		// here.
		return SpendCurrency((int)cost.Amount, cost.CType);
	}

	/// <summary>
	/// Only soft and hard currency can be spent; any other type returns false and changes nothing.
	/// </summary>
	public bool SpendCurrency(int amount, Cost.CostType type) {

		switch(type){
			case Cost.CostType.CurrencySoft:
			if(amount <= _coins) {
				_coins -= amount;
				
				return true;
			}
		break;
		
		case Cost.CostType.CurrencyHard:
			if(amount <= _gems) {
				_gems -= amount;
				
				return true;
			}
		break;
		}
		
		return false; 
	}
	
	/// Query if a player can spend currency, but pretty much just checks to ensure that they have it
	public bool CanSpendCurrency(int amount, Cost.CostType type) {
		//assume that coins or gems should be deducted
		switch(type){
		// Same balance test as SpendCurrency, without deducting anything.
		case Cost.CostType.CurrencySoft:
			if(amount <= _coins) return true;
			break;
		
		case Cost.CostType.CurrencyHard:
			if(amount <= _gems) return true;
			break;
			
		default: break;
		}
		
		return false; 
	}

	private void log(string str)
	{
		Debug.Log("PlayerSaveData log: " + str );
	}

	//-------------------------------------------------------------------------
	// Updating and Unlocking
	//-------------------------------------------------------------------------
	
	
	/// Update level stats assuming they are higher than previous values. This method is
	/// called on both a score updated event, but also on exitlevel
	public void SetStatDataForLevel(int levelId, int score, int badge, bool complete) {
		
		// Merges a level result into the stored one: score and badges keep the maximum, completion
		// once true stays true, and the leaderboard is told only when the score went up or the
		// level had no entry.
		bool newHighScore = true;

		LevelSaveData	levelData;

		// A first result for a level is stored as given and always counts as a new high score,
		// even a score of 0.
		if(_levelData.ContainsKey(levelId))
		{
			levelData = _levelData[levelId];
			
			if (score > levelData.HighScore)
				levelData.HighScore = score;
			else newHighScore = false; // not a new high score, do not update its value
			
			if (badge > levelData.BadgeCount)
				levelData.BadgeCount = badge;
			
			if(complete) levelData.Complete = complete; 
			
		}
		else {
			levelData.HighScore = score;
			levelData.BadgeCount = badge;
			levelData.Complete = complete; 
		}

		// An OFFLINE report queues the level key once for UpdateQueuedStats; other error codes are
		// not queued.
		if (newHighScore && AchievementManager.ReportLeaderboardScore ("levelScore", levelId, levelData.HighScore) == AchievementManager.ReportError.OFFLINE) {

			if( !_queuedScores.Contains( levelId ) ) _queuedScores.Add( levelId );

		}

		// Stored back because levelData is a copy of the dictionary value.
		_levelData[levelId] = levelData;
		
		//if the last unlocked level was just played, unlock the next level in its world
		if (LastPlayedLevel == _lastUnlockedLevel && LastPlayedWorld == _lastUnlockedWorld) {
			// Unlocking depends on the last played markers, not on levelId or on completion, and
			// never crosses into the next world: with LevelTotal 10, last unlocked 9 stays 9 until
			// UnlockGate moves the world.
			if(_lastUnlockedLevel + 1 < GameManager.PersistentData.WorldData[_lastUnlockedWorld].LevelTotal) {
				_lastUnlockedLevel++; 
			}
		}
		
	}
	
	/// <summary>
	/// Opens the given world at its first level; worldIdx is stored without a range check.
	/// </summary>
	public void UnlockGate(int worldIdx)
	{
		_lastUnlockedWorld = worldIdx;
		_lastUnlockedLevel = 0;
	}
    
    
	

}
