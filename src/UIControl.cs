using UnityEngine;

/// <summary>
/// A control drawn in immediate-mode GUI. Clicks are read from the current GUI event, in the
/// coordinates of the current GUI.matrix, so a control is clicked where it was drawn.
/// </summary>
public abstract class UIControl : MonoBehaviour
{
    public virtual Vector2 GetDesiredSize() { return Vector2.zero; }

    public virtual void Draw(Rect rect) { }

    protected void DrawSprite(Rect rect, Sprite sprite)
    {
        if (sprite.Texture != null)
            GUI.DrawTextureWithTexCoords(rect, sprite.Texture, sprite.TexCoords);
    }

    /// <summary>
    /// True on the MouseUp that lands inside rect. The release is then used up, so a tap is taken
    /// by one control only, the first drawn. A press inside rect marks GUIUtility.hotControl until
    /// the release, telling screen-tap handlers the GUI took it.
    /// </summary>
    public static bool IsClicked(Rect rect)
    {
        Event e = Event.current;
        if (e.type == EventType.MouseDown && rect.Contains(e.mousePosition)) GUIUtility.hotControl = 1;
        if (e.type != EventType.MouseUp || !rect.Contains(e.mousePosition)) return false;
        e.Use();
        return true;
    }

    public static bool IsMouseOver(Rect rect)
    {
        return rect.Contains(Event.current.mousePosition);
    }
}
