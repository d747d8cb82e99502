// Stand-in for the Chartboost SDK (not its code): only the members src/ calls. No ad network here, so
// every cache request fails unless a test sets Chartboost.adsAvailableForTest.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
	public enum CBImpressionError
	{
		Internal,
		NoAdFound
	}

	/// <summary>A named place in the game where an ad may be shown.</summary>
	public sealed class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");

		public string name { get; }

		private CBLocation(string name) { this.name = name; }

		public override string ToString() => name;
	}

	public static class Chartboost
	{
		/// <summary>Test switch: cache requests succeed. Off by default.</summary>
		public static bool adsAvailableForTest;

		public static event Action<CBLocation> didCacheInterstitial;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
		public static event Action<CBLocation> didDismissInterstitial;
		public static event Action<CBLocation> didCacheRewardedVideo;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
		public static event Action<CBLocation> didDismissRewardedVideo;

		private static readonly HashSet<string> cachedInterstitials = new HashSet<string>();
		private static readonly HashSet<string> cachedRewardedVideos = new HashSet<string>();

		/// <summary>For tests: turns the switch off, drops cached ads and removes all handlers.</summary>
		public static void ResetForTest()
		{
			adsAvailableForTest = false;
			cachedInterstitials.Clear();
			cachedRewardedVideos.Clear();
			didCacheInterstitial = null;
			didFailToLoadInterstitial = null;
			didDismissInterstitial = null;
			didCacheRewardedVideo = null;
			didFailToLoadRewardedVideo = null;
			didDismissRewardedVideo = null;
		}

		public static void cacheInterstitial(CBLocation location)
		{
			if (adsAvailableForTest) {
				cachedInterstitials.Add(location.name);
				didCacheInterstitial?.Invoke(location);
			} else {
				didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound);
			}
		}

		public static bool hasInterstitial(CBLocation location) => cachedInterstitials.Contains(location.name);

		/// <summary>A cached ad is shown and closed at once, which uses it up.</summary>
		public static void showInterstitial(CBLocation location)
		{
			if (cachedInterstitials.Remove(location.name)) didDismissInterstitial?.Invoke(location);
			else didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound);
		}

		public static void cacheRewardedVideo(CBLocation location)
		{
			if (adsAvailableForTest) {
				cachedRewardedVideos.Add(location.name);
				didCacheRewardedVideo?.Invoke(location);
			} else {
				didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound);
			}
		}

		public static bool hasRewardedVideo(CBLocation location) => cachedRewardedVideos.Contains(location.name);

		public static void showRewardedVideo(CBLocation location)
		{
			if (cachedRewardedVideos.Remove(location.name)) didDismissRewardedVideo?.Invoke(location);
			else didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound);
		}
	}
}
