/*
 * Single-instance vibration controller whose mute setting is kept in PlayerPrefs. Awake registers
 * the instance and loads the mute state, and Vibrate and VibrateSmall do nothing while muted.
 * Changing the setting saves it and then calls Vibrate, which fires only when the change was to
 * unmuted.
 */
using System;
using UnityEngine;

public class VibrationManager : MonoBehaviour
{
    const string IsMutedKey = "Vibration.IsMuted";
    
    #region Shared Instance

    static VibrationManager instance;
    public static VibrationManager Instance { get { return instance; } }

    protected void Awake()
    {
        if (instance != null)
        {
            // A second instance throws instead of replacing the first.
            throw new InvalidOperationException("Cannot have more than one " + GetType());
        }
        instance = this;

        isMuted = PlayerPrefs.GetInt(IsMutedKey, 0) != 0;
    }

    #endregion

    bool isMuted;

    public bool IsMuted
    {
        get { return isMuted; }
        set { ChangeMuted(value); }
    }

    protected void ChangeMuted(bool isMuted)
    {
        // Setting the current value again does nothing: no save and no vibration.
        if (this.isMuted == isMuted) return;
        
        this.isMuted = isMuted;
        
        PlayerPrefs.SetInt(IsMutedKey, isMuted ? 1 : 0);
        PlayerPrefs.Save();
        // Runs after the flag is updated, so it gives feedback only when unmuting.
        Vibrate();
    }

    public void Vibrate()
    {
        if (isMuted) return;

        Handheld.Vibrate();
    }

    public void VibrateSmall()
    {
        if (isMuted) return;

        // A lighter haptic pulse through DORDETEC's Handheld with OverrideSystemSettings, instead
        // of Handheld.Vibrate; muting still applies.
        DORDETEC.Handheld.PerformHapticFeedback(DORDETEC.HapticFeedbackFlags.OverrideSystemSettings);
    }
}
