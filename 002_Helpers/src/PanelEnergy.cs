/// <summary>
/// Shows the saved energy count, capped as "999+", and refreshes it on enable or through
/// UpdateEnergy. Its button opens the energy store unless the panel is in transition.
/// </summary>
public class PanelEnergy : _PanelBase
{
    public const int DISPLAY_MAX = 999;


	public UILabel labelEnergy;


	public override void PrepareEnablePanel(bool instant)
	{
		UpdateEnergy();
	}

	public void UpdateEnergy()
	{
        int totalAmt = GameManager.SaveData.Energy;

		labelEnergy.text = totalAmt > DISPLAY_MAX ? DISPLAY_MAX + "+" : GameManager.SaveData.Energy.ToString();
	}

	private void OnButton_Store()
	{
        if (InTransition)
        {
			return;
        }

        AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm");

        UIManager.Instance.ShowStore(Cost.CostType.Energy);
	}
}
