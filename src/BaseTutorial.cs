/*
 * Provides the shared lifecycle for tutorial stages. Activate stores the composer and animal,
 * clears IsDone and calls the OnActivate hook. Deactivate calls OnDeactivate and then clears the
 * animal. Generate has the subclass lay out terrain through BuildIsland on the IslandBuilder found
 * in Awake, finishes the island at the given position and tags it with this tutorial.
 * NotifyUIActive stamps a time that ActiveTimer and GetUIActivation measure from, and subclasses
 * feed those values into DrawChef to animate a chef with a wobbling head and a popping speech
 * bubble.
 */
using UnityEngine;

public abstract class BaseTutorial : MonoBehaviour
{
	/// <summary>
	/// Found on the same GameObject in Awake; Generate and every subclass BuildIsland write through
	/// it, so it must exist before the first Generate.
	/// </summary>
	private IslandBuilder islandBuilder;

	// Public fields
	public bool IsDone;
	public bool IsUIActive;
	public float TimeUIActiveChanged;
	public UIStyle QuoteStyle;

	// Private fields
	private Composer composer;
	private Animal animal;

	protected void Awake()
	{
		islandBuilder = GetComponent<IslandBuilder>();

	}
	public abstract void BuildIsland();
	// ------------------------
	// -- Properties --
	protected IslandBuilder IslandBuilder { get { return islandBuilder; } }
	/// <summary>
	/// Seconds since the UI was switched on, or null while it is off; subclasses replace null with
	/// 1000 so every time-based animation reads as finished.
	/// </summary>
	public float? ActiveTimer
	{
		get
		{
			if (!IsUIActive)
			{
				return null;
			}
			else
			{
				return Time.time - TimeUIActiveChanged;
			}
		}
	}

	protected Animal Animal
	{
		get { return animal; }
	}
	// --------------------

	// --------------
	// -- Virtuals --
	public void Activate(Composer composer, Animal animal)
	{
		this.composer = composer;
		this.animal = animal;
		this.IsDone = false;
		// Runs after composer and animal are stored, so overrides can read Animal here.
		OnActivate();
	}
	protected virtual void OnActivate()
	{
	}

	public void Deactivate()
	{
		// The hook runs before animal is cleared so overrides can still reach Animal; afterwards
		// the subclasses' Update checks find null and stop testing completion.
		OnDeactivate();
		animal = null;
	}
	protected virtual void OnDeactivate() { }

	public virtual IslandBuilder.Result Generate(int x, int y)
	{
		// BuildIsland must fill the builder before Finish turns it into an island.
		BuildIsland();

		IslandBuilder.Result result = islandBuilder.Finish(new Vector2(x, y));
		result.Island.Tutorial = this;
		return result;
	}

	public virtual void DrawUI()
	{
	}
	// ----------------

	// -- Utility drawing methods --
	protected void DrawChef(TutorialChef chef, float animTime, Vector2 pos, float scale, Vector2 quoteScale)
	{
		// The head lags animTime by 0.1 s, clamped at 0. The wobble decays as 0.005^t, so it is
		// gone after about a second. Example: headTime 0.1 gives 0.589 * sin(2) = 0.589 * 0.909,
		// times -10, about -5.35 degrees.
		float headTime = Mathf.Max(animTime - 0.1f, 0);
		float headAng = Mathf.Pow(0.005f, headTime) * Mathf.Sin(headTime * 20f) * -10f;

		//	Body
		if (chef.BodyTexture != null)
		{
			// Each part is placed so its pivot, given in texture pixels and multiplied by scale,
			// lands on pos.
			using (UIUtility.Group bodyGroup = new UIUtility.Group(UnityHelper.ToRect(pos - chef.BodyPivot * scale, UnityHelper.Size(chef.BodyTexture)*scale)))
			{
				GUI.DrawTexture(bodyGroup, chef.BodyTexture);
			}
		}

		//	Prop
		if (chef.PropTexture != null)
		{
			using(UIUtility.Group propGroup = new UIUtility.Group(UnityHelper.ToRect(pos - chef.PropPivot*scale, UnityHelper.Size(chef.PropTexture)*scale)))
			{
				GUI.DrawTexture(propGroup, chef.PropTexture);
			}
		}

		//	Head
		if (chef.HeadTexture != null)
		{
			// Scale and rotation are applied about pos, not about the head's centre, so the head
			// swings around the shared anchor point.
			using (UIUtility.Group headGroup = new UIUtility.Group(UnityHelper.ToRect(pos - chef.HeadPivot*scale, UnityHelper.Size(chef.HeadTexture)*scale)))
			using(new UIUtility.GUIScale(pos, chef.HeadScale))
			using (new UIUtility.GUIRotate(pos, headAng))
			{
				GUI.DrawTexture(headGroup, chef.HeadTexture);
			}
		}

		//	Quote
		if(headTime > 0)
		{
			Vector2 quoteSize = new Vector2(472, 227);

			// During the first 0.4 s of headTime the bubble grows from 0 to 1 and swings from -50
			// degrees to upright.
			float quoteAnim = Easing.PowerOut(0, 1, 4, Mathf.Clamp01(headTime / 0.4f));
			float quoteAng = Easing.PowerOut(-50, 0, 4, Mathf.Clamp01(headTime / 0.4f));

			using (UIUtility.Group quoteGroup = new UIUtility.Group(RectEx.ScaleAroundPivot(UnityHelper.ToRect(pos - chef.QuotePivot*scale, quoteSize*scale), quoteScale, pos)))
			{
				if(chef.QuoteTexture != null)
				{
					using (new UIUtility.GUIScale(pos, quoteAnim))
					using (new UIUtility.GUIRotate(pos, quoteAng))
					{
						Matrix4x4 savedMatrix = GUI.matrix;
						// The matrix mirrors about the bubble centre by the signs of quoteScale
						// and divides by 1.7, while the rect is enlarged by 1.7. The background is
						// therefore flipped with the bubble, and the saved matrix is restored
						// straight after.
						GUI.matrix *= Matrix4x4.TRS(quoteGroup.center, Quaternion.identity, Vector3.one) * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Mathf.Sign(quoteScale.x), Mathf.Sign(quoteScale.y), 1) / 1.7f)
							* Matrix4x4.TRS(-quoteGroup.center, Quaternion.identity, Vector3.one);
						chef.QuoteStyle.Draw(RectEx.ScaleAroundAnchor(quoteGroup.Bounds, 1.7f));
						GUI.matrix = savedMatrix;
					}
				}
				using (new UIUtility.GUIScale(pos, quoteAnim))
				using (new UIUtility.GUIRotate(pos, quoteAng))
				{
					// The padding chooses a side by each sign of quoteScale so the text follows
					// the mirroring. Example: (0.95, -0.7) gives insets (50, 15, 0, 0).
					Vector4 textInset = new Vector4(quoteScale.x > 0 ? 50 : 10, quoteScale.y > 0 ? 0 : 15, quoteScale.x > 0 ? 0 : 40, quoteScale.y > 0 ? 15 : 0);
					using (new UIUtility.SkinWrapping(QuoteStyle.Style, true))
					using (new UIUtility.GUIColor(Color.black))
					using (UIUtility.Group textGroup = quoteGroup.Inset(textInset.x, textInset.y, textInset.z, textInset.w))
					{
						// The text height is measured at the inset width, and the anchored group
						// is sized to it, which positions the text block inside the padded area.
						float textHeight = QuoteStyle.CalcHeight(chef.Text, textGroup.width);
						using (UIUtility.Group anchoredGroup = textGroup.Anchor(new Vector2(textGroup.width, textHeight)))
						{
							QuoteStyle.Draw(anchoredGroup, chef.Text);
						}
					}
				}
			}
		}
	}
	// ------------------------------

	public void NotifyUIActive(bool enabled)
	{
		// Both switching on and switching off reset the timestamp, so GetUIActivation restarts its
		// ramp in the new direction.
		IsUIActive = enabled;
		TimeUIActiveChanged = Time.time;
	}

	public float GetUIActivation(float duration, float offset = 0)
	{
		// The ramp goes 0→1 over duration after activation, delayed by offset only when
		// activating, and 1→0 after deactivation. Example: duration 0.4 and offset 0.4, switched
		// on at t=10; at t=10.6 the progress is (10.6-10.4)/0.4 = 0.5.
		float progress = Mathf.Clamp01((Time.time - (TimeUIActiveChanged + (IsUIActive ? offset : 0))) / duration);
		return IsUIActive ? progress : 1 - progress;
	}
}
