/*
 * Shows every theme as a tile in a grid and draws a rotating island mesh for each one in world
 * space in front of the current camera; locked themes get a padlock and black materials. Clicking
 * a tile queues a theme change. From then on themeChangeLerp drives a full-screen flash and, in
 * Update, the moment the theme is applied. Positive values climb to ChangeLerpForward and apply
 * the queued theme when they cross ThemeChangeFlashLeadin. Negative values, set by RestoreTheme on
 * activation, fade back to zero. A locked theme is previewed at once and becomes final if the
 * unlock callback finds it unlocked.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class UnlockThemesMenu : ContentMenu {
  public ThemeManager ThemeManager;
  public UnlocksManager UnlocksManager;

  [NonSerialized]
  private Dictionary<BiomeConfig, Mesh> biomeMeshes = new Dictionary<BiomeConfig, Mesh>();

  /// <summary>
  /// QueueChangeTheme sets at most one of these: nextTheme for a final choice, or previewTheme for
  /// a locked theme that is shown only for now.
  /// </summary>
  private ThemeConfig nextTheme;
  private ThemeConfig previewTheme;

  /// <summary>
  /// Zero means idle. Positive values run the forward flash from 0 to ChangeLerpForward, and
  /// negative values run the fade back over ChangeLerpBackward.
  /// </summary>
  private float themeChangeLerp;
  public float ThemeChangeFlashLeadin = 0.2f;
  public float ThemeChangeFlashLeadout = 0.3f;
  public float ChangeLerpForward { get { return this.ThemeChangeFlashLeadin + this.ThemeChangeFlashLeadout; } }
  public float ChangeLerpBackward { get { return 1f; } }

  public UIStyle ThemeLabelStyle;
  public UIStyle ThemeSelectedStyle;

  public Image PadlockImage;

  public Material BlackMaterial;

  public Texture2D ThemeChangeFlashTexture;

  public override Vector2 Origin {
  get {
    return Vector2.Scale(new Vector2(0.5f, 0.5f), ScreenExt.Size);
  }
  }

  public void Update() {
    if (this.themeChangeLerp < 0f) {
      this.themeChangeLerp = Mathf.MoveTowards(this.themeChangeLerp, 0f, Time.deltaTime);
    } else if (this.themeChangeLerp > 0) {
      float old = this.themeChangeLerp;
      this.themeChangeLerp = Mathf.MoveTowards(this.themeChangeLerp, this.ChangeLerpForward, Time.deltaTime);

      // Applies the theme only on the frame the value crosses the lead-in. With the defaults 0.2
      // and 0.3, the switch happens 0.2 s after the click and the flash ends at 0.5 s.
      if (old < this.ThemeChangeFlashLeadin && this.themeChangeLerp >= this.ThemeChangeFlashLeadin) {
        // Switch to preview theme or selected, i.e. previewTheme can be null.
        if (this.ThemeManager != null) {
          if (this.nextTheme != null) {
            this.ThemeManager.SetTheme(this.nextTheme);
          }
          else this.ThemeManager.SetTheme(this.previewTheme, false);
        }
      }
    }
  }

  public override void Activate() {
    this.RestoreTheme(true);
    base.Activate();
  }
  public override void Deactivate() {
    base.Deactivate();
  }
  public override void Removed() {
    this.RestoreTheme();
    base.Removed();
  }

  void RestoreTheme(bool transition = false) {
    // Acts only when a change has started. After a flash the value rests at ChangeLerpForward, so
    // any earlier change still counts. With a transition the flash restarts at full strength and
    // fades over ChangeLerpBackward seconds.
    if (this.themeChangeLerp > 0f) {
      if (this.ThemeManager != null) {
        this.ThemeManager.SetTheme(null);
      }
      this.themeChangeLerp = transition ? -ChangeLerpBackward : 0f;
    }
  }

  public override void DrawMenu() {
    #region Draw Flash while preview/set theme
    if (this.themeChangeLerp != 0 && this.ThemeChangeFlashTexture != null) {
      float t = this.themeChangeLerp;

      float lerp = 0;

      // Flash strength before easing: t = 0.1 with lead-in 0.2 gives 0.5 while rising. t = 0.35
      // with forward 0.5 and lead-out 0.3 gives 0.5 while falling. t = -0.5 gives 0.5 on the way
      // back.
      if (t < 0) {
        lerp = -t / this.ChangeLerpBackward; // from 0 to 1
      } else if (t < this.ThemeChangeFlashLeadin) {
        lerp = t / this.ThemeChangeFlashLeadin; // 0 -> 1
      } else {
        lerp = (this.ChangeLerpForward - t) / this.ThemeChangeFlashLeadout; // 1 -> 0
      }

      lerp = Mathf.SmoothStep(0f, 1f, Easing.PowerIn(0f, 1f, 2, lerp));

      using (new UIUtility.GUIAlpha(lerp))
        GUI.DrawTexture(ScreenExt.Bounds, this.ThemeChangeFlashTexture);
    }
    #endregion

    Rect rect = ScreenExt.Bounds;

    UnlockTheme[] items = this.UnlocksManager.Themes;

    Vector2 unit = new Vector2(200, 200);
    int across = this.ArrangeCount(unit, new Vector2(rect.width, rect.height * 0.8f), items.Length);
    // Rows needed for the chosen number of columns, e.g. 7 themes at 3 across give 3 rows.
    int down = Mathf.CeilToInt((float)items.Length / across);
    // The grid is sized to whole 200 px tiles and fitted with UIScale.UniformOrNone into the band
    // from normalised y 0.7 to 1 of the screen.
    Rect gridRect = UIUtility.Anchor(RectEx.MinMaxNormalised(rect, 0f, 0.7f, 1f, 1f), Vector2.Scale(unit, new Vector2(across, down)), UIScale.UniformOrNone, new Vector2(0.5f, 0.3f));

    ThemeConfig currentTheme = this.ThemeManager != null ? this.ThemeManager.CurrentTheme : null;

    for (int i = 0; i < items.Length; i++) {
      var item = items[i];
      ThemeConfig theme = item.Theme;
      // Each theme's island uses its first biome, so every theme needs at least one biome.
      var biome = theme.Biomes[0];

      // Tiles are placed row by row: index 4 with 3 across is column 1, row 1.
      int col = i % across;
      int row = i / across;

      Rect tileRect = RectEx.MinMaxNormalised(gridRect, (float)col / across, (float)row / down, (float)(col + 1) / across, (float)(row + 1) / down);

      // While the menu is active, tiles appear one after another, 0.15 s apart after a 0.5 s lead.
      // While inactive, they all animate together.
      float animationDelay = this.IsActive ? i * 0.15f + 0.5f : 0f;
      tileRect = RectEx.OffsetN(tileRect, 0, Easing.PowerOut(1.5f, 0f, 4f, this.GetActivationLerp(0.4f, animationDelay * 0.3f)));

      using (var animationResults = this.WithAnimation(tileRect, null, animationDelay)) {
        Rect finalRect = animationResults.Rect; // remove variable capture

        // Tiles that are hidden or nearly transparent skip drawing and clicking.
        if (!animationResults.IsVisible || GUI.color.a < 0.1f)
          continue;

        // Locked islands sit at 45° and the current theme faces forward at 0°. Other unlocked
        // islands spin at 60° per second, each 30° ahead of the previous one.
        float rotY = item.Unlocked ? (theme == currentTheme ? 0f : (((Time.time - 0.5f) * 60.0f) + i * 30)) : 45;
        Vector3 scale = Vector3.one * 0.5f;

        if (currentTheme == theme) {
          scale *= 1.2f;
          if (this.ThemeSelectedStyle != null)
            this.ThemeSelectedStyle.Draw(finalRect);
        }

        // if clicked change theme
        if (this.IsActive && UIControl.IsMouseOver(finalRect) && UIControl.IsClicked(finalRect)) {
          // Switch theme immediately (and potentially get locked back)
          this.QueueChangeTheme(theme, item.Unlocked);

          // Attempt to perform unlock
          if (!item.Unlocked) {
            // The callback checks item.Unlocked again and, on success, queues the same theme as
            // final. QueueChangeTheme accepts it because the preview left nextTheme null.
            this.UnlocksManager.AttemptUnlock(item, _ => {
              if (item.Unlocked) {
                this.QueueChangeTheme(theme, true);
              }
            });
          }
        }
        if (UnityEngine.Camera.current != null) {
          // Draw Island to represent theme
          Vector2 screenPos = ScreenExt.Current.GUIToScreen(finalRect.center);
          // The island sits 5 units in front of the current camera at the tile's centre, lowered
          // by 0.1.
          Vector3 worldPos = UnityEngine.Camera.current.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, 5f)) + new Vector3(0, -0.1f, 0f);

          var desiredTargetOrCurrent = theme == this.nextTheme || theme == this.previewTheme;
          var returningToSelection = theme == currentTheme && this.themeChangeLerp < this.ThemeChangeFlashLeadin;

          if (desiredTargetOrCurrent || returningToSelection) {
            // flashLerp goes from 0 to 1 over the lead-in for the tile being changed to, and is 0
            // for the current theme. The tile therefore grows up to 1.3 times and rises 0.3, and a
            // final choice also spins up to 90° more.
            float flashLerp = theme == currentTheme ? 0 : Mathf.Clamp01(this.themeChangeLerp / ThemeChangeFlashLeadin);

            if (theme == this.nextTheme) {
              // Spin fast!
              rotY += Mathf.Pow(flashLerp, 2f) * 90;
            }

            scale *= Mathf.SmoothStep(1f, 1.3f, flashLerp);
            worldPos.y += Mathf.SmoothStep(0f, 0.3f, flashLerp);

            finalRect = RectEx.OffsetN(finalRect, 0, -flashLerp * 0.3f);
          }

          Matrix4x4 matrix = Matrix4x4.TRS(worldPos,
                                           Quaternion.AngleAxis(-10f, Vector2.right) *
                                           Quaternion.AngleAxis(rotY, Vector2.up),
                                           scale);
          // Mesh is drawn offset out (since in world space thats half a unit) so alter matrix when drawing
          this.DrawMesh(this.RequireBiomeMesh(biome), matrix * MatrixExt.Translate(-0.5f, -0.5f, 0), item.Unlocked ? biome.Materials : new Material[] { this.BlackMaterial, this.BlackMaterial, this.BlackMaterial });
        }

        #region Unlock padlock
        // Padlocks fade in with menu activation and appear only on locked tiles.
        using (new UIUtility.GUIAlpha(this.GetActivationLerp(0.3f, 0f))) {
          if (!item.Unlocked && PadlockImage != null) {
            PadlockImage.Draw(UIUtility.Anchor(finalRect, PadlockImage.GetDesiredSize(), UIScale.UniformOrNone, new Vector2(0.5f, 0.5f)));
          }
        }
        #endregion
      }
    }

    Rect rect2 = RectEx.MinMaxNormalised(rect, 0f, 0f, 1f, 0.3f);

    {
      // The theme name is drawn in the top 30% band under the content animation, and the results
      // are disposed at the end of the loop body.
      var animationResults = this.WithAnimation(rect2, this.ContentAnimation);
      while (animationResults.IsVisible) {
        if (this.ThemeLabelStyle != null)
          this.ThemeLabelStyle.Draw(rect2, currentTheme.Name);

        animationResults.Dispose();
      }
    }

    base.DrawMenu();
  }

  // Returns count across
  int ArrangeCount(Vector2 size, Vector2 space, int count) {
    // First work out piece across
    int across = Mathf.Min(Mathf.FloorToInt(space.x / size.x), count);

    // Adds columns, shrinking the tile scale to fit the width, until columns times rows that fit
    // the height cover the count. Example: 12 tiles of 200 in 600x300 give 1 row at 3 across, 2
    // rows at 4, 2 at 5, and 3 at 6 (scale 0.5). That makes 18 places, so the result is 6.
    while (true) {
      float scale = Mathf.Min(new float[] { space.x / across / size.x });
      int down = Mathf.Max(1, Mathf.FloorToInt(space.y / (size.y * scale)));

      if (across * down >= count)
        break;

      across++;
    }

    return across;
  }

  void DrawMesh(Mesh mesh, Matrix4x4 transform, params Material[] materials) {
    for (int j = 0; j < materials.Length; j++) {
      Material material = materials[j];
      // Material index j selects submesh j, and each pass of each material is set before drawing.
      // The locked case's three black materials therefore cover three submeshes.
      for (int k = 0; k < material.passCount; k++) {
        material.SetPass(k);
        Graphics.DrawMeshNow(mesh, transform, j);
      }
    }
  }

  Mesh RequireBiomeMesh(BiomeConfig biome) {
    Mesh mesh = null;
    if (!this.biomeMeshes.TryGetValue(biome, out mesh)) {
      mesh = new Mesh();
      // The mesh is generated from a unit square outline with corners (0,0) to (1,1).
      IslandVisual.GenerateMesh(mesh,
                               new Vector2[] {
        new Vector2(0, 1),
        new Vector2(1, 1),
        new Vector2(1, 0),
        new Vector2(0, 0) },
                               biome, true, true);
      this.biomeMeshes.Add(biome, mesh);
    }

    return mesh;
  }

  void QueueChangeTheme(ThemeConfig theme, bool isFinal) {
    // Requesting the queued final theme or the current theme again does nothing, so repeated
    // clicks do not restart the flash.
    if (this.nextTheme == theme)
      return;

    // If request same as current fine to skip
    if (this.ThemeManager != null && this.ThemeManager.CurrentTheme == theme)
      return;

    // A tiny positive value starts the forward run in Update without crossing the lead-in yet.
    this.themeChangeLerp = 0.0001f; // start fade up
    this.previewTheme = isFinal ? null : theme;
    this.nextTheme = isFinal ? theme : null;
  }
}
