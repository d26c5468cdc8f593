/*
 * Tests for play on the levels of a first run, driven through GameRun. Some tests ride by touch.
 * Others send PlayerActionMessages straight through MessageRouter, to check the score and
 * objective arithmetic without riding. Heard subscribes a list to one message type. Until steps
 * game time in quarter seconds, with Ride or Die as the per-step action. Dropped hands over a run
 * already on the ground in level 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Welderix.Util;
using Xunit;
using Act = PlayerPhysics.ActionType;
using Land = PlayerPhysics.LandType;
using LevelState = LevelManager.LevelState;
using States = PlayerPhysics.States;

// Jobs 4 to 7 (ride, HUD, pause, fail and continue) on the levels a first run plays, and the score
// and objective rules fed the rider's own messages.
public class PlayTests
{
	/// <summary>
	/// The getter reads PlayerController.Instance on every access, so it follows whichever player
	/// the current scene holds.
	/// </summary>
	static PlayerPhysics Player { get { return PlayerController.Instance.playerPhysics; } }

	// Every message of type T sent from now on.
	static List<T> Heard<T>() where T : Message
	{
		var heard = new List<T>();
		// The list only gains messages sent after this subscription, so each test calls Heard
		// before the actions it wants to capture.
		new MessageRouter.Handler().AddHandler<T>(m => heard.Add(m));
		return heard;
	}

	// Runs a quarter second at a time until done holds, at most the given seconds of game time.
	static bool Until(GameRun run, float seconds, Func<bool> done, Action<GameRun> each = null)
	{
		// done is checked before every step, so at most seconds/0.25 waits run: 15 s gives 60.
		// each runs before its wait.
		for (float t = 0f; t < seconds && !done(); t += 0.25f)
		{
			if (each != null) each(run);
			run.Do("wait 0.25");
		}
		// done is checked once more here, so a condition met during the last wait still counts as
		// success.
		return done();
	}

	// Rides as a player would: closes the tutorial prompts and jumps whenever on the ground.
	static void Ride(GameRun run)
	{
		if (LevelManager.State == LevelState.TUTORIAL) run.Do("tap ButtonTutorialClose");
		else if (LevelManager.State == LevelState.GAME && Player.State == States.PhysicsState_Ground) run.Do("touch left", "release");
	}

	// A fresh run: the intro, then level 1 until the copter has dropped the rider onto the ground.
	static GameRun Dropped()
	{
		var run = new GameRun();
		// Up to 15 s for the copter drop, until the level is in GAME and the rider is grounded.
		Assert.True(Until(run, 15, () => LevelManager.State == LevelState.GAME && Player.State == States.PhysicsState_Ground));
		return run;
	}

	static void Send(Act action, float amount, Land land = Land.NULL)
	{
		// Player is the message's sender. land stays NULL for actions with no landing.
		MessageRouter.Instance.SendMessage(new PlayerPhysics.PlayerActionMessage(Player, action, amount, land));
	}

	[Fact]
	public void RideFromCopterDropThroughTheLevelToResults()
	{
		using (var run = new GameRun())
		{
			// Both subscriptions are made before the drop, so GAME_START is captured.
			var level = Heard<LevelManager.StateChangeMessage>();
			var actions = Heard<PlayerPhysics.PlayerActionMessage>();
			Assert.True(Until(run, 15, () => LevelManager.State == LevelState.GAME && Player.State == States.PhysicsState_Ground));
			Assert.Equal(new[] { LevelState.GAME_START, LevelState.GAME }, level.Select(m => m.NewState));

			// Touching right makes the rider slide, and a left touch and release then jumps.
			run.Do("touch right");
			Assert.True(Player.IsPhysicsStateFlagSet(PlayerPhysics.PhysicsStateFlags.Sliding));
			run.Do("release", "touch left", "release");
			Assert.Equal(States.PhysicsState_Air, Player.State);
			Assert.Equal(Act.JUMP, actions.Last().Action);
			// Left then right while airborne gives a SLAM.
			run.Do("wait 0.2", "touch left", "touch right", "release");
			Assert.Equal(Act.SLAM, actions.Last().Action);

			// Ride is the per-step action. Either results state stops the wait, but the next
			// assert requires the pass, RESULTS.
			Assert.True(Until(run, 120, () => LevelManager.State == LevelState.RESULTS || LevelManager.State == LevelState.RESULTS_FAIL, Ride));
			Assert.Equal(new[] { LevelState.ENDGAME, LevelState.RESULTS }, level.Skip(level.Count - 2).Select(m => m.NewState));
			Assert.Contains(actions, m => m.Action == Act.COLLECT_COIN);
			Assert.Contains("[Panel_ResultsObjective(Clone)]", run.Do("wait 1", "screen"));
		}
	}

	[Fact]
	public void HudShowsScoreAndObjectiveToCompletion()
	{
		using (var run = Dropped())
		{
			Assert.Contains("[Panel_Score(Clone)] 0 | x1", run.Do("screen"));
			var objective = Heard<ObjectiveManager.ChallengeObjectiveMessage>();
			Assert.True(Until(run, 60, () => ObjectiveManager.Instance.ChallengeComplete && ScoreManager.Instance.Score > 0, Ride));
			string screen = run.Do("wait 0.5", "screen");
			// The HUD score uses "n0" grouping and the multiplier follows "x".
			Assert.Contains("[Panel_Score(Clone)] " + ScoreManager.Instance.Score.ToString("n0") + " | x" + ScoreManager.Instance.Multiplier, screen);
			ObjectiveManager.ChallengeType type;
			int progress, goal;
			ObjectiveManager.Instance.GetObjectives(out type, out progress, out goal);
			Assert.Contains("[Panel_Objective(Clone)] " + PanelObjective.GetObjectiveDescription(type) + " | " + goal + " | " + progress, screen);
			// The challenge completion message is sent once, however long riding went on.
			Assert.Single(objective, m => m.ChallengeComplete);
		}
	}

	[Fact]
	public void PauseFreezesPlayResumeGoesOnRetryRestartsQuitLeaves()
	{
		using (var run = Dropped())
		{
			Assert.Contains("[Panel_Pause(Clone)]", run.Do("wait 1", "tap ButtonPause", "screen"));
			Assert.Equal(LevelState.PAUSED, LevelManager.State);
			float x = Player.position.x;
			run.Do("wait 1");
			// While paused, timeScale is 0, so a second of wall time leaves the rider where it
			// was.
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(x, Player.position.x);

			run.Do("tap ButtonPlay", "wait 1");
			Assert.Equal(LevelState.GAME, LevelManager.State);
			Assert.True(Player.position.x > x);

			run.Do("tap ButtonPause", "wait 1", "tap ButtonHUDRetry");
			Assert.True(Until(run, 5, () => LevelManager.State == LevelState.GAME));
			// Retry restarts the level, putting the rider behind where the pause was taken.
			Assert.True(Player.position.x < x);

			run.Do("tap ButtonPause", "key Escape", "tap ButtonPopupAccept", "wait 10", "tap ButtonPopupClose", "wait 1");
			// Quitting loads scene 1, the map, and restores timeScale to 1.
			Assert.Equal(1, Application.loadedLevel);
			Assert.Equal(1f, Time.timeScale);
		}
	}

	// Jumps and holds a backflip into the landing until the rider bails, which past the first
	// tutorial is a death.
	static void Die(GameRun run)
	{
		// Each grounded step releases, jumps and keeps holding left, so the rider is still
		// flipping when it lands and bails. The test waits at most 40 s.
		Assert.True(Until(run, 40, () => Player.State == States.PhysicsState_Death, r =>
		{
			if (LevelManager.State == LevelState.TUTORIAL) r.Do("tap ButtonTutorialClose");
			else if (Player.State == States.PhysicsState_Ground) r.Do("release", "touch left", "release", "touch left");
		}));
		// The finger held by the last step is lifted.
		run.Do("release");
	}

	// Level 2, through the map (the unlockgate cheat opens it).
	static GameRun Level2()
	{
		var run = new GameRun();
		// Same path as the map tests: quit level 1, enter unlockgate, then map button 1, which is
		// level 2.
		run.Do("wait 4", "key Escape", "key Escape", "tap ButtonPopupAccept", "wait 10", "tap ButtonPopupClose", "wait 1",
			"tap ButtonHUB", "wait 1", "tap ButtonSettings", "wait 1", "type CheatInput unlockgate", "tap ButtonCheat", "wait 2",
			"key Escape", "wait 1", "key Escape", "wait 1", "tap Button_Map(Clone) 1", "wait 1", "tap ButtonStart", "wait 3", "tap ButtonPopupClose");
		Assert.True(Until(run, 5, () => LevelManager.State == LevelState.GAME));
		return run;
	}

	[Fact]
	public void DeathShowsFailScreenContinueSpendsEnergyOrOpensTheStore()
	{
		using (var run = Level2())
		{
			Die(run);
			Assert.True(Until(run, 5, () => LevelManager.State == LevelState.RESULTS_FAIL, r => r.Do("tap ButtonPopupClose")));
			Assert.Contains("[Panel_ResultsFail(Clone)] 1", run.Do("screen"));
			run.Do("tap ButtonContinue", "wait 1");
			// The first continue costs one energy from ENERGY_DEFAULT and puts the rider back on
			// the ground in GAME.
			Assert.Equal(PlayerSaveData.ENERGY_DEFAULT - 1, GameManager.SaveData.Energy);
			Assert.Equal(LevelState.GAME, LevelManager.State);
			Assert.Equal(States.PhysicsState_Ground, Player.State);

			// The purchase's enumerator is run to its end right here. Spending Energy-1 leaves
			// exactly 1.
			var drain = GameManager.SaveData.AttemptPurchase(GameManager.SaveData.Energy - 1, Cost.CostType.Energy, null);
			while (drain.MoveNext()) { }
			Die(run);
			Assert.True(Until(run, 5, () => LevelManager.State == LevelState.RESULTS_FAIL));
			// The fail panel's first field goes from 1 to 2 on the second death.
			Assert.Contains("[Panel_ResultsFail(Clone)] 2", run.Do("screen"));
			Assert.Contains(Localization.Get("PopupEnergyOut"), run.Do("tap ButtonContinue", "screen"));
			run.Do("tap ButtonPopupAccept", "wait 1");
			Assert.Equal(UIManager.HUDState.STORE, UIManager.Instance.StateHUD);
			Assert.Equal(1, GameManager.SaveData.Energy);
			// With 1 energy, continuing opens the out-of-energy popup. Accepting it opens the
			// store, leaving energy at 1 and the level still in RESULTS_FAIL.
			Assert.Equal(LevelState.RESULTS_FAIL, LevelManager.State);
		}
	}

	[Fact]
	public void ScoreWeighsLandingAndMultiplierThatCollectionsRaiseToACapAndABailResets()
	{
		using (var run = Dropped())
		{
			var score = ScoreManager.Instance;
			Assert.Equal(0, score.Score);
			Send(Act.BACKFLIP, 2, Land.PERFECT);
			Send(Act.FRONTFLIP, 1, Land.POOR);
			Send(Act.JUMP, 1);
			// Flip scoring, with JUMP adding nothing: 2×500×2 = 2000 for the perfect backflip of
			// 2, plus 500/2 = 250 for the poor frontflip, gives 2250.
			Assert.Equal(2 * 500 * 2 + 500 / 2, score.Score);
			Send(Act.COLLECT, 2);
			Send(Act.COLLECT, 2);
			Send(Act.COLLECT, 1);
			Send(Act.GRIND, 10);
			Assert.Equal(5f, score.Multiplier);
			// Each collection scores 100 per unit at the multiplier it finds, then raises the
			// multiplier, which stops at 5. Traced: 200 at x1 (now x3), 200×3 at x3 (now x5),
			// 100×5 (x5 stays). The grind then adds 10×10×5. Total: 4050.
			Assert.Equal(2250 + 200 + 200 * 3 + 100 * 5 + 10 * 10 * 5, score.Score);
			Assert.Contains("[Panel_Score(Clone)] " + score.Score.ToString("n0") + " | x5", run.Do("wait 0.5", "screen"));

			// A bail drops the multiplier back to 1, and the HUD follows half a second later.
			Player.StartBail(-Vector3.right);
			Assert.Equal(1f, score.Multiplier);
			Assert.Contains(" | x1", run.Do("wait 0.5", "screen"));
		}
	}

	[Fact]
	public void ChallengeCountsItsActionsToCompletionOnceWhileLimitsFailPastTheirGoal()
	{
		using (var run = Dropped())
		{
			var objective = ObjectiveManager.Instance;
			var sent = Heard<ObjectiveManager.ChallengeObjectiveMessage>();
			var goals = Heard<ObjectiveManager.ScoreObjectiveMessage>();
			// PERFECT_FLIP with a goal of 2, and score goals of 500, 1000 and 9000.
			objective.InitializeObjectives(ObjectiveManager.ChallengeType.PERFECT_FLIP, 2, new[] { 500, 1000, 9000 });
			Send(Act.BACKFLIP, 1, Land.OK);
			Send(Act.BACKFLIP, 1, Land.PERFECT);
			Send(Act.FRONTFLIP, 3, Land.PERFECT);
			Send(Act.FRONTFLIP, 1, Land.PERFECT);
			Send(Act.COLLECT_COIN, 1);
			Send(Act.COLLECT_COIN2, 1);
			// The OK landing doesn't count. The first perfect landing sends false, and the next
			// one reaches the goal and sends true. The last perfect flip sends nothing more.
			Assert.Equal(new[] { false, true }, sent.Select(m => m.ChallengeComplete));
			// The flips' score passes the first two score goals only, giving indices 0 and 1.
			Assert.Equal(new[] { 0, 1 }, goals.Select(m => m.ScoreObjectiveIndex));
			Assert.Equal(6, objective.CoinsCollected);

			objective.InitializeObjectives(ObjectiveManager.ChallengeType.NO_BAIL, 1, new[] { 500, 1000, 9000 });
			// NO_BAIL starts complete. The bail undoes it and sends a false message.
			Assert.True(objective.ChallengeComplete);
			Player.StartBail(-Vector3.right);
			Assert.False(objective.ChallengeComplete);
			Assert.False(sent.Last().ChallengeComplete);

			run.Do("wait 3");
			objective.InitializeObjectives(ObjectiveManager.ChallengeType.NO_TIME, 2, new[] { 500, 1000, 9000 });
			// With this NO_TIME setup, the rider dies within 3 s, and the death carries the
			// NoObjective flag.
			Assert.True(Until(run, 3, () => Player.State == States.PhysicsState_Death));
			Assert.True(Player.IsDeathFlagSet(PlayerPhysics.DeathFlags.NoObjective));
		}
	}
}
