using UnityEngine;

/// <summary>
/// Per-card state of the animal select list: the icon's bobble and each upgrade's confirm state.
/// </summary>
public class AnimalSelectItem
{
    public UpgradeItem[] Upgrades;

    private float bobbleTime;
    private bool hasBobbled;

    /// <summary>Seconds since the last Bobble; infinite before the first.</summary>
    public float BobbleTimer { get { return hasBobbled ? Time.realtimeSinceStartup - bobbleTime : float.PositiveInfinity; } }

    public void Bobble()
    {
        bobbleTime = Time.realtimeSinceStartup;
        hasBobbled = true;
    }

    /// <summary>
    /// The first call arms upgrade i and returns false; a call while it is armed disarms it and
    /// returns true, confirming the upgrade.
    /// </summary>
    public bool ToggleUpgrade(int i)
    {
        bool armed = Upgrades[i].Interpolation > 0;
        Upgrades[i].Toggle(!armed);
        return armed;
    }

    /// <summary>
    /// Interpolation above zero means armed; the menu drives it up and its magnitude, clamped to
    /// 0..1, fades the confirm label. The default value is idle.
    /// </summary>
    public struct UpgradeItem
    {
        public float Interpolation;

        private float bobbleTime;
        private bool hasBobbled;

        public float BobbleTimer { get { return hasBobbled ? Time.realtimeSinceStartup - bobbleTime : float.PositiveInfinity; } }

        public void Bobble()
        {
            bobbleTime = Time.realtimeSinceStartup;
            hasBobbled = true;
        }

        /// <summary>
        /// On starts just above zero so the label fades in; off turns the shown amount negative so
        /// it fades back out to zero.
        /// </summary>
        public void Toggle(bool on)
        {
            Interpolation = on ? Mathf.Max(Interpolation, 0.0001f) : -Mathf.Clamp01(Mathf.Abs(Interpolation));
        }
    }
}
