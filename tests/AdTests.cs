/*
 * Each test rebuilds the world through Ads, sets the stubbed ad networks' test flags (Chartboost's
 * cached ads, Unity Ads' readiness and show result) and then calls AdManager directly. The
 * assertions check three things: whether the passed action runs, the order it runs in relative to
 * an ad, and what that leaves in Settings.countSinceAd, the CntSinceAd preference,
 * rewardedAdWatched and the click blocker.
 */
using System.Collections.Generic;
using Example;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class AdTests
{
	/// <summary>
	/// The Chartboost flag is set before the permanent objects are built and the first frame runs,
	/// so anything that reads it at start already sees it. AdManager.instance is only returned
	/// after that frame.
	/// </summary>
	static AdManager Ads(bool chartboostAds = false)
	{
		TestWorld.Fresh();
		ChartboostSDK.Chartboost.adsAvailableForTest = chartboostAds;
		Prefabs.Build();
		Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
		Host.Frame();
		return AdManager.instance;
	}

	[Fact]
	public void WithNoAdReadyTheActionRunsAtOnceAndCountsTheSkippedChance()
	{
		AdManager ads = Ads();
		int runs = 0;
		ads.ButtonHandler(() => runs++);
		Assert.Equal(1, runs);
		Assert.Equal(1, Settings.countSinceAd);
		ads.ShowRewardedAd(() => runs++);
		Assert.Equal(2, runs);
		Assert.False(ads.rewardedAdWatched);
	}

	[Fact]
	public void AfterTwoSkippedChancesAndFiftySecondsTheInterstitialShowsBeforeTheAction()
	{
		AdManager ads = Ads();
		var countWhenRun = new List<int>();
		ads.ButtonHandler(() => countWhenRun.Add(Settings.countSinceAd));
		ads.ButtonHandler(() => countWhenRun.Add(Settings.countSinceAd));
		Advertisement.readyForTest = true;
		Advertisement.resultForTest = ShowResult.Skipped;
		// More than 50 s pass with an ad ready that reports Skipped. The third chance therefore
		// shows the interstitial first: the action sees countSinceAd reset to 0, after 1 and 2
		// from the two skipped chances.
		Host.Run(51);
		ads.ButtonHandler(() => countWhenRun.Add(Settings.countSinceAd));
		Assert.Equal(new[] { 1, 2, 0 }, countWhenRun);
		Assert.Equal(0, PlayerPrefs.GetInt("CntSinceAd"));
		Assert.False(ads.clickPreventer.activeSelf);
		// Within 50 s of that ad, the next chance is skipped again.
		ads.ButtonHandler(() => countWhenRun.Add(Settings.countSinceAd));
		Assert.Equal(1, countWhenRun[3]);
	}

	[Fact]
	public void ChartboostAdsCachedAtStartShowWhenUnityAdsHasNone()
	{
		AdManager ads = Ads(chartboostAds: true);
		var countWhenRun = new List<int>();
		// Setting the count to 2 stands in for two skipped chances, so after 51 s the next
		// ButtonHandler call shows the cached Chartboost ad.
		Settings.countSinceAd = 2;
		Host.Run(51);
		ads.ButtonHandler(() => countWhenRun.Add(Settings.countSinceAd));
		Assert.Equal(new[] { 0 }, countWhenRun);
		Assert.True(ChartboostSDK.Chartboost.hasInterstitial(ChartboostSDK.CBLocation.Default));

		// Per the asserts, the first rewarded call runs its action with rewardedAdWatched still
		// false and the second with it true. The flag is read inside the action, at the moment the
		// action runs.
		bool watched = false;
		ads.ShowRewardedAd(() => watched = ads.rewardedAdWatched);
		Assert.False(watched);
		ads.ShowRewardedAd(() => watched = ads.rewardedAdWatched);
		Assert.True(watched);
	}

	[Fact]
	public void AFailedAdReleasesTheClickBlocker()
	{
		AdManager ads = Ads();
		Advertisement.readyForTest = true;
		Advertisement.resultForTest = ShowResult.Failed;
		bool run = false;
		ads.ShowRewardedAd(() => run = true);
		Assert.True(run);
		Assert.False(ads.rewardedAdWatched);
		Assert.False(ads.clickPreventer.activeSelf);
	}

	[Fact]
	public void AFinishedRewardedVideoCountsAsWatched()
	{
		AdManager ads = Ads();
		Advertisement.readyForTest = true;
		ads.ShowRewardedAd(() => { });
		Assert.True(ads.rewardedAdWatched);
	}

	[Fact]
	public void RequestBannerMakesAndLoadsOneBannerAndHideBannersDestroysIt()
	{
		AdManager ads = Ads();
		// Created is static, so it is cleared to count only the banners made by this test.
		BannerView.Created.Clear();
		ads.RequestBanner();
		// A second request adds no banner, as Assert.Single below requires exactly one.
		ads.RequestBanner();
		var banner = Assert.Single(BannerView.Created);
		Assert.True(banner.IsLoaded);
		Assert.Equal(AdPosition.Bottom, banner.Position);
		ads.HideBanners();
		Assert.True(banner.IsDestroyed);
	}
}
