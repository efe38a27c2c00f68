using System;
using GoogleMobileAds.Api;

namespace DORDETEC
{

/// <summary>
/// Load state of the interstitial ad, followed from the ad's load results. Every result is
/// reported, so a listener can retry after each failure.
/// </summary>
public static class Ads
{
	private static LoadStates interstitialLoadState = LoadStates.NotLoaded;
	public static LoadStates InterstitialLoadState { get { return interstitialLoadState; } }
	public static event Action<LoadStates> InterstitialLoadStateChanged;

	/// Follows an interstitial's load results; call before loading it. Showing the ad uses it up.
	public static void TrackInterstitial(InterstitialAd interstitial)
	{
		interstitial.OnAdLoaded += (sender, args) => ChangeInterstitialLoadState(LoadStates.Loaded);
		interstitial.OnAdFailedToLoad += (sender, args) => ChangeInterstitialLoadState(LoadStates.Failed);
		interstitial.OnAdOpening += (sender, args) => ChangeInterstitialLoadState(LoadStates.NotLoaded);
	}

	private static void ChangeInterstitialLoadState(LoadStates nextLoadState)
	{
		interstitialLoadState = nextLoadState;
		if(InterstitialLoadStateChanged != null) InterstitialLoadStateChanged(nextLoadState);
	}
}

}
