/*
 * Asks for the texture's size, or zero with no texture, and draws it stretched over the given
 * rect.
 */
using UnityEngine;

public class Image : UIControl
{
    public Texture2D Texture;

    public override Vector2 GetDesiredSize()
    {
        return Texture != null ? Texture.Size() : Vector2.zero;
    }

    public override void Draw(Rect rect)
    {
        if (Texture != null)
            GUI.DrawTexture(rect, Texture);
    }
}
