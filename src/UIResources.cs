/*
 * Holds shared UI styles and a click sound, and draws item buttons and framed buttons with
 * immediate-mode GUI. The DrawButton overloads all lead to the GUIContent version. That version
 * lays out an optional label strip, centres a frame and icon, and blends the normal and selected
 * frames by the selected value. It then reports a click and plays the sound. GetButtonRect divides
 * an area into a horizontal row of equal cells so that a caller can place a button by index.
 * FramedButton draws a translucent panel behind an icon-and-text row centred in its rect.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIResources : MonoBehaviour
{
    public UIStyle WindowFrame;
    public UIStyle LabelFont;
    public UIStyle ItemFrame;
    public UIStyle WhitePanel;
    public UIStyle ItemSelected;

    public SoundGenerator ButtonClick;

    #region Item Buttons

    /// <summary>
    /// Reused by the string overload so no GUIContent is allocated per draw; each call of that
    /// overload overwrites its text.
    /// </summary>
    private GUIContent tmpTxtLabel = new GUIContent();

    public bool DrawButton(Rect rect, Texture2D icon = null, float iconPadding = 0, bool enableInput = true, float selected = 0)
    {
        // The cast selects the GUIContent overload with a null label, so no label strip is drawn.
        return DrawButton(rect, icon, (GUIContent)null, iconPadding, enableInput, selected);
    }
    
    public bool DrawButton(Rect rect, Texture2D icon, string label, float iconPadding = 0, bool enableInput = true, float selected = 0)
    {
        tmpTxtLabel.text = label;
        return DrawButton(rect, icon, tmpTxtLabel, iconPadding, enableInput, selected);
    }

    public bool DrawButton(Rect rect, Texture2D icon, GUIContent label, float iconPadding = 0, bool enableInput = true, float selected = 0)
    {
        using (var group = new UIUtility.Group(rect))
        {
            if (label != null)
            {
                // The label takes a slice of one line height from the group, and the icon box is
                // anchored in the area the group keeps.
                using (var titleGroup = group.HeightSlice(LabelFont.Style.lineHeight, true))
                {
                    LabelFont.Draw(titleGroup, label);
                }
            }

            // The default box is 64x64 when there is no icon. Padding is added on both sides, so
            // padding 8 gives 80x80.
            var iconSize = (icon != null ? icon.Size() : new Vector2(64, 64)) + Vector2.one * iconPadding * 2;
            using (var imgGroup = group.Clone().Anchor(iconSize, new Vector2(0.5f, 0.5f), UIScale.Uniform))
            {
                // Pass 0 draws the normal frame and pass 1 the selected frame, each with alpha 1 -
                // |selected - i|. With selected=0 only the normal frame shows; with 0.25 the
                // alphas are 0.75 and 0.25.
                for (int i = 0; i < 2; ++i)
                {
                    float alpha = 1 - Mathf.Abs(selected - i);
                    if (alpha <= 0) continue;

                    var frameStyle = i == 0 ? ItemFrame : ItemSelected;
                    using (new UIUtility.GUIAlpha(alpha))
                        frameStyle.Draw(imgGroup);
                    
                    if (icon != null)
                    {
                        // Ratio of the anchored box to the icon's pixel size, so the padding
                        // shrinks or grows along with the icon.
                        var imgScale = Mathf.Min(imgGroup.width / icon.width, imgGroup.height / icon.height);
                        GUI.DrawTexture(imgGroup.Inset(iconPadding * imgScale), icon);
                    }
                }
            }
        }
        // Tests the whole rect, label strip included. With input disabled there is no click and no
        // sound.
        bool clicked = enableInput && UIControl.IsClicked(rect);
        if (clicked) ButtonClick.Play();
        return clicked;
    }

    public Rect GetButtonRect(Rect area, int id, int count)
    {
        // Uses default cells of 256x256.
        return GetButtonRect(area, new Vector2(256, 256), id, count);
    }

    public Rect GetButtonRect(Rect area, Vector2 btnSize, int id, int count)
    {
        // A row of count cells, each btnSize.x wide, anchored in the area. For example, count 3 at
        // 256 gives a 768x256 row, and cell id is returned.
        var gridSize = new Vector2(btnSize.x * count, btnSize.y);
        using (var group = new UIUtility.Group(area).Anchor(gridSize))
        using (var grid = group.Grid(count, 1))
            return grid.Cell(id, 0);    
    }

    #endregion

    public bool FramedButton(Rect rect, Texture2D icon, string text, UIStyle textStyle, bool enabled = true)
    {
        // A null style falls back to LabelFont.
        if (textStyle == null) textStyle = LabelFont;

        var labelSize = string.IsNullOrEmpty(text) ? Vector2.zero : textStyle.CalcSize(text);
        // The icon is sized from the rect's height; with no icon, or with empty text, that part
        // takes zero width.
        var iconSize = icon != null ? icon.SizeWithHeight(rect.height) : Vector2.zero;

        // The content row is centred horizontally, with its width equal to the label width plus
        // the icon width.
        using (var group = new UIUtility.Group(rect))
        using (var layout = group.HCenter(labelSize.x + iconSize.x))
        {
            // Negative insets grow the panel past the content; one side's extra margin depends on
            // whether there is an icon.
            using (new UIUtility.GUIAlpha(0.3f))
                WhitePanel.Draw(layout.Clone().Inset(-4, 0, icon != null ? 0f : -4f, 0));

            if (icon != null)
            {
                // The icon takes a width slice of the layout, and the text is drawn in the layout
                // that remains.
                using (var iconGroup = layout.WidthSlice(iconSize.x).Anchor(iconSize))
                    GUI.DrawTexture(iconGroup, icon);
            }

            if (!string.IsNullOrEmpty(text))
            {
                // enabled only dims the text to half alpha; the return value does not depend on
                // it.
                using (var layoutGroup = layout.Clone())
                using (new UIUtility.GUIAlpha(enabled ? 1f : 0.5f))
                using (new UIUtility.SkinAlignment(textStyle.Style, TextAnchor.MiddleLeft))
                    textStyle.Draw(layoutGroup.Bounds, text);
            }
        }

        return UIControl.IsClicked(rect);
    }
}
