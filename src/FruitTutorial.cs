/*
 * This stage completes once Animal.Boost reaches RequiredBoost. That is an absolute value, not one
 * measured from activation. The island has the same stepped ground shape with two rows of seven
 * random fruits at x 4–10, raised 2.5 and 3.5 above the surface. The chef enters from above near
 * the top-right corner.
 */
using UnityEngine;

public class FruitTutorial : BaseTutorial
{
	public int RequiredBoost;

	// Settings
	public Fruit[] FruitPrefabs;
	public TutorialChef FruitChef;

	public float FruitActivation { get { return GetUIActivation(0.4f, 0.4f); } }

	protected override void OnActivate()
	{

	}

	protected void Update()
	{
		if (Animal != null)
		{
			if (Animal.Boost >= RequiredBoost)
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

		for (int r = 0; r <2; ++r)
		{
			for (int i = 0; i < 7; ++i)
			{
				Fruit fruitPrefab = FruitPrefabs[Random.Range(0, FruitPrefabs.Length)];
				float x = 4f + i;
				float y = 2.5f + r;
				IslandBuilder.Extras.Add(new IslandBuilder.PlacedExtra() { Prefab = fruitPrefab.transform, Position = new Vector2(x, IslandBuilder.GetSurfaceY(x) + y) });
			}
		}
	}

	public override void DrawUI()
	{
		float timer = ActiveTimer ?? 1000f;

		float headTime = timer - 0.4f;

		float fruitAnim = FruitActivation;

		// The chef is anchored near the top-right corner.
		Vector2 pos = new Vector2(ScreenExt.Width - 110, 130);

		if(fruitAnim > 0)
		{
			// The starting y of -300 brings the chef down from above the screen. The negative x in
			// quoteScale mirrors the bubble horizontally.
			DrawChef(FruitChef, headTime, new Vector2(pos.x, Easing.PowerOut(-300, pos.y, 4, fruitAnim)), 0.7f, new Vector2(-0.8f, 0.7f));
		}

		base.DrawUI();
	}
}
