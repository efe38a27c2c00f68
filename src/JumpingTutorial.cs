/*
 * This stage completes when "TargetsHit" rises by RequiredObjectives over its value at activation.
 * The island holds one bramble at x 17 on the raised ground, with the objective 4 units up at the
 * same x.
 */
using UnityEngine;

public class JumpingTutorial : BaseTutorial
{
	public int RequiredObjectives;

	public Obstacle BramblePrefab;
	public Transform ObjectivePrefab;

	public TutorialChef Chef;

	/// <summary>
	/// The baseline captured in OnActivate, so earlier hits do not count.
	/// </summary>
	int initialObjectives;

	protected override void OnActivate()
	{
		initialObjectives = Animal.RunStats.GetValue("TargetsHit");
	}

	protected void Update()
	{
		if(Animal != null)
		{
			if(Animal.RunStats.GetValue("TargetsHit") >= initialObjectives + RequiredObjectives)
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

		IslandBuilder.Obstacles.Add(new IslandBuilder.PlacedObstacle() { Prefab = BramblePrefab, Position = new Vector2(17, 1f) });

		IslandBuilder.Extras.Add(new IslandBuilder.PlacedExtra() { Prefab = ObjectivePrefab, Position = new Vector2(17, 4) });
	}

	public override void DrawUI()
	{
		// Unlike the other stages, the raw timer is passed with no 0.4 s head delay.
		float timer = ActiveTimer ?? 1000f;

		Vector2 pos = new Vector2(ScreenExt.width * 0.8f + 50, ScreenExt.height * 0.8f);

		// The activation uses no offset, so the chef slides in at once, and it is drawn even while
		// the activation is zero.
		DrawChef(Chef, timer, new Vector2(pos.x, Easing.PowerOut(800, pos.y, 4, GetUIActivation(0.4f))), 0.7f, new Vector2(-0.95f, 0.7f));

		base.DrawUI();
	}
}
