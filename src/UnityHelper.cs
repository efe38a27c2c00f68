using UnityEngine;

public static class UnityHelper
{
    public static Vector2 Size(this Texture texture) { return new Vector2(texture.width, texture.height); }

    /// <summary>The texture's size scaled to the given height, keeping its aspect ratio.</summary>
    public static Vector2 SizeWithHeight(this Texture texture, float height)
    {
        return new Vector2(texture.width * height / texture.height, height);
    }

    /// <summary>A rect from its top-left corner and size.</summary>
    public static Rect ToRect(Vector2 position, Vector2 size) { return new Rect(position, size); }
}

public static class MatrixExt
{
    public static Matrix4x4 Translate(float x, float y, float z) { return Matrix4x4.Translate(new Vector3(x, y, z)); }
}
