// Stand-in for GoogleMobileAds.Api (AdMob interstitials): plain. Loading raises OnAdLoaded (or
// OnAdFailedToLoad when a test turns Fill off); Show prints, raises OnAdOpening and counts the view.
// AdFailedToLoadEventArgs and CustomNativeEventArgs are the game's own copies in src/, out of this
// assembly's reach, so a failed load passes plain EventArgs.
using System;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class InterstitialAd
	{
		/// <summary>Stand-in only: whether ad requests get an ad.</summary>
		public static bool Fill = true;
		/// <summary>Stand-in only: how many interstitials were shown.</summary>
		public static int ShownCount;

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<EventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;

		public string AdUnitId { get; private set; }
		public InterstitialAd(string adUnitId) { AdUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			if (Fill) { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }
			else if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, EventArgs.Empty);
		}

		public void Show()
		{
			ShownCount++;
			UnityEngine.Debug.Log("[Interstitial] " + AdUnitId + " shown");
			if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
		}
	}

	public class CustomNativeTemplateAd { }
}
