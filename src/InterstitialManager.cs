/*
 * Decides when to show an interstitial ad. The attempt count and the last show time persist in
 * PlayerPrefs. Awake restores them and creates and registers the ad, Start requests it, and a
 * failed load is retried after LoadRetryCooldown. TryShowAd counts every call and shows the ad
 * only when no purchase was made, enough attempts have passed since the last view and since the
 * first, enough seconds have elapsed and the ad is loaded. A successful show saves the time,
 * resets the since-view counter and requests the next ad.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using DORDETEC;

public class InterstitialManager : MonoBehaviour {

	public Store Shop;
	public int AttemptsBetweenViews = 10;
	public int AttemptsBeforeFirstAd;
	public int SecondsBetweenAds;
	public float LoadRetryCooldown;
	public System.DateTime LastAdTime;
	public int AdAttempts;
	public int AdAttemptsSinceView;

	public string AndroidInterstitialId;
	public string iOSInterstitialId;
	
	private const string LastAdTimeKey = "LastAdTime";
	private const string AdAttemptsKey = "AdAttempts";

	private InterstitialAd interstitial;

	public bool CanShowAds { get { return Shop.PurchaseCount == 0; } }

	protected void Awake()
	{
		string savedTime = PlayerPrefs.GetString(LastAdTimeKey, string.Empty);
		// An empty or unparseable saved time becomes MinValue, so the time check passes.
		if (!System.DateTime.TryParse(savedTime, out LastAdTime)) { LastAdTime = System.DateTime.MinValue; }

		AdAttempts = PlayerPrefs.GetInt(AdAttemptsKey, 0);
		// Each session starts halfway to the view threshold. With 10, the fifth call reaches 10
		// and passes this check.
		AdAttemptsSinceView = AttemptsBetweenViews / 2;

		interstitial = new InterstitialAd(AndroidInterstitialId);
		Ads.TrackInterstitial(interstitial);
	}

	protected void OnEnable()
	{
		Ads.InterstitialLoadStateChanged += Ads_InterstitialLoadStateChanged;
	}

	protected void OnDisable()
	{
		Ads.InterstitialLoadStateChanged -= Ads_InterstitialLoadStateChanged;
	}

	protected void Start()
	{
		Load();
	}

	private void Ads_InterstitialLoadStateChanged(DORDETEC.LoadStates loadState)
	{
		if (loadState == LoadStates.Failed)
		{
			// Invoke looks up Load by name, so renaming Load breaks the retry.
			Invoke("Load", LoadRetryCooldown);
		}
	}

	public void Load()
	{
		interstitial.LoadAd(new AdRequest.Builder().Build());
	}

	public bool TryShowAd()
	{
		AdAttempts++;
		AdAttemptsSinceView++;

		// The count is saved before any check, so refused calls still count toward the thresholds.
		PlayerPrefs.SetInt(AdAttemptsKey, AdAttempts);
		PlayerPrefs.Save();

		if (!CanShowAds) 
		{
			Debug.Log("Ad not shown because a purchase has been made.", this);
			return false;
		}

		if (AdAttemptsSinceView < AttemptsBetweenViews) 
		{
			Debug.Log("Ad not shown because not enough attempts have been made since last view (" + AdAttempts + "<=" + AttemptsBeforeFirstAd + ").", this);
			return false;
		}

		if (AdAttempts <= AttemptsBeforeFirstAd) 
		{
			Debug.Log("Ad not shown because not enough attempts have been made yet (" + AdAttempts + "<=" + AttemptsBeforeFirstAd + ").", this);
			return false; 
		}

		if ((System.DateTime.Now - LastAdTime).TotalSeconds < SecondsBetweenAds) 
		{
			Debug.Log("Ad not shown because not enough time has passed since the last ad was shown.", this);
			return false;
		}

		if (DORDETEC.Ads.InterstitialLoadState != DORDETEC.LoadStates.Loaded) 
		{
			Debug.Log("Ad not shown because it was not loaded.", this);
			return false;
		}

		LastAdTime = System.DateTime.Now;

		// Saved with ToString and read back with TryParse, both using the current culture.
		PlayerPrefs.SetString(LastAdTimeKey, LastAdTime.ToString());
		PlayerPrefs.Save();

		ShowInterstitial();

		return true;
	}

	private void ShowInterstitial()
	{
		interstitial.Show();
		NotifyAdViewed();
		Load();
	}

	public void NotifyAdViewed()
	{
		AdAttemptsSinceView = 0;
	}
}
