/*
 * Draws the Normal sprite over the rect before the base control drawing, and reports that sprite's
 * desired size, or zero when there is none.
 */
using UnityEngine;

public class Button : UIControl
{
	// -- Data --
	public Sprite Normal;

	public override Vector2 GetDesiredSize()
	{
		return Normal != null ? Normal.DesiredSize : Vector2.zero;
	}

	public override void Draw(Rect btnRect)
	{
		if (Normal != null)
		{
			DrawSprite(btnRect, Normal);
		}
		base.Draw(btnRect);
	}
}
