/*
 * Plays rounds from the main menu and checks what happens on the way: the cage release, jumps and
 * dashes, fruit, hives, brambles, pickups, water effects and the tutorial. Obstacles are placed on
 * the start island relative to the hero, and the simulation then advances by fixed frames until a
 * condition holds or a time passes. Hero is read from the scene each time, so it follows whichever
 * scene the last Play started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A round played from the main menu: start, play, jump and dash, pickups and obstacles, tutorial.</summary>
public class RoundTests
{
	MainScene scene;
	Animal Hero { get { return scene.Hero; } }

	/// <summary>Clicks play on the main menu and runs until the start cage has let the hero go.</summary>
	void Play(bool tutorial = false, string prefs = null)
	{
		scene = Scene.Start(prefs);
		// The tutorial would otherwise take over the first round.
		if (!tutorial) scene.UnlocksManager.TutorialState = UnlocksManager.TutorialStates.Off;
		Scene.Run(3f);
		Scene.Click("play");
		// 1.2 seconds covers the menu closing and the cage letting the hero go.
		Scene.Run(1.2f);
	}

	T Place<T>(Obstacle prefab, float ahead, float height = 0f) where T : Component
	{
		// The placement is local to the start island: the x is the hero's world x plus ahead,
		// minus the island's x, and height is local too.
		return prefab.Place(scene.StartIsland, new Vector2(Hero.Position.x + ahead - scene.StartIsland.Position.x, height)).GetComponent<T>();
	}

	void RunUntil(Func<bool> done)
	{
		// The loop stops after 10 simulated seconds even if done never holds, so the asserts that
		// follow report the failure.
		for (float t = 0f; t < 10f && !done(); t += Scene.FrameTime) Engine.Step(Scene.FrameTime);
	}

	static int Drawn(string texture) { return Engine.Drawn.Count(d => d.Texture == texture); }

	/// <summary>
	/// A tap on the right half of the screen, at mid height, dashes.
	/// </summary>
	static void Dash() { Engine.Tap(new Vector2(Screen.width * 0.75f, Screen.height * 0.5f)); }

	[Fact]
	public void TheMainMenuShowsTheTitleItsButtonsTheFruitCounterAndTheLogin()
	{
		scene = Scene.Start();
		// The backend is static: a login from an earlier test would outlive the restart.
		DORDETEC.Gaming.Logout();
		// The balance is set before the menu draws, so the counter shows 250.
		scene.UnlocksManager.FruitCurrency = 250;
		Scene.Run(3f);

		foreach (var label in new[] { "title", "options", "trophies", "scores", "animals", "worlds", "shop", "play", "fruit", "250", "sign in" })
			Assert.True(Engine.FindDrawn(label) != null, label);
	}

	[Fact]
	public void PlayBreaksTheHeroOutOfTheCageOntoGeneratedIslandsUnderTheHud()
	{
		scene = Scene.Start();
		scene.UnlocksManager.TutorialState = UnlocksManager.TutorialStates.Off;
		Scene.Run(3f);
		Scene.Click("play");
		Scene.Run(0.5f);
		// Half a second after play the hero is still held in the cage.
		Assert.True(Hero.Paused);

		for (float t = 0f; t < 4f; t += Scene.FrameTime)
		{
			// Jumping within 1.2 units of the island's right edge carries the hero over the gap to
			// the next island.
			if (Hero.IsGrounded && Hero.RunningIsland.RightX - Hero.Position.x < 1.2f) Engine.Key(KeyCode.Space);
			Engine.Step(Scene.FrameTime);
		}

		Assert.False(Hero.IsDead);
		// After 4 seconds the hero must be on a generated island, not the permanent start island.
		Assert.False(Hero.RunningIsland.IsPermanent);
		Assert.NotNull(Engine.FindDrawn(scene.Game.Score + "m"));
		// The HUD draws one dash slot per boost charge, each either empty or ready.
		Assert.Equal(Hero.BoostMax, Drawn("dash empty") + Drawn("dash ready"));
		// Hearts are counted by distinct x positions, one per HP point whether full or empty.
		Assert.Equal(Hero.HPMax, Engine.Drawn.Where(d => d.Texture == "heart" || d.Texture == "heart empty").Select(d => d.Rect.x).Distinct().Count());
	}

	[Fact]
	public void AJumpClearsABrambleAndADashSpendsAChargeToTrampleAHive()
	{
		Play();
		var bramble = Place<Bramble>(scene.BramblePrefab, 3f);
		// The jump is timed for when the bramble is 2.5 units ahead.
		RunUntil(() => bramble.transform.position.x - Hero.Position.x < 2.5f);
		Engine.Key(KeyCode.Space);
		Engine.Step(Scene.FrameTime);
		RunUntil(() => Hero.IsGrounded);
		Assert.Equal(Hero.HPMax, Hero.HP);
		// The bramble keeps its static form when it is jumped over.
		Assert.True(bramble.staticBramble.activeSelf);

		// Eight fruits from 0.5 to 2.6 units ahead are enough to fill one boost charge.
		for (int i = 0; i < 8; i++) Place<Fruit>(scene.FruitPrefab, 0.5f + i * 0.3f);
		Scene.Run(0.35f);
		Assert.Equal(1f, Hero.Boost);
		var hive = Place<Hive>(scene.HivePrefab, 2f);
		Dash();
		// The dash uses up the charge, smashes the hive without costing HP and sets its bees free,
		// and no hive ends up on the hero's head.
		Scene.Run(0.3f);

		Assert.Equal(0f, Hero.Boost);
		Assert.Equal(Hero.HPMax, Hero.HP);
		Assert.Equal("Smash", hive.Animator.CurrentState);
		Assert.Null(Hero.Visuals.HeadHive);
		Assert.NotNull(hive.Bees);
	}

	[Fact]
	public void FruitFliesToTheCounterAndAHiveHitCostsAHeartAndSetsTheBeesOn()
	{
		Play();
		Place<Fruit>(scene.FruitPrefab, 1.5f);
		RunUntil(() => scene.Game.GameFruit == 1);
		Engine.Step(Scene.FrameTime);
		// The fruit flying to the counter is the only "fruit" sprite other than the counter icon,
		// and First picks the one drawn first.
		Rect flying = Engine.Drawn.First(d => d.Texture == "fruit").Rect;
		Assert.NotNull(Engine.FindDrawn("0"));
		Scene.Run(0.3f);
		Rect closer = Engine.Drawn.First(d => d.Texture == "fruit").Rect;
		// GUI rects have y growing downward, so a larger x and a smaller y mean the fruit moved
		// right and up toward the counter.
		Assert.True(closer.x > flying.x && closer.y < flying.y);
		Scene.Run(0.4f);
		// Once it arrives only the counter icon is left, and the count reads 1.
		Assert.Equal(1, Drawn("fruit"));
		Assert.NotNull(Engine.FindDrawn("1"));

		Place<Hive>(scene.HivePrefab, 3f);
		Scene.Run(0.6f);

		// Running into the hive costs one heart, puts it on the hero's head and sets a swarm on
		// the hero.
		Assert.Equal(Hero.HPMax - 1f, Hero.HP, 1);
		Assert.NotNull(Hero.Visuals.HeadHive);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<Swarm>(), s => s.Target == Hero);
	}

	[Theory]
	[InlineData("Magnet", 1, 0, false)]             // pulls in fruit out of reach
	[InlineData("Mega Boost", 0, 1, false)]         // tramples without a charge
	[InlineData("Score Multiplier", 0, 0, true)]    // counts each metre twice
	public void APickupChangesTheRunAhead(string pickup, int fruit, int smashed, bool doubled)
	{
		Play();
		var prefabs = new[] { scene.MagnetPrefab, scene.MegaBoostPrefab, scene.ScoreMultiplierPrefab };
		// The pickup is 1.5 ahead, the fruit 5 ahead but 3.5 high so only a magnet reaches it, and
		// the bramble 8 ahead, beyond both.
		Place<Obstacle>(prefabs.Single(p => p.name == pickup), 1.5f);
		Place<Fruit>(scene.FruitPrefab, 5f, 3.5f);
		var bramble = Place<Bramble>(scene.BramblePrefab, 8f);
		float x = Hero.Position.x;
		int score = scene.Game.Score;

		RunUntil(() => Hero.Position.x > bramble.transform.position.x + 1f);

		Assert.Equal(fruit, scene.Game.GameFruit);
		Assert.Equal(smashed, Hero.RunStats.GetValue("BramblesSmashed"));
		// A gain of more than 1.5 points per unit run tells a doubled score from the normal one
		// point per metre.
		Assert.Equal(doubled, scene.Game.Score - score > 1.5f * (Hero.Position.x - x));
	}

	[Fact]
	public void ASplashLeavesARippleOnTheWaterUntilItFades()
	{
		Play();
		scene.Composer.EndRound();
		// These two calls are expected to leave no island ahead of the hero, so the run ends with
		// a death in the water.
		scene.IslandCollection.BeginRound(Hero.transform);
		RunUntil(() => Hero.IsDead);
		Engine.Step(Scene.FrameTime);

		var ripple = UnityEngine.Object.FindObjectOfType<Ripple>();
		Assert.NotNull(ripple);
		// The ripple sits at the water height, and 2.5 seconds later it has faded and been
		// switched off.
		Assert.Equal(Water.WaterHeight, ripple.transform.position.y);
		Scene.Run(2.5f);
		Assert.False(ripple.gameObject.activeSelf);
	}

	[Fact]
	public void TwoWakesEachDrawTheirOwnTrail()
	{
		scene = Scene.Start();

		var wakes = new[] { UnityEngine.Object.Instantiate(scene.Water.WakePrefab), UnityEngine.Object.Instantiate(scene.Water.WakePrefab) };

		// Each wake's line renderer must hang under that wake's own transform.
		Assert.All(wakes, wake => Assert.Same(wake.transform, wake.LineRenderer.transform.parent));
	}

	[Fact]
	public void AFarWaterStripIsBuiltOfAtLeastTwoColumns()
	{
		// A far strip from 130 to 200 must still produce real vertex positions and at least one
		// triangle.
		var far = new StripRenderer().AddStrip(new StripRenderer.Strip(130f, 200f) { ColorStart = Color.white, ColorEnd = Color.white });

		Assert.All(far.Vertices, v => Assert.False(float.IsNaN(v.Position.x)));
		Assert.NotEmpty(far.Indices);
	}

	[Fact]
	public void TheFirstRoundTeachesFruitJumpAndDashWithTheChefThenTheTutorialIsOff()
	{
		string prefs = Scene.NewPrefsFolder();
		Play(tutorial: true, prefs: prefs);
		var prompts = new List<string>();
		// A mark is hit while x lies in the 0.27-unit window past it.
		Func<float, float, bool> at = (x, mark) => x >= mark && x < mark + 0.27f;
		for (float t = 0f; t < 30f && prompts.Count < 4; t += Scene.FrameTime)
		{
			Island island = Hero.RunningIsland;
			// x is measured from the running island's left edge and is -1 while the hero is
			// airborne.
			float x = island != null ? Hero.Position.x - island.LeftX : -1f;
			BaseTutorial tutorial = island != null ? island.Tutorial : null;
			if (tutorial is FruitTutorial && (at(x, 2f) || at(x, 8f))) Engine.Key(KeyCode.Space);
			if (tutorial is JumpingTutorial && at(x, 13f)) Engine.Key(KeyCode.Space);
			if (tutorial is DashingTutorial && at(x, 11f)) Dash();
			Engine.Step(Scene.FrameTime);
			// Each chef prompt ends with "!" and is recorded once, in the order first drawn.
			prompts.AddRange(Engine.Drawn.Select(d => d.Text).Where(s => s != null && s.EndsWith("!") && !prompts.Contains(s)));
		}

		var tutorials = scene.Composer.Tutorials;
		// The four tutorial chefs speak in turn: fruit, jumping, dashing, then state clear.
		Assert.Equal(new[] { ((FruitTutorial)tutorials[0]).FruitChef.Text, ((JumpingTutorial)tutorials[1]).Chef.Text, ((DashingTutorial)tutorials[2]).DashChef.Text, ((StateClearTutorial)tutorials[3]).Chef.Text }, prompts);
		Assert.Equal(UnlocksManager.TutorialStates.Off, scene.UnlocksManager.TutorialState);
		Assert.NotNull(Engine.FindDrawn(scene.Game.Score + "m"));

		// Playing again with the same prefs finds the tutorial saved as off, so no tutorial
		// islands are generated.
		Play(tutorial: true, prefs: prefs);
		Assert.DoesNotContain(scene.IslandCollection.Islands, i => i.Tutorial != null);
		Assert.False(scene.Game.IsTutorialActive);
	}

	[Fact]
	public void InTheTutorialHitsAreHarmlessNoMetresCountTheChefSleepsAndAnUnfinishedTutorialComesBack()
	{
		Play(tutorial: true);
		var bramble = Place<Bramble>(scene.BramblePrefab, 3f);
		Scene.Run(1.5f);

		// During the tutorial the bramble only stretches, leaving full HP, no thorns and a score
		// of 0.
		Assert.Equal(Hero.HPMax, Hero.HP);
		Assert.True(bramble.stretchBramble.activeSelf);
		Assert.Null(Hero.Visuals.Thorns);
		Assert.Equal(0, scene.Game.Score);
		Assert.False(scene.Chef.IsAwake);

		// Restarting before the tutorial ends keeps the state UntilCompletion and puts the first
		// tutorial back on the newest island.
		scene.Game.Restart();
		Scene.Run(1.2f);
		Assert.Equal(UnlocksManager.TutorialStates.UntilCompletion, scene.UnlocksManager.TutorialState);
		Assert.Same(scene.Composer.Tutorials[0], scene.IslandCollection.Islands.Last().Tutorial);
	}
}
