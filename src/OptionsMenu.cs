/*
 * Options screen that shows a horizontally scrolling row of three cards above a row of five toggle
 * buttons. While the menu is active, Update steps the scroller's target card on a timer. DrawMenu
 * resets that timer whenever the scroller reports an event, so auto-scroll holds off after user
 * input. Each card is a Group offset by its distance from the current scroll position and is
 * skipped when off-screen; cards 0 and 1 draw WindowContents data, and card 2 draws a sponsor
 * label and logo. The buttons flip quality, vibration, music and sound settings, and the last
 * starts a one-round tutorial game from the main menu.
 */
using System;
using UnityEngine;
using Group = UIUtility.Group;

/// <summary>
/// Serialized card data: an optional title icon, title and tagline text, and an array of link
/// badges.
/// </summary>
[Serializable]
public class WindowContents
{
    public Texture2D TitleIcon;
    public string TitleText;
    public string TaglineText;
    public WebLink[] Badges;
}

public class OptionsMenu : ContentMenu
{
    private const bool ShowDebugButtons = false;
    /// <summary>
    /// Number of cards in the scroller; both the auto-scroll wrap and the scroller's last index
    /// come from it.
    /// </summary>
    private const int CreditCards = 3;

    public WindowContents CreditsContent;
    public WindowContents MusicContent;
    public Texture2D ScreenAustraliaLogo;
    public UIStyle TitleFont;
    public UIStyle TaglineFont;

    public MusicPlayer MusicPlayer;
    public SoundPlayer SoundPlayer;

    public Texture2D QualityIcon { get { return this.QualityManager.HighQuality ? QualityHighIcon : QualityLowIcon; } }
    public Texture2D QualityHighIcon;
    public Texture2D QualityLowIcon;

    /// <summary>
    /// Shows the off icon when no vibration manager instance exists.
    /// </summary>
    public Texture2D VibrationIcon { get { return VibrationManager.Instance != null && !VibrationManager.Instance.IsMuted ? VibrationOnIcon : VibrationOffIcon; } }
    public Texture2D VibrationOnIcon;
    public Texture2D VibrationOffIcon;

    public Texture2D MusicIcon { get { return !MusicPlayer.IsMuted ? MusicOnIcon : MusicOffIcon; } }
    public Texture2D MusicOnIcon;
    public Texture2D MusicOffIcon;

    public Texture2D SoundIcon { get { return !SoundPlayer.IsMuted ? SoundOnIcon : SoundOffIcon; } }
    public Texture2D SoundOnIcon;
    public Texture2D SoundOffIcon;

    public Texture2D TutorialIcon;

    public QualityManager QualityManager;
    public UnlocksManager UnlocksManager;

    /// <summary>
    /// Counts down by frame time while active; on reaching zero it is reloaded with the period and
    /// the scroller steps one card.
    /// </summary>
    public float AutoScrollTimer;
    public float AutoScrollWaitTime;
    public float AutoScrollPeriod;

    private UIScrollable scroller;

    /// <summary>
    /// Resolves to 10% of the screen width horizontally and the full screen height vertically.
    /// </summary>
    public override Vector2 Origin { get { return Vector2.Scale(new Vector2(0.1f, 1), ScreenExt.Size); } }

    protected void Update()
    {
        if(IsActive)
        {
            this.AutoScrollTimer -= Time.deltaTime;
            if(this.AutoScrollTimer <= 0)
            {
                this.AutoScrollTimer = this.AutoScrollPeriod;
                if(this.scroller != null)
                {
                    // Rounds the fractional scroll position to the nearest card, then targets the
                    // next card or wraps to the first. Example with three cards: ScrollN 1.4
                    // rounds to 1 and targets 2, and ScrollN 2 targets 0.
                    int n = Mathf.RoundToInt(this.scroller.ScrollN);
                    if(n < CreditCards - 1)
                        this.scroller.TargetScrollN = n + 1;
                    else
                        this.scroller.TargetScrollN = 0;
                }
            }
        }
    }

    public override void Activate()
    {
        // Each activation restarts the countdown with the wait time rather than the period.
        this.AutoScrollTimer = this.AutoScrollWaitTime;

        base.Activate();
    }
    public override void DrawMenu()
    {
        base.DrawMenu();

        Rect rect, mrect;
        GetWindowRect(out rect, out mrect);

        // Cards are spaced 1.2 window widths apart, leaving a gap of a fifth of a width between
        // neighbours.
        float iw = mrect.width * 1.2f;

        // Created on the first draw because its separation comes from the window rect; it is not
        // updated if that rect later changes size.
        if (this.scroller == null) this.scroller = new UIScrollable { Separation = iw };

        // When NotifyEvent returns true, the timer goes back to the full wait time, so auto-scroll
        // pauses after interaction.
        if (this.scroller.NotifyEvent(mrect, CreditCards - 1, IsActive))
            this.AutoScrollTimer = this.AutoScrollWaitTime;

        for (int i = 0; i < CreditCards; ++i)
            using (Group wg = new Group(mrect.Offset((i - this.scroller.ScrollN) * iw, 0)))
        {
            // Off-screen cards skip both the frame and their contents.
            if (!ScreenExt.Bounds.Overlaps(wg)) continue;
            using (BoundAnimationResults r = WithAnimation(wg, this.ContentAnimation, 0))
                while (r.IsVisible) { this.UIResources.WindowFrame.Draw(wg); break; }

            using (Group cg = wg.Inset(10))
            {
                switch(i)
                {
                    case 0:
                        DrawWindowContents(cg, CreditsContent);
                        break;
                    case 1:
                        DrawWindowContents(cg, MusicContent);
                        break;
                    case 2:
                        DrawScreenAustraliaWindow(cg);
                        break;
                }
            }
        }

        using (Group bg = new Group(rect))
        {
            // Five buttons share one row, and the float passed before each icon is mirrored around
            // the middle button: 0.4, 0.15, 0, 0.15, 0.4.
            if (this.DrawButton(this.UIResources.GetButtonRect(rect, 0, 5), 0.4f, QualityIcon, "quality", this.ButtonAnimation))
                this.QualityManager.HighQuality = !this.QualityManager.HighQuality;

            // A click does nothing when no vibration manager instance exists.
            if (this.DrawButton(this.UIResources.GetButtonRect(rect, 1, 5), 0.15f, VibrationIcon, "vibration", this.ButtonAnimation) && VibrationManager.Instance != null)
                VibrationManager.Instance.IsMuted = !VibrationManager.Instance.IsMuted;
            if (this.DrawButton(this.UIResources.GetButtonRect(rect, 2, 5), 0.0f, MusicIcon, "music", this.ButtonAnimation))
                this.MusicPlayer.ChangeMuted(!this.MusicPlayer.IsMuted);
            if (this.DrawButton(this.UIResources.GetButtonRect(rect, 3, 5), 0.15f, SoundIcon, "sound", this.ButtonAnimation))
                this.SoundPlayer.ChangeMuted(!this.SoundPlayer.IsMuted);

            if (this.DrawButton(this.UIResources.GetButtonRect(rect, 4, 5), 0.4f, TutorialIcon, "tutorial", this.ButtonAnimation, 10f))
            {
                // Sets a one-round tutorial first, then pops back to the main menu and starts the
                // game on the instance PopToMenu returns.
                UnlocksManager.TutorialState = global::UnlocksManager.TutorialStates.OneRound;
                var mm = Manager.PopToMenu<MainMenu>();
                mm.StartGame();
            }
        }
    }

    /// <summary>
    /// Gives half the card height to the title block and lays out the badges as a grid of one cell
    /// per badge.
    /// </summary>
    void DrawWindowContents(Rect rect, WindowContents content)
    {
        using (Group fg = new Group(rect))
        {
            using (Group tg = fg.HeightSlice(0.5f, false))
            {
                Vector2 ts = TitleFont.CalcSize(content.TitleText);
                Vector2 tts = TaglineFont.CalcSize(content.TaglineText);
                // The text block is as wide as the wider line and as tall as both lines stacked.
                Vector2 tcs = new Vector2(Mathf.Max(ts.x, tts.x), ts.y + tts.y);
                // The icon size is what the title icon takes when anchored into the card width
                // left beside the text block; it is zero without an icon.
                Vector2 its = content.TitleIcon != null ? tg.Clone().WidthSlice(tcs.x, false).Anchor(content.TitleIcon.Size()).Bounds.Size() : Vector2.zero;
                // The title group is sized to the text width plus the icon width, so text and icon
                // are placed as one unit.
                using (Group  g = tg.Anchor(new Vector2(tcs.x + its.x, ts.y + tts.y)))
                using (BoundAnimationResults r = WithAnimation(g, ContentAnimation, 0)) while (r.IsVisible)
                    {
                        using (Group cg = g.WidthSlice(tcs.x, true))
                        {
                            // Each line gets its share of the text block height; a 40px title over
                            // a 20px tagline gives 2/3 and 1/3.
                            using (Group tg2 = cg.HeightSlice(ts.y / tcs.y, false))
                                TitleFont.Draw(tg2, content.TitleText);

                            using (Group tag2 = cg.HeightSlice(tts.y / tcs.y, false))
                                TaglineFont.Draw(tag2, content.TaglineText);
                        }

                        if(content.TitleIcon != null) using (Group ig = g.Clone().Anchor(content.TitleIcon.Size()))
                            GUI.DrawTexture(ig, content.TitleIcon);
                        break;
                    }
            }

            // Badges must be non-null; an empty array produces no badge cells.
            var badges = content.Badges;
            using (var badgelayout = fg.Clone())
                using (var grid = badgelayout.Grid(badges.Length))
            {
                for(int i = 0; i < badges.Length; i++)
                {
                    var cell = badges[i];
                    UIStyle badgestyle = this.UIResources.LabelFont;
                    using(Group bcontentg = grid.Cell().Inset(5))
                        using (BoundAnimationResults r = WithAnimation(bcontentg, ContentAnimation, 0.05f * i))
                            while (r.IsVisible)
                        {
                            using (Group tg = bcontentg.HeightSlice(badgestyle.LineHeight, true))
                                badgestyle.Draw(tg, cell.Name);

                            using (Group bg = bcontentg.Clone().Anchor(cell.GetDesiredSize(), new Vector2(0.5f, 1)))
                                if(DrawControl(bg, null, badges[i], 0.05f * i, IsActive))
                                    Application.OpenURL(badges[i].Url);
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Draws a label line above the logo, which is anchored at a fixed 1024x512 size inside the
    /// card.
    /// </summary>
    void DrawScreenAustraliaWindow(Rect rect)
    {
        UIStyle style = TaglineFont;
        string text = "Sponsored by";
        using (Group g = new Group(rect))
            using (BoundAnimationResults r = WithAnimation(g, ContentAnimation, 0)) while (r.IsVisible)
        {
            Vector2 ts = style.CalcSize(text);
            using (Group tg = g.HeightSlice(ts.y, false))
                style.Draw(tg, text);

            Vector2 isize = new Vector2(1024, 512);
            using (Group lg = g.Clone()) using (Group ig = lg.Anchor(isize))
                GUI.DrawTexture(ig, ScreenAustraliaLogo);
            break;
        }
    }
}
