// Stand-in for UnityEngine.Advertisements (Unity Ads, rewarded video): plain. Ads are supported,
// initialised and a rewarded video is always ready unless a test says otherwise; Show reports the
// video as watched to the end (finished).
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported { get; } = true;
		public static bool isInitialized { get; } = true;
		/// <summary>Stand-in only: whether IsReady answers true.</summary>
		public static bool Ready { get; set; } = true;

		public static bool IsReady(string placementId) { return Ready; }

		public static void Show(string placementId, ShowOptions options)
		{
			Debug.Log("[Advertisement] " + placementId + " watched to the end");
			if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
		}
	}
}
