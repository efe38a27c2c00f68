/*
 * Keeps a three-slot window (previous, current, next) over the indices 0 to ItemCount - 1, driven
 * by a rounded UIScrollable. ItemOffset 1 means settled on items[1]; below 1 leans toward
 * items[0], above 1 toward items[2]. NotifyEvent is called per GUI event. While scrolling, it
 * rebuilds the slots around the rounded scroll position and sets ItemOffset from the fractional
 * part; otherwise, on Repaint, it eases ItemOffset back to 1. SetTarget jumps straight to an
 * index, shifting the slots so that the old item can animate out.
 */
using System;
using System.Linq;

using UnityEngine;

public class UISwipeyPanel : UISwipeyPanel<object>
{
}

public class UISwipeyPanel<TagType>
{
    UIScrollable scroller;
    /// <summary>
    /// Slots 0, 1 and 2 are previous, current and next; a slot is null past either end of the
    /// range.
    /// </summary>
    Item[] items = new Item[3];
    public float ItemOffset = 1f;

    public int ItemCount = 1;

    public Item[] Items { get { return items; } }

    public bool HasTarget { get { return items[1] != null; } }

    public float Separation { get { return scroller.Separation; } set { scroller.Separation = value; } }

    public bool IsScrolling {  get { return scroller.IsScrolling || scroller.ScrollN != scroller.TargetScrollN; } }
    public bool StableState { get { return ItemOffset == 1.0f; } }
    public int TargetIndex { get { return Mathf.RoundToInt(scroller.TargetScrollN); } }
    /// <summary>
    /// 1 when settled on the target, falling linearly to 0 as ItemOffset reaches 0 or 2.
    /// </summary>
    public float TargetLerp { get { return items[1] != null && items[1].Index == TargetIndex ? 1f - Mathf.Abs(1f - ItemOffset) : 0f; } }
    public float SmoothIndex {
        get {
            float scroll = items[1] != null ? items[1].Index : 0;
            // With slots 4, 5 and 6, an ItemOffset of 0.75 gives lerp(4, 5, 0.75) = 4.75, and 1.25
            // gives lerp(6, 5, 0.75) = 5.25.
            if (ItemOffset < 1.0f && items[0] != null) return Mathf.Lerp(items[0].Index, scroll, ItemOffset);
            else if (ItemOffset > 1.0f && items[2] != null) return Mathf.Lerp(items[2].Index, scroll, 2.0f - ItemOffset);
            else return scroll;
        }
    }

    public UISwipeyPanel() {
        scroller = new UIScrollable();
        scroller.IsRounded = true;
    }

    public void NotifyEvent(Rect space, bool enableInput) {
        // Taken before the scroller updates, so the event on which scrolling stops still rebuilds
        // the slots.
        bool scrolling = IsScrolling;
        scroller.NotifyEvent(space, ItemCount - 1, enableInput);

        if (IsScrolling || scrolling) {
            // Update buttons
            int scroll = Mathf.RoundToInt(scroller.ScrollN);
            SetIndex(ref items[0], scroll - 1);
            SetIndex(ref items[1], scroll);
            SetIndex(ref items[2], scroll + 1);
            // A ScrollN of 4.7 rounds to 5, giving slots 4, 5 and 6 and an ItemOffset of 0.7.
            ItemOffset = scroller.ScrollN - scroll + 1f;
        }
        else if (Event.current.type == EventType.Repaint) {
            // Update snap-back
            float target = ItemOffset - 1f;
            float t = Mathf.Clamp01(Mathf.Abs(target));
            // Inverts the cosine curve used below, so s = 0.5 for t = 0.5. The easing then moves
            // along the curve rather than along the raw offset.
            float s = Mathf.Acos(1f - t * 2f) / Mathf.PI;
            s = Easing.PowerOut(s, 0f, 1.5f, Time.deltaTime * 5.0f);
            ItemOffset = 1f + Mathf.Sign(target) * (0.5f - 0.5f * Mathf.Cos(s * Mathf.PI));
            // If the computation yields NaN, falls back to the settled state.
            if (float.IsNaN(ItemOffset)) ItemOffset = 1f;
        }
    }

    void SetIndex(ref Item item, int index) {
        if (index >= 0 && index < ItemCount) {
            // An Item whose index is unchanged is kept along with its Tag; a new index gets a
            // fresh Item with a default Tag.
            if (item == null || item.Index != index) {
                item = new Item();
                item.Index = index;
            }
        }
        else RemoveIndex(ref item);
    }
    void RemoveIndex(ref Item item) {
        item = null;
    }

    void OffsetList(int index) {
        // Shifting the slots by n and subtracting n from ItemOffset keeps SmoothIndex where it
        // was.
        ItemOffset -= index;
        ShiftElement(items, index);
    }

    public void SetTarget(int targetId) {
        // Reset scroll
        scroller.ScrollN = targetId;
        scroller.TargetScrollN = targetId;
        // If the target already sits in a slot, the slots shift so that it lands in the middle.
        for(int i = 0;i < items.Length;i++) {
            var item = items[i];
            if (item != null && item.Index == targetId) { OffsetList(i - 1); break; }
        }

        // If there is no current item, set and quit
        if (items[1] == null) {
            SetIndex(ref items[1], targetId);
            RemoveIndex(ref items[0]);
            RemoveIndex(ref items[2]);
            ItemOffset = 1f;
            return;
        }

        // Only update target if required
        if (targetId != items[1].Index) {
            // A distant target is placed beside the old current item. Going from 5 to 9 shifts by
            // 1, so 5 moves to slot 0, 9 takes slot 1, and ItemOffset drops by 1, animating from 5
            // toward 9.
            OffsetList(targetId < items[1].Index ? -1 : 1);
            SetIndex(ref items[1], targetId);
        }
    }

    void OutputList() {
        // Null slots print as empty entries.
        Debug.Log(items.Select(i => "" + i).Aggregate((i1, i2) => i1 + ", " + i2));
    }

    public class Item
    {
        public int Index;

        public TagType Tag;

        public override string ToString() {
            return Index.ToString();
        }
    }

    /// <summary>
    /// A positive shift moves elements toward index 0 and clears the tail, so [a, b, c] with shift
    /// 1 becomes [b, c, default]. A negative shift moves them the other way, and a shift of at
    /// least the array length clears every element.
    /// </summary>
    public static void ShiftElement<T>(T[] array, int shift) {
        if (shift == 0) return;

        if (Mathf.Abs(shift) >= array.Length) {
            for (int i = 0; i < array.Length; i++) array[i] = default(T);
        }
        else if (shift < 0) {
            Array.Copy(array, 0, array, -shift, array.Length + shift);
            for (int i = 0; i < -shift; i++) array[i] = default(T);
        }
        else {
            Array.Copy(array, shift, array, 0, array.Length - shift);
            for (int i = array.Length - shift; i < array.Length; i++) array[i] = default(T);
        }
    }

    /// <summary>
    /// Position of slot i relative to the current one; when settled, slot 1 is 0 and its neighbours
    /// are -1 and 1.
    /// </summary>
    public float GetOffset(int i) { return i - ItemOffset; }
}
