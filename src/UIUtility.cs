using System;
using UnityEngine;

/// <summary>
/// Layout and GUI-state helpers for immediate-mode GUI. Each scope changes GUI state in its
/// constructor and restores it on Dispose; a default-constructed scope does nothing.
/// </summary>
public static class UIUtility
{
    /// <summary>
    /// Sizes content into bounds with fn, then puts the content's itemAnchor point on the bounds'
    /// anchor point. Anchors are fractions: (0,0) top-left, (1,1) bottom-right.
    /// </summary>
    public static Rect Anchor(Rect bounds, Vector2 size, UIScale.Function fn, Vector2 anchor, Vector2 itemAnchor)
    {
        Vector2 s = fn(bounds.size, size);
        return new Rect(bounds.position + Vector2.Scale(bounds.size, anchor) - Vector2.Scale(s, itemAnchor), s);
    }

    public static Rect Anchor(Rect bounds, Vector2 size, UIScale.Function fn, Vector2 anchor)
    {
        return Anchor(bounds, size, fn, anchor, anchor);
    }

    static float NonZero(float v)
    {
        // A zero scale makes GUI.matrix singular, so input could no longer be mapped back.
        return Mathf.Abs(v) < 0.0001f ? (v < 0 ? -0.0001f : 0.0001f) : v;
    }

    static Matrix4x4 AroundPivot(Vector2 pivot, Matrix4x4 m)
    {
        return Matrix4x4.Translate(pivot) * m * Matrix4x4.Translate(-pivot);
    }

    /// <summary>Multiplies GUI.color's alpha, so nested fades compound.</summary>
    public struct GUIAlpha : IDisposable
    {
        readonly bool bound;
        readonly Color old;

        public GUIAlpha(float alpha)
        {
            old = GUI.color;
            bound = true;
            GUI.color = new Color(old.r, old.g, old.b, old.a * alpha);
        }

        public void Dispose() { if (bound) GUI.color = old; }
    }

    /// <summary>Tints GUI.color by multiplying it.</summary>
    public struct GUIColor : IDisposable
    {
        readonly bool bound;
        readonly Color old;

        public GUIColor(Color color)
        {
            old = GUI.color;
            bound = true;
            GUI.color = old * color;
        }

        public void Dispose() { if (bound) GUI.color = old; }
    }

    /// <summary>
    /// Multiplies a transform onto GUI.matrix. From one rect to another, content laid out in from
    /// is drawn (and clicked) in to.
    /// </summary>
    public struct GUITransform : IDisposable
    {
        readonly bool bound;
        readonly Matrix4x4 old;

        public GUITransform(Matrix4x4 transform)
        {
            old = GUI.matrix;
            bound = true;
            GUI.matrix = old * transform;
        }

        public GUITransform(Rect from, Rect to)
            : this(Matrix4x4.Translate(to.position)
                * Matrix4x4.Scale(new Vector3(NonZero(to.width / NonZero(from.width)), NonZero(to.height / NonZero(from.height)), 1f))
                * Matrix4x4.Translate(-from.position))
        {
        }

        public void Dispose() { if (bound) GUI.matrix = old; }
    }

    /// <summary>Scales about a pivot in GUI coordinates.</summary>
    public struct GUIScale : IDisposable
    {
        readonly GUITransform transform;

        public GUIScale(Vector2 pivot, float scale) : this(pivot, scale, scale) { }

        public GUIScale(Vector2 pivot, float scaleX, float scaleY)
        {
            transform = new GUITransform(AroundPivot(pivot, Matrix4x4.Scale(new Vector3(NonZero(scaleX), NonZero(scaleY), 1f))));
        }

        public void Dispose() { transform.Dispose(); }
    }

    /// <summary>Rotates by degrees about a pivot in GUI coordinates.</summary>
    public struct GUIRotate : IDisposable
    {
        readonly GUITransform transform;

        public GUIRotate(Vector2 pivot, float degrees)
        {
            transform = new GUITransform(AroundPivot(pivot, Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, degrees))));
        }

        public void Dispose() { transform.Dispose(); }
    }

    public struct GUIOffset : IDisposable
    {
        readonly GUITransform transform;

        public GUIOffset(float x, float y)
        {
            transform = new GUITransform(Matrix4x4.Translate(new Vector3(x, y, 0f)));
        }

        public void Dispose() { transform.Dispose(); }
    }

    public struct SkinAlignment : IDisposable
    {
        readonly GUIStyle style;
        readonly TextAnchor old;

        public SkinAlignment(GUIStyle style, TextAnchor alignment)
        {
            this.style = style;
            old = style.alignment;
            style.alignment = alignment;
        }

        public void Dispose() { if (style != null) style.alignment = old; }
    }

    public struct SkinWrapping : IDisposable
    {
        readonly GUIStyle style;
        readonly bool old;

        public SkinWrapping(GUIStyle style, bool wordWrap)
        {
            this.style = style;
            old = style.wordWrap;
            style.wordWrap = wordWrap;
        }

        public void Dispose() { if (style != null) style.wordWrap = old; }
    }

    /// <summary>
    /// A layout rectangle. Bounds stay fixed; slices are cut from what remains and consume it,
    /// Clone takes what remains, and the other operations work on Bounds. Converts to Bounds.
    /// </summary>
    public class Group : IDisposable
    {
        public readonly Rect Bounds;
        Rect remaining;

        public Group(Rect bounds)
        {
            Bounds = remaining = bounds;
        }

        public static implicit operator Rect(Group group) { return group.Bounds; }

        public Vector2 center { get { return Bounds.center; } }
        public float xMin { get { return Bounds.xMin; } }
        public float xMax { get { return Bounds.xMax; } }
        public float width { get { return Bounds.width; } }
        public float height { get { return Bounds.height; } }

        /// <summary>
        /// Cuts a strip off the top (or the bottom). Up to 1 it is a share of the whole height,
        /// above 1 a size in pixels; it never takes more than remains.
        /// </summary>
        public Group HeightSlice(float h, bool fromEnd = false)
        {
            h = Mathf.Clamp(h <= 1f ? h * Bounds.height : h, 0f, remaining.height);
            Rect slice = new Rect(remaining.x, fromEnd ? remaining.yMax - h : remaining.y, remaining.width, h);
            if (fromEnd) remaining.yMax -= h; else remaining.yMin += h;
            return new Group(slice);
        }

        /// <summary>Cuts a strip off the left (or the right), sized like HeightSlice.</summary>
        public Group WidthSlice(float w, bool fromEnd = false)
        {
            w = Mathf.Clamp(w <= 1f ? w * Bounds.width : w, 0f, remaining.width);
            Rect slice = new Rect(fromEnd ? remaining.xMax - w : remaining.x, remaining.y, w, remaining.height);
            if (fromEnd) remaining.xMax -= w; else remaining.xMin += w;
            return new Group(slice);
        }

        public Group Clone() { return new Group(remaining); }

        public Group Anchor(Vector2 size) { return Anchor(size, new Vector2(0.5f, 0.5f)); }
        public Group Anchor(Vector2 size, Vector2 anchor) { return Anchor(size, anchor, UIScale.UniformOrNone); }
        public Group Anchor(Vector2 size, Vector2 anchor, UIScale.Function fn) { return new Group(UIUtility.Anchor(Bounds, size, fn, anchor)); }

        public Group Inset(float inset) { return new Group(Bounds.Inset(inset)); }
        public Group Inset(float left, float top, float right, float bottom) { return new Group(Bounds.Inset(left, top, right, bottom)); }

        public Group HCenter(float w) { return new Group(new Rect(Bounds.x + (Bounds.width - w) * 0.5f, Bounds.y, w, Bounds.height)); }
        public Group VCenter(float h, float pos = 0.5f) { return new Group(new Rect(Bounds.x, Bounds.y + (Bounds.height - h) * pos, Bounds.width, h)); }

        public Group MinMaxNormalised(float x0, float y0, float x1, float y1) { return new Group(Bounds.MinMaxNormalised(x0, y0, x1, y1)); }
        public Group Offset(float x, float y) { return new Group(Bounds.Offset(x, y)); }
        public Group OffsetN(float x, float y) { return new Group(Bounds.OffsetN(x, y)); }

        public Grid Grid(int columns, int rows = 1) { return new Grid(Bounds, columns, rows); }

        public void Dispose() { }
    }

    /// <summary>Equal cells over a rect; Cell() hands them out row by row.</summary>
    public class Grid : IDisposable
    {
        readonly Rect bounds;
        readonly int columns, rows;
        int next;

        public Grid(Rect bounds, int columns, int rows)
        {
            this.bounds = bounds;
            this.columns = columns;
            this.rows = rows;
        }

        public Group Cell()
        {
            int i = next++;
            return Cell(i % columns, i / columns);
        }

        /// <summary>Indices past the grid give the cells it would have there.</summary>
        public Group Cell(int x, int y)
        {
            float w = bounds.width / columns, h = bounds.height / rows;
            return new Group(new Rect(bounds.x + w * x, bounds.y + h * y, w, h));
        }

        public void Dispose() { }
    }
}
