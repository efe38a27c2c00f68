/*
 * Animates a pooled water-impact effect from one timer advanced in LateUpdate. Two ring quads grow
 * and fade while two splash quads rise and fall on fixed curves. After Duration seconds the object
 * goes back through ManagedPool.Destroy, and OnPoolRelease zeroes the timer so a reused instance
 * replays from the start.
 */
using UnityEngine;

public class Ripple : MonoBehaviour
{
	public struct SplashData 
	{
		public float XDelay, YDelay;
		public float Duration;
		public Vector2 Scale;
		public Vector2 Offset;
		public float Alpha;
		
		public SplashData(float xdelay, float ydelay, float duration, Vector2 scale, Vector2 offset, float alpha)
		{
			XDelay = xdelay;
			YDelay = ydelay;
			Duration = duration;
			Scale = scale;
			Offset = offset;
			Alpha = alpha;
		}
	}
	
	/// <summary>
	/// Delays and duration are in splash time, which runs 2.5 times real time. The second splash's
	/// width starts 0.4 and its height 0.6 later, i.e. 0.16 s and 0.24 s after spawn.
	/// </summary>
	public static readonly SplashData[] SplashDatas = new SplashData[]
	{
		new SplashData(0.0f, 0.0f, 0.7f, new Vector2(1.5f, 1.5f), new Vector2(0.0f, -0.2f), 1.0f),
		new SplashData(0.4f, 0.6f, 0.7f, new Vector2(3.0f, 1.2f), new Vector2(0.0f, -0.4f), 0.8f),
	};
	
	public Water Water;
	
	public Transform Ripple1;
	public Transform Ripple2;
	public Transform Splash1;
	public Transform Splash2;
	
	float timer = 0.0f;
	
	public float GrowthRate = 5.0f;
	public float FadeRate = 1.0f;
	public float Duration = 2.0f;
	
	void Start()
	{
		if (Water == null)
		{
			Water = FindObjectOfType<Water>();
		}
	}
	
	void LateUpdate()
	{
		timer += Time.deltaTime;
		
		if (Ripple1 != null)
		{
			// Scale grows by 2 per second from 2 while alpha falls by 2 per second, so this ring
			// is invisible after 0.5 s. The second ring grows twice as fast and fades over 1 s.
			Ripple1.localScale = Vector3.one * Mathf.Max((2.0f + (timer * 2.0f)), 0.0f);
			Ripple1.GetComponent<Renderer>().material.color = Color.white.CloneAlpha(Mathf.Clamp01(1.0f - (timer * 2.0f)));
		}
		if (Ripple2 != null)
		{
			Ripple2.localScale = Vector3.one * Mathf.Max(0.2f + (timer * 4.0f), 0.0f);
			Ripple2.GetComponent<Renderer>().material.color = Color.white.CloneAlpha(Mathf.Clamp01(1.0f - (timer * 1.0f)));
		}
		
		if (Splash1 != null)
		{
			UpdateWithSplashData(Splash1, timer * 2.5f, SplashDatas[0]);
		}
		if (Splash2 != null)
		{
			UpdateWithSplashData(Splash2, timer * 2.5f, SplashDatas[1]);
		}
		
		if (timer > Duration)
		{
			DORDETEC.ManagedPool.Destroy(gameObject);
		}
	}
	
	void UpdateWithSplashData(Transform splash, float time, SplashData data)
	{
		float xt = (time - data.XDelay) / data.Duration;
		float yt = (time - data.YDelay) / data.Duration;
		// The splash stays hidden until both delays have passed.
		if (xt < 0.0f || yt < 0.0f)
		{
			splash.gameObject.SetActive(false);
			return;
		}
		
		float y = (-0.2f * yt * (yt - 0.4f)) / (yt + 1.0f);
		
		float x = 0.1f + ((xt * xt) / (xt * xt + 0.3f));
		float y2 = (yt * Mathf.Max(2.0f - yt, 0.0f)) * (2.0f - yt) + yt / ((yt * yt * 10.0f) + 0.05f) / 1.5f;
	
		// Alpha reaches zero once yt hits √2; for the second splash that is splash time 0.6 +
		// 0.7·1.414 ≈ 1.59, about 0.64 s after spawn.
		float alpha = Mathf.Clamp(1.0f - ((yt * yt) / 2.0f), 0.0f, 1.0f) * data.Alpha;
		
		if (alpha <= 0.0f)
		{
			splash.gameObject.SetActive(false);
			return;
		}
		
		splash.gameObject.SetActive(true);
		splash.GetComponent<Renderer>().material.color = Color.white.CloneAlpha(alpha);
		splash.localScale = new Vector3(x * data.Scale.x + data.Offset.x, y2 * y2 * data.Scale.y + data.Offset.y, 1.0f);
		// Lifts the quad by 40% of its new height on top of the y bounce.
		splash.localPosition = new Vector3(0.0f, y + splash.localScale.y * 0.4f, 0.0f);
	}
	
	
	public void OnPoolRelease()
	{
		timer = 0.0f;
	}
}
