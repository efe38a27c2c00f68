/*
 * Polls the ads service every half second until the rewarded placement is ready and records that
 * in a static flag. It shows the rewarded video on request and reports whether it played to the
 * end. After a show it clears the flag and starts polling again after 50 seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Handles Requesting, Preparing, and Showing Advertisements.
/// </summary>
public class AdvertManager : MonoBehaviour
{
	public static Action<Action<bool>> InvokeInterstitual;

    public static AdvertManager Instance { get; private set; }

    public static Func<bool> LoadInterstitual = null;

    public string RewardAdType = "rewardedVideo";

	/// <summary>
	/// Static, so every instance and the static NotifyRewardAdReady share one flag.
	/// </summary>
	private static bool rewardAdReady;
	public bool RewardAdReady { get { return rewardAdReady; } }
    /// <summary>
    /// Set in Awake, so Instance refers to the last live AdvertManager.
    /// </summary>
    protected void Awake()
    {
        Instance = this;
    }

    public void Start ()
	{
		LoadAdIn( 0f );
	}

	public void LoadAdIn ( float delay = 0f )
	{
		StartCoroutine( _LoadAdIn( delay ) );
	}

	IEnumerator _LoadAdIn ( float delay )
	{
		if ( delay > 0f )
		{
			yield return new WaitForSeconds( delay );
		}

		if ( Advertisement.isSupported )
		{
			// This wait has no limit. On a platform where ads are unsupported, the flag is never
			// set to true.
			while ( !Advertisement.isInitialized || !Advertisement.IsReady( RewardAdType ) )
			{
				yield return new WaitForSeconds( 0.5f );
			}

			NotifyRewardAdReady( true );
		}
	}

	/// <summary>
	/// If the placement is not ready, nothing is shown and onResult is never called.
	/// </summary>
	public void ShowRewardedAd (Action<bool> onResult)
	{
		if ( Advertisement.IsReady( RewardAdType ) )
		{
			NotifyRewardAdReady( false );

			// Only a finished view reports true; skipped and failed views report false.
			var options = new ShowOptions { resultCallback = result => onResult( result == ShowResult.Finished ) };

			Advertisement.Show( RewardAdType, options );
			LoadAdIn( 50f );
		}
	}

	public bool GetIsReady()
	{
		return rewardAdReady;
	}

	public static void NotifyRewardAdReady( bool ready ) 
	{
		rewardAdReady = ready;
	}
}
