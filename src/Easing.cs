using UnityEngine;

/// <summary>
/// Easing curves from one value to another. Unless noted, t runs 0 to 1 and is clamped, so every
/// curve gives from at 0 and exactly to at 1.
/// </summary>
public static class Easing
{
    public static float PowerIn(float from, float to, float power, float t)
    {
        return Mathf.LerpUnclamped(from, to, Mathf.Pow(Mathf.Clamp01(t), power));
    }

    public static float PowerOut(float from, float to, float power, float t)
    {
        return Mathf.LerpUnclamped(from, to, 1f - Mathf.Pow(1f - Mathf.Clamp01(t), power));
    }

    public static float PowerInOut(float from, float to, float power, float t)
    {
        t = Mathf.Clamp01(t);
        float v = t < 0.5f ? 0.5f * Mathf.Pow(t * 2f, power) : 1f - 0.5f * Mathf.Pow((1f - t) * 2f, power);
        return Mathf.LerpUnclamped(from, to, v);
    }

    /// <summary>
    /// Moves current toward target by amount, measured on the power-th root of the distance: far
    /// values close fast, near ones slow down, and the target is reached exactly.
    /// </summary>
    public static float PowerEase(float current, float target, float power, float amount)
    {
        float distance = Mathf.Abs(target - current);
        float left = Mathf.Pow(Mathf.Max(0f, Mathf.Pow(distance, 1f / power) - amount), power);
        return left <= 0f ? target : target + Mathf.Sign(current - target) * left;
    }

    /// <summary>Ends past to by an amount set by amplitude, then settles back on it.</summary>
    public static float BackEase(float from, float to, float amplitude, float t)
    {
        float s = amplitude * 1.70158f, u = Mathf.Clamp01(t) - 1f;
        return Mathf.LerpUnclamped(from, to, 1f + (s + 1f) * u * u * u + s * u * u);
    }

    /// <summary>
    /// A wobble that overshoots and undershoots to in pulses half-swings, dying away by t = 1.
    /// Amplitude 1 starts at from.
    /// </summary>
    public static float BubbleEase(float from, float to, float amplitude, float pulses, float t)
    {
        t = Mathf.Clamp01(t);
        float v = 1f - Mathf.Cos(t * pulses * Mathf.PI) * (1f - t) * (1f - t) * amplitude;
        return Mathf.LerpUnclamped(from, to, v);
    }

    /// <summary>A scale factor around 1 that wobbles at frequency and decays by decayBase per second.</summary>
    public static float Bubble(float time, float frequency, float decayBase, float amplitude)
    {
        return 1f + Mathf.Sin(time * frequency) * Mathf.Pow(decayBase, time) * amplitude;
    }
}
