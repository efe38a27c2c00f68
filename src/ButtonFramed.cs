/*
 * Lets containers draw a control inside an optional frame and report whether its rect was clicked.
 */
using UnityEngine;

public class ButtonFramed : ControlContainer
{
	public UIStyle ItemFrame;

	/// <summary>
	/// Only the frame is rotated. The control is drawn unrotated, tinted with the frame style's
	/// normal text colour, and clicks count only when enableInput is true.
	/// </summary>
	protected bool DrawButton(Rect rect, float rot, UIControl control, bool enableInput = true)
	{
		if (ItemFrame != null)
		{
			using (new UIUtility.GUIRotate(rect.center, rot))
			{
				ItemFrame.Draw(rect);
			}

			if (control != null)
			{
				using (new UIUtility.GUIColor(ItemFrame.Style.normal.textColor))
				{
					control.Draw(rect);
				}
			}
		}
		else if (control != null)
		{
			control.Draw(rect);
		}

		return enableInput && UIControl.IsClicked(rect);
	}
}
