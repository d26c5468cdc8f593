using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ResultsTests
{
	readonly ITestOutputHelper _out;
	public ResultsTests(ITestOutputHelper o) { _out = o; }

	// Taps NAME once it is up, waiting for it at most 20 s.
	static string Tap(GameRun run, string name)
	{
		string said = "";
		for (int i = 0; i < 40 && (said = run.Do("tap " + name)).Contains("no active object"); i++) run.Do("wait 0.5");
		return said;
	}

	[Fact]
	public void ExploreGadget()
	{
		using (var run = new GameRun())
		{
			run.Do("wait 8");
			for (int i = 0; i < 60 && LevelManager.State != LevelManager.LevelState.RESULTS && LevelManager.State != LevelManager.LevelState.RESULTS_FAIL; i++)
			{
				run.Do("touch left", "release", "wait 1.5");
				if (LevelManager.State == LevelManager.LevelState.TUTORIAL) run.Do("tap ButtonTutorialClose");
			}
			Tap(run, "ButtonPlay"); Tap(run, "ButtonPopupClose"); Tap(run, "ButtonHUB");
			_out.WriteLine(run.Do( "wait 2", "tap ButtonSettings", "wait 2", "type CheatInput unlockall", "tap ButtonCheat", "wait 5", "tap ButtonBack", "wait 1", "tap ButtonHUBClose", "wait 1", "tap Button_Map(Clone) 9", "wait 2", "tap ButtonStart", "wait 10", "tap ButtonPopupClose", "wait 1", "tap ButtonPlay", "wait 3", "screen"));
			while (UIManager.Instance.PopupActive) run.Do("tap ButtonPopupClose", "wait 3");
			_out.WriteLine("gadget " + GameManager.PersistentData.CurrentGadget + " lvl " + GameManager.SaveData.GetGadgetLevel(PlayerPhysics.ItemFlags.ATV));
			var actions = new System.Collections.Generic.List<string>();
			var h = new Welderix.Util.MessageRouter.Handler();
			h.AddHandler<PlayerPhysics.PlayerActionMessage>(m => actions.Add(m.Action + "@" + PlayerController.Instance.playerPhysics.ActiveGadgetType + (Object.FindObjectsOfType(typeof(ATVMissile)).Cast<ATVMissile>().Any(x => x.missileMesh.enabled) ? "+M" : "")));
			run.Do("tap ButtonPlay");
			for (int i = 0; i < 40; i++)
			{
				run.Do("wait 1");
				_out.WriteLine(LevelManager.State + " " + PlayerController.Instance.playerPhysics.ActiveGadgetType + " x=" + PlayerController.Instance.playerPhysics.position.x + " st=" + PlayerController.Instance.playerPhysics.State + " missiles " + Object.FindObjectsOfType(typeof(ATVMissile)).Cast<ATVMissile>().Count(m => m.missileMesh.enabled));
			}
			_out.WriteLine(string.Join(",", actions));
			h.RemoveAll();
		}
	}

	[Fact]
	public void ExploreTutorial()
	{
		using (var run = new GameRun())
		{
			string last = "";
			for (int i = 0; i < 400 && LevelManager.State != LevelManager.LevelState.RESULTS && LevelManager.State != LevelManager.LevelState.RESULTS_FAIL; i++)
			{
				if (i > 14 && i % 6 == 0) run.Do("touch left", "release"); else run.Do("wait 0.25");
				var t = PanelTutorial.Instance;
				string now = LevelManager.State + " " + (t == null ? "-" : t.TutorialActive + " " + t.labelTutorialInfo.text) + " seg? x=" + (PlayerController.Instance == null ? 0 : PlayerController.Instance.playerPhysics.position.x);
				if (now.Split(" x=")[0] != last.Split(" x=")[0]) _out.WriteLine(i + ": " + now);
				last = now;
				if (LevelManager.State == LevelManager.LevelState.TUTORIAL) { _out.WriteLine(run.Do("screen")); run.Do("tap ButtonTutorialClose"); }
			}
		}
	}

	static void RideLevel1(GameRun run)
	{
		run.Do("wait 8");
		for (int i = 0; i < 60 && LevelManager.State != LevelManager.LevelState.RESULTS && LevelManager.State != LevelManager.LevelState.RESULTS_FAIL; i++)
		{
			run.Do("touch left", "release", "wait 1.5");
			if (LevelManager.State == LevelManager.LevelState.TUTORIAL) run.Do("tap ButtonTutorialClose");
		}
	}

	static string UnlockAllAndStart(GameRun run, int level)
	{
		RideLevel1(run);
		Tap(run, "ButtonPlay"); Tap(run, "ButtonPopupClose"); Tap(run, "ButtonHUB");
		run.Do("wait 2", "tap ButtonSettings", "wait 2", "type CheatInput unlockall", "tap ButtonCheat", "wait 5", "tap ButtonBack", "wait 1", "tap ButtonHUBClose", "wait 1", "tap Button_Map(Clone) " + (level - 1), "wait 2", "tap ButtonStart");
		return Tap(run, "ButtonPlay");
	}

	[Fact]
	public void ExploreSlides()
	{
		using (var run = new GameRun())
		{
			_out.WriteLine(UnlockAllAndStart(run, 8));
			_out.WriteLine(run.Do("wait 3", "screen"));
			while (UIManager.Instance.PopupActive) run.Do("tap ButtonPopupClose", "wait 3");
			_out.WriteLine(run.Do("tap ButtonPlay"));
			for (int i = 0; i < 80 && LevelManager.State != LevelManager.LevelState.TUTORIAL; i++) run.Do("wait 0.25");
			_out.WriteLine(LevelManager.State + run.Do("screen", "tap ButtonNext", "screen", "tap ButtonPrev", "screen", "tap ButtonNext", "tap ButtonTutorialClose", "wait 1", "screen") + LevelManager.State);
		}
	}

	[Fact]
	public void ExploreUpgrade()
	{
		using (var run = new GameRun())
		{
			_out.WriteLine(UnlockAllAndStart(run, 7));
			for (int i = 0; i < 30; i++)
			{
				string s = run.Do("wait 1", "screen");
				_out.WriteLine(i + " " + UIManager.Instance.PopupActive + " " + string.Join("\n", s.Split('\n').Where(l => l.Contains("Panel_Popup") || l.Contains("Exception") || l.Contains("Panel_Gadget"))));
				if (UIManager.Instance.PopupActive) run.Do("tap ButtonPopupClose");
				else _out.WriteLine(run.Do("tap ButtonTutorialProgress"));
			}
			_out.WriteLine("magnet " + GameManager.SaveData.GetGadgetLevel(PlayerPhysics.ItemFlags.Magnet) + " cur " + GameManager.PersistentData.CurrentGadget + " bail " + GameManager.SaveData.GetGadgetLevel(PlayerPhysics.ItemFlags.BailShield) + " crafting " + GameManager.SaveData.IsGadgetCrafting(PlayerPhysics.ItemFlags.BailShield) + " coins " + GameManager.SaveData.Coins);
		}
	}

	[Theory]
	[InlineData(0)] [InlineData(1)] [InlineData(2)] [InlineData(3)] [InlineData(4)] [InlineData(5)] [InlineData(6)] [InlineData(7)] [InlineData(8)]
	public void ExploreAllGadgets(int k)
	{
		using (var run = new GameRun())
		{
			UnlockAllAndStart(run, 10);
			for (int i = 0; i < 30; i++) run.Do("wait 1", "tap ButtonPopupClose");
			string said = run.Do("tap " + k + "_Gadget", "wait 1", "tap ButtonPlay");
			var seen = new System.Collections.Generic.HashSet<string>();
			string ex = "";
			for (int i = 0; i < 300; i++)
			{
				string o = run.Do(i % 16 == 0 ? "touch left" : i % 16 == 1 ? "release" : "wait 0.1");
				ex += string.Join("\n", o.Split('\n').Where(l => l.Contains("Exception") || l.Contains("[Error]") && !l.Contains("Coroutine couldn")).Distinct());
				seen.Add(PlayerController.Instance.playerPhysics.ActiveGadgetType + "/" + LevelManager.State);
			}
			_out.WriteLine(k + " cur=" + GameManager.PersistentData.CurrentGadget + " seen " + string.Join(",", seen) + " " + said.Replace("\n", " ") + "\n" + ex);
		}
	}

	[Fact]
	public void ExploreSelect()
	{
		using (var run = new GameRun())
		{
			RideLevel1(run);
			Tap(run, "ButtonPlay"); Tap(run, "ButtonPopupClose");
			for (int l = 1; l <= 3; l++) { GameManager.SaveData.LastPlayedLevel = l; GameManager.SaveData.SetStatDataForLevel(l + 1, 1000, 1, true); }
			UIMapManager.Instance.StartCoroutine(UIMapManager.Instance.ReloadMap());
			_out.WriteLine(run.Do("wait 3", "tap Button_Map(Clone) 4", "wait 2", "tap ButtonStart", "wait 8"));
			_out.WriteLine(run.Do("screen"));
			for (int i = 0; i < 20; i++)
			{
				string s = run.Do("wait 1", "screen");
				_out.WriteLine(i + " " + UIManager.Instance.StateTutorial + " " + LevelManager.State + " " + string.Join("\n", s.Split('\n').Where(l => l.Contains("Panel_Popup") || l.Contains("Exception"))));
				if (UIManager.Instance.PopupActive) run.Do("tap ButtonPopupClose");
				else if (LevelManager.State == LevelManager.LevelState.PREGAME) _out.WriteLine(run.Do("tap ButtonPlay", "tap ButtonTutorialProgress"));
			}
		}
	}

	[Fact]
	public void ExploreReplay()
	{
		using (var run = new GameRun())
		{
			RideLevel1(run);
			run.Do("wait 8");
			_out.WriteLine("1st score " + ScoreManager.Instance.Score + " coins " + ObjectiveManager.Instance.CoinsCollected + " save " + GameManager.SaveData.Coins + " " + GameManager.SaveData.LevelData[1]);
			_out.WriteLine(Tap(run, "ButtonRetry"));
			run.Do("wait 4");
			for (int i = 0; i < 60 && LevelManager.State != LevelManager.LevelState.RESULTS && LevelManager.State != LevelManager.LevelState.RESULTS_FAIL; i++)
			{
				run.Do(i % 3 == 0 ? "touch left" : "wait 0.1", "release", "wait 1.5");
				if (LevelManager.State == LevelManager.LevelState.TUTORIAL) run.Do("tap ButtonTutorialClose");
			}
			_out.WriteLine(run.Do("wait 8", "screen"));
			_out.WriteLine("2nd " + LevelManager.State + " score " + ScoreManager.Instance.Score + " coins " + ObjectiveManager.Instance.CoinsCollected + " save " + GameManager.SaveData.Coins + " " + GameManager.SaveData.LevelData[1]);
		}
	}

	[Fact]
	public void Explore()
	{
		using (var run = new GameRun())
		{
			run.Do("wait 8");
			for (int i = 0; i < 60 && LevelManager.State != LevelManager.LevelState.RESULTS && LevelManager.State != LevelManager.LevelState.RESULTS_FAIL; i++)
			{
				run.Do("touch left", "release", "wait 1.5");
				if (LevelManager.State == LevelManager.LevelState.TUTORIAL) run.Do("tap ButtonTutorialClose");
			}
			_out.WriteLine("state " + LevelManager.State + " score " + ScoreManager.Instance.Score + " coins " + ObjectiveManager.Instance.CoinsCollected);
			_out.WriteLine(run.Do("wait 6", "screen"));
			_out.WriteLine("coins " + GameManager.SaveData.Coins + " hs " + GameManager.SaveData.LevelData[1]);
		}
	}
}
