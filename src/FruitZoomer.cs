using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collected fruit flies as an icon from where it was picked up to the fruit counter.
/// </summary>
public class FruitZoomer : MonoBehaviour
{
    public Texture2D FruitIcon;
    public float Duration = 0.6f;

    public readonly List<FlyingFruit> Fruits = new List<FlyingFruit>();

    public class FlyingFruit
    {
        /// <summary>Screen pixels, origin at the bottom-left.</summary>
        public Vector2 ScreenPosition;
        public Color Color;
        public float EndTime;

        public bool IsAnimating { get { return Time.time < EndTime; } }
    }

    /// <summary>
    /// Starts an icon at the fruit's place on screen. The fruit object is pooled and reused, so
    /// its position and colour are copied now.
    /// </summary>
    public void BeginSling(Fruit fruit)
    {
        Fruits.RemoveAll(f => !f.IsAnimating);
        Fruits.Add(new FlyingFruit
        {
            ScreenPosition = Camera.main.WorldToScreenPoint(fruit.transform.position),
            Color = fruit.FruitColor,
            EndTime = Time.time + Duration,
        });
    }

    /// <summary>Draws the icons flying into target, each the size of target on arrival.</summary>
    public void Draw(Rect target)
    {
        Fruits.RemoveAll(f => !f.IsAnimating);
        if (Event.current.type != EventType.Repaint || FruitIcon == null) return;

        foreach (var fruit in Fruits)
        {
            float t = Easing.PowerIn(0f, 1f, 2, 1f - (fruit.EndTime - Time.time) / Duration);
            Rect rect = target;
            rect.center = Vector2.Lerp(ScreenExt.Current.ScreenToGUI(fruit.ScreenPosition), target.center, t);
            using (new UIUtility.GUIColor(fruit.Color))
                GUI.DrawTexture(rect, FruitIcon);
        }
    }
}
