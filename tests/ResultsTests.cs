/*
 * Tests for results, gadgets in play and tutorials, driven through GameRun. Tap polls until a
 * button is up. Ride steps game time in quarter seconds and can jump or just wait.
 * UnlockAllAndStart reaches any level through the unlockall cheat. Results are checked against
 * ObjectiveManager.GetResults, GameManager.SaveData and the map's MapWaypoint objects. Gadget hits
 * are seen through a MessageRouter handler.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Gadget = PlayerPhysics.ItemFlags;
using LevelState = LevelManager.LevelState;

// Jobs 8 (results), 9 (gadget in play) and 14 (tutorials), and pause and retry on a later level.
public class ResultsTests
{
	static PlayerPhysics Player { get { return PlayerController.Instance.playerPhysics; } }

	// Taps NAME once it is up, waiting for it at most 20 s of game time.
	static void Tap(GameRun run, string name)
	{
		// Do's reply contains "no active object" while the button isn't shown. 40 tries with 0.5 s
		// waits bound the wait at about 20 s.
		for (int i = 0; i < 40 && run.Do("tap " + name).Contains("no active object"); i++) run.Do("wait 0.5");
	}

	// Plays a quarter second at a time until done holds: jumps whenever on the ground and closes slideshows.
	static bool Ride(GameRun run, float seconds, System.Func<bool> done, bool jump = true)
	{
		// The loop checks done before each step. With jump false it only closes tutorials and
		// waits.
		for (float t = 0f; t < seconds && !done(); t += 0.25f)
		{
			if (LevelManager.State == LevelState.TUTORIAL) run.Do("tap ButtonTutorialClose");
			else if (jump && LevelManager.State == LevelState.GAME && Player.State == PlayerPhysics.States.PhysicsState_Ground) run.Do("touch left", "release");
			run.Do("wait 0.25");
		}
		return done();
	}

	// A first run quits level 1 for the map, cheats every level open and starts the level of the given number,
	// through its gadget screen where it has one.
	static GameRun UnlockAllAndStart(int level, bool gadgetScreen = true)
	{
		var run = new GameRun();
		run.Do("wait 4", "key Escape", "key Escape", "tap ButtonPopupAccept", "wait 10", "tap ButtonPopupClose", "tap ButtonHUB", "wait 1", "tap ButtonSettings", "wait 1",
			"type CheatInput unlockall", "tap ButtonCheat", "wait 3", "tap ButtonBack", "wait 1", "tap ButtonHUBClose", "wait 1", "tap Button_Map(Clone) " + (level - 1), "wait 2", "tap ButtonStart");
		if (gadgetScreen) Tap(run, "ButtonPlay");
		return run;
	}

	[Fact]
	public void FinishedLevelPaysBadgesAndCoinsKeepsTheHighScoreAndTheMapShowsIt()
	{
		using (var run = new GameRun())
		{
			// A jump every 1.5 s meets the level's jump objective and scores past the first badge.
			for (int i = 0; i < 80 && LevelManager.State != LevelState.RESULTS && LevelManager.State != LevelState.RESULTS_FAIL; i++)
			{
				run.Do(LevelManager.State == LevelState.TUTORIAL ? "tap ButtonTutorialClose" : "touch left", "release", "wait 1.5");
			}
			Assert.Equal(LevelState.RESULTS, LevelManager.State);
			int[] goals = new int[3];
			int score = 0;
			ObjectiveManager.Instance.GetResults(ref goals, ref score);
			// A badge is earned for each goal the score reaches: goals of 500, 1000 and 9000 with
			// a score of 1200 give 2.
			int badges = goals.Count(g => score >= g);
			Assert.InRange(badges, 1, 3);

			Assert.True(Ride(run, 20, () => UIManager.Instance.StateHUD == UIManager.HUDState.RESULTS_COMPLETE, false));
			string shown = run.Do("screen");
			// Badge sprites are numbered 01 to 03. The first badges-many show as earned, the rest
			// as incomplete.
			for (int i = 0; i < 3; i++) Assert.Contains((i < badges ? "<UI_Badge_Earned_0" : "<UI_Badge_Incomplete_0") + (i + 1) + ">", shown);
			Assert.Contains(score.ToString("n0"), shown);
			// The coin balance is the coins collected plus a bonus indexed by badge count. Two
			// badges add 450.
			Assert.Equal(ObjectiveManager.Instance.CoinsCollected + new[] { 0, 200, 450, 750 }[badges], GameManager.SaveData.Coins);
			// Once counted in, the coins stay in the balance that the next update shows.
			run.Do("wait 3");
			// A refresh is forced so the currency panel shows the balance as it now stands.
			UIManager.Instance.UpdateCurrency();
			Assert.Contains("[Panel_Currency(Clone)] " + GameManager.SaveData.Coins.ToString("n0"), run.Do("screen"));
			LevelSaveData saved = GameManager.SaveData.LevelData[1];
			Assert.Equal((score, badges, true), (saved.HighScore, saved.BadgeCount, saved.Complete));

			run.Do("tap ButtonPlay", "wait 10");
			// Only active world-0 waypoints are kept, sorted by levelID, so index 0 is level 1 and
			// index 1 is level 2.
			var waypoints = Object.FindObjectsOfType(typeof(MapWaypoint)).Cast<MapWaypoint>().Where(w => w.gameObject.activeInHierarchy && w.worldID == 0).OrderBy(w => w.levelID).ToList();
			Assert.Equal(MapWaypoint.WaypointState.COMPLETED, waypoints[0]._state);
			Assert.Equal(badges, waypoints[0].spriteBadges.Count(s => s.spriteName == "UI_Map_LevelButton_Circle_Earned"));
			Assert.Equal(MapWaypoint.WaypointState.AVAILABLE, waypoints[1]._state);
		}
	}

	[Fact]
	public void ResumeShowsTheFadedHintsAgainAndRetryStartsWithoutTheCliffPassed()
	{
		using (var run = UnlockAllAndStart(3, false))
		{
			Assert.True(Ride(run, 10, () => LevelManager.State == LevelState.GAME, false));
			// After 10 s the hint sprites are gone from the screen. Pausing and resuming brings
			// them back.
			Assert.DoesNotContain("UI_Tutorial_", run.Do("wait 10", "screen"));
			Assert.Contains("UI_Tutorial_", run.Do("tap ButtonPause", "wait 1", "tap ButtonPlay", "wait 1", "screen"));
			System.Func<bool> cliffUp = () => Object.FindObjectsOfType(typeof(LevelObject)).Cast<LevelObject>().Any(o => o.name.StartsWith("Cliff") && o.Active);
			Assert.True(Ride(run, 30, cliffUp));
			run.Do("tap ButtonPause", "wait 1", "tap ButtonHUDRetry", "wait 0.5");
			// Half a second after retry, no Cliff object is active.
			Assert.False(cliffUp());
		}
	}

	[Fact]
	public void EquippedAtvRidesWithTheRiderAndItsMissilesHitWhatIsAhead()
	{
		using (var run = UnlockAllAndStart(22))
		{
			// The cleared levels' gadgets are revealed one popup at a time.
			for (int i = 0; i < 40 && (GameManager.SaveData.GetGadgetLevel(Gadget.ATV) < 1 || UIManager.Instance.PopupActive); i++) run.Do("wait 1", "tap ButtonPopupClose");
			run.Do("wait 3", "tap 8_Gadget", "wait 1", "tap ButtonPlay");
			Assert.Equal(Gadget.ATV, GameManager.PersistentData.CurrentGadget);

			var hits = new List<PlayerPhysics.ActionType>();
			var handler = new Welderix.Util.MessageRouter.Handler();
			handler.AddHandler<PlayerPhysics.PlayerActionMessage>(m =>
			{
				// Actions are recorded only while some missile's mesh is shown, so a recorded
				// ENEMY or DESTROY counts as a missile hit.
				if (Object.FindObjectsOfType(typeof(ATVMissile)).Cast<ATVMissile>().Any(x => x.missileMesh.enabled)) hits.Add(m.Action);
			});
			Assert.True(Ride(run, 15, () => Player.ActiveGadgetType == Gadget.ATV, false));
			ItemObject atv = ObjectManager.Instance.GetItem((int)Gadget.ATV);
			// The ATV item sits under the rider's transform while it is active.
			Assert.Equal(Player.transform, atv.transform.root);
			Assert.True(atv.GetComponent<ATVItem>().missileTrigger.collider.enabled);

			Assert.True(Ride(run, 40, () => hits.Contains(PlayerPhysics.ActionType.ENEMY) || hits.Contains(PlayerPhysics.ActionType.DESTROY)));
			handler.RemoveAll();
		}
	}

	[Fact]
	public void FirstLevelPromptsFollowTheRiderTheSlideshowPausesAndTheWorkshopTeachesUpgrading()
	{
		using (var run = new GameRun())
		{
			PanelTutorial prompt = null;
			// The current PanelTutorial is stored in prompt on every check, and its label is
			// compared with the localized text.
			System.Func<string, bool> says = key => (prompt = PanelTutorial.Instance) != null && prompt.TutorialActive && prompt.labelTutorialInfo.text == Localization.Get(key);
			Assert.True(Ride(run, 20, () => says("ObjectiveInfoJump"), false));
			// The jump prompt sets the rider's TutorialJump flag.
			Assert.True(Player.TutorialJump);
			Assert.True(Ride(run, 3, () => says("ObjectiveJump")));
			Assert.True(Ride(run, 4, () => says("PopupLevelInfo2")));
			Assert.True(Ride(run, 10, () => says("ObjectiveInfoBackflip"), false));

			Assert.True(Ride(run, 20, () => LevelManager.State == LevelState.TUTORIAL, false));
			string slide = run.Do("screen");
			Assert.Contains("[Panel_TutorialAnim(Clone)]", slide);
			Assert.Contains(Localization.Get("ObjectiveInfoDestroy"), slide);
			// The slideshow has no active Next button, so the only way on is Close, which resumes
			// play.
			Assert.Contains("no active object", run.Do("tap ButtonNext"));
			run.Do("tap ButtonTutorialClose");
			Assert.Equal(LevelState.GAME, LevelManager.State);
		}

		// Level 6's gadget screen walks through choosing the safety gear and building its next level.
		using (var run = UnlockAllAndStart(6))
		{
			var popups = new List<string>();
			for (int i = 0; i < 40 && !GameManager.SaveData.IsGadgetCrafting(Gadget.BailShield); i++)
			{
				string shown = run.Do("wait 1", "screen");
				// The popup's own line is kept from each screen, so the asserts below can look for
				// the upgrade tutorial texts.
				if (UIManager.Instance.PopupActive) popups.Add(shown.Split('\n').First(l => l.StartsWith("[Panel_Popup")));
				// A popup is closed if one is up. Otherwise the tutorial is advanced, until
				// BailShield is crafting or 40 steps have passed.
				run.Do(UIManager.Instance.PopupActive ? "tap ButtonPopupClose" : "tap ButtonTutorialProgress");
			}
			Assert.True(GameManager.SaveData.IsGadgetCrafting(Gadget.BailShield));
			Assert.Equal(Gadget.BailShield, GameManager.PersistentData.CurrentGadget);
			Assert.Contains(popups, p => p.Contains(Localization.Get("TutorialGadgetUpgrade1")));
			Assert.Contains(popups, p => p.Contains(Localization.Get("TutorialGadgetUpgrade3")));
		}
	}
}
