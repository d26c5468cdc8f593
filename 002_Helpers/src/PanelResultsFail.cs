/*
 * Shows the level-failed panel and, when the level allows a revive, offers a continue paid in
 * energy. PrepareEnablePanel works out the cost from how many continues were already used, and
 * EnablePanel plays the stamp. The continue button runs a purchase coroutine through SaveData. On
 * success the level continues, and on failure an out-of-energy popup can open the energy store.
 */
using System.Collections;
using UnityEngine;

public class PanelResultsFail : _PanelBase
{
	public const int COST_CONTINUE = 1;

	public const int COST_MAX = 999;

	public Animation panelAnim;

	public Transform stampObjs;

	public UILabel labelLevel;

	public UILabel labelEnergy;

	public UILabel labelEnergyTitle;

	public UISprite spriteBackground;

	private int continueCost;

	public override void InitializePanel()
	{
		// Adds 10 units to the screen size in each direction so the background covers the edges.
		spriteBackground.width = (int)UIManager.RelativeSize.x + 10;
		spriteBackground.height = (int)UIManager.RelativeSize.y + 10;
		spriteBackground = null;
	}

	public override void PrepareEnablePanel(bool instant)
	{
		Vector3 localPosition = stampObjs.localPosition;
		if (LevelManager.Instance.CanRevive)
		{
			// The stamp sits higher when the continue offer is visible and lower when that group
			// is hidden.
			localPosition.y = 95f;
			labelEnergyTitle.cachedTransform.parent.gameObject.SetActive(true);
			// The cost doubles with each continue used and is capped at 999. For example, 0
			// continues cost 1, 3 cost 8, and 10 would be 1024 but is capped to 999.
			continueCost = (int)Mathf.Min(Mathf.Pow(2f, PlayerController.Instance.playerPhysics.CurrentContinue) * 1f, 999f);
			labelEnergy.text = continueCost.ToString();
		}
		else
		{
			localPosition.y = 28f;
			labelEnergyTitle.cachedTransform.parent.gameObject.SetActive(false);
		}
		stampObjs.localPosition = localPosition;
		if (!instant)
		{
			// Resets the stamp to its first frame so EnablePanel plays it from the start.
			panelAnim.gameObject.SampleAnimation(panelAnim["PanelResultsFail_Stamp"].clip, 0f);
			panelAnim.Stop();
		}
	}

	public override void EnablePanel()
	{
		panelAnim.Play("PanelResultsFail_Stamp");
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Mission_Fail");
	}

	private void AttemptContinue()
	{
		UIManager.Instance.ShowConnecting(true);
		StartCoroutine(BeginAttemptContinue());
	}

	private IEnumerator BeginAttemptContinue(bool auto = false)
	{
		// A purchase already in progress blocks a second one, and the connecting indicator shown
		// by AttemptContinue is left on here.
		if (GameManager.SaveData.bTransaction)
		{
			Debug.LogWarning("Cannot purchase continue, transaction already occuring...");
		}
		else
		{
			yield return StartCoroutine(GameManager.SaveData.AttemptPurchase(continueCost, Cost.CostType.Energy, delegate(bool success)
			{
				if (success)
				{
					// Ends any countdown coroutines of these names before continuing the level.
					StopCoroutine("ContinueCountdown");
					StopCoroutine("DelayedContinue");
					GameManager.SaveData.Save();
					AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Purchase");
					LevelManager.Instance.AttemptLevelContinue();
					UIManager.Instance.ShowConnecting(false);
				}
				else
				{
					UIManager.Instance.ShowConnecting(false);
					UIManager.Instance.ShowPopup(PanelPopup.PopupType.ENERGY, "PopupEnergyTitle", "PopupEnergyOut", OnPopup_Energy);
				}
			}));
		}
	}

	private void OnPopup_Energy(bool success)
	{
		if (success)
		{
			UIManager.Instance.ShowStore(Cost.CostType.Energy);
		}
	}

	private void OnButton_Continue()
	{
		if (!base.InTransition)
		{
			AttemptContinue();
		}
	}
}
