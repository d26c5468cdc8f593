/*
 * Loads JSON level definitions from Resources, fills pools of prefab instances parented under this
 * component, and places those instances along terrain vertex lists as terrain segments are built.
 * Initialize must run first. It reads the current level's environment, tutorial, objective,
 * spawn-table, lava and terrain data, then the world's object file, then the shared object file.
 * SpawnSegmentObjects selects spawn tables by key into currentObjects and nextObjects, then sends
 * each segment type to its spawn routine. Those routines take inactive pool members and often
 * remove vertices around a placed object from the shared list, so later placements avoid it. Cloud
 * trackers carry over between segments, and LevelReset despawns every pool.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class ObjectManager : MonoBehaviour {

    /// <summary>
    /// DelayedSpawnClouds waits one frame after every COUNT_YIELD clouds it places; with 1, a
    /// segment's clouds appear one per frame.
    /// </summary>
    public const int COUNT_YIELD = 1;

    /// <summary>
    /// Vertical lift for coins and collection items above their vertex; SpawnCollectibles negates
    /// it when the segment is rolled upside down.
    /// </summary>
    public const float OFFSET_COLLECTIBLE       = 1.5f;

    /// <summary>
    /// Tier key used for a variant's instance count when that variant has no entry for the level's
    /// own tier.
    /// </summary>
    public const string TIER_DEFAULT            = "DEFAULT";

    /// <summary>
    /// Each cloud layer's offsets are added to its chosen vertex; every X offset is zero, so clouds
    /// sit straight above their vertex at 25, 45, 60 or 100 units.
    /// </summary>
    public const float OFFSET_CLOUD_SUPERHIGH_Y = 100.0f;
    public const float OFFSET_CLOUD_SUPERHIGH_X = 0.0f;

    public const float OFFSET_CLOUD_HIGH_Y      = 60.0f;
    public const float OFFSET_CLOUD_HIGH_X      = 0.0f;

    public const float OFFSET_CLOUD_MID_Y       = 45.0f;
    public const float OFFSET_CLOUD_MID_X       = 0.0f;

    public const float OFFSET_CLOUD_LOW_Y       = 25.0f;
    public const float OFFSET_CLOUD_LOW_X       = 0.0f;

    /// <summary>
    /// Minimum vertex gap kept between the trackers of neighbouring cloud layers;
    /// SpawnCollectiblesArc also reuses it as the speed value for the coin arc.
    /// </summary>
    private const int CLOUD_SPACING = 27;

    /// <summary>
    /// Number of vertices each cloud layer steps between successive clouds of that layer.
    /// </summary>
    private int CLOUD_SPACING_SUPERHIGH = 83;
    private int CLOUD_SPACING_HIGH = 103;
    private int CLOUD_SPACING_MID = 93;
    private int CLOUD_SPACING_LOW = 83;

    /// <summary>
    /// Index into the next vertex list where each layer's next cloud goes; after a list is used up,
    /// its length is subtracted so the spacing continues into the following segment.
    /// </summary>
    private int cloudVertTrackerSuperHigh = 0;
    private int cloudVertTrackerHigh = 0;
    private int cloudVertTrackerMid = 0;
    private int cloudVertTrackerLow = 0;

    /// <summary>
    /// Added to the spawn height of ENEMY_AIR obstacles only.
    /// </summary>
    private const float OFFSET_ENEMY_AIR_Y = 7.0f;

    /// <summary>
    /// Shifts the start of a coin arc right and up from the offset point that the ramp, launcher or
    /// springer gives.
    /// </summary>
    private const float OFFSET_SPAWN_ARC_X = 1.5f;
    private const float OFFSET_SPAWN_ARC_Y = 1.0f;

    /// <summary>
    /// Spawn tables name these members as strings and Enum.Parse reads them by name, so renaming a
    /// member breaks existing data. NULL is -1, so RAMP is 0.
    /// </summary>
    public enum ObjectType {
        NULL = -1,
        //WORLD BASED OBJECTS
        RAMP,
        LAUNCHER,
        SPRINGER,

        ITEM_BASE,

        GRIND,
        CLIFF,
        CAVE,
        LEVEL_END,

        //OBSTACLES
        DROPPER,
        HAZARD,
        HAZARD_JUMP,
        HAZARD_SLIDE,

        //ENEMIES
        ENEMY,
        ENEMY_GROUND,
        ENEMY_GRIND_UP,
        ENEMY_GRIND_DOWN,
        ENEMY_AIR,

        //VISUAL-ONLY
        FOLIAGE
    }

    //SHARED ITEMS
    private ItemObject[]    objItemsPickup;
    private ItemObject[]    objItemsCopter;

    //SHARED OBJECTS
    private ObjectData      objCoins;
    private ObjectData      objCollections;
    private ObjectData      objRamps;
    private ObjectData      objLaunchers;
    private ObjectData      objSpringers;
    private ObjectData      objGrinds;
    private ObjectData      objCliffs;
    private ObjectData      objPits;
    private ObjectData      objWidePits;
    private ObjectData      objHazards;
    private ObjectData      objEnemies;
    private ObjectData      objEnemiesAir;
    private ObjectData      objJumpHazards;
    private ObjectData      objSlideHazards;
    private ObjectData      objDroppers;
    private ObjectData      objFoliage;
    private ObjectData      objCaves;
    private ObjectData      objEnds;
    private ObjectData      objCloudsSuperHigh;
    private ObjectData      objCloudsHigh;
    private ObjectData      objCloudsMid;
    private ObjectData      objCloudsLow;

    //CURRENT SEGMENT
    private TerrainObjects  currentObjects;
    private TerrainObjects  nextObjects;
    /// <summary>
    /// Filled by LoadObjectData and keyed by each entry's spawnKey string.
    /// </summary>
    private Dictionary<string, TerrainObjects> objectsData;

    /// <summary>
    /// Tier name from the level's environment data; InitializeObjects uses it to choose how many
    /// instances of each variant to create.
    /// </summary>
    string _objectTier;
    /// <summary>
    /// Filled from the objective data's "gadgets" list, one ItemFlags value per entry.
    /// </summary>
    PlayerPhysics.ItemFlags[] _gadgetHighlights;

    //-----------------------------------------------------
    // ACCESSORS
    //-----------------------------------------------------
    public PlayerPhysics.ItemFlags[] GadgetHighlights {
        get { return _gadgetHighlights; }
    }

    //-----------------------------------------------------
    // PUBLIC METHODS
    //-----------------------------------------------------

    //INSTANCE
    private static ObjectManager _instance;

    // reference to this ObjectManager instance
    public static ObjectManager Instance {
        get { return _instance; }
    }

    //AWAKE
    private void Awake() {
        _instance = this;
    }
	
    //INITIALIZATION    
	public void Initialize(string world, int level) {
        InitializeLevelData();
        InitializeLevelObjects("LevelDefs/" + world + "/" + world + "_Objects", world);
        InitializeSharedObjects("LevelDefs/Shared/Shared_Objects");
    }
	
    // Load the shared object data
    private void InitializeSharedObjects(string path) {
        //GET DATA OBJECT
        var objectData = Json.Deserialize((Resources.Load(path, typeof(TextAsset)) as TextAsset).text) as Dictionary<string, object>;
        if(objectData == null) {
            Debug.LogError("Shared Object data not found!");
            return;
        }

        //PICKUP ITEM DATA
        InitializeItems(
            "Prefabs/Items/Pickup/",
            objectData.ContainsKey("ITEM_PICKUP") ? objectData["ITEM_PICKUP"] as List<object> : null,
            ref objItemsPickup,
            typeof(PlayerPhysics.ItemFlags)
        );

        //ENEMY DATA    
        InitializeObjects(
            "Prefabs/Characters/",
            objectData.ContainsKey("ENEMY") ? objectData["ENEMY"] as Dictionary<string, object> : null,
            ref objEnemies
        );

        //AIR ENEMY DATA    
        InitializeObjects(
            "Prefabs/Characters/",
            objectData.ContainsKey("ENEMY_AIR") ? objectData["ENEMY_AIR"] as Dictionary<string, object> : null,
            ref objEnemiesAir
        );
		
	//SLIDE HAZARD    
        InitializeObjects(
            "Prefabs/Characters/",
            objectData.ContainsKey("ENEMY_TALL") ? objectData["ENEMY_TALL"] as Dictionary<string, object> : null,
            ref objSlideHazards
        );

        //HAZARD DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Obstacles/",
            objectData.ContainsKey("HAZARD") ? objectData["HAZARD"] as Dictionary<string, object> : null,
            ref objHazards
        );
		
		//JUMP HAZARD DATA    
		InitializeObjects(
            "Prefabs/LevelObjects/Shared/Obstacles/",
            objectData.ContainsKey("HAZARD_JUMP") ? objectData["HAZARD_JUMP"] as Dictionary<string, object> : null,
            ref objJumpHazards
        );
		
	//DROPPER    
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Obstacles/",
            objectData.ContainsKey("DROPPER") ? objectData["DROPPER"] as Dictionary<string, object> : null,
            ref objDroppers
        );

        //FOLIAGE DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Foliage/",
            objectData.ContainsKey("FOLIAGE") ? objectData["FOLIAGE"] as Dictionary<string, object> : null,
            ref objFoliage
        );

        //GRIND DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Themed/",
            objectData.ContainsKey("GRIND") ? objectData["GRIND"] as Dictionary<string, object> : null,
            ref objGrinds
        );

        //COIN DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Themed/",
            objectData.ContainsKey("COIN") ? objectData["COIN"] as Dictionary<string, object> : null,
            ref objCoins
        );

        //COLLECTION DATA
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Themed/",
            objectData.ContainsKey("COLLECTION") ? objectData["COLLECTION"] as Dictionary<string, object> : null,
            ref objCollections
        );

        //END DATA
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Themed/",
            objectData.ContainsKey("LEVEL_END") ? objectData["LEVEL_END"] as Dictionary<string, object> : null,
            ref objEnds
        );
		
	//SUPER HIGH CLOUD DATA
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Themed/",
            objectData.ContainsKey("CLOUD_SUPERHIGH") ? objectData["CLOUD_SUPERHIGH"] as Dictionary<string, object> : null,
            ref objCloudsSuperHigh
        );
		
        //HIGH CLOUD DATA
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Themed/",
            objectData.ContainsKey("CLOUD_HIGH") ? objectData["CLOUD_HIGH"] as Dictionary<string, object> : null,
            ref objCloudsHigh
        );
		
        //MID CLOUD DATA
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Themed/",
            objectData.ContainsKey("CLOUD_MID") ? objectData["CLOUD_MID"] as Dictionary<string, object> : null,
            ref objCloudsMid
        );
		
        //LOW CLOUD DATA
        InitializeObjects(
            "Prefabs/LevelObjects/Shared/Themed/",
            objectData.ContainsKey("CLOUD_LOW") ? objectData["CLOUD_LOW"] as Dictionary<string, object> : null,
            ref objCloudsLow
        );

        //INIT EFFECTS
        EffectsManager.Instance.InitializeEffects(true, 
            objectData.ContainsKey("VFX") ? objectData["VFX"] as List<object> : null,
            "Prefabs/VFX/Shared/"
        );
    }

    // Load level object data
    private void InitializeLevelObjects(string path, string world) {
        //GET DATA OBJECT
        var objectData = Json.Deserialize((Resources.Load(path, typeof(TextAsset)) as TextAsset).text) as Dictionary<string, object>;
        if(objectData == null) {
            Debug.LogError("Level Object data not found!");
            return;
        }

        //CAVE DATA
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Themed/",
            objectData.ContainsKey("CAVE") ? objectData["CAVE"] as Dictionary<string, object> : null,
            ref objCaves
        );

        //RAMP DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Themed/",
            objectData.ContainsKey("RAMP") ? objectData["RAMP"] as Dictionary<string, object> : null,
            ref objRamps
        );

        //LAUNCHER DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Themed/",
            objectData.ContainsKey("LAUNCHER") ? objectData["LAUNCHER"] as Dictionary<string, object> : null,
            ref objLaunchers
        );

        //SPRINGER DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Themed/",
            objectData.ContainsKey("SPRINGER") ? objectData["SPRINGER"] as Dictionary<string, object> : null,
            ref objSpringers
        );

        //GRIND DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Themed/",
            objectData.ContainsKey("GRIND") ? objectData["GRIND"] as Dictionary<string, object> : null,
            ref objGrinds
        );

        //CLIFF DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Themed/",
            objectData.ContainsKey("CLIFF") ? objectData["CLIFF"] as Dictionary<string, object> : null,
            ref objCliffs
        );

        //PIT DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Themed/",
            objectData.ContainsKey("PIT") ? objectData["PIT"] as Dictionary<string, object> : null,
            ref objPits
        );

        //WIDE PIT DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Themed/",
            objectData.ContainsKey("PIT_WIDE") ? objectData["PIT_WIDE"] as Dictionary<string, object> : null,
            ref objWidePits
        );
		
	//HAZARD DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Obstacles/",
            objectData.ContainsKey("HAZARD") ? objectData["HAZARD"] as Dictionary<string, object> : null,
            ref objHazards
        );
		
		//JUMP HAZARD DATA
		InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Obstacles/",
            objectData.ContainsKey("HAZARD_JUMP") ? objectData["HAZARD_JUMP"] as Dictionary<string, object> : null,
            ref objJumpHazards
        );
		
		//DROPPER
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Obstacles/",
            objectData.ContainsKey("DROPPER") ? objectData["DROPPER"] as Dictionary<string, object> : null,
            ref objDroppers
        );

        //FOLIAGE DATA    
        InitializeObjects(
            "Prefabs/LevelObjects/" + world + "/Foliage/",
            objectData.ContainsKey("FOLIAGE") ? objectData["FOLIAGE"] as Dictionary<string, object> : null,
            ref objFoliage
        );

        //INIT EFFECTS
        EffectsManager.Instance.InitializeEffects(false, 
            objectData.ContainsKey("VFX") ? objectData["VFX"] as List<object> : null, 
            "Prefabs/VFX/" + world + "/"
        );
    }

    //INITIALIZE Objects - for single init based on path and data
    private void InitializeItems(string path, List<object> itemData, ref ItemObject[] objs, Type enumType) {
        if(itemData == null) {
            Debug.LogError("Item data not found!");
            return;
        }
        
        //CREATE DATA ARRAY
        objs = new ItemObject[Enum.GetValues(enumType).Length];

        int type;
        string name = string.Empty;
        GameObject dataObj = null;
        // Every pooled instance starts at the manager's own position and is parented to it;
        // spawning moves it later.
        Vector3 pos = transform.position;
        for(int i = 0; i < itemData.Count; i ++) {
            var objData = itemData[i] as List<object>;
            name = objData[0].ToString();
            type = (int)Enum.Parse(enumType, objData[1].ToString());

            //OBJECT
            dataObj = Instantiate(
                Resources.Load(path + name, typeof(GameObject)),
                pos,
                Quaternion.identity
            ) as GameObject;
            dataObj.name = name;
            dataObj.transform.parent = transform;
            objs[type] = dataObj.GetComponent<ItemObject>();
        }
    }
    
    //INITIALIZE Objects - for single init based on path and data
    private void InitializeObjects(string path, Dictionary<string, object> data, ref ObjectData objectData) {
        if(data == null) {
            Debug.Log("Object data not found! " + path);
            return;
        }

        int i, l;

        string name;

        // Membership
        var objs = new List<LevelObject>();

        // Declarations
        var spawnItems = new List<object>();
        var spawnObjs = new Dictionary<string, object>();
        GameObject prefab;
        LevelObject objSpawner;

        Vector3 pos = transform.position;        

        // MiniJSON returns whole numbers as long and decimals as double. That is why integers are
        // unboxed as (int)(long) and fractions as (float)(double). A value written in the other
        // form makes the unboxing cast throw.
        var depth = data.ContainsKey("depth") ? (int)(long)data["depth"] : 2;
        var itemSpacing = data.ContainsKey("spacing") ? (int)(long)data["spacing"] : 1;
        spawnItems = data.ContainsKey("variants") ? data["variants"] as List<object> : new List<object>();
        for(i = 0; i < spawnItems.Count; i ++) {
            //SET DATA
            var spawnItem = spawnItems[i] as List<object>;
            name = spawnItem[0].ToString();
            spawnObjs = spawnItem[1] as Dictionary<string, object>;

            // Writing the field means that, once the storm cheat meets a "Cloud" variant, the
            // SURVIVE tier stays in force for every later variant and category in this load.
            if(CheatManager.bLevelStorm && name.Contains("Cloud")) { _objectTier = "SURVIVE"; }
            // Instance count falls back from the current tier to DEFAULT to zero. For example,
            // {"DEFAULT": 3, "HARD": 5} gives 5 under HARD and 3 under any other tier, and zero
            // skips the variant.
            l = spawnObjs.ContainsKey(_objectTier) ? (int)(long)spawnObjs[_objectTier] : (spawnObjs.ContainsKey(TIER_DEFAULT) ? (int)(long)spawnObjs[TIER_DEFAULT] : 0);
            if(l <= 0) {
                continue;
            }

            // Each variant's prefab is loaded once and copied l times; copies are named name_0 to
            // name_(l-1).
            prefab = Resources.Load(path + name, typeof(GameObject)) as GameObject;
            for(int ii = 0; ii < l; ii ++) {
                objSpawner = (Instantiate(prefab, pos, Quaternion.identity) as GameObject).GetComponent<LevelObject>();
                objSpawner.name = name + "_" + ii;
                objSpawner.transform.parent = transform;
                objs.Add(objSpawner.GetComponent<LevelObject>());
                objSpawner.Depth = depth;
            }
        }
        
        // See if we need to create a new data object, or update the existing one
        if(objectData.objs == null) {
            objectData.spacing = itemSpacing;
            objectData.objs = objs;
        } else {
            objectData.objs.AddRange(objs);
        }
    }

    //INITIALIZE THE LEVEL DATA    
    private void InitializeLevelData() {
        // CurrentLevelData is the parsed JSON dictionary of the selected level; each section below
        // is optional and handled by its own loader.
        var levelData = GameManager.PersistentData.CurrentLevelData;
        if(levelData == null) {
            Debug.LogError("Level data not found! " + GameManager.PersistentData.CurrentWorldIndex + ", " + GameManager.PersistentData.CurrentLevelIndex);
            return;
        }

        //Enviro Data
        LoadEnviroData(levelData.ContainsKey("enviro") ? levelData["enviro"] as Dictionary<string, object> : null);

        //Tutorial
        LoadTutorialData(levelData.ContainsKey("tutorial") ? levelData["tutorial"] as Dictionary<string, object> : null);

        //Objective Data
        LoadObjectiveData(levelData.ContainsKey("objective") ? levelData["objective"] as Dictionary<string, object> : null);

        //Object Data
        LoadObjectData(levelData.ContainsKey("objectSpawns") ? levelData["objectSpawns"] as List<object> : null);

        //Lava Data
        LoadLavaData(levelData.ContainsKey("lava") ? levelData["lava"] as Dictionary<string, object> : null);

        //Terrain Data
        TerrainManager.Instance.createTerrainContainers();
        LoadTerrainData(
            levelData.ContainsKey("segmentInfo") ? levelData["segmentInfo"] as List<object> : null, 
            levelData.ContainsKey("segmentOrder") ? levelData["segmentOrder"] as List<object> : null,
            levelData.ContainsKey("segmentTypes") ? levelData["segmentTypes"] as List<object> : null
        );
    }

    /// <summary>
    /// Sets the object tier and picks at most one background effect. When UIManager.AtlasSD is
    /// true, no effect is used, whatever the data or cheat says.
    /// </summary>
    private void LoadEnviroData(Dictionary<string, object> data) {
        string backgroundFX = string.Empty;
        if(data != null) {
            _objectTier = data.ContainsKey("objectTier") ? Convert.ToString(data["objectTier"]) : TIER_DEFAULT;
            if(!UIManager.AtlasSD) {
                if(CheatManager.bLevelStorm) { 
                    backgroundFX = "Snow_VFX_Storm";
                } else {
                    backgroundFX = data.ContainsKey("backgroundEffect") ? Convert.ToString(data["backgroundEffect"]) : string.Empty;
                }
            }
        } else {
            _objectTier = TIER_DEFAULT;
            if(!UIManager.AtlasSD && CheatManager.bLevelStorm) { 
                backgroundFX = "Snow_VFX_Storm";
			}
        }

        // A named effect whose prefab is not found under Prefabs/VFX/Shared/ falls back to the
        // background without an effect.
        if(backgroundFX != string.Empty) {
            GameObject effectObj = Resources.Load("Prefabs/VFX/Shared/" + backgroundFX) as GameObject;
            if(effectObj != null) {
                GameObject effectInstance = Instantiate(
                    effectObj,
                    effectObj.transform.position,
                    effectObj.transform.rotation
                ) as GameObject;
                BackgroundManager.Instance.InitializeBackground(effectInstance, effectInstance.transform.position);
            } else {
                BackgroundManager.Instance.InitializeBackground();
            }
        } else {
            BackgroundManager.Instance.InitializeBackground();
        }
    }

    private void LoadTutorialData(Dictionary<string, object> data) {
        if(data == null) {
            // With no tutorial section, level info is cleared and the tutorial gets empty popup
            // and animation arrays, never nulls.
            LevelManager.Instance.SetLevelInfo(string.Empty, PanelPopup.PopupType.INFO_LEVEL, string.Empty);
            UIManager.Instance.StateTutorial = UIManager.TutorialState.NONE;
			TerrainManager.Instance.InitializeTutorial(new TutorialPopup[0], new TutorialAnim[0]);
		Debug.LogWarning("No Tutorial Data");
            return;
        }

        string infoKey = data.ContainsKey("tutorialInfo") ? Convert.ToString(data["tutorialInfo"]) : string.Empty;
        // tutorialInfoType is read as a PopupType member name and defaults to INFO_LEVEL.
        PanelPopup.PopupType infoType = (PanelPopup.PopupType)(data.ContainsKey("tutorialInfoType") ? (int)Enum.Parse(typeof(PanelPopup.PopupType), Convert.ToString(data["tutorialInfoType"])) : (int)PanelPopup.PopupType.INFO_LEVEL);
        string infoVideoKey = data.ContainsKey("tutorialVideo") ? Convert.ToString(data["tutorialVideo"]) : string.Empty;

        LevelManager.Instance.SetLevelInfo(infoKey, infoType, infoVideoKey);

        //NOTIFICATIONS
        int j;
        int nCount = 0;
        var notifs = data.ContainsKey("tutorialNotif") ? data["tutorialNotif"] as List<object> : null;
        if(notifs != null) {
            // Each notification row is [prefKey, type name, title, description, button, url,
            // optional save flag]. Rows whose prefKey already exists in PlayerPrefs are skipped
            // entirely.
            List<object> notifData = null;
            for(j = 0; j < notifs.Count; j ++) {
                notifData = notifs[j] as List<object>;

                string prefKey = Convert.ToString(notifData[0]);
                // The seventh field is optional and must read "true" or "false"; when it is
                // absent, the notification is temporary.
                bool savedata = (notifData.Count > 6) ? Convert.ToBoolean(Convert.ToString(notifData[6])) : false;
                if(!PlayerPrefs.HasKey(prefKey)) {
                    NotificationData.NotificationType type = (NotificationData.NotificationType)Enum.Parse(typeof(NotificationData.NotificationType), Convert.ToString(notifData[1]));
                    string title = Convert.ToString(notifData[2]);
                    string description = Convert.ToString(notifData[3]);
                    string button = Convert.ToString(notifData[4]);
                    string url = Convert.ToString(notifData[5]);

                    var notification = new NotificationData(type, prefKey, title, description, button, url);
                    // Only saved notifications that AddNotification accepts mark their prefKey in
                    // PlayerPrefs. Temporary ones never do, so they are added again on every load
                    // of this level.
                    if(savedata) {
                        if(GameManager.SaveData.AddNotification(notification)) {
                            nCount ++;
                            PlayerPrefs.SetInt(prefKey, 1);
                        }
                    } else {
                        GameManager.SaveData.AddTempNotification(notification);
                    }
                }
            }
            // Both PlayerPrefs and save data are written only when at least one saved notification
            // was added.
            if(nCount > 0) {
                PlayerPrefs.Save();
                GameManager.SaveData.Save();
            }
        }

        // tutorialState is a TutorialState member name and defaults to NONE.
        UIManager.Instance.StateTutorial = (UIManager.TutorialState)(data.ContainsKey("tutorialState") ? (int)Enum.Parse(typeof(UIManager.TutorialState), Convert.ToString(data["tutorialState"])) : (int)UIManager.TutorialState.NONE);

        var animData = data.ContainsKey("tutorialAnim") ? data["tutorialAnim"] as List<object> : null;
        var tutData = data.ContainsKey("tutorialObjectives") ? data["tutorialObjectives"] as List<object> : null;
        //TUTORIAL POPUPS
        TutorialPopup[] tutPopups = new TutorialPopup[0];
        if(tutData != null) {
            tutPopups = new TutorialPopup[tutData.Count];
            // notifs is reused as scratch for each popup row: [segmentStart, segmentEnd, challenge
            // name, challengeNum, infoKey, confirmKey, successKey, duration]. The four numbers
            // must be integers, and the duration must be written with a decimal point.
            notifs = null;
            for(j = 0; j < tutData.Count; j ++) {
                notifs = tutData[j] as List<object>;

                TutorialPopup info;
                info = new TutorialPopup();
                info.segmentStart = (int)(long)notifs[0];
                info.segmentEnd = (int)(long)notifs[1];
                info.challenge = (ObjectiveManager.ChallengeType)Enum.Parse(typeof(ObjectiveManager.ChallengeType), Convert.ToString(notifs[2]));
                info.challengeNum = (int)(long)notifs[3];
                info.infoKey = Convert.ToString(notifs[4]);
                info.confirmKey = Convert.ToString(notifs[5]);
                info.successKey = Convert.ToString(notifs[6]);
                info.duration = (float)(double)notifs[7];

                tutPopups[j] = info;
            }
        }

	    //ANIM POPUPS
	    TutorialAnim[] tutAnims = new TutorialAnim[0];
	    if(animData != null) {
            TutorialAnim info;
	        // names is reset before each list, so a list an entry lacks stays null.
	        string[] names = null;
	        tutAnims = new TutorialAnim[animData.Count];
	        Dictionary<string, object> tutAnimData = null;
	        for(j = 0; j < animData.Count; j ++) {
	            info = new TutorialAnim();
	            tutAnimData = animData[j] as Dictionary<string, object>;
	            // animSegment defaults to -1 and animSegmentRepeat to 0 when absent.
	            info.segmentIndex = tutAnimData.ContainsKey("animSegment") ? (int)(long)tutAnimData["animSegment"] : -1;
	            info.segmentRepeats = tutAnimData.ContainsKey("animSegmentRepeat") ? (int)(long)tutAnimData["animSegmentRepeat"] : 0;
	            names = null;
	            notifs = tutAnimData.ContainsKey("animNames") ? tutAnimData["animNames"] as List<object> : null;
	            if(notifs != null) {
	                names = new string[notifs.Count];
	                for(int k = 0; k < notifs.Count; k ++) {
	                    names[k] = Convert.ToString(notifs[k]);
	                }
	            }
	            info.animNames = names;

	            names = null;
	            notifs = tutAnimData.ContainsKey("animText") ? tutAnimData["animText"] as List<object> : null;
	            if(notifs != null) {
	                names = new string[notifs.Count];
	                for(int k = 0; k < notifs.Count; k ++) {
	                    names[k] = Convert.ToString(notifs[k]);
	                }
	            }
	            info.animText = names;
	            tutAnims[j] = info;
	        }
	    }

        //SET TUTORIAL
        TerrainManager.Instance.InitializeTutorial(tutPopups, tutAnims);
    }

    /// <summary>
    /// Reads score goals, gadget highlights, the challenge and the random seed, then hands them to
    /// ObjectiveManager. Without an objective section, none of this runs, including the RoboRandom
    /// seeding.
    /// </summary>
    private void LoadObjectiveData(Dictionary<string, object> data) {
        if(data == null) {
            Debug.Log("OBJECTIVE DATA NOT FOUND");
            return;
        }

        // scoreGoals must hold at least three integers; only the first three are read.
        List<object> scores = data.ContainsKey("scoreGoals") ? data["scoreGoals"] as List<object> : null;
        int[] goals = new int[3];
        for(int i = 0; i < goals.Length; i ++) {
            goals[i] = (int)(long)scores[i];
        }

        var gadgets = data.ContainsKey("gadgets") ? data["gadgets"] as List<object> : null;
        if(gadgets != null) {
            _gadgetHighlights = new PlayerPhysics.ItemFlags[gadgets.Count];
            for(int i = 0; i < gadgets.Count; i ++) {
                _gadgetHighlights[i] = (PlayerPhysics.ItemFlags)(int)Enum.Parse(typeof(PlayerPhysics.ItemFlags), Convert.ToString(gadgets[i]));
            }
        }

        // challengeType is a ChallengeType member name defaulting to DEFAULT, and challengeGoal
        // defaults to 1.
        ObjectiveManager.ChallengeType challengeType = (ObjectiveManager.ChallengeType)(data.ContainsKey("challengeType") ? (int)Enum.Parse(typeof(ObjectiveManager.ChallengeType), Convert.ToString(data["challengeType"])) : (int)ObjectiveManager.ChallengeType.DEFAULT);
        int challengeGoal = data.ContainsKey("challengeGoal") ? (int)(long)data["challengeGoal"] : 1;

        // A seed of -1 or a missing seed takes Unity's current global seed. A fixed seed makes
        // every later RoboRandom draw, and so obstacle, coin-count and pool choices, repeat across
        // plays of the level.
        int seed = (data.ContainsKey("seed")) ? (int)(long)data["seed"] : -1;
        if(seed == -1) {
            seed = UnityEngine.Random.seed;
        }
        RoboRandom.Initialize(seed);

        ObjectiveManager.Instance.InitializeObjectives(challengeType, challengeGoal, goals);
    }

    /// <summary>
    /// Builds one TerrainObjects table per spawnKey. The dictionary is recreated before the null
    /// check, so missing data leaves it empty and every segment's terrain spawning returns early.
    /// </summary>
    private void LoadObjectData(List<object> data) {
        objectsData = new Dictionary<string, TerrainObjects>();
        if(data == null) {
            Debug.LogError("NO OBJECT DATA FOUND");
            return;
        }

        TerrainObjects info;
        Dictionary<string,object> objInfo = null;
        List<object> tempData = null;

        string spawnKey;
        ObjectType[] objectTypes;
        float[][] objectChances;

        for(int i = 0; i < data.Count; i ++) {
            objInfo = data[i] as Dictionary<string,object>;

            info = new TerrainObjects();
            spawnKey = Convert.ToString(objInfo["spawnKey"]);
            // Defaults when absent: coin chance 0.4, collection chance 0.25, upside-down chance 0,
            // coin count range 6 to 8.
            info.coinChance = objInfo.ContainsKey("coinChance") ? (float)(double)objInfo["coinChance"] : 0.4f;
            info.collectionChance = objInfo.ContainsKey("collectionChance") ? (float)(double)objInfo["collectionChance"] : 0.25f;
            info.upsideDownChance = (objInfo.ContainsKey("upsideDownChance") ? (float)(double)objInfo["upsideDownChance"] : 0.0f);
            tempData = objInfo.ContainsKey("coinNums") ? objInfo["coinNums"] as List<object> : null;
            // coinNums is [min, max] in whole numbers and becomes a Vector2 whose x is the minimum
            // and y the maximum.
            info.coinNums = tempData != null ? new Vector2((float)(int)(long)tempData[0], (float)(int)(long)tempData[1]) : new Vector2(6.0f, 8.0f);

            // objectTypes and objectChances are parallel: row i lists independent roll chances for
            // objectTypes[i], and objectMax caps how many obstacles GetObstacleData returns.
            tempData = objInfo["objectTypes"] as List<object>;
            objectTypes = new ObjectType[tempData.Count];
            for(int j = 0; j < objectTypes.Length; j ++) {
                objectTypes[j] = (ObjectType)Enum.Parse(typeof(ObjectType), Convert.ToString(tempData[j]));
            }
            info.objectTypes = objectTypes;
            info.objectMax = (int)(long)objInfo["objectMax"];

            tempData = objInfo["objectChances"] as List<object>;
            objectChances = new float[tempData.Count][];
            for(int j = 0; j < objectChances.Length; j ++) {
                List<object> chanceRow = tempData[j] as List<object>;

                objectChances[j] = new float[chanceRow.Count];
                for(int k = 0; k < chanceRow.Count; k ++) {
                    objectChances[j][k] = (float)(double)chanceRow[k];
                }
            }
            info.objectChances = objectChances;

            // Dictionary.Add throws on a repeated spawnKey.
            objectsData.Add(spawnKey, info);
        }
    }

    /// <summary>
    /// Both values are required once a lava section exists and must be written with decimal points.
    /// </summary>
    private void LoadLavaData(Dictionary<string, object> lavaData) {
        if(lavaData == null) {
            Debug.Log("LAVA DATA NOT FOUND");
            return;
        }

        float speedStart    = (float)(double)lavaData["speedStart"];
        float distanceMin   = (float)(double)lavaData["distanceMin"];

        LavaController.Instance.InitializeLava(speedStart, distanceMin);
    }

    /// <summary>
    /// Segment info entries are optional, but the order list and segment type list are both
    /// required; without either, TerrainManager is never given segments.
    /// </summary>
    private void LoadTerrainData(List<object> infoData, List<object> orderData, List<object> terrainData) {
        List<object> tempData = null;

        if(orderData == null || terrainData == null) {
            Debug.LogError("TERRAIN DATA NOT FOUND");
            return;
        }

        //CREATE INFOS
        TerrainInfo[] infos = new TerrainInfo[0];
        if(infoData != null && infoData.Count > 0) {
            infos = new TerrainInfo[infoData.Count];
            for(int i = 0; i < infoData.Count; i ++) {
                TerrainInfo info;
                info = new TerrainInfo();
                tempData = infoData[i] as List<object>;

                // Each info row is [segment index, text].
                info.infoSegment = (int)(long)tempData[0];
                info.infoText = Convert.ToString(tempData[1]);
                infos[i] = info;
            }
        }

        //CREATE TERRAIN ORDER
        string[] strData = new string[orderData.Count];
        for(int i = 0; i < orderData.Count; i ++) {
            strData[i] = Convert.ToString(orderData[i]);
        }

        //CREATE SEGMENTS
        var segments = new Dictionary<string,TerrainSegment>();
        Dictionary<string,object> segData = null;
        for(int i = 0; i < terrainData.Count; i ++) {
            segData = terrainData[i] as Dictionary<string,object>;
            // Entries without an orderKey are skipped. Each of height, width, length and incline
            // is a [min, max] pair of decimals, and a missing spawnKey or spawnKeyAlt becomes an
            // empty string.
            if(!segData.ContainsKey("orderKey")) {
                continue;
            }

            TerrainSegment data;
            data = new TerrainSegment();
            data.segmentType = (TerrainManager.SegmentType)Enum.Parse(typeof(TerrainManager.SegmentType), Convert.ToString(segData["type"]));
            tempData = segData["height"] as List<object>;
            data.height = new Vector2((float)(double)tempData[0], (float)(double)tempData[1]);
            tempData = segData["width"] as List<object>;
            data.width = new Vector2((float)(double)tempData[0], (float)(double)tempData[1]);
            tempData = segData["length"] as List<object>;
            data.length = new Vector2((float)(double)tempData[0], (float)(double)tempData[1]);
            tempData = segData["incline"] as List<object>;
            data.incline = new Vector2((float)(double)tempData[0], (float)(double)tempData[1]);
            data.spawnKey = segData.ContainsKey("spawnKey") ? Convert.ToString(segData["spawnKey"]) : string.Empty;
            data.spawnKeyAlt = segData.ContainsKey("spawnKeyAlt") ? Convert.ToString(segData["spawnKeyAlt"]) : string.Empty;
            // A repeated orderKey makes Add throw.
            segments.Add(Convert.ToString(segData["orderKey"]), data);
        }
        TerrainManager.Instance.InitializeSegments(infos, strData, segments);
    }


    //GET OBJECT ROTATION
    private Vector3 GetObjectRotation(Vector3 pos) {
        // Vector3.Angle gives the angle between the two vectors in degrees, 0 to 180, and it is
        // negated onto Z. For example, (0, 1, 0) gives 90 and so a Z rotation of -90.
        return new Vector3(0.0f, 0.0f, -Vector3.Angle(pos, Vector3.right));
    }

    //GET OBJECT DATA
    private ObjectData GetObjectData(ObjectType t) {
        switch(t) {
            case ObjectType.ENEMY:
            case ObjectType.ENEMY_GROUND:
            case ObjectType.ENEMY_GRIND_UP:
            case ObjectType.ENEMY_GRIND_DOWN:
                return objEnemies;
            case ObjectType.ENEMY_AIR:
                return objEnemiesAir;
            case ObjectType.HAZARD:
                return objHazards;
            case ObjectType.HAZARD_JUMP:
                return objJumpHazards;
            case ObjectType.HAZARD_SLIDE:
                return objSlideHazards;
            case ObjectType.DROPPER:
                return objDroppers;
            case ObjectType.RAMP:
                return objRamps;
            case ObjectType.LAUNCHER:
                return objLaunchers;
            case ObjectType.SPRINGER:
                return objSpringers;
            case ObjectType.GRIND:
                return objGrinds;
            case ObjectType.CAVE:
                return objCaves;
            case ObjectType.FOLIAGE:
                return objFoliage;
        }
        return objHazards;
    }
    
    public void SpawnSegmentObjects(TerrainManager.SegmentType segment, string spawnKey, string spawnKeyAlt, List<Vector3> terrainVerts, float distance = -1.0f) {
        // The vertex list is copied because the spawn routines remove vertices from it while
        // placing objects; the caller's list stays intact.
        List<Vector3> verts = new List<Vector3>(terrainVerts);

        currentObjects = objectsData.ContainsKey(spawnKey) ? objectsData[spawnKey] : null;
        nextObjects = objectsData.ContainsKey(spawnKeyAlt) ? objectsData[spawnKeyAlt] : null;

        // Cliff, pit, grind and cave segments only place their own object. Wide-pit and ending
        // segments run general terrain spawning only when their pool has no inactive instance.
        // Ramp, launcher and springer continue into SpawnTerrainObjects with a coin arc.
        switch(segment) {
            case TerrainManager.SegmentType.RAMP:           SpawnRamp(verts);                           break;
            case TerrainManager.SegmentType.LAUNCHER:       SpawnLauncher(verts);                       break;
            case TerrainManager.SegmentType.SPRINGER:       SpawnSpringer(verts);                       break;
            case TerrainManager.SegmentType.GRIND_SMALL:
            case TerrainManager.SegmentType.GRIND_LARGE:    SpawnGrind(verts);                          break;
            case TerrainManager.SegmentType.CLIFF:          SpawnCliff(verts);                          break;
            case TerrainManager.SegmentType.PIT_WIDE:       SpawnWidePit(verts);                        break;
            case TerrainManager.SegmentType.PIT:            SpawnPit(verts);                            break;
            case TerrainManager.SegmentType.CAVE:           SpawnCave(verts);                           break;
            case TerrainManager.SegmentType.ENDING:         SpawnEnd(verts);                            return;
            default:                                        SpawnTerrainObjects(verts);                 break;
        }
    }

    /// <summary>
    /// Order is clouds, coins, obstacles, foliage. The cloud coroutine keeps this same list and
    /// resumes on later frames, after the coin and obstacle steps may have removed vertices from
    /// it. Here upsideDown is always false.
    /// </summary>
    public void SpawnTerrainObjects(List<Vector3> verts, List<Vector3> collectibleVerts = null, bool foliage = true, bool end = true, int increment = 2) {
        if(currentObjects == null) { return; }                              // no info for this object spawn key should be used... so let's abort

        // One roll decides whether any coins appear; SpawnCollectibles then rolls again for the
        // collection item and the coin count.
        bool spawnCoins     = RoboRandom.Range(0.0f, 1.0f) < currentObjects.coinChance;
        bool upsideDown     = false;
        List<ObjectType> data  = GetObstacleData();

        SpawnClouds(verts);

        if(spawnCoins) {
            // When a ramp, launcher or springer supplies arc positions, coins follow the arc list
            // instead of the terrain, and only the arc list loses vertices.
            SpawnCollectibles(collectibleVerts != null ? collectibleVerts : verts, end, increment, upsideDown);
        }
        if(data != null) {
            SpawnObstacles(data, verts, false, upsideDown);
        }
        if(foliage) {
            AttemptSpawnFoliage(verts);
        }
    }

    /// <summary>
    /// Uses the alternate spawn table, places no clouds, and rolls upside-down placement. For grind
    /// segments, obstacles come before coins, and otherwise after. The first step removes vertices,
    /// so the second works on a shorter list.
    /// </summary>
    public void SpawnNextTerrainObjects(List<Vector3> verts, bool foliage = true, bool end = true, bool grind = false, int increment = 2) {
        if(nextObjects == null) { return; }                                 // no info for this object spawn key should be used... so let's abort

        bool spawnCoins     = RoboRandom.Range(0.0f, 1.0f) < nextObjects.coinChance;
        bool upsideDown     = RoboRandom.Range(0.0f, 1.0f) < nextObjects.upsideDownChance;
        List<ObjectType> data  = GetObstacleData(true);

        if(grind) {
            if(data != null) {
                SpawnObstacles(data, verts, true, upsideDown);
            }
            if(spawnCoins) {
                SpawnCollectibles(verts, end, increment, upsideDown, true);
            }
        } else {
            if(spawnCoins) {
                SpawnCollectibles(verts, end, increment, upsideDown, true);
            }
            if(data != null) {
                SpawnObstacles(data, verts, true, upsideDown);
            }
        }
        if(foliage) {
            AttemptSpawnFoliage(verts);
        }
    }

    //GET OBSTACLE DATA
    private List<ObjectType> GetObstacleData(bool next = false) {
        int count = 0;
        List<ObjectType> types = new List<ObjectType>();
        TerrainObjects segment = next ? nextObjects : currentObjects;
        for(int i = 0; i < segment.objectTypes.Length; i ++) {
            if(count >= segment.objectMax) { break; }
            for(int ii = 0; ii < segment.objectChances[i].Length; ii ++) {
                if(RoboRandom.Range(0.0f, 1.0f) < segment.objectChances[i][ii]) {
                    count ++;
                    types.Add(segment.objectTypes[i]);
                    if(count >= segment.objectMax) { break; }
                }
            }
        }
        return (types.Count > 0) ? types : null;
    }

    //ATTEMPT SPAWN FOLIAGE
    private void AttemptSpawnFoliage(List<Vector3> verts) {
        // Count is vertices divided by spacing times 2.5. For example, 100 vertices with spacing 4
        // give 10 foliage pieces. Foliage never removes vertices, so it can overlap other
        // placements.
        int foliageCount = (int)(verts.Count / (objFoliage.spacing * 2.5f));
        if(foliageCount > 0) {
            SpawnObjects(objFoliage, foliageCount, verts, false);
        }
    }

    /// <summary>
    /// Only computes positions and spawns nothing. It returns as many points as the table's maximum
    /// coin count along a trajectory from PlayerPhysics, or an empty list when no table is active.
    /// </summary>
    public List<Vector3> SpawnCollectiblesArc(Vector3 startPos) {        
        int coinNum = currentObjects != null ? (int)currentObjects.coinNums.y : -1;
        var verts = new List<Vector3>();

        startPos.x += OFFSET_SPAWN_ARC_X;
        startPos.y += OFFSET_SPAWN_ARC_Y;
        
        if(coinNum > -1) {
            float vZ, vX, g;

	        float terrainHeight = 0.0f;

            float t = 0.0f;
            PlayerPhysics pp = PlayerController.Instance.playerPhysics;
            // Of this call's outputs, only vZ and terrainHeight reach the loop, and both are
            // reassigned just below, so the arc's shape comes from the fixed values.
            pp.CalculateOllieTrajectoryParameters(0.0f, 0.0f, out vZ, out vX, out g, out terrainHeight);

            terrainHeight = 0.75f;

            vZ = (float)CLOUD_SPACING;

            float incrementFactor = .1f;

            // Samples at times 0, 0.1, 0.2 and so on. With a maximum of 8 coins, t runs from 0 to
            // 0.7, each point offset from startPos.
            for (int i = 0; i < coinNum; ++i)
	        {
		        verts.Add(startPos + pp.GetOllieTrajectoryPositionAtTime(t, vZ + 1.0f, Vector3.zero,
                          OFFSET_CLOUD_LOW_Y, terrainHeight));
		        t += incrementFactor;
	        }
        }

        return verts;
    }

    //SPAWN COLLECTIBLES
    private void SpawnCollectibles(List<Vector3> verts, bool end, int inc, bool upsideDown, bool next = false) {
        TerrainObjects segment = next ? nextObjects : currentObjects;
        bool spawnCoins     = RoboRandom.Range(0.0f, 1.0f) < segment.collectionChance;
        int coinNum         = (int)RoboRandom.Range(segment.coinNums.x, segment.coinNums.y + 1);

        int i, ii;

        // Note that we are working in reverse here
        int inc_      = inc;
        int spw       = Mathf.CeilToInt(coinNum / 2.0f) * inc_ + 1;       // Where to insert the coins

        // When end is false, the run ends near three quarters of the list. With inc 1 (arc lists),
        // start equals spw, so coins take indices 0 to coinNum-1 of the arc.
        int start     = ((inc_ == 2) ? (end ? verts.Count - spw : (int)(verts.Count * 0.75f) - spw) : spw);

        float offY    = (upsideDown ? -OFFSET_COLLECTIBLE : OFFSET_COLLECTIBLE);

        Vector3 pos;

        float file_pct = PlayerController.Instance.playerPhysics.FilePercentage;
        float gem_pct = PlayerController.Instance.playerPhysics.GemPercentage;

        // Requires the run's first index, start - spw, to be non-negative; otherwise nothing is
        // placed and no vertices are removed.
        if(start - spw < 0) { 
            Debug.LogWarning("Not enough space for Collectibles!"); 
            return;
        }

        for (i = 0, ii = -spw; i < coinNum; ++i, ii += inc_)
        {
            pos = verts[start + ii];
            pos.y += offY;
            // Only the last slot of the run can hold a collection item (COLLECTION2 or COLLECTION), and only
            // when the collectionChance roll passed. Every other slot, and the last one when that
            // roll failed, takes a coin (COIN2 or COIN).
            if(i == coinNum - 1 && spawnCoins) {
                for(int j = 0; j < objCollections.objs.Count; j ++) {
                    if(!objCollections.objs[j].Active) {
                        // The COLLECTION2/COIN2 choice uses UnityEngine.Random rather than RoboRandom, so
                        // it does not follow the level seed set in LoadObjectiveData.
                        objCollections.objs[j].GetComponent<Collectible>().Spawn(pos, Vector3.zero, UnityEngine.Random.Range(0.0f, 1.0f) < file_pct ? 
								global::Collectible.CollectibleType.COLLECTION2 : global::Collectible.CollectibleType.COLLECTION);
                        break;
                    }
                }
            } else {
                // A slot whose pool has no inactive instance is left empty and the run continues.
                for(int j = 0; j < objCoins.objs.Count; j ++) {
                    if(!objCoins.objs[j].Active) {
                        objCoins.objs[j].GetComponent<Collectible>().Spawn(pos, Vector3.zero, 
								UnityEngine.Random.Range(0.0f, 1.0f) < gem_pct ? 
								global::Collectible.CollectibleType.COIN2 : global::Collectible.CollectibleType.COIN);
                        break;
                    }
                }
            }
        }

        //ADJUST DATA FOR SPACING
        AdjustSpacing(spw, start, verts);
    }

    /// <summary>
    /// The coroutine is started by its name string, so renaming DelayedSpawnClouds needs this
    /// string changed too.
    /// </summary>
    private void SpawnClouds(List<Vector3> verts) {
        StartCoroutine("DelayedSpawnClouds", verts);
    }

    /// <summary>
    /// Fills the low, mid, high and super-high layers in turn. Each steps its tracker by the layer
    /// spacing until it passes the list, then subtracts the list length. For example, low at 0 with
    /// 200 vertices and step 83 places clouds at 0, 83 and 166, and then the tracker becomes 249 -
    /// 200 = 49.
    /// </summary>
    private IEnumerator DelayedSpawnClouds(List<Vector3> verts) {
        int count = 0;

        while (cloudVertTrackerLow < verts.Count - 1) {

        SpawnCloudPosition(objCloudsLow, verts[cloudVertTrackerLow], OFFSET_CLOUD_LOW_X, OFFSET_CLOUD_LOW_Y);
            count++;

            if (count % COUNT_YIELD == 0) {
                // Returning 0 waits one frame, so a segment's clouds appear across several frames
                // rather than at once.
                yield return 0;
            }

            // Pushes the mid tracker 27 vertices on when it sits within 27 of the low cloud just
            // placed, so the two layers do not stack. The mid loop nudges the high tracker the
            // same way, and the high loop nudges low for the next segment.
            if (Mathf.Abs(cloudVertTrackerMid - cloudVertTrackerLow) < CLOUD_SPACING) {
                cloudVertTrackerMid += CLOUD_SPACING;
            }

            cloudVertTrackerLow += CLOUD_SPACING_LOW;
        }
        cloudVertTrackerLow -= verts.Count;
        // A tracker that lands on zero or below after the subtraction restarts at 1.
        if (cloudVertTrackerLow <= 0) { cloudVertTrackerLow = 1; }

        while (cloudVertTrackerMid < verts.Count - 1) {
            SpawnCloudPosition(objCloudsMid, verts[cloudVertTrackerMid], OFFSET_CLOUD_MID_X, OFFSET_CLOUD_MID_Y);

            count++;

            if (count % COUNT_YIELD == 0) {
                yield return 0;
            }

            if (Mathf.Abs(cloudVertTrackerHigh - cloudVertTrackerMid) < CLOUD_SPACING) {
                cloudVertTrackerHigh += CLOUD_SPACING;
            }

            cloudVertTrackerMid += CLOUD_SPACING_MID;
        }
        cloudVertTrackerMid -= verts.Count;
        if (cloudVertTrackerMid <= 0) { cloudVertTrackerMid = 1; }

        while (cloudVertTrackerHigh < verts.Count - 1) {
            SpawnCloudPosition(objCloudsHigh, verts[cloudVertTrackerHigh], OFFSET_CLOUD_HIGH_X, OFFSET_CLOUD_HIGH_Y);

            count++;

            if (count % COUNT_YIELD == 0) {
                yield return 0;
            }

            if (Mathf.Abs(cloudVertTrackerHigh - cloudVertTrackerLow) < CLOUD_SPACING) {
                cloudVertTrackerLow += CLOUD_SPACING;
            }

            cloudVertTrackerHigh += CLOUD_SPACING_HIGH;
        }
        cloudVertTrackerHigh -= verts.Count;
        if (cloudVertTrackerHigh <= 0) { cloudVertTrackerHigh = 1; }

        while (cloudVertTrackerSuperHigh < verts.Count - 1) {
            SpawnCloudPosition(objCloudsSuperHigh, verts[cloudVertTrackerSuperHigh], OFFSET_CLOUD_SUPERHIGH_X, OFFSET_CLOUD_SUPERHIGH_Y);

            count++;
            if (count % COUNT_YIELD == 0) {
                yield return 0;
            }

            cloudVertTrackerSuperHigh += CLOUD_SPACING_SUPERHIGH;
        }
        cloudVertTrackerSuperHigh -= verts.Count;
        if (cloudVertTrackerSuperHigh <= 0) { cloudVertTrackerSuperHigh = 1; }
    }

    /// <summary>
    /// Places one cloud from the layer's pool at the offset position; when every cloud is active,
    /// nothing is placed.
    /// </summary>
    void SpawnCloudPosition(ObjectData cloudType, Vector3 pos, float lengthOffset, float heightOffset)
    {
        pos.x += lengthOffset;
        pos.y += heightOffset;

        for (int i = 0; i < cloudType.objs.Count; i++)
        {
            if (!cloudType.objs[i].Active)
            {
                cloudType.objs[i].Spawn(pos, Vector3.zero);
                break;
            }
        }
    }

    //GET ITEM
    public ItemObject GetItem(int index) {
        return objItemsPickup[index];
    }

    //GET COPTER ITEM
    public ItemObject GetCopterItem(int index) {
        return objItemsCopter[index];
    }

    //SPAWN CLIFF ITEM
    public void SpawnCliff(List<Vector3> verts) {
        // The position is read before AdjustSpacing removes vertices. For example, with spacing 4,
        // the start at 2 - 4 = -2 is clamped to 0 and six vertices, indices 0 to 5, are removed.
        int index               = 2;
        Vector3 spawnPos        = verts[index];

        AdjustSpacing(objCliffs.spacing, index, verts);
        for(int i = 0; i < objCliffs.objs.Count; i ++) {
            if(!objCliffs.objs[i].Active) {
                objCliffs.objs[i].Spawn(spawnPos, Vector3.zero);
                return;
            }
        }
    }

    //SPAWN PIT ITEM
    public void SpawnPit(List<Vector3> verts) {
        // The pit sits at the middle vertex, and spacing vertices are cleared on each side of it.
        int index               = (int)(verts.Count * 0.5f);
        Vector3 spawnPos        = verts[index];

        AdjustSpacing(objPits.spacing, index, verts);
        for(int i = 0; i < objPits.objs.Count; i ++) {
            if(!objPits.objs[i].Active) {
                objPits.objs[i].Spawn(spawnPos, Vector3.zero);
                return;
            }
        }
    }

    //SPAWN WIDE PIT ITEM
    public void SpawnWidePit(List<Vector3> verts) {
        int index               = (int)(verts.Count * 0.5f);
        Vector3 spawnPos        = verts[index];

        AdjustSpacing(objWidePits.spacing, index, verts);
        for(int i = 0; i < objWidePits.objs.Count; i ++) {
            if(!objWidePits.objs[i].Active) {
                objWidePits.objs[i].Spawn(spawnPos, Vector3.zero);
                return;
            }
        }

        //DEFAULT TERRAIN SPAWN OBJECTS
        SpawnTerrainObjects(verts);
    }

    //SPAWN A CAVE
    public void SpawnCave(List<Vector3> verts) {
        Vector3[] tempVerts = new Vector3[2];
        // The cave's two anchors sit 20 units above the second and second-to-last vertices; the
        // cave also gets copies of the vertices and of TerrainManager's keypoints.
        tempVerts[0] = verts[1] + new Vector3(0.0f, 20.0f, 0.0f);
        tempVerts[1] = verts[verts.Count - 2] + new Vector3(0.0f, 20.0f, 0.0f);

        for(int i = 0; i < objCaves.objs.Count; i ++) {
            if(!objCaves.objs[i].Active) {                
                var cave = objCaves.objs[i].GetComponent<CaveObject>();
                cave.Spawn(tempVerts,  new List<Vector3>(verts), new List<Vector3>(TerrainManager.Instance.TerrainKeypoints));
                return;
            }
        }
    }

    //SPAWN A GRIND
    public void SpawnGrind(List<Vector3> verts) {
        // Builds rail points with Z flattened to 0, starting at verts[2]. With fewer than two
        // keypoints, the rail runs to verts[Count-2]. Otherwise keypoints 0 to n-2 follow, so with
        // 4 keypoints the points are verts[2], tks[0], tks[1], tks[2].
        List<Vector3> tks = new List<Vector3>(TerrainManager.Instance.TerrainKeypoints);
        int i, numKeyPoints = tks.Count;
        Vector3 vert;
        Vector3[] tempVerts = new Vector3[Mathf.Max(2, numKeyPoints)];
        if(numKeyPoints < 2) {
            vert = verts[2];
            vert.z = 0.0f;
            tempVerts[0] = vert;
            vert = verts[verts.Count - 2];
            vert.z = 0.0f;
            tempVerts[1] = vert;
        } else {
            vert = verts[2];
            vert.z = 0.0f;
            tempVerts[0] = vert;

            for(i = 1; i < numKeyPoints; i ++) {
                vert = tks[i - 1];
                vert.z = 0.0f;
                tempVerts[i] = vert;
            }
        }

        for(i = 0; i < objGrinds.objs.Count; i ++) {
            if(!objGrinds.objs[i].Active) {
                var grind = objGrinds.objs[i].GetComponent<GrindObject>();
                grind.Spawn(tempVerts, verts);
                return;
            }
        }
    }

    //SPAWN LEVEL END
    public void SpawnEnd(List<Vector3> verts) {
        // The end object sits a quarter of the way along the list, rotated by the tangent between
        // its neighbours, so the index must be at least 1.
        int index = (int)(verts.Count * 0.25f);
        Vector3 spawnPos = verts[index];
        Vector3 spawnRot = new Vector3(0.0f, 0.0f, -Vector3.Angle(verts[index + 1] - verts[index - 1], Vector3.right));
        for(int i = 0; i < objEnds.objs.Count; i ++) {
            if(!objEnds.objs[i].Active) {
                objEnds.objs[i].Spawn(spawnPos, spawnRot);
                return;
            }
        }

        // Reached only when every level-end instance is already active.
        SpawnTerrainObjects(verts);
    }

    //SPAWN RAMP ITEM
    public void SpawnRamp(List<Vector3> verts) {
        // Rotation comes from the tangent between neighbouring vertices taken before AdjustSpacing
        // clears around the centre.
        int spacing             = objRamps.spacing;
        int index               = (int)(verts.Count * 0.5f);
        Vector3 spawnPos        = verts[index];
        Vector3 spawnRot        = new Vector3(0.0f, 0.0f, -Vector3.Angle(verts[index + 1] - verts[index - 1], Vector3.right));

        //ADJUST DATA FOR SPACING
        AdjustSpacing(spacing, index, verts);

        //CONTINUE SPAWNING TERRAIN
        LevelObject spawnedObject = SpawnObject(objRamps.objs, spawnPos, spawnRot);
        // With no free ramp, the segment gets nothing else: no clouds, coins, obstacles or
        // foliage.
        if(spawnedObject == null) {
            return;
        }

        var spawnedRamp = spawnedObject.GetComponent<RampObject>();
        // end false and increment 1 match the arc list. Without a RampObject, coins fall back to
        // the terrain with those same settings.
        SpawnTerrainObjects(verts, spawnedRamp != null ? SpawnCollectiblesArc(spawnPos + spawnedRamp.startOffset) : null, true, false, 1);
    }
    
    //SPAWN LAUNCHER ITEM
    public void SpawnLauncher(List<Vector3> verts) {
        int spacing             = objLaunchers.spacing;
        int index               = (int)(verts.Count * 0.5f);
        Vector3 spawnPos        = verts[index];
        Vector3 spawnRot        = new Vector3(0.0f, 0.0f, -Vector3.Angle(verts[index + 1] - verts[index - 1], Vector3.right));

        //ADJUST DATA FOR SPACING
        AdjustSpacing(spacing, index, verts);
        
        //CONTINUE SPAWNING TERRAIN
        LevelObject spawnedObject = SpawnObject(objLaunchers.objs, spawnPos, spawnRot);
        if(spawnedObject == null) {
            return;
        }

        var spawnedLauncher = spawnedObject.GetComponent<Launcher>();
        // Same flow as ramps, using the Launcher component's startOffset for the coin arc.
        SpawnTerrainObjects(verts, spawnedLauncher != null ? SpawnCollectiblesArc(spawnPos + spawnedLauncher.startOffset) : null, true, false, 1);
    }
    
    //SPAWN SPRINGER ITEM
    public void SpawnSpringer(List<Vector3> verts) {
        int spacing             = objSpringers.spacing;
        int index               = (int)(verts.Count * 0.5f);
        Vector3 spawnPos        = verts[index];
        Vector3 spawnRot        = new Vector3(0.0f, 0.0f, -Vector3.Angle(verts[index + 1] - verts[index - 1], Vector3.right));

        //ADJUST DATA FOR SPACING
        AdjustSpacing(spacing, index, verts);
        
        //CONTINUE SPAWNING TERRAIN
        LevelObject spawnedObject = SpawnObject(objSpringers.objs, spawnPos, spawnRot);
        if(spawnedObject == null) {
            return;
        }

        var spawnedSpringer = spawnedObject.GetComponent<Springer>();
        // Same flow as ramps, using the Springer component's startOffset for the coin arc.
        SpawnTerrainObjects(verts, spawnedSpringer != null ? SpawnCollectiblesArc(spawnPos + spawnedSpringer.startOffset) : null, true, false, 1);
    }

    //SPAWN OBSTACLE
    private void SpawnObstacles(List<ObjectType> data, List<Vector3> verts, bool grind, bool upsideDown) {
        int i, ii;

        int dataCount           = data.Count;
        int index               = verts.Count / dataCount;
        int diff                = 0;
        int startIndex          = 0;
        int currentIndex        = 0;
        int[] spawnIndexes      = new int[dataCount];

        Vector3 spawnPos, spawnRot;

        int objCount            = 0;
        // samples supplies the shuffled order in which data's entries are taken, so obstacle order
        // does not follow the spawn table's order.
        int[] samples           = RoboRandom.SampleRemove(data.Count, data.Count, true);
        RoboRandom.Shuffle(samples, true);

        ObjectType type         = data[samples[objCount]];
        ObjectData objData      = GetObjectData(type);

        for(i = 0; i < dataCount; i ++) {
            //CHECK TYPE
            if(i > 0) {
                type = data[samples[objCount]];                             // re-init type when we're at 2nd loop
                objData = GetObjectData(type);                              // re-init objData when we're at 2nd loop
            }

            //HANDLE TERRAIN SPACING
            ii = objData.spacing;                                           // temp spacing
            // When a window is no wider than twice the spacing, the obstacle is dropped. The
            // window is resized for one fewer obstacle and the same slot is retried with the next
            // sampled type.
            if(index <= ii * 2) {
                Debug.Log("NOT ENOUGH ROOM FOR OBSTACLE");
                dataCount --;
                if(dataCount > 0) {
                    index = verts.Count / dataCount;
                    objCount ++;
                    i --;
                    continue;
                } else {
                    break;
                }
            }

            //INIT TERRAIN SPAWN DATA
            currentIndex = RoboRandom.Range(startIndex + ii, startIndex + index - ii);  // random in current range, compensating for current spacing (ii)
            spawnPos = verts[currentIndex];
            spawnPos.z = 0.0f;
            // currentIndex must have a vertex on each side for this tangent.
            spawnRot = new Vector3(0.0f, 0.0f, -Vector3.Angle(verts[currentIndex + 1] - verts[currentIndex - 1], Vector3.right));

            switch(type) {
                case ObjectType.ENEMY:          SpawnEnemy(objData.objs, spawnPos, spawnRot, Enemy.EnemyType.GROUND);           break;
                case ObjectType.ENEMY_GROUND:   SpawnEnemy(objData.objs, spawnPos, spawnRot, Enemy.EnemyType.GROUND_HIDE);      break;
                case ObjectType.ENEMY_AIR:          
                    spawnPos.y += OFFSET_ENEMY_AIR_Y;
                    SpawnEnemy(objData.objs, spawnPos, spawnRot, Enemy.EnemyType.FLOATING);                                     break;
                case ObjectType.ENEMY_GRIND_UP: 
                    SpawnEnemy(objData.objs, spawnPos, spawnRot, Enemy.EnemyType.GRIND_UP); 
                    // Setting -1 makes the later AdjustSpacing skip this spawn, so grind-up
                    // enemies on upside-down segments and grind-down ones on upright segments
                    // clear no vertices.
                    if(upsideDown) { currentIndex = -1; }
                    break;
                case ObjectType.ENEMY_GRIND_DOWN: 
                    SpawnEnemy(objData.objs, spawnPos, spawnRot, Enemy.EnemyType.GRIND_DOWN);                                   
                    if(!upsideDown) { currentIndex = -1; }
                    break;
                case ObjectType.HAZARD_SLIDE: SpawnEnemy(objData.objs, spawnPos, spawnRot, Enemy.EnemyType.GROUND_UP);            break;
                case ObjectType.DROPPER:        SpawnObject(objData.objs, spawnPos, spawnRot);                                  break;
                case ObjectType.HAZARD:         SpawnObject(objData.objs, spawnPos, spawnRot);                                  break;
                case ObjectType.HAZARD_JUMP:         SpawnObject(objData.objs, spawnPos, spawnRot);                             break;
                default:                        SpawnObject(objData.objs, spawnPos, spawnRot);                                  break;
            }

            //INCREMENT TO NEXT SPAWN LOCATION
            startIndex += index;
            spawnIndexes[i] = currentIndex;
            objCount ++;
        }

        // Indexes rise with each window, which the diff bookkeeping in AdjustSpacing relies on to
        // shift later removals left.
        for(i = 0; i < dataCount; i ++) {
            AdjustSpacing(grind ? 4 : 5, spawnIndexes[i], verts, ref diff);
        }
    }

    //SPAWN OBJECTS
    private void SpawnObjects(ObjectData data, int amt, List<Vector3> verts, bool adjustSpacing = true) {
        int i;

        int spacing             = data.spacing;
        List<LevelObject> objs  = data.objs;

        int index               = (verts.Count - (spacing * 2)) / amt;
        int diff                = 0;
        int startIndex          = 0;
        int currentIndex        = spacing;
        int[] spawnIndexes      = new int[amt];

        // Lowers amt until the list holds at least spacing*amt*2 + 2 vertices; the window size was
        // already computed from the original amt.
        for(; verts.Count < (spacing * amt * 2 + 2) && amt > 0; amt --);
        for(i = 0; i < amt; i ++) {
            Vector3 spawnPos, spawnRot;

            //INIT TERRAIN SPAWN DATA
            currentIndex = RoboRandom.Range(startIndex + spacing, startIndex + index);
            spawnPos = verts[currentIndex];
            spawnPos.z = 0.0f;
            spawnRot = new Vector3(0.0f, 0.0f, -Vector3.Angle(verts[currentIndex + 1] - verts[currentIndex - 1], Vector3.right));

            SpawnObject(objs, spawnPos, spawnRot);

            //INCREMENT TO NEXT SPAWN LOCATION
            startIndex += index;
            spawnIndexes[i] = currentIndex;
        }

        //ADJUST DATA FOR SPACING
        if(adjustSpacing) {
            for(i = 0; i < amt; i ++) {
                AdjustSpacing(spacing, spawnIndexes[i], verts, ref diff);
            }
        }
    }

    //DESPAWN ALL OBJECTS
    public void LevelReset() {
        Vector3 pos = transform.position;

        Despawn(objGrinds.objs, pos);
        Despawn(objCliffs.objs, pos);
        Despawn(objHazards.objs, pos);
		Despawn(objJumpHazards.objs, pos);
		Despawn(objSlideHazards.objs, pos);
	    Despawn(objFoliage.objs, pos);
        Despawn(objRamps.objs, pos);
        Despawn(objCollections.objs, pos);
        Despawn(objCoins.objs, pos);
        Despawn(objDroppers.objs, pos);
        Despawn(objCaves.objs, pos);
        Despawn(objEnds.objs, pos);
        Despawn(objPits.objs, pos);
        Despawn(objLaunchers.objs, pos);
        Despawn(objWidePits.objs, pos);
        Despawn(objEnemies.objs, pos);
        Despawn(objEnemiesAir.objs, pos);
        Despawn(objCloudsSuperHigh.objs, pos);
        Despawn(objCloudsHigh.objs, pos);
        Despawn(objCloudsMid.objs, pos);
        Despawn(objCloudsLow.objs, pos);		
        Despawn(objSpringers.objs, pos);
        cloudVertTrackerHigh = 0;
        cloudVertTrackerMid = 0;
        cloudVertTrackerLow = 0;
    }
	
    //SPAWN ENEMY
    private void SpawnEnemy(List<LevelObject> objs, Vector3 pos, Vector3 rot, Enemy.EnemyType enemyType) {
        LevelObject temp = null;
        int[] indexes = RoboRandom.SampleRemove(objs.Count, objs.Count, true);
        RoboRandom.Shuffle(indexes, true);
        for(int i = 0; i < indexes.Length; i ++) {
            temp = objs[indexes[i]];
            if(!temp.Active) {
                temp.GetComponent<Enemy>().Spawn(pos, rot, enemyType);
                return;
            }
        }
    }

    //SPAWN OBJECT
    private LevelObject SpawnObject(List<LevelObject> objs, Vector3 pos, Vector3 rot) {
        LevelObject temp = null;
        int[] indexes = RoboRandom.SampleRemove(objs.Count, objs.Count, true);
        RoboRandom.Shuffle(indexes, true);
        for(int i = 0; i < indexes.Length; i ++) {
            temp = objs[indexes[i]];
            if(!temp.Active) {
                temp.Spawn(pos, rot);
                return temp;
            }
        }
        return null;
    }

    //DESPAWN
    private void Despawn(List<LevelObject> objs, Vector3 pos) {
        // Pools that never received data have a null list, which this skips.
        if(objs == null) { return; }
        for(int i = 0; i < objs.Count; i ++) {
            objs[i].Despawn(pos);
        }
    }

    //ADJUST SPACING
    private void AdjustSpacing(int spacing, int index, List<Vector3> verts) {
        int startIndex = index - spacing;
        int size = spacing * 2;
        if(startIndex < 0) {
            size -= 0 - startIndex;
            startIndex = 0;
        } else if(startIndex + size >= verts.Count - 1) {
            size -= (startIndex + size) - (verts.Count - 1);
        }
        verts.RemoveRange(startIndex, size);
    }

    //ADJUST SPACING
    private void AdjustSpacing(int spacing, int index, List<Vector3> verts, ref int diff) {
        if(index < 0) { return; }

        int startIndex = index - spacing;
        int size = spacing * 2;
        if(startIndex < 0) {
            size -= 0 - startIndex;
            startIndex = 0;
        }
        // If the shifted start would fall below 0, diff is reduced to startIndex so removal starts
        // at the front of the list.
        if(startIndex - diff < 0) {
            diff += startIndex - diff;
        }
        if(startIndex - diff + size >= verts.Count - 1) {
            size -= (startIndex - diff + size) - (verts.Count - 1);
        }
        verts.RemoveRange(startIndex - diff, size);

        diff += size;
    }

    //CLEANUP ON DESTROY
    private void OnDestroy() {
        // Clears references held by this manager when its GameObject is destroyed.
        objItemsPickup          = null;
        objItemsCopter          = null;

        currentObjects          = null;
        objectsData           = null;
    }
}
