/*
 * Pause dialog that freezes game time and music while it is active and restores both when it
 * deactivates. It draws a dimmed backdrop, a label and two buttons: menu pops two menus and resume
 * pops one.
 */
using UnityEngine;

public class PausedMenu : ContentMenu, IDialog
{
    public Texture2D MenuButton;
    public Texture2D ResumeButton;
    public Texture2D DimBackground;

    public GUIContent LabelContent;
    public UIStyle LabelFont;

    public MusicPlayer MusicPlayer;

    public override void Activate()
    {
        Time.timeScale = 0;
        this.MusicPlayer.IsPaused = true;
        base.Activate();
    }

    public override void Deactivate()
    {
        // Time scale is set back to 1 rather than to a saved value.
        Time.timeScale = 1;
        this.MusicPlayer.IsPaused = false;
        base.Deactivate();
    }

    public override void DrawMenu()
    {
        if(DimBackground != null)
            using (new UIUtility.GUIAlpha(0.5f * Mathf.Clamp01(IsActive ? AnimationTime / 0.4f : 1 - AnimationTime / 0.4f)))
            using (new UIUtility.GUIColor(Color.black))
                GUI.DrawTexture(ScreenExt.Bounds, DimBackground);

        Rect r, mr;
        GetWindowRect(out r, out mr);
        
        using (var mg = new UIUtility.Group(mr))
        {
            var labelSize = LabelFont.CalcSize(LabelContent);
            using (var tg = mg.Anchor(labelSize))
                using (BoundAnimationResults br = WithAnimation(tg, ContentAnimation, 0))
                    while (br.IsVisible)
            {
                LabelFont.Draw(tg, LabelContent);
                break;
            }
        }

        using (var g = new UIUtility.Group(r))
        {
            if (this.DrawButton(this.UIResources.GetButtonRect(g, 0, 2), 0.2f, MenuButton, "menu", this.ButtonAnimation))
                Manager.PopMenu(2);
            if (this.DrawButton(this.UIResources.GetButtonRect(g, 1, 2), 0.4f, ResumeButton, "resume", this.ButtonAnimation))
                Manager.PopMenu(1);
        }

        base.DrawMenu();
    }
}
