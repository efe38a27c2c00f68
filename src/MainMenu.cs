/*
 * Draws the title screen: an animated title image in the top half, plus six buttons split either
 * side of a central play button. A login overlay covers the achievements and scores buttons until
 * DORDETEC.Gaming has loaded. Awake builds scale-and-fade animations, and ZoomPivot sets their
 * pivot to a point chosen per button just before each navigation. After forward navigation into
 * this screen, the title and buttons use StartupAnim and a hand-timed bounce, drop and zoom
 * instead of the usual content and button animations. Play, or the Jump axis, calls StartGame,
 * which hands off to InGameUI.ShowGameOrAd.
 */
using UnityEngine;


public class MainMenu : ContentMenu
{
    public const float TitleDelay = 1.5f;
    public const float ActivateDuration = 0.3f;

    public GameManager Game;

    public Image Title;
    public Texture2D LoginButtonGameCenter, LoginButtonGooglePlay;
    public Texture2D LoginLoading;
    public Texture2D OptionsButton, AchievementsButton, LeaderboardsButton;
    public Texture2D PlayButton;
    public Texture2D AnimalsButton;
    public Texture2D ThemesButton;
    public Texture2D ShopButton;

    public OptionsMenu OptionsMenu;
    public UnlockThemesMenu ThemesMenu;
    public ShopMenu ShopMenu;

    public InGameUI GameUI;
    

    public AnimalSelectListMenu AnimalSelectList;

    /// <summary>
    /// These are the scale parts of inAnim and outAnim; ZoomPivot writes both pivots together.
    /// </summary>
    private ScaleAroundPivotAnimation scaleAnimation;
    private ScaleAroundPivotAnimation invScaleAnimation;
    private StackedAnimation inAnim, outAnim;

    public StackedAnimation StartupAnim;




    /// <summary>
    /// Write-only. An assignment made before Awake has created the animations is ignored.
    /// </summary>
    public Vector2 ZoomPivot
    {
        set
        {
            if (scaleAnimation != null)
                scaleAnimation.Pivot = invScaleAnimation.Pivot = value;
        }
    }


    protected void Awake()
    {
        base.Awake();

        // The in-animation scales from 2× to 1× with PowerOut and fades alpha from 0 to 1.
        scaleAnimation = new ScaleAroundPivotAnimation()
        {
            StartScale = new Vector2(2, 2),
            EndScale = new Vector2(1, 1),
            EasingFunction = value => Easing.PowerOut(0, 1, 2, value),
        };
        // The out-animation scales from 1× to 0.3× with Inverse set and fades alpha from 1 to 0;
        // its durations are set to 0.2 s.
        invScaleAnimation = new ScaleAroundPivotAnimation()
        {
            StartScale = new Vector2(1, 1),
            EndScale = new Vector2(0.3f, 0.3f),
            Inverse = true,
        };
        inAnim = scaleAnimation + new AlphaAnimation(0, 1);
        inAnim.SetChildDurations(ActivateDuration, 0);
        outAnim = invScaleAnimation + new AlphaAnimation(1, 0);
        outAnim.SetChildDurations(0.2f, 0);

        // StartupAnim scales from 2× around the screen centre, pans from an offset of (0, 200) to
        // zero and fades in.
        StartupAnim = new ScaleAroundPivotAnimation()
        {
            Pivot = new Vector2(0.5f, 0.5f),
            StartScale = new Vector2(2, 2),
            EndScale = new Vector2(1, 1),
            EasingFunction = value => Easing.PowerOut(0, 1, 4, value),
        }
        + new PanAnimation(new Vector2(0, 200), new Vector2(0, 0))
        {
            EasingFunction = value => Easing.PowerOut(0, 1, 4, value),
            Duration = 0.75f,
            SeparationModifier = 0.1f,
        }
        + new AlphaAnimation(0, 1);
        // This gives a delay of 1.6 s, which is 0.1 s after TitleDelay.
        this.StartupAnim.Delay = TitleDelay + 0.1f;
        this.StartupAnim.SetChildDurations(0.5f, ActivateDuration);
    }

    public override void DrawMenu()
    {
        base.DrawMenu();

        // After more than 0.5 s inactive nothing more is drawn; before that, drawing continues so
        // outgoing animations can play.
        if (!IsActive && TimeSinceStateChange > 0.5f)
            return;


        // use special startup animation if motion comes from a game close
        bool doStartupAnimation = IsActive && Manager.LastNavigationDirection == NavigationDirection.Forward;
        // During startup, both animations become null after 2.5 s. The title ignores
        // titleAnimation in startup mode and always passes null.
        StackedAnimation titleAnimation = doStartupAnimation ? (TimeSinceStateChange < 2.5f ? StartupAnim : null) : ContentAnimation;
        StackedAnimation btnAnimation = doStartupAnimation ? (TimeSinceStateChange < 2.5f ? StartupAnim : null) : ButtonAnimation;


        // get area where ui is drawn
        Rect bufferArea, actualArea;
        GetWindowRect(out actualArea, out bufferArea);

        // draw title
        using (UIUtility.Group group = new UIUtility.Group(ScreenExt.Bounds))
        {
            using (UIUtility.Group top = group.HeightSlice(0.5f, false))
            {
                // calculate desired size and position
                Vector2 titleSize = Title.GetDesiredSize();
                titleSize = new Vector2(1024, 512); // assuming proper padding in the image
                // The title rect is placed in the top half of the screen.
                Rect titleRect = UIUtility.Anchor(top, titleSize, UIScale.UniformOrNone, new Vector2(0.5f, 0.5f), new Vector2(0.45f, 0.53f));

                // play intro animation
                if (doStartupAnimation)
                {
                    // ... a bit bouncier than HIG recommendations, but looks better            
                    if (TimeSinceStateChange < 1.0f)
                    {
                        // t0 falls from 1 to 0 over the first second. At time 0 both scales are 0,
                        // so the title starts collapsed. At 0.5 s, t0² is 0.25 and sin(2.5π) ≈ 1,
                        // so the x wobble multiplier is 0.75.
                        float t0 = 1 - TimeSinceStateChange;
                        float t1 = TimeSinceStateChange;
                        // ease single swing, gain until smth hits the screen limits
                        titleRect = RectEx.ScaleAroundAnchor(titleRect,
                            new Vector2(Easing.PowerOut(0, 1, 8, 1 - t0) * (1 - t0 * t0 * Mathf.Sin(t1 * 3.14f * 5)),
                            (1 - t0 * t0 * Mathf.Cos(t1 * 3.14f * 5.5f))), new Vector2(0.5f, 0.5f));
                    }

                    // ... drop into center and then zoom
                    if (TimeSinceStateChange < 2.8f)
                    {
                        // t2 stays 0 until 1 s and reaches 1 at 2.3 s. The title is held
                        // vertically centred, then eased to its anchored rect.
                        float t2 = Mathf.Clamp01((TimeSinceStateChange - 1.0f) / 1.3f);
                        Rect titleRect2 = titleRect;
                        titleRect2.y = ScreenExt.Bounds.center.y - titleRect2.height / 2;
                        titleRect = RectEx.Lerp(titleRect2, titleRect,
                            Easing.PowerInOut(0, 1, 3, Mathf.Clamp01(t2)));

                        // Zoom starts at 1.5x around the screen centre and eases to
                        // 1x from 0.7 s to 2.2 s.
                        titleRect = RectEx.ScaleAroundPivot(titleRect, Vector2.one *
                            Easing.PowerInOut(1.5f, 1, 3, Mathf.Clamp01((TimeSinceStateChange - 0.7f) / 1.5f)),
                            RectEx.Lerp(ScreenExt.Bounds, 0.5f, 0.5f));
                    }
                }

                // draw
                DrawControl(titleRect, doStartupAnimation ? null : titleAnimation, Title);
            }
        }

        using (UIUtility.Group main = new UIUtility.Group(actualArea))
        {
            // get button areas
            Rect playArea = this.UIResources.GetButtonRect(main, 0, 1);

            // if animation should be happening, but part of the animation would popp out of the window bounds, clip it
            float buttonSeparation = Mathf.Clamp(playArea.xMin - main.xMin, 0, playArea.width * 4);

            // For the two service buttons this flag goes as the last DrawButton argument, and
            // while it is false the login overlay is drawn over them.
            bool isGamingLoaded = DORDETEC.Gaming.LoadState == DORDETEC.LoadStates.Loaded;

            // left buttons
            using (UIUtility.Group sideLeft = main.WidthSlice(buttonSeparation, false))
            {
                using (UIUtility.Group btnLeft = new UIUtility.Group(this.UIResources.GetButtonRect(sideLeft, 0, 3)))
                {
                    if (DrawButton(btnLeft, 0.4f, OptionsButton, "options",  btnAnimation, 0, true))
                    {
                        // Each navigating button sets the zoom pivot before calling GotoMenu.
                        ZoomPivot = new Vector2(0.05f, 0.85f);
                        Manager.GotoMenu(OptionsMenu);
                    }
                }

                using (UIUtility.Group btnMid = new UIUtility.Group(this.UIResources.GetButtonRect(sideLeft, 1, 3)))
                {
                    if (DrawButton(btnMid, 0.22f, AchievementsButton, "trophies", btnAnimation, 0, isGamingLoaded))
                    {
                        DORDETEC.Gaming.ShowAchievementsUi();
                    }
                }

                using (UIUtility.Group btnRight = new UIUtility.Group(this.UIResources.GetButtonRect(sideLeft, 2, 3)))
                {
                    if (DrawButton(btnRight, 0.1f, LeaderboardsButton, "scores", btnAnimation, 0, isGamingLoaded))
                    {
                        // The leaderboard named "Main" is looked up, and nothing is shown when the
                        // lookup returns null.
                        DORDETEC.Leaderboard highscoreBoard = DORDETEC.Gaming.GetLeaderboard("Main");
                        if (highscoreBoard != null)
                            DORDETEC.Gaming.ShowLeaderboardUi(highscoreBoard);
                    }
                }

                // do overlay
                if (!isGamingLoaded)
                {
                    // The overlay fades in with a 2 s delay after a startup entry and 0.5 s
                    // otherwise.
                    float lerp = GetActivationLerp(0.8f, doStartupAnimation ? 2 : 0.5f);
                    if (lerp > 0)
                    {
                        Rect buttonArea = this.UIResources.GetButtonRect(sideLeft, 1, 3);
                        Rect buttonArea2 = this.UIResources.GetButtonRect(sideLeft, 2, 3);
                        // The overlay spans both slots 1 and 2, covering the achievements and
                        // scores buttons.
                        Rect fullArea = Rect.MinMaxRect(buttonArea.xMin, buttonArea.yMin, buttonArea2.xMax, buttonArea2.yMax);

                        // When the screen is inactive, the overlay slides by up to 1.2 OffsetN
                        // units as the activation lerp falls.
                        if (!IsActive)
                        {
                            fullArea = fullArea.OffsetN(0, Easing.PowerOut(1.2f, 0, 2,
                                GetActivationLerp(ActivateDuration, 0)));
                        }

                        DrawLoginOverlay(fullArea, lerp);
                    }
                }

            }

            // right buttons
            using (UIUtility.Group sideRight = main.WidthSlice(buttonSeparation, true))
            {
                using (UIUtility.Group btnLeft = new UIUtility.Group(this.UIResources.GetButtonRect(sideRight, 0, 3)))
                {
                    if (DrawButton(btnLeft, 0.1f, AnimalsButton, "animals", btnAnimation, 0, true))
                    {
                        ZoomPivot = new Vector2(0.7f, 0.85f);
                        Manager.GotoMenu(AnimalSelectList);
                    }
                }

                using (UIUtility.Group btnMid = new UIUtility.Group(this.UIResources.GetButtonRect(sideRight, 1, 3)))
                {
                    if (DrawButton(btnMid, 0.22f, ThemesButton, "worlds", btnAnimation, 0, true))
                    {
                        ZoomPivot = new Vector2(0.88f, 0.85f);
                        Manager.GotoMenu(ThemesMenu);
                    }
                }

                using (UIUtility.Group btnRight = new UIUtility.Group(this.UIResources.GetButtonRect(sideRight, 2, 3)))
                {
                    if (DrawButton(btnRight, 0.4f, ShopButton, "shop", btnAnimation, 0, true))
                    {
                        ZoomPivot = new Vector2(0.95f, 0.85f);
                        Manager.GotoMenu(ShopMenu);
                    }
                }
            }

            // play button
            using (UIUtility.Group playButtonGroup = new UIUtility.Group(playArea))
            {
                // Holding Jump above 0.1 starts the game only while the screen is active.
                bool jumpPressed = IsActive && Input.GetAxisRaw("Jump") > 0.1f;
                if (DrawButton(playButtonGroup, 0, PlayButton, "play",  btnAnimation, 0, true) || jumpPressed)
                {
                    StartGame();
                }
            }
        }
    }


    /// <summary>
    /// The overlay pops in through BubbleEase on lerp. Android shows LoginButtonGooglePlay and
    /// other platforms show LoginButtonGameCenter. A click anywhere in the unscaled group calls
    /// Login, including while loading.
    /// </summary>
    public void DrawLoginOverlay(Rect btnArea, float lerp)
    {
        bool isLoading = DORDETEC.Gaming.LoadState == DORDETEC.LoadStates.Loading;

        // background
        using (UIUtility.Group group = new UIUtility.Group(btnArea))
        {
            Texture2D loginBtn = (Application.platform == RuntimePlatform.Android) ? LoginButtonGooglePlay : LoginButtonGameCenter;

            using (new UIUtility.GUIScale(group.center, Easing.BubbleEase(0, 1, 1, 2, lerp)))
            {

                UIUtility.Group areaA = group.Inset(5, -10, 5, -20);

                UIUtility.Group areaB = areaA.Anchor(UnityHelper.Size(loginBtn), new Vector2(0.5f, 0), UIScale.Uniform);
                GUI.DrawTexture(areaB, loginBtn);

                if (isLoading)
                {
                    UIUtility.Group areaC = areaB.MinMaxNormalised(0.2f, 0.35f, 0.7f, 0.9f)
                                                .Anchor(UnityHelper.Size(LoginLoading), new Vector2(0.5f, 0), UIScale.Uniform);

                    // Time.time / 2 % 1 gives a 2 s period, and each turn eases from 0 to 360
                    // degrees.
                    using (new UIUtility.GUIRotate(areaC.center, Easing.PowerInOut(0, 360, 5, Time.time / 2 % 1)))
                    {
                        GUI.DrawTexture(areaC, LoginLoading);
                    }
                }
            }




            if (UIControl.IsClicked(group))
            {
                DORDETEC.Gaming.Login(true);
            }

        }

    }



    public void StartGame()
    {
        // Unlike the normalised pivots the buttons set, this pivot is in pixels; a 1920×1080
        // screen gives (960, 756).
        ZoomPivot = Vector2.Scale(new Vector2(0.5f, 0.7f), ScreenExt.Size);
        
        GameUI.ShowGameOrAd();
    }


}
