/*
 * Size-fitting rules matching Function: each one takes a container and a content size and returns
 * the size to draw.
 */
using UnityEngine;

public static class UIScale
{
    public delegate Vector2 Function(Vector2 container, Vector2 size);

    public static Vector2 None(Vector2 container, Vector2 size)
    {
        return size;
    }

    public static Vector2 Fill(Vector2 container, Vector2 size)
    {
        return container;
    }

    public static Vector2 Uniform(Vector2 container, Vector2 size)
    {
        // Fits inside the container. A container of 200x100 and a size of 50x50 give a factor of
        // min(4, 2) = 2, so the result is 100x100.
        return size * Mathf.Min(container.x / size.x, container.y / size.y);
    }

    public static Vector2 UniformFill(Vector2 container, Vector2 size)
    {
        // Covers the container. The same example gives max(4, 2) = 4, so the result is 200x200.
        return size * Mathf.Max(container.x / size.x, container.y / size.y);
    }

    public static Vector2 UniformOrNone(Vector2 container, Vector2 size)
    {
        // Shrinks to fit but never enlarges: the factor is capped at 1.
        return size * Mathf.Min(Mathf.Min(container.x / size.x, container.y / size.y), 1);
    }

    public static Vector2 UniformFillOrNone(Vector2 container, Vector2 size)
    {
        // Enlarges to cover but never shrinks: the factor is at least 1.
        return size * Mathf.Max(Mathf.Max(container.x / size.x, container.y / size.y), 1);
    }

    public static Vector2 Restricted(Vector2 container, Vector2 size)
    {
        // Clamps each axis separately, so the aspect ratio can change.
        return Vector2.Min(size, container);
    }
}
