/*
 * Static helpers that compute rectangles. Point and sub-rect lookups go through LerpX and LerpY,
 * so a fraction of 0 is the min edge and 1 the max edge. The anchor overloads turn a fractional
 * anchor into a pivot point before scaling.
 */
using UnityEngine;

/// <summary>
/// Rect helpers. "N" variants take fractions of the rect's own size; anchors are fractions and
/// pivots are points.
/// </summary>
public static class RectEx
{
    /// <summary>
    /// t is not clamped: x 10, width 20, t 0.5 gives 20, and t 2 gives 50.
    /// </summary>
    public static float LerpX(Rect rect, float t) { return rect.x + rect.width * t; }
    public static float LerpY(Rect rect, float t) { return rect.y + rect.height * t; }

    /// <summary>The point at fractions (x, y) of the rect.</summary>
    public static Vector2 Lerp(this Rect rect, float x, float y) { return new Vector2(LerpX(rect, x), LerpY(rect, y)); }

    /// <summary>
    /// Mathf.Lerp clamps t to 0..1, so the result never goes past a or b.
    /// </summary>
    public static Rect Lerp(Rect a, Rect b, float t)
    {
        return new Rect(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.width, b.width, t), Mathf.Lerp(a.height, b.height, t));
    }

    public static Vector2 Size(this Rect rect) { return new Vector2(rect.width, rect.height); }

    public static Rect Offset(this Rect rect, float x, float y) { return new Rect(rect.x + x, rect.y + y, rect.width, rect.height); }
    /// <summary>
    /// Moves by fractions of the rect's own size, so x 1 shifts it one full width.
    /// </summary>
    public static Rect OffsetN(this Rect rect, float x, float y) { return Offset(rect, rect.width * x, rect.height * y); }
    public static Rect OffsetN(this Rect rect, Vector2 offset) { return OffsetN(rect, offset.x, offset.y); }

    /// <summary>Shrinks each side; negative values grow it.</summary>
    public static Rect Inset(this Rect rect, float inset) { return Inset(rect, inset, inset, inset, inset); }
    public static Rect Inset(this Rect rect, float left, float top, float right, float bottom)
    {
        return Rect.MinMaxRect(rect.xMin + left, rect.yMin + top, rect.xMax - right, rect.yMax - bottom);
    }

    /// <summary>The sub-rect between two fractional corners; values outside 0..1 reach outside.</summary>
    public static Rect MinMaxNormalised(this Rect rect, float x0, float y0, float x1, float y1)
    {
        return Rect.MinMaxRect(LerpX(rect, x0), LerpY(rect, y0), LerpX(rect, x1), LerpY(rect, y1));
    }

    public static Rect ScaleAroundPivot(Rect rect, Vector2 scale, Vector2 pivot)
    {
        // With the rect at (10,10), size 20, scale 2 and pivot (20,20), the position becomes (0,0)
        // and the size 40.
        return new Rect(pivot + Vector2.Scale(rect.position - pivot, scale), Vector2.Scale(rect.size, scale));
    }

    public static Rect ScaleAroundAnchor(this Rect rect, Vector2 scale, Vector2 anchor)
    {
        return ScaleAroundPivot(rect, scale, Lerp(rect, anchor.x, anchor.y));
    }

    /// <summary>
    /// Scales about the centre, so the centre stays put.
    /// </summary>
    public static Rect ScaleAroundAnchor(this Rect rect, float scale)
    {
        return ScaleAroundPivot(rect, new Vector2(scale, scale), rect.center);
    }

    /// <summary>
    /// Uses the centre (0.5, 0.5) as the anchor.
    /// </summary>
    public static Rect Anchor(this Rect rect, Vector2 size, UIScale.Function fn)
    {
        return Anchor(rect, size, fn, new Vector2(0.5f, 0.5f));
    }

    public static Rect Anchor(this Rect rect, Vector2 size, UIScale.Function fn, Vector2 anchor)
    {
        return UIUtility.Anchor(rect, size, fn, anchor);
    }
}
