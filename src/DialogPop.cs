/*
 * Holds two prebuilt stacked animations for a menu. The pop-in scales the content around its
 * centre from zero with a bubble ease, adds a scale from half size and fades it in. The zoom-out
 * shrinks the content to zero and fades it out. ContentAnimation picks between them by
 * Menu.IsActive.
 */
using UnityEngine;

public class DialogPop
{
	// ------------------------
	/// <summary>
	/// The menu asociated with this pop effect
	/// </summary>
	public readonly Menu Menu;
	// ------------------------
	// -- Private Variables --
	private StackedAnimation popInAnimation;
	private StackedAnimation zoomOutAnimation;

	public DialogPop(Menu menu)
	{
		this.Menu = menu;

		popInAnimation = new ScaleAroundPivotAnimation()
		{
			Duration = 0.9f,
			SeparationModifier = 0.2f,
			StartScale = new Vector2(0, 0),
			EndScale = new Vector2(1, 1),
			Pivot = new Vector2(0.5f, 0.5f),
			EasingFunction = (value => Easing.BubbleEase(0, 1, 1, 2, Easing.PowerOut(0, 1, 1, value)))
		}
		+ new ScaleAnimation()
		{
			Anchor = new Vector2(0.5f, 0.5f),
			EasingFunction = (value => Easing.PowerOut(0, 1, 10, value)),
			StartScale = new Vector2(0.5f, 0.5f),
			EndScale = new Vector2(1f, 1f)
		}
		+ new AlphaAnimation(0, 1)
		{
			EasingFunction = (value => Easing.PowerOut(0, 1, 5, value))
		};

		popInAnimation.SetChildDurations(0.6f, 1.0f);

		zoomOutAnimation = new ScaleAroundPivotAnimation()
		{
			Pivot = new Vector2(0.5f, 0.5f),
			StartScale = new Vector2(1, 1),
			EndScale = new Vector2(0, 0),
			EasingFunction = (value => Easing.PowerIn(0, 1, 3, value))
		}
		+ new AlphaAnimation(1, 0)
		{
			EasingFunction = (value => Easing.PowerIn(0, 1, 2, value))
		};

		zoomOutAnimation.SetChildDurations(0.2f, 0.0001f);
	}
	// ------------------------


	// ------------------------
	// -- Public Properties --
	public StackedAnimation ContentAnimation { get { return Menu.IsActive ? popInAnimation : zoomOutAnimation; } }
	/// <summary>
	/// Evaluated at conversion time, so the chosen animation reflects Menu.IsActive at that moment.
	/// </summary>
	public static implicit operator StackedAnimation(DialogPop pop) { return pop.ContentAnimation; }
	// ------------------------
}
