/*
 * Persistent HUD drawn over other menus. It shows the fruit currency counter with a shop button at
 * one corner, an in-game fruit counter that slides in during play, and a home or pause button at
 * the top left. Update eases three 0 to 1 values each frame from the current menu state, and
 * DrawMenu uses them to slide, fade and rotate those elements. The top-left button's action
 * depends on which menu is current, and the shop opens only while the shop menu is in the Removed
 * state.
 */
using UnityEngine;
using Group = UIUtility.Group;

public class Overlay : Menu
{
    public UIStyle FruitCurrencyStyle;
    public Texture2D PlusButton;
    public Texture2D InfiniteFruitIcon;
    public Texture2D FruitIcon;
    public ShopMenu ShopMenu;
    public MainMenu MainMenu;
    public InGameUI InGameMenu;
    public Texture2D HomeIcon;
    public Texture2D PauseIcon;
    public global::UnlocksManager UnlocksManager;

    private GUIContent fruitCurrencyContent = new GUIContent(string.Empty);

    /// <summary>
    /// True once the in-game menu's state is Removed.
    /// </summary>
    public bool ShowShopButton { get { return Manager.GetMenuState(InGameMenu) == MenuStates.Removed; } }

    public void Awake()
    {
        // Replaces any inspector-assigned reference with the first instance found in the scene.
        this.UnlocksManager = FindObjectOfType<global::UnlocksManager>();
    }

    /// <summary>
    /// Each stays within 0 to 1: inGameLerp tracks play, btnRotation the in-game button pose, and
    /// buttonVisLerp whether the main menu is not active.
    /// </summary>
    float inGameLerp, btnRotation, buttonVisLerp;
    public void Update()
    {
        var eg = Manager.CurrentMenu as EndGameUI;
        // On the end-game screen, play still counts as in progress while an ad is awaited or until
        // 0.2s after the content delay; elsewhere it follows the in-game menu or a dialog above
        // it.
        bool inGame = eg != null ? (eg.WaitingOnAdWatch || eg.AnimationTime < eg.ContentInDelay + 0.2f): InGameMenu.IsActiveOrDialog;
        // Moves at 3 units per second, so a full transition takes about a third of a second.
        this.inGameLerp = Mathf.Clamp01(this.inGameLerp + (inGame ? 1 : -1) * Time.deltaTime * 3);

        if (!MainMenu.IsActive)
            this.btnRotation = Mathf.Clamp01(this.btnRotation + (inGame ? 1 : -1) * (this.buttonVisLerp == 0 ? 1 : Time.deltaTime * 3));

        // Fades at 10 per second, about 0.1s for a full fade.
        this.buttonVisLerp = Mathf.Clamp01(this.buttonVisLerp + (MainMenu.IsActive ? -1 : 1) * Time.deltaTime * 10);
    }

    public override void DrawMenu()
    {
        // Every overlay element uses the main menu's startup animation, or none if no main menu is
        // set.
        var a = MainMenu != null ? MainMenu.StartupAnim : null;
        
        using (UIUtility.Group bg = new UIUtility.Group(ScreenExt.Bounds))
        {
            using (var sg = bg.Inset(5).Anchor(new Vector2(280, 100), new Vector2(1, 0)))
            {
                using (var pg = sg.WidthSlice(40, true).Inset(-3).Anchor(FruitIcon.Size(), new Vector2(0.5f, 0)))
                using (BoundAnimationResults er = WithAnimation(pg, a, 0))
                    while (er.IsVisible) { GUI.DrawTexture(pg, FruitIcon); break; }

                using (Group hg = sg.HeightSlice(40, false))
                {
                    // Slides the total counter up by as much as 40px as play begins, and stops
                    // drawing it once inGameLerp reaches 1.
                    using (Group pbg = hg.Offset(0, Mathf.SmoothStep(0, -40, inGameLerp)))
                    {
                        if (inGameLerp < 1)
                        {
                            int fr = UnlocksManager.FruitCurrency;
                            var emc = Manager.CurrentMenu as EndGameUI;
                            if (emc != null)
                                fr -= Mathf.RoundToInt(Easing.PowerOut(emc.GameFruit, 0, 2, emc.FruitCountLerp));

                            // One GUIContent serves both counters, and its text is set just before
                            // each measure and draw.
                            fruitCurrencyContent.text = fr.ToString();
                            Vector2 size = FruitCurrencyStyle.CalcSize(fruitCurrencyContent);
                            using (var fg = pbg.WidthSlice(size.x + 5, true))
                            {
                                using (new UIUtility.SkinAlignment(FruitCurrencyStyle.Style, TextAnchor.MiddleCenter))
                                using (BoundAnimationResults fr2 = WithAnimation(fg, a, 0))
                                    while (fr2.IsVisible)
                                { FruitCurrencyStyle.Draw(fg, fruitCurrencyContent); break; }
                            }

                            using (var pbtng = pbg.WidthSlice(40, true))
                            using (var plusg = pbtng.Anchor(PlusButton.Size(), new Vector2(0.5f, 0)))
                                using (BoundAnimationResults er = WithAnimation(plusg, a, 0))
                                    while (er.IsVisible)
                                    {
                                        if (this.ShopMenu.Unlocks.HasUnlimitedFruit)
                                            GUI.DrawTexture(plusg.Anchor(InfiniteFruitIcon.Size()), InfiniteFruitIcon);
                                        else
                                            this.UIResources.DrawButton(plusg, PlusButton, 0, false);
                                        break;
                                    }

                            // A click anywhere in the counter area opens the shop, but only while
                            // the shop menu's state is Removed.
                            if (UIControl.IsClicked(sg) && Manager.GetMenuState<ShopMenu>() == MenuStates.Removed)
                            {
                                this.MainMenu.ZoomPivot = new Vector2(1, 0);
                                this.ShopMenu.Show(Manager);
                            }

                        }
                    }
                    // The per-game counter shows only while the current menu is paused, in-game or
                    // end-game, fading in and sliding into place with inGameLerp.
                    if ((Manager.CurrentMenu as PausedMenu) != null
                        || (Manager.CurrentMenu as InGameUI) != null
                        || (Manager.CurrentMenu as EndGameUI) != null)
                        using (var gui = new UIUtility.GUIAlpha(this.inGameLerp))
                            using (var nbg = hg.Offset(0, Mathf.SmoothStep(20, 0, inGameLerp)))
                    {
                        // Fruit still animating toward the counter is not yet counted, and the
                        // result is floored at zero.
                        int gameFruit = InGameMenu.Game.GameFruit;
                        for (int i = 0; i < InGameMenu.FruitZoomer.Fruits.Count; i++)
                            if (InGameMenu.FruitZoomer.Fruits[i].IsAnimating) gameFruit--;
                        if (gameFruit < 0) gameFruit = 0;
                        fruitCurrencyContent.text = gameFruit.ToString();
                        Vector2 size = FruitCurrencyStyle.CalcSize(fruitCurrencyContent);
                        using (var cfg = nbg.WidthSlice(size.x + 5, true))
                        {
                            using (BoundAnimationResults fr2 = WithAnimation(cfg, a, 0))
                                while (fr2.IsVisible)
                            { FruitCurrencyStyle.Draw(cfg, fruitCurrencyContent); break; }
                        }
                    }
                }
            }
        }

        // Drawn only while its fade is above zero.
        if(buttonVisLerp > 0) using(var al = new UIUtility.GUIAlpha(buttonVisLerp))
        {
            Rect pb = new Rect(5, 5, 64, 64);
            // A cubic ease of inGameLerp that cross-fades and turns the home icon into the pause
            // icon over a quarter turn.
            float pauseIconLerp = Easing.PowerInOut(0, 1, 3, inGameLerp);
            // Leaves tap-to-break or any non-game menu for the main menu, resumes the game from
            // pause, and pauses during play.
            if (UIResources.DrawButton(pb))
            {
                if (Manager.CurrentMenu is TapToBreakMenu)
                    Manager.PopToMenu(MainMenu);
                else if (Manager.CurrentMenu is PausedMenu)
                    Manager.PopToMenu(InGameMenu);
                else if (InGameMenu.IsActive)
                    InGameMenu.Pause();
                else
                    Manager.PopToMenu(MainMenu);
            }
            // The home icon turns from 0 to 90 degrees as it fades out, and the pause icon turns
            // from -90 to 0 as it fades in.
            if (pauseIconLerp < 1) using (new UIUtility.GUIRotate(pb.center, pauseIconLerp * 90)) using (new UIUtility.GUIAlpha(1-pauseIconLerp))
                    GUI.DrawTexture(pb, HomeIcon);
            if (pauseIconLerp > 0) using (new UIUtility.GUIRotate(pb.center, (pauseIconLerp-1) * 90)) using (new UIUtility.GUIAlpha(pauseIconLerp))
                    GUI.DrawTexture(pb, PauseIcon);
        }

        base.DrawMenu();
    }
}
