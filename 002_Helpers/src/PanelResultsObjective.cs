/*
 * Shows the level objective result. PrepareEnablePanel fills the challenge title, description and
 * progress from ObjectiveManager and plays the entry. EnablePanel then runs DisplayResults, which
 * stamps success or failure with matching colour, effects and sounds. After a fixed delay it moves
 * the HUD to the save-results state on success or reports an objective failure to LevelManager.
 */
using System.Collections;
using UnityEngine;

public class PanelResultsObjective : _PanelBase
{
	public Animation animBase;

	public UILabel labelChallengeDesc;

	public UILabel labelChallengeTitle;

	public UILabel labelChallengeProgress;

	public UILabel labelChallengeResult;

	public UISprite spriteStampLeft;

	public UISprite spriteStampRight;

	public ParticleSystem missionCompleteVFX;

	public ParticleSystem missionIncompleteVFX;

	public override void PrepareEnablePanel(bool instant)
	{
		int numObjectives = 0;
		int progress = 0;
		// Stopping and clearing both effects removes particles left from an earlier showing.
		missionCompleteVFX.Stop();
		missionCompleteVFX.Clear();
		missionIncompleteVFX.Stop();
		missionIncompleteVFX.Clear();
		ObjectiveManager.ChallengeType challengeType;
		ObjectiveManager.Instance.GetObjectives(out challengeType, out numObjectives, out progress);
		labelChallengeDesc.text = PanelObjective.GetObjectiveDescription(challengeType, false);
		labelChallengeTitle.text = PanelObjective.GetObjectiveTitle(challengeType, true);
		labelChallengeProgress.text = PanelObjective.GetObjectiveGoal(challengeType, numObjectives, progress, true);
		if (!instant)
		{
			animBase.Play("PanelResultsObjective_Entry", PlayMode.StopAll);
		}
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Transition");
	}

	public override void EnablePanel()
	{
		// A level with no objective is treated as a completed challenge.
		bool challengeComplete = ObjectiveManager.Instance.ChallengeComplete || ObjectiveManager.Instance.NoObjective;
		StartCoroutine("DisplayResults", challengeComplete);
	}

	public override void PrepareDisablePanel(bool instant)
	{
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Transition");
		if (!instant)
		{
			animBase.Play("PanelResultsObjective_Exit", PlayMode.StopAll);
		}
	}

	private IEnumerator DisplayResults(bool challengeComplete)
	{
		// One colour is shared by the result label and both stamp sprites: the first colour for
		// failure and the second for success.
		Color stampColor = (!challengeComplete) ? new Color(0.695f, 0.08f, 0.08f, 1f) : new Color(0.054f, 0.492f, 0.902f, 1f);
		labelChallengeResult.color = stampColor;
		labelChallengeResult.text = Localization.Get((!challengeComplete) ? "ObjectiveFailed" : "ObjectiveSuccess");
		spriteStampLeft.color = stampColor;
		spriteStampRight.color = stampColor;
		animBase.Play("PanelResultsObjective_Stamp", PlayMode.StopAll);
		// Both branches wait 0.75 seconds in total before the win or fail sound, so the stamp
		// timing is the same either way.
		if (challengeComplete)
		{
			missionCompleteVFX.Play();
			yield return new WaitForSeconds(0.25f);
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Checkmark");
			yield return new WaitForSeconds(0.5f);
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Mission_Win");
		}
		else
		{
			missionIncompleteVFX.Play();
			yield return new WaitForSeconds(0.75f);
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Mission_Fail");
		}
		// The HUD transition or failure report comes 1.2 seconds after the sound.
		yield return new WaitForSeconds(1.2f);
		if (challengeComplete)
		{
			UIManager.Instance.AttemptHUDTransition(UIManager.HUDState.RESULTS_SAVE);
		}
		else
		{
			LevelManager.Instance.AttemptLevelFailObjective();
		}
	}
}
