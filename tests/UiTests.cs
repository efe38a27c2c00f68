using UnityEngine;
using Xunit;

public class UiTests
{
	[Fact]
	public void GroupSlicesShareTheWholeHeightAndCloneTakesTheRest()
	{
		var g = new UIUtility.Group(new Rect(0, 0, 200, 100));
		Rect top = g.HeightSlice(0.4f);
		Rect gap = g.HeightSlice(5);
		Rect bottom = g.HeightSlice(0.2f, true);
		Assert.Equal(new Rect(0, 0, 200, 40), top);
		Assert.Equal(new Rect(0, 40, 200, 5), gap);
		Assert.Equal(new Rect(0, 80, 200, 20), bottom);
		Assert.Equal(new Rect(0, 45, 200, 35), (Rect)g.Clone());
		Assert.Equal(new Rect(0, 0, 200, 100), (Rect)g);
		Assert.Equal(new Rect(150, 45, 50, 35), (Rect)g.WidthSlice(50, true));
	}

	[Theory]
	[InlineData(1f, 0f, 120f, 0f)]      // top-right corner
	[InlineData(0.5f, 0.5f, 60f, 30f)]  // centred
	public void GroupAnchorPlacesTheBoxAtTheAnchor(float ax, float ay, float x, float y)
	{
		var g = new UIUtility.Group(new Rect(0, 0, 200, 100));
		Assert.Equal(new Rect(x, y, 80, 40), (Rect)g.Anchor(new Vector2(80, 40), new Vector2(ax, ay)));
	}

	[Fact]
	public void GroupAnchorShrinksToFitAndGridExtrapolates()
	{
		var g = new UIUtility.Group(new Rect(0, 0, 200, 100));
		Assert.Equal(new Rect(0, 25, 200, 50), (Rect)g.Anchor(new Vector2(400, 100)));
		var grid = g.Grid(4, 2);
		grid.Cell();
		Assert.Equal(new Rect(50, 0, 50, 50), (Rect)grid.Cell());
		Assert.Equal(new Rect(200, 50, 50, 50), (Rect)grid.Cell(4, 1));
	}
}
