/// <summary>
/// One stat bar of a gadget: levels[n] is the 0..1 fill at gadget level n+1.
/// </summary>
public class GadgetStat
{
	public float[] levels;

	public GadgetStat(float[] levels)
	{
		this.levels = levels;
	}
}
