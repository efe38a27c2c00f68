using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one-shot clips on a ring of AudioSources, so short effects can overlap. The oldest
/// source is reused once all are taken.
/// </summary>
public class SoundSourcePool : MonoBehaviour
{
    private static SoundSourcePool instance;

    public static SoundSourcePool Instance
    {
        get
        {
            if (instance == null) instance = new GameObject("SoundSourcePool").AddComponent<SoundSourcePool>();
            return instance;
        }
    }

    public int Size = 8;

    private readonly List<AudioSource> sources = new List<AudioSource>();
    private int next;

    protected void Awake()
    {
        instance = this;
    }

    /// <summary>A null position plays at the pool's own position.</summary>
    public void Play(AudioClip clip, Vector3? position = null, float volume = 1f, float pitch = 1f)
    {
        if (sources.Count < Size)
        {
            var go = new GameObject("Source" + sources.Count);
            go.transform.parent = transform;
            sources.Add(go.AddComponent<AudioSource>());
        }

        AudioSource source = sources[next];
        next = (next + 1) % Size;

        source.Stop();
        source.transform.position = position ?? transform.position;
        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.Play();
    }
}
