/*
 * Drives the animals, worlds and options menus by clicking drawn labels, then checks fruit
 * balances, unlock states and settings. Each helper starts a scene, sets the fruit balance before
 * the first frames run, clicks the menu's main-menu button and waits for it to open. Tests that
 * restart pass one shared prefs folder to Scene.Start, so a second scene reads the PlayerPrefs
 * saved by the first.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AnimalsMenuTests
{
	MainScene scene;
	/// <summary>
	/// First throws when no animal has that identifier.
	/// </summary>
	UnlockAnimal Animal(string name) { return scene.UnlocksManager.Animals.First(a => a.Identifier == name); }

	void OpenAnimals(int fruit)
	{
		scene = Scene.Start();
		scene.UnlocksManager.FruitCurrency = fruit;
		// The fruit is set before these frames so the menu opens already showing the new balance.
		Scene.Run(3f);
		Scene.Click("animals");
		Scene.Run(2f);
	}

	[Fact]
	public void ALockedAnimalIsUnlockedForFruitAndBecomesTheHero()
	{
		OpenAnimals(600);
		// The arrow key moves the selection to the next animal, which the confirmation text shows
		// is the Pig.
		Engine.Key(KeyCode.RightArrow);
		Scene.Run(1f);
		// The price button is found by its drawn text, here the Pig's cost of 500.
		Scene.Click("500");
		Scene.Run(1f);
		Assert.NotNull(Engine.FindDrawn("spend 500 fruit for Pig?"));
		Scene.Click("yes");

		Assert.True(Animal("Pig").Unlocked);
		// 600 - 500 fruit.
		Assert.Equal(100, scene.UnlocksManager.FruitCurrency);
		Assert.Equal("Pig", scene.Hero.name);
		// The chosen animal is saved to PlayerPrefs, which lets it be restored on the next start.
		Assert.Equal("Pig", PlayerPrefs.GetString(UnlocksManager.CurrentAnimalPrefsKey));
	}

	[Fact]
	public void WithTooLittleFruitTheDialogOffersTheShop()
	{
		OpenAnimals(400);
		// With 400 fruit the Pig's 500 cannot be paid, so the dialog's ok leads to the shop and
		// the balance stays as it was.
		Scene.Click("pig");
		Scene.Run(1f);
		Scene.Click("500");
		Scene.Run(1f);
		Scene.Click("ok");

		Assert.Same(scene.ShopMenu, scene.Menus.CurrentMenu);
		Assert.False(Animal("Pig").Unlocked);
		Assert.Equal(400, scene.UnlocksManager.FruitCurrency);
	}

	[Fact]
	public void TheLastLevelCostsMostThenThePathOnlyBobbles()
	{
		OpenAnimals(1000);
		var lion = Animal("Lion");
		// Level 4 of the first upgrade is one short of the maximum of 5 reached below.
		lion.UpgradeLevels[0] = 4;

		Scene.Click("speed");
		Scene.Click("confirm");
		// The last level costs 1000 - 700 = 300.
		Assert.Equal(700, scene.UnlocksManager.FruitCurrency);
		Assert.True(lion.IsUpgradeMaxed(0));
		// At the maximum level the hero's minimum run speed is 2.5 above the archetype's base.
		Assert.Equal(lion.Archetype.BaseFeatures.RunSpeedMin + 2.5f, scene.Hero.Features.RunSpeedMin);

		Scene.Run(1f);
		Scene.Click("speed");
		// Further speed clicks on a maxed upgrade charge nothing and play the "maxed" sound.
		Scene.Click("speed");
		Assert.Equal(5, lion.UpgradeLevels[0]);
		Assert.Equal(700, scene.UnlocksManager.FruitCurrency);
		Assert.Contains("maxed", AudioSource.Played);
	}

	[Fact]
	public void ABalanceSpentBeforeTheConfirmationLeavesTheAnimalLocked()
	{
		scene = Scene.Start();
		scene.UnlocksManager.FruitCurrency = 600;
		// The confirmation dialog opens while the balance is 600, and the balance drops to 400
		// before yes is clicked, so the asserts need the price to be checked again when yes is
		// clicked.
		scene.UnlocksManager.AttemptUnlock(Animal("Pig"), null);
		Scene.Run(1f);
		scene.UnlocksManager.FruitCurrency = 400;
		Scene.Click("yes");

		Assert.False(Animal("Pig").Unlocked);
		Assert.Equal(400, scene.UnlocksManager.FruitCurrency);
	}
}

public class WorldsMenuTests
{
	MainScene scene;

	/// <summary>Taps Winter, the first locked world (drawn with a padlock), and lets its preview come in.</summary>
	static void TapWinter()
	{
		// The tap goes to the centre of the first drawn padlock.
		Engine.Tap(Engine.Drawn.First(d => d.Texture == "padlock").Rect.center);
		Scene.Run(1f);
	}

	void OpenWorlds(int fruit, string prefs = null)
	{
		scene = Scene.Start(prefs);
		scene.UnlocksManager.FruitCurrency = fruit;
		Scene.Run(3f);
		Scene.Click("worlds");
		Scene.Run(3f);
	}

	[Fact]
	public void AnUnlockedWorldBecomesTheThemeAndIsKeptAcrossARestart()
	{
		string prefs = Scene.NewPrefsFolder();
		// The shared prefs folder lets the restart below read the theme saved here.
		OpenWorlds(1500, prefs);
		TapWinter();
		Assert.NotNull(Engine.FindDrawn("spend 1000 fruit for Winter?"));
		Scene.Click("yes");
		Scene.Run(1f);

		var winter = scene.ThemeManager.CurrentTheme;
		Assert.Equal("Winter", winter.Name);
		// 1500 - 1000 fruit.
		Assert.Equal(500, scene.UnlocksManager.FruitCurrency);
		// The bought theme reaches the island composer, the start island's biome, the water and
		// the UI frame.
		Assert.Same(winter.Biomes, scene.Composer.Biomes);
		Assert.Same(winter.Biomes[0], scene.StartIsland.Biome);
		Assert.Same(winter.Water, scene.Water.Config);
		Assert.Equal("winter window", scene.UIResources.WindowFrame.Style.normal.background.name);

		// Starting again with the same folder reloads the saved theme and hands its water to the
		// scene.
		scene = Scene.Start(prefs);
		Assert.Equal("Winter", scene.ThemeManager.CurrentTheme.Name);
		Assert.Same(scene.ThemeManager.CurrentTheme.Water, scene.Water.Config);
	}

	[Fact]
	public void ALockedWorldIsOnlyPreviewedUntilItIsBought()
	{
		OpenWorlds(1500);
		TapWinter();
		// Tapping a locked world previews it as the current theme, and "no" returns to Paradise
		// without buying it.
		Assert.Equal("Winter", scene.ThemeManager.CurrentTheme.Name);
		Scene.Click("no");
		Scene.Run(2f);

		Assert.Equal("Paradise", scene.ThemeManager.CurrentTheme.Name);
		Assert.False(scene.UnlocksManager.Themes[1].Unlocked);
		Assert.Equal(1500, scene.UnlocksManager.FruitCurrency);
	}

	[Fact]
	public void AnUnknownSavedWorldFallsBackToTheFirst()
	{
		string prefs = Scene.NewPrefsFolder();
		// Empty points PlayerPrefs at the folder, so the saved string is there when Start resets
		// the engine onto the same folder.
		Scene.Empty(prefs);
		PlayerPrefs.SetString("ThemeManager.CurrentTheme", "Atlantis");
		PlayerPrefs.Save();

		scene = Scene.Start(prefs);
		Assert.Equal("Paradise", scene.ThemeManager.CurrentTheme.Name);
	}
}

public class OptionsMenuTests
{
	MainScene scene;

	void OpenOptions(string prefs = null)
	{
		scene = Scene.Start(prefs);
		Scene.Run(3f);
		Scene.Click("options");
		Scene.Run(2f);
	}

	[Fact]
	public void SettingsToggleAndAreKeptAcrossARestart()
	{
		string prefs = Scene.NewPrefsFolder();
		OpenOptions(prefs);
		Assert.True(scene.QualityManager.HighQuality);
		// Each toggle is clicked once, flipping it from its default, and Save writes the results
		// out before the scene is rebuilt.
		foreach (var button in new[] { "quality", "vibration", "music", "sound" }) Scene.Click(button);
		PlayerPrefs.Save();

		OpenOptions(prefs);
		Assert.False(scene.QualityManager.HighQuality);
		Assert.True(VibrationManager.Instance.IsMuted);
		Assert.True(scene.MusicPlayer.IsMuted);
		Assert.True(scene.SoundPlayer.IsMuted);
		// Each icon shows the off state after the restart.
		foreach (var icon in new[] { "low quality", "vibration off", "music off", "sound off" }) Assert.NotNull(Engine.FindDrawn(icon));
	}

	/// <summary>Whether the panel drawing this text is the one in the window (190 to 1090 on screen).</summary>
	static bool Shown(string text)
	{
		var rect = Engine.Drawn.First(d => d.Text == text).Rect;
		// The rect must lie wholly inside the window's span.
		return rect.x >= 190f && rect.xMax <= 1090f;
	}

	[Fact]
	public void PanelsScrollByThemselvesAndByDragging()
	{
		OpenOptions();
		var options = scene.OptionsMenu;
		// Credits is shown first, and the panels move on by themselves once AutoScrollWaitTime has
		// passed.
		Assert.True(Shown("Credits"));
		Scene.Run(options.AutoScrollWaitTime);
		Assert.True(Shown("Music"));

		Engine.Press(new Vector2(300, 300));
		// A 600-pixel drag to the right brings Credits back, and Credits is still shown half a
		// second before a full wait has passed since the release.
		Engine.Move(new Vector2(900, 300));
		Engine.Step(Scene.FrameTime);
		Engine.Release(new Vector2(900, 300));
		Scene.Run(options.AutoScrollWaitTime - 0.5f);
		Assert.True(Shown("Credits"));

		// The remaining timings are in whole AutoScrollPeriods: "Sponsored by" and then Credits
		// again.
		Scene.Run(2 * options.AutoScrollPeriod - 1f);
		Assert.True(Shown("Sponsored by"));
		Scene.Run(options.AutoScrollPeriod);
		Assert.True(Shown("Credits"));
	}

	[Fact]
	public void ABadgeOpensItsLink()
	{
		OpenOptions();
		Scene.Click("studio badge");
		// Engine records each URL the game opens, so the badge's link can be checked without a
		// browser.
		Assert.Equal(new[] { "https://example.com/studio" }, Engine.OpenedUrls);
	}

	[Fact]
	public void TutorialReplaysOneRound()
	{
		scene = Scene.Start();
		// The tutorial state is switched off first, so the asserts show that a replay started from
		// options leaves it off once the round ends.
		scene.UnlocksManager.TutorialState = UnlocksManager.TutorialStates.Off;
		Scene.Run(3f);
		Scene.Click("options");
		Scene.Run(2f);
		Scene.Click("tutorial");
		Scene.Run(2f);

		Assert.Same(scene.InGameUI, scene.Menus.CurrentMenu);
		Assert.True(scene.Game.IsTutorialActive);
		scene.Game.EndRound();
		Assert.Equal(UnlocksManager.TutorialStates.Off, scene.UnlocksManager.TutorialState);
	}
}
