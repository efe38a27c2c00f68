/*
 * Exercises the gaming backend, social score keeping, the server leaderboard, native callbacks and
 * share links. Gaming holds one static backend per process, so each gaming test logs out first and
 * runs frames after each call to let its asynchronous steps finish. The server test loads a second
 * copy of the game's assembly to get a backend with empty static state and reaches it through
 * reflection and dynamic calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Loader;
using DORDETEC;
using SimpleJson;
using UnityEngine;
using Xunit;

public class GamingTests
{
	/// <summary>Gaming is one static backend per process, so each test starts from a logged-out editor backend.</summary>
	static MainScene LoggedOut(string prefsFolder = null)
	{
		var scene = Scene.Start(prefsFolder);
		Gaming.Logout();
		// Two tenths of a second let the logout finish before the test goes on.
		Scene.Run(0.2f);
		return scene;
	}

	static void Login(bool isUserInitiated)
	{
		Gaming.Login(isUserInitiated);
		Scene.Run(0.2f);
	}

	[Fact]
	public void UserLogin_LoadsAchievementsAndLeaderboardsFromTheConfig()
	{
		LoggedOut();
		Login(true);
		Assert.True(Gaming.IsLoaded);
		// FruitTotal0 is an incremental achievement with a target of 100.
		Assert.Equal(AchievementTypes.Incremental, Gaming.GetAchievement("FruitTotal0").AchievementType);
		Assert.Equal(100, Gaming.GetAchievement("FruitTotal0").TargetValue);
		Assert.Equal(AchievementTypes.Unlockable, Gaming.GetAchievement("AllUpgrades").AchievementType);
		Assert.NotNull(Gaming.GetLeaderboard(SocialConfig.GetNames().Leaderboard));
	}

	[Theory]
	[InlineData(0, LoadStates.NotLoaded)]
	[InlineData(1, LoadStates.Loaded)]
	public void SilentLogin_NeedsASavedLogin(int saved, LoadStates expected)
	{
		LoggedOut();
		PlayerPrefs.SetInt("DORDETEC.Gaming.Fake.IsLoginSaved", saved);
		// A silent login succeeds only when a saved login flag of 1 is found.
		Login(false);
		Assert.Equal(expected, Gaming.LoadState);
	}

	[Theory]
	[InlineData(40, 20, 0, false, 40)]
	[InlineData(40, 0, 70, false, 100)]
	[InlineData(0, 0, -5, false, 0)]
	[InlineData(120, 0, 0, false, 100)]
	[InlineData(0, 0, 0, true, 100)]
	public void AchievementProgress_PersistsAndClamps(int set, int setAgain, int increment, bool unlock, int expected)
	{
		LoggedOut();
		Login(true);
		var fruit = Gaming.GetAchievement("FruitTotal0");
		// Traced cases: 40 then 20 stays at 40 because a set does not lower the value, 40 + 70 is
		// clamped to 100, 0 - 5 is clamped to 0, 120 is clamped to 100, and an unlock goes
		// straight to 100.
		Gaming.SetAchievement(fruit, set);
		Gaming.SetAchievement(fruit, setAgain);
		Gaming.IncrementAchievement(fruit, increment);
		if (unlock) Gaming.UnlockAchievement(fruit);
		Gaming.UpdateAchievements();
		Scene.Run(0.2f);
		Assert.Equal(expected, fruit.CurrentValue);
		// The achievement counts as unlocked exactly when its value is at the target of 100.
		Assert.Equal(expected == 100 ? AchievementStates.Unlocked : AchievementStates.Locked, fruit.State);
	}

	[Fact]
	public void SocialPostScore_KeepsTheBestsAndPostsThePendingScoreOnceLoaded()
	{
		var social = LoggedOut().Social;
		// While logged out, 200 after 300 leaves both bests and the pending score at 300.
		social.PostScore(300, "T:Paradise|A:Pig");
		social.PostScore(200, "T:Paradise|A:Cow");
		Scene.Run(0.2f);
		Assert.Equal((300, 300, 300), (social.AllTimeHighScore, social.DailyHighScore, social.PostPendingScore.Value.Score));

		Login(true);
		Gaming.UpdateLeaderboards();
		Scene.Run(0.2f);
		// After login and an update, the pending score is posted, cleared and ranked first.
		Assert.Null(social.PostPendingScore);
		var standing = Gaming.GetLeaderboard("Main").GetStanding(LeaderboardTimeScopes.AllTime, LeaderboardPlayerScopes.Public);
		Assert.Equal((1L, 300L), (standing.Rank, standing.Score));
	}

	[Fact]
	public void SocialBests_SurviveARestartAndTheDailyBestStartsOverNextDay()
	{
		string prefs = Scene.NewPrefsFolder();
		LoggedOut(prefs).Social.PostScore(300);
		// Starting again with the same prefs folder reloads the saved bests and the pending score.
		var social = LoggedOut(prefs).Social;
		Assert.Equal((300, 300, 300), (social.AllTimeHighScore, social.DailyHighScore, social.PostPendingScore.Value.Score));

		// Dating the daily best to yesterday makes the next post start a new day, so 100 becomes
		// the daily best while the all-time best and the pending score stay at 300.
		social.DailyHighScoreDate = DateTime.Now.Date.AddDays(-1);
		social.PostScore(100);
		Assert.Equal((300, 100, 300), (social.AllTimeHighScore, social.DailyHighScore, social.PostPendingScore.Value.Score));
	}
}

public class ServerLeaderboardTests
{
	[Fact]
	public void PostingThenListing_FillsTheHighscoresInRankOrder()
	{
		Scene.Empty();
		// Save seeds the server's highscores table directly, so entries can be listed without
		// posting through a backend.
		Save("ann", "Ann", 500, "A:Pig|T:Paradise");
		Save("bob", "Bob", 100, null);
		// The editor backend of this process already holds the "Main" board, and the server backend
		// adds its own, so it runs in a fresh copy of the game's assembly.
		var game = new AssemblyLoadContext("server").LoadFromAssemblyPath(typeof(Gaming).Assembly.Location);
		var gaming = game.GetType("DORDETEC.Gaming");
		dynamic server = Activator.CreateInstance(game.GetType("DORDETEC.Gaming+PlaytomicGamingImpl"));
		// An id with no saved name is listed as Unknown.
		server.PostScore("derp", 300L, "A:Cow|T:Winter");
		// Entries are ranked from 1 by descending score, and a missing tag prints as an empty
		// string.
		Assert.Equal(new[] { "1 Ann 500 A:Pig|T:Paradise", "2 Unknown 300 A:Cow|T:Winter", "3 Bob 100 " }, Entries(gaming, "Daily"));

		Save("cid", "Cid", 1000, null);
		// Cid is saved after the first listing, and the update refreshes the all-time list to four
		// entries.
		server.UpdateLeaderboards();
		Assert.Equal(new[] { "1 Cid 1000 ", "2 Ann 500 A:Pig|T:Paradise", "3 Unknown 300 A:Cow|T:Winter", "4 Bob 100 " }, Entries(gaming, "AllTime"));
		dynamic main = gaming.GetMethod("GetLeaderboard").Invoke(null, new object[] { "Main" });
		// Enum value 0 of each scope type, named allTime and everyone here, is built by value
		// because the enums come from the second assembly copy.
		dynamic allTime = Enum.ToObject(game.GetType("DORDETEC.LeaderboardTimeScopes"), 0), everyone = Enum.ToObject(game.GetType("DORDETEC.LeaderboardPlayerScopes"), 0);
		// The backend's own 300 is third behind Cid and Ann.
		Assert.Equal(3L, (long)main.GetStanding(allTime, everyone).Rank);
	}

	[Theory]
	[InlineData("A:Pig|T:Winter", "Pig", "Winter")]
	[InlineData("T:Paradise|X:1|A:Cow", "Cow", "Paradise")]
	[InlineData("T:Winter|A:", "", "Winter")]
	[InlineData("A:Pig|Winter", "Pig", null)]
	[InlineData(null, null, null)]
	public void ScoreTag_GivesTheAnimalAndTheme(string tag, string animal, string theme)
	{
		// The tag is split on "|" into "A:" and "T:" pairs. Unknown keys and parts without a colon
		// are skipped, an empty value gives "", and a null tag gives nulls.
		var metadata = PlaytomicLeaderboards.ScoreMetadata.Parse(tag);
		Assert.Equal((animal, theme), (metadata.Animal, metadata.Theme));
	}

	static void Save(string id, string name, long points, string tag)
	{
		var fields = new PDictionary();
		// A null tag is left out of the fields.
		if (tag != null) fields.Add("tag", tag);
		Playtomic.Leaderboards.Save(new PlayerScore { playerid = id, playername = name, points = points, table = "highscores", fields = fields }, null);
	}

	static string[] Entries(Type gaming, string scope)
	{
		dynamic list = gaming.GetNestedType("HighscoresList").GetField(scope).GetValue(null);
		var lines = new List<string>();
		foreach (dynamic e in list.Entries) lines.Add(e.Rank + " " + e.Name + " " + e.Score + " " + e.Tag);
		return lines.ToArray();
	}
}

public class NativeCallbackTests
{
	static void Send(string message)
	{
		// Native messages reach the dispatcher object through SendMessage, each one as a callback
		// id, a colon and a payload.
		GameObject.Find(Dispatch.SingletonName).SendMessage("OnNativeMessage", message);
	}

	[Fact]
	public void JsonCallbacks_ParseTheCodeAndTheBody()
	{
		Scene.Empty();
		var got = new List<string>();
		// The expected results map the codes 0, 1 and 2 to None, PendingAction and NotLoggedIn. A
		// JSON callback gets a null body when the payload has none.
		string json = InteropUtils.CreateResponseCallback<GamingErrors, JsonObject>((code, body) => got.Add(code + " " + (body == null ? "none" : body["playerId"])), true);
		// Here the body is read into a nested Response holding its own code and a long array.
		string poco = InteropUtils.CreateResponseCallback<GamingErrors, InteropUtils.Response<GamingErrors, long[]>>((code, body) => got.Add(code + " " + body.code + " " + string.Join(",", body.body)));
		// A code-only callback takes a bare number as its payload.
		string codeOnly = InteropUtils.CreateCodeCallback<GamingErrors>(code => got.Add(code.ToString()));
		Send(json + ":{\"code\":2,\"body\":{\"playerId\":\"p:1\"}}");
		Send(json + ":{\"code\":1}");
		Send(poco + ":{\"code\":0,\"body\":{\"code\":1,\"body\":[3,4]}}");
		Send(codeOnly + ":2");
		Assert.Equal(new[] { "NotLoggedIn p:1", "PendingAction none", "None PendingAction 3,4", "NotLoggedIn" }, got);
	}
}

public class SharingTests
{
	[Fact]
	public void Share_OpensFacebookAndTwitterLinksBuiltFromThePayload()
	{
		Scene.Empty();
		// Each field is percent-encoded into the share URL, and the hashtags are joined by a
		// comma, encoded as %2C.
		var payload = new SharePayload { Title = "Run", MessageBody = "I scored 300", ImageUrl = "http://x.io/i.png", Hashtags = new[] { "run", "pig" } };
		Sharing.Share(ShareTargets.Facebook, payload);
		Sharing.Share(ShareTargets.Twitter, payload);
		Assert.Equal(new[] {
			"https://www.facebook.com/dialog/feed?name=Run&description=I%20scored%20300&redirect_uri=https%3A%2F%2Ffacebook.com&link=http%3A%2F%2Fx.io%2Fi.png&picture=http%3A%2F%2Fx.io%2Fi.png",
			"https://twitter.com/intent/tweet?text=I%20scored%20300&url=http%3A%2F%2Fx.io%2Fi.png&hashtags=run%2Cpig",
		}, Engine.OpenedUrls);
	}
}
