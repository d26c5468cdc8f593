namespace Welderix.Social
{
	/// <summary>
	/// The social marketing services have nothing to set up here. Game services sign-in is left to
	/// AchievementManager (the map's first AuthenticateUser), which then sends the stats queued
	/// while signed out.
	/// </summary>
	public static class SocialManager
	{
		public static void Initialize()
		{
		}
	}
}
