// Stand-in for GooglePlayGames (Google Play Games sign-in, achievements and leaderboards): plain.
// Sign-in answers "not signed in"; the other calls do nothing and report success.
using System;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesLocalUser
	{
		public string id { get { return ""; } }
		public string userName { get { return ""; } }
	}

	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { }
		public static PlayGamesPlatform Activate() { return Instance; }

		public PlayGamesLocalUser localUser { get; } = new PlayGamesLocalUser();
		/// <summary>
		/// The callback gets false at once and no sign-in is tried, unlike the real platform, which
		/// signs the player in with Google Play Games.
		/// </summary>
		public void Authenticate(Action<bool> callback, bool silent) { callback(false); }
		public void SignOut() { }
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
		public void ShowLeaderboardUI(string leaderboardId) { }
		public void ReportProgress(string achievementId, double progress, Action<bool> callback) { callback(true); }
		public void IncrementAchievement(string achievementId, int steps, Action<bool> callback) { callback(true); }
		public void SetStepsAtLeast(string achievementId, int steps, Action<bool> callback) { callback(true); }
		public void ReportScore(long score, string board, Action<bool> callback) { callback(true); }
	}
}
