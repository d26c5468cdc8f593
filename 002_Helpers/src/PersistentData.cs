using UnityEngine;
using System.Collections.Generic;
using Welderix;

/// <summary>
/// Holds the player's current position and progress across scenes: world and level indexes, earned
/// currency, gadget and map state.
/// </summary>
public class PersistentData
{
	#region 设置属性

	//World Save Collection
	public World[] WorldData;

	//Current Level/World Indexes
	public int CurrentWorldIndex;
	public int CurrentLevelIndex;

	public bool LastLevelNull;

	//The Currency EARNED on the Level (Only the Newly EARNED Currency - Not Possibly Purchased Currency)
	public int HardCurrencyEarned = 0;

	//Store the "Current Gadget" Players have
	public PlayerPhysics.ItemFlags CurrentGadget;
	
	//Map Data
	public Dictionary<string, object> CurrentLevelData;
	public UIMapManager.MapProgressState MapProgressState;

	#endregion

	#region 公开方法

	/// <summary>
	/// Starts with no level data, no gadget and a NULL map state; WorldData is not set here and
	/// must be assigned before GetLevelNum is called.
	/// </summary>
	public PersistentData(int world, int level) 
	{
		CurrentWorldIndex = world;
		CurrentLevelIndex = level;
		LastLevelNull = false;

		CurrentLevelData = null;
		CurrentGadget = PlayerPhysics.ItemFlags.None;

		MapProgressState = UIMapManager.MapProgressState.NULL;
	}


	/// <summary>
	/// Gets the actual level number.
	/// </summary>
	/// <returns>The level number.</returns>
	/// <param name="worldIdx">World index.</param>
	/// <param name="levelIdx">Level index.</param>
	public int GetLevelNum(int worldIdx, int levelIdx) 
	{
		// A world index outside 0..Length-1 returns -1; levelIdx itself is not range-checked.
		if(WorldData.Length > worldIdx && worldIdx > -1) {
			// LevelStart is treated as 1-based, so with LevelStart 11 the level index 0 gives
			// level number 10.
			return WorldData[worldIdx].LevelStart + levelIdx - 1;
		}
		return -1;
	}
	#endregion
}
