// Stand-in for UnityEngine's runtime services: Time, Screen, Application, PlayerPrefs (kept in a file
// under persistentDataPath), Debug, Resources, QualitySettings, Handheld and the Android bridge
// (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Reads a simulated clock: Advance is the only thing that moves these values, unlike Unity,
	/// where the engine advances time every frame.
	/// </summary>
	public static class Time
	{
		static float scale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// This equals the simulated unscaled time, so it stands still between steps, unlike Unity,
		/// where it follows the wall clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale { get { return scale; } set { scale = Mathf.Max(0f, value); } }

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledTime += dt;
			deltaTime = dt * scale; time += deltaTime;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 1280 by 720 in this stub, unlike Unity, which reports the real
		/// display or window.
		/// </summary>
		public static int width { get; } = 1280;
		public static int height { get; } = 720;
		public static float dpi { get; set; }
	}

	public enum RuntimePlatform { OSXPlayer, IPhonePlayer, Android, LinuxEditor, WP8Player }

	public static class Application
	{
		static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IslandRunner");
		public static bool isEditor { get { return true; } }
		/// <summary>
		/// This always reports the Linux editor, unlike Unity, which reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
		/// <summary>Setting it (stand-in only) reloads PlayerPrefs from the folder.</summary>
		public static string persistentDataPath { get { return dataPath; } set { dataPath = value; PlayerPrefs.Load(); } }

		public static void OpenURL(string url)
		{
			Engine.OpenedUrls.Add(url);
			Console.WriteLine("[OpenURL] " + url);
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, JsonElement> Values { get { if (values == null) Load(); return values; } }

		internal static void Load()
		{
			values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
			QualitySettings.Restart();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}

		static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); }
		static bool TryGet(string key, JsonValueKind kind, out JsonElement value) { return Values.TryGetValue(key, out value) && value.ValueKind == kind; }

		public static void SetInt(string key, int value) { Set(key, new[] { value }); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return TryGet(key, JsonValueKind.Array, out var v) ? v[0].GetInt32() : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { return TryGet(key, JsonValueKind.Number, out var v) ? v.GetSingle() : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return TryGet(key, JsonValueKind.String, out var v) ? v.GetString() : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		/// <summary>Stand-in only: makes an asset loadable under its Resources path.</summary>
		public static void Register(string path, Object asset) { assets[path] = asset; }
		public static T Load<T>(string path) where T : Object
		{
			if (!assets.TryGetValue(path, out var asset) || asset == null) return null;
			if (asset is T t) return t;
			return asset is GameObject go ? go.GetComponent<T>() : null;
		}
	}

	public static class QualitySettings
	{
		const string PrefsKey = "UnityGraphicsQuality";
		static int? level;
		/// <summary>The level names; settable in the stand-in, where no project settings file exists.</summary>
		public static string[] names { get; set; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		/// <summary>As a player does, the level starts as the one kept in PlayerPrefs, else the highest.</summary>
		public static int GetQualityLevel() { return level ?? Mathf.Clamp(PlayerPrefs.GetInt(PrefsKey, names.Length - 1), 0, names.Length - 1); }
		public static void SetQualityLevel(int index) { level = Mathf.Clamp(index, 0, names.Length - 1); PlayerPrefs.SetInt(PrefsKey, level.Value); }
		internal static void Restart() { level = null; }
	}

	public static class Handheld
	{
		/// <summary>
		/// This does nothing in this stub, where Unity vibrates a handheld device.
		/// </summary>
		public static void Vibrate() { }
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return Make<T>(); }
		public void Call(string methodName, params object[] args) { }
		public T Get<T>(string fieldName) { return Make<T>(); }
		public T GetStatic<T>(string fieldName) { return Make<T>(); }
		public void Dispose() { }
		/// <summary>
		/// No Java is reached in this stub. Every Call and Get gives a fresh empty object or the
		/// type's default, unlike Unity, which invokes the Java method on Android.
		/// </summary>
		static T Make<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default(T); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
