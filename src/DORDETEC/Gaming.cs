using UnityEngine;
using UnityEngine.Advertisements;
using System;
using System.Collections.Generic;
using SimpleJson;

namespace DORDETEC {
	/// Simple interface to communicate with a backend that manages leaderboards, achievements, and possibly users.
	public static class Gaming {
		/// Artificial delay for Gaming's API calls. Set this to non-zero to test async behavior.
		public static float FakeDelay = 0;
		/// Config file with information about achievements and leaderboards.
		private static GamingConfig gamingConfig;

		#region Main API
		/// State of logging into the Gaming backend.
		private static LoadStates loadState = LoadStates.NotLoaded;
		/// Current state of logging into the Gaming backend.
		public static LoadStates LoadState { get { return loadState; } }
		/// True once the backend is logged in and loaded.
		public static bool IsLoaded { get { return loadState == LoadStates.Loaded; } }
		/// Broadcast when Gaming's backend state has changed; receives parameter of new LoadState.
		public static event Action<LoadStates> LoadStateChanged;
		/// Information about the user. Only populated when LoginState is LoggedIn.
		private static LocalPlayer localPlayer = new LocalPlayer();
		/// Information about the current user, including name and user ID. You may cache this object in a variable.
		public static LocalPlayer LocalPlayer { get { return localPlayer; } }

		/// List of achievements; should not be retained or used before Gaming is LoggedIn.
		private static List<Achievement> achievements = new List<Achievement>();
		/// <summary>
		/// Both maps point to the same objects in the achievements list. They are filled together
		/// and never cleared.
		/// </summary>
		private static Dictionary<string, Achievement> achievementsByAchievementId = new Dictionary<string, Achievement>();
		private static Dictionary<string, Achievement> achievementsByPlatformId = new Dictionary<string, Achievement>();
		/// Returns all available Achievements.
		public static Achievement[] Achievements { get { return achievements.ToArray(); } }
		/// Signals that achievements and/or their statuses have been updated. Does not include all achievements updates; use Achievement.Updated for those.
		public static event Action AchievementsUpdated;


		/// List of leaderboards; should not be retained or used before Gaming is LoggedIn.
		private static List<Leaderboard> leaderboards = new List<Leaderboard>();
		/// <summary>
		/// Kept in step with leaderboards in the same way.
		/// </summary>
		private static Dictionary<string, Leaderboard> leaderboardsByLeaderboardId = new Dictionary<string, Leaderboard>();
		private static Dictionary<string, Leaderboard> leaderboardsByPlatformId = new Dictionary<string, Leaderboard>();
		/// Returns all available Leaderboards.
		public static Leaderboard[] Leaderboards { get { return leaderboards.ToArray(); } }
		/// Signals that leaderboards and/or their statuses have been updated. Does not include all leaderboards updates; use Leaderboard.Updated for those.
		public static event Action LeaderboardsUpdated;
		#endregion

		#region Implementation
		/// An API implementation with the current backend.
		private static IGamingImpl impl;
		
		/// <summary>
		/// The editor always gets the local fake backend, and every other platform gets the Android
		/// one.
		/// </summary>
		private static IGamingImpl CreateImplementation() {
			if(Application.isEditor) {
				return new FakeGamingImpl();
			}

			return new AndroidGamingImpl();

		}

		/// Initializing backend. Must be called before any other Gaming methods.
		static Gaming() {
			// A missing config asset leaves gamingConfig null. Lookups then find no config, and
			// the local backends report no achievements or leaderboards.
			gamingConfig = Resources.Load<GamingConfig>("DORDETEC/GamingConfig");
			impl = CreateImplementation();
		}
		#endregion

		#region Implemented: Loading
		/// Logs in or creates an account. May present an interface to user if not already logged in.
		/// - isUserInitiated: When 'true', the backend should take actions to ensure the user is known on this device. (For instance, a user touched the (+1) button on a leaderboard.) When 'false', the backend should take actions to authenticate this device, if that is desired. (For instance, when this method is called on startup.)
		/// Backend may emit LoadStateChanged(LoadState.Loaded) when it is ready to use. Will not emit that state if this method is not called at some point.
		public static void Login(bool isUserInitiated) {
			impl.Login(isUserInitiated);
		}
		/// Logs out and deletes cached account information. May degrade features until Login is called again and is successful. May affect multiple apps on some platforms. May have no effect on some platforms.
		public static void Logout() {
			impl.Logout();
		}
		/// Called when the backend has reported it is in a loading state.
		private static void OnLoaded(GamingErrors err, JsonObject stateJson) {
			if(err == GamingErrors.None) {
				if(stateJson != null) {
					if(stateJson.ContainsKey("localPlayer")) {
						ProcessLocalPlayer((JsonObject)stateJson["localPlayer"], ProcessingContexts.Load);
					}
					if(stateJson.ContainsKey("achievements")) {
						ProcessAchievements((JsonArray)stateJson["achievements"], ProcessingContexts.Load);
					}
					if(stateJson.ContainsKey("leaderboards")) {
						ProcessLeaderboards((JsonArray)stateJson["leaderboards"], ProcessingContexts.Load);
					}
				}
				// Events fire only when something is loaded, and they fire before the state
				// change, so LoadStateChanged listeners find the lists already filled.
				if(Achievements.Length > 0 && AchievementsUpdated != null) {
					AchievementsUpdated();
				}
				if(Leaderboards.Length > 0 && LeaderboardsUpdated != null) {
					LeaderboardsUpdated();
				}
				ChangeLoadState(LoadStates.Loaded);
			} else if(err == GamingErrors.PendingAction) {
				ChangeLoadState(LoadStates.Loading);
			} else {
				ChangeLoadState(LoadStates.NotLoaded);
			}
		}
		private static void ChangeLoadState(LoadStates nextLoadState) {
			// Repeated reports of the same state raise no event.
			if(loadState == nextLoadState) {
				return;
			}
			loadState = nextLoadState;
			if(LoadStateChanged != null) {
				LoadStateChanged(nextLoadState);
			}
		}
		#endregion

		#region Implemented: Local player
		/// Refreshes cached local user information. Triggers LocalPlayerUpdated when done, which may have been already the case.
		public static void UpdateLocalPlayer() {
			impl.UpdateLocalPlayer();
		}
		/*	State = {
				localPlayer: {
					playerId (string): ...
					displayName (string): ...
					title (string): ...
				}
			}
		*/
		private static void OnLocalPlayerUpdated(GamingErrors err, JsonObject localPlayerJson) {
			if(err != GamingErrors.None) {
				return;
			}
			ProcessLocalPlayer(localPlayerJson, ProcessingContexts.Update);
		}
		/// <summary>
		/// Only keys that are present overwrite fields, so a partial update keeps the other values.
		/// </summary>
		private static void ProcessLocalPlayer(JsonObject localPlayerJson, ProcessingContexts context) {
			if(localPlayerJson == null) {
				return;
			}
			if(localPlayerJson.ContainsKey("playerId")) {
				localPlayer.playerId = (string)localPlayerJson["playerId"];
			}
			if(localPlayerJson.ContainsKey("displayName")) {
				localPlayer.displayName = (string)localPlayerJson["displayName"];
			}
			if(localPlayerJson.ContainsKey("title")) {
				localPlayer.title = (string)localPlayerJson["title"];
			}
			if(context == ProcessingContexts.Update) {
				localPlayer.OnUpdated();
			}
		}
		#endregion

		#region Implemented: Achievements
		/// Get an Achievement by the identifier indicated in the config file, or null if it does not exist.
		public static Achievement GetAchievement(string achievementId) {
			// Throws on a null id, as the dictionary lookup does. Returns null until the
			// achievements have been loaded.
			Achievement achievement = null;
			achievementsByAchievementId.TryGetValue(achievementId, out achievement);
			return achievement;
		}
		/// Show a UI for achievements; may take over the screen. For example, start the Google Play mechanism to show the player's achievement progress.
		public static void ShowAchievementsUi() {
			impl.ShowAchievementsUi();
		}
		/// Causes an initial load of achievement information and/or updates the status for each achievement. When done, the Gaming.AchievementsUpdated event will have been raised. If you may want up-to-date status, triggering this at startup in the background is recommended; the platform should cache the data.
		public static void UpdateAchievements() {
			impl.UpdateAchievements();
		}
		/// Sets an achievement to its unlocked status. May have side effects, such as unlocking other achievements. No events are raised; future calls to OnAchievementsUpdated will reflect any changes. Misuse of this function may constitute a violation of certain app store terms of service if the achievement was unlocked without the user actually earning it fairly.
		public static void UnlockAchievement(Achievement achievement) {
			if(achievement == null) {
				Debug.LogError("Gaming unable to unlock null achievement.");
				return;
			}
			impl.UnlockAchievement(achievement.platformId);
		}
		/// Increments achievement's progress by a specific integral amount. May have side effects.
		public static void IncrementAchievement(Achievement achievement, int amount = 1) {
			if(achievement == null) {
				Debug.LogError("Gaming unable to increment null achievement.");
				return;
			}
			impl.IncrementAchievement(achievement.platformId, amount);
		}
		/// Sets an achievement's progress to a value, only if the new value is larger. May have side effects.
		public static void SetAchievement(Achievement achievement, int value) {
			if(achievement == null) {
				Debug.LogError("Gaming unable to set null achievement.");
				return;
			}
			impl.SetAchievement(achievement.platformId, value);
		}

		/*	State = {
				achievements: [
					{ platformId, achievementType, state, targetValue (if Incremental), currentValue (if Incremental) }
					...
				]
			}
		*/
		private static GamingConfig.Achievement GetAchievementConfig(string platformId) {
			if(gamingConfig == null) {
				return null;
			}
			for(int i = 0; i < gamingConfig.Achievements.Length; i++) {
				GamingConfig.Achievement config = gamingConfig.Achievements[i];
				if(impl.GetPlatformId(config) == platformId) {
					return config;
				}
			}
			return null;
		}
		private static void OnAchievementsUpdated(GamingErrors err, JsonArray achievementsJson) {
			if(err != GamingErrors.None) {
				return;
			}
			ProcessAchievements(achievementsJson, ProcessingContexts.Update);
		}

		/// <summary>
		/// Load and Update share this parsing. Only Update raises events, because OnLoaded raises
		/// the list events itself and newly created achievements get no per-item Updated event.
		/// </summary>
		private static void ProcessAchievements(JsonArray achievementsJson, ProcessingContexts context) {
			if(achievementsJson == null) {
				return;
			}
			// Keep track of all updated accomplishments
			List<Achievement> updatedList = new List<Achievement>();

			Debug.Log("Gaming loading updates for " + achievementsJson.Count + " achievements.");

			// Process data in state
			for(int i = 0; i < achievementsJson.Count; i++) {
				JsonObject achievementJson = (JsonObject)achievementsJson[i];
				// Every entry must have a string platformId. A missing key throws from the
				// indexer.
				string platformId = (string)achievementJson["platformId"];
				Achievement achievement = null;
				// Ids first seen here are created once and indexed under both ids. Later passes
				// update the same object in place, so references callers cache stay valid.
				if(!achievementsByPlatformId.TryGetValue(platformId, out achievement)) {
					Debug.Log("Gaming initializing achievement '" + platformId + "'.");
					GamingConfig.Achievement config = GetAchievementConfig(platformId);
					string achievementId;
					if(config == null) {
						Debug.LogWarning("Gaming got achivement with platformId '" + platformId + "' that did not have matching achievement configured.");
						// Without a matching config entry, the platform id doubles as the
						// achievement id so that GetAchievement can still find it.
						achievementId = platformId;
					} else {
						achievementId = config.AchievementId;
					}
					achievement = new Achievement {
						platformId = platformId,
						achievementId = achievementId,
					};
					achievements.Add(achievement);
					achievementsByPlatformId.Add(platformId, achievement);
					// Two different platform ids resolving to one achievement id would throw here
					// on the duplicate key.
					achievementsByAchievementId.Add(achievementId, achievement);
				} else {
					updatedList.Add(achievement);
				}

				// Fields absent from the JSON keep their previous values, which allows partial
				// updates.
				if(achievementJson.ContainsKey("achievementType")) {
					achievement.achievementType = InteropUtils.ToEnum<AchievementTypes>(achievementJson["achievementType"]);
				}
				if(achievementJson.ContainsKey("name")) {
					achievement.name = (string)achievementJson["name"];
				}
				if(achievementJson.ContainsKey("description")) {
					achievement.description = (string)achievementJson["description"];
				}
				if(achievementJson.ContainsKey("state")) {
					achievement.state = InteropUtils.ToEnum<AchievementStates>(achievementJson["state"]);
				}
				if(achievementJson.ContainsKey("currentValue")) {
					// Convert.ChangeType accepts the numeric types JSON parsing produces, such as
					// long or double, and narrows them to int.
					achievement.currentValue = (int)Convert.ChangeType(achievementJson["currentValue"], typeof(int));
				}
				if(achievementJson.ContainsKey("targetValue")) {
					achievement.targetValue = (int)Convert.ChangeType(achievementJson["targetValue"], typeof(int));
				}
			}
			if(context == ProcessingContexts.Update) {
				if(AchievementsUpdated != null) {
					AchievementsUpdated();
				}
				for(int i = 0; i < updatedList.Count; i++) {
					updatedList[i].OnUpdated();
				}
			}
		}
		#endregion

		#region Implemented: Leaderboards
		/// Get an Leaderboard by the identifier indicated in the config file, or null if it does not exist.
		public static Leaderboard GetLeaderboard(string leaderboardId) {
			Leaderboard leaderboard = null;
			leaderboardsByLeaderboardId.TryGetValue(leaderboardId, out leaderboard);
			return leaderboard;
		}
		/// Causes an initial load of leaderboard information and/or updates the status for each leaderboard. When done, the Gaming.LeaderboardsUpdated event will have been raised. If you may want up-to-date status, triggering this at startup in the background is recommended; the platform should cache the data.
		public static void UpdateLeaderboards() {
			impl.UpdateLeaderboards();
		}
		/// Show a UI for leaderboards; may take over the screen. For example, start the Google Play mechanism to show the player's leaderboard scores.
		public static void ShowLeaderboardsUi() {
			impl.ShowLeaderboardsUi();
		}
		/// Show a UI for a specific leaderboard; may take over the screen. For example, start the Google Play mechanism to show standings specific to a leaderboard.
		public static void ShowLeaderboardUi(Leaderboard leaderboard) {
			// A null leaderboard throws here, unlike the null-checked achievement calls.
			impl.ShowLeaderboardUi(leaderboard.platformId);
		}
		/// Post a new score to a leaderboard for the current user. May have side effects.
		public static void PostScore(Leaderboard leaderboard, long scoreValue, string scoreTag) {
			impl.PostScore(leaderboard.platformId, scoreValue, scoreTag);
		}

		
		/*	State = {
				leaderboards: [
					{ 
						platformId, name, description, order, 
						standings: [
							{ timeScope, playerScope, rank, score, player } ...
						]
					}
					...
				]
			}
		*/
		private static GamingConfig.Leaderboard GetLeaderboardConfig(string platformId) {
			if(gamingConfig == null) {
				return null;
			}
			for(int i = 0; i < gamingConfig.Leaderboards.Length; i++) {
				GamingConfig.Leaderboard config = gamingConfig.Leaderboards[i];
				if(impl.GetPlatformId(config) == platformId) {
					return config;
				}
			}
			return null;
		}
		private static void OnLeaderboardsUpdated(GamingErrors err, JsonArray leaderboardsJson) {
			if(err != GamingErrors.None) {
				return;
			}
			ProcessLeaderboards(leaderboardsJson, ProcessingContexts.Update);
		}
		private static void ProcessLeaderboards(JsonArray leaderboardsJson, ProcessingContexts context) {
			if(leaderboardsJson == null) {
				return;
			}
			// Keep track of all updated accomplishments
			List<Leaderboard> updatedList = new List<Leaderboard>();

			Debug.Log("Gaming loading updates for " + leaderboardsJson.Count + " leaderboards.");

			// Process data in state
			for(int i = 0; i < leaderboardsJson.Count; i++) {
				JsonObject leaderboardJson = (JsonObject)leaderboardsJson[i];
				string platformId = (string)leaderboardJson["platformId"];
				Leaderboard leaderboard = null;
				if(!leaderboardsByPlatformId.TryGetValue(platformId, out leaderboard)) {
					Debug.Log("Gaming initializing leaderboard '" + platformId + "'.");
					GamingConfig.Leaderboard config = GetLeaderboardConfig(platformId);
					string leaderboardId;
					if(config == null) {
						Debug.LogWarning("Gaming got leaderboard with platformId '" + platformId + "' that did not have matching leaderboard configured.");
						leaderboardId = platformId;
					} else {
						leaderboardId = config.LeaderboardId;
					}
					leaderboard = new Leaderboard {
						platformId = platformId,
						leaderboardId = leaderboardId,
					};
					leaderboards.Add(leaderboard);
					leaderboardsByPlatformId.Add(platformId, leaderboard);
					leaderboardsByLeaderboardId.Add(leaderboardId, leaderboard);
				} else {
					updatedList.Add(leaderboard);
				}

				if(leaderboardJson.ContainsKey("name")) {
					leaderboard.name = (string)leaderboardJson["name"];
				}
				if(leaderboardJson.ContainsKey("order")) {
					leaderboard.order = InteropUtils.ToEnum<LeaderboardOrders>(leaderboardJson["order"]);
				}
				// Every standing must carry timeScope, playerScope, rank and score, or the
				// indexers throw. scoreTag is ignored here.
				if(leaderboardJson.ContainsKey("standings")) {
					JsonArray standingsJson = (JsonArray)leaderboardJson["standings"];
					for(int j = 0; j < standingsJson.Count; j++) {
						JsonObject standingJson = (JsonObject)standingsJson[j];
						LeaderboardVariant variant = new LeaderboardVariant {
							TimeScope = InteropUtils.ToEnum<LeaderboardTimeScopes>(standingJson["timeScope"]),
							PlayerScope = InteropUtils.ToEnum<LeaderboardPlayerScopes>(standingJson["playerScope"]),
						};
						// Each standing is stored in the slot given by its time and player scope.
						// A later entry for the same scope overwrites an earlier one.
						leaderboard.standings[variant.Index] = new LeaderboardStanding {
							rank = (long)Convert.ChangeType(standingJson["rank"], typeof(long)),
							score = (long)Convert.ChangeType(standingJson["score"], typeof(long)),
						};
					}

				}
			}
			if(context == ProcessingContexts.Update) {
				if(LeaderboardsUpdated != null) {
					LeaderboardsUpdated();
				}
				for(int i = 0; i < updatedList.Count; i++) {
					updatedList[i].OnUpdated();
				}
			}
		}
		#endregion

		#region Android: GLoad/addons/android implementation
		private class AndroidGamingImpl : IGamingImpl, IDisposable {
			private const string KeyFormat = "DORDETEC.Gaming.Fake.{0}";
			private AndroidJavaObject javaInstance;

			public AndroidGamingImpl() {
				var builder = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder();
				var config = builder.Build();
				GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
				GooglePlayGames.PlayGamesPlatform.Activate();
			}
			#region IDisposable
			public void Dispose() {
				if(javaInstance != null) {
					javaInstance.Dispose();
					javaInstance = null;
				}
			}
			#endregion

			#region IGamingImpl
			#region Login
			/// <summary>
			/// Every state change goes through ChangeLoadState, the only place LoadStateChanged is
			/// raised; OnLoaded moves the state to Loaded or NotLoaded once the result is in.
			/// </summary>
			public void Login(bool isUserInitiated) {
				ChangeLoadState(LoadStates.Loading);
				GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(
					result => {
						if(result) {
							var user = GooglePlayGames.PlayGamesPlatform.Instance.localUser;
							// The callback builds the same state shape the fake backend produces.
							// Achievements and leaderboards come from the config and PlayerPrefs,
							// not from the service.
							OnLoaded(
								GamingErrors.None, 
								new JsonObject {
									{ "localPlayer", new JsonObject {
											{ "playerId", user.id },
											{ "displayName", user.userName },
										}
									}, {
										"achievements", CreateAchievementsJson()
									}, {
										"leaderboards", CreateLeaderboardsJson()
									}
								}
							);
						} else {
							OnLoaded(GamingErrors.NotLoggedIn, null);
						}
					}, 
					isUserInitiated == false
				);
			}
			#endregion
			#region Factories
			private string GetAchievementKey(string platformId, string property) {
				return string.Format(KeyFormat, "Achievement." + platformId + "." + property);
			}
			private JsonArray CreateAchievementsJson() {
				JsonArray jsonArray = new JsonArray();
				for(int i = 0; Gaming.gamingConfig != null && i < Gaming.gamingConfig.Achievements.Length; i++) {
					GamingConfig.Achievement config = Gaming.gamingConfig.Achievements[i];
					string platformId = GetPlatformId(config);
					// A missing key reads as 0, so an achievement with no stored progress counts
					// as locked.
					int unlocked = PlayerPrefs.GetInt(GetAchievementKey(platformId, "CurrentValue"));
					jsonArray.Add(new JsonObject {
						{ "platformId", platformId },
						{ "achievementType", (config.TargetValue <= 1 ? AchievementTypes.Unlockable : AchievementTypes.Incremental) },
						{ "name", platformId },
						{ "description", "This is the fake description for achievement " + platformId + "." },
						{ "state", (unlocked < config.TargetValue ? AchievementStates.Locked : AchievementStates.Unlocked) },
						{ "currentValue", Mathf.Clamp(unlocked, 0, Mathf.Max(config.TargetValue, 1)) },
						{ "targetValue", Mathf.Max(config.TargetValue, 1) },
					});
				}
				return jsonArray;
			}
			public string GetLeaderboardKey(string platformId, string property) {
				return string.Format(KeyFormat, "Leaderboard." + platformId + "." + property);
			}
			private JsonArray CreateLeaderboardsJson() {
				JsonArray jsonArray = new JsonArray();
				for(int i = 0; Gaming.gamingConfig != null && i < Gaming.gamingConfig.Leaderboards.Length; i++) {
					GamingConfig.Leaderboard config = Gaming.gamingConfig.Leaderboards[i];
					string key = GetLeaderboardKey(GetPlatformId(config), "Score");
					long scoreValue = 0;
					long rank = 0;
					string scoreTag = string.Empty;
					if(PlayerPrefs.HasKey(key)) {
						// A score is stored only after a post. Until then rank 0 and score 0 are
						// reported. Once a score exists, rank is always 1, because only the local
						// player is known.
						scoreValue = PlayerPrefs.GetInt(key);
						rank = 1;
						scoreTag = PlayerPrefs.GetString(GetLeaderboardKey(GetPlatformId(config), "ScoreTag"));
					}
					jsonArray.Add(new JsonObject {
						{ "platformId", GetPlatformId(config) },
						{ "name", config.LeaderboardId },
						{ "order", LeaderboardOrders.BiggerIsBetter },
						{ "standings", new JsonArray {
								new JsonObject {
									{ "timeScope", LeaderboardTimeScopes.AllTime },
									{ "playerScope", LeaderboardPlayerScopes.Public },
									{ "rank", rank },
									{ "score", scoreValue },
									{ "scoreTag", scoreTag },
								},
							}
						},
					});
				}
				return jsonArray;
			}
			#endregion
			#region Auth
			public void Logout() {
				// The OnLoaded call with an error moves the public state to NotLoaded after sign-out.
				GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
				OnLoaded(GamingErrors.NotLoggedIn, null);
			}
			#endregion
			#region Local player
			public void UpdateLocalPlayer() {
				var user = GooglePlayGames.PlayGamesPlatform.Instance.localUser;
				OnLocalPlayerUpdated(Gaming.IsLoaded ? GamingErrors.None : GamingErrors.NotLoggedIn, new JsonObject { { "playerId", user.id }, { "displayName", user.userName } });
			}
			#endregion
			#region Achievements
			public string GetPlatformId(GamingConfig.Achievement config) {
				return config.GooglePlayId;
			}
			public void ShowAchievementsUi() {
				GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
			}
			public void UpdateAchievements() {
				OnAchievementsUpdated(Gaming.IsLoaded ? GamingErrors.None : GamingErrors.NotLoggedIn, CreateAchievementsJson());
			}
			public void UnlockAchievement(string platformId) {
				// 100 is the progress percentage the plugin treats as fully unlocked.
				GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(platformId, 100, success => StoreProgress(platformId, success, int.MaxValue));
			}
			public void IncrementAchievement(string platformId, int amount) {
				GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(platformId, amount, success => StoreProgress(platformId, success, PlayerPrefs.GetInt(GetAchievementKey(platformId, "CurrentValue")) + amount));
			}
			public void SetAchievement(string platformId, int value) {
				// Progress only moves forward: a value below the current steps leaves it
				// unchanged.
				GooglePlayGames.PlayGamesPlatform.Instance.SetStepsAtLeast(platformId, value, success => StoreProgress(platformId, success, Mathf.Max(value, PlayerPrefs.GetInt(GetAchievementKey(platformId, "CurrentValue")))));
			}
			/// <summary>
			/// Keeps the progress the service accepted, clamped to 0 through TargetValue, where
			/// CreateAchievementsJson reads it at the next login.
			/// </summary>
			private void StoreProgress(string platformId, bool success, int value) {
				Achievement a;
				if(!success || !Gaming.achievementsByPlatformId.TryGetValue(platformId, out a)) {
					return;
				}
				PlayerPrefs.SetInt(GetAchievementKey(platformId, "CurrentValue"), Mathf.Clamp(value, 0, a.TargetValue));
				PlayerPrefs.Save();
			}
			#endregion
			#region Leaderboards
			public string GetPlatformId(GamingConfig.Leaderboard config) {
				return config.GooglePlayId;
			}
			public void ShowLeaderboardsUi() {
				GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI();
			}
			public void ShowLeaderboardUi(string platformId) {
				GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(platformId);
			}
			public void UpdateLeaderboards() {
				OnLeaderboardsUpdated(Gaming.IsLoaded ? GamingErrors.None : GamingErrors.NotLoggedIn, CreateLeaderboardsJson());
			}
			public void PostScore(string platformId, long scoreValue, string scoreTag) {
				GooglePlayGames.PlayGamesPlatform.Instance.ReportScore(scoreValue, platformId, success => {
					if(success) {
						PlayerPrefs.SetInt(GetLeaderboardKey(platformId, "Score"), (int)scoreValue);
						PlayerPrefs.SetString(GetLeaderboardKey(platformId, "ScoreTag"), scoreTag);
						PlayerPrefs.Save();
					}
				});
			}
			#endregion
			#endregion
		}
		#endregion
		
		#region Fake: Native implementation
		/// <summary>
		/// Editor backend that keeps progress in PlayerPrefs. Every result is delivered through
		/// Loop after FakeDelay, so callers must handle async callbacks.
		/// </summary>
		private class FakeGamingImpl : IGamingImpl {
			private LoadStates loadState;

			public FakeGamingImpl() { }
			#region IGamingImpl
			#region Loading
			/// <summary>
			/// Runs on the next tick, so Login never calls back synchronously. Calls made while
			/// already Loading or Loaded are ignored.
			/// </summary>
			public void Login(bool isUserInitiated) {
				Loop.NextTick(() => {
					if(loadState != LoadStates.NotLoaded) {
						return;
					}
					loadState = LoadStates.Loading;
					// Reports Loading before the delay so listeners see the pending state.
					OnLoaded(GamingErrors.PendingAction, null);
					Loop.Delay(() => {
						// A non-user-initiated login succeeds only if an earlier login was saved.
						// This mirrors a silent sign-in that needs a remembered account.
						if(isUserInitiated || PlayerPrefs.GetInt(IsLoginSavedKey) != 0) {
							loadState = LoadStates.Loaded;
							PlayerPrefs.SetInt(IsLoginSavedKey, 1);
							PlayerPrefs.Save();
							OnLoaded(
								GamingErrors.None, 
								new JsonObject() {
									{ "localPlayer", localPlayerJson }, { "achievements", CreateAchievementsJson() }, { "leaderboards", CreateLeaderboardsJson() }
								}
							);
						} else {
							loadState = LoadStates.NotLoaded;
							OnLoaded(GamingErrors.NotLoggedIn, null);
						}
					}, FakeDelay);
				});
			}
			public void Logout() {
				Loop.NextTick(() => {
					// Logout only acts when logged in. It clears the saved login so the next
					// startup login fails silently.
					if(loadState == LoadStates.Loaded) {
						loadState = LoadStates.NotLoaded;
						PlayerPrefs.SetInt(IsLoginSavedKey, 0);
						PlayerPrefs.Save();
						OnLoaded(GamingErrors.NotLoggedIn, null);
					}
				});
			}
			#endregion
			#region Local player
			public void UpdateLocalPlayer() {
				Loop.Delay(() => {
					if(loadState != LoadStates.Loaded) {
						OnLocalPlayerUpdated(GamingErrors.NotLoggedIn, null);
						return;
					}
					OnLocalPlayerUpdated(GamingErrors.None, localPlayerJson);
				}, FakeDelay);
			}
			JsonObject localPlayerJson = new JsonObject {
				{ "playerId", "FAKE_GAMING_PLAYER_ID" },
				{ "displayName", "Fake Player" },
				{ "title", "Cool Game Debugger" },
			};
			#endregion
			#region Achievements
			public string GetPlatformId(GamingConfig.Achievement achievement) {
				return achievement.AchievementId;
			}
			public void ShowAchievementsUi() {
				if(loadState != LoadStates.Loaded) {
					return;
				}
				Debug.Log("Gaming would show achievements UI here, but that functionality is not implemented for the fake backend.");
			}
			private string GetAchievementKey(string platformId, string property) {
				return string.Format(KeyFormat, "Achievement." + platformId + "." + property);
			}
			private JsonArray CreateAchievementsJson() {
				JsonArray jsonArray = new JsonArray();
				for(int i = 0; Gaming.gamingConfig != null && i < Gaming.gamingConfig.Achievements.Length; i++) {
					GamingConfig.Achievement config = Gaming.gamingConfig.Achievements[i];
					string platformId = GetPlatformId(config);
					// Keyed by AchievementId, because in this backend the platform id is the
					// config id.
					int unlocked = PlayerPrefs.GetInt(GetAchievementKey(platformId, "CurrentValue"));
					jsonArray.Add(new JsonObject {
						{ "platformId", platformId },
						{ "achievementType", (config.TargetValue <= 1 ? AchievementTypes.Unlockable : AchievementTypes.Incremental) },
						{ "name", platformId },
						{ "description", "This is the fake description for achievement " + platformId + "." },
						{ "state", (unlocked < config.TargetValue ? AchievementStates.Locked : AchievementStates.Unlocked) },
						{ "currentValue", Mathf.Clamp(unlocked, 0, Mathf.Max(config.TargetValue, 1)) },
						{ "targetValue", Mathf.Max(config.TargetValue, 1) },
					});
				}
				return jsonArray;
			}
			public void UpdateAchievements() {
				Loop.Delay(() => {
					if(loadState != LoadStates.Loaded) {
						OnAchievementsUpdated(GamingErrors.NotLoggedIn, null);
						return;
					}
					OnAchievementsUpdated(GamingErrors.None, CreateAchievementsJson());
				}, FakeDelay);
			}
			public void UnlockAchievement(string platformId) {
				Loop.Delay(() => {
					if(loadState != LoadStates.Loaded) {
						return;
					}
					// GetAchievement looks up by achievement id. Here that matches because
					// GetPlatformId returns AchievementId.
					Achievement a = Gaming.GetAchievement(platformId);
					if(a == null) {
						return;
					}
					string key = GetAchievementKey(platformId, "CurrentValue");
					// Unlocking stores the target value, which the state check in
					// CreateAchievementsJson reads as Unlocked.
					PlayerPrefs.SetInt(key, a.TargetValue);
					PlayerPrefs.Save();
				}, FakeDelay);
			}
			public void IncrementAchievement(string platformId, int amount) {
				Loop.Delay(() => {
					if(loadState != LoadStates.Loaded) {
						return;
					}
					Achievement a = Gaming.GetAchievement(platformId);
					if(a == null) {
						return;
					}
					string key = GetAchievementKey(platformId, "CurrentValue");
					// Progress is clamped to 0 through TargetValue. Negative amounts can lower it,
					// but never below 0.
					PlayerPrefs.SetInt(key, Mathf.Clamp(PlayerPrefs.GetInt(key) + amount, 0, a.TargetValue));
					PlayerPrefs.Save();
				}, FakeDelay);
			}
			public void SetAchievement(string platformId, int value) {
				Loop.Delay(() => {
					if(loadState != LoadStates.Loaded) {
						return;
					}
					Achievement a = Gaming.GetAchievement(platformId);
					if(a == null) {
						return;
					}
					string key = GetAchievementKey(platformId, "CurrentValue");
					// The lower bound is the stored value, so a smaller value keeps the current
					// progress. For example, with 4 stored and a target of 10, setting 2 keeps 4
					// and setting 12 stores 10.
					PlayerPrefs.SetInt(key, Mathf.Clamp(value, PlayerPrefs.GetInt(key), a.TargetValue));
					PlayerPrefs.Save();
				}, FakeDelay);
			}
			#endregion
			#region Leaderboards
			public string GetPlatformId(GamingConfig.Leaderboard leaderboard) {
				return leaderboard.LeaderboardId;
			}
			public string GetLeaderboardKey(string platformId, string property) {
				return string.Format(KeyFormat, "Leaderboard." + platformId + "." + property);
			}
			public void ShowLeaderboardsUi() {
				if(loadState != LoadStates.Loaded) {
					return;
				}
				Debug.Log("Gaming would show leaderboards UI here, but that functionality is not implemented for the fake backend.");
			}
			public void ShowLeaderboardUi(string platformId) {
				if(loadState != LoadStates.Loaded) {
					return;
				}
				Debug.Log("Gaming would show leaderboard UI for '" + platformId + "' here, but that functionality is not implemented for the fake backend.");
			}
			private JsonArray CreateLeaderboardsJson() {
				JsonArray jsonArray = new JsonArray();
				for(int i = 0; Gaming.gamingConfig != null && i < Gaming.gamingConfig.Leaderboards.Length; i++) {
					GamingConfig.Leaderboard config = Gaming.gamingConfig.Leaderboards[i];
					string key = GetLeaderboardKey(GetPlatformId(config), "Score");
					long scoreValue = 0;
					long rank = 0;
					string scoreTag = string.Empty;
					if(PlayerPrefs.HasKey(key)) {
						scoreValue = PlayerPrefs.GetInt(key);
						rank = 1;
						scoreTag = PlayerPrefs.GetString(GetLeaderboardKey(GetPlatformId(config), "ScoreTag"));
					}
					jsonArray.Add(new JsonObject {
						{ "platformId", GetPlatformId(config) },
						{ "name", config.LeaderboardId },
						{ "order", LeaderboardOrders.BiggerIsBetter },
						{ "standings", new JsonArray {
								new JsonObject {
									{ "timeScope", LeaderboardTimeScopes.AllTime },
									{ "playerScope", LeaderboardPlayerScopes.Public },
									{ "rank", rank },
									{ "score", scoreValue },
									{ "scoreTag", scoreTag },
								},
							}
						},
					});
				}
				return jsonArray;
			}
			public void UpdateLeaderboards() {
				Loop.Delay(() => {
					if(loadState != LoadStates.Loaded) {
						OnLeaderboardsUpdated(GamingErrors.NotLoggedIn, null);
						return;
					}
					OnLeaderboardsUpdated(GamingErrors.None, CreateLeaderboardsJson());
				}, FakeDelay);
			}
			public void PostScore(string platformId, long score, string scoreTag) {
				// Stored as int, so scores beyond int range wrap. Each post replaces the previous
				// score, with no best-score check.
				PlayerPrefs.SetInt(GetLeaderboardKey(platformId, "Score"), (int)score);
				PlayerPrefs.SetString(GetLeaderboardKey(platformId, "ScoreTag"), scoreTag);
				PlayerPrefs.Save();
			}
			#endregion
			#endregion
			private const string KeyFormat = "DORDETEC.Gaming.Fake.{0}";
			/// <summary>
			/// Persists across editor sessions, so a login survives a restart until Logout.
			/// </summary>
			static readonly string IsLoginSavedKey = string.Format(KeyFormat, "IsLoginSaved");
		}
		#endregion
		
		#region Implementation-agnostic
		private enum ProcessingContexts { Load, Update }

		private interface IGamingImpl {
			void Login(bool isUserInitiated);
			void Logout();
			void UpdateLocalPlayer();
			string GetPlatformId(GamingConfig.Achievement achievement);
			void ShowAchievementsUi();
			void UpdateAchievements();
			void UnlockAchievement(string platformId);
			void IncrementAchievement(string platformId, int amount);
			void SetAchievement(string platformId, int value);
			string GetPlatformId(GamingConfig.Leaderboard leaderboard);
			void ShowLeaderboardsUi();
			void ShowLeaderboardUi(string platformId);
			void UpdateLeaderboards();
			void PostScore(string platformId, long score, string scoreTag);
		}
		#endregion

		/// <summary>
		/// Ranked high-score entries for one time scope, kept sorted by rank. The static fields
		/// hold one shared list per scope.
		/// </summary>
		public class HighscoresList {
			public List<Entry> Entries = new List<Entry>();
			public readonly IUserId LocalUser;

			public HighscoresList(IUserId localUser) {
				this.LocalUser = localUser;
			}

			public string LocalPlayerId { get { return LocalUser.UserId; } }
			public string LocalPlayerName { get { return LocalUser.DisplayName; } }

			public struct Entry {
				public readonly string PlayerId;
				public readonly long Rank;
				public readonly string Name;
				public readonly long Score;
				public readonly string Tag;
				public readonly DateTime Date;

				public Entry(string id, long rank, string name, long score, string tag, DateTime date) {
					PlayerId = id;
					Rank = rank;
					Name = name;
					Score = score;
					Tag = tag;
					Date = date;
				}

				/// <summary>
				/// Measured against local time, so Date is expected to be in local time too.
				/// </summary>
				public TimeSpan Age { get { return DateTime.Now - Date; } }
			}
			public static HighscoresList Daily;
			public static HighscoresList Weekly;
			public static HighscoresList AllTime;

			/// <summary>
			/// A null src never overwrites dest, so passing no board acts as a plain read.
			/// </summary>
			static T GetOrSet<T>(ref T dest, T src) where T : class {
				if(src != null)
					dest = src;
				return dest;
			}
			/// <summary>
			/// Only the Public player scope is handled; any other scope throws. When board is
			/// non-null it replaces the cached list. Either way the current list for the time scope
			/// is returned, or null for an unknown scope.
			/// </summary>
			public static HighscoresList GetOrSet(LeaderboardTimeScopes TimeScope, LeaderboardPlayerScopes PlayerScope, HighscoresList board = null) {
				if(PlayerScope != LeaderboardPlayerScopes.Public) {
					throw new NotImplementedException();
				}
				switch(TimeScope) {
					case LeaderboardTimeScopes.Today:
						return GetOrSet(ref Daily, board);
					case LeaderboardTimeScopes.ThisWeek:
						return GetOrSet(ref Weekly, board);
					case LeaderboardTimeScopes.AllTime:
						return GetOrSet(ref AllTime, board);
				}
				return null;
			}
		}

		public class FacebookInterop {
			/// Informs Gaming of a user's access token.
			public static void NotifyAccessToken(string token) {
				// The token is kept in memory and persisted, so the static constructor restores it
				// on the next run.
				AccessToken = token;
				PlayerPrefs.SetString(AccessTokenKey, token);
				PlayerPrefs.Save();
			}

			public static void Login() {
				string clientId = "YOUR_FACEBOOK_APP_ID";
				string scope = "basic_info";
				string redirectUri = "msft-0000Example.AnimalDash://authorize";
				string openSessionUri = string.Format(@"fbconnect://authorize?client_id={0}&scope={1}&redirect_uri={2}", clientId, scope, redirectUri);
				Application.OpenURL(openSessionUri);
			}

			public static string AccessToken = null;
			public const string AccessTokenKey = "FacebookGamingImpl.AccessToken";

			static FacebookInterop() {
				// Falls back to null when no token is stored.
				AccessToken = PlayerPrefs.GetString(AccessTokenKey, AccessToken);
			}

			public static void Logout() {
				AccessToken = null;
				PlayerPrefs.DeleteKey(AccessTokenKey);
				PlayerPrefs.Save();
			}
		}

		public interface IUserId {
			string UserId { get; }
			string DisplayName { get; }
		}

		public static class UniqueUserIdGetter {

			public static string UserId {
				get {
					return null;
				}
			}
		}
		
		public class PlaytomicGamingImpl : IGamingImpl, IUserId {
			private const string KeyFormat = "DORDETEC.Gaming.Fake.{0}";
			public static Action OnShowLeaderboard;
			public static Action OnShowAchievements;
			/// <summary>
			/// Registers a single leaderboard directly in Gaming's shared lookup tables.
			/// Constructing this implementation a second time would throw on the duplicate
			/// dictionary keys.
			/// </summary>
			public PlaytomicGamingImpl() {
				Leaderboard testLeaderboard = new Leaderboard {
					platformId = "derp",
					leaderboardId = "Main",
				};
				leaderboards.Add(testLeaderboard);
				leaderboardsByPlatformId.Add(testLeaderboard.platformId, testLeaderboard);
				leaderboardsByLeaderboardId.Add(testLeaderboard.leaderboardId, testLeaderboard);

				// The user id comes from UniqueUserIdGetter. With the getter shown, this is null.
				UserId = Gaming.UniqueUserIdGetter.UserId;
			}
			public string UserId { get; private set; }
           public string DisplayName { get; private set;}
			public void Login(bool isUserInitiated) {
				// The state changes synchronously, so listeners see Loading and then Loaded within
				// the same call.
				Gaming.ChangeLoadState(LoadStates.Loading);
				Playtomic.Initialize("YOUR_PLAYTOMIC_PUBLIC_KEY", "YOUR_PLAYTOMIC_PRIVATE_KEY", "http://playtomic-server.example/");
				Gaming.ChangeLoadState(LoadStates.Loaded);
			}
			public void Logout() {
				Gaming.ChangeLoadState(LoadStates.NotLoaded);
			}
			public void UpdateLocalPlayer() {		
			}
			public string GetPlatformId(GamingConfig.Achievement achievement) {
				return achievement.AchievementId;
			}
			public void ShowAchievementsUi() {
				if(Gaming.loadState != LoadStates.Loaded) {
					return;
				}
				Debug.Log("Gaming would show achievements UI here, but that functionality is not implemented for the fake backend.");
			}
			private string GetAchievementKey(string platformId, string property) {
				return string.Format(KeyFormat, "Achievement." + platformId + "." + property);
			}
			public void UpdateAchievements() {
				Playtomic.Achievements.List(null, (achievements, response) => {
				});
			}
			public void UnlockAchievement(string platformId) {
				var saveAchievement = new PlayerAchievement { achievement = "Unused", achievementkey = platformId, playerid = UserId, playername = DisplayName };
				Playtomic.Achievements.Save(saveAchievement, r => {});
			}
			public void IncrementAchievement(string platformId, int amount) {
			}
			public void SetAchievement(string platformId, int value) {
			}
			public string GetPlatformId(GamingConfig.Leaderboard leaderboard) {
				return leaderboard.LeaderboardId;
			}
			public string GetLeaderboardKey(string platformId, string property) {
				return string.Format(KeyFormat, "Leaderboard." + platformId + "." + property);
			}
			public void ShowLeaderboardsUi() {
				ShowLeaderboardUi(null);
			}
			public void ShowLeaderboardUi(string platformId) {
				if(OnShowLeaderboard != null)
					OnShowLeaderboard();
			}
			/// <summary>
			/// Fires three independent requests, one per time scope. Their callbacks can complete
			/// in any order.
			/// </summary>
			public void UpdateLeaderboards() {
				UpdateLeaderboard(LeaderboardTimeScopes.Today);
				UpdateLeaderboard(LeaderboardTimeScopes.ThisWeek);
				UpdateLeaderboard(LeaderboardTimeScopes.AllTime);
			}
			/// <summary>
			/// Indexed by (int)LeaderboardTimeScopes, so there must be one entry for each scope
			/// value that is passed in.
			/// </summary>
			static string[] ScopeToMode = new string[] { "alltime", "last7days", "today" };
			private void UpdateLeaderboard(LeaderboardTimeScopes scope) {
				LeaderboardVariant variant = new LeaderboardVariant {
					TimeScope = scope,
					PlayerScope = LeaderboardPlayerScopes.Public
				};
				UpdateLeaderboard(variant);
			}
			void UpdateLeaderboard(LeaderboardVariant variant) {
				string playerId = UserId;
				var options = new PLeaderboardOptions {
					table = "highscores",
					playerid = playerId,
					perpage = 20,
					highest = true,
					excludeplayerid = true,
					mode = ScopeToMode[(int)variant.TimeScope]
				};
				// Results arrive asynchronously. A failed response leaves both the standing and
				// the cached list as they were.
				Playtomic.Leaderboards.List(options, (List<PlayerScore> scores, int numscores, PResponse response) => {
					if(response.success) {
						PushScoreData(variant, scores);
					}
				});
			}
			/// <summary>
			/// Applies one fetched page for one scope. It updates the local user's standing and
			/// refreshes the shared high-score list for that scope.
			/// </summary>
			void PushScoreData(LeaderboardVariant variant, List<PlayerScore> scores) {
				string id = UserId;
				var standing = new LeaderboardStanding {
					rank = -1
				};
				// Scans the whole page and keeps the last row that matches the local user id. If
				// the user is absent, rank stays -1 and the leaderboard standing is left
				// untouched.
				foreach(var score in scores) {
					if(score.playerid == id) {
						standing = new LeaderboardStanding {
							rank = score.rank,
							score = score.points,
						};
					}
				}
				// A rank of -1 means the user was not on this page. Only a real rank overwrites
				// the cached standing of the "Main" leaderboard that the constructor registers.
				if(standing.rank >= 0) {
					var TestLeaderboard = Gaming.GetLeaderboard("Main");
					TestLeaderboard.standings[variant.Index] = standing;
				}

				// Reads the cached list for this scope without replacing it, because no board is
				// passed. A first fetch gets null here and builds a new list owned by this
				// implementation.
				var board = HighscoresList.GetOrSet(variant.TimeScope, variant.PlayerScope);

				if (board == null)
					board = new HighscoresList(this);
				if(board != null) {
					Populate(board, scores);
					// Stores the populated list back, so later reads of HighscoresList.Daily,
					// Weekly or AllTime see it.
					HighscoresList.GetOrSet(variant.TimeScope, variant.PlayerScope, board);
				}

			}

			/// <summary>
			/// Merges one fetched page into a cached list by rank. Entries from earlier pages that
			/// this page does not cover are kept.
			/// </summary>
			void Populate(HighscoresList board, List<PlayerScore> scores) {
				var Entries = board.Entries;

				// repopulate based on the rank values
				// prepopulated data:   1 2 4 5
				// list of:             1 3
				// resulting:           1 2 3 4 5
				int oldIndex = 0, newIndex = 0;
				for(; newIndex < scores.Count; newIndex++) {
					var line = scores[newIndex];
					// Entries is kept sorted by Rank ascending. Skip past every cached entry
					// ranked above the incoming line, so oldIndex lands on the first entry whose
					// rank is equal to or below it.
					while(oldIndex < Entries.Count && Entries[oldIndex].Rank < line.rank) {
						oldIndex++;
					}
					// When every cached entry ranks above the incoming line, oldIndex equals
					// Entries.Count, and the insert below appends at the end.
					if(oldIndex < Entries.Count) {
						// remove a blocking value if encountered
						if(Entries[oldIndex].Rank == line.rank) {
							// A cached entry with the same rank is replaced rather than kept
							// beside the new one. Without this, a refreshed page would duplicate
							// ranks, for example two entries ranked 3.
							Entries.RemoveAt(oldIndex);
						}
					}
					string tag = null;
					object possibleTag;
					// The tag is read only when the custom field exists and holds a string. Any
					// other value leaves the entry's Tag null.
					if(line.fields.TryGetValue("tag", out possibleTag) && possibleTag is string) {
						tag = (string)possibleTag;
					}

					// Inserting at oldIndex keeps the list sorted. Because oldIndex is not reset
					// between lines, the incoming scores must arrive in ascending rank order, or
					// later lines would be placed out of order.
					Entries.Insert(oldIndex, new HighscoresList.Entry(line.playerid, line.rank, line.playername, line.points, tag, line.date));
				}
			}

			public void PostScore(string platformId, long score, string scoreTag) {
				Debug.Log("Posting score " + score);

				var save = new PlayerScore{
					playerid = UserId, 
					playername = string.IsNullOrEmpty(DisplayName) ?  "Unknown" : DisplayName, 
					points = (int)score, 
					table="highscores", 
					allowduplicates = false,
					fields = new PDictionary{
						{"tag", scoreTag},
					},
				};

				// The refresh is triggered only after the save callback returns, success or not,
				// so the fetched lists can include the new score.
				Playtomic.Leaderboards.Save(save, r => {
					Debug.Log("Score posting: " + (r.success ? "Success!" : r.errormessage));
					UpdateLeaderboards();
				});

				// A local copy of the score is stored under the same key scheme the local backends
				// read.
				PlayerPrefs.SetInt(GetLeaderboardKey(platformId, "Score"), (int)score);
				PlayerPrefs.SetString(GetLeaderboardKey(platformId, "ScoreTag"), scoreTag);
				PlayerPrefs.Save();
			}
		}
	}
}
