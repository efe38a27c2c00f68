/*
 * Tests for the store, achievements and saved progress, run against the full game scene in a
 * simulated host. Scene.Start builds the scene, Scene.Run advances time, Scene.Click presses a
 * drawn button by its label, and Engine.FindDrawn checks what text was drawn. A purchase goes
 * through only after UnityPurchasing.ApproveNextPurchase, so each test arms it just before the
 * purchase it expects to succeed. The restart tests pass one folder from Scene.NewPrefsFolder to
 * two Scene.Start calls, so the second scene sees only what the first one saved.
 */
using System;
using System.IO;
using System.Linq;
using DORDETEC;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Finds a product by id; First throws when nothing matches, so a mistyped id fails here rather
	/// than at an assertion.
	/// </summary>
	static Purchasable Product(MainScene scene, string id)
	{
		return scene.Store.AvailablePurchases.First(p => p.ProductId == id);
	}

	[Fact]
	public void TheShopShowsTheStoresProductsAndOnlyAPaidPurchaseGrantsOne()
	{
		var scene = Scene.Start();
		Scene.Run(3f);
		Scene.Click("shop");
		Scene.Run(1.5f);
		Assert.NotNull(Engine.FindDrawn("FRUIT PACK"));
		Assert.NotNull(Engine.FindDrawn("A crate of 1000 fruit."));
		Assert.NotNull(Engine.FindDrawn("$0.99"));

		Scene.Click("buy");
		// Without approval the buy click leaves both the fruit and the purchase count at zero.
		Assert.Equal((0, 0), (scene.UnlocksManager.FruitCurrency, scene.Store.PurchaseCount));

		UnityPurchasing.ApproveNextPurchase();
		Scene.Click("buy");
		Assert.Equal((1000, 1), (scene.UnlocksManager.FruitCurrency, scene.Store.PurchaseCount));
		// The paid fruit pack also switches interstitial ads off.
		Assert.False(scene.Interstitials.CanShowAds);
	}

	/// <summary>
	/// Expected fruit is the reward plus 10 gathered minus 5 spent: the pack gives 1000+10-5=1005,
	/// the doubler turns 10 into 20 for 15, unlimited fruit stays at 10 because spending does not
	/// lower it, and the monkey alone gives 10-5=5.
	/// </summary>
	[Theory]
	[InlineData("fruit_pack", 1005, false, false, false)]
	[InlineData("fruit_doubler", 15, true, false, false)]
	[InlineData("unlimited_fruit", 10, false, true, false)]
	[InlineData("monkey", 5, false, false, true)]
	public void APaidProductGrantsOnlyItsOwnRewardAndKeepsItAfterARestart(string id, int fruit, bool doubler, bool unlimited, bool monkey)
	{
		string prefs = Scene.NewPrefsFolder();
		var scene = Scene.Start(prefs);
		UnityPurchasing.ApproveNextPurchase();
		scene.Store.Purchase(Product(scene, id));

		// Starting again on the same prefs folder stands for a restart, so what follows reads only
		// saved state.
		scene = Scene.Start(prefs);
		var unlocks = scene.UnlocksManager;
		unlocks.AddFruitCurrency(10, UnlocksManager.FruitIncomeDomains.Gathered);
		unlocks.Spend(5);
		Assert.Equal((fruit, doubler, unlimited, monkey), (unlocks.FruitCurrency, unlocks.HasFruitDoubler, unlocks.HasUnlimitedFruit, unlocks.Animals.Last().Unlocked));
		// Only the consumable fruit pack is not reported as owned after the restart.
		Assert.Equal(id != "fruit_pack", Product(scene, id).IsOwnedOrInOwnedBundle);
		Assert.Equal(1, scene.Store.PurchaseCount);
	}

	[Fact]
	public void TheStoreAnimalIsUnlockedByItsPurchaseAndNotByFruit()
	{
		var scene = Scene.Start();
		var unlocks = scene.UnlocksManager;
		UnlockAnimal monkey = unlocks.Animals.Last();
		unlocks.AddFruitCurrency(5000, UnlocksManager.FruitIncomeDomains.Bought);

		// AttemptUnlock returns true for the store animal. Still, neither it nor calling Set(true,
		// true) leaves the animal unlocked. No fruit is taken and no "yes" confirmation is drawn.
		Assert.True(unlocks.AttemptUnlock(monkey, null));
		monkey.Set(true, true);
		Scene.Run(0.5f);
		Assert.False(monkey.Unlocked);
		Assert.Equal((0, 5000), (monkey.Cost, unlocks.FruitCurrency));
		Assert.Null(Engine.FindDrawn("yes"));

		UnityPurchasing.ApproveNextPurchase();
		unlocks.AttemptUnlock(monkey, null);
		Assert.True(monkey.Unlocked);
		Assert.Equal(5000, unlocks.FruitCurrency);
	}
}

public class TrophyTests
{
	/// <summary>
	/// Logs out and then back in, with 0.2 s of scene time after each step, so every test starts
	/// from a fresh login.
	/// </summary>
	static MainScene LoggedIn()
	{
		var scene = Scene.Start();
		Gaming.Logout();
		Scene.Run(0.2f);
		Gaming.Login(true);
		Scene.Run(0.2f);
		return scene;
	}

	/// <summary>
	/// Requests an achievement refresh and lets scene time pass before reading the value, so the
	/// read sees the refreshed progress.
	/// </summary>
	static int Progress(string id)
	{
		Gaming.UpdateAchievements();
		Scene.Run(0.2f);
		return Gaming.GetAchievement(id).CurrentValue;
	}

	[Fact]
	public void TheOverlayLogsInThenTrophiesAndScoresOpenAndARoundsScoreIsPosted()
	{
		var scene = Scene.Start();
		Gaming.Logout();
		Scene.Run(3f);
		Assert.NotNull(Engine.FindDrawn("sign in"));

		Scene.Click("sign in");
		Scene.Run(0.2f);
		Assert.True(Gaming.IsLoaded);
		Assert.Null(Engine.FindDrawn("sign in"));
		// The trophies and scores buttons are checked by what they write to the console. Output is
		// captured and restored in the finally block, even if a click throws.
		var log = new StringWriter();
		var console = Console.Out;
		Console.SetOut(log);
		try { Scene.Click("trophies"); Scene.Click("scores"); }
		finally { Console.SetOut(console); }
		Assert.Contains("achievements UI", log.ToString());
		Assert.Contains("leaderboard UI for 'Main'", log.ToString());

		scene.UnlocksManager.TutorialState = UnlocksManager.TutorialStates.Off;
		Scene.Click("play");
		Scene.Run(1.5f);
		// The round is ended and the islands restarted from the hero's position. Waiting past
		// GameOverDelay then brings up the end-game screen whose score is posted.
		scene.Composer.EndRound();
		scene.IslandCollection.BeginRound(scene.Hero.transform);
		Scene.Run(3f + scene.Hero.GameOverDelay);
		Assert.True(scene.EndGameUI.IsActive);
		Gaming.UpdateLeaderboards();
		Scene.Run(0.2f);
		Assert.Equal(scene.Game.Score, Gaming.GetLeaderboard("Main").GetStanding(LeaderboardTimeScopes.AllTime, LeaderboardPlayerScopes.Public).Score);
		Assert.Equal(1, Progress("NoFruitLion"));
	}

	[Theory]
	[InlineData("fruit", "FruitTotal4", 30)]
	[InlineData("brambles", "BramblesSmashed", 2)]
	[InlineData("unlock", "AllAnimals", 2)]
	[InlineData("unlock", "AllUpgrades", 0)]
	[InlineData("unlock maxed", "AllUpgrades", 1)]
	public void GameEventsReportAchievementProgress(string happening, string id, int expected)
	{
		var scene = LoggedIn();
		var unlocks = scene.UnlocksManager;
		if (happening == "fruit") unlocks.AddFruitCurrency(30, UnlocksManager.FruitIncomeDomains.Gathered);
		if (happening == "brambles") { scene.Hero.RunStats.Increment("BramblesSmashed"); scene.Hero.RunStats.Increment("BramblesSmashed"); }
		if (happening.StartsWith("unlock"))
		{
			// AllUpgrades stays at 0 after an unlock unless every upgrade was maxed first. Each
			// one is levelled until LevelUpUpgrade returns false.
			if (happening.EndsWith("maxed"))
				foreach (var animal in unlocks.Animals)
					for (int i = 0; i < animal.UpgradeLevels.Length; i++) while (animal.LevelUpUpgrade(i)) { }
			// Adds exactly the cost of animal 1, so the unlock can be paid for and then confirmed
			// with "yes".
			unlocks.AddFruitCurrency(unlocks.Animals[1].Cost, UnlocksManager.FruitIncomeDomains.Bought);
			unlocks.AttemptUnlock(unlocks.Animals[1], null);
			Scene.Run(0.5f);
			Scene.Click("yes");
		}
		Assert.Equal(expected, Progress(id));
	}
}

public class SavedProgressTests
{
	[Fact]
	public void ProgressSurvivesStoppingAndStartingWithTheSamePrefsFolder()
	{
		string prefs = Scene.NewPrefsFolder();
		var scene = Scene.Start(prefs);
		var unlocks = scene.UnlocksManager;
		unlocks.TutorialState = UnlocksManager.TutorialStates.Off;
		scene.Menus.GotoMenu(scene.InGameUI);
		Scene.Run(1.5f);
		// Puts a fruit 2 units ahead of the hero, with the position given relative to the start
		// island.
		scene.FruitPrefab.Place(scene.StartIsland, new Vector2(scene.Hero.Position.x + 2f - scene.StartIsland.Position.x, 0f));
		Scene.Run(0.5f);
		scene.Composer.EndRound();
		scene.IslandCollection.BeginRound(scene.Hero.transform);
		Scene.Run(3f + scene.Hero.GameOverDelay);
		int score = scene.Game.Score;

		UnlockAnimal pig = unlocks.Animals[1];
		UnlockTheme winter = unlocks.Themes[1];
		// Exactly the pig's and the winter theme's costs are added and spent, so only the fruit
		// gathered in the round is left, hence 1 after the restart.
		unlocks.AddFruitCurrency(pig.Cost + winter.Cost, UnlocksManager.FruitIncomeDomains.Bought);
		unlocks.AttemptUnlock(pig, null);
		Scene.Run(0.5f);
		Scene.Click("yes");
		pig.LevelUpUpgrade(0);
		scene.Game.SetStartHero(pig);
		unlocks.DoUnlock(winter);
		scene.ThemeManager.SetTheme(winter.Theme);
		scene.MusicPlayer.ChangeMuted(true);
		scene.SoundPlayer.ChangeMuted(true);
		VibrationManager.Instance.IsMuted = true;
		scene.QualityManager.HighQuality = false;
		// Stopping the host, as Unity does on quitting, saves PlayerPrefs.
		Engine.Broadcast("OnApplicationQuit");
		PlayerPrefs.Save();

		scene = Scene.Start(prefs);
		unlocks = scene.UnlocksManager;
		Assert.Equal(1, unlocks.FruitCurrency);
		Assert.True(unlocks.Animals[1].Unlocked && unlocks.Themes[1].Unlocked);
		Assert.Equal(1, unlocks.Animals[1].UpgradeLevels[0]);
		Assert.Equal(pig.name, scene.Hero.name);
		Assert.Equal(winter.Theme.Name, scene.ThemeManager.CurrentTheme.Name);
		Assert.True(scene.MusicPlayer.IsMuted && scene.SoundPlayer.IsMuted && VibrationManager.Instance.IsMuted);
		Assert.False(scene.QualityManager.HighQuality);
		// The single round's score is both the all-time best and the daily best.
		Assert.Equal((score, score), (scene.Social.AllTimeHighScore, scene.Social.DailyHighScore));
	}
}
