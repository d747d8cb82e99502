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

		static void Cache(HashSet<string> cached, CBLocation location, Action<CBLocation> done, Action<CBLocation, CBImpressionError> failed)
		{
			if (adsAvailableForTest) {
				cached.Add(location.name);
				done?.Invoke(location);
			} else {
				failed?.Invoke(location, CBImpressionError.NoAdFound);
			}
		}

		/// <summary>A cached ad is shown and closed at once, which uses it up.</summary>
		static void Show(HashSet<string> cached, CBLocation location, Action<CBLocation> dismissed, Action<CBLocation, CBImpressionError> failed)
		{
			if (cached.Remove(location.name)) dismissed?.Invoke(location);
			else failed?.Invoke(location, CBImpressionError.NoAdFound);
		}

		public static void cacheInterstitial(CBLocation location) => Cache(cachedInterstitials, location, didCacheInterstitial, didFailToLoadInterstitial);
		public static bool hasInterstitial(CBLocation location) => cachedInterstitials.Contains(location.name);
		public static void showInterstitial(CBLocation location) => Show(cachedInterstitials, location, didDismissInterstitial, didFailToLoadInterstitial);
		public static void cacheRewardedVideo(CBLocation location) => Cache(cachedRewardedVideos, location, didCacheRewardedVideo, didFailToLoadRewardedVideo);
		public static bool hasRewardedVideo(CBLocation location) => cachedRewardedVideos.Contains(location.name);
		public static void showRewardedVideo(CBLocation location) => Show(cachedRewardedVideos, location, didDismissRewardedVideo, didFailToLoadRewardedVideo);
	}
}
