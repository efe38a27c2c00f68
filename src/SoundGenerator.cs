using UnityEngine;

/// <summary>
/// A sound effect: one of several clips, each play with a random volume and pitch in a range.
/// </summary>
public class SoundGenerator : ScriptableObject
{
    public AudioClip[] Clips;
    public float MinVolume = 1f;
    public float MaxVolume = 1f;
    public float MinPitch = 1f;
    public float MaxPitch = 1f;

    /// <summary>Picks a random clip and pitch; false when there are no clips.</summary>
    public bool GetClip(out AudioClip clip, out float pitch)
    {
        pitch = Random.Range(MinPitch, MaxPitch);
        clip = Clips != null && Clips.Length > 0 ? Clips[Random.Range(0, Clips.Length)] : null;
        return clip != null;
    }

    /// <summary>
    /// Plays a clip through the pool, at a position or (null) without one. Volume and pitch scale
    /// the generator's own random values.
    /// </summary>
    public bool Play(Vector3? position = null, float volume = 1f, float pitch = 1f)
    {
        AudioClip clip;
        float clipPitch;
        if (!GetClip(out clip, out clipPitch)) return false;

        SoundSourcePool.Instance.Play(clip, position, Random.Range(MinVolume, MaxVolume) * volume, clipPitch * pitch);
        return true;
    }
}
