/*
 * Drives the hero through single rounds of MainScene and checks running, jumping, fruit and boost,
 * dashes, obstacle hits, water deaths, bubbles, freed followers, banking across a revive, the
 * tutorial islands, upgrades and the saved hero. BeginRound goes straight to the in-game menu, and
 * the helpers feed keys and taps frame by frame through Engine. Place puts obstacle prefabs on the
 * start island at a chosen world x just ahead of the hero.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameplayTests
{
	MainScene scene;
	Animal Hero { get { return scene.Hero; } }

	/// <summary>Begins a round and runs until the start cage has let the hero go.</summary>
	void BeginRound(bool tutorial = false, string prefs = null)
	{
		scene = Scene.Start(prefs);
		if (!tutorial) scene.UnlocksManager.TutorialState = UnlocksManager.TutorialStates.Off;
		scene.Menus.GotoMenu(scene.InGameUI);
		// The 1.2 s run lets the start cage release the hero before a test acts.
		Scene.Run(1.2f);
	}

	T Place<T>(Obstacle prefab, float x) where T : Component
	{
		// Turns a world x into an offset from the start island, placed at height 0.
		return prefab.Place(scene.StartIsland, new Vector2(x - scene.StartIsland.Position.x, 0f)).GetComponent<T>();
	}

	/// <summary>Runs, jumping at the end of each island.</summary>
	void RunJumpingGaps(float seconds)
	{
		// The hero jumps when grounded and within 1.2 units of the running island's right end.
		for (float t = 0f; t < seconds; t += Scene.FrameTime)
		{
			if (Hero.IsGrounded && Hero.RunningIsland.RightX - Hero.Position.x < 1.2f) Engine.Key(KeyCode.Space);
			Engine.Step(Scene.FrameTime);
		}
	}

	/// <summary>Runs without jumping until the condition holds, for at most 20 seconds.</summary>
	void RunUntil(System.Func<bool> done)
	{
		for (float t = 0f; t < 20f && !done(); t += Scene.FrameTime) Engine.Step(Scene.FrameTime);
	}

	void Dash()
	{
		// The tap lands on the right half of the screen, at three quarters of its width and half
		// its height.
		Engine.Tap(new Vector2(Screen.width * 0.75f, Screen.height * 0.5f));
		Engine.Step(Scene.FrameTime);
	}

	[Fact]
	public void RoundRunsTheHeroOverGeneratedIslandsAndCountsMetres()
	{
		BeginRound();
		float start = Hero.Position.x;

		RunJumpingGaps(8f);

		Assert.False(Hero.IsDead);
		Assert.True(Hero.Position.x > scene.StartIsland.RightX + 20f);
		Assert.False(Hero.RunningIsland.IsPermanent);
		// Metres are counted from the hero's x travel. The minus 1 allows for the truncation of
		// the travelled distance.
		Assert.True(scene.Game.Score >= (int)(Hero.Position.x - start) - 1);
	}

	[Fact]
	public void GeneratedIslandsAreRegisteredAndTheirPathsLinkedByAJump()
	{
		BeginRound();

		var islands = scene.IslandCollection.Islands;
		Assert.True(islands.Count > 2);
		// Islands are generated beyond the hero by at least the composer's Lookahead. Each
		// island's last pathing node links by a jump to the next island's first node.
		Assert.True(islands.Last().RightX > Hero.Position.x + scene.Composer.Lookahead);
		for (int i = 1; i < islands.Count; i++)
		{
			PathingNode last = islands[i - 1].Pathing.Last();
			Assert.Same(islands[i].Pathing[0], last.Next);
			Assert.Equal(PathingNode.Transitions.Jump, last.Transition);
			Assert.Same(scene.Biome, islands[i].Biome);
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void JumpLeavesTheGroundAndLandsUnlessBlocked(bool allowed)
	{
		BeginRound();
		Hero.AllowJump = allowed;

		Engine.Key(KeyCode.Space);
		Scene.Run(0.2f);
		Assert.Equal(allowed, !Hero.IsGrounded);
		// After 0.2 s the hero is above height 1 only when jumping is allowed. Either way it is
		// grounded again a second later.
		Assert.True(Hero.Position.y > 1f == allowed);

		Scene.Run(0.8f);
		Assert.True(Hero.IsGrounded);
	}

	[Fact]
	public void FruitRaisesBoostAndTheRoundsFruit()
	{
		BeginRound();
		Place<Fruit>(scene.FruitPrefab, Hero.Position.x + 2f);

		Scene.Run(0.5f);

		Assert.Equal(Hero.Features.BoostPerFruit, Hero.Boost);
		Assert.Equal(1, scene.Game.GameFruit);
	}

	void ChargeOneDash()
	{
		// Eight fruits, 0.3 units apart, just ahead of the hero, fill Boost to exactly 1, one dash
		// charge.
		for (int i = 0; i < 8; i++) Place<Fruit>(scene.FruitPrefab, Hero.Position.x + 1f + i * 0.3f);
		Scene.Run(0.6f);
		Assert.Equal(1f, Hero.Boost);
	}

	[Fact]
	public void DashSpendsAChargeAndTramplesABramble()
	{
		BeginRound();
		ChargeOneDash();
		var bramble = Place<Bramble>(scene.BramblePrefab, Hero.Position.x + 4f);

		Dash();
		Scene.Run(0.4f);

		// The dash used the whole charge. The trampled bramble shows its broken form and counts as
		// smashed, and HP stays full.
		Assert.Equal(0f, Hero.Boost);
		Assert.Equal(1, Hero.RunStats.GetValue("BramblesSmashed"));
		Assert.Equal(Hero.HPMax, Hero.HP);
		Assert.True(bramble.breakBramble.activeSelf);
	}

	[Fact]
	public void ObstacleHitLowersHpOnceAndHpRegenerates()
	{
		BeginRound();
		var bramble = Place<Bramble>(scene.BramblePrefab, Hero.Position.x + 2f);
		Place<Bramble>(scene.BramblePrefab, Hero.Position.x + 3f);

		// With no charge the tap starts no dash, so TimeSinceBoost stays NaN. Of the two brambles
		// one unit apart, only one hit lowers HP, by one within a tolerance of 0.1.
		Dash();
		Scene.Run(0.5f);

		Assert.True(float.IsNaN(Hero.TimeSinceBoost));
		Assert.Equal(Hero.HPMax - 1f, Hero.HP, 1);
		Assert.True(bramble.stretchBramble.activeSelf);
		Assert.NotNull(Hero.Visuals.Thorns);

		float hp = Hero.HP;
		Scene.Run(2f);
		Assert.True(Hero.HP > hp);
	}

	[Fact]
	public void FallingIntoTheWaterEndsTheRound()
	{
		BeginRound();
		// After these two calls no further island is there to land on, so the hero runs off the
		// start island into the water. The game-over state follows GameOverDelay after death.
		scene.Composer.EndRound();
		scene.IslandCollection.BeginRound(Hero.transform);

		Scene.Run(3f);
		Assert.True(Hero.IsDead);
		Assert.True(Hero.Position.y < Water.WaterHeight);

		Scene.Run(Hero.GameOverDelay);
		Assert.True(Hero.IsGameOver);
	}

	[Fact]
	public void AHeroThatMissesALedgeSlidesDownTheIslandsSideIntoTheWater()
	{
		BeginRound();
		scene.Composer.EndRound();
		scene.IslandCollection.BeginRound(Hero.transform);
		var builder = new GameObject("Builder").AddComponent<IslandBuilder>();
		builder.EmptyIslandPrefab = scene.IslandPrefab;
		builder.AddSurfaceVertex(0, 0);
		builder.AddSurfaceVertex(6, 0);
		// A flat six-unit island is built 1.5 units past the start island's end and 3 units above
		// its top. The hero cannot reach its ledge and ends up in the water to the left of it.
		Island wall = builder.Finish(new Vector2(scene.StartIsland.RightX + 1.5f, scene.StartIsland.Position.y + scene.StartIsland.Bounds.yMax + 3f)).Island;
		scene.IslandCollection.Add(wall);

		RunUntil(() => Hero.IsDead);

		Assert.True(Hero.IsDead);
		Assert.True(Hero.Position.x < wall.LeftX);
		Assert.True(Hero.Position.y < Water.WaterHeight);
	}

	[Fact]
	public void ABubbleSkipsTheHeroOffTheWater()
	{
		BeginRound();
		Place<BubblePickup>(scene.BubblePrefab, Hero.Position.x + 2f);
		Scene.Run(0.5f);
		// One bubble is held. Running without jumping until death or until the bubble is used
		// shows it is spent instead of dying, leaving the hero moving upward.
		Assert.Equal(1, Hero.BubbleCounter);

		RunUntil(() => Hero.IsDead || Hero.BubbleCounter == 0);

		Assert.False(Hero.IsDead);
		Assert.Equal(0, Hero.BubbleCounter);
		Assert.True(Hero.Velocity.y > 0f);
	}

	[Fact]
	public void ASkipGapLeftOfTheStartGetsItsBubbles()
	{
		scene = Scene.Start();
		// The table's third sequence is taken as a SkipSequence. The first island is generated far
		// left of the start, and the second right after it.
		var skip = (SkipSequence)scene.Composer.SequenceTable.Sequences[2];
		skip.Activate();

		Island first = skip.Generate(0, new Vector2(-80f, 0f)).Island;
		Island second = skip.Generate(0, new Vector2(first.RightX, 0f)).Island;

		// The gap of 9 to 11 less a margin of 1 each side holds three periods of 2.
		Assert.Equal(3, second.GetComponentsInChildren<BubblePickup>().Length);
	}

	[Fact]
	public void ATrampledCageFreesAFollowerAndGivesFruit()
	{
		BeginRound();
		ChargeOneDash();
		Place<Cage>(scene.CagePrefab, Hero.Position.x + 4f);
		int fruit = scene.Game.GameFruit;

		Dash();
		Scene.Run(0.5f);

		// The trampled cage frees exactly one follower, which targets the hero. The hero gains
		// FruitFromAnimals fruit, and the follower keeps up, moving over five units in a second.
		Follower follower = Assert.Single(Hero.Followers);
		Assert.Same(Hero, follower.Target);
		Assert.Equal(fruit + Hero.Features.FruitFromAnimals, scene.Game.GameFruit);
		Assert.Equal(1, Hero.RunStats.GetValue("AnimalsRescued"));

		float x = follower.transform.position.x;
		Scene.Run(1f);
		Assert.True(follower.transform.position.x > x + 5f);
	}

	[Fact]
	public void EndRoundBanksTheFruitOnceAcrossARevive()
	{
		BeginRound();
		Place<Fruit>(scene.FruitPrefab, Hero.Position.x + 2f);
		Scene.Run(0.5f);
		int currency = scene.UnlocksManager.FruitCurrency;

		scene.Game.EndRound();
		// The first EndRound banks the single fruit. After the revive, the second banks only the
		// fruit gained since then, so the total rises by 2, not 3.
		Assert.Equal(currency + 1, scene.UnlocksManager.FruitCurrency);

		scene.Game.Revive();
		Assert.Equal(1, scene.Game.ReviveCount);
		Place<Fruit>(scene.FruitPrefab, Hero.Position.x + 3f);
		Scene.Run(0.8f);

		scene.Game.EndRound();
		Assert.Equal(currency + 2, scene.UnlocksManager.FruitCurrency);
	}

	[Fact]
	public void TutorialIslandsComeFirstAndPassingThemTurnsTheTutorialOff()
	{
		BeginRound(tutorial: true);
		var tutorials = scene.Composer.Tutorials;

		Assert.Same(tutorials[0], scene.IslandCollection.Islands.Last().Tutorial);
		Assert.True(scene.Game.IsTutorialActive);

		var generated = new System.Collections.Generic.List<BaseTutorial>();
		for (float t = 0f; t < 16f && scene.Game.IsTutorialActive; t += Scene.FrameTime)
		{
			// Every tutorial is marked done each frame, so each tutorial island is passed as soon
			// as it arrives. The list collects each island's tutorial once, in the order its
			// island first appears, and must match the composer's order.
			foreach (var tutorial in tutorials) tutorial.IsDone = true;
			Engine.Step(Scene.FrameTime);
			generated.AddRange(scene.IslandCollection.Islands.Select(i => i.Tutorial).Where(i => i != null && !generated.Contains(i)));
		}

		Assert.Equal(tutorials, generated);
		Assert.False(scene.Game.IsTutorialActive);
		Assert.Equal(UnlocksManager.TutorialStates.Off, scene.UnlocksManager.TutorialState);
		// Finishing the tutorials also saves the tutorial state as Off and leaves jumping allowed.
		Assert.True(Hero.AllowJump);
	}

	[Fact]
	public void AnUpgradeChangesTheHerosFeatures()
	{
		scene = Scene.Start();
		UnlockAnimal lion = scene.UnlocksManager.Animals[0];
		float speed = scene.Hero.Features.RunSpeedMin;

		// Raising the first upgrade path by one level adds its AmountPerLevel to RunSpeedMin once
		// the hero is rebuilt from the animal.
		lion.LevelUpUpgrade(0);
		scene.Game.ChangeHeroVariant(lion);

		Assert.Equal("Lion", scene.Hero.name);
		Assert.Equal(speed + lion.Archetype.UpgradePaths[0].AmountPerLevel, scene.Hero.Features.RunSpeedMin);
	}

	[Fact]
	public void TheSelectedAnimalIsTheHeroAfterARestart()
	{
		string prefs = Scene.NewPrefsFolder();
		scene = Scene.Start(prefs);
		UnlockAnimal pig = scene.UnlocksManager.Animals.First(a => a.Identifier == "Pig");
		// The pig is made the start hero and saved in the shared prefs folder, so the rebuilt
		// scene starts with it selected.
		pig.Set(true, true);
		scene.Game.SetStartHero(pig);

		scene = Scene.Start(prefs);

		Assert.Equal("Pig", scene.Hero.name);
		Assert.Same(scene.UnlocksManager.Animals.First(a => a.Identifier == "Pig"), scene.Game.GetSelectedStartAnimal());
	}
}
