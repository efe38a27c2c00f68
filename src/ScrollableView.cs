/*
 * Drag-to-scroll for an IMGUI region, with inertia and a soft pull-back at the edges. DrawContent
 * must be called for every GUI event inside an active ScreenExt scope, since it reads
 * ScreenExt.Current. It starts a drag on a MouseDown inside the rect, follows the mouse until
 * MouseUp, and runs Update only on Repaint. The content is drawn shifted up by Scroll and clipped
 * to the rect.
 */
using System;
using UnityEngine;

public class ScrollableView
{
    public float Scroll;
    public float ScrollVelocity;
    /// <summary>
    /// (-1, -1) marks "not dragging"; newInput.x is tested against -1 throughout.
    /// </summary>
    Vector2 oldInput = new Vector2(-1f, -1f);
    Vector2 newInput = new Vector2(-1f, -1f);
    public float VisibleHeight;
    public float ContentHeight;
    float dragAmount;

    public void Update()
    {
        // Zero when the content fits, so any scroll is pulled back to 0.
        float maxScroll = Mathf.Clamp(ContentHeight - VisibleHeight, 0f, float.MaxValue);
        float dt = Time.deltaTime;

        if (newInput.x != -1f)
        {
            Vector2 dif = newInput - oldInput;
            // GUI y grows downward, so dragging up by 10 raises Scroll by 10.
            float scrollAmount = -dif.y;

            Scroll += scrollAmount;
            // Blends the velocity toward the drag speed per second. At 60 fps, dt * 30 ≈ 0.5, so
            // each frame moves halfway; the weight is capped at 1 for long frames.
            ScrollVelocity = Mathf.Lerp(ScrollVelocity, scrollAmount / dt, Mathf.Clamp(dt * 30, 0f, 1f));
        }
        else
        {
            // Apply forces
            Scroll += ScrollVelocity * dt;
            ScrollVelocity = Easing.PowerEase(ScrollVelocity, 0, 5, dt * 10);

            // Fit content within bounds
            float targetScroll = Mathf.Clamp(Scroll, 0f, maxScroll);
            // The pull-back only runs once Scroll has left the range 0 to maxScroll.
            if (Scroll != targetScroll) Scroll = Easing.PowerEase(Scroll, targetScroll, 2f, dt * 50);
        }

        // Total mouse travel since MouseDown, used to tell a drag from a click.
        dragAmount += Vector2.Distance(oldInput, newInput);
        oldInput = newInput;
    }

    public void DrawContent(Rect rect, Action<Rect> draw)
    {
        VisibleHeight = rect.height;

        // Update input
        Vector2 mouse = ScreenExt.Current.guiMouse;
        if (newInput.x != -1f)
        {
            if (Event.current.type == EventType.MouseUp)
            {
                newInput = new Vector2(-1f, -1f);
                // After more than 4 units of travel, the MouseUp is consumed so the content
                // beneath does not treat it as a click.
                if (dragAmount > 4) Event.current.Use();
            }
            else newInput = mouse;
        }
        else
        {
            // A drag only starts from a press inside the visible rect.
            if (Event.current.type == EventType.MouseDown && rect.Contains(mouse))
            {
                oldInput = newInput = mouse;
                dragAmount = 0f;
            }
        }

        // Update scroll
        if (Event.current.type == EventType.Repaint) Update();

        // Draw children
        Rect crop = new Rect(0, 0, rect.width, rect.height);
        using (new UIUtility.GUITransform(crop, rect))
        {
            GUI.BeginGroup(crop);
            // The content rect starts at y = -Scroll inside a group the size of the view, so
            // anything outside it is clipped.
            draw(new Rect(0f, -Scroll, crop.width, crop.height));
            GUI.EndGroup();
        }
    }

    public void CancelInteraction()
    {
        // Ends the drag but keeps ScrollVelocity, so the view keeps coasting.
        newInput = new Vector2(-1f, -1f);
    }
}
