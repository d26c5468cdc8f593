// Stand-in for the social-marketing service set-up that GameManager calls at launch (Welderix.Social.SocialManager): there is no service to set up, so it does nothing.
namespace Welderix.Social
{
	/// <summary>
	/// Game services sign-in is left to AchievementManager (the map's first AuthenticateUser), which
	/// then sends the stats queued while signed out.
	/// </summary>
	public static class SocialManager
	{
		public static void Initialize()
		{
		}
	}
}
