using UnityEngine;

/// <summary>
/// Loops the music for the current track. Muting is saved and affects the music only.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
    public enum Tracks { None, Menu, Gameplay }

    const string IsMutedKey = "MusicPlayer.IsMuted";
    public bool IsMuted;

    public AudioClip MenuMusic;
    public AudioClip GameplayMusic;

    private AudioSource source;
    private Tracks currentTrack;
    private bool isPaused;

    protected void Awake()
    {
        source = gameObject.AddComponent<AudioSource>();
        source.loop = true;
        IsMuted = PlayerPrefs.GetInt(IsMutedKey, 0) != 0;
        source.mute = IsMuted;
    }

    /// <summary>Setting the track that already plays does nothing, so it may be set every frame.</summary>
    public Tracks CurrentTrack
    {
        get { return currentTrack; }
        set
        {
            if (currentTrack == value)
                return;

            currentTrack = value;
            source.Stop();
            source.clip = value == Tracks.Menu ? MenuMusic : value == Tracks.Gameplay ? GameplayMusic : null;
            source.Play();
            if (isPaused) source.Pause();
        }
    }

    public bool IsPaused
    {
        get { return isPaused; }
        set
        {
            isPaused = value;
            if (isPaused) source.Pause(); else source.UnPause();
        }
    }

    public void ChangeMuted(bool isMuted)
    {
        if (IsMuted == isMuted)
            return;

        IsMuted = isMuted;
        source.mute = isMuted;

        PlayerPrefs.SetInt(IsMutedKey, isMuted ? 1 : 0);
        PlayerPrefs.Save();
    }
}
