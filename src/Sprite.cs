using System;
using UnityEngine;

/// <summary>A part of a texture, given by texture coordinates (0..1).</summary>
[Serializable]
public class Sprite
{
    public Texture2D Texture;
    public Rect TexCoords = new Rect(0f, 0f, 1f, 1f);

    /// <summary>The pixel size of the part.</summary>
    public Vector2 DesiredSize { get { return Texture != null ? Vector2.Scale(Texture.Size(), TexCoords.size) : Vector2.zero; } }
}
