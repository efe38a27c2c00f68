/*
 * Composes rect and alpha animations. A StackedAnimation holds UIAnimation instances and passes
 * one AnimationResults through each of them in list order; the results start as the input rect
 * with alpha 1. Each instance turns the time and a stagger offset into a 0..1 lerp using its own
 * Duration and SeparationModifier, then moves or scales the rect or multiplies the alpha. The +
 * operators and the implicit conversion build stacks. The default duration and separation values
 * also act as markers that SetChildDurations checks before overwriting.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class StackedAnimation  {
  public float Delay = 0;
  public List<UIAnimation> Instances = new List<UIAnimation>();

  public AnimationResults Animate(Rect rect, float time, float offset, Action<Rect> with = null) {
    // Time before Delay is clamped to zero, so the children stay at their start state.
    float timeDelayed = Mathf.Max(time - this.Delay, 0);

    AnimationResults results = new AnimationResults {Rect = rect, Alpha = 1f };

    for (int i = 0; i < this.Instances.Count; i++) {
      UIAnimation anim = this.Instances[i];
      anim.Animate(ref results, timeDelayed, offset);
    }

    if (with != null) {
      // The optional callback draws with the final rect under the combined alpha.
      using (new UIUtility.GUIAlpha(results.Alpha)) { with(results.Rect); }
    }

    return results;
  }

  public static StackedAnimation operator +(StackedAnimation stack, UIAnimation anim) {
    // A null stack starts a new one. Otherwise the stack is changed and returned, so a += b
    // appends to a in place.
    if (stack == null)
      stack = new StackedAnimation();

    stack.Instances.Add(anim);
    return stack;
  }


  public void SetChildDurations(float duration) {
    for (int i = 0; i < this.Instances.Count; i++) {
      var child = this.Instances[i];

      // Only children that still hold the exact default are changed, so durations set explicitly
      // are kept.
      if (child.Duration == UIAnimation.DefaultDuration) {
        child.Duration = duration;
      }
    }
  }

  public void SetChildDurations(float duration, float separation) {
    for (int i = 0; i < this.Instances.Count; i++) {
      var child = this.Instances[i];

      if (child.Duration == UIAnimation.DefaultDuration) {
        child.Duration = duration;
      }
      if (child.SeparationModifier == UIAnimation.DefaultSeparation) {
        child.SeparationModifier = separation;
      }
    }
  }

}

public class UIAnimation {
  /// <summary>
  /// SetChildDurations compares fields with these values by exact equality to tell untouched fields
  /// from ones set on purpose.
  /// </summary>
  public const float DefaultDuration = 0.400011f;
  public const float DefaultSeparation = 1.0001101f;

  public float Duration = DefaultDuration;

  public float SeparationModifier = DefaultSeparation;

  public Func<float, float> EasingFunction;

  public float EasedValue(float lerp) {
    // Easing is skipped at lerp 1, so every animation ends at exactly 1 whatever the easing
    // function returns there.
    return this.EasingFunction != null && lerp < 1f ? this.EasingFunction(lerp) : lerp;
  }

  public float GetLerp(float time, float offset) {
    // Example: time 0.35, offset 0.15, modifier 1 and duration 0.4 give (0.35-0.15)/0.4 = 0.5.
    // Results below 0 or above 1 are clamped.
    return Mathf.Clamp01((time - offset * this.SeparationModifier) / this.Duration);
  }

  public void Animate(ref AnimationResults res, float time, float offset) {
    this.Animate(ref res, this.GetLerp(time, offset));
  }

  public virtual void Animate(ref AnimationResults res, float lerp) {
  }

  public static StackedAnimation operator +(UIAnimation a1, UIAnimation a2) {
    return new StackedAnimation() + a1 + a2;
  }
  public static implicit operator StackedAnimation(UIAnimation anim) {
    return new StackedAnimation() + anim;
  }
}

public class ScaleAnimation : UIAnimation {
  public bool Inverse = false;

    public Vector2 Anchor = new Vector2(0.5f, 0.5f);
    public Vector2 StartScale = Vector2.zero;
    public Vector2 EndScale = Vector2.one;

  public ScaleAnimation() { }
  public ScaleAnimation(Vector2 start, Vector2 end) : this(start, end, new Vector2(0.5f, 0.5f)) { }
  public ScaleAnimation(Vector2 start, Vector2 end, Vector2 anchor) {
    this.StartScale = start;
    this.EndScale = end;
    this.Anchor = anchor;
  }

  public override void Animate(ref AnimationResults res, float lerp) {
    float t = this.EasedValue(lerp);

    Vector2 scale = this.StartScale + (this.EndScale - this.StartScale) * t;
    // A scale within 0.01 of (1, 1) leaves the rect untouched.
    if ((scale - Vector2.one).sqrMagnitude > 0.0001f) {
      if (this.Inverse) {
        scale = new Vector2(1f / scale.x, 1f / scale.y);
      }
      // Near-zero or infinite scales, such as the default start scale of zero or its inverse,
      // return early and leave the rect unchanged.
      if (Mathf.Abs(scale.x) < 0.0001f || Mathf.Abs(scale.y) < 0.0001f || float.IsInfinity(scale.x) || float.IsInfinity(scale.y)) {
        return;
      }

      res.Rect = RectEx.ScaleAroundAnchor(res.Rect, scale, this.Anchor);
    }
    
    base.Animate(ref res, lerp);
  }
}

public class ScaleAroundPivotAnimation : UIAnimation {
  public bool Inverse = false;

  public Vector2 Pivot = new Vector2(0f, 0f);
    public Vector2 StartScale = Vector2.zero;
    public Vector2 EndScale = Vector2.one;

  public ScaleAroundPivotAnimation() { }
  /// <summary>
  /// This constructor uses a centre pivot of (0.5, 0.5), while the parameterless one keeps (0, 0).
  /// </summary>
  public ScaleAroundPivotAnimation(Vector2 start, Vector2 end) : this(start, end, new Vector2(0.5f, 0.5f)) { }
  public ScaleAroundPivotAnimation(Vector2 start, Vector2 end, Vector2 pivot) {
    this.StartScale = start;
    this.EndScale = end;
    this.Pivot = pivot;
  }

  public override void Animate(ref AnimationResults res, float lerp) {
    float t = this.EasedValue(lerp);
    
    Vector2 scale = this.StartScale + (this.EndScale - this.StartScale) * t;
    if ((scale - Vector2.one).sqrMagnitude > 0.0001f) {
      if (this.Inverse) {
        scale = new Vector2(1f / scale.x, 1f / scale.y);
      }
      if (Mathf.Abs(scale.x) < 0.0001f || Mathf.Abs(scale.y) < 0.0001f || float.IsInfinity(scale.x) || float.IsInfinity(scale.y)) {
        return;
      }
      
      Vector2 pivot = this.Pivot;
      // A pivot with both components at most 1 is read as a point at those fractions of the screen
      // bounds; a pivot with a larger component is used as a position.
      if (pivot.x <= 1 && pivot.y <= 1) {
        pivot = RectEx.Lerp(ScreenExt.Bounds, pivot.x, pivot.y);
      }
      res.Rect = RectEx.ScaleAroundPivot(res.Rect, scale, pivot);
    }
    
    base.Animate(ref res, lerp);
  }
}
public class SwingAnimation : UIAnimation {
  public Vector2 Origin;
  public Vector2 Swing;

  public SwingAnimation() { }

  public override void Animate(ref AnimationResults res, float lerp) {
    float t = this.EasedValue(lerp);

    // In from origin offset
    res.Rect.center = Vector2.Lerp(this.Origin, res.Rect.center, t);

    // Swing out and back
    float swingt = Easing.PowerInOut(0f, 1f, 2, t);
    // After the centre moves from Origin to its own place, a Swing offset is added that grows with
    // PowerInOut of t.
    res.Rect.center += (this.Swing * swingt);


    base.Animate(ref res, lerp);
  }
}

public class PanAnimation : UIAnimation {
  public Vector2 StartOffset = new Vector2(0f, 0f);
  public Vector2 EndOffset = new Vector2(0f, 200f);

  public PanAnimation () {}
  public PanAnimation(Vector2 start, Vector2 end) {
    this.StartOffset = start;
    this.EndOffset = end;
  }

  public override void Animate(ref AnimationResults res, float lerp) {
    float t = this.EasedValue(lerp);

    // Adds an offset to the centre, interpolated from StartOffset to EndOffset. The defaults move
    // the rect from 0 to 200 units along y.
    res.Rect.center += this.StartOffset + (this.EndOffset - this.StartOffset) * t;

    base.Animate(ref res, lerp);
  }
}

public class AlphaAnimation : UIAnimation {
  public float From = 0f;
  public float To = 1f;

  public AlphaAnimation(float from, float to) {
    this.From = from;
    this.To = to;
  }


  public override void Animate(ref AnimationResults res, float lerp) {
    float alpha = Mathf.Lerp(this.From, this.To, this.EasedValue(lerp));

    // Alphas multiply, so two stacked fades at 0.5 give 0.25.
    res.Alpha *= alpha;
    base.Animate(ref res, lerp);
  }
}
