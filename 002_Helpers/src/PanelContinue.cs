/// <summary>
/// A panel with no behaviour beyond what _PanelBase gives it.
/// </summary>
public class PanelContinue : _PanelBase
{
    public PanelContinue()
	{
	}
}
