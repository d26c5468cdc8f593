/*
 * Runs the end-of-level results screen. When the panel is prepared, UpdateLevelProgress reads the
 * score and the three badge thresholds from ObjectiveManager, records analytics, updates saved
 * level stats, grants coins and saves locally. It then starts the DisplayScore coroutine, which
 * counts the score up frame by frame. As each threshold is passed, CheckBadgeProgress lights a
 * badge and shows its coin bonus. A touch during the count-up runs SkipDisplayScore, which stops
 * the coroutines and jumps straight to the final badges and totals. prevBadges is shared by these
 * steps, so only badges new since the last save show coins.
 */
using System.Collections;
using UnityEngine;

public class PanelResults : _PanelBase
{
	/// <summary>
	/// Per-badge coin bonuses shown on screen. Added up they match the cumulative totals used in
	/// UpdateLevelProgress: 200 for one badge, 200+250=450 for two, and 450+300=750 for three.
	/// </summary>
	public const int BADGE_CURRENCY_1 = 200;

	public const int BADGE_CURRENCY_2 = 250;

	public const int BADGE_CURRENCY_3 = 300;

	public const int BADGE_CURRENCY_HARD = 1;

	public const float TIME_CONNECT = 0f;

	public Animation animBase;

	public UILabel labelScore;

	public UILabel[] labelCoins;

	public UILabel[] labelScoreThresholds;

	public UISprite[] spriteCoins;

	public UISprite[] spriteBadges;

	public ParticleSystem badgeUnlockVFX;

	/// <summary>
	/// Filled by ObjectiveManager.GetResults and read by index 0..2, from the lowest threshold to
	/// the highest, by every badge loop here.
	/// </summary>
	private int[] scoreThresholds = new int[3];

	private int score;

	/// <summary>
	/// Badge count saved for this level before this run. It is compared as prevBadges - 1 against
	/// 0-based badge indices, so badge i counts as new only when i &gt;= prevBadges.
	/// </summary>
	private int prevBadges;

	private int coinsCollected;

	private int coinsEarned;

	private int gemsEarned;

	private bool skipScore;

	public override void InitializePanel()
	{
		// Each badge's clips get their own animation layer (1 to 3), so a later badge's queued
		// entry or complete clip blends over the earlier ones instead of replacing them.
		animBase["PanelResults_Badge_Entry_1"].layer = 1;
		animBase["PanelResults_Badge_Entry_2"].layer = 2;
		animBase["PanelResults_Badge_Entry_3"].layer = 3;
		animBase["PanelResults_Badge_Complete_01"].layer = 1;
		animBase["PanelResults_Badge_Complete_02"].layer = 2;
		animBase["PanelResults_Badge_Complete_03"].layer = 3;
	}

	public override void PrepareEnablePanel(bool instant)
	{
		animBase.Stop();
		// Posing the object at frame 0 of the entry clip hides the panel contents until
		// DisplayScore plays that clip.
		animBase.gameObject.SampleAnimation(animBase["PanelResults_Entry"].clip, 0f);
		UpdateLevelProgress();
		// Coin labels and sprites start hidden and at full alpha. CheckBadgeProgress or
		// SkipDisplayScore re-enables the ones for new badges, and DelayedHideCoins later fades
		// them.
		UILabel[] coinLabels = labelCoins;
		foreach (UILabel label in coinLabels)
		{
			label.alpha = 1f;
			label.text = string.Empty;
			label.enabled = false;
		}
		UISprite[] coinSprites = spriteCoins;
		foreach (UISprite sprite in coinSprites)
		{
			sprite.alpha = 1f;
			sprite.enabled = false;
		}
	}

	public override void PrepareDisablePanel(bool instant)
	{
		if (!instant)
		{
			animBase.Play("PanelResults_Exit", PlayMode.StopAll);
		}
	}

	private void UpdateLevelProgress()
	{
		int currentLevelIndex = GameManager.PersistentData.CurrentLevelIndex;
		int currentWorldIndex = GameManager.PersistentData.CurrentWorldIndex;
		int levelNum = GameManager.PersistentData.GetLevelNum(currentWorldIndex, currentLevelIndex);
		ObjectiveManager.Instance.GetResults(ref scoreThresholds, ref score);
		// A level number of -1 skips all saving, analytics and granting. Only the badge sprites
		// and the count-up run, using whatever prevBadges already holds.
		if (levelNum != -1)
		{
			bool alreadyComplete = false;
			UIManager.Instance.ShowConnecting(true);
			if (GameManager.SaveData.LevelData.ContainsKey(levelNum))
			{
				LevelSaveData levelSaveData = GameManager.SaveData.LevelData[levelNum];
				if (levelSaveData.Complete)
				{
					alreadyComplete = true;
				}
			}
			if (!alreadyComplete)
			{
				// When the current level index equals the world's LevelTotal, the map is told a
				// whole world was completed instead of a single level. This only happens on the
				// first completion.
				bool isLastLevel = currentLevelIndex == GameManager.PersistentData.WorldData[currentWorldIndex].LevelTotal;
				if (isLastLevel)
				{
					GameManager.PersistentData.MapProgressState = UIMapManager.MapProgressState.COMPLETE_WORLD;
				}
				else
				{
					GameManager.PersistentData.MapProgressState = UIMapManager.MapProgressState.COMPLETE_LEVEL;
				}
			}
			// A missing save entry counts as zero badges. prevCurrency is the cumulative bonus
			// already paid for those badges.
			prevBadges = ((!GameManager.SaveData.LevelData.ContainsKey(levelNum)) ? 0 : GameManager.SaveData.LevelData[levelNum].BadgeCount);
			int prevCurrency = 0;
			switch (prevBadges)
			{
			case 3:
				prevCurrency = 750;
				break;
			case 2:
				prevCurrency = 450;
				break;
			case 1:
				prevCurrency = 200;
				break;
			}
			int badgesEarned = 0;
			int currencyEarned = 0;
			// Thresholds are checked from highest to lowest, so the best badge tier reached wins.
			if (score >= scoreThresholds[2])
			{
				currencyEarned = 750;
				badgesEarned = 3;
			}
			else if (score >= scoreThresholds[1])
			{
				currencyEarned = 450;
				badgesEarned = 2;
			}
			else if (score >= scoreThresholds[0])
			{
				currencyEarned = 200;
				badgesEarned = 1;
			}
			gemsEarned = 0;
			if (!alreadyComplete)
			{
				AnalyticsManager.RecordEvent(true, "Level Complete", "Level Num", levelNum.ToString());
			}
			bool isAttributeNumber = true;
			// Pads single-digit level numbers to two digits, e.g. level 7 gives "Level 07
			// Complete" and level 12 gives "Level 12 Complete".
			string eventName = "Level " + ((levelNum >= 10) ? levelNum.ToString() : ("0" + levelNum)) + " Complete";
			string[] attributes = new string[8]
			{
				"Continues",
				PlayerController.Instance.playerPhysics.CurrentContinue.ToString(),
				"Gadget",
				GameManager.PersistentData.CurrentGadget.ToString(),
				"Gadget Level",
				GameManager.SaveData.GetGadgetLevel(GameManager.PersistentData.CurrentGadget).ToString(),
				"Score",
				AnalyticsManager.GetScoreThreshold(score)
			};
			AnalyticsManager.RecordEvent(isAttributeNumber, eventName, attributes);
			AnalyticsManager.FlushAllEvents();
			GameManager.SaveData.AddTempNotifications();
			// The stats are saved before coinsEarned is worked out, but prevBadges was already
			// read above, so the difference still uses the old badge count.
			GameManager.SaveData.SetStatDataForLevel(levelNum, score, badgesEarned, true);
			ScoreManager.Instance.UpdateStats();
			GameManager.SaveData.UpdateAllAchievements(true);
			coinsCollected = ObjectiveManager.Instance.CoinsCollected;
			// Only the increase in badge bonus is paid. For example, with 1 previous badge (200)
			// and 3 now (750), the player gets 550, which is 250+300. Replaying with fewer badges
			// gives 0 because of the Max.
			coinsEarned = Mathf.Max(currencyEarned - prevCurrency, 0);
			if (gemsEarned > 0)
			{
				GameManager.SaveData.Grant(gemsEarned, Cost.CostType.CurrencyHard, "grant");
			}
			// Coins picked up in the level and the new badge bonus are granted together as soft
			// currency.
			GameManager.SaveData.Grant(coinsCollected + coinsEarned, Cost.CostType.CurrencySoft, "grant");
			GameManager.SaveData.SaveLocal();
			UIManager.Instance.ShowConnecting(false);
		}
		bool incomplete = false;
		for (int j = 0; j < 3; j++)
		{
			// Shows only the badges held before this run as earned. For example, with prevBadges
			// 2, indices 0 and 1 are earned and index 2 is incomplete until the count-up reaches
			// it.
			incomplete = j > prevBadges - 1;
			spriteBadges[j].spriteName = ((!incomplete) ? "UI_Badge_Earned_0" : "UI_Badge_Incomplete_0") + (j + 1);
			labelScoreThresholds[j].text = $"{scoreThresholds[j]:n0}";
		}
		UIManager.Instance.AttemptHUDTransition(UIManager.HUDState.RESULTS_SCORE);
		StartCoroutine(DisplayScore(scoreThresholds, score));
	}

	private IEnumerator DisplayScore(int[] thresholds, int score)
	{
		int displayedScore = 0;
		int thresholdIndex = 0;
		// The count-up step is 0.5% of the score, with a minimum of 1. For example, a score of
		// 12,345 steps by 61 per frame (about 203 frames), while a score of 100 steps by 1.
		int stepVal = Mathf.Max(1, (int)((float)Mathf.Abs(score) * 0.005f));
		labelScore.text = "0";
		PanelCurrency.OnSoftCurrencyEarned(coinsEarned + coinsCollected);
		PanelCurrency.OnSoftCurrencyAdded(coinsCollected, false, false);
		animBase.Play("PanelResults_Entry", PlayMode.StopAll);
		yield return new WaitForSeconds(0.5f);
		// Started by name so that the StopCoroutine call with the same string below can end the
		// touch-to-skip listener once the tally is done.
		StartCoroutine("AllowDisplayScoreSkip");
		animBase.Play("PanelResults_ScoreBox_CalculatingPoints");
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_UNIQUE, "TallyLoop", true);
		while (displayedScore < score)
		{
			// Min clamps the last step so the label ends exactly on the score.
			displayedScore = Mathf.Min(displayedScore + stepVal, score);
			labelScore.text = $"{displayedScore:n0}";
			CheckBadgeProgress(ref thresholdIndex, thresholds, displayedScore);
			yield return 0;
		}
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_UNIQUE, "TallyStop");
		animBase.Play("PanelResults_ScoreBox_CalculatingPoints_Stop");
		// thresholdIndex is the number of badges reached during the count-up (0 to 3), and it
		// picks the matching complete clip and sound.
		if (thresholdIndex > 0)
		{
			yield return new WaitForSeconds(0.5f);
			animBase.CrossFade("PanelResults_Badge_Complete_0" + Mathf.Min(thresholdIndex, 3), 0.2f);
			animBase.PlayQueued("PanelResults_Badge_Complete_0" + Mathf.Min(thresholdIndex, 3) + "_Idle");
			switch (thresholdIndex)
			{
			case 1:
				AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Badge_Min");
				break;
			case 2:
				AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Badge");
				break;
			case 3:
				AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Badge_Max");
				break;
			}
		}
		yield return new WaitForSeconds(1f);
		StopCoroutine("AllowDisplayScoreSkip");
		UIManager.Instance.AttemptHUDTransition(UIManager.HUDState.RESULTS_COMPLETE);
		PanelCurrency.OnSoftCurrencyAdded(0, true, false);
		StartCoroutine("DelayedHideCoins", 0f);
	}

	/// <summary>
	/// Polls every frame for any touch. When it sees one, it hands control to SkipDisplayScore.
	/// </summary>
	private IEnumerator AllowDisplayScoreSkip()
	{
		bool skip = false;
		while (!skip)
		{
			if (Input.touchCount > 0)
			{
				skip = true;
			}
			yield return 0;
		}
		SkipDisplayScore();
	}

	private IEnumerator DelayedHideCoins(float delay)
	{
		yield return new WaitForSeconds(delay);
		float timer = 0.5f;
		// The rate is 2 alpha per second, so coin labels and sprites fade from 1 to about 0 over
		// 0.5 seconds.
		float alphaRate = 1f / timer;
		float rate = 0f;
		while (timer > 0f)
		{
			rate = alphaRate * Time.deltaTime;
			timer -= Time.deltaTime;
			UILabel[] coinLabels = labelCoins;
			foreach (UILabel label in coinLabels)
			{
				label.alpha -= rate;
			}
			UISprite[] coinSprites = spriteCoins;
			foreach (UISprite sprite in coinSprites)
			{
				sprite.alpha -= rate;
			}
			yield return 0;
		}
	}

	private void SkipDisplayScore()
	{
		// Stops the DisplayScore tally and any other running coroutine, so the final state can be
		// set here directly.
		StopAllCoroutines();
		int index = 0;
		int badgeCount = 0;
		for (index = 0; index < 3; index++)
		{
			if (score >= scoreThresholds[index])
			{
				spriteBadges[index].spriteName = "UI_Badge_Earned_0" + (index + 1);
				labelScoreThresholds[index].text = string.Empty;
				badgeCount++;
				// Badges already held before this run stay lit but show no coin bonus.
				if (index <= prevBadges - 1)
				{
					continue;
				}
				int currency = 0;
				switch (index)
				{
				case 0:
					currency = BADGE_CURRENCY_1;
					break;
				case 1:
					currency = BADGE_CURRENCY_2;
					break;
				case 2:
					currency = BADGE_CURRENCY_3;
					break;
				}
				labelCoins[index].enabled = true;
				spriteCoins[index].enabled = true;
				labelCoins[index].text = currency.ToString();
				PanelCurrency.OnSoftCurrencyAdded(currency, false, false);
			}
		}
		labelScore.text = $"{score:n0}";
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_UNIQUE, "TallyStop");
		AudioManager.Instance.StopAudio(AudioManager.SourceType.USERINTERFACE);
		animBase.Play("PanelResults_ScoreBox_CalculatingPoints_Stop", PlayMode.StopAll);
		if (badgeCount > 0)
		{
			// Poses the badge at the last frame of its complete clip, so it looks finished without
			// replaying, then loops the idle clip.
			animBase.gameObject.SampleAnimation(animBase["PanelResults_Badge_Complete_0" + badgeCount].clip, animBase["PanelResults_Badge_Complete_0" + badgeCount].length);
			animBase.Play("PanelResults_Badge_Complete_0" + badgeCount + "_Idle", PlayMode.StopAll);
		}
		else
		{
			animBase.Stop();
		}
		// Reports the whole coin total at once, because the skip may have interrupted the
		// per-badge additions.
		PanelCurrency.OnSoftCurrencyAdded(coinsEarned + coinsCollected, true, true);
		UIManager.Instance.AttemptHUDTransition(UIManager.HUDState.RESULTS_COMPLETE);
		StartCoroutine("DelayedHideCoins", 2f);
	}

	private void CheckBadgeProgress(ref int thresholdIndex, int[] thresholds, int score)
	{
		// Returns without advancing when all three badges are done or the next threshold is not
		// yet reached, so at most one badge is awarded per call.
		if (thresholdIndex >= thresholds.Length || score < thresholds[thresholdIndex])
		{
			return;
		}
		spriteBadges[thresholdIndex].spriteName = "UI_Badge_Earned_0" + (thresholdIndex + 1);
		Vector3 localPosition = spriteBadges[thresholdIndex].cachedTransform.localPosition;
		localPosition.z = -10f;
		badgeUnlockVFX.transform.localPosition = localPosition;
		badgeUnlockVFX.Play();
		// Coin bonus labels show only for badges that are new beyond prevBadges, matching what was
		// granted in UpdateLevelProgress.
		if (thresholdIndex > prevBadges - 1)
		{
			spriteCoins[thresholdIndex].enabled = true;
			labelCoins[thresholdIndex].enabled = true;
			if (thresholdIndex == 0)
			{
				labelCoins[thresholdIndex].text = "200";
				PanelCurrency.OnSoftCurrencyAdded(BADGE_CURRENCY_1, false, false);
			}
			else if (thresholdIndex == 1)
			{
				labelCoins[thresholdIndex].text = "250";
				PanelCurrency.OnSoftCurrencyAdded(BADGE_CURRENCY_2, false, false);
			}
			else
			{
				labelCoins[thresholdIndex].text = "300";
				PanelCurrency.OnSoftCurrencyAdded(BADGE_CURRENCY_3, false, false);
			}
		}
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Bonus_" + (thresholdIndex + 1));
		labelScoreThresholds[thresholdIndex].text = string.Empty;
		// Queued on the badge's own layer (set in InitializePanel) so several entries can stack in
		// one tally.
		animBase.PlayQueued("PanelResults_Badge_Entry_" + (thresholdIndex + 1));
		thresholdIndex++;
	}
}
