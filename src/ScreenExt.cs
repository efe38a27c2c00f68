/*
 * A disposable scope that scales IMGUI drawing by a factor and becomes the current scope until it
 * is disposed. Scopes nest: each one remembers the previous Current and the previous GUI.matrix,
 * and Dispose restores both, so they must be disposed in reverse order, as using blocks do. The
 * static size properties read the innermost scope's bounds, or raw screen pixels when no scope is
 * active. The instance helpers convert between screen pixels (y measured from the bottom) and
 * scaled GUI units (y measured from the top).
 */
using System;
using UnityEngine;

public class ScreenExt : IDisposable
{
    /// <summary>Gets the current <see cref="ScreenExt"/> scope.</summary>
    public static ScreenExt Current;
    /// <summary>
    /// The full screen in scaled units; Inset never changes it, and it is used for the y flips.
    /// </summary>
    public readonly Rect OriginalBounds;
    readonly Matrix4x4 oldGUIMat;
    public readonly float Scale;
    /// <summary>
    /// Starts equal to OriginalBounds and is replaced by each Inset call.
    /// </summary>
    private Rect bounds;
    private ScreenExt oldScreen;
    public ScreenExt(float scale)
    {
        Scale = scale;
        oldGUIMat = GUI.matrix;
        // Scaling around the origin makes GUI coordinates scaled units. With scale 2 on a 1600x960
        // screen, the bounds are 800x480.
        GUIUtility.ScaleAroundPivot(Vector2.one * Scale, Vector2.zero);
        bounds = OriginalBounds = new Rect(0f, 0f, Screen.width / scale, Screen.height / scale);

        // Links to the enclosing scope so Dispose can restore it.
        oldScreen = Current;
        Current = this;
    }

    /// <summary>
    /// Static getters that fall back to unscaled screen pixels when no scope is open.
    /// </summary>
    public static Rect Bounds { get { return Current != null ? Current.bounds : new Rect(0, 0, Screen.width, Screen.height); } }
    public static float OffsetX { get { return Current != null ? Current.bounds.x : 0f; } }
    public static float OffsetY { get { return Current != null ? Current.bounds.y : 0f; } }
    public static float Width { get { return Current != null ? Current.bounds.width : Screen.width; } }
    public static float Height { get { return Current != null ? Current.bounds.height : Screen.height; } }
    public static float width { get { return Current != null ? Current.bounds.width : Screen.width; } }
    public static float height { get { return Current != null ? Current.bounds.height : Screen.height; } }
    public static Vector2 Size { get { return Current != null ? new Vector2(Current.bounds.width, Current.bounds.height) : new Vector2(Screen.width, Screen.height); } }

    public void Dispose()
    {
        GUI.matrix = oldGUIMat;
        Current = oldScreen;
    }

    public void Inset(float left, float top, float right, float bottom)
    {
        bounds = bounds.Inset(left, top, right, bottom);
    }

    public Vector2 ScreenToScaled(Vector2 screenPos)
    {
        // Only divides by the scale; the y axis is not flipped.
        return screenPos / Scale;
    }

    public Vector2 ScreenToGUI(Vector2 vec)
    {
        vec = ScreenToScaled(vec);
        // Flips y from bottom-up to top-down. With scale 2 and a screen height of 960,
        // OriginalBounds.height is 480, so screen y 100 becomes 50 and then 480 - 50 - 1 = 429.
        return new Vector2(vec.x, OriginalBounds.height - vec.y - 1f);
    }

    public Vector2 ScaledToScreen(Vector2 scaled)
    {
        return scaled * Scale;
    }

    internal Vector2 GUIToScreen(Vector2 vec)
    {
        // The inverse of ScreenToGUI: flip first, then multiply back to pixels.
        vec.y = OriginalBounds.height - vec.y - 1f;
        vec = ScaledToScreen(vec);
        return new Vector2(vec.x, vec.y);
    }

    public Vector2 mousePosition
    {
        get { return ScreenToScaled(Input.mousePosition); }
    }

    public Vector2 guiMouse
    {
        get { return ScreenToGUI(Input.mousePosition); }
    }

    public static float DPI
    {
        get
        {
            float dpi = Screen.dpi;
            // When Screen.dpi reports 0, an estimate is used instead. For 1920x1080 this is
            // min(432, 426.7) = 426.7.
            return dpi == 0f ? Math.Min(Screen.height / 2.5f, Screen.width / 4.5f) : dpi;
        }
    }

    public static float ScreenScale
    {
        get
        {
            // Scale relative to an 800x480 reference, limited by the tighter axis: 1600x960 gives
            // 2, and 1920x1080 gives min(2.25, 2.4) = 2.25.
            return Mathf.Min(Screen.height / 480f, Screen.width / 800f);
        }
    }

    /// <summary>
    /// The returned scope must be disposed to restore the GUI matrix and the previous Current.
    /// </summary>
    public static ScreenExt BeginScaledScope()
    {
        return new ScreenExt(ScreenExt.ScreenScale);
    }

    public static Rect CreateScaledMargins(float left, float top, float right, float bot)
    {
        float scale = ScreenScale;
        // Margins are in reference units and are turned into raw screen pixels; the Current scope
        // is not used.
        return Rect.MinMaxRect(left * scale, top * scale, Screen.width - right * scale, Screen.height - bot * scale);
    }

    public static Rect CreateAnchored(float width, float height, float anchorX, float anchorY)
    {
        float scale = ScreenScale;
        Rect rt = new Rect(0, 0, width * scale, height * scale);
        // An anchor of 0 aligns left or top, 0.5 centres, and 1 aligns right or bottom. A width of
        // 100 at scale 2 on a 1600-wide screen with anchorX 0.5 gives x = 700.
        rt.x += (Screen.width - rt.width) * anchorX;
        rt.y += (Screen.height - rt.height) * anchorY;
        return rt;
    }
}
