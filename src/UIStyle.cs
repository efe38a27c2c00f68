using UnityEngine;

/// <summary>
/// A shared text and frame style. Drawing follows GUI.color, so GUIAlpha and GUIColor scopes apply.
/// </summary>
public class UIStyle : ScriptableObject
{
    public GUIStyle Style = new GUIStyle();

    public float LineHeight { get { return Style.lineHeight; } }

    /// <summary>Draws only the frame (the style's background).</summary>
    public void Draw(Rect rect) { GUI.Label(rect, "", Style); }
    public void Draw(Rect rect, string text) { GUI.Label(rect, text, Style); }
    public void Draw(Rect rect, GUIContent content) { GUI.Label(rect, content, Style); }

    public Vector2 CalcSize(string text) { return Style.CalcSize(new GUIContent(text)); }
    public Vector2 CalcSize(GUIContent content) { return Style.CalcSize(content); }
    public float CalcHeight(string text, float width) { return Style.CalcHeight(new GUIContent(text), width); }
}
