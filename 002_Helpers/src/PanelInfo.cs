/*
 * Fills an info panel with the three stored scores and the current challenge's description, title
 * and goal, all read from ObjectiveManager when the panel is enabled. The challenge is kept in
 * _challenge so the info button can later show its longer explanation in a popup.
 */
using UnityEngine;

public class PanelInfo : _PanelBase
{
	public Animation panelAnim;

	public UILabel labelChallengeDesc;
	public UILabel labelChallengeTitle;
	public UILabel labelChallengeAmount;
	
	public UILabel[] labelScores;
	
	/// <summary>
	/// Set on each enable and read by OnButton_Info, so it reflects the challenge as of the last
	/// enable.
	/// </summary>
	ObjectiveManager.ChallengeType _challenge;





	/// <summary>
	/// To be called whenever the panel is activated.
	/// </summary>
	/// <param name="instant">Determines whether entry happens immediately ot via an animation.</param>
	public override void PrepareEnablePanel (bool instant)
	{
		int[] scores = new int[3];
		int score = 0;
		int progress = 0;
		int goal = 0;
		
		ObjectiveManager.Instance.GetObjectives(out _challenge, out progress, out goal);
		ObjectiveManager.Instance.GetResults(ref scores, ref score);
		
		for (int i = 0; i < 3; i++)
		{
			labelScores[i].text = string.Format("{0:n0}", scores[i]);
		}
		
		labelChallengeDesc.text = PanelObjective.GetObjectiveDescription(_challenge, false);
		labelChallengeTitle.text = PanelObjective.GetObjectiveTitle(_challenge, false);
		// Progress -1 with results false builds only the goal text, e.g. a SCORE goal of 12000
		// gives "12 K".
		labelChallengeAmount.text = PanelObjective.GetObjectiveGoal(_challenge, -1, goal, false);

		// Determine entry type.
		if (!instant) panelAnim.Play("PanelInfo_Entry");
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Transition", false);
	}

	public override void PrepareDisablePanel (bool instant)
	{
		// Determine exit type.
		if (!instant) panelAnim.Play("PanelInfo_Exit");
	}



	void OnButton_Info ()
	{
		if (InTransition) return;
		
		UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, PanelObjective.GetObjectiveDescription(_challenge, false), PanelObjective.GetObjectiveDescription(_challenge, true));
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Gadget_Info", false);
	}
}
