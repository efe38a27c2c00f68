/*
 * Base class for menus that animate their content and buttons in and out, building stacked swing,
 * scale, pan and alpha animations in Awake or lazily on first draw. ContentAnimation and
 * ButtonAnimation pick an animation from the menu state and the time since it changed, returning
 * null once the entry animation has had time to finish. GetWindowRect splits the screen into a
 * button strip and a fixed-size window, and DrawButton draws a button inside an animation scope.
 */
using UnityEngine;

public class ContentMenu : Menu
{
    protected ScaleAnimation scaleInAnimation;
    protected SwingAnimation swingInAnimation;
    protected SwingAnimation swingBackInAnimation;
    protected PanAnimation panUpAnimation;
    protected PanAnimation panDownAnimation;
    protected ScaleAroundPivotAnimation scaleAroundCentreAnimation;
    
    protected StackedAnimation contentSwingIn;
    protected StackedAnimation backSwingIn;
    protected StackedAnimation btnSwingIn;
    protected StackedAnimation allSwingOut;
    
    public float ContentInDelay
    {
        get { return contentSwingIn != null ? contentSwingIn.Delay : 0f; }
        set { if (contentSwingIn != null) contentSwingIn.Delay = value; }
    }
    
    /// <summary>
    /// Entry counts as finished 0.9 seconds after the content delay, e.g. a delay of 0.3 gives 1.2
    /// seconds after the state change.
    /// </summary>
    private bool IsAnimComplete { get { return TimeSinceStateChange > ContentInDelay + 0.9f; } }
    
    public virtual StackedAnimation ContentAnimation
    {
        // Transitions to or from a dialog get no content animation; an active menu swings in until
        // complete, and an inactive one swings out.
        get { return IsToFromDialog ? null : IsActive ? IsAnimComplete ? null : contentSwingIn : allSwingOut; }
    }
    
    public virtual StackedAnimation ButtonAnimation
    {
        get { return IsActive ? IsAnimComplete ? null : btnSwingIn : allSwingOut; }
    }
    
    /// <summary>
    /// The centre of the screen, used as the swing-in origin.
    /// </summary>
    public virtual Vector2 Origin { get { return Vector2.Scale(new Vector2(.5f, .5f), ScreenExt.Size); } }
    
    protected virtual void Awake()
    {
        LoadAnimations();
    }
    
    private void LoadAnimations()
    {
        scaleInAnimation = new ScaleAnimation()
        {
            StartScale = new Vector2(.5f, .5f),
            EasingFunction = x => Easing.PowerInOut(0f, 1f, 2, x)
        };
        swingInAnimation = new SwingAnimation()
        {
            EasingFunction = x => Easing.PowerOut(0f, 1f, 2, x)
        };
        panUpAnimation = new PanAnimation()
        {
            SeparationModifier = .4f,
            Duration = .6f,
            StartOffset = new Vector2(0f, 200f), EndOffset = new Vector2(0f, 0f),
            EasingFunction = x => Easing.PowerOut(0f, 1f, 2, x)
        };
        panDownAnimation = new PanAnimation()
        {
            SeparationModifier = .2f,
            Duration = .3f,
            EndOffset = new Vector2(0f, 200f),
            EasingFunction = x => Easing.PowerIn(0f, 1f, 2, x)
        };
        scaleAroundCentreAnimation = new ScaleAroundPivotAnimation()
        {
            SeparationModifier = .2f,
            Duration = .3f, Pivot = new Vector2(.5f, .5f), StartScale = new Vector2(1f, 1f), EndScale = new Vector2(.7f, .7f),
            EasingFunction = x => Easing.PowerIn(0f, 1f, 2, x)
        };
        // The + operator combines the animations into one StackedAnimation.
        contentSwingIn = swingInAnimation + scaleInAnimation + new AlphaAnimation(0f, 1f) { Duration = .3f };
        btnSwingIn = scaleInAnimation + panUpAnimation + new AlphaAnimation(0f, 1f) { Duration = .3f };
        btnSwingIn.Delay = 0f;
        allSwingOut = scaleAroundCentreAnimation + panDownAnimation + new AlphaAnimation(1f, 0f) { SeparationModifier = .2f, Duration = .3f };
    }
    
    public void GetWindowRect(out Rect btnArea, out Rect windowRect)
    {
        // Fixed window size in the same units as ScreenExt.Bounds; Anchor places this size inside
        // the remaining content area.
        var window = new Vector2(600f, 300f);
        
        using (var fullscreen = new UIUtility.Group(ScreenExt.Bounds))
        {
            using (var buttons = fullscreen.HeightSlice(0.22f, true))
                btnArea = buttons;
                    
            // This slice is taken and discarded, so the window is anchored in what is left of the
            // screen.
            fullscreen.HeightSlice(30f, false);
            using (var contents = fullscreen.Clone())
                windowRect = contents.Anchor(window);
        }
    }
    
    public override void DrawMenu()
    {
        // Rebuilds the animations here if contentSwingIn is still null when drawing begins.
        if (contentSwingIn == null)
            LoadAnimations();
        
        // Set on every draw so the swing origin follows the current screen size.
        if (swingInAnimation != null)
            swingInAnimation.Origin = Origin;
        if (swingBackInAnimation != null)
            swingBackInAnimation.Origin = Vector2.Scale(new Vector2(.1f, -.1f), ScreenExt.Size);
            
        base.DrawMenu();
    }
    
    public bool DrawButton(Rect rect, float toff, Texture2D icon, string label, StackedAnimation anim, float iconPadding = 0, bool enabled = true, float selected = 0f)
    {
        bool isClicked = false;
        var an = WithAnimation(rect, anim, toff);
        // Drawing and disposal happen inside the loop; if the animation does not report visible,
        // no button is drawn and false is returned.
        while (an.IsVisible)
        {
            isClicked = UIResources.DrawButton(rect, icon, label, iconPadding, enabled, selected);
            an.Dispose();
        }
        
        return isClicked;
    }
}
