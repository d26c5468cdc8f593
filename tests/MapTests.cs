using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// Jobs 2, 3 and 15: the map's level preview, the badge gate, and the save read back on the next start.
public class MapTests
{
	// A first run plays level 1: quitting it from the pause menu leads to the map.
	static void ToMap(GameRun run)
	{
		run.Do("wait 4", "key Escape", "key Escape", "tap ButtonPopupAccept", "wait 10", "tap ButtonPopupClose", "wait 1");
	}

	// Types a code into the cheat panel (HUB, Settings) and steps back to the map.
	static void Cheat(GameRun run, string code)
	{
		run.Do("tap ButtonHUB", "wait 1", "tap ButtonSettings", "wait 1", "type CheatInput " + code, "tap ButtonCheat", "wait 2", "key Escape", "wait 1", "key Escape", "wait 1");
	}

	// World 0's ten levels complete with the given badges each: the gate to world 1 (20 badges) is open to try.
	static GameRun StartWithWorld0Complete(int badgesEach)
	{
		var levels = new System.Collections.Generic.Dictionary<string, object>();
		for (int id = 1; id <= 10; id++) levels[id.ToString()] = new LevelSaveData { HighScore = 1000 * id, BadgeCount = badgesEach, Complete = true };
		var save = new System.Collections.Generic.Dictionary<string, object> { { "levelData", levels }, { "lastUnlockedLevel", 9 } };
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllBytes(Path.Combine(folder, "save"), FileEncryption.Encryption(MiniJSON.Json.Serialize(save)));
		var run = new GameRun(folder);
		ToMap(run);
		return run;
	}

	[Fact]
	public void PreviewShowsTheTappedLevelAndStartLoadsIt()
	{
		using (var run = StartWithWorld0Complete(2))
		{
			string screen = run.Do("tap Button_Map(Clone) 4", "wait 1", "screen");
			Assert.Contains("[Panel_LevelPreview(Clone)] <UI_Map_AreaLocked_Badge> | <UI_Map_AreaLocked_Badge> | <UI_Map_LevelBadge_NotEarned> | SUBWAY SPRINT | 5 | 20 | Grind | 5,000", screen);
			run.Do("tap ButtonStart", "wait 5");
			Assert.Equal(2, Application.loadedLevel);
			Assert.Equal(5, GameManager.PersistentData.CurrentLevelIndex);
		}
	}

	[Fact]
	public void GateOpensTheNextWorldWithEnoughBadgesElseShowsThePopup()
	{
		using (var run = StartWithWorld0Complete(1))
		{
			Assert.Contains("Not Enough Badges", run.Do("tap Gate_Map(Clone)", "wait 1", "screen"));
			Assert.Equal(0, GameManager.SaveData.LastUnlockedWorld);
		}
		using (var run = StartWithWorld0Complete(2))
		{
			string screen = run.Do("tap Gate_Map(Clone)", "wait 5", "screen");
			Assert.Equal(1, GameManager.SaveData.LastUnlockedWorld);
			Assert.Contains("[Panel_World_1(Clone)] 11 | <UI_Map_LevelButton_Blue>", screen);
		}
	}

	[Fact]
	public void ProgressIsSavedEncodedAndReadBackOnTheNextStart()
	{
		var first = new GameRun();
		ToMap(first);
		Cheat(first, "unlockgate");
		first.Dispose();
		Assert.DoesNotContain("levelData", Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(first.DataFolder, "save"))));
		using (var second = new GameRun(first.DataFolder))
		{
			string screen = second.Do("wait 10", "screen");
			Assert.Contains("[Panel_World_0(Clone)] <UI_Map_LevelButton_Circle_Earned> | <UI_Map_LevelButton_Circle_Earned> | <UI_Map_LevelButton_Circle_Earned> | 1 | <UI_Map_LevelButton>", screen);
			Assert.Equal(27, GameManager.SaveData.BadgeTotal);
			Assert.Equal(9, GameManager.SaveData.LastUnlockedLevel);
		}
	}
}
