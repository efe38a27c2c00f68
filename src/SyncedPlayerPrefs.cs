using UnityEngine;

public static class SyncedPlayerPrefs {
    static SyncedPlayerPrefsImpl implementation;

    static SyncedPlayerPrefs() {
        // By default, don't use the cloud
        implementation = new SyncedPlayerPrefsDummy ();
        #if UNITY_METRO
            implementation = new SyncedPlayerPrefsMetro ();
        #endif
    }

    public static bool HasKey (string key) { return implementation.HasKey (key); }
	public static void DeleteKey (string key) { implementation.DeleteKey (key); }
    public static void SetString (string key, string value) { implementation.SetString (key, value); }
    public static void SetInt (string key, int value) { implementation.SetInt (key, value); }
	public static void SetFloat (string key, float value) { implementation.SetFloat (key, value); }
    public static string GetString (string key, string defaultValue = "") { return implementation.GetString (key, defaultValue); }
    public static int GetInt (string key, int defaultValue = 0) { return implementation.GetInt (key, defaultValue); }
    public static float GetFloat (string key, float defaultValue = 0f) { return implementation.GetFloat (key, defaultValue); }
    public static void Save() { implementation.Save(); }
}

public abstract class SyncedPlayerPrefsImpl {
	public abstract bool HasKey (string key);
	public abstract void DeleteKey (string key);
    public abstract void SetString (string key, string value);
    public abstract void SetInt (string key, int value);
    public abstract void SetFloat (string key, float value);
    public abstract string GetString (string key, string defaultValue);
    public abstract int GetInt (string key, int defaultValue);
    public abstract float GetFloat (string key, float defaultValue);
    public virtual void Save() { }
}

public class SyncedPlayerPrefsDummy : SyncedPlayerPrefsImpl {
    public override bool HasKey (string key) { return PlayerPrefs.HasKey(key); }
	public override void DeleteKey (string key) { PlayerPrefs.DeleteKey(key); }
    public override void SetString (string key, string value) { PlayerPrefs.SetString(key, value); }
    public override void SetInt (string key, int value) { PlayerPrefs.SetInt(key, value); }
	public override void SetFloat (string key, float value) { PlayerPrefs.SetFloat(key, value); }
    public override string GetString (string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }
    public override int GetInt (string key, int defaultValue) { return PlayerPrefs.GetInt(key, defaultValue); }
    public override float GetFloat (string key, float defaultValue) { return PlayerPrefs.GetFloat(key, defaultValue); }
    public override void Save() { PlayerPrefs.Save(); base.Save(); }
}

public class SyncedPlayerPrefsMetro : SyncedPlayerPrefsImpl {
	public override bool HasKey (string key) { return false; }
	public override void DeleteKey (string key) { }
	public override void SetString (string key, string value) { }
	public override void SetInt (string key, int value) { }
	public override void SetFloat (string key, float value) { }
	public override string GetString (string key, string defaultValue) { return defaultValue; }
	public override int GetInt (string key, int defaultValue) { return defaultValue; }
	public override float GetFloat (string key, float defaultValue) { return defaultValue; }
}
