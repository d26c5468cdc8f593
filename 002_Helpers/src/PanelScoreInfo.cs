/*
 * Shows a short line naming the trick just scored and the points it added. GetScoreInfo maps an
 * action and landing quality to a localization key. DisplayScoreInfo builds the text and restarts
 * DelayedDisplayScore, which holds the label fully visible for 1.5 seconds and then fades it out
 * over 0.25 seconds.
 */
using System.Collections;
using UnityEngine;

public class PanelScoreInfo : _PanelBase
{
	private const float TIME_SCORE_ADD = 1.5f;

	private const float TIME_SCORE_FADE = 0.25f;

	public Animation animBase;

	public UILabel labelInfo;

	/// <summary>
	/// Returns a localization key, not display text. Landing quality only changes the key for
	/// flips. Any action not listed returns "!!" plus the enum name.
	/// </summary>
	public string GetScoreInfo(PlayerPhysics.ActionType action, PlayerPhysics.LandType land)
	{
		switch (action)
		{
		case PlayerPhysics.ActionType.BACKFLIP:
			switch (land)
			{
			case PlayerPhysics.LandType.POOR:
				return "ScoreInfoBackflipPoor";
			case PlayerPhysics.LandType.PERFECT:
				return "ScoreInfoBackflipPerfect";
			default:
				return "ScoreInfoBackflip";
			}
		case PlayerPhysics.ActionType.FRONTFLIP:
			switch (land)
			{
			case PlayerPhysics.LandType.PERFECT:
				return "ScoreInfoFrontflipPerfect";
			case PlayerPhysics.LandType.POOR:
				return "ScoreInfoFrontflipPoor";
			default:
				return "ScoreInfoFrontflip";
			}
		case PlayerPhysics.ActionType.GRIND:
			return "ScoreInfoGrind1";
		case PlayerPhysics.ActionType.GRIND_UPSIDEDOWN:
			return "ScoreInfoGrind2";
		case PlayerPhysics.ActionType.DESTROY:
		case PlayerPhysics.ActionType.DESTROY_SLAM:
			return "ScoreInfoDestroy";
		case PlayerPhysics.ActionType.ENEMY:
		case PlayerPhysics.ActionType.ENEMY_SLAM:
			return "ScoreInfoEnemy";
		case PlayerPhysics.ActionType.ENEMY_GRIND:
		case PlayerPhysics.ActionType.ENEMY_GRIND_SLAM:
			return "ScoreInfoEnemyGrind";
		case PlayerPhysics.ActionType.COLLECT_COIN:
		case PlayerPhysics.ActionType.COLLECT_COIN2:
			return "ScoreInfoCollectCoin";
		case PlayerPhysics.ActionType.COLLECT:
			return "ScoreInfoCollect";
		case PlayerPhysics.ActionType.CLOUD:
			return "ScoreInfoCloud";
		default:
			return "!!" + action;
		}
	}

	public override void PrepareEnablePanel(bool instant)
	{
		labelInfo.alpha = 0f;
		labelInfo.text = string.Empty;
	}

	public void DisplayScoreInfo(PlayerPhysics.ActionType action, PlayerPhysics.LandType land, int scoreAdd, int actionAmt)
	{
		animBase.CrossFade("PanelScoreInfo_Pulse", 0.05f);
		switch (action)
		{
		case PlayerPhysics.ActionType.BACKFLIP:
		case PlayerPhysics.ActionType.FRONTFLIP:
			// With the gold board active, the points are wrapped in an NGUI colour tag [FFD700] so
			// they appear gold.
			if (PlayerController.Instance.playerPhysics.ActiveGadgetType == PlayerPhysics.ItemFlags.GoldBoard)
			{
				// Flips also show their count, e.g. a flip key then "  x3   +   1,200".
				labelInfo.text = Localization.Get(GetScoreInfo(action, land)) + "  x" + actionAmt + "   +   [FFD700]" + $"{scoreAdd:n0}";
			}
			else
			{
				labelInfo.text = Localization.Get(GetScoreInfo(action, land)) + "  x" + actionAmt + "   +   " + $"{scoreAdd:n0}";
			}
			break;
		default:
			if (PlayerController.Instance.playerPhysics.ActiveGadgetType == PlayerPhysics.ItemFlags.GoldBoard)
			{
				labelInfo.text = Localization.Get(GetScoreInfo(action, land)) + "   +   [FFD700]" + $"{scoreAdd:n0}";
			}
			else
			{
				labelInfo.text = Localization.Get(GetScoreInfo(action, land)) + "   +   " + $"{scoreAdd:n0}";
			}
			break;
		}
		// Each new score event restarts the hold-and-fade timer, so the label stays visible during
		// a chain of actions.
		StopAllCoroutines();
		StartCoroutine("DelayedDisplayScore");
	}

	private IEnumerator DelayedDisplayScore()
	{
		float labelTimer = TIME_SCORE_ADD;
		labelInfo.alpha = 1f;
		while (labelTimer > 0f)
		{
			labelTimer -= Time.deltaTime;
			yield return 0;
		}
		labelTimer = TIME_SCORE_FADE;
		// The fade rate is 4 alpha per second, so alpha drops from 1 to about 0 in 0.25 seconds.
		float alphaRate = 1f / labelTimer;
		while (labelTimer > 0f)
		{
			float deltaTime = Time.deltaTime;
			labelTimer -= deltaTime;
			labelInfo.alpha -= alphaRate * deltaTime;
			yield return 0;
		}
	}
}
