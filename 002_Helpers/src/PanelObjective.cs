/*
 * Shows the level's current challenge during play and holds static helpers that other panels use
 * to turn a challenge into localized description, title, goal and units text. Each challenge maps
 * to a display type (time, score, single or additive), which picks both the label format and the
 * completion animation. ResetObjectives reads the challenge on enable and caches the display type;
 * UpdateChallengeProgress relies on that cached type and, on completion, starts the delayed
 * animation, checkmark effect and sound.
 */
using UnityEngine;
using System.Collections;

public class PanelObjective : _PanelBase
{
	public enum ObjectiveDisplayType
	{
		ADDITIVE,		// Default.
		SCORE,
		SINGLE,
		TIME
	}

	public Animation panelAnim;

	public UILabel labelChallenge;
	public UILabel labelChallengeGoal;
	public UILabel labelChallengeProgress;
	public UILabel labelChallengeProgressTime;
	public UISprite spriteCheckbox;
	public ParticleSystem checkmarkVFX;
	
	/// <summary>
	/// Cached by ResetObjectives and read by every progress update and the completion coroutine.
	/// </summary>
	ObjectiveDisplayType _displayType;





	/// <summary>
	/// With info true the longer explanation key is used; a challenge with no case returns "!!"
	/// plus its name, unlocalized.
	/// </summary>
	public static string GetObjectiveDescription (ObjectiveManager.ChallengeType challenge, bool info = false)
	{
		switch (challenge)
		{
			case ObjectiveManager.ChallengeType.JUMP:				return Localization.Get(info ? "ObjectiveInfoJump"				: "ObjectiveJump");
			case ObjectiveManager.ChallengeType.SLAM:				return Localization.Get(info ? "ObjectiveInfoSlam"				: "ObjectiveSlam");
			case ObjectiveManager.ChallengeType.GRIND:				return Localization.Get(info ? "ObjectiveInfoGrind1"			: "ObjectiveGrind1");
			case ObjectiveManager.ChallengeType.GRIND_UPSIDEDOWN:	return Localization.Get(info ? "ObjectiveInfoGrind2"			: "ObjectiveGrind2");
			case ObjectiveManager.ChallengeType.GRIND_SWITCH:		return Localization.Get(info ? "ObjectiveInfoGrind3"			: "ObjectiveGrind3");
			case ObjectiveManager.ChallengeType.GRIND_SLAM:			return Localization.Get(info ? "ObjectiveInfoGrind4"			: "ObjectiveGrind4");
			
			case ObjectiveManager.ChallengeType.FLIP:				return Localization.Get(info ? "ObjectiveInfoFlip"				: "ObjectiveFlip");
			case ObjectiveManager.ChallengeType.BACKFLIP:			return Localization.Get(info ? "ObjectiveInfoBackflip"			: "ObjectiveBackflip");
			case ObjectiveManager.ChallengeType.FRONTFLIP:			return Localization.Get(info ? "ObjectiveInfoFrontflip"			: "ObjectiveFrontflip");
			case ObjectiveManager.ChallengeType.MULTIFLIP:			return Localization.Get(info ? "ObjectiveInfoMultiflip"			: "ObjectiveMultiflip");
			
			case ObjectiveManager.ChallengeType.DESTROY:			return Localization.Get(info ? "ObjectiveInfoDestroy"			: "ObjectiveDestroy");
			case ObjectiveManager.ChallengeType.DESTROY_SLAM:		return Localization.Get(info ? "ObjectiveInfoDestroySlam"		: "ObjectiveDestroySlam");
			
			case ObjectiveManager.ChallengeType.ENEMY:				return Localization.Get(info ? "ObjectiveInfoEnemy"				: "ObjectiveEnemy");
			case ObjectiveManager.ChallengeType.ENEMY_SLAM:			return Localization.Get(info ? "ObjectiveInfoEnemySlam"			: "ObjectiveEnemySlam");
			case ObjectiveManager.ChallengeType.ENEMY_GRIND:		return Localization.Get(info ? "ObjectiveInfoEnemyGrind"		: "ObjectiveEnemyGrind");
			
			case ObjectiveManager.ChallengeType.COLLECT_COIN:		return Localization.Get(info ? "ObjectiveInfoCollectCoin"		: "ObjectiveCollectCoin");
			case ObjectiveManager.ChallengeType.COLLECT:			return Localization.Get(info ? "ObjectiveInfoCollect"			: "ObjectiveCollect");
			
			case ObjectiveManager.ChallengeType.CLOUD:				return Localization.Get(info ? "ObjectiveInfoCloud"				: "ObjectiveCloud");
			
			case ObjectiveManager.ChallengeType.PERFECT_FLIP:		return Localization.Get(info ? "ObjectiveInfoPerfectFlip"		: "ObjectivePerfectFlip");
			case ObjectiveManager.ChallengeType.PERFECT_FRONTFLIP:	return Localization.Get(info ? "ObjectiveInfoPerfectFrontFlip"	: "ObjectivePerfectFrontFlip");
				
			case ObjectiveManager.ChallengeType.AIR_TIME:			return Localization.Get(info ? "ObjectiveInfoAirTime"			: "ObjectiveAirTime");
			
			case ObjectiveManager.ChallengeType.SCORE:				return Localization.Get(info ? "ObjectiveInfoScore"				: "ObjectiveScore");

			case ObjectiveManager.ChallengeType.NO_BAIL:			return Localization.Get(info ? "ObjectiveInfoNoBail"			: "ObjectiveNoBail");
			case ObjectiveManager.ChallengeType.NO_TIME:			return Localization.Get(info ? "ObjectiveInfoNoTime"			: "ObjectiveNoTime");
			case ObjectiveManager.ChallengeType.NO_JUMP:			return Localization.Get(info ? "ObjectiveInfoNoJump"			: "ObjectiveNoJump");
			
			default:												return "!!" + challenge.ToString();
		}
	}
	
	public static string GetObjectiveTitle (ObjectiveManager.ChallengeType challenge, bool results)
	{
		ObjectiveDisplayType display = GetDisplayType(challenge);

		switch (display)
		{
			// Only SINGLE challenges get a distinct title, and only they change it between results
			// and live display.
			case ObjectiveDisplayType.SINGLE:	{ return Localization.Get(results ? "ObjectiveAmountResult" : "ObjectiveAmountLives");	break; }
			default:							{ return Localization.Get("ObjectiveAmount");											break; }
		}
	}
	
	public static string GetObjectiveGoal (ObjectiveManager.ChallengeType challenge, int progress, int goal, bool results)
	{
		switch (GetDisplayType(challenge))
		{
			// Goal is in seconds, e.g. 125 gives 2 minutes and 5 seconds, shown as "2:05".
			case ObjectiveDisplayType.TIME:		{ return string.Format("{0:0}:{1:00}", Mathf.Floor(goal / 60.0f), (goal % 60.0f));											break; }
			// Score goals are shown in thousands, rounded down: progress 12500 and goal 50000 give
			// "12/50 K" in results, otherwise "50 K".
			case ObjectiveDisplayType.SCORE:	{ return results ? Mathf.Floor(progress / 1000.0f) + "/" + Mathf.Floor(goal / 1000.0f) + " K" : Mathf.Floor(goal / 1000.0f) + " K";	break; }
			case ObjectiveDisplayType.SINGLE:	{ return results ? Localization.Get("ObjectiveAmountSuccess") : goal.ToString();												break; }
			// E.g. a GRIND goal of 30 shows 30 followed by a space and the localized meters unit,
			// while results with progress 12 show "12/30".
			default:							{ return results ? progress + "/" + goal : goal + GetObjectiveUnits(challenge);													break; }
		}
	}

	public static string GetObjectiveUnits (ObjectiveManager.ChallengeType challenge)
	{
		switch (challenge)
		{
			case ObjectiveManager.ChallengeType.GRIND:
			case ObjectiveManager.ChallengeType.GRIND_UPSIDEDOWN:	{ return " " + Localization.Get("UnitsMeters");		break; }

			default:												{ return string.Empty;								break; }
		}
	}
	
	/// <summary>
	/// Only NO_TIME, NO_BAIL and SCORE have their own display type; every other challenge counts up
	/// as ADDITIVE.
	/// </summary>
	public static ObjectiveDisplayType GetDisplayType (ObjectiveManager.ChallengeType challenge)
	{
		switch (challenge)
		{
			case ObjectiveManager.ChallengeType.NO_TIME:	{ return ObjectiveDisplayType.TIME;		break; }
			case ObjectiveManager.ChallengeType.NO_BAIL:	{ return ObjectiveDisplayType.SINGLE;	break; }
			case ObjectiveManager.ChallengeType.SCORE:		{ return ObjectiveDisplayType.SCORE;	break; }
			default:										{ return ObjectiveDisplayType.ADDITIVE;	break; }
		}
	}
	
	public static string GetDisplayAnim (ObjectiveDisplayType display)
	{
		switch (display)
		{
			// SCORE shares the default clip with ADDITIVE; SINGLE and TIME have their own.
			case ObjectiveDisplayType.SCORE:	{ return "PanelObjective_Complete";			break; }
			case ObjectiveDisplayType.SINGLE:	{ return "PanelObjective_Complete_Single";		break; }
			case ObjectiveDisplayType.TIME:		{ return "PanelObjective_Complete_Time";		break; }
			
			default:							{ return "PanelObjective_Complete";				break; }
		}
	}



	/// <summary>
	/// To be called whenever the panel is activated.
	/// </summary>
	/// <param name="instant">Determines whether entry happens immediately ot via an animation.</param>
	public override void PrepareEnablePanel (bool instant)
	{
		ResetObjectives();
		
		// Stops and clears the checkmark particles so a completion effect from an earlier play is
		// not still showing.
		checkmarkVFX.Stop();
		checkmarkVFX.Clear();
	}

	public override void PrepareDisablePanel(bool instant)
	{
		StopAllCoroutines();
	}
	
	
	
	
	void ResetObjectives ()
	{
		ObjectiveManager.ChallengeType type;
		int goal, progress;
		// The out order here is progress then goal.
		ObjectiveManager.Instance.GetObjectives(out type, out progress, out goal);

		_displayType = GetDisplayType(type);
		
		// Samples the completion clip at time 0 to put the panel back in its pre-completion pose.
		panelAnim.gameObject.SampleAnimation(panelAnim[GetDisplayAnim(_displayType)].clip, 0.0f);
		
		labelChallenge.text = GetObjectiveDescription(type);

		switch (_displayType)
		{
			case ObjectiveDisplayType.TIME:
			{
				// Remaining time, floored at zero: goal 90 and progress 25 give 65 seconds, shown
				// as "1:05".
				float t = Mathf.Max(0, goal - progress);
				labelChallengeProgressTime.text = string.Format("{0:0}:{1:00}", Mathf.Floor(t / 60.0f), Mathf.Floor(t % 60.0f));

				// Reset any coroutine timers and values.
				StopCoroutine("DelayedUpdateTimeText");
				// White restores the colour a countdown pulse may have left red.
				labelChallengeProgressTime.color = Color.white;

				break;
			}

			case ObjectiveDisplayType.SCORE:
			{
				labelChallengeProgress.text = ((int)Mathf.Floor(progress / 1000.0f)).ToString();
				labelChallengeGoal.text = ((int)Mathf.Floor(goal / 1000.0f)).ToString() + " K";
				break;
			}

			// SINGLE challenges show no progress numbers.
			case ObjectiveDisplayType.SINGLE:
			{
				break;
			}
			
			default:
			{
				labelChallengeProgress.text = progress.ToString();
				labelChallengeGoal.text = goal.ToString();
				break;
			}
		}
	}



	public void UpdateChallengeProgress (ObjectiveManager.ChallengeType type, float progress, int goal, bool complete)
	{
		switch (_displayType)
		{
			case ObjectiveDisplayType.TIME:
			{
				// Same remaining-time calculation as in ResetObjectives, here from a float
				// progress.
				float t = Mathf.Max(0, goal - progress);

				StopCoroutine("DelayedUpdateTimeText");
				labelChallengeProgressTime.color = Color.white;
				// Each update restarts the pulse, which only flashes when 0 to 10 whole seconds
				// remain; t is truncated to an int first.
				StartCoroutine("DelayedUpdateTimeText", (int)t);
				
				labelChallengeProgressTime.text = string.Format("{0:0}:{1:00}", Mathf.Floor(t / 60.0f), Mathf.Floor(t % 60.0f));

				// TIME and SINGLE return here, so only SCORE and additive updates reach the
				// completion check below.
				return;
			}
			
			case ObjectiveDisplayType.SCORE:
			{
				// When complete a "K" is appended to the thousands count, e.g. 50000 becomes
				// "50K".
				labelChallengeProgress.text = ((int)Mathf.Floor(progress / 1000.0f)).ToString() + (complete ? "K" : string.Empty);
				break;
			}

			case ObjectiveDisplayType.SINGLE:
			{
				return;
			}
			
			default:
			{
				// Fractional progress is truncated, e.g. 12.8 shows as 12.
				labelChallengeProgress.text = ((int)progress).ToString();
				break;
			}
		}
		
		// Check to see if objective is complete.
		if (complete) StartCoroutine("DelayedComplete");
	}
	
	
	
	
	/// <summary>
	/// Plays the completion animation, then after half a second the checkmark effect, and after
	/// another half second the sound.
	/// </summary>
	IEnumerator DelayedComplete ()
	{
		// Animate sprite.
		panelAnim.Play(GetDisplayAnim(_displayType));
		yield return new WaitForSeconds(0.5f);

		// Play checkmark VFX.
		checkmarkVFX.Play();

		yield return new WaitForSeconds(0.5f);
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Mission_Check", false);
	}

	IEnumerator DelayedUpdateTimeText (int time)
	{
		// Outside the last ten seconds the coroutine ends without changing the label.
		if (time <= 10 && time >= 0)
		{
			// Grows the label and turns it red over 0.2 s, then returns both to normal over
			// another 0.2 s.
			TweenScale.Begin(labelChallengeProgressTime.gameObject, 0.2f, Vector3.one * 1.1f);
			TweenColor.Begin(labelChallengeProgressTime.gameObject, 0.2f, Color.red);
	
			yield return new WaitForSeconds(0.2f);
	
			TweenScale.Begin(labelChallengeProgressTime.gameObject, 0.2f, Vector3.one);
			TweenColor.Begin(labelChallengeProgressTime.gameObject, 0.2f, Color.white);
		}
	}
}
