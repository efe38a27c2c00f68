/*
 * Vertical fill gauge: Back covers the upper (1 - val) of the rect and Front the lower val part,
 * or Ready alone when full. The desired size comes from the first of Back, Front and Ready that is
 * set.
 */
using UnityEngine;

public class FillImage : UIControl
{
	// Data
	public Sprite Back;
	public Sprite Front;
	public Sprite Ready;

	public override Vector2 GetDesiredSize()
	{
		Sprite tex = Back ?? Front ?? Ready;
		return tex != null ? tex.DesiredSize : Vector2.zero;
	}

	public override void Draw(Rect btnRect)
	{
		// The plain overload shows the empty state: Back over the whole rect, with Front at zero
		// height.
		Draw(btnRect, 0, false);

		base.Draw(btnRect);
	}

	public void Draw(Rect rect, float val, bool full)
	{
		if (full)
		{
			if (Ready != null)
			{
				DrawSprite(rect, Ready);
			}
		}
		else
		{
			if (Back != null)
			{
				// Example: with val 0.25 and height 100, Back spans y 0–75 and Front spans y
				// 75–100.
				DrawSprite(new Rect(rect.x, rect.y, rect.width, rect.height * (1 - val)), Back);
			}

			if (Front != null)
			{
				DrawSprite(new Rect(rect.x, rect.y + rect.height * (1 - val), rect.width, rect.height * val), Front);
			}
		}
	}
}
