// The config's "Gadgets" object, one entry per PlayerPhysics.ItemFlags name; a cost is
// { "Type": <Cost.CostType name>, "Amount": n } as Cost.Deserialize reads it:
//   "Gadgets": { "Magnet": {
//     "UnlockLevel": 0,           // 0: unlocked from the start; n: earned once level n (1-based across
//                                 // worlds) is complete; left out: only bought
//     "Unlock": cost,             // price to unlock while locked
//     "Upgrade": [cost, cost, cost],   // price to build level 1, 2, 3 (index = current level)
//     "Rush": [cost, cost, cost],      // price to finish that build at once
//     "CraftSeconds": [0, 60, 600],    // build time of level 1, 2, 3
//     "Stats": [[0.3, 0.6, 1.0]] } }   // 1 to 3 stat bars, each its fill at level 1, 2, 3
using System;
using System.Collections.Generic;

/// <summary>
/// Unlock, upgrade and crafting data of every gadget, read from the config at start-up.
/// </summary>
public class GadgetMainData
{
	class Gadget
	{
		public int UnlockLevel = -1;
		public Cost Unlock;
		public Cost[] Upgrade;
		public Cost[] Rush;
		public float[] CraftSeconds;
		public GadgetStat[] Stats;
	}

	private Dictionary<PlayerPhysics.ItemFlags, Gadget> _gadgets = new Dictionary<PlayerPhysics.ItemFlags, Gadget>();

	public void Init(Dictionary<string, object> data)
	{
		foreach (KeyValuePair<string, object> pair in data)
		{
			Dictionary<string, object> d = pair.Value as Dictionary<string, object>;
			Gadget g = new Gadget();
			if (d.ContainsKey("UnlockLevel"))
			{
				g.UnlockLevel = Convert.ToInt32(d["UnlockLevel"]);
			}
			g.Unlock = Cost.Deserialize(d["Unlock"] as Dictionary<string, object>);
			g.Upgrade = (d["Upgrade"] as List<object>).ConvertAll(c => Cost.Deserialize(c as Dictionary<string, object>)).ToArray();
			g.Rush = (d["Rush"] as List<object>).ConvertAll(c => Cost.Deserialize(c as Dictionary<string, object>)).ToArray();
			g.CraftSeconds = (d["CraftSeconds"] as List<object>).ConvertAll(s => Convert.ToSingle(s)).ToArray();
			g.Stats = (d["Stats"] as List<object>).ConvertAll(s => new GadgetStat((s as List<object>).ConvertAll(f => Convert.ToSingle(f)).ToArray())).ToArray();
			_gadgets[(PlayerPhysics.ItemFlags)Enum.Parse(typeof(PlayerPhysics.ItemFlags), pair.Key)] = g;
		}
	}

	/// <summary>
	/// Build time of the gadget's next level; 0 when locked or at the top level.
	/// </summary>
	public float GetSecondsToCraft(PlayerPhysics.ItemFlags type)
	{
		int level = GameManager.SaveData.GetGadgetLevel(type);
		return (level >= 0 && level < 3) ? _gadgets[type].CraftSeconds[level] : 0f;
	}

	/// <summary>
	/// Unlocks the gadgets that the player has from the start.
	/// </summary>
	public void CheckForInitialGadgetUnlock()
	{
		foreach (KeyValuePair<PlayerPhysics.ItemFlags, Gadget> pair in _gadgets)
		{
			if (pair.Value.UnlockLevel == 0 && GameManager.SaveData.IsGadgetLocked(pair.Key))
			{
				// UnlockGadget finishes within its first step.
				GameManager.SaveData.UnlockGadget(pair.Key, true, null).MoveNext();
			}
		}
	}

	/// <summary>
	/// Gadgets still locked whose unlock level is complete.
	/// </summary>
	public List<PlayerPhysics.ItemFlags> GetGadgetsToUnlock()
	{
		List<PlayerPhysics.ItemFlags> result = new List<PlayerPhysics.ItemFlags>();
		LevelSaveData level;
		foreach (KeyValuePair<PlayerPhysics.ItemFlags, Gadget> pair in _gadgets)
		{
			if (pair.Value.UnlockLevel > 0 && GameManager.SaveData.IsGadgetLocked(pair.Key)
				&& GameManager.SaveData.LevelData.TryGetValue(pair.Value.UnlockLevel, out level) && level.Complete)
			{
				result.Add(pair.Key);
			}
		}
		return result;
	}

	public GadgetStat[] GetGadgetStats(PlayerPhysics.ItemFlags type)
	{
		return _gadgets[type].Stats;
	}

	/// <summary>
	/// The unlock price while locked, the rush price while crafting, else the next level's price.
	/// </summary>
	public Cost GetGadgetCost(PlayerPhysics.ItemFlags type)
	{
		Gadget g = _gadgets[type];
		int level = GameManager.SaveData.GetGadgetLevel(type);
		if (level < 0)
		{
			return g.Unlock;
		}
		return GameManager.SaveData.IsGadgetCrafting(type) ? g.Rush[level] : g.Upgrade[level];
	}

	public int GetGadgetCostAmount(PlayerPhysics.ItemFlags type)
	{
		return (int)GetGadgetCost(type).Amount;
	}
}
