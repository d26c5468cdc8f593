// Stand-in for the Google Play Game Services plugin (PlayGameServices, GPGManager, GPGPlayerInfo, GPGAchievementMetadata):
// signs in a local player and records unlocked achievements and submitted scores; the show calls log.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class GPGPlayerInfo
	{
		public string playerId;
		public string name;
		public string avatarUrl;

		public override string ToString()
		{
			return "GPGPlayerInfo: " + playerId + ", " + name;
		}
	}

	public class GPGAchievementMetadata
	{
	}

	#pragma warning disable CS0067 // the local player always signs in and has no profile image
	public static class GPGManager
	{
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;
		public static event Action<string> profileImageLoadedAtPathEvent;

		internal static void AuthenticationSucceeded(string playerId) { authenticationSucceededEvent?.Invoke(playerId); }
	}
	#pragma warning restore CS0067

	public static class PlayGameServices
	{
		private static readonly GPGPlayerInfo _localPlayer = new GPGPlayerInfo { playerId = "local", name = "Player" };
		private static readonly List<string> _unlockedAchievements = new List<string>();
		private static readonly List<KeyValuePair<string, long>> _submittedScores = new List<KeyValuePair<string, long>>();
		private static bool _signedIn;
		private static bool _debugLog;

		public static IReadOnlyList<string> UnlockedAchievements { get { return _unlockedAchievements; } }
		public static IReadOnlyList<KeyValuePair<string, long>> SubmittedScores { get { return _submittedScores; } }

		public static void enableDebugLog(bool shouldEnable)
		{
			_debugLog = shouldEnable;
		}

		public static void authenticate()
		{
			_signedIn = true;
			if (_debugLog)
			{
				Debug.Log("PlayGameServices: signed in " + _localPlayer.name);
			}
			GPGManager.AuthenticationSucceeded(_localPlayer.playerId);
		}

		/// <summary>
		/// Silent sign-in always succeeds in this stub, the same as authenticate.
		/// </summary>
		public static void attemptSilentAuthentication()
		{
			authenticate();
		}

		public static bool isSignedIn()
		{
			return _signedIn;
		}

		public static GPGPlayerInfo getLocalPlayerInfo()
		{
			return _localPlayer;
		}

		public static void loadProfileImageForUri(string uri)
		{
			Debug.Log("PlayGameServices: no profile image for " + uri);
		}

		public static void reloadAchievementAndLeaderboardData()
		{
			if (_debugLog)
			{
				Debug.Log("PlayGameServices: " + _unlockedAchievements.Count + " achievements unlocked, " + _submittedScores.Count + " scores submitted");
			}
		}

		/// <summary>
		/// showsCompletionNotification is ignored in this stub, so no notification is shown; an id
		/// that is already unlocked is not added again.
		/// </summary>
		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			if (!_unlockedAchievements.Contains(achievementId))
			{
				_unlockedAchievements.Add(achievementId);
			}
		}

		/// <summary>
		/// scoreTag is ignored in this stub, and every submission is kept, even a lower score on
		/// the same leaderboard.
		/// </summary>
		public static void submitScore(string leaderboardId, long score, string scoreTag)
		{
			_submittedScores.Add(new KeyValuePair<string, long>(leaderboardId, score));
		}

		public static void showAchievements()
		{
			Debug.Log("PlayGameServices: show achievements (" + _unlockedAchievements.Count + " unlocked)");
		}

		public static void showLeaderboard(string leaderboardId)
		{
			Debug.Log("PlayGameServices: show leaderboard " + leaderboardId);
		}

		public static void showLeaderboards()
		{
			Debug.Log("PlayGameServices: show leaderboards");
		}
	}
}
