/*
 * Base behaviour for a screen run by a MenuManager. It records when it was last activated or
 * deactivated and turns that into animation times and lerps. It also offers helpers that place
 * controls by normalised screen anchors and draw them inside an animation scope. Subclasses
 * override DrawMenu and the lifecycle hooks, while the manager decides which menu is current,
 * which drives IsActive and every timing property. Drawing goes from an anchor through
 * GetAnchoredBounds and WithAnimation to BoundAnimationResults, which pushes alpha and transform
 * GUI state that must be disposed once the content is drawn.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{
    public static readonly Vector2 BackAnchor = new Vector2(0.1f, 0.05f);

    private MenuManager manager;
    [SerializeField]
    private UIResources uiResources;
    private float stateChangeTime;

    public BaseCamera Camera;
    public Image Background;

    /// <summary>
    /// Found by a scene search the first time it is read and cached after that; the search is
    /// retried for as long as the cache is still null.
    /// </summary>
    public MenuManager Manager { get { if (manager == null) manager = FindObjectOfType<MenuManager>(); return manager; } }
    /// <summary>
    /// Falls back to the manager's default resources when no per-menu asset is assigned.
    /// </summary>
    public UIResources UIResources { get { return uiResources != null ? uiResources : Manager.DefaultResources; } }

    public Menu CurrentMenu { get { return Manager == null ? null : Manager.CurrentMenu; } }
    public bool IsActive { get { return CurrentMenu == this; } }
    public bool IsInactive { get { return Manager.GetMenuState(this) == MenuStates.Inactive; } }
    public bool IsActiveOrDialog { get { return CurrentMenu == this || Manager.IsBeforeDialog(this); } }
    public bool IsToFromDialog { get { return Manager.IsBeforeDialog(this); } }

    public float LeadInTime;
    public float LeadOutTime;

    /// <summary>
    /// Seconds since the last Activate or Deactivate, minus the lead-in or lead-out delay, so it is
    /// negative during the delay. Example: activated at 10s with LeadInTime 0.5, at 10.2s it reads
    /// -0.3 and at 11s it reads 0.5.
    /// </summary>
    public float TimeSinceStateChange { get { return Time.realtimeSinceStartup - stateChangeTime - (IsActive ? LeadInTime : LeadOutTime); } }
    public virtual float AnimationTime
    {
        get
        {
            return TimeSinceStateChange;
        }
    }

    /// <summary>
    /// A menu that is not current counts as expired once more than one second has passed after its
    /// lead-out delay.
    /// </summary>
    public virtual bool Expired { get { return !IsActive && TimeSinceStateChange > 1f; } }

    public virtual void DrawBackground() { return; }
    public virtual void DrawMenu() { return; }
    public virtual void Activate() { stateChangeTime = Time.realtimeSinceStartup; }
    /// <summary>
    /// A deactivate that arrives within 0.01s of the last state change moves the timestamp 100s
    /// further into the past instead, so the outgoing animation reads as long finished rather than
    /// starting again.
    /// </summary>
    public virtual void Deactivate() { if (Time.realtimeSinceStartup < stateChangeTime + 0.01f) stateChangeTime -= 100; else stateChangeTime = Time.realtimeSinceStartup; }
    public virtual void Removed() { return; }
    /// <summary>
    /// Ramps 0 to 1 over duration while active and 1 to 0 while inactive, starting offset seconds
    /// after the lead time. Example: duration 0.5, offset 0.1 and TimeSinceStateChange 0.35 give
    /// (0.35-0.1)/0.5 = 0.5 either way.
    /// </summary>
    public float GetActivationLerp(float duration, float offset = 0)
    {
        return IsActive ? Mathf.Clamp01((TimeSinceStateChange - offset) / duration) : 1 - Mathf.Clamp01((TimeSinceStateChange - offset) / duration);
    }

    /// <summary>
    /// Animates only when this menu is active and was reached by forward navigation; otherwise it
    /// returns 1, so the menu appears fully in place.
    /// </summary>
    public float GetInActivationLerp(float duration, float offset = 0)
    {
        return (IsActive && Manager.LastNavigationDirection == NavigationDirection.Forward) ? GetActivationLerp(duration, offset) : 1;
    }

    /// <summary>
    /// Moving the timestamp 100s back makes every time-based lerp read as complete.
    /// </summary>
    public void SkipAnimation()
    {
        stateChangeTime = Time.realtimeSinceStartup - 100;
    }

    public Rect GetAnchoredBounds(Vector2 anchor, UIControl control) { return GetAnchoredBounds(anchor, control.GetDesiredSize()); }
    public Rect GetAnchoredBounds(Vector2 anchor, Vector2 controlAnchor, UIControl control) { return GetAnchoredBounds(anchor, controlAnchor, control.GetDesiredSize()); }
    public Rect GetAnchoredBounds(Vector2 anchor, Vector2 size) { return GetAnchoredBounds(anchor, anchor, size); }
    public Rect GetAnchoredBounds(Vector2 anchor, Vector2 controlAnchor, Vector2 size) { return GetAnchoredBounds(anchor, controlAnchor, size, UIScale.UniformOrNone); }
    /// <summary>
    /// Every overload ends here, anchoring the size within the full screen rect; the shorter ones
    /// default the control anchor to the screen anchor and the scale function to
    /// UIScale.UniformOrNone.
    /// </summary>
    public Rect GetAnchoredBounds(Vector2 anchor, Vector2 controlAnchor, Vector2 size, UIScale.Function fn)
    {
        return UIUtility.Anchor(ScreenExt.Bounds.MinMaxNormalised(0, 0, 1, 1), size, fn, anchor, controlAnchor);
    }

    /// <summary>
    /// Gives, per axis, the ratio of the size to the screen space left beside it; the size must be
    /// smaller than the screen on each axis.
    /// </summary>
    protected Vector2 SizeToAnchor(Vector2 size)
    {
        return new Vector2(size.x / (ScreenExt.width - size.x), size.y / (ScreenExt.height - size.y));
    }

    /// <summary>
    /// Clicks count only while this menu is the current one.
    /// </summary>
    protected bool DrawControl(Vector2 anchor, StackedAnimation anim, UIControl control, float toff)
    {
        return DrawControl(anchor, anim, control, toff, IsActive);
    }

    protected bool DrawControl(Vector2 anchor, StackedAnimation anim, UIControl control, float toff, bool allowClick = false)
    {
        return DrawControl(GetAnchoredBounds(anchor, control), anim, control, toff, allowClick);
    }

    /// <summary>
    /// Returns true only when the control was drawn visibly, clicking was allowed and its rect was
    /// clicked; a null control draws nothing and returns false.
    /// </summary>
    protected bool DrawControl(Rect rect, StackedAnimation anim, UIControl control, float toff = 0, bool allowClick = false)
    {
        if (control == null) return false;

        bool clicked = false;

        // The using scope covers only the if, so the alpha and transform pushed by the animation
        // are popped right after the control is drawn.
        using (BoundAnimationResults res = WithAnimation(rect, anim, toff))
            if (res.IsVisible)
        {
            control.Draw(rect);
            clicked = allowClick && UIControl.IsClicked(rect);
        }

        return clicked;
    }

    /// <summary>
    /// A null animation yields the plain rect at full alpha; otherwise a negative animation time
    /// during the lead delay is clamped to zero before animating.
    /// </summary>
    protected BoundAnimationResults WithAnimation(Rect rect, StackedAnimation anim, float toff = 0)
    {
        if (anim == null) return new BoundAnimationResults(rect);

        return new BoundAnimationResults(rect, anim.Animate(rect, Mathf.Max(0, AnimationTime), toff));
    }

    /// <summary>
    /// Holds the animation output for one rect and, when visible, the GUI alpha and transform
    /// scopes that apply it; disposing it restores the GUI state.
    /// </summary>
    public struct BoundAnimationResults : System.IDisposable
    {
        public readonly AnimationResults Results;
        public Rect Rect { get { return Results.Rect; } }
        public float Alpha { get { return Results.Alpha; } }
        private bool isVisible;
        public bool IsVisible { get { return isVisible; } }

        // foreach runs its body once when visible, then disposes.
        public BoundAnimationResults GetEnumerator() { return this; }
        public AnimationResults Current { get { return Results; } }
        /// <summary>
        /// Returns the visibility once and then clears it, so a foreach over this struct runs at
        /// most one iteration.
        /// </summary>
        public bool MoveNext() { bool visible = isVisible; isVisible = false; return visible; }

        private bool hasBound;
        private UIUtility.GUIAlpha alpha;
        private UIUtility.GUITransform transform;

        public BoundAnimationResults(Rect bounds)
        {
            this.Results = new AnimationResults { Rect = bounds, Alpha = 1 };
            // Without an animation, visibility depends only on the current GUI colour alpha
            // exceeding one step of 8-bit alpha.
            this.isVisible = GUI.color.a > 1/255f;
            hasBound = false;
            alpha = new UIUtility.GUIAlpha();
            transform = new UIUtility.GUITransform();
        }

        public BoundAnimationResults(Rect bounds, AnimationResults res)
        {
            this.Results = res;
            // Visibility needs a non-negligible animation alpha, a rect of positive area and a
            // non-transparent GUI colour; only then are scopes opened, mapping the bounds onto the
            // animated rect.
            isVisible = (res.Alpha > 1/255f && res.Rect.width > 0 && res.Rect.height > 0 && GUI.color.a > 1 / 255f);
            hasBound = isVisible;
            if (hasBound)
            {
                alpha = new UIUtility.GUIAlpha(res.Alpha);
                transform = new UIUtility.GUITransform(bounds, res.Rect);
            }
            else
            {
                alpha = new UIUtility.GUIAlpha();
                transform = new UIUtility.GUITransform();
            }
        }

        /// <summary>
        /// Scopes are closed at most once per instance, because hasBound is cleared after the first
        /// dispose.
        /// </summary>
        public void Dispose()
        {
            isVisible = false;
            if (hasBound)
            {
                alpha.Dispose();
                transform.Dispose();
                hasBound = false;
            }
        }
    }

    public virtual bool OverrideBack()
    {
        return false;
    }
}
