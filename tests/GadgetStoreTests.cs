using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using Gadget = PlayerPhysics.ItemFlags;

// Jobs 9 (gadget workshop) and 10 (store, currency and energy); the player's coins come from the store.
public class GadgetStoreTests
{
	// A first run leaves level 1 from the pause menu for the map and closes the inbox popup.
	static GameRun Map(GameRun run)
	{
		run.Do("wait 4", "key Escape", "key Escape", "tap ButtonPopupAccept", "wait 10", "tap ButtonPopupClose");
		return run;
	}

	// The hub opens the workshop once the gadget tutorial's level is passed: the unlockall cheat, then a later start.
	static GameRun Workshop()
	{
		var first = Map(new GameRun());
		first.Do("tap ButtonHUB", "wait 1", "tap ButtonSettings", "wait 1", "type CheatInput unlockall", "tap ButtonCheat", "wait 3");
		first.Dispose();
		var run = new GameRun(first.DataFolder);
		run.Do("wait 10", "touch center", "release", "wait 3", "tap ButtonHUB", "wait 1", "tap ButtonGadgets", "wait 2");
		return run;
	}

	// The config's amount for a gadget's cost (Unlock, or Upgrade/Rush at a level) or craft time.
	static int Config(Gadget gadget, string key, int level = -1)
	{
		var config = MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(Engine.ResourcesPath, "Config", "CONFIG_GameWorlds.json"))) as Dictionary<string, object>;
		object entry = ((config["Gadgets"] as Dictionary<string, object>)[gadget.ToString()] as Dictionary<string, object>)[key];
		if (level >= 0) entry = (entry as List<object>)[level];
		return System.Convert.ToInt32(entry is Dictionary<string, object> cost ? cost["Amount"] : entry);
	}

	static string Shown(string screen, string panel)
	{
		return System.Array.Find(screen.Split('\n'), l => l.StartsWith("[" + panel + "(Clone)]"));
	}

	[Fact]
	public void WorkshopBuysWhenTheBalanceIsEnoughCraftsOverTimeRushesAndEquipsAGadgetForALevel()
	{
		using (var run = Workshop())
		{
			try
			{
				Assert.Contains("Safety Gear | Level 1 | " + Config(Gadget.BailShield, "Upgrade", 1).ToString("n0") + " | Upgrade", run.Do("screen"));
				Assert.Contains("Not Enough Diamonds", run.Do("tap ButtonGadgetPurchase", "wait 1", "screen"));
				Assert.Equal(1, GameManager.SaveData.GetGadgetLevel(Gadget.BailShield));
				Assert.False(GameManager.SaveData.IsGadgetCrafting(Gadget.BailShield));
				Assert.Contains("[Panel_Store(Clone)]", run.Do("tap ButtonPopupAccept", "wait 1", "screen"));
				GoogleIAB.TestPays = true;
				run.Do("tap 00_StoreObject", "wait 1", "tap ButtonStoreExit", "wait 1");
				int coins = 2500 - Config(Gadget.BailShield, "Upgrade", 1);
				string crafting = run.Do("tap ButtonGadgetPurchase", "wait 1", "screen");
				Assert.Contains("Safety Gear | Level 1 | " + Config(Gadget.BailShield, "Rush", 1).ToString("n0") + " | Rush", crafting);
				Assert.Contains("Upgrades take time to build.", crafting);
				Assert.Equal(coins, GameManager.SaveData.Coins);
				// The craft ends on the wall clock, checked once a second while the game runs.
				Thread.Sleep(Config(Gadget.BailShield, "CraftSeconds", 1) * 1000);
				string crafted = run.Do("tap ButtonPopupClose", "wait 2", "screen");
				Assert.Contains("Crafting Gadget BailShield complete!", crafted);
				Assert.Contains("Safety Gear | Level 2 | " + Config(Gadget.BailShield, "Upgrade", 2).ToString("n0") + " | Upgrade", crafted);

				Assert.Contains("Locked Gadget | Locked | " + Config(Gadget.Magnet, "Unlock").ToString("n0") + " | Unlock", run.Do("tap 1_Gadget", "wait 1", "screen"));
				run.Do("tap ButtonGadgetPurchase", "wait 2", "tap ButtonGadgetPurchase", "wait 1");
				coins -= Config(Gadget.Magnet, "Unlock") + Config(Gadget.Magnet, "Upgrade", 1);
				Assert.InRange(GameManager.SaveData.GetCraftSecondsRemaining(Gadget.Magnet), Config(Gadget.Magnet, "CraftSeconds", 1) - 10, Config(Gadget.Magnet, "CraftSeconds", 1));
				string rushed = run.Do("tap ButtonGadgetPurchase", "wait 1", "screen");
				Assert.Equal(coins - Config(Gadget.Magnet, "Rush", 1), GameManager.SaveData.Coins);
				Assert.Contains("Magnet Board | Level 2 | " + Config(Gadget.Magnet, "Upgrade", 2).ToString("n0") + " | Upgrade", rushed);
				Assert.Contains("[Panel_Currency(Clone)] " + GameManager.SaveData.Coins.ToString("n0"), rushed);

				// Equipped at the level's gadget screen, the gadget comes with the rider.
				run.Do("key Escape", "wait 1", "key Escape", "wait 1", "tap Button_Map(Clone) 9", "wait 1", "tap ButtonStart", "wait 8", "tap ButtonPlay", "wait 3");
				for (int i = 0; i < 7; i++) run.Do("tap ButtonPopupClose", "wait 4");
				// The gadgets that the cleared levels earn are revealed, the last one left selected as unlocked.
				Assert.Contains("ATV | Level 1 | " + Config(Gadget.ATV, "Upgrade", 1).ToString("n0") + " | Upgrade", run.Do("screen"));
				string riding = run.Do("tap 1_Gadget", "wait 1", "tap ButtonPlay", "wait 10", "screen");
				Assert.Contains("<UI_Gadget_Icon_MagnetBoard>", Shown(riding, "Panel_ItemTimer"));
			}
			finally
			{
				GoogleIAB.TestPays = false;
			}
		}
	}

	[Fact]
	public void StoreListsTheBillingCatalogueAndOnlyAPaidPurchaseReachesTheBars()
	{
		using (var run = Map(new GameRun()))
		{
			try
			{
				Assert.Contains("1 | 25 | 0 |", Shown(run.Do("screen"), "Panel_Main"));
				string store = run.Do("tap ButtonMainCoins", "wait 1", "screen");
				foreach (string item in new[] { "$0.99 | 2,500 Diamonds", "$1.99 | 6,000 Diamonds", "$3.99 | 15,000 Diamonds", "$0.99 | 10 Energy", "$1.99 | 25 Energy", "$2.99 | 45 Energy" })
					Assert.Contains(item, store);
				Assert.Contains("Purchase refused: unpaid", run.Do("tap 00_StoreObject", "wait 1"));
				Assert.Equal(0, GameManager.SaveData.Coins);
				GoogleIAB.TestPays = true;
				string paid = run.Do("tap 00_StoreObject", "wait 1", "tap 03_StoreObject", "wait 1", "screen");
				Assert.Equal(2500, GameManager.SaveData.Coins);
				Assert.Equal(35, GameManager.SaveData.Energy);
				Assert.Contains("1 | 35 | 2,500 |", Shown(paid, "Panel_Main"));
			}
			finally
			{
				GoogleIAB.TestPays = false;
			}
		}
	}
}
