/*
 * Tests for the menus, driven through GameRun. Each test sends command strings to Do (tap, wait,
 * key, type, slider, screen, pause) and checks the screen text it returns, the run's Output, and
 * static state such as GameManager.SaveData, PlayGameServices, FlurryAndroid.Events and UIManager.
 * ToMenu and LeaveLevel quit level 1 for the map. Saved writes a prepared save into a fresh folder
 * that is handed to GameRun. Cheat enters codes through the settings panel. Tip looks for a
 * localized loading tip on one panel's line of the screen dump.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Prime31;
using UnityEngine;
using Xunit;

// Jobs 11, 12, 13, 16 and 17: achievements and leaderboards, the inbox and reminders, the hub and cheats,
// the back key, analytics and loading tips.
public class MenuTests
{
	// A first run plays level 1: quitting it from the pause menu leads to the map (and its first-inbox popup).
	static void ToMenu(GameRun run)
	{
		LeaveLevel(run);
		run.Do("tap ButtonPopupClose", "wait 1");
	}

	static string LeaveLevel(GameRun run)
	{
		// The screen is captured right after the quit is accepted and before the 10 s wait, so it
		// shows the loading panel; MenuClicksAreRecordedAndLoadingScreensShowTips looks for a tip
		// on it.
		return run.Do("wait 4", "key Escape", "key Escape", "tap ButtonPopupAccept", "screen", "wait 10");
	}

	// A data folder holding a save file made of these entries.
	static string Saved(Dictionary<string, object> save)
	{
		// A GUID in "N" format gives each test its own folder, so no two runs share a save file.
		string folder = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		// The save is serialized to JSON with MiniJSON and passed through
		// FileEncryption.Encryption before its bytes are written, in the form GameRun reads back
		// from the "save" file.
		File.WriteAllBytes(Path.Combine(folder, "save"), FileEncryption.Encryption(MiniJSON.Json.Serialize(save)));
		return folder;
	}

	static string Tip(string screen, string panel, string key, int from, int to)
	{
		// First throws if no line of the dump starts with the panel's tag, so a missing panel
		// fails the test here.
		string line = screen.Split('\n').First(l => l.StartsWith("[" + panel + "(Clone)]"));
		// Range covers from through to inclusive: LoadTip 50 to 86 tries 37 keys. It returns the
		// first localized tip found on the line, or null if none, which the callers' NotNull
		// catches.
		return Enumerable.Range(from, to - from + 1).Select(i => Localization.Get(key + i)).FirstOrDefault(line.Contains);
	}

	// Types the codes into the cheat panel (HUB, Settings) and steps back to the map.
	static string Cheat(GameRun run, params string[] codes)
	{
		// Settings is opened only once. Each code is then typed and accepted, and its screen is
		// appended, so the result holds one screen per code, in order.
		string shown = run.Do("tap ButtonHUB", "wait 1", "tap ButtonSettings", "wait 1");
		foreach (string code in codes) shown += run.Do("type CheatInput " + code, "tap ButtonCheat", "screen", "wait 3");
		return shown + run.Do("key Escape", "wait 1", "key Escape", "wait 1");
	}

	[Fact]
	public void StatsAreReportedOrQueuedUntilSignInAndThePanelsOpenTheServiceViews()
	{
		// A new app process starts signed out, before its first sign-in.
		// (Earlier runs in this test process leave both statics set.)
		typeof(PlayGameServices).GetField("_signedIn", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// Both private statics are cleared by reflection before the run starts, because the run's
		// sign-in behaviour depends on them.
		typeof(AchievementManager).GetField("_firstAuthenticateComplete", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		var level5 = new LevelSaveData { HighScore = 1234, BadgeCount = 1, Complete = true };
		// The save queues level 5 for a score and a totalFlip1 stat of 1.0. Once signed in on the
		// way to the map, the queued level's stored high score (1234) is expected on
		// LEADERBOARD_ID_LEVEL5 and the stat's achievement is expected to be unlocked.
		string folder = Saved(new Dictionary<string, object> { { "levelData", new Dictionary<string, object> { { "5", level5 } } },
			{ "queuedScores", new List<object> { 5 } }, { "queuedStats", new Dictionary<string, object> { { "totalFlip1", 1.0 } } } });
		using (var run = new GameRun(folder))
		{
			try
			{
				ToMenu(run);
				Assert.Contains("ACHIEVEMENT_ID_TOTALFLIP1", PlayGameServices.UnlockedAchievements);
				Assert.Contains(new KeyValuePair<string, long>("LEADERBOARD_ID_LEVEL5", 1234), PlayGameServices.SubmittedScores);
				string shown = run.Do("tap ButtonAchievements", "wait 1", "tap ButtonShowAchievements", "tap ButtonShowLeaderboards", "tap ButtonAchievementsExit", "wait 1");
				Assert.Contains("PlayGameServices: show achievements", shown);
				Assert.Contains("PlayGameServices: show leaderboards", shown);
				// Signed in, a completed level reports at once: every badge (cheat) unlocks the badge achievements.
				Cheat(run, "unlockall", "warpten");
				// Map buttons count from zero, so button 2 starts level 3. That is why
				// LevelData[3] and LEADERBOARD_ID_LEVEL3 are read.
				string results = run.Do("tap Button_Map(Clone) 2", "wait 1", "tap ButtonStart", "wait 30", "screen");
				int best = GameManager.SaveData.LevelData[3].HighScore;
				Assert.Contains("ACHIEVEMENT_ID_TOTALBADGE1", PlayGameServices.UnlockedAchievements);
				Assert.Contains(new KeyValuePair<string, long>("LEADERBOARD_ID_LEVEL3", best), PlayGameServices.SubmittedScores);
				Assert.Contains("Player | " + best.ToString("n0"), results);
				Assert.Contains("PlayGameServices: show leaderboard LEADERBOARD_ID_LEVEL3", run.Do("tap ButtonLeaderboard"));
				Assert.DoesNotContain("Failed to authenticate", run.Output);
			}
			finally
			{
				// Cheats are cleared in finally, so unlockall and warpten are reset even when an
				// assertion fails.
				CheatManager.ResetCheats();
			}
		}
	}

	[Fact]
	public void LevelTutorialsFillTheInboxWhichReadsAndDeletesAndCraftingAndPausingScheduleReminders()
	{
		// 5000 coins are enough to pay for the gadget upgrade that starts crafting later in this
		// test.
		using (var run = new GameRun(Saved(new Dictionary<string, object> { { "coins", 5000 } })))
		{
			ToMenu(run);
			Cheat(run, "unlockall");
			run.Do("tap Button_Map(Clone) 2", "wait 1", "tap ButtonStart");
			LeaveLevel(run);
			Assert.Equal(new[] { "NotifHenchmen", "NotifWelcome" }, GameManager.SaveData.Notifications.Select(n => n.messageKey));
			Assert.Equal(2, GameManager.SaveData.NewNotifications);
			// Opening the first inbox entry marks it read, which drops NewNotifications from 2 to
			// 1.
			string read = run.Do("tap ButtonNotifications", "wait 1", "tap 00_Notification/ButtonSelect", "screen");
			Assert.Contains(Localization.Get("NotifHenchmenBody"), read);
			Assert.Equal(1, GameManager.SaveData.NewNotifications);
			// Declining and confirming the popup deletes the entry, leaving only NotifWelcome.
			run.Do("tap ButtonNotifDecline", "tap ButtonPopupAccept");
			Assert.Equal("NotifWelcome", GameManager.SaveData.Notifications.Single().messageKey);
			Assert.Contains("Movie: Tutorial_Controls.mp4", run.Do("tap 00_Notification/ButtonSelect", "tap ButtonNotifAccept", "wait 1"));
			// Back on the map, a gadget upgrade that starts crafting schedules its reminder.
			Assert.Contains("Scheduling Notifs of type: VEHICLE_CRAFTING", run.Do("key Escape", "wait 1", "tap ButtonHUB", "wait 1", "tap ButtonGadgets", "wait 1", "tap ButtonGadgetPurchase"));
			// Splitting on the message gives one more piece than it has matches, so the test
			// expects exactly two COME_BACK schedulings when the app pauses.
			Assert.Equal(2, run.Do("pause").Split("Scheduling Notifs of type: COME_BACK").Length - 1);
		}
	}

	[Fact]
	public void HubVolumesAreSavedAndCheatCodesActOrAreRefused()
	{
		var first = new GameRun();
		try
		{
			ToMenu(first);
			first.Do("tap ButtonHUB", "wait 1", "slider SliderSFX 0.25", "slider SliderMusic 0.75", "screen");
			// The closing tap's sound is logged at the SFX volume just set, 0.25.
			Assert.Contains("(sound) Button_Back 0.25", first.Do("tap ButtonHUBClose", "wait 1", "screen"));
			Assert.Equal(0.25f, PlayerPrefs.GetFloat("volumeSFX"));
			Assert.Equal(0.75f, AudioManager.Instance.VolumeMusic);
			string cheats = Cheat(first, "nosuchcode", "SuperSizeMe", "unlockall");
			Assert.Contains("Unknown code | <> | Active cheats: none", cheats);
			Assert.Contains("Code accepted | Active cheats: Mega rider", cheats);
			// unlockall leaves BadgeTotal at 90.
			Assert.Equal(90, GameManager.SaveData.BadgeTotal);
			first.Do("tap ButtonStart", "wait 5");
			// Mega rider scales the rider to 3.6, compared to 3 decimal places.
			Assert.Equal(3.6f, PlayerController.Instance.playerPhysics.transform.localScale.x, 3);
			LeaveLevel(first);
			Assert.Contains("Cheats cleared | Active cheats: none", Cheat(first, "reset"));
		}
		finally
		{
			CheatManager.ResetCheats();
			// The first run is disposed before the second opens the same folder, so the second run
			// starts from what the first one saved.
			first.Dispose();
		}
		using (var second = new GameRun(first.DataFolder))
		{
			// The SFX volume set in the first run is back in the second run's AudioManager.
			Assert.Equal(0.25f, AudioManager.Instance.VolumeSFX);
		}
	}

	[Fact]
	public void EscapeStepsBackThroughTheMenusAndAsksBeforeQuitting()
	{
		using (var run = new GameRun())
		{
			ToMenu(run);
			run.Do("tap ButtonHUB", "wait 1", "tap ButtonSettings", "wait 1", "key Escape", "wait 1");
			Assert.Equal(UIManager.MenuState.HUB, UIManager.Instance.StateMenu);
			run.Do("key Escape", "wait 1", "tap ButtonNotifications", "wait 1", "key Escape", "wait 1", "tap ButtonMainCoins", "wait 1", "key Escape", "wait 1");
			Assert.Equal(UIManager.MenuState.MAP_MAIN, UIManager.Instance.StateMenu);
			// On the main map, Escape asks before quitting. A second Escape only closes the
			// prompt, and a third Escape followed by Accept requests the quit.
			Assert.Contains("Leave the game?", run.Do("key Escape", "screen"));
			run.Do("key Escape");
			Assert.False(UIManager.Instance.PopupActive);
			run.Do("key Escape", "tap ButtonPopupAccept");
			Assert.True(Engine.QuitRequested);
		}
	}

	[Fact]
	public void MenuClicksAreRecordedAndLoadingScreensShowTips()
	{
		using (var run = new GameRun())
		{
			// At 0.02 s the intro panel should already show one of LoadMenuTip1 to LoadMenuTip7.
			Assert.NotNull(Tip(run.Do("wait 0.02", "screen"), "Panel_Intro", "LoadMenuTip", 1, 7));
			string leaving = LeaveLevel(run);
			Assert.NotNull(Tip(leaving, "Panel_Load", "LoadTip", 50, 86));
			// The count taken here means only events recorded from this point on are compared.
			int before = FlurryAndroid.Events.Count;
			run.Do("tap ButtonPopupClose", "tap ButtonHUB", "wait 1", "tap ButtonGadgets", "tap ButtonPopupClose", "tap ButtonSettings");
			// Tapping Gadgets while it is locked is recorded as "Gadget Locked". Closing its popup
			// adds no event.
			Assert.Equal(new[] { "Menu Clicked {Menu=HUB}", "Menu Clicked {Menu=Gadget Locked}", "Menu Clicked {Menu=Settings}" }, FlurryAndroid.Events.Skip(before));
			run.Do("key Escape", "wait 1", "key Escape", "wait 1");
			Assert.NotNull(Tip(run.Do("tap ButtonStart", "screen"), "Panel_Load", "LoadTip", 1, 3));
		}
	}
}
