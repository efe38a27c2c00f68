using System;
using UnityEngine;
using DORDETEC;

namespace DORDETEC
{

/// <summary>
/// Provides Handheld haptic feedback including PerformHapticFeedback()
/// and possibly other kinds of haptic feedback.
/// </summary>
public static class Handheld
{
	/// <summary>
	/// Fallback vibration fires only when both intensity and duration strictly exceed these
	/// thresholds. Equal values do not vibrate.
	/// </summary>
	public static float FakeVibrationIntensityThreshold = 0.5f;
	public static float FakeVibrationDurationThreshold = 0.1f;

	/// <summary>
	/// The implementation is chosen once, when the type is first used. Changing the thresholds
	/// later still applies, because they are read on each call.
	/// </summary>
	static Handheld() { impl = CreateImplementation(); }
	
	private interface IHandheldImpl
	{
		void Vibrate(Vibration vibration);
		void PerformHapticFeedback(HapticFeedbackFlags flags);
	}
	private class AndroidHandheldImpl : Handheld.IHandheldImpl, IDisposable
	{
		private AndroidJavaObject javaInstance;
		public AndroidHandheldImpl()
		{
			// Resolves the player view through the current activity. This requires the Android
			// player, so it runs only outside the editor.
			javaInstance = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Get<AndroidJavaObject>("mUnityPlayer");
		}
		
		public void Dispose()
		{
			if(javaInstance != null) { javaInstance.Dispose(); javaInstance = null; }
		}
		
		//not supported
		public void Vibrate(Vibration vibration) { FakeHandheldImpl.VibrationFallback(vibration); }
		
		public void PerformHapticFeedback(HapticFeedbackFlags flags)
		{
			// The boolean result is ignored. The flags are passed as their raw integer value.
			javaInstance.Call<bool>("performHapticFeedback", (int)flags);
		}
	}
	private class FakeHandheldImpl : Handheld.IHandheldImpl
	{
		public FakeHandheldImpl() { }
		public void Vibrate(Vibration vibration) { VibrationFallback(vibration); }
		public void PerformHapticFeedback(HapticFeedbackFlags flags) { /*no-op*/ }
		
		/// <summary>
		/// Stock vibration has no duration or strength control. A pattern either triggers one
		/// default buzz or nothing. ButtonTap, at 0.02 s, never passes the default 0.1 s threshold.
		/// </summary>
		public static void VibrationFallback(Vibration vibration) {
			if(vibration.Intensity > FakeVibrationIntensityThreshold
				&& vibration.Duration > TimeSpan.FromSeconds(FakeVibrationDurationThreshold))
				UnityEngine.Handheld.Vibrate();
		}
	};
	
	private static IHandheldImpl impl;
	
	private static IHandheldImpl CreateImplementation()
	{
		// Every non-editor build gets the Android implementation. On any other platform, its
		// constructor's Java calls run at type initialization.
		if (!UnityEngine.Application.isEditor) {
			return new AndroidHandheldImpl();
		} else {
			return new FakeHandheldImpl();
		}
	}
	
	public static void Vibrate(Vibration vibration) { impl.Vibrate(vibration); }
	public static void PerformHapticFeedback(HapticFeedbackFlags flags = HapticFeedbackFlags.OverrideSystemSettings) { impl.PerformHapticFeedback(flags); }
}

/// <summary>
/// Describes a pattern of legacy vibration, intended for normal descriptive and decorative use.
/// Only supports vibration duration and intensity. For non-verbal feedback, you should use
/// Handheld.PerformHapticFeedback() instead.
/// </summary>
[Serializable]
public class Vibration
{
	/// <summary>
	/// The duration of the vibration.
	/// </summary>
	public TimeSpan Duration;
	
	/// <summary>
	/// The intensity of the vibration.
	/// </summary>
	public float Intensity;
	
	/// <summary>
	/// Defaults to one second at full intensity.
	/// </summary>
	public Vibration() : this(TimeSpan.FromSeconds(1.0)) { }
	public Vibration(TimeSpan duration, float intensity = 1.0f)
		{ Duration = duration; Intensity = intensity; }
	
	public static Vibration ButtonTap = new Vibration(TimeSpan.FromSeconds(0.02f), 1.0f);
}
}
