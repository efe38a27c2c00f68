using UnityEngine;

/// <summary>
/// Horizontal drag scrolling in units of Separation pixels. Dragging left increases ScrollN; on
/// release the target snaps (to a whole unit when IsRounded) within 0..maxN and ScrollN eases
/// onto it, landing exactly.
/// </summary>
public class UIScrollable
{
    public float Separation = 1f;
    public bool IsRounded = true;

    private float maxN;
    private bool isPressed;
    private float pressX;
    private float pressScrollN;
    private float lastRepaint = -1f;

    public float ScrollN { get; set; }
    public float TargetScrollN { get; set; }

    /// <summary>The user is dragging.</summary>
    public bool IsScrolling { get; private set; }

    /// <summary>
    /// Feeds the current GUI event to the scroller; true when the user interacted with it. Drags
    /// start only inside area and only with enableInput. The release of a real drag is used up,
    /// so controls underneath do not see it as a click.
    /// </summary>
    public bool NotifyEvent(Rect area, float maxN, bool enableInput)
    {
        this.maxN = Mathf.Max(0f, maxN);
        Event e = Event.current;
        bool interacted = false;

        if (e.type == EventType.MouseDown && enableInput && area.Contains(e.mousePosition))
        {
            isPressed = true;
            pressX = e.mousePosition.x;
            pressScrollN = ScrollN;
            interacted = true;
        }
        else if (isPressed && (e.type == EventType.MouseDrag || e.type == EventType.MouseUp))
        {
            float drag = (pressX - e.mousePosition.x) / Separation;
            // A few pixels of jitter do not count as a drag.
            if (Mathf.Abs(drag * Separation) > 4f) IsScrolling = true;
            if (IsScrolling) ScrollN = pressScrollN + drag;
            interacted = true;

            if (e.type == EventType.MouseUp)
            {
                isPressed = false;
                if (IsScrolling)
                {
                    IsScrolling = false;
                    TargetScrollN = Mathf.Clamp(IsRounded ? Mathf.Round(ScrollN) : ScrollN, 0f, this.maxN);
                    e.Use();
                }
            }
        }
        else if (e.type == EventType.Repaint)
        {
            float dt = lastRepaint < 0f ? 0f : Time.realtimeSinceStartup - lastRepaint;
            lastRepaint = Time.realtimeSinceStartup;
            if (!IsScrolling && ScrollN != TargetScrollN) ScrollN = Easing.PowerEase(ScrollN, TargetScrollN, 2f, dt * 5f);
        }

        return interacted;
    }

    /// <summary>Eases the view to position n, kept within the last range given.</summary>
    public void ZoomTo(float n)
    {
        TargetScrollN = Mathf.Clamp(n, 0f, maxN);
    }
}
