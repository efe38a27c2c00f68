/*
 * Plays whole rounds of MainScene through its menus, driven by simulated clicks, key presses, taps
 * and time steps. Covers the end screen, pause and escape, revive offers, share links and
 * interstitial ads. The helpers Play and RunToEndScreen bring a fresh scene to the stage each test
 * needs. Stub statics such as Advertisement.Ready and InterstitialAd.Fill are set per case and put
 * back in finally blocks, so later tests see ready ads again.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

/// <summary>The round's flow from the start: game over, pause, revive, sharing and interstitials.</summary>
public class FlowTests
{
	MainScene scene;
	Animal Hero { get { return scene.Hero; } }
	/// <summary>
	/// The menu the scene's menu manager shows now, compared by reference with the scene's menus.
	/// </summary>
	Menu Current { get { return scene.Menus.CurrentMenu; } }

	/// <summary>Builds MainScene with the tutorial done and clicks play on the main menu.</summary>
	void Play(string prefs = null)
	{
		scene = Scene.Start(prefs);
		scene.UnlocksManager.TutorialState = UnlocksManager.TutorialStates.Off;
		// Three seconds lets the main menu come up before the play click.
		Scene.Run(3f);
		Scene.Click("play");
	}

	/// <summary>Runs until the end screen shows, jumping off island ends while the score is at most jumpUpTo.</summary>
	void RunToEndScreen(int jumpUpTo = -1)
	{
		// The loop is capped at 1800 frames so a round that never ends fails the assertion below
		// rather than hanging. The hero jumps only within 1.2 units of its island's right end
		// while grounded and while the score is at most jumpUpTo. With the default of -1, a score
		// of 0 or more never jumps, so the hero runs off at the first gap.
		for (int i = 0; i < 1800 && Current != scene.EndGameUI; i++)
		{
			if (scene.Game.Score <= jumpUpTo && Hero.IsGrounded && Hero.RunningIsland.RightX - Hero.Position.x < 1.2f) Engine.Key(KeyCode.Space);
			Engine.Step(Scene.FrameTime);
		}
		Assert.Same(scene.EndGameUI, Current);
	}

	T Place<T>(Obstacle prefab, float x) where T : Component
	{
		// Turns a world x into an offset from the start island, where the prefab is placed at
		// height 0.
		return prefab.Place(scene.StartIsland, new Vector2(x - scene.StartIsland.Position.x, 0f)).GetComponent<T>();
	}

	[Fact]
	public void GameOverShowsTheRoundAndBanksItsFruitThenUpgradesOpensTheAnimals()
	{
		Play();
		Scene.Run(1.2f);
		// The fruit is placed two units ahead so the hero runs through it before falling, giving
		// GameFruit at least 1.
		Place<Fruit>(scene.FruitPrefab, Hero.Position.x + 2f);
		int currency = scene.UnlocksManager.FruitCurrency;

		RunToEndScreen();
		Scene.Run(4f);

		foreach (var label in new[] { "Distance", "Best", "Daily", "Fruit" }) Assert.NotNull(Engine.FindDrawn(label));
		Assert.NotNull(Engine.FindDrawn(scene.Game.Score.ToString()));
		Assert.True(scene.Game.GameFruit >= 1);
		// The round's fruit is added to the lasting FruitCurrency once the end screen is up.
		Assert.Equal(currency + scene.Game.GameFruit, scene.UnlocksManager.FruitCurrency);
		Scene.Click("upgrades");
		Assert.Same(scene.AnimalSelectMenu, Current);
	}

	[Fact]
	public void LosingTheLastHeartEndsTheRoundOnDryLand()
	{
		Play();
		Scene.Run(1.2f);
		// With no invulnerable time after a hit, each bramble in the row counts.
		Hero.InvulnerableTime = 0f;
		// Hearts regrow between hits, so the last one takes one hit more than HPMax.
		for (int i = 0; i <= Hero.HPMax; i++) Place<Bramble>(scene.BramblePrefab, Hero.Position.x + 2f + i);

		Scene.Run(1f);
		Assert.True(Hero.IsDead);
		Assert.False(Hero.IsInWater);
		Scene.Run(Hero.GameOverDelay + 0.1f);
		Assert.Same(scene.EndGameUI, Current);
	}

	[Fact]
	public void PauseStopsTheRoundResumeGoesOnAndMenuLeavesIt()
	{
		Play();
		Scene.Run(1.2f);
		Scene.Click("pause");
		float x = Hero.Position.x;
		Scene.Run(1f);

		Assert.Same(scene.PausedMenu, Current);
		// Pausing sets timeScale to 0, so over the second of running the hero's x does not change.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(scene.MusicPlayer.IsPaused);
		Assert.Equal(x, Hero.Position.x);

		Scene.Click("resume");
		Scene.Run(0.3f);
		Assert.Same(scene.InGameUI, Current);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(scene.MusicPlayer.IsPaused);
		Assert.True(Hero.Position.x > x);

		Scene.Click("pause");
		Scene.Run(1f);
		Scene.Click("menu");
		Scene.Run(1f);
		Assert.Same(scene.MainMenu, Current);
		Assert.Equal(1f, Time.timeScale);
		// Leaving through the menu puts timeScale back to 1 while the hero stays paused.
		Assert.True(Hero.Paused);
	}

	[Theory]
	[InlineData("escape")]
	[InlineData("pause")]
	public void EscapeAlsoPausesAndTheRoundGoesOnAfterEscapeOrThePauseButton(string leave)
	{
		Play();
		Scene.Run(1.2f);
		Engine.Key(KeyCode.Escape);
		Scene.Run(1f);
		Assert.Same(scene.PausedMenu, Current);
		float distance = Hero.Distance;

		// A second Escape needs one frame to be read before the run that follows.
		if (leave == "escape") { Engine.Key(KeyCode.Escape); Engine.Step(Scene.FrameTime); }
		else Scene.Click(leave);
		Scene.Run(0.3f);

		Assert.Same(scene.InGameUI, Current);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Hero.Distance > distance);
	}

	[Fact]
	public void ReviveWatchesTheAdAndTheRoundGoesOnOnce()
	{
		Play();
		// Jumping gaps up to 50 m takes the score past 50. That score, together with a ready ad,
		// is the case where the end screen offers the revive.
		RunToEndScreen(jumpUpTo: 50);
		Scene.Run(3f);
		Assert.True(scene.EndGameUI.WaitingOnAdWatch);
		Assert.NotNull(Engine.FindDrawn("You can watch an ad to revive!"));
		int score = scene.Game.Score;

		Scene.Click("Yes");
		Assert.Same(scene.InGameUI, Current);
		Assert.Equal(1, scene.Game.ReviveCount);
		Assert.False(Hero.IsDead);
		// The revive used the rewarded ad, so none is ready afterwards. On the second end screen
		// no revive is offered.
		Assert.False(scene.Adverts.GetIsReady());
		Scene.Run(1f);
		Assert.True(scene.Game.Score > score);

		RunToEndScreen();
		Assert.False(scene.EndGameUI.WaitingOnAdWatch);
	}

	[Theory]
	[InlineData(false, 50)]
	[InlineData(true, -1)]
	public void NoReviveIsOfferedWithoutAReadyAdOrOver50m(bool adReady, int jumpUpTo)
	{
		// Advertisement.Ready is a static of the ads stub, so the finally block restores it for
		// the other tests.
		Advertisement.Ready = adReady;
		try
		{
			Play();
			// This tells AdvertManager directly that no reward ad is ready.
			if (!adReady) AdvertManager.NotifyRewardAdReady(false);
			RunToEndScreen(jumpUpTo);
			// The score passes 50 only in the case that jumps gaps. Either missing condition, no
			// ready ad or 50 m not passed, leaves the end screen with no offer.
			Assert.Equal(jumpUpTo > 0, scene.Game.Score > 50);
			Assert.False(scene.EndGameUI.WaitingOnAdWatch);
		}
		finally { Advertisement.Ready = true; }
	}

	[Theory]
	[InlineData("No", 0, 0)]
	[InlineData("Yes", 1, 1)]
	public void NoGivesTheEndScreenAndAfterAPurchaseYesRevivesWithoutAnAd(string answer, int purchases, int revives)
	{
		Play();
		scene.Store.PurchaseCount = purchases;
		RunToEndScreen(jumpUpTo: 50);
		Scene.Run(3f);

		// After a purchase the offer reads "Revive for free!", and Yes revives without showing an
		// ad. In both cases the ad stays ready.
		Assert.NotNull(Engine.FindDrawn(purchases == 0 ? "You can watch an ad to revive!" : "Revive for free!"));
		Scene.Click(answer);
		Scene.Run(0.5f);

		Assert.Equal(revives, scene.Game.ReviveCount);
		Assert.True(scene.Adverts.GetIsReady());
		Assert.Same(revives == 1 ? (Menu)scene.InGameUI : scene.EndGameUI, Current);
		Assert.Null(Engine.FindDrawn("Revive?"));
	}

	void EndScreenWithShareButtons()
	{
		Play();
		RunToEndScreen();
		Scene.Run(5f);
		// The URL list is cleared so only the share clicks below are counted.
		Engine.OpenedUrls.Clear();
	}

	[Fact]
	public void ShareButtonsOpenFacebookAndTwitterWithTheScoreAnimalAndTheme()
	{
		EndScreenWithShareButtons();
		string score = scene.Game.Score.ToString(), theme = scene.ThemeManager.CurrentTheme.Name;

		Scene.Click("facebook");
		Scene.Click("twitter");

		Assert.Equal(2, Engine.OpenedUrls.Count);
		Assert.StartsWith("https://www.facebook.com/dialog/feed?app_id=", Engine.OpenedUrls[0]);
		// The Facebook description and the tweet carry the score, the animal name Lion and the
		// current theme, with spaces encoded as %20 and # as %23.
		Assert.Contains("&description=Lion%20dashed%20through%20" + score + "m%20of%20" + theme + ",", Engine.OpenedUrls[0]);
		Assert.StartsWith("https://twitter.com/intent/tweet/?text=Scored%20" + score + "%20with%20%23Lion&url=", Engine.OpenedUrls[1]);
	}

	[Theory]
	[InlineData(20, 0, "614L")]
	[InlineData(100, 1, "864P")]
	[InlineData(255, 2, "1FFr")]
	public void TheSharedKeyHoldsTheScoreInHexTheAnimalAndTheThemesInitial(int score, int animal, string key)
	{
		// The animal is changed and the end screen's score is overwritten after the screen shows,
		// so the key is built from these values at click time. The score's hex digits appear in
		// the key: 20 is 14, 100 is 64 and 255 is FF. The test adds the theme's first letter.
		EndScreenWithShareButtons();
		scene.Game.ChangeHeroVariant(scene.UnlocksManager.Animals[animal]);
		scene.EndGameUI.GameScore = score;

		Scene.Click("twitter");

		Assert.Contains("t.php?key=" + key + scene.ThemeManager.CurrentTheme.Name[0] + "&", Assert.Single(Engine.OpenedUrls));
	}

	/// <summary>Clicks play on the main menu, then leaves the round through pause and menu.</summary>
	void PlayAndLeave()
	{
		// Each call counts as one play that goes through pause and the menu back to the main menu.
		Scene.Click("play");
		Scene.Run(0.5f);
		Scene.Click("pause");
		Scene.Run(1f);
		Scene.Click("menu");
		Scene.Run(1.5f);
	}

	[Fact]
	public void AnInterstitialShowsOnTheFifthPlayAndATapReturnsToTheRound()
	{
		scene = Scene.Start();
		scene.UnlocksManager.TutorialState = UnlocksManager.TutorialStates.Off;
		Scene.Run(3f);
		int shown = InterstitialAd.ShownCount;
		for (int i = 0; i < 4; i++) PlayAndLeave();
		// Four plays show no interstitial. The fifth play click does, and the tap-to-break menu
		// appears at once.
		Assert.Equal(shown, InterstitialAd.ShownCount);

		Scene.Click("play");
		Assert.Same(scene.TapToBreakMenu, Current);
		Assert.Equal(shown + 1, InterstitialAd.ShownCount);
		Scene.Run(0.5f);
		Assert.NotNull(Engine.FindDrawn("Tap to break free!"));

		// The tap lands at the centre of the stub's 1280 by 720 screen.
		Engine.Tap(new Vector2(640f, 360f));
		Scene.Run(1.5f);
		Assert.Same(scene.InGameUI, Current);
		Assert.False(Hero.Paused);
	}

	[Theory]
	[InlineData("", true)]
	[InlineData("purchase", false)]
	[InlineData("since view", false)]
	[InlineData("first ads", false)]
	[InlineData("time", false)]
	[InlineData("not loaded", false)]
	[InlineData("loaded on the retry", true)]
	[InlineData("after a view", false)]
	public void AnInterstitialNeedsNoPurchaseEnoughAttemptsTimeAndALoadedAd(string failing, bool shows)
	{
		scene = Scene.Start();
		var ads = scene.Interstitials;
		// Both attempt counters start at their limits, so with no failing case all conditions hold
		// and the ad shows.
		ads.AdAttempts = ads.AttemptsBeforeFirstAd;
		ads.AdAttemptsSinceView = ads.AttemptsBetweenViews;
		if (failing == "purchase") scene.Store.PurchaseCount = 1;
		// Each case breaks exactly one condition. "since view" and "first ads" put the counters
		// below their limits. "time" makes the last ad only SecondsBetweenAds - 5 seconds old, 5 s
		// short of the gap. "after a view" shows one ad, then clears the time, so only the
		// counters that the view reset fail.
		if (failing == "since view") ads.AdAttemptsSinceView -= 2;
		if (failing == "first ads") ads.AdAttempts--;
		if (failing == "time") ads.LastAdTime = DateTime.Now.AddSeconds(5 - ads.SecondsBetweenAds);
		if (failing == "after a view") { Assert.True(ads.TryShowAd()); ads.LastAdTime = DateTime.MinValue; }
		InterstitialAd.Fill = failing != "not loaded" && failing != "loaded on the retry";
		try
		{
			ads.Load();
			// With the stub filling again, running past LoadRetryCooldown lets the ad load on the
			// retry, so it shows.
			if (failing == "loaded on the retry") { InterstitialAd.Fill = true; Scene.Run(ads.LoadRetryCooldown + 1f); }
			int shown = InterstitialAd.ShownCount;
			Assert.Equal(shows, ads.TryShowAd());
			Assert.Equal(shown + (shows ? 1 : 0), InterstitialAd.ShownCount);
		}
		finally { InterstitialAd.Fill = true; }
	}

	[Fact]
	public void AttemptsAndTheLastAdTimeAreKeptAcrossARestart()
	{
		string prefs = Scene.NewPrefsFolder();
		scene = Scene.Start(prefs);
		scene.Interstitials.AdAttemptsSinceView = scene.Interstitials.AttemptsBetweenViews;
		scene.Interstitials.AdAttempts = scene.Interstitials.AttemptsBeforeFirstAd;
		// A show with both counters at their limits succeeds and stores its attempts and time in
		// the prefs folder.
		Assert.True(scene.Interstitials.TryShowAd());

		scene = Scene.Start(prefs);
		var ads = scene.Interstitials;
		// After the restart the attempts read one more than the limit, so the successful show also
		// counted as an attempt. The stored last-ad time is under a minute old, which blocks a new
		// ad even with the view counter at its limit.
		Assert.Equal(ads.AttemptsBeforeFirstAd + 1, ads.AdAttempts);
		Assert.InRange((DateTime.Now - ads.LastAdTime).TotalSeconds, 0, 60);
		ads.AdAttemptsSinceView = ads.AttemptsBetweenViews;
		Assert.False(ads.TryShowAd());
	}
}
