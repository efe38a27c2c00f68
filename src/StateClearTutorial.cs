/*
 * Final stage that completes as soon as its island is generated. BuildIsland only sets
 * AutoSurfaceYStart, and Generate hands the island's left edge to the animal as the tutorial end.
 */
using UnityEngine;

public class StateClearTutorial : BaseTutorial
{ 
	public TutorialChef Chef;

	public override void BuildIsland()
	{
		IslandBuilder.AutoSurfaceYStart = 1;
	}

	public override IslandBuilder.Result Generate(int x, int y)
	{
		IslandBuilder.Result result = base.Generate(x, y);

		// Animal is read here, so Activate must have run before Generate.
		Animal.SetTutorialEnd(result.Island.LeftX);

		IsDone = true;

		return result;
	}

	public override void DrawUI()
	{
		float timer = (ActiveTimer ?? 1000) - 0.4f;

		Vector2 iconPivot = new Vector2(ScreenExt.Width * 0.8f, ScreenExt.Height * 0.8f+30);

		DrawChef(Chef, timer, new Vector2(iconPivot.x, Easing.PowerOut(800, iconPivot.y, 4, GetUIActivation(0.4f, 0.4f))), 0.7f, new Vector2(-0.75f, 0.7f));

		base.DrawUI();
	}
}
