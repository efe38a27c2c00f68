/*
 * Draws a pulsing, sliding tap prompt over the menu and, while the menu is active, switches to the
 * in-game UI when the player taps or presses Jump.
 */
using UnityEngine;


public class TapToBreakMenu : ContentMenu {
  public UIStyle TapFont;

  public InGameUI InGameUI;

  public string TapText = "Tap to break free!";

  public void Update() {
    if (this.IsActive) {
      var tappedScreen = false;
      // A mouse release counts only more than 0.1 s after the menu's state change and only when no
      // GUI control holds the mouse.
      tappedScreen |= this.TimeSinceStateChange > 0.1f && Input.GetMouseButtonUp(0) && GUIUtility.hotControl == 0;
      tappedScreen |= Input.GetButtonDown("Jump");

      if (tappedScreen) {
        // Pops this menu and goes to the InGameUI menu within one Hold scope of the manager.
        using (this.Manager.Hold()) {
          this.Manager.PopMenu();
          this.Manager.GotoMenu(this.InGameUI);
        }
      }
    }
  }

  public override void DrawMenu() {
    Rect rect, bounds;
    this.GetWindowRect(out rect, out bounds);
    using (var group = new UIUtility.Group(rect)) {
      Vector2 size = TapFont.CalcSize(TapText);

      float labelScale = 1f;
      float labelOffset = 0f;
      if (this.IsActive) {
        float lerp = this.GetActivationLerp(0.8f, 0.6f);
        // The label grows from 0.6 to full size with a back ease, and starts only once lerp passes
        // about 0.23, where lerp*1.3-0.3 turns positive.
        labelScale *= Easing.BackEase(0.6f, 1f, 1f, Easing.PowerInOut(0f, 1f, 3, lerp * 1.3f - 0.3f));

        // Slides the label from a 100 px offset to rest, finishing at lerp 0.625.
        labelOffset = Easing.PowerOut(100f, 0f, 4, Mathf.Clamp01(lerp * 1.6f));
      }
      else {
        float lerp = this.GetActivationLerp(0.3f, 0f);
        labelOffset = Easing.PowerOut(100f, 0f, 4, Mathf.Clamp01(lerp * 1.6f));
      }

      float time = this.AnimationTime % 5f;
      if (time > 0 && time < 0.5f) {
        // Every 5 s, during the first half second, the scale wobbles as 1 + 0.1(1 - cos). That is
        // two full cycles, peaking at 1.2 at 0.125 s and 0.375 s.
        labelScale *= ((1f - Mathf.Cos(time / 0.5f * Mathf.PI * 4f)) * 0.1f) + 1f;
      }

      var transform = Matrix4x4.identity;
      using (var labelgroup = group.Anchor(size))
      using (new UIUtility.GUIOffset(0, labelOffset))
      using (new UIUtility.GUIScale(labelgroup.center, labelScale, 1f/labelScale))
      using (new UIUtility.GUITransform(transform)) {
        TapFont.Draw(labelgroup, this.TapText);
      }
    }

    base.DrawMenu();
  }
}
