/// <summary>
/// Totals that complete the tiered achievements; ACH_TOTAL_GADGET is indexed by gadget
/// (PlayerPhysics.ItemFlags).
/// </summary>
public static class AchievementList
{
	public static readonly int[] ACH_TOTAL_FLIP = { 100, 500, 2000 };
	public static readonly int[] ACH_TOTAL_GRIND = { 50, 250, 1000 };
	public static readonly int[] ACH_TOTAL_ENEMY = { 25, 100, 500 };
	public static readonly int[] ACH_TOTAL_CLOUD = { 10, 50, 200 };
	public static readonly int[] ACH_TOTAL_GADGET = { 50, 50, 50, 50, 50, 50, 50, 50, 50 };
}
