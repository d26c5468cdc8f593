namespace Welderix.Social
{
	/// <summary>
	/// Starts the game services sign-in silently at launch; AchievementManager reads the signed-in
	/// state when it reports or shows its panels.
	/// </summary>
	public static class SocialManager
	{
		public static void Initialize()
		{
			Prime31.PlayGameServices.attemptSilentAuthentication();
		}
	}
}
