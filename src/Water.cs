/*
 * Models the water surface height as a sine wave from WaterConfig plus short-lived ripples. A
 * static clock advanced in Update drives both the wave and the ripple ages. The last enabled
 * instance is kept statically so GetWaveHeightAtStatic works without a reference. AddRipple
 * records a height ripple only when there is no quality manager or high quality is set, and spawns
 * a pooled visual either way. Update drops expired ripples and pushes wave settings to shaders.
 */
using System.Collections.Generic;
using UnityEngine;

public class Water : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances and advanced by each instance's Update.
	/// </summary>
	private static float time;

	public Transform RipplePrefab;
	public Transform SkipPrefab;
	public Wake WakePrefab;
	public QualityManager QualityManager;
	public SoundGenerator SplashSound;
	public WaterConfig Config;
	private static Water instance;

	[System.NonSerialized]
	private List<Ripple> ripples = new List<Ripple>();

	public Vector2 RippleScale = new Vector2(1, 2);

	private class Ripple
	{
		public readonly Water Water;
		public Vector3 Position;
		public float TimeCreated;
		public float Duration = 2.0f;
		public float Size = 2;
		public float Amplitude = 0.5f;

		public Ripple(Water water)
		{
			this.Water = water;
			// The ripple's age is measured on the static clock, not Time.time.
			TimeCreated = global::Water.time;
		}

		public float TimeAlive
		{
			get { return global::Water.time - TimeCreated; }
		}

		public float TimeAliveN
		{
			get { return TimeAlive / Duration; }
		}

		public float RippleSize
		{
			// The radius grows from 0.5*Size at birth to 1.5*Size at expiry; for example, Size 2
			// grows from 1 to 3.
			get { return (TimeAliveN + 0.5f) * Size; }
		}

		public bool Expired
		{
			get { return TimeAlive > Duration; }
		}
	}

	public static float WaterHeight
	{
		get;
		private set;
	}

	public bool IsRippling
	{
		get { return ripples.Count > 0; }
	}

	public void OnEnable()
	{
		Water.WaterHeight = transform.position.y;
		instance = this;
	}

	public static float GetWaveHeightAtStatic(float x)
	{
		WaterConfig cfg = instance != null ? instance.Config : null;
		if (cfg != null)
		{
			// The wave uses the stored instance's Config and returns 0 when there is no instance
			// or no config.
			return Mathf.Sin(time * cfg.WaveSpeed + x * cfg.WaveFrequency) * cfg.WaveHeight;
		}
		else
		{
			return 0;
		}
	}

	public float GetWaveHeightAt(float x, float z)
	{
		// Points the static lookup at this object so its Config is used.
		instance = this;
		// The wave fades with z: factor 1 at z ≤ 0, 0.5 at z = 1.5 and 0 from z = 3 on.
		float height = GetWaveHeightAtStatic(x) * Mathf.Clamp(1 - z / 3, 0, 1);

		height += GetRippleHeightOffset(x, z);

		return height;
	}

	public float GetRippleHeightOffset(float x, float z)
	{
		float height = 0;

		for (int i = 0; i < ripples.Count; ++i)
		{
			Ripple rip = ripples[i];
			// The Min with 0 means z distance counts only when the query z exceeds the ripple's;
			// other points use the x distance alone.
			Vector2 sub = new Vector2((rip.Position.x - x) / RippleScale.x, Mathf.Min(rip.Position.z - z, 0) / RippleScale.x);
			float sqrDist = sub.LengthSquared();
			float ripSize = rip.RippleSize;
			// Only points inside the current radius are displaced.
			if (sqrDist < ripSize * ripSize)
			{
				float progress = sqrDist / ripSize / ripSize;
				// SmoothStep clamps its input, so the falloff reaches zero once progress passes
				// about 0.64. The time factor rises quickly from 0 and returns to 0 at expiry; at
				// TimeAliveN 0.5 it is 0.5/0.55*0.5, about 0.455.
				height -= rip.Amplitude * Mathf.Cos(Mathf.Pow(sqrDist, 0.8f) / 1.5f - rip.TimeAlive * 8) * Mathf.SmoothStep(1, 0, progress * 3.14f / 2) * rip.TimeAliveN / (rip.TimeAliveN + 0.05f) * (1 - rip.TimeAliveN);
			}
		}

		return height;
	}

	public void AddRipple(Vector3 pos, float amplitude, float size, float duration, bool isSkip = false)
	{
		// Height ripples are simulated only at high quality or without a quality manager.
		if (QualityManager == null || QualityManager.HighQuality)
		{
			ripples.Add(new Ripple(this) { Position = pos, Amplitude = amplitude, Size = size, Duration = duration });
		}

		Transform prefab = isSkip ? SkipPrefab : RipplePrefab;
		if (prefab != null)
		{
			// The pooled visual is parented beside the water, activated and placed at pos.
			Transform ripple = DORDETEC.ManagedPool.InstantiatePooled(prefab);
			ripple.parent = transform.parent;
			ripple.gameObject.SetActive(true);
			ripple.transform.position = pos;
		}
	}

	public void PlaySplashSound(Vector3 pos, float volumeFactor = 1.0f)
	{
		if (SplashSound != null)
		{
			// The sound plays only when pos projects inside the screen bounds.
			Camera cam = Camera.main;
			Vector3 spos = cam.WorldToScreenPoint(pos);
			if (spos.x >= 0 && spos.x <= Screen.width && spos.y >= 0 && spos.y <= Screen.height)
			{
				SplashSound.Play(null, volumeFactor);
			}
		}
	}

	public void Update()
	{
		float dt = Time.deltaTime;
		time += dt;

		for (int i = 0; i < ripples.Count; ++i)
		{
			if (ripples[i].Expired)
			{
				// Stepping i back keeps the element that shifts into this slot from being skipped.
				ripples.RemoveAt(i--);
			}
		}

		// Shaders get speed, frequency, height and Time.time, not the static clock.
		Shader.SetGlobalVector("_WaveConfig", new Vector4(Config.WaveSpeed, Config.WaveFrequency, Config.WaveHeight, Time.time));
	}

	[System.Serializable]
	public class WaterConfig
	{
		public Gradient SurfaceGradient = new Gradient()
		{
			colorKeys = new[] {
				new GradientColorKey(new Color(0.2627451f, 0.54509807f, 0.8666667f) * 0.6f, -0.5f),
				new GradientColorKey(new Color(0.34509805f, 0.72156864f, 0.91764706f) * 0.6f, 0.1f),
				new GradientColorKey(new Color(0.2627451f, 0.54509807f, 0.8666667f) * 0.9f, 1),
			}
		};
		public float WaveHeight = 0.1f;
		public float WaveFrequency = 0.5f;
		public float WaveSpeed = 1;

		public Color FaceColor = new Color(0.20784314f, 0.54901963f, 0.92941177f) * 0.7f;
		public Color FaceGradient = new Color(0.20784314f, 0.54901963f, 1) * 0.7f;
	}
}
