/*
 * Switches between named quality levels built from a tier and an antialiasing state, and applies
 * visuals that depend on the tier. Awake reads the current level's name back into tier and state,
 * then UpdateQuality toggles the high-quality objects and tints the camera clear color. Setting
 * HighQuality goes through ChangeQuality; on Android, that call keeps the current antialiasing
 * state and records the wanted level in PlayerPrefs. NotifyTheme swaps the theme and reapplies
 * only the tint.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class QualityManager : MonoBehaviour
{
    public enum QualityTiers
    {
        Unknown,
        Low,
        High
    }

    public enum QualityStates
    {
        Unknown,
        NoAA,
        MSAAx4
    }

    private const string UnityPlayerQualityKey = "UnityGraphicsQuality";
    /// <summary>
    /// Level names are the tier's enum name followed by the state's, e.g. Low and NoAA give
    /// "LowNoAA", matched ignoring case.
    /// </summary>
    private const string QualityIdentifierFormat = "{0}{1}";

    public static readonly QualityTiers[] QualityTierOptions =
        {QualityTiers.Low, QualityTiers.High};

    public static readonly QualityStates[] QualityStateOptions =
        {QualityStates.NoAA, QualityStates.MSAAx4};

    /// <summary>
    /// Indexed by the tier's enum value, so Unknown (0) and Low (1) map to NoAA and High (2) to
    /// MSAAx4. The order must follow the enum.
    /// </summary>
    public static readonly QualityStates[] IdealQualityStateByTier =
        {QualityStates.NoAA, QualityStates.NoAA, QualityStates.MSAAx4};

    public ThemeConfig Theme;
    public GameObject[] HighQualityEntities;

    private QualityTiers qualityTier;
    private QualityStates qualityState;

    private bool changeQualityStatesAtRuntime;

    public bool HighQuality
    {
        // Unknown also counts as high quality.
        get { return qualityTier != QualityTiers.Low; }
        set
        {
            QualityTiers highOrLow = value ? QualityTiers.High : QualityTiers.Low;
            if (qualityTier == highOrLow)
                return;

            ChangeQuality(highOrLow, IdealQualityStateByTier[(int) highOrLow]);
        }
    }

    protected void Awake()
    {
        changeQualityStatesAtRuntime = Application.platform != RuntimePlatform.Android;

        int levelIndex = QualitySettings.GetQualityLevel();

        // A level name matching no combination leaves both values Unknown.
        GetQualityValues(out qualityTier, out qualityState);
        Debug.Log("Quality detected as " + qualityTier + " with " + qualityState + " (" +
                  levelIndex + ").");

        UpdateQuality();
    }

    private void ChangeQuality(QualityTiers targetTier, QualityStates targetState)
    {
        if (targetTier == qualityTier && targetState == qualityState)
            return;

        Debug.Log("Changing quality to " + targetTier + " with " + targetState + ".");

        QualityStates temporaryState = targetState;
        // For example, on Android going from Low/NoAA to High/MSAAx4, HighNoAA is applied now,
        // qualityState stays NoAA, and the index of HighMSAAx4 goes to PlayerPrefs.
        if (!changeQualityStatesAtRuntime && targetState != qualityState)
        {
            temporaryState = qualityState;
            Debug.Log("Retargeting quality to " + targetTier + " with " + temporaryState +
                      " to avoid issues.");
        }

        int temporaryLevelIndex = GetQualityLevelByValues(targetTier, temporaryState);
        string[] levelNames = QualitySettings.names;
        // A name missing from QualitySettings.names yields -1, so the level stays as it was while
        // the fields below still change.
        if (temporaryLevelIndex >= 0 && temporaryLevelIndex < levelNames.Length)
        {
            Debug.Log("Converted to actual quality level " + levelNames[temporaryLevelIndex] +
                      " (" + temporaryLevelIndex + ").");

            QualitySettings.SetQualityLevel(temporaryLevelIndex);
        }
        else
        {
            Debug.LogError("Invalid quality value " + temporaryLevelIndex + ".");
        }

        if (temporaryState != targetState)
        {
            int targetLevelIndex = GetQualityLevelByValues(targetTier, targetState);
            PlayerPrefs.SetInt(UnityPlayerQualityKey, targetLevelIndex);

            Debug.Log("Setting reboot quality preference to " + targetTier + " with " +
                      targetState + " (" + targetLevelIndex + ").");
        }

        qualityTier = targetTier;
        // Holds the state actually applied, so a later ChangeQuality compares against what is
        // live.
        qualityState = temporaryState;
        UpdateQuality();
    }

    private void UpdateQuality()
    {
        foreach (GameObject entity in HighQualityEntities)
        {
            entity.SetActive(HighQuality);
        }

        UpdateThemeQuality();
    }

    private void UpdateThemeQuality()
    {
        if (Theme != null)
        {
            Color clearColor = Theme.BackgroundColor;
            if (!HighQuality)
            {
                // Color(r,g,b) has alpha 1, so low quality adds (0.1, 0.1, 0.06, 0.1): (0.2, 0.3,
                // 0.4, 1) becomes (0.3, 0.4, 0.46, 1.1).
                clearColor += new Color(1.0f, 1.0f, 0.6f) * 0.1f;
            }
            Camera.main.backgroundColor = clearColor;
            // Shaders reading _ClearColor get the same color as the camera background.
            Shader.SetGlobalColor("_ClearColor", clearColor);
        }
    }

    private static int GetQualityLevelByValues(QualityTiers tier, QualityStates state)
    {
        return GetQualityLevelByName(string.Format(QualityIdentifierFormat, tier, state));
    }

    /// <summary>
    /// Linear search ignoring case; returns -1 when no level has that name.
    /// </summary>
    private static int GetQualityLevelByName(string name)
    {
        string[] levelNames = QualitySettings.names;

        for (int i = 0; i < levelNames.Length; i++)
        {
            if (string.Equals(name, levelNames[i], StringComparison.InvariantCultureIgnoreCase))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Tries each tier and state combination against the current level's name. Both outcomes return
    /// true, so a failed match shows only as Unknown values.
    /// </summary>
    private static bool GetQualityValues(out QualityTiers tier, out QualityStates state)
    {
        int levelIndex = QualitySettings.GetQualityLevel();

        string[] levelNames = QualitySettings.names;
        if (levelIndex >= 0 && levelIndex < levelNames.Length)
        {
            string levelName = levelNames[levelIndex];
            for (int tierIndex = 0; tierIndex < QualityTierOptions.Length; tierIndex++)
            {
                QualityTiers testTier = QualityTierOptions[tierIndex];
                for (int stateIndex = 0; stateIndex < QualityStateOptions.Length; stateIndex++)
                {
                    QualityStates testState = QualityStateOptions[stateIndex];
                    string testLevelName = string.Format(QualityIdentifierFormat, testTier, testState);

                    if (string.Equals(testLevelName, levelName,
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        tier = testTier;
                        state = testState;
                        return true;
                    }
                }
            }
        }

        tier = QualityTiers.Unknown;
        state = QualityStates.Unknown;
        return true;
    }

    public void NotifyTheme(ThemeConfig theme)
    {
        Theme = theme;
        UpdateThemeQuality();
    }
}
