/*
 * Holds one map world's button layout and builds its part of the map from save data.
 * InitializeWorld must run first: it sets the panel depth and fills levelBadges from the save.
 * LoadWorld then places the shared MapWaypoint objects at buttonLocations and picks each one's
 * state from the save and the current MapProgressState. It also disables the waypoints it does not
 * need and sets up the gate into the world. Unload clears the arrays afterwards.
 */
using UnityEngine;

public class MapWorld : MonoBehaviour
{
    public int _worldIndex;
    public Color worldColor;
    public Vector3[] buttonLocations;
    public UITexture mapTexture;

    /// <summary>
    /// Holds one entry per button: the saved badge count, or −1 when the level has no save entry. A
    /// level saved with zero badges still counts as completed.
    /// </summary>
    private int[] levelBadges;

    public Vector3 LastButtonLocation
    {
        get
        {
            // Requires buttonLocations to be non-empty.
            return buttonLocations[buttonLocations.Length - 1];
        }
    }
    public int[] LevelBadges
    {
        get
        {
            return levelBadges;
        }
    }

    public void InitializeWorld(int index, int depth)
    {
        _worldIndex = index;
        this.GetComponent<UIPanel>().depth = depth;
        levelBadges = new int[buttonLocations.Length];

        int levelNum = -1;
        for (int i = 0; i < buttonLocations.Length; i++)
        {
            // Turns the world index and 1-based level into the global level number that keys the
            // save data.
            levelNum = GameManager.PersistentData.GetLevelNum(_worldIndex, (i + 1));
            if (GameManager.SaveData.LevelData.ContainsKey(levelNum))
            {
                LevelSaveData levelData = GameManager.SaveData.LevelData[levelNum];
                levelBadges[i] = levelData.BadgeCount;
            }
            else
            {
                levelBadges[i] = -1;
            }
        }
    }

    public void LoadWorld(MapWaypoint[] waypoints, Vector3 prevWorldPos, MapGate gate)
    {
        // The last played and last unlocked levels are compared with the loop index i below, so
        // they act as 0-based positions within their world.
        int levelOffset = GameManager.PersistentData.WorldData[_worldIndex].LevelStart;
        int lastPlayedLevel = GameManager.SaveData.LastPlayedLevel;
        int lastPlayedWorld = GameManager.SaveData.LastPlayedWorld;
        int lastUnlockedLevel = GameManager.SaveData.LastUnlockedLevel;
        int lastUnlockedWorld = GameManager.SaveData.LastUnlockedWorld;
        int badgesToUnlock = GameManager.PersistentData.WorldData[_worldIndex].BadgeRequirement;

        Transform parent = this.transform;
        // Vector3.one is the value MapWaypoint.Enable treats as "no previous waypoint", so only
        // world 0's first button is drawn without a string.
        Vector3 prevLevelPos = Vector3.one;

        MapWaypoint.WaypointState mapState;

        //Determine map progress state
        bool complete_world = GameManager.PersistentData.MapProgressState == UIMapManager.MapProgressState.COMPLETE_WORLD && lastPlayedWorld == _worldIndex;
        bool complete_level = GameManager.PersistentData.MapProgressState == UIMapManager.MapProgressState.COMPLETE_LEVEL 
                                && (lastUnlockedWorld == _worldIndex || lastPlayedWorld == _worldIndex);       
        bool worldUnlocked = lastUnlockedWorld >= _worldIndex;
        bool prevLevelComplete = GameManager.PersistentData.MapProgressState == UIMapManager.MapProgressState.COMPLETE_WORLD && lastPlayedWorld == _worldIndex - 1;
        
        //Waypoints
        for (int i = 0; i < buttonLocations.Length; i++)
        {
            // The first button of a later world connects back to prevWorldPos.
            prevLevelPos = Vector3.one;
            if (i > 0)
            {
                prevLevelPos = buttonLocations[i - 1];
            }
            else if (_worldIndex > 0)
            {
                prevLevelPos = prevWorldPos;
            }
            
            //Level count starts at 1
            waypoints[i].Enable(_worldIndex, i + 1, levelOffset + i, parent, buttonLocations[i], prevLevelPos);

            //Determine level state
            if (_worldIndex > lastUnlockedWorld)
            {
                mapState = MapWaypoint.WaypointState.LOCKED;
            }
            else if (complete_level)
            {
                //Don't allow any action while unlocking a level                
                if (lastUnlockedWorld == _worldIndex && lastUnlockedLevel == i)
                {
                    mapState = MapWaypoint.WaypointState.LOCKED;
                }
                else if (lastPlayedWorld == _worldIndex && lastPlayedLevel == i && lastUnlockedLevel != i)
                {
                    mapState = MapWaypoint.WaypointState.PROGRESS_COMPLETED;
                }
                else if (levelBadges[i] > -1)
                {
                    mapState = MapWaypoint.WaypointState.COMPLETED;
                }
                else
                    mapState = MapWaypoint.WaypointState.LOCKED;
            }
            else if (complete_world)
            {
                if (lastPlayedWorld == _worldIndex && lastPlayedLevel == i)
                    mapState = MapWaypoint.WaypointState.PROGRESS_COMPLETED;
                else if (levelBadges[i] > -1)
                    mapState = MapWaypoint.WaypointState.COMPLETED;
                else
                    mapState = MapWaypoint.WaypointState.LOCKED;

            }
            else if (levelBadges[i] > -1)
            {
                mapState = MapWaypoint.WaypointState.COMPLETED;
            }
            else if (lastUnlockedWorld == _worldIndex && lastUnlockedLevel == i)
            {
                mapState = MapWaypoint.WaypointState.AVAILABLE;
            }
            else
            {
                mapState = MapWaypoint.WaypointState.LOCKED;
            }

            //Initialize
            waypoints[i].SetProgress(mapState, worldColor, levelBadges[i], !worldUnlocked);
        }

        //All locked waypoints
        for (int i = buttonLocations.Length; i < waypoints.Length; i++)
        {
            waypoints[i].Disable(parent);
        }

        //Set gate
        if (worldUnlocked)
        {
            // MapGate.Enable deactivates an UNLOCKED gate, so the position given here does not
            // show.
            gate.Enable(MapGate.GateState.UNLOCKED, _worldIndex, badgesToUnlock, parent, Vector3.one);
        }
        else
        {
            int prevWorldIndex = _worldIndex - 1;
            // Global number of the previous world's last level. The gate is only offered as
            // AVAILABLE once that level is saved as complete.
            int prevWorldMaxLevel = GameManager.PersistentData.GetLevelNum(prevWorldIndex, GameManager.PersistentData.WorldData[prevWorldIndex].LevelTotal);

            if (GameManager.SaveData.LevelData.ContainsKey(prevWorldMaxLevel) && GameManager.SaveData.LevelData[prevWorldMaxLevel].Complete)
            {
                // The gate sits halfway between prevWorldPos and the first button; for example,
                // (0,0) and (100,40) give (50,20). Straight after a world completion it starts as
                // UNAVAILABLE.
                gate.Enable(prevLevelComplete ? MapGate.GateState.UNAVAILABLE : MapGate.GateState.AVAILABLE, _worldIndex, badgesToUnlock, parent, prevWorldPos + (buttonLocations[0] - prevWorldPos) / 2.0f );
            }
            else
            {
                // Uses the same midpoint raised by 16 units, so the example above gives (50,36).
                gate.Enable(MapGate.GateState.UNAVAILABLE, _worldIndex, badgesToUnlock, parent, prevWorldPos + (buttonLocations[0] - prevWorldPos) / 2.0f + new Vector3(0.0f, 16.0f, 0.0f));
            }
        }        
    }

    /// <summary>
    /// Make way for next map world, these can pile up
    /// </summary>
    public void Unload()
    {
        // LoadWorld and LastButtonLocation cannot be used on this world after these fields are
        // cleared.
        mapTexture = null;
        buttonLocations = null;
        levelBadges = null;
    }
}
