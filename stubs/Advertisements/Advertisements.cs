// Stand-in for UnityEngine.Advertisements (Unity Ads, rewarded video): plain. Ads are not supported
// and never ready unless a test says so; Show reports the video as finished.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported { get; set; }
		public static bool isInitialized { get; set; }
		/// <summary>Stand-in only: whether IsReady answers true.</summary>
		public static bool Ready { get; set; }

		public static bool IsReady(string placementId) { return Ready; }

		public static void Show(string placementId, ShowOptions options)
		{
			if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
		}
	}
}
