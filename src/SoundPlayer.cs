using UnityEngine;

public class SoundPlayer : MonoBehaviour
{
    const string IsMutedKey = "SoundPlayer.IsMuted";
    public bool IsMuted;

    protected void Awake()
    {
        // A missing key reads as 0, meaning unmuted.
        IsMuted = PlayerPrefs.GetInt(IsMutedKey, 0) != 0;
        NotifyMuteChanged();
    }

    public void ChangeMuted(bool isMuted)
    {
        if (IsMuted == isMuted)
            return;

        IsMuted = isMuted;
        NotifyMuteChanged();

        PlayerPrefs.SetInt(IsMutedKey, isMuted ? 1 : 0);
        PlayerPrefs.Save();
    }

    private void NotifyMuteChanged()
    {
        // Muting sets the global listener volume, which affects all audio.
        AudioListener.volume = IsMuted ? 0 : 1;
    }

    protected void Update()
    {
        // Audio objects with global effect should always be in camera position
        // so that the audio can also propagate from there.
        Camera main = Camera.main;
        if (main != null)
        {
            transform.position = main.transform.position;
            transform.rotation = main.transform.rotation;
        }
    }
}
