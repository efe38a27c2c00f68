/*
 * This stage completes when the animal's "BramblesSmashed" stat rises by RequiredObstacles over
 * its value at activation. The island is flat ground that steps up to height 1 between x 10 and
 * 12. It has three brambles at x 14–16 and two rows of seven random fruits. While the dash chef is
 * more than half shown, jumping is disabled; deactivation turns it back on.
 */
using UnityEngine;

public class DashingTutorial : BaseTutorial
{
	public int RequiredObstacles;

	// Island data
	public Obstacle BramblePrefab;
	public Fruit[] FruitPrefabs;

	// Data
	int initialObstacles;

	public TutorialChef DashChef;

	public float DashActivation { get { return GetUIActivation(0.4f, 0.4f); } }

	protected override void OnActivate()
	{
		initialObstacles = Animal.RunStats.GetValue("BramblesSmashed");
	}

	protected override void OnDeactivate()
	{
		Animal.AllowJump = true;
		base.OnDeactivate();
	}

	protected void Update()
	{
		if (Animal != null)
		{
			// DashActivation waits 0.4 s and then ramps over 0.4 s, so it crosses 0.5 at 0.6 s
			// after activation. From then on jumping is blocked until the UI fades back below
			// half.
			Animal.AllowJump = DashActivation < .5f;

			if (Animal.RunStats.GetValue("BramblesSmashed") >= initialObstacles + RequiredObstacles)
			{
				IsDone = true;
			}
		}
	}

	public override void BuildIsland()
	{
		IslandBuilder.AddSurfaceVertex(0, 0);
		IslandBuilder.AddSurfaceVertex(10, 0);
		IslandBuilder.AddSurfaceVertex(12, 1);
		IslandBuilder.AddSurfaceVertex(24, 1);

		IslandBuilder.Obstacles.Add(new IslandBuilder.PlacedObstacle() { Prefab = BramblePrefab, Position = new Vector2(14, 1f) });
		IslandBuilder.Obstacles.Add(new IslandBuilder.PlacedObstacle() { Prefab = BramblePrefab, Position = new Vector2(15, 1f) });
		IslandBuilder.Obstacles.Add(new IslandBuilder.PlacedObstacle() { Prefab = BramblePrefab, Position = new Vector2(16, 1f) });

		for (int r = 0; r < 2; ++r)
		{
			for (int i = 0; i < 7; ++i)
			{
				Fruit fruitPrefab = FruitPrefabs[Random.Range(0, FruitPrefabs.Length)];
				// The fruits span x 2 to 8 and sit 0.5 and 1.5 units above the surface at each x.
				float x = 2f + i;
				float y = 0.5f + r;
				IslandBuilder.Extras.Add(new IslandBuilder.PlacedExtra(){ Prefab = fruitPrefab.transform, Position = new Vector2(x, IslandBuilder.GetSurfaceY(x) + y) });
			}
		}
	}

	public override void DrawUI()
	{
		// A null timer becomes 1000 so the head wobble and the bubble are shown settled.
		float timer = ActiveTimer ?? 1000f;

		float headTime = timer - 0.4f;

		float dashAnim = DashActivation;

		Vector2 pos = new Vector2(100, ScreenExt.Height * 0.8f - 30);

		if(dashAnim > 0)
		{
			// The chef eases from y 800 to pos.y. The negative y in quoteScale flips the bubble
			// vertically.
			DrawChef(DashChef, headTime, new Vector2(pos.x, Easing.PowerOut(800, pos.y, 4, dashAnim)), 0.7f, new Vector2(0.95f, -0.7f));
		}

		base.DrawUI();
	}
}
